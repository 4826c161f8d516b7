/*
 * Registers the user-interface texts for people and their contact details, addresses, measures,
 * billing and time recording, each under a string key. Three private static methods
 * (RegisterPersons, RegisterMeasures and RegisterBilling) each consist only of Add calls. Each
 * call passes the key first, then the German, English, Spanish and French text in that order. The
 * methods take no input, return nothing and hold no state of their own, and no key is added twice
 * across the three of them. Some texts carry composite-format placeholders such as {0} and {1},
 * which appear in all four languages.
 */
namespace GalneRen.Desktop.Localization;

/// <summary>
/// Die UI-Texte. Schlüssel + de/en/es/fr.
/// </summary>
public static partial class Strings
{
    /// <summary>
    /// Adds the texts for person roles, phone and e-mail labels, the people list, the person
    /// editor, contact actions and address management. The method only calls Add, once per key, in
    /// source order. Because it is private and static, only code inside Strings can call it.
    /// </summary>
    private static void RegisterPersons()
    {
        // ---- Rollen/Funktionen ----
        Add("Role_0", "Kind",                                 "Child",                "Menor",                   "Enfant");
        // The Role_ keys run without gaps from Role_0 to Role_23, so there are 24 of them. A text
        // can be reached by appending a number to the prefix: "Role_" plus 3 gives Role_3, the
        // foster-carer text. The numbers do not follow meaning, because the relatives (13 to 22)
        // and the youth welfare provider (23) come after "Sonstige" at 12. Renumbering an existing
        // entry would make its key return a different text, so a new role needs the next free
        // number.
        Add("Role_1", "Mutter",                               "Mother",               "Madre",                   "Mère");
        Add("Role_2", "Vater",                                "Father",               "Padre",                   "Père");
        Add("Role_3", "Pflegeperson",                         "Foster carer",         "Persona de acogida",      "Accueillant familial");
        Add("Role_4", "Bezugsperson",                         "Reference person",     "Persona de referencia",   "Personne de référence");
        // The colon in German forms such as "Sorgeberechtigte:r" is ordinary text, not format
        // syntax. Only curly braces act as placeholders, so these strings stay unchanged if passed
        // through string.Format.
        Add("Role_5", "Sorgeberechtigte:r",                   "Legal guardian",       "Tutor legal",             "Représentant légal");
        Add("Role_6", "Jugendamt",                            "Youth welfare office", "Oficina de menores",      "Service de l’aide à l’enfance");
        Add("Role_7", "Schule",                               "School",               "Escuela",                 "École");
        Add("Role_8", "Kita",                                 "Daycare",              "Guardería",               "Crèche");
        Add("Role_9", "Therapeutischer Dienst",               "Therapeutic service",  "Servicio terapéutico",    "Service thérapeutique");
        Add("Role_10", "Beratungsstelle",                     "Counselling centre",   "Centro de asesoramiento", "Centre de conseil");
        Add("Role_11", "Sonstige:r Netzwerkpartner:in",       "Other network partner","Otro socio de red",       "Autre partenaire réseau");
        Add("Role_12", "Sonstige",                            "Other",                "Otro",                    "Autre");
        // Role_13 to Role_22 hold family members, and the Spanish and French texts use slashes
        // ("Hermano/a", "Frère/sœur") where the German has one gender-neutral or gendered word.
        // The texts differ in length, so a field that fits the German may not fit the French.
        Add("Role_13", "Geschwister",                         "Sibling",              "Hermano/a",               "Frère/sœur");
        Add("Role_14", "Halbgeschwister",                     "Half-sibling",         "Medio hermano/a",         "Demi-frère/demi-sœur");
        Add("Role_15", "Großmutter",                          "Grandmother",          "Abuela",                  "Grand-mère");
        Add("Role_16", "Großvater",                           "Grandfather",          "Abuelo",                  "Grand-père");
        Add("Role_17", "Tante",                               "Aunt",                 "Tía",                     "Tante");
        Add("Role_18", "Onkel",                               "Uncle",                "Tío",                     "Oncle");
        Add("Role_19", "Stiefelternteil",                     "Step-parent",          "Padrastro/madrastra",     "Beau-parent");
        Add("Role_20", "Partner:in eines Elternteils",        "Partner of a parent",  "Pareja de un progenitor", "Partenaire d’un parent");
        Add("Role_21", "Cousin:e",                            "Cousin",               "Primo/a",                 "Cousin/cousine");
        Add("Role_22", "Sonstige:r Angehörige:r",             "Other relative",       "Otro familiar",           "Autre membre de la famille");
        // Role_23, the youth welfare provider, is the highest role number. Its Spanish text is the
        // longest entry in this table.
        Add("Role_23", "Jugendhilfeträger",                   "Youth welfare provider","Entidad de protección de menores", "Prestataire de l’aide à l’enfance");

        // The PhoneLabel_ numbers do not follow a readable order. Private mobile and landline are
        // 0 and 1, work landline is 2, "Other" is 3, and work mobile is 4, after "Other". A list
        // sorted by key number therefore shows "Other" before the work mobile.
        Add("PhoneLabel_0", "Handy (privat)",      "Mobile (private)",  "Móvil (privado)",   "Portable (privé)");
        Add("PhoneLabel_1", "Festnetz (privat)",   "Landline (private)","Fijo (privado)",    "Fixe (privé)");
        Add("PhoneLabel_2", "Festnetz (dienstlich)","Landline (work)",  "Fijo (trabajo)",    "Fixe (professionnel)");
        Add("PhoneLabel_3", "Sonstige",            "Other",             "Otro",              "Autre");
        Add("PhoneLabel_4", "Handy (dienstlich)",  "Mobile (work)",     "Móvil (trabajo)",   "Portable (professionnel)");
        // The EmailLabel_ keys form their own range from 0 to 2. "Sonstige"/"Other" appears again
        // here under EmailLabel_2, as well as under PhoneLabel_3 and Role_12. Each is a separate
        // key, so changing one of these texts leaves the others as they are.
        Add("EmailLabel_0", "Privat",              "Private",           "Privado",           "Privé");
        Add("EmailLabel_1", "Arbeit",              "Work",              "Trabajo",           "Travail");
        Add("EmailLabel_2", "Sonstige",            "Other",             "Otro",              "Autre");

        // ---- Beteiligtenliste (Erfassungsformular) ----
        Add("Persons_Tab",          "Beteiligte",                       "People",            "Personas",         "Personnes");
        // Persons_New has the same text in all four languages as PersonEditor_New. Because they
        // are separate keys, the list button and the editor heading can be reworded independently.
        Add("Persons_New",          "Neue:r Beteiligte:r",              "New person",        "Nueva persona",    "Nouvelle personne");
        Add("Persons_None",         "Noch keine Beteiligten erfasst.",  "No people recorded yet.", "Aún no hay personas registradas.", "Aucune personne enregistrée pour l’instant.");
        // Persons_NoHousehold ("Ohne Anschrift") and PersonEditor_NoHousehold ("— Keine Anschrift
        // —", with dashes) are different texts for the same idea. Swapping the keys would put the
        // dashed wording into the list.
        Add("Persons_NoHousehold",  "Ohne Anschrift",                   "Without address",   "Sin dirección",    "Sans adresse");
        Add("Persons_ChildBadge",   "Minderjährig",                     "Minor",             "Menor de edad",    "Mineur");
        // The dagger and the single placeholder are identical in all four languages. Whatever
        // value fills {0} appears after the dagger and one space, so formatting with "x" gives "†
        // x".
        Add("Persons_DeathDate",    "† {0}",                             "† {0}",            "† {0}",            "† {0}");
        Add("Persons_InactiveBadge","Inaktiv",                          "Inactive",          "Inactivo",         "Inactif");
        // Each language uses its own birth abbreviation before {0}. The French "né(e)" covers both
        // genders in one text.
        Add("Persons_BirthDate",    "geb. {0}",                         "b. {0}",            "nac. {0}",         "né(e) {0}");

        // TitleWindow, New and Edit are three separate keys. This lets a window title differ from
        // the heading shown when a person is created ("Neue:r Beteiligte:r") or changed
        // ("Beteiligte:n bearbeiten").
        Add("PersonEditor_TitleWindow", "Beteiligte:r",                 "Person",            "Persona",          "Personne");
        Add("PersonEditor_New",         "Neue:r Beteiligte:r",          "New person",        "Nueva persona",    "Nouvelle personne");
        Add("PersonEditor_Edit",        "Beteiligte:n bearbeiten",      "Edit person",       "Editar persona",   "Modifier la personne");
        Add("PersonEditor_GivenName",   "Vorname",                      "Given name",        "Nombre",           "Prénom");
        Add("PersonEditor_FamilyName",  "Nachname",                     "Family name",       "Apellido",         "Nom de famille");
        // HasBirthDate is worded as an opt-in action ("Geburtsdatum angeben"), while BirthDate is
        // the plain field name. PersonEditor_HasDeathDate follows the same pattern.
        Add("PersonEditor_HasBirthDate","Geburtsdatum angeben",         "Set birth date",    "Indicar fecha de nacimiento",  "Indiquer la date de naissance");
        Add("PersonEditor_BirthDate",   "Geburtsdatum",                 "Birth date",        "Fecha de nacimiento", "Date de naissance");
        Add("PersonEditor_Roles",       "Rolle",                        "Role",              "Rol",              "Rôle");
        Add("PersonEditor_IsChild",     "Ist minderjährig",             "Is a minor",        "Es menor de edad", "Est mineur");
        Add("PersonEditor_IsActive",    "Aktiv",                        "Active",            "Activo",           "Actif");
        Add("PersonEditor_Household",   "Anschrift",                    "Address",           "Dirección",        "Adresse");
        // The ellipsis here is the single character "…" after a space, the same as in
        // Autocomplete_Search. It is not three dots.
        Add("PersonEditor_NewHousehold", "Neue Anschrift …",            "New address …",     "Nueva dirección …","Nouvelle adresse …");
        Add("PersonEditor_NoHousehold", "— Keine Anschrift —",          "— No address —",    "— Sin dirección —", "— Aucune adresse —");
        // The English, Spanish and French texts name "the selected address" explicitly, while the
        // German is shorter. The four texts therefore need different amounts of space.
        Add("PersonEditor_UseHouseholdAddress", "Adresse der Anschrift übernehmen", "Use the address details of the selected address", "Usar los datos de la dirección seleccionada", "Reprendre les coordonnées de l’adresse sélectionnée");
        Add("PersonEditor_OwnAddress",  "Eigene Adresse",               "Own address",       "Dirección propia", "Adresse propre");
        Add("PersonEditor_Lineage",     "Verwandtschaftsseite",         "Side of the family","Rama familiar",    "Côté de la famille");
        Add("PersonEditor_Organization","Institution/Dienststelle",     "Institution/department", "Institución/servicio", "Institution/service");
        Add("PersonEditor_MoreDetails", "Weitere Angaben",              "Further details",   "Más datos",        "Informations complémentaires");
        Add("PersonEditor_Gender",      "Geschlecht",                   "Gender",            "Sexo",             "Sexe");
        Add("PersonEditor_BirthPlace",  "Geburtsort",                   "Place of birth",    "Lugar de nacimiento", "Lieu de naissance");
        Add("PersonEditor_HasDeathDate","Sterbedatum angeben",          "Set date of death", "Indicar fecha de defunción",  "Indiquer la date de décès");
        Add("PersonEditor_Nationality", "Staatsangehörigkeit",          "Nationality",       "Nacionalidad",     "Nationalité");
        Add("PersonEditor_MaritalStatus","Familienstand",               "Marital status",    "Estado civil",     "Situation familiale");
        Add("PersonEditor_HealthInsurance","Krankenversicherung",       "Health insurance",  "Seguro médico",    "Assurance maladie");
        Add("PersonEditor_ChildBenefitNumber","Kindergeldnummer",       "Child benefit number", "Número de prestación por hijo", "Numéro d’allocations familiales");
        // The message allows a death date on the same day as the birth date. Only a death date
        // before the birth date is described as wrong.
        Add("PersonEditor_ErrDeathBeforeBirth", "Das Sterbedatum darf nicht vor dem Geburtsdatum liegen.", "The date of death cannot be before the date of birth.", "La fecha de defunción no puede ser anterior a la de nacimiento.", "La date de décès ne peut pas précéder la date de naissance.");
        Add("PersonEditor_Street",      "Straße",                       "Street",            "Calle",            "Rue");
        // The house-number abbreviation differs in each language ("Nr.", "No.", "Nº", "N°"). The
        // Spanish and French symbols are distinct characters, not the letter o.
        Add("PersonEditor_HouseNumber", "Nr.",                          "No.",               "Nº",               "N°");
        Add("PersonEditor_PostalCode",  "PLZ",                          "Postal code",       "C. P.",            "Code postal");
        Add("PersonEditor_City",        "Ort",                          "City",              "Ciudad",           "Ville");
        Add("PersonEditor_AdditionalLine","Adresszusatz",               "Address line 2",    "Línea adicional",  "Complément d’adresse");
        Add("PersonEditor_Phones",      "Telefon",                      "Phone",             "Teléfono",         "Téléphone");
        Add("PersonEditor_AddPhone",    "Telefon hinzufügen",           "Add phone",         "Añadir teléfono",  "Ajouter un téléphone");
        Add("PersonEditor_Emails",      "E-Mail",                       "Email",             "Correo",           "E-mail");
        Add("PersonEditor_AddEmail",    "E-Mail hinzufügen",            "Add email",         "Añadir correo",    "Ajouter un e-mail");
        Add("PersonEditor_Number",      "Nummer",                       "Number",            "Número",           "Numéro");
        Add("PersonEditor_EmailAddress","Adresse",                      "Address",           "Dirección",        "Adresse");
        Add("PersonEditor_Primary",     "Primär",                       "Primary",           "Principal",        "Principal");
        // The message accepts either name alone, so a person with only a family name meets the
        // requirement it states.
        Add("PersonEditor_ErrName",     "Bitte einen Vor- oder Nachnamen angeben.", "Please enter a given or family name.", "Introduzca un nombre o apellido.", "Veuillez saisir un prénom ou un nom.");

        // ---- Kontakt-Aktionen ----
        Add("Contact_Call",     "Anrufen",      "Call",      "Llamar",     "Appeler");
        Add("Contact_Message",  "Nachricht",    "Message",   "Mensaje",    "Message");
        // "WhatsApp" is a product name, so all four columns are identical. The other Contact_ keys
        // are translated.
        Add("Contact_WhatsApp", "WhatsApp",     "WhatsApp",  "WhatsApp",   "WhatsApp");
        Add("Contact_Copy",     "Kopieren",     "Copy",      "Copiar",     "Copier");
        Add("Contact_Email",    "E-Mail",       "Email",     "Correo",     "E-mail");

        // ---- Anschrift-Verwaltung ----
        Add("Household_New",           "Neue Anschrift",                "New address",        "Nueva dirección",  "Nouvelle adresse");
        Add("Household_Edit",          "Anschrift bearbeiten",          "Edit address",       "Editar dirección", "Modifier l’adresse");
        Add("Household_TitleWindow",   "Anschrift",                     "Address",            "Dirección",        "Adresse");
        Add("Household_Name",          "Bezeichnung",                   "Name",               "Nombre",           "Nom");
        // The name hint gives a typical family surname for each language rather than translating
        // one example. Only the "e.g." abbreviation follows each language's own form.
        Add("Household_NameHint",      "z. B. Familie Müller",          "e.g. Miller family", "p. ej. familia Pérez", "p. ex. famille Martin");
        Add("Household_Notes",         "Notizen",                       "Notes",              "Notas",            "Notes");
        Add("Household_Address",       "Adresse",                       "Postal address",     "Dirección postal", "Adresse postale");
        // Household_NameError and MeasureEditor_ErrName have the same English text ("Please enter
        // a name.") but different German wording. They stay separate keys for that reason.
        Add("Household_NameError",     "Bitte eine Bezeichnung angeben.",   "Please enter a name.", "Introduzca un nombre.", "Veuillez saisir un nom.");
        Add("Household_Delete",        "Anschrift löschen",             "Delete address",     "Eliminar dirección", "Supprimer l’adresse");
    }

    /// <summary>
    /// Adds the texts for measure statuses, the measures tab of the case detail view, the measure
    /// editor and the autocomplete field. Like RegisterPersons, it only makes one Add call per key.
    /// </summary>
    private static void RegisterMeasures()
    {
        // ---- Maßnahme-Status ----
        Add("MeasureStatus_0", "Geplant",      "Planned",   "Planificada", "Planifiée");
        // MeasureStatus_0 to MeasureStatus_4 run without gaps: planned, active, paused, ended,
        // cancelled. Appending a status number to "MeasureStatus_" gives its key, so 3 yields
        // "Beendet"/"Ended". In Spanish and French the adjectives use the feminine form, agreeing
        // with "medida" and "mesure".
        Add("MeasureStatus_1", "Aktiv",        "Active",    "Activa",      "Active");
        Add("MeasureStatus_2", "Pausiert",     "Paused",    "En pausa",    "En pause");
        Add("MeasureStatus_3", "Beendet",      "Ended",     "Finalizada",  "Terminée");
        Add("MeasureStatus_4", "Abgebrochen",  "Cancelled", "Cancelada",  "Annulée");

        // ---- Maßnahmen-Tab in der Falldetailansicht ----
        Add("Measures_Tab",         "Maßnahmen",                "Measures",            "Medidas",          "Mesures");
        Add("Measures_New",         "Maßnahme hinzufügen",      "Add measure",         "Añadir medida",    "Ajouter une mesure");
        Add("Measures_None",        "Noch keine Maßnahmen erfasst.", "No measures yet.", "Aún no hay medidas.", "Aucune mesure pour l’instant.");
        Add("Measures_Active",      "Aktive Maßnahmen",         "Active measures",     "Medidas activas",  "Mesures actives");
        Add("Measures_Ended",       "Beendete Maßnahmen",       "Ended measures",      "Medidas finalizadas", "Mesures terminées");
        Add("Measures_CostBearer",  "Kostenträger",             "Cost bearer",         "Entidad financiadora", "Organisme financeur");
        // The two ...Line keys each have one placeholder after a label. French puts a space before
        // the colon ("Organisme financeur : {0}"), so formatting "x" there gives "Organisme
        // financeur : x", while the other languages give "label: x".
        Add("Measures_CostBearerLine", "Kostenträger: {0}",     "Cost bearer: {0}",    "Entidad financiadora: {0}", "Organisme financeur : {0}");
        Add("Measures_ServiceProviderLine", "Leistungsträger: {0}", "Service provider: {0}", "Prestador de servicios: {0}", "Prestataire de service : {0}");

        // ---- Maßnahme-Editor ----
        Add("MeasureEditor_TitleWindow",       "Maßnahme",                "Measure",              "Medida",               "Mesure");
        Add("MeasureEditor_New",               "Neue Maßnahme",           "New measure",          "Nueva medida",         "Nouvelle mesure");
        Add("MeasureEditor_Edit",              "Maßnahme bearbeiten",     "Edit measure",         "Editar medida",        "Modifier la mesure");
        // Catalog is the field label, and CatalogNone is the dashed entry worded as a prompt to
        // choose. It reads like the "— No address —" entry in the person editor.
        Add("MeasureEditor_Catalog",           "Aus Katalog übernehmen",  "Use from catalogue",   "Usar del catálogo",    "Utiliser depuis le catalogue");
        Add("MeasureEditor_CatalogNone",       "— Katalog wählen —",      "— Choose from catalogue —", "— Elegir del catálogo —", "— Choisir dans le catalogue —");
        Add("MeasureEditor_Name",              "Name",                    "Name",                 "Nombre",               "Nom");
        Add("MeasureEditor_Area",              "Bereich",                 "Area",                 "Ámbito",               "Domaine");
        Add("MeasureEditor_LegalBasis",        "Rechtsgrundlage",         "Legal basis",          "Base jurídica",        "Base légale");
        Add("MeasureEditor_Status",            "Status",                  "Status",               "Estado",               "Statut");
        Add("MeasureEditor_StartDate",         "Beginn",                  "Start",                "Inicio",               "Début");
        // HasEndDate ("Enddatum") and EndDate ("Ende") are different texts. The pair is worded the
        // same way as Rates_HasEndDate and Time_End.
        Add("MeasureEditor_HasEndDate",        "Enddatum",                "End date",             "Fecha de fin",         "Date de fin");
        Add("MeasureEditor_EndDate",           "Ende",                    "End",                  "Fin",                  "Fin");
        Add("MeasureEditor_CostBearer",        "Kostenträger",            "Cost bearer",          "Entidad financiadora", "Organisme financeur");
        Add("MeasureEditor_ServiceProvider",   "Leistungsträger",         "Service provider",     "Prestador de servicios", "Prestataire de service");
        // ApprovedUnits and UnitType are plain labels. The UnitTypeHint gives "hours" only as an
        // example value, and it is separate from the numbered BillingUnit_ keys.
        Add("MeasureEditor_ApprovedUnits",     "Bewilligte Einheiten",    "Approved units",       "Unidades aprobadas",   "Unités approuvées");
        Add("MeasureEditor_UnitType",          "Einheit",                 "Unit",                 "Unidad",               "Unité");
        Add("MeasureEditor_UnitTypeHint",      "z. B. Stunden",           "e.g. hours",           "p. ej. horas",         "p. ex. heures");
        Add("MeasureEditor_Notes",             "Notizen",                 "Notes",                "Notas",                "Notes");
        Add("MeasureEditor_ErrName",           "Bitte einen Namen eingeben.", "Please enter a name.", "Introduzca un nombre.", "Veuillez saisir un nom.");
        Add("MeasureEditor_Delete",            "Löschen",                 "Delete",               "Eliminar",             "Supprimer");

        // ---- Autocomplete-Feld ----
        Add("Autocomplete_Search",  "Suchen oder eingeben …",  "Search or type …",          "Buscar o escribir …",       "Rechercher ou saisir …");
        // Autocomplete_None means "no selection" in German, but is shortened to
        // "None"/"Ninguno"/"Aucun" in the other languages. Autocomplete_Clear is a separate action
        // text for removing a chosen value.
        Add("Autocomplete_None",    "Keine Auswahl",           "None",                      "Ninguno",                    "Aucun");
        Add("Autocomplete_CreateNew","Neu anlegen",            "Create new",                "Crear nuevo",               "Créer");
        Add("Autocomplete_Clear",   "Entfernen",                "Clear",                     "Quitar",                    "Effacer");
    }

    /// <summary>
    /// Adds the texts for billing status, billing units, rounding rules, billing basis defaults,
    /// case billing, activities, the time recording dialog and the billing-rate editor. It is the
    /// longest of the three methods, and like them it only makes Add calls.
    /// </summary>
    private static void RegisterBilling()
    {
        // ---- Billing-Status ----
        Add("BillingStatus_0", "Nicht relevant",     "Not applicable",    "No aplicable",     "Non applicable");
        // BillingStatus_0 to BillingStatus_4 run without gaps. "Nicht relevant" (0) and "Nicht
        // bewertet" (1) are distinct states, both different from "Nicht abrechenbar" (3) and
        // "Ausgeschlossen" (4).
        Add("BillingStatus_1", "Nicht bewertet",     "Not evaluated",     "Sin evaluar",      "Non évalué");
        Add("BillingStatus_2", "Abrechenbar",        "Billable",          "Facturable",       "Facturable");
        Add("BillingStatus_3", "Nicht abrechenbar",  "Non-billable",      "No facturable",    "Non facturable");
        Add("BillingStatus_4", "Ausgeschlossen",     "Excluded",          "Excluido",         "Exclu");

        // ---- Billing-Einheit ----
        Add("BillingUnit_0", "Minute",    "Minute",    "Minuto",       "Minute");
        // BillingUnit_0 to BillingUnit_5 cover minute, hour, unit, session, kilometre and flat
        // rate. The English for 5 is the single word "Fixed", whereas the other languages name a
        // flat rate.
        Add("BillingUnit_1", "Stunde",    "Hour",      "Hora",         "Heure");
        Add("BillingUnit_2", "Einheit",   "Unit",      "Unidad",       "Unité");
        Add("BillingUnit_3", "Sitzung",   "Session",   "Sesión",       "Séance");
        Add("BillingUnit_4", "Kilometer", "Kilometer", "Kilómetro",    "Kilomètre");
        Add("BillingUnit_5", "Pauschale", "Fixed",     "Tarifa fija",  "Forfait");

        // ---- Rundungsregel ----
        Add("RoundingRule_0", "Exakt",                   "Exact",                 "Exacto",             "Exact");
        // RoundingRule_1 to RoundingRule_3 refer to an increment, and RoundingRule_0 does not. As
        // these labels describe it, a 50-minute entry with a 15-minute increment becomes 60
        // rounding up, 45 rounding down and 45 rounding to the nearest value, while "Exakt" keeps
        // 50. The German "Kaufm." stands for commercial rounding, and the English says "nearest".
        Add("RoundingRule_1", "Aufrunden auf Intervall", "Round up to increment", "Redondear al alza",  "Arrondir au-dessus");
        Add("RoundingRule_2", "Abrunden auf Intervall",  "Round down to increment","Redondear a la baja","Arrondir en dessous");
        Add("RoundingRule_3", "Kaufm. Runden",           "Round to nearest increment","Redondeo al más cercano", "Arrondir au plus proche");

        // ---- Abrechnungsbasis (Träger-Vorgabe für neue Sätze) ----
        Add("Invoice_BasisHourly",     "Fachleistungsstunde (Vorgabe)",  "Specialist hour (default)", "Hora de servicio especializado (predeterminado)", "Heure de prestation spécialisée (par défaut)");
        // The three Invoice_Basis texts all end with "(Vorgabe)"/"(default)" in every language,
        // marking them as defaults rather than fixed values. Rates_BasisHint states in words that
        // such a default can be adjusted.
        Add("Invoice_BasisTravel",     "Fahrtzeit (Vorgabe)",            "Travel time (default)",     "Tiempo de desplazamiento (predeterminado)",       "Temps de trajet (par défaut)");
        Add("Invoice_BasisKilometer",  "Kilometerpauschale (Vorgabe)",   "Mileage allowance (default)", "Tarifa por kilómetro (predeterminado)",        "Indemnité kilométrique (par défaut)");

        // ---- Abrechnungssätze (Vereinbarungen + Positionen) ----
        Add("Rates_BasisHint",  "Vorgabe aus der Abrechnungsbasis des Trägers – anpassbar.", "Default from the provider's billing basis – adjustable.", "Valor predeterminado de la base de facturación de la entidad – ajustable.", "Valeur par défaut issue de la base de facturation de l'organisme – modifiable.");

        // ---- Fallabrechnung (Tab „Abrechnung") + Zeiterfassung ----
        Add("Billing_ManagedByProvider", "🔒 Vom Träger festgelegt", "🔒 Set by the provider", "🔒 Establecido por la entidad", "🔒 Défini par l'organisme");
        // The lock symbol at the start of Billing_ManagedByProvider belongs to the text in all
        // four languages. Two keys here use the straight apostrophe ' in English and French, while
        // the Role_ keys use the typographic ’.
        Add("Billing_TripKilometres",    "Fahrtkilometer",           "Trip kilometres",      "Kilómetros de desplazamiento", "Kilomètres parcourus");
        Add("Billing_BasisTitle",        "Abrechnungsbasis",         "Billing basis",        "Base de facturación",          "Base de facturation");
        // BasisHourlyFormat has one placeholder before the wording. Formatting "x" gives "x je
        // Fachleistungsstunde" in German and "x per specialist hour" in English.
        Add("Billing_BasisHourlyFormat", "{0} je Fachleistungsstunde", "{0} per specialist hour", "{0} por hora de servicio especializado", "{0} par heure de prestation spécialisée");
        // BasisIncrementFormat needs two arguments, and {0} and {1} keep the same meaning in all
        // four texts. Formatting 15 and "Exakt" into the German gives "15-Minuten-Takt (Exakt)",
        // and into the Spanish gives "Intervalos de 15 minutos (Exakt)". The Spanish and French
        // texts move {0} into the middle but keep {1} in the trailing parentheses.
        Add("Billing_BasisIncrementFormat", "{0}-Minuten-Takt ({1})",  "{0}-minute increments ({1})",  "Intervalos de {0} minutos ({1})", "Pas de {0} minutes ({1})");
        Add("Billing_BasisKilometerFormat", "{0} je km",               "{0} per km",              "{0} por km",            "{0} par km");
        // The percent sign after {0} is literal text outside the braces, not a format specifier.
        // Formatting 50 gives "Fahrtzeit zu 50 % abrechenbar" and "Travel time 50 % billable". The
        // space before % is the same in every language.
        Add("Billing_BasisTravelFormat", "Fahrtzeit zu {0} % abrechenbar", "Travel time {0} % billable", "Tiempo de desplazamiento facturable al {0} %", "Temps de trajet facturable à {0} %");

        // ---- Tätigkeiten ----
        Add("Activity_client-contact-personal",          "Klientenkontakt – persönlich",                     "Client contact – in person",                "Contacto con cliente – presencial",      "Contact client – en personne");
        // Activity_ keys end in lower-case hyphenated words instead of numbers, so a key is
        // "Activity_" plus that exact word. Any change in spelling or hyphens gives a key that
        // matches no text. There are 20 activity keys in this block.
        Add("Activity_client-contact-phone",             "Klientenkontakt – telefonisch",                    "Client contact – by phone",                 "Contacto con cliente – teléfono",        "Contact client – téléphone");
        Add("Activity_help-plan-meeting",                "Hilfeplangespräch",                                "Help-plan meeting",                         "Reunión de plan de ayuda",               "Réunion plan d’aide");
        Add("Activity_client-related-contact-agreed",    "Kontakt für Klienten – im Hilfeplan verabredet",   "Client-related contact – agreed in help plan","Contacto para el cliente – acordado en el plan","Contact pour le client – convenu au plan");
        // The two client-related contact keys differ only in "-agreed" versus "-not-agreed". In
        // every language their texts differ only by the negation, so the suffix alone decides
        // which of the two is shown.
        Add("Activity_client-related-contact-not-agreed","Kontakt für Klienten – nicht im Hilfeplan verabredet","Client-related contact – not agreed in help plan","Contacto para el cliente – no acordado en el plan","Contact pour le client – non convenu au plan");
        Add("Activity_travel-time",                      "Fahrtzeit",                                        "Travel time",                               "Tiempo de desplazamiento",               "Temps de trajet");
        Add("Activity_missed-visit",                     "Fehlbesuch",                                       "Missed visit",                              "Visita fallida",                         "Visite manquée");
        Add("Activity_case-consultation-team",           "Fallbesprechung – Teambesprechung",                "Case consultation – team",                  "Consulta de caso – equipo",              "Concertation de cas – équipe");
        Add("Activity_case-consultation-individual",     "Fallbesprechung – Einzelberatung",                 "Case consultation – individual",            "Consulta de caso – individual",          "Concertation de cas – individuelle");
        Add("Activity_team-meeting",                     "Teamsitzung",                                      "Team meeting",                              "Reunión de equipo",                      "Réunion d’équipe");
        Add("Activity_supervision",                      "Supervision",                                      "Supervision",                               "Supervisión",                            "Supervision");
        Add("Activity_training",                         "Fortbildung",                                      "Training",                                  "Formación",                              "Formation");
        Add("Activity_professional-working-group",       "Facharbeitskreis / Konzeptarbeit",                 "Professional working group / concept work", "Grupo de trabajo / conceptos",           "Groupe de travail / conception");
        Add("Activity_preparation",                      "Rüstzeit / Organisation / Vorbereitung",           "Preparation / organization",                "Preparación / organización",             "Préparation / organisation");
        Add("Activity_post-processing",                  "Nachbereitung",                                    "Post-processing",                           "Trabajo posterior",                      "Suivi / débriefing");
        Add("Activity_documentation",                    "Dokumentation",                                    "Documentation",                             "Documentación",                          "Documentation");
        Add("Activity_waiting-time",                     "Wartezeit / Überbrückungszeit",                    "Waiting time",                              "Tiempo de espera",                       "Temps d’attente");
        // Activity_cross-case-other is worded in every language as an activity spanning more than
        // one case. That sets it apart from the client-contact keys above it.
        Add("Activity_cross-case-other",                 "Sonstige fallübergreifende Tätigkeit",             "Other cross-case activity",                 "Otra actividad transversal",             "Autre activité transversale");
        Add("Activity_community-work",                   "Sozialraumarbeit",                                 "Community work",                            "Trabajo comunitario",                    "Travail de proximité");
        Add("Activity_underutilization",                 "Fehlende Auslastung",                              "Underutilization",                          "Baja ocupación",                         "Sous-activité");

        // ---- Zeiterfassungs-Dialog ----
        Add("Time_Activity",       "Tätigkeit",              "Activity",          "Actividad",         "Activité");
        // The Time_ keys label the time recording dialog. Time_NoMeasure uses the same dashed
        // "none" style as PersonEditor_NoHousehold and MeasureEditor_CatalogNone.
        Add("Time_Measure",        "Maßnahme",               "Measure",           "Medida",            "Mesure");
        Add("Time_NoMeasure",      "— Keine Maßnahme —",     "— No measure —",    "— Sin medida —",    "— Aucune mesure —");
        Add("Time_Start",          "Beginn",                 "Start",             "Inicio",            "Début");
        Add("Time_End",            "Ende",                   "End",               "Fin",               "Fin");
        Add("Time_UseTimes",       "Uhrzeiten verwenden",    "Use start/end times","Usar horas",      "Utiliser les horaires");
        Add("Time_Timer",          "Timer",                  "Timer",             "Cronómetro",       "Minuteur");
        Add("Time_TimerStart",     "Start",                  "Start",             "Iniciar",           "Démarrer");
        Add("Time_TimerStop",      "Stopp",                  "Stop",              "Detener",           "Arrêter");
        // Time_TimerRunning puts {0} after an ellipsis character. Formatting "x" gives "Läuft… x"
        // in German and "Running… x" in English.
        Add("Time_TimerRunning",   "Läuft… {0}",             "Running… {0}",      "En curso… {0}",     "En cours… {0}");
        Add("Time_NoRate",         "Kein Rechnungssatz zugeordnet", "No rate assigned", "Sin tarifa asignada", "Aucun tarif attribué");
        // Time_NoRate and Time_RateAssigned are the two alternative rate texts. Only the assigned
        // form has a placeholder, for example "Rate: x" in English and "Tarif : x" in French, with
        // a space before the colon.
        Add("Time_RateAssigned",   "Rechnungssatz: {0}",     "Rate: {0}",         "Tarifa: {0}",       "Tarif : {0}");
        Add("Time_ErrActivity",    "Bitte Tätigkeit wählen.", "Please choose an activity.", "Elija una actividad.", "Choisissez une activité.");
        // Time_ErrCaseRequired states that some activities cannot be recorded without a case.
        // Time_ErrActivity covers the separate case where no activity has been chosen.
        Add("Time_ErrCaseRequired","Diese Tätigkeit erfordert einen Fall.", "This activity requires a case.", "Esta actividad requiere un caso.", "Cette activité nécessite un cas.");
        Add("Time_Units",          "Einheiten",              "Units",             "Unidades",          "Unités");
        Add("Time_Amount",         "Betrag",                 "Amount",            "Importe",           "Montant");
        Add("Time_ByActivity",     "Nach Tätigkeit (Monat)", "By activity (month)","Por actividad (mes)","Par activité (mois)");

        // ---- Abrechnungssätze (Editor) ----
        Add("Rates_Button",        "Rechnungssätze",        "Rates",             "Tarifas",           "Tarifs");
        Add("Rates_Title",         "Rechnungssätze",        "Billing rates",     "Tarifas",           "Tarifs");
        Add("Rates_New",           "Neue Vereinbarung",     "New agreement",     "Nuevo acuerdo",     "Nouvel accord");
        Add("Rates_Edit",          "Vereinbarung bearbeiten","Edit agreement",    "Editar acuerdo",    "Modifier l’accord");
        Add("Rates_AgreementName", "Bezeichnung",           "Name",              "Nombre",            "Nom");
        // Rates_CostBearer uses "Financiador"/"Financeur" in Spanish and French.
        // Measures_CostBearer and MeasureEditor_CostBearer use the longer "Entidad
        // financiadora"/"Organisme financeur" for the same German word.
        Add("Rates_CostBearer",    "Kostenträger",          "Cost bearer",       "Financiador",       "Financeur");
        Add("Rates_Currency",      "Währung",               "Currency",          "Moneda",            "Devise");
        Add("Rates_StartDate",     "Beginn",                "Start",             "Inicio",            "Début");
        Add("Rates_HasEndDate",    "Enddatum",              "End date",          "Fecha de fin",      "Date de fin");
        Add("Rates_Active",        "Aktiv",                 "Active",            "Activo",            "Actif");
        Add("Rates_Items",         "Rechnungspositionen",   "Rate items",        "Posiciones de tarifa","Postes de tarif");
        Add("Rates_AddItem",       "Position hinzufügen",   "Add item",          "Añadir posición",   "Ajouter un poste");
        Add("Rates_RemoveItem",    "Entfernen",             "Remove",            "Quitar",            "Retirer");
        Add("Rates_ItemName",      "Bezeichnung",           "Name",              "Nombre",            "Nom");
        Add("Rates_ItemActivity",  "Tätigkeit",             "Activity",          "Actividad",         "Activité");
        // Rates_ItemActivityAny is the dashed entry meaning "all activities". It stands for no
        // single Activity_ key.
        Add("Rates_ItemActivityAny","— Alle Tätigkeiten —", "— Any activity —",  "— Cualquier actividad —", "— Toute activité —");
        Add("Rates_ItemUnit",      "Einheit",               "Unit",              "Unidad",            "Unité");
        Add("Rates_ItemPrice",     "Einzelpreis",           "Unit price",        "Precio unitario",   "Prix unitaire");
        Add("Rates_ItemRounding",  "Rundung",               "Rounding",          "Redondeo",          "Arrondi");
        // The increment label names minutes in every language, matching the "{0}-minute" wording
        // of Billing_BasisIncrementFormat.
        Add("Rates_ItemIncrement", "Intervall (Min.)",      "Increment (min.)",  "Intervalo (min)",   "Intervalle (min)");
        // Rates_ItemMin and Rates_ItemMax count units, not minutes or money. Each language
        // abbreviates "minimum" and "maximum" in its own way.
        Add("Rates_ItemMin",       "Min. Einheiten",        "Min. units",        "Unidades mín.",     "Unités min.");
        Add("Rates_ItemMax",       "Max. Einheiten",        "Max. units",        "Unidades máx.",     "Unités máx.");
        Add("Rates_ItemBillable",  "Abrechenbar",           "Billable",          "Facturable",        "Facturable");
        Add("Rates_NoItems",       "Noch keine Positionen.","No items yet.",      "Aún no hay posiciones.", "Aucun poste pour l’instant.");
        Add("Rates_ErrName",       "Bitte Bezeichnung eingeben.", "Please enter a name.", "Introduzca un nombre.", "Saisissez un nom.");
        // Rates_NoPermission is the longest Rates_ text and the only one that refers to a
        // permission. Rates_ErrName reuses the plain "enter a name" wording of the other editors.
        Add("Rates_NoPermission",  "Keine Berechtigung zum Bearbeiten von Rechnungssätzen.", "No permission to edit billing rates.", "Sin permiso para editar tarifas.", "Aucune autorisation pour modifier les tarifs.");
    }
}
