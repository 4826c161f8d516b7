/*
 * Registers the user-facing texts for the paid feature cards, the child protection assessment,
 * deadline and quota notices, the development report, easy-read sheets, the genogram, case
 * vignettes, the practice overview and e-invoicing. Each text is one Add call taking a key, then
 * German, English, Spanish and French, in that order; a new entry must keep that order and supply
 * all four. Keys carry a prefix for their screen or feature (Pro_, CP_, Deadline_, DR_, EL_, FM_,
 * VG_, PD_, EI_, Addr_), and feature cards come as _Title, _Body and _Benefits triples. Texts
 * containing {0}, {1} or {2} are composite-format patterns whose slots a caller fills, so every
 * translation must keep the same slots.
 */
namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    /// <summary>
    /// Consists solely of Add calls with literal arguments, so every text is fixed at compile time
    /// and no formatting or lookup happens here. Most keys that contain a {0} slot end in "Format",
    /// but EI_ExportFailed and Common_SavedTo also carry one without that suffix.
    /// EI_NumberPrefixHint contains braces that are not numbered slots. The section comments group
    /// the calls by screen, and the order of calls is the only structure this method has.
    /// </summary>
    static void RegisterProFeatures()
    {
        // Datumeingabe
        Add("DR_From",   "Von",   "From",  "Desde",  "Du");
        Add("DR_To",     "Bis",   "To",    "Hasta",  "Au");
        // Pro-Funktionen
        Add("PD_OpenSignatures",     "Offene Unterschriften (30 Tage)",
            "Open signatures (30 days)",
            "Firmas pendientes (30 días)",
            "Signatures en attente (30 jours)");
        // Gives the badge a spelled-out phrase in each language, while Pro_Badge near the end is
        // the short uppercase mark "PRO" that stays the same in every language.
        Add("Pro_BadgeA11y",         "Pro-Funktion",
            "Pro feature", "Función Pro", "Fonction Pro");
        // Pro_ManagedNote and Pro_IncludedNote are two alternative explanations of how Pro is
        // obtained: one points to the organisation's licence and the administration, the other to
        // the personal subscription and its cancellation in the store account. Each is joined from
        // two literals per language, and the first literal ends in a space so the sentences do not
        // run together after the + concatenation.
        Add("Pro_ManagedNote",
            "Diese Funktion wird über die Lizenz der Organisation freigeschaltet. " +
            "Bei Fragen hilft die Administration weiter.",
            "This feature is unlocked through your organisation's licence. " +
            "Please contact your administrator if you have questions.",
            "Esta función se activa con la licencia de su organización. " +
            "Si tiene dudas, póngase en contacto con su administración.",
            "Cette fonction est activée par la licence de votre organisation. " +
            "Pour toute question, contactez votre administration.");
        // Names both ways of getting Pro that appear in this method, the Professional subscription
        // and the organisation licence. Pro_DesktopNote near the end adds the wording about one
        // subscription across devices.
        Add("Pro_IncludedNote",
            "Enthalten im Professional-Abo und in der Organisationslizenz. " +
            "Das Abo ist jederzeit in den Einstellungen des Store-Kontos kündbar.",
            "Included in the Professional subscription and the organisation licence. " +
            "You can cancel the subscription at any time in your store account settings.",
            "Incluido en la suscripción Professional y en la licencia de organización. " +
            "Puede cancelar la suscripción en cualquier momento en los ajustes de su cuenta de la tienda.",
            "Inclus dans l'abonnement Professional et dans la licence d'organisation. " +
            "Vous pouvez résilier l'abonnement à tout moment dans les réglages de votre compte Store.");
        // Pro_ShowPurchase and Pro_ShowLicense are the buttons matching the two notes above, one
        // leading to purchase options and one to the licence. The French purchase label means "see
        // the offers" rather than a literal rendering; translations here are adapted to fit short
        // buttons.
        Add("Pro_ShowPurchase",      "Kaufseite anzeigen",
            "Show purchase options", "Ver opciones de compra", "Voir les offres");
        Add("Pro_ShowLicense",       "Lizenz anzeigen",
            "Show licence", "Ver licencia", "Voir la licence");
        // Kept under the Pro_ prefix, so rewording it changes only the screens that ask for this
        // key and not any other close label.
        Add("Pro_Close",             "Schließen",
            "Close", "Cerrar", "Fermer");
        // Carries the same four texts as Pro_MoreInfo near the end. The two keys are independent,
        // so a change to one leaves the other as it is.
        Add("Pro_LearnMore",         "Mehr erfahren",
            "Learn more", "Más información", "En savoir plus");
        // A one-line teaser for the offline AI. Unlike the feature cards that follow, it has no
        // _Title, _Body or _Benefits partners.
        Add("Pro_AiTeaser",                      "Offline-KI für Formulierungen und fachliche Orientierung",
            "Offline AI for wording and professional guidance",
            "IA sin conexión para redactar y orientarte",
            "IA hors ligne pour la rédaction et l'orientation");
        // From here on each feature card follows one pattern: a short _Title, a one- or
        // two-sentence _Body and a _Benefits string whose items are separated by \n. A card is
        // complete only when all three keys share the same stem, here Pro_ReportAssistant.
        Add("Pro_ReportAssistant_Title",         "Berichtsassistent",
            "Report assistant",
            "Asistente de informes",
            "Assistant de rapports");
        // The card bodies use an en dash as an inner separator and contain no {n} slots, so
        // nothing is substituted into them.
        Add("Pro_ReportAssistant_Body",          "Erstellt aus der Verlaufsdoku, den Zielen und Vereinbarungen einen gegliederten Entwicklungsbericht – mit Quellenangaben und auf Wunsch von der Offline-KI vorformuliert.",
            "Builds a structured development report from your notes, goals and agreements – with source references and, if you like, pre-written by the offline AI.",
            "Crea un informe de desarrollo estructurado a partir de su documentación, objetivos y acuerdos, con fuentes y, si lo desea, redactado por la IA sin conexión.",
            "Génère un rapport d'évolution structuré à partir de votre documentation, des objectifs et des accords – avec sources et, si vous le souhaitez, pré-rédigé par l'IA hors ligne.");
        // Holds one benefit per line: four items in each language, joined by \n with none after
        // the last item. Splitting on the newline therefore yields exactly four entries and no
        // empty tail. Adding an item to one language without the others would leave the lists with
        // different lengths.
        Add("Pro_ReportAssistant_Benefits",      "Stunden statt Tage für den Bericht ans Jugendamt\n" +
            "Ziele, Verlauf und Vereinbarungen automatisch zusammengestellt\n" +
            "Jede Aussage mit Datum der Quelle belegt\n" +
            "Die fachliche Einschätzung bleibt bewusst bei der Fachkraft",
            "Hours instead of days for the report to the youth welfare office\n" +
            "Goals, course and agreements compiled automatically\n" +
            "Every statement backed by the date of its source\n" +
            "Your professional assessment deliberately stays with you",
            "Horas en lugar de días para el informe a la oficina de menores\n" +
            "Objetivos, evolución y acuerdos recopilados automáticamente\n" +
            "Cada afirmación respaldada por la fecha de su fuente\n" +
            "Su valoración profesional sigue siendo suya",
            "Des heures au lieu de jours pour le rapport au service de l'aide à l'enfance\n" +
            "Objectifs, déroulement et accords compilés automatiquement\n" +
            "Chaque affirmation appuyée par la date de sa source\n" +
            "Votre évaluation professionnelle reste la vôtre");
        // One of several texts that present on-device AI, together with Pro_AiTeaser, DR_UseAi and
        // EL_Rewrite. The "offline" wording should stay consistent across all of them.
        Add("Pro_AiAssistant_Title",             "Offline-KI-Assistent",
            "Offline AI assistant",
            "Asistente de IA sin conexión",
            "Assistant IA hors ligne");
        // The German and English bodies name a statute as an example of legal guidance. The
        // Spanish and French bodies speak of legal guidance without it. Translations in this
        // method are adapted for the reader rather than rendered word for word.
        Add("Pro_AiAssistant_Body",              "Hilft beim Formulieren und gibt fachlich-rechtliche Orientierung (z. B. SGB VIII) – vollständig auf dem Gerät, ohne dass Inhalte es verlassen.",
            "Helps with wording and gives professional and legal guidance (e.g. German Social Code VIII) – entirely on your device, nothing leaves it.",
            "Le ayuda a redactar y ofrece orientación profesional y jurídica, totalmente en su dispositivo, sin que los contenidos salgan de él.",
            "Aide à la rédaction et donne une orientation professionnelle et juridique – entièrement sur votre appareil, sans que rien ne le quitte.");
        // Four items per language. Where the German last item cites a section number, the other
        // languages say child protection in words, the same adaptation as in the body above.
        Add("Pro_AiAssistant_Benefits",          "Läuft offline, auch ohne Netz beim Hausbesuch\n" +
            "Keine Cloud, keine Weitergabe von Falldaten\n" +
            "Formulierungshilfen für Doku und Berichte\n" +
            "Orientierung zu Datenschutz, Schweigepflicht und § 8a",
            "Runs offline, even without a signal during home visits\n" +
            "No cloud, no sharing of case data\n" +
            "Wording help for notes and reports\n" +
            "Guidance on data protection, confidentiality and child protection",
            "Funciona sin conexión, incluso sin red en las visitas\n" +
            "Sin nube, sin compartir datos del caso\n" +
            "Ayuda para redactar documentación e informes\n" +
            "Orientación sobre protección de datos, secreto profesional y protección infantil",
            "Fonctionne hors ligne, même sans réseau lors des visites\n" +
            "Pas de cloud, aucun partage des données du dossier\n" +
            "Aide à la rédaction de notes et rapports\n" +
            "Orientation sur la protection des données, le secret et la protection de l'enfance");
        Add("Pro_DictationStructuring_Title",    "Diktat strukturieren",
            "Structure dictations",
            "Estructurar dictados",
            "Structurer les dictées");
        // The body lists five categories (observation, approach, assessment, agreements, next
        // steps) in the same order in every language. That order should be kept when any one
        // translation is edited.
        Add("Pro_DictationStructuring_Body",     "Nach dem Termin einfach im Auto diktieren: Die App sortiert in Beobachtung, Vorgehen, Einschätzung, Vereinbarungen und nächste Schritte – und legt Vereinbarungen und Aufgaben direkt an.",
            "Just dictate in the car after the appointment: the app sorts into observation, approach, assessment, agreements and next steps – and creates agreements and tasks right away.",
            "Dicte en el coche después de la cita: la app lo ordena en observación, intervención, valoración, acuerdos y próximos pasos, y crea acuerdos y tareas al momento.",
            "Dictez simplement dans la voiture après le rendez-vous : l'application trie en observation, démarche, évaluation, accords et prochaines étapes – et crée directement accords et tâches.");
        // Four items per language. The last item repeats the offline, on-device promise made in
        // the AI cards above.
        Add("Pro_DictationStructuring_Benefits", "Doku in Minuten statt am Abend\n" +
            "Vereinbarungen landen automatisch in der Fallakte\n" +
            "Nächste Schritte werden zu Aufgaben mit Erinnerung\n" +
            "Alles bleibt offline auf dem Gerät",
            "Notes in minutes instead of in the evening\n" +
            "Agreements land in the case file automatically\n" +
            "Next steps become tasks with reminders\n" +
            "Everything stays offline on your device",
            "Documentación en minutos en lugar de por la noche\n" +
            "Los acuerdos se guardan automáticamente en el expediente\n" +
            "Los próximos pasos se convierten en tareas con recordatorio\n" +
            "Todo permanece sin conexión en su dispositivo",
            "Notes en quelques minutes plutôt que le soir\n" +
            "Les accords arrivent automatiquement dans le dossier\n" +
            "Les prochaines étapes deviennent des tâches avec rappel\n" +
            "Tout reste hors ligne sur votre appareil");
        // The French title here differs from EL_Entry and EL_PageTitle further down, which use
        // "langage facile". The keys are independent, so a wording change in one does not carry
        // over to the others.
        Add("Pro_EasyLanguage_Title",            "Leichte Sprache",
            "Easy-read language",
            "Lectura fácil",
            "Facile à lire");
        // Describes a sheet to hand over and sign, which EL_Export and EL_SavePdf further down
        // label as the family sheet.
        Add("Pro_EasyLanguage_Body",             "Formuliert Ziele und Vereinbarungen verständlich für die Familie – als Blatt zum Mitgeben und Unterschreiben.",
            "Rewrites goals and agreements so the family can easily understand them – as a sheet to hand over and sign.",
            "Reformula objetivos y acuerdos de forma comprensible para la familia, como hoja para entregar y firmar.",
            "Reformule objectifs et accords de façon compréhensible pour la famille – sous forme de feuille à remettre et signer.");
        // Four items per language. Gendered forms are chosen per language: Spanish uses "la
        // profesional" and French "le/la professionnel·le", so they are not mirrored from German.
        Add("Pro_EasyLanguage_Benefits",         "Kurze Sätze, klare Worte, große Schrift\n" +
            "Wer macht was bis wann – auf einen Blick\n" +
            "Mit Unterschriftsfeldern für Familie und Fachkraft\n" +
            "Stärkt Beteiligung und Verbindlichkeit",
            "Short sentences, clear words, large print\n" +
            "Who does what by when – at a glance\n" +
            "With signature fields for family and professional\n" +
            "Strengthens participation and commitment",
            "Frases cortas, palabras claras, letra grande\n" +
            "Quién hace qué y hasta cuándo, de un vistazo\n" +
            "Con campos de firma para la familia y la profesional\n" +
            "Refuerza la participación y el compromiso",
            "Phrases courtes, mots clairs, grands caractères\n" +
            "Qui fait quoi et pour quand – d'un coup d'œil\n" +
            "Avec champs de signature pour la famille et le/la professionnel·le\n" +
            "Renforce la participation et l'engagement");
        // The same German title appears again, verbatim, under FM_Entry and FM_PageTitle, but as
        // separate literals. Renaming the feature therefore means editing three keys in four
        // languages.
        Add("Pro_FamilyMap_Title",               "Genogramm und Netzwerkkarte",
            "Genogram and eco-map",
            "Genograma y mapa de red",
            "Génogramme et carte du réseau");
        // Describes drawing family, addresses and the support network from the case's
        // participants. FM_Empty further down asks the user to enter exactly these first.
        Add("Pro_FamilyMap_Body",                "Zeichnet aus den Beteiligten des Falls automatisch Familie, Anschriften und Hilfenetz – zum Besprechen, Exportieren oder mit dem Stift Ergänzen.",
            "Automatically draws family, addresses and support network from the people in your case – to discuss, export or annotate with a pen.",
            "Dibuja automáticamente la familia, las direcciones y la red de apoyo a partir de las personas del caso, para comentarlo, exportarlo o completarlo con el lápiz.",
            "Dessine automatiquement la famille, les adresses et le réseau d'aide à partir des personnes du dossier – pour en discuter, l'exporter ou l'annoter au stylet.");
        // Four items per language. The "with or without names" item corresponds in wording to the
        // FM_ShowNames switch and its hint further down.
        Add("Pro_FamilyMap_Benefits",            "Kein Zeichnen von Hand mehr\n" +
            "Mit und ohne Namen – auch für Supervision\n" +
            "Als PDF oder Bild in die Fallakte\n" +
            "Immer aktuell, wenn sich Beteiligte ändern",
            "No more drawing by hand\n" +
            "With or without names – also for supervision\n" +
            "As a PDF or image in the case file\n" +
            "Always up to date when people change",
            "Ya no hay que dibujar a mano\n" +
            "Con o sin nombres, también para supervisión\n" +
            "Como PDF o imagen en el expediente\n" +
            "Siempre actualizado cuando cambian las personas",
            "Plus besoin de dessiner à la main\n" +
            "Avec ou sans noms – aussi pour la supervision\n" +
            "En PDF ou image dans le dossier\n" +
            "Toujours à jour quand les personnes changent");
        // Same wording as VG_Entry below in all four languages, but kept under a separate key.
        Add("Pro_CaseVignette_Title",            "Fallvignette für Supervision",
            "Case vignette for supervision",
            "Viñeta de caso para supervisión",
            "Vignette de cas pour supervision");
        // Promises roles instead of names and removed contact details. VG_Intro further down
        // repeats this and adds removal of exact dates and omission of child protection
        // assessments, so both texts need the same change if those rules are reworded.
        Add("Pro_CaseVignette_Body",             "Erstellt per Knopfdruck eine pseudonymisierte Fallbeschreibung für Supervision und kollegiale Beratung – Namen werden durch Rollen ersetzt, Kontaktdaten entfernt.",
            "Creates a pseudonymised case description for supervision and peer consultation at the push of a button – names are replaced by roles, contact details removed.",
            "Crea con un toque una descripción seudonimizada del caso para supervisión y consulta entre colegas: los nombres se sustituyen por roles y se eliminan los datos de contacto.",
            "Crée en un clic une description pseudonymisée du cas pour la supervision et l'intervision – les noms sont remplacés par des rôles, les coordonnées supprimées.");
        // Four items per language. The third item, the user's own question, matches
        // VG_QuestionLabel and VG_QuestionPlaceholder below.
        Add("Pro_CaseVignette_Benefits",         "Datenschutzkonform in die Fallbesprechung\n" +
            "Ausgangslage, Ziele und Verlauf kompakt\n" +
            "Eigene Fragestellung für die Beratung\n" +
            "Keine Zeit mehr fürs Schwärzen",
            "Into case consultation in a privacy-compliant way\n" +
            "Situation, goals and course in brief\n" +
            "Your own question for the consultation\n" +
            "No more time spent redacting",
            "A la consulta del caso respetando la protección de datos\n" +
            "Situación, objetivos y evolución de forma compacta\n" +
            "Su propia pregunta para la consulta\n" +
            "Sin perder tiempo tachando datos",
            "En consultation de cas dans le respect de la protection des données\n" +
            "Situation, objectifs et déroulement en bref\n" +
            "Votre propre question pour la consultation\n" +
            "Plus de temps perdu à caviarder");
        // From this card on, several _Benefits strings hold three items instead of four.
        Add("Pro_TextSnippets_Title",            "Textbausteine",
            "Text snippets",
            "Bloques de texto",
            "Modules de texte");
        Add("Pro_TextSnippets_Body",             "Wiederkehrende Formulierungen mit einem Tipp einfügen – eigene Bausteine oder die des Trägers.",
            "Insert recurring phrases with one tap – your own snippets or those of your organisation.",
            "Inserte frases recurrentes con un toque: sus propios bloques o los de su organización.",
            "Insérez des formulations récurrentes d'un geste – vos propres modules ou ceux de votre organisation.");
        // Three items per language, separated by \n, with no newline after the last.
        Add("Pro_TextSnippets_Benefits",         "Schneller dokumentieren\n" +
            "Einheitliche Fachsprache im Team\n" +
            "Tätigkeitsphrasen für Nachweise",
            "Document faster\n" +
            "Consistent professional language across the team\n" +
            "Activity phrases for service records",
            "Documenta más rápido\n" +
            "Lenguaje profesional uniforme en el equipo\n" +
            "Frases de actividad para justificantes",
            "Documentez plus vite\n" +
            "Langage professionnel homogène dans l'équipe\n" +
            "Formulations d'activité pour les justificatifs");
        Add("Pro_AdvancedExport_Title",          "Erweiterter Export",
            "Advanced export",
            "Exportación avanzada",
            "Export avancé");
        // Names four output formats in the same order in every language: PDF, Word, Excel, CSV.
        // Keep the order aligned if one is added or dropped.
        Add("Pro_AdvancedExport_Body",           "Export als PDF, Word, Excel oder CSV mit Vorlagen des Trägers, Profilen je Empfänger und Datenschutz-Bereinigung.",
            "Export as PDF, Word, Excel or CSV with your organisation's templates, profiles per recipient and privacy clean-up.",
            "Exporta en PDF, Word, Excel o CSV con plantillas de su organización, perfiles por destinatario y limpieza de datos.",
            "Export en PDF, Word, Excel ou CSV avec les modèles de votre organisation, des profils par destinataire et un nettoyage des données.");
        // Three items per language. The pseudonymisation item applies on export the same idea that
        // the vignette and genogram cards describe.
        Add("Pro_AdvancedExport_Benefits",       "Vorlagen und Export-Profile\n" +
            "Pseudonymisierung vor der Weitergabe\n" +
            "Verschlüsselte Pakete zum sicheren Teilen",
            "Templates and export profiles\n" +
            "Pseudonymisation before sharing\n" +
            "Encrypted packages for secure sharing",
            "Plantillas y perfiles de exportación\n" +
            "Seudonimización antes de compartir\n" +
            "Paquetes cifrados para compartir de forma segura",
            "Modèles et profils d'export\n" +
            "Pseudonymisation avant transmission\n" +
            "Paquets chiffrés pour un partage sécurisé");
        Add("Pro_PdfForms_Title",                "PDF-Formulare ausfüllen",
            "Fill in PDF forms",
            "Rellenar formularios PDF",
            "Remplir des formulaires PDF");
        Add("Pro_PdfForms_Body",                 "Formulare des Trägers oder Jugendamts direkt in der App ausfüllen – vorbelegt mit den Falldaten.",
            "Fill in the forms of your organisation or youth welfare office directly in the app – prefilled with case data.",
            "Rellene los formularios de su organización u oficina directamente en la app, con los datos del caso ya completados.",
            "Remplissez les formulaires de votre organisation ou du service directement dans l'application – pré-remplis avec les données du dossier.");
        // Three items per language. The third item, signatures on the device, also appears as
        // signature fields in the period report and easy-read benefits.
        Add("Pro_PdfForms_Benefits",             "Keine Doppeleingaben\n" +
            "Ablage in der E-Akte mit Aktenblatt\n" +
            "Unterschriften direkt am Gerät",
            "No double entry\n" +
            "Filed in the e-file with record sheet\n" +
            "Signatures directly on the device",
            "Sin duplicar datos\n" +
            "Archivado en el expediente electrónico con hoja de registro\n" +
            "Firmas directamente en el dispositivo",
            "Pas de double saisie\n" +
            "Classement dans le dossier numérique avec fiche\n" +
            "Signatures directement sur l'appareil");
        Add("Pro_PeriodReports_Title",           "Zeitraumberichte",
            "Period reports",
            "Informes por periodo",
            "Rapports périodiques");
        Add("Pro_PeriodReports_Body",            "Fasst Kontakte, Ziele, Vereinbarungen und besondere Ereignisse eines Zeitraums als Bericht zusammen.",
            "Summarises contacts, goals, agreements and special events of a period as a report.",
            "Resume contactos, objetivos, acuerdos y eventos especiales de un periodo en un informe.",
            "Résume contacts, objectifs, accords et événements particuliers d'une période sous forme de rapport.");
        // Three items per language. A cover page and signature fields are named here as export
        // elements.
        Add("Pro_PeriodReports_Benefits",        "Frei wählbarer Zeitraum\n" +
            "Inhalte per Schalter auswählen\n" +
            "Export mit Deckblatt und Unterschriftsfeldern",
            "Freely selectable period\n" +
            "Choose contents with switches\n" +
            "Export with cover page and signature fields",
            "Periodo libre\n" +
            "Selección del contenido con interruptores\n" +
            "Exportación con portada y campos de firma",
            "Période au choix\n" +
            "Contenus sélectionnés par interrupteurs\n" +
            "Export avec page de garde et champs de signature");
        // The German title means billing rates, while the English says "Rate agreements". The
        // German term reappears in PD_RevenueHint and PD_UnpricedFormat, so wording changes there
        // should follow this title.
        Add("Pro_RateAgreements_Title",          "Rechnungssätze",
            "Rate agreements",
            "Tarifas",
            "Grilles tarifaires");
        // Lists three things stored per measure: hourly rates, billing increments and quotas. The
        // quotas use the same term as the Deadline_Quota texts and PD_QuotaWarnings.
        Add("Pro_RateAgreements_Body",           "Leistungsvereinbarungen mit Stundensätzen, Taktung und Kontingenten je Maßnahme hinterlegen.",
            "Store service agreements with hourly rates, billing increments and quotas per measure.",
            "Guarda acuerdos de servicio con tarifas horarias, redondeo y contingentes por medida.",
            "Enregistrez les conventions de prestation avec taux horaires, arrondis et contingents par mesure.");
        // Three items per language. "Prices frozen per period" and "basis for the e-invoice" tie
        // this card to the EI_ keys at the end, where EI_Issue_AmountMismatch sends the user back
        // to these rates.
        Add("Pro_RateAgreements_Benefits",       "Richtige Beträge im Rechnungsentwurf\n" +
            "Preise werden je Zeitraum eingefroren\n" +
            "Grundlage für die E-Rechnung",
            "Correct amounts in the invoice draft\n" +
            "Prices are frozen per period\n" +
            "Basis for the e-invoice",
            "Importes correctos en el borrador de factura\n" +
            "Precios congelados por periodo\n" +
            "Base para la factura electrónica",
            "Montants exacts dans le projet de facture\n" +
            "Prix figés par période\n" +
            "Base de la facture électronique");
        // Records and invoice drafts card. Its _Body and _Benefits name the outputs per case and
        // per month.
        Add("Pro_TimeExports_Title",             "Nachweise und Rechnungsentwürfe",
            "Records and invoice drafts",
            "Justificantes y borradores de factura",
            "Justificatifs et projets de facture");
        Add("Pro_TimeExports_Body",              "Exportiert Tätigkeitsnachweise, Zeiten und Rechnungsentwürfe je Fall und Monat.",
            "Exports service records, times and invoice drafts per case and month.",
            "Exporta justificantes de actividad, tiempos y borradores de factura por caso y mes.",
            "Exporte justificatifs d'activité, temps et projets de facture par dossier et par mois.");
        // Three items per language: countersigned PDF records, times as CSV or Excel, and an
        // invoice draft with line items. EI_Issue_AmountMismatch compares line amounts against
        // that invoice draft.
        Add("Pro_TimeExports_Benefits",          "Nachweise mit Gegenzeichnung als PDF\n" +
            "Zeiten als CSV oder Excel\n" +
            "Rechnungsentwurf mit Positionen",
            "Countersigned records as PDF\n" +
            "Times as CSV or Excel\n" +
            "Invoice draft with line items",
            "Justificantes firmados en PDF\n" +
            "Tiempos en CSV o Excel\n" +
            "Borrador de factura con partidas",
            "Justificatifs contresignés en PDF\n" +
            "Temps en CSV ou Excel\n" +
            "Projet de facture avec lignes");
        // The two format names stay untranslated in every language because they are names of
        // e-invoice standards.
        Add("Pro_EInvoice_Title",                "E-Rechnung (XRechnung, ZUGFeRD)",
            "E-invoice (XRechnung, ZUGFeRD)",
            "Factura electrónica (XRechnung, ZUGFeRD)",
            "Facture électronique (XRechnung, ZUGFeRD)");
        // The body is split across two literals joined with +. The first literal ends in a space
        // in each language, so the standard name and the following word stay separated.
        Add("Pro_EInvoice_Body",                 "Erzeugt aus den eigenen Nachweisen eine XRechnung im Standard 3.0 " +
            "oder eine ZUGFeRD-Rechnung (PDF/A-3 mit eingebetteten Rechnungsdaten), wie sie Jugendämter und andere Behörden verlangen.",
            "Creates an XRechnung 3.0 e-invoice or a ZUGFeRD invoice (PDF/A-3 with embedded invoice data) " +
            "from your records, as required by youth welfare offices and other public authorities in Germany.",
            "Genera a partir de sus justificantes una XRechnung 3.0 o una factura ZUGFeRD " +
            "(PDF/A-3 con los datos de la factura incrustados), tal como exigen las autoridades públicas alemanas.",
            "Génère à partir de vos justificatifs une XRechnung 3.0 ou une facture ZUGFeRD " +
            "(PDF/A-3 avec données de facture intégrées), comme l'exigent les administrations allemandes.");
        // Five items per language, the longest benefit list in this method. The items refer to the
        // buyer reference, the tax modes, the PDF/A-3 plus XML output, pre-checks and sequential
        // numbering. The EI_ keys at the end label each of these separately, so a change to the
        // e-invoice feature usually touches both places.
        Add("Pro_EInvoice_Benefits",             "Leitweg-ID, Steuerbefreiung nach § 4 Nr. 25 UStG oder Kleinunternehmerregelung\n" +
            "ZUGFeRD 2.x (Profil EN 16931) als PDF/A-3 plus separate XML-Datei\n" +
            "Prüft alle Pflichtangaben vor dem Erzeugen\n" +
            "Fortlaufende Rechnungsnummern\n" +
            "Direkt ins E-Rechnungsportal hochladen",
            "Leitweg-ID, VAT exemption (§ 4 No. 25 UStG) or small-business scheme\n" +
            "ZUGFeRD 2.x (EN 16931 profile) as PDF/A-3 plus a separate XML file\n" +
            "Checks all mandatory fields before creating\n" +
            "Sequential invoice numbers\n" +
            "Upload straight to the e-invoicing portal",
            "Leitweg-ID, exención de IVA o régimen de pequeña empresa\n" +
            "ZUGFeRD 2.x (perfil EN 16931) como PDF/A-3 y archivo XML independiente\n" +
            "Comprueba todos los datos obligatorios antes de generar\n" +
            "Números de factura correlativos\n" +
            "Subida directa al portal de facturas",
            "Leitweg-ID, exonération de TVA ou régime des petites entreprises\n" +
            "ZUGFeRD 2.x (profil EN 16931) en PDF/A-3 avec fichier XML séparé\n" +
            "Vérifie toutes les mentions obligatoires avant la création\n" +
            "Numérotation continue des factures\n" +
            "Envoi direct vers le portail de facturation");
        // Third key with this German title, alongside PD_Entry and PD_PageTitle further down; each
        // is a separate literal.
        Add("Pro_PracticeDashboard_Title",       "Praxis-Übersicht",
            "Practice overview",
            "Resumen de actividad",
            "Vue d'ensemble de l'activité");
        Add("Pro_PracticeDashboard_Body",        "Eigene Stunden, Kilometer, Umsätze und offenen Punkte je Monat auf einen Blick – ideal für freiberufliche Fachkräfte.",
            "Your hours, kilometres, revenue and open items per month at a glance – ideal for freelance professionals.",
            "Sus horas, kilómetros, ingresos y pendientes por mes de un vistazo, ideal para profesionales autónomos.",
            "Vos heures, kilomètres, chiffre d'affaires et points ouverts par mois d'un coup d'œil – idéal pour les indépendant·es.");
        // Four items per language. The revenue comparison, documentation share, top cases and open
        // signatures correspond in wording to PD_ChangeFormat, PD_DocShareFormat, PD_TopCases and
        // PD_OpenSignatures.
        Add("Pro_PracticeDashboard_Benefits",    "Umsatz je Monat mit Vormonatsvergleich\n" +
            "Anteil der Dokuzeit an der Arbeitszeit\n" +
            "Fälle mit den meisten Stunden\n" +
            "Offene Unterschriften und Kontingentwarnungen",
            "Monthly revenue compared with the previous month\n" +
            "Share of documentation time in working time\n" +
            "Cases with the most hours\n" +
            "Open signatures and quota warnings",
            "Ingresos mensuales comparados con el mes anterior\n" +
            "Proporción del tiempo de documentación\n" +
            "Casos con más horas\n" +
            "Firmas pendientes y avisos de contingente",
            "Chiffre d'affaires mensuel comparé au mois précédent\n" +
            "Part du temps de documentation\n" +
            "Dossiers avec le plus d'heures\n" +
            "Signatures en attente et alertes de contingent");
        // Contact cards card. QR code and vCard keep their technical names in all four languages.
        Add("Pro_ContactCards_Title",            "Kontaktkarten und Vertretungen",
            "Contact cards and substitutes",
            "Tarjetas de contacto y suplencias",
            "Cartes de contact et remplacements");
        Add("Pro_ContactCards_Body",             "Eigene Kontaktdaten und Vertretungen per QR-Code oder vCard mit Familien und Netzwerkpartnern teilen.",
            "Share your contact details and substitutes via QR code or vCard with families and network partners.",
            "Comparta sus datos de contacto y suplencias por código QR o vCard con familias y colaboradores.",
            "Partagez vos coordonnées et remplaçant·es par QR code ou vCard avec les familles et partenaires.");
        // Three items per language. The QR code item names the home visit as its setting.
        Add("Pro_ContactCards_Benefits",         "Erreichbarkeiten und Vertretungen klar geregelt\n" +
            "QR-Code für den Hausbesuch\n" +
            "Als vCard direkt aus der App teilen",
            "Availability and substitutes clearly defined\n" +
            "QR code for home visits\n" +
            "Share as a vCard straight from the app",
            "Disponibilidad y suplencias claras\n" +
            "Código QR para las visitas\n" +
            "Envío de la vCard directamente desde la app",
            "Disponibilités et remplacements clairement définis\n" +
            "QR code pour les visites\n" +
            "Partage en vCard directement depuis l'application");
        // The French title speaks of families where the other languages speak of clients, another
        // case of adapted wording.
        Add("Pro_ClientScheduling_Title",        "Terminfindung mit Klient:innen",
            "Scheduling with clients",
            "Agendar con clientes",
            "Planification avec les familles");
        Add("Pro_ClientScheduling_Body",         "Findet freie Termine über die Kalender der Beteiligten hinweg – mit Fahrzeiten und festen Verpflichtungen.",
            "Finds free slots across the calendars of everyone involved – including travel times and fixed commitments.",
            "Encuentra huecos libres en los calendarios de todas las personas implicadas, con desplazamientos y compromisos fijos.",
            "Trouve des créneaux libres dans les calendriers de toutes les personnes concernées – avec temps de trajet et engagements fixes.");
        // Three items per language. School and daycare hours are examples of the fixed commitments
        // named in the body.
        Add("Pro_ClientScheduling_Benefits",     "Weniger Abstimmungs-Telefonate\n" +
            "Schul- und Kitazeiten berücksichtigt\n" +
            "Termine direkt anlegen",
            "Fewer coordination calls\n" +
            "School and daycare hours taken into account\n" +
            "Create appointments directly",
            "Menos llamadas para coordinar\n" +
            "Tiene en cuenta horarios escolares\n" +
            "Crea citas directamente",
            "Moins d'appels de coordination\n" +
            "Horaires d'école et de crèche pris en compte\n" +
            "Création directe des rendez-vous");
        // Backups card. It is the one card in this method whose benefits state a numeric allowance
        // for the free tier.
        Add("Pro_UnlimitedBackups_Title",        "Unbegrenzte Backups",
            "Unlimited backups",
            "Copias de seguridad ilimitadas",
            "Sauvegardes illimitées");
        // Gives examples of storage locations. According to the benefits below, only Pro allows
        // locations off the device.
        Add("Pro_UnlimitedBackups_Body",         "Beliebig oft sichern und den Speicherort frei wählen – zum Beispiel iCloud Drive, einen USB-Stick oder das Netzlaufwerk des Trägers.",
            "Back up as often as you like and choose any location – for example iCloud Drive, a USB stick or your organisation's network drive.",
            "Haga copias tantas veces como quiera y elija libremente la ubicación, por ejemplo iCloud Drive, un USB o la unidad de red de su organización.",
            "Sauvegardez aussi souvent que vous voulez et choisissez librement l'emplacement – par exemple iCloud Drive, une clé USB ou le lecteur réseau de votre organisation.");
        // Four items per language. The first is labelled as the free tier, the next two as Pro, so
        // the tiers read apart. From the text: the free tier allows one backup per week on this
        // device, and Pro lifts both that limit and the location restriction. The "Pro:" label is
        // the same in every language except French, which puts a space before the colon.
        Add("Pro_UnlimitedBackups_Benefits",     "Kostenlos: eine Sicherung pro Woche auf diesem Gerät\n" +
            "Pro: beliebig viele Sicherungen\n" +
            "Pro: Speicherort frei wählbar, auch außerhalb des Geräts\n" +
            "Immer verschlüsselt mit dem eigenen Passwort",
            "Free: one backup per week on this device\n" +
            "Pro: as many backups as you like\n" +
            "Pro: choose any location, including off the device\n" +
            "Always encrypted with your password",
            "Gratis: una copia por semana en este dispositivo\n" +
            "Pro: todas las copias que quiera\n" +
            "Pro: ubicación libre, también fuera del dispositivo\n" +
            "Siempre cifrada con su contraseña",
            "Gratuit : une sauvegarde par semaine sur cet appareil\n" +
            "Pro : autant de sauvegardes que vous voulez\n" +
            "Pro : emplacement libre, y compris hors de l'appareil\n" +
            "Toujours chiffrée avec votre mot de passe");
        // The body names the end of approvals and upcoming help plan meetings, the same two events
        // that Deadline_ApprovalEndingFormat and Deadline_MeetingFormat further down format.
        Add("Pro_DeadlineNotifications_Title",   "Fristen-Erinnerungen",
            "Deadline reminders",
            "Recordatorios de plazos",
            "Rappels d'échéances");
        Add("Pro_DeadlineNotifications_Body",    "Erinnert per Mitteilung rechtzeitig an das Ende von Bewilligungen und an anstehende Hilfeplangespräche.",
            "Reminds you by notification in good time about approvals ending and upcoming help plan meetings.",
            "Le avisa a tiempo con una notificación del fin de las autorizaciones y de las próximas reuniones del plan de ayuda.",
            "Vous rappelle à temps par notification la fin des autorisations et les réunions du plan d'aide à venir.");
        // Four items per language. The reminder offsets are plain numbers inside the text: 4 weeks
        // and 1 week before an approval ends, and 1 week and 1 day before a help plan meeting. The
        // quotation marks around "Today" follow each language's convention: „…“ in German, “…” in
        // English, «…» in Spanish and « … » with inner spaces in French.
        Add("Pro_DeadlineNotifications_Benefits","4 Wochen und 1 Woche vor Bewilligungsende\n" +
            "1 Woche und 1 Tag vor dem Hilfeplangespräch\n" +
            "Ohne Fallnamen auf dem Sperrbildschirm\n" +
            "Die Übersicht in „Heute“ bleibt kostenlos",
            "4 weeks and 1 week before an approval ends\n" +
            "1 week and 1 day before the help plan meeting\n" +
            "No case names on the lock screen\n" +
            "The overview in “Today” stays free",
            "4 semanas y 1 semana antes del fin de la autorización\n" +
            "1 semana y 1 día antes de la reunión\n" +
            "Sin nombres de casos en la pantalla de bloqueo\n" +
            "El resumen en «Hoy» sigue siendo gratuito",
            "4 semaines et 1 semaine avant la fin d'une autorisation\n" +
            "1 semaine et 1 jour avant la réunion du plan d'aide\n" +
            "Sans nom de dossier sur l'écran verrouillé\n" +
            "La vue « Aujourd'hui » reste gratuite");

        // Vignette 6: Kinderschutz / § 8a
        Add("DocType_ChildProtection",
            "Gefährdungseinschätzung (§ 8a)",
            "Child protection assessment (§ 8a)",
            "Valoración de riesgo (§ 8a)",
            "Évaluation du danger (§ 8a)");
        // Document type name for the development report. DR_PageTitle further down carries the
        // same words under another key.
        Add("DocType_DevelopmentReport",
            "Entwicklungsbericht",
            "Development report",
            "Informe de desarrollo",
            "Rapport d'évolution");
        // Heading for a case's tools. Tools_ProHint near the end explains the PRO mark that tools
        // may carry.
        Add("Case_Tools",
            "Werkzeuge",
            "Tools",
            "Herramientas",
            "Outils");
        // Entry label for the assessment. CP_PageTitle below reuses DocType_ChildProtection's
        // wording without the section reference.
        Add("CP_Entry",
            "Kinderschutz (§ 8a)",
            "Child protection (§ 8a)",
            "Protección infantil (§ 8a)",
            "Protection de l'enfance (§ 8a)");
        Add("CP_PageTitle",
            "Gefährdungseinschätzung",
            "Child protection assessment",
            "Valoración de riesgo",
            "Évaluation du danger");
        // Built from four literal pieces per language joined by +. Every piece but the last ends
        // in a space; that is what keeps words such as "Die" and "Einschätzung" apart after
        // concatenation. Splitting a line anywhere else needs the same trailing space.
        Add("CP_Intro",
            "Strukturierte Dokumentation nach § 8a SGB VIII. Die " +
            "Einschätzung ersetzt keine fachliche Beratung und keine " +
            "Absprache nach der Vereinbarung des Trägers mit dem " +
            "Jugendamt.",
            "Structured documentation according to § 8a SGB VIII. The " +
            "assessment does not replace professional consultation or " +
            "the procedure agreed between your organisation and the " +
            "youth welfare office.",
            "Documentación estructurada según el § 8a SGB VIII. No " +
            "sustituye la consulta profesional ni el procedimiento " +
            "acordado entre su organización y la oficina de menores.",
            "Documentation structurée selon le § 8a SGB VIII. Elle ne " +
            "remplace ni la consultation professionnelle ni la " +
            "procédure convenue entre votre organisation et le service " +
            "de l'aide à l'enfance.");
        // English and French share the word "Date", so the two literals are identical.
        Add("CP_Date",
            "Datum",
            "Date",
            "Fecha",
            "Date");
        // The slash form covers one or several children, so the placeholder works without a count.
        Add("CP_ChildrenPlaceholder",
            "Betroffene Kinder/Jugendliche",
            "Children/young people concerned",
            "Niños/jóvenes afectados",
            "Enfants/jeunes concernés");
        // The step headings carry their number inside the text (1. to 6.). Reordering or inserting
        // a step means renumbering these literals in all four languages, because nothing here
        // computes the numbers.
        Add("CP_Step1",
            "1. Anlass",
            "1. Occasion",
            "1. Motivo",
            "1. Motif");
        // By its wording, step two pairs with CP_Issue_NoIndicators, the gap message for
        // indications that were not selected.
        Add("CP_Step2",
            "2. Gewichtige Anhaltspunkte",
            "2. Significant indications",
            "2. Indicios importantes",
            "2. Indices sérieux");
        // Step three groups the assessment result (CP_RatingPicker, CP_RatingReasonPlaceholder)
        // with the specialist consultation texts (CP_ExpertHint, CP_ExpertConsulted,
        // CP_ExpertNamePlaceholder).
        Add("CP_Step3",
            "3. Einschätzung und Fachberatung",
            "3. Assessment and specialist advice",
            "3. Valoración y asesoramiento",
            "3. Évaluation et conseil spécialisé");
        // Step four matches CP_GuardiansSwitch, CP_ChildSwitch, CP_InvolvementHint and
        // CP_InvolvementPlaceholder by wording.
        Add("CP_Step4",
            "4. Beteiligung",
            "4. Involvement",
            "4. Participación",
            "4. Implication");
        // The plan and the support have separate placeholders below, but they share a single gap
        // message, CP_Issue_ProtectionPlanMissing, which names both.
        Add("CP_Step5",
            "5. Schutzplan und Hilfen",
            "5. Protection plan and support",
            "5. Plan de protección y ayudas",
            "5. Plan de protection et aides");
        // Step six pairs with CP_YouthOfficeSwitch and its contact placeholder. Its gap message,
        // CP_Issue_YouthOfficeNotInformed, names acute risk as its condition.
        Add("CP_Step6",
            "6. Information des Jugendamts",
            "6. Informing the youth welfare office",
            "6. Información a la oficina de menores",
            "6. Information du service de l'aide à l'enfance");
        // Label for the free-text observations. CP_ObservationsPlaceholder gives the guidance, and
        // CP_Issue_ObservationsMissing is the matching gap message.
        Add("CP_ObservationsLabel",
            "Beobachtungen und Schilderungen",
            "Observations and accounts",
            "Observaciones y relatos",
            "Observations et récits");
        // Asks for facts kept apart from evaluations. The two literals per language are joined
        // with a trailing space on the first.
        Add("CP_ObservationsPlaceholder",
            "Was wurde wann von wem beobachtet oder berichtet? Tatsachen " +
            "getrennt von Bewertungen festhalten.",
            "What was observed or reported, when and by whom? Keep facts " +
            "separate from evaluations.",
            "¿Qué se observó o relató, cuándo y quién? Separe los hechos " +
            "de las valoraciones.",
            "Qu'a-t-on observé ou rapporté, quand et qui ? Séparez les " +
            "faits des appréciations.");
        // Label for the picker holding the result of the assessment. CP_RatingReasonPlaceholder
        // below is the free-text reason that goes with it.
        Add("CP_RatingPicker",
            "Ergebnis der Einschätzung",
            "Result of the assessment",
            "Resultado de la valoración",
            "Résultat de l'évaluation");
        Add("CP_RatingReasonPlaceholder",
            "Begründung der Einschätzung",
            "Reasons for the assessment",
            "Motivos de la valoración",
            "Motifs de l'évaluation");
        // Names two conditions, a risk that cannot be ruled out and an acute risk, under which the
        // specialist must be consulted. CP_ExpertConsulted and CP_Issue_ExpertNotConsulted are the
        // switch and the gap message on the same topic.
        Add("CP_ExpertHint",
            "Bei nicht auszuschließender oder akuter Gefährdung ist eine " +
            "insoweit erfahrene Fachkraft beratend hinzuzuziehen.",
            "If a risk cannot be ruled out or is acute, a child protection " +
            "specialist must be consulted.",
            "Si no se puede descartar un riesgo o es agudo, debe consultarse " +
            "a una persona experta en protección infantil.",
            "Si un danger ne peut être exclu ou est aigu, un·e spécialiste " +
            "de la protection de l'enfance doit être consulté·e.");
        // Switch label. The specialist's name and service go into the field described by
        // CP_ExpertNamePlaceholder.
        Add("CP_ExpertConsulted",
            "Insoweit erfahrene Fachkraft hinzugezogen",
            "Child protection specialist consulted",
            "Persona experta consultada",
            "Spécialiste consulté·e");
        Add("CP_ExpertNamePlaceholder",
            "Name und Stelle der Fachkraft",
            "Name and service of the specialist",
            "Nombre y servicio de la persona experta",
            "Nom et service du/de la spécialiste");
        // Guardians and the child each have their own switch, so involvement is recorded
        // separately for each.
        Add("CP_GuardiansSwitch",
            "Personensorgeberechtigte einbezogen",
            "Guardians involved",
            "Tutores implicados",
            "Titulaires de l'autorité parentale impliqué·es");
        // Spanish uses "menor" to cover child and young person in one word, where the other
        // languages use a slash form.
        Add("CP_ChildSwitch",
            "Kind/Jugendliche:r einbezogen",
            "Child/young person involved",
            "Menor implicado",
            "Enfant/jeune impliqué·e");
        // Gives an example reason in parentheses for not involving someone. The reason itself goes
        // into CP_InvolvementPlaceholder's field, and CP_Issue_InvolvementReasonMissing is the gap
        // message.
        Add("CP_InvolvementHint",
            "Bitte begründen, warum die Einbeziehung unterblieben ist " +
            "(z. B. weil sie den wirksamen Schutz in Frage stellen würde).",
            "Please explain why involvement did not take place " +
            "(e.g. because it would jeopardise effective protection).",
            "Explique por qué no hubo participación " +
            "(p. ej., porque pondría en riesgo la protección efectiva).",
            "Merci d'expliquer pourquoi l'implication n'a pas eu lieu " +
            "(p. ex. parce qu'elle compromettrait la protection effective).");
        Add("CP_InvolvementPlaceholder",
            "Anmerkungen zur Beteiligung",
            "Notes on involvement",
            "Notas sobre la participación",
            "Remarques sur l'implication");
        // Support and plan get separate fields, while CP_Issue_ProtectionPlanMissing below reports
        // "plan or support" as one item.
        Add("CP_SupportPlaceholder",
            "Angebotene oder vermittelte Hilfen",
            "Support offered or arranged",
            "Ayudas ofrecidas o gestionadas",
            "Aides proposées ou organisées");
        // Poses the who-does-what-by-when question that Pro_EasyLanguage_Benefits also uses for
        // family agreements.
        Add("CP_PlanPlaceholder",
            "Schutzvereinbarungen: wer macht was bis wann?",
            "Protection agreements: who does what by when?",
            "Acuerdos de protección: ¿quién hace qué y cuándo?",
            "Accords de protection : qui fait quoi pour quand ?");
        // Review date switch. CP_Issue_ReviewDateMissing is the matching gap text.
        Add("CP_ReviewSwitch",
            "Überprüfungstermin festlegen",
            "Set a review date",
            "Fijar fecha de revisión",
            "Fixer une date de réexamen");
        // Records the information step of step six. The placeholder below asks for the contact
        // person and the channel used.
        Add("CP_YouthOfficeSwitch",
            "Jugendamt informiert",
            "Youth welfare office informed",
            "Oficina informada",
            "Service informé");
        // The channel examples (phone, fax, in person) appear in the same order in every language.
        Add("CP_YouthOfficeContactPlaceholder",
            "Ansprechperson und Weg (Telefon, Fax, persönlich)",
            "Contact person and channel (phone, fax, in person)",
            "Persona de contacto y vía (teléfono, fax, en persona)",
            "Interlocuteur et canal (téléphone, fax, en personne)");
        // Title of the acute-risk notice. CP_AcuteText and CP_CallEmergency complete it.
        Add("CP_AcuteTitle",
            "Akute Gefährdung",
            "Acute risk",
            "Riesgo agudo",
            "Danger aigu");
        // The numbers 110 and 112 are written literally in every language and must stay identical,
        // since the text tells the user to dial them. German and French use four literal pieces,
        // English and Spanish three; each piece but the last ends in a space.
        Add("CP_AcuteText",
            "Bei akuter Gefahr für Leib und Leben sofort Polizei (110) " +
            "oder Rettungsdienst (112) rufen und das Jugendamt " +
            "unverzüglich informieren. Die Dokumentation kann danach " +
            "erfolgen.",
            "If there is an acute danger to life and limb, call the police " +
            "(110) or emergency services (112) immediately and inform the " +
            "youth welfare office without delay. You can document afterwards.",
            "Ante un peligro agudo para la vida o la integridad, llame de " +
            "inmediato a la policía (110) o a emergencias (112) e informe sin " +
            "demora a la oficina de menores. Puede documentarlo después.",
            "En cas de danger aigu pour la vie ou l'intégrité, appelez " +
            "immédiatement la police (110) ou les secours (112) et informez " +
            "sans délai le service de l'aide à l'enfance. La documentation " +
            "peut attendre.");
        // Repeats only the police number 110, the first of the two numbers in CP_AcuteText.
        Add("CP_CallEmergency",
            "Polizei 110 anrufen",
            "Call police (110)",
            "Llamar a la policía (110)",
            "Appeler la police (110)");
        // Describes a life cycle: saved as a draft, unchangeable once finalised, and a later
        // reassessment creates a new record instead of editing the old one. CP_SavedDesktop at the
        // end is a separate saved message that does not mention the draft state.
        Add("CP_Disclaimer",
            "Die Einschätzung wird als Entwurf in der Falldokumentation " +
            "gespeichert. Nach dem Abschließen ist sie unveränderlich; für " +
            "eine spätere Neubewertung wird eine neue Einschätzung angelegt.",
            "The assessment is saved as a draft in the case documentation. " +
            "Once finalised it cannot be changed; for a later reassessment " +
            "you create a new assessment.",
            "La valoración se guarda como borrador en la documentación del " +
            "caso. Una vez cerrada no se puede modificar; para una nueva " +
            "valoración cree otra.",
            "L'évaluation est enregistrée comme brouillon dans la " +
            "documentation du dossier. Une fois clôturée, elle n'est plus " +
            "modifiable ; pour une réévaluation, créez une nouvelle évaluation.");
        Add("CP_Save",
            "Einschätzung speichern",
            "Save assessment",
            "Guardar valoración",
            "Enregistrer l'évaluation");
        // Title of the incomplete-data prompt. CP_IssuesMessageFormat is its body, and
        // CP_SaveAnyway and CP_Complete are its two choices.
        Add("CP_IssuesTitle",
            "Angaben unvollständig",
            "Incomplete information",
            "Datos incompletos",
            "Informations incomplètes");
        // One slot, {0}, sits on its own line between a lead sentence and a blank line, so the
        // filler may span several lines. For example, filled with "Observations missing", the
        // English shows that item under "The following points are still missing:", then an empty
        // line and the sentence saying the user can still save.
        Add("CP_IssuesMessageFormat",
            "Folgende Punkte fehlen noch:\n{0}\n\n" +
            "Die Einschätzung lässt sich trotzdem speichern und später ergänzen.",
            "The following points are still missing:\n{0}\n\n" +
            "You can still save and complete them later.",
            "Aún faltan los siguientes puntos:\n{0}\n\n" +
            "Puede guardar igualmente y completarlo después.",
            "Les points suivants manquent encore :\n{0}\n\n" +
            "Vous pouvez tout de même enregistrer et compléter plus tard.");
        // Save despite gaps. CP_Complete below is the other choice: go back and fill them.
        Add("CP_SaveAnyway",
            "Trotzdem speichern",
            "Save anyway",
            "Guardar igualmente",
            "Enregistrer quand même");
        Add("CP_Complete",
            "Ergänzen",
            "Complete",
            "Completar",
            "Compléter");
        // Plain saved message. CP_SavedWithTasksFormat below is the variant for when follow-up
        // tasks were created.
        Add("CP_Saved",
            "Die Einschätzung wurde gespeichert.",
            "The assessment has been saved.",
            "La valoración se ha guardado.",
            "L'évaluation a été enregistrée.");
        // One slot for the task count. The "(n)"/"(s)" plural suffix lets one text serve any
        // count; with 2, the English reads "2 follow-up task(s) have been created." German and
        // English are split in two literals with a trailing space, while Spanish and French are
        // single literals.
        Add("CP_SavedWithTasksFormat",
            "Die Einschätzung wurde gespeichert. {0} Folgeaufgabe(n) wurden " +
            "angelegt.",
            "The assessment has been saved. {0} follow-up task(s) have been " +
            "created.",
            "La valoración se ha guardado. Se han creado {0} tarea(s) de seguimiento.",
            "L'évaluation a été enregistrée. {0} tâche(s) de suivi ont été créées.");
        // The CP_Issue_ texts are short noun phrases rather than sentences, suited to being listed
        // one per line. Each matches one requirement of the assessment screen by its wording.
        Add("CP_Issue_NoIndicators",
            "Keine Anhaltspunkte ausgewählt",
            "No indications selected",
            "No se han seleccionado indicios",
            "Aucun indice sélectionné");
        Add("CP_Issue_ObservationsMissing",
            "Beobachtungen fehlen",
            "Observations missing",
            "Faltan observaciones",
            "Observations manquantes");
        Add("CP_Issue_ExpertNotConsulted",
            "Insoweit erfahrene Fachkraft nicht dokumentiert",
            "Child protection specialist not documented",
            "Persona experta no documentada",
            "Spécialiste non documenté·e");
        // Like its neighbours, it names what is missing without a verb.
        Add("CP_Issue_InvolvementReasonMissing",
            "Begründung zur fehlenden Beteiligung",
            "Reason for missing involvement",
            "Motivo de la falta de participación",
            "Motif de l'absence d'implication");
        Add("CP_Issue_ProtectionPlanMissing",
            "Schutzplan oder Hilfen fehlen",
            "Protection plan or support missing",
            "Falta plan de protección o ayudas",
            "Plan de protection ou aides manquants");
        // Unlike the other CP_Issue_ items, this one states its condition, acute risk, inside the
        // text itself.
        Add("CP_Issue_YouthOfficeNotInformed",
            "Jugendamt bei akuter Gefährdung nicht informiert",
            "Youth welfare office not informed despite acute risk",
            "Oficina no informada pese a riesgo agudo",
            "Service non informé malgré un danger aigu");
        Add("CP_Issue_ReviewDateMissing",
            "Überprüfungstermin fehlt",
            "Review date missing",
            "Falta la fecha de revisión",
            "Date de réexamen manquante");
        // Vignette 7: Deadlines and quotas
        Add("Deadline_Section",
            "Fristen und Kontingente",
            "Deadlines and quotas",
            "Plazos y contingentes",
            "Échéances et contingents");
        // One slot completes the sentence after "ends", so it takes a relative phrase. With
        // Deadline_Tomorrow as filler, the English reads "Approval ends tomorrow"; with
        // Deadline_InDaysFormat filled with 12, it reads "Approval ends in 12 days".
        Add("Deadline_ApprovalEndingFormat",
            "Bewilligung endet {0}",
            "Approval ends {0}",
            "La autorización termina {0}",
            "L'autorisation se termine {0}");
        // The slot is a count of days, so 5 gives "Approval expired 5 days ago". It is the
        // past-tense counterpart of the text above.
        Add("Deadline_ApprovalEndedFormat",
            "Bewilligung seit {0} Tagen abgelaufen",
            "Approval expired {0} days ago",
            "Autorización vencida hace {0} días",
            "Autorisation expirée depuis {0} jours");
        // One slot after the meeting label, filled the same way as the approval text, as in "Help
        // plan meeting today".
        Add("Deadline_MeetingFormat",
            "Hilfeplangespräch {0}",
            "Help plan meeting {0}",
            "Reunión del plan de ayuda {0}",
            "Réunion du plan d'aide {0}");
        // The due and overdue review texts mirror the approval pair: the due form takes a relative
        // phrase, the overdue form a number of days, so 3 gives "Help plan review overdue by 3
        // days".
        Add("Deadline_ReviewDueFormat",
            "Hilfeplan-Überprüfung fällig {0}",
            "Help plan review due {0}",
            "Revisión del plan de ayuda {0}",
            "Réexamen du plan d'aide {0}");
        Add("Deadline_ReviewOverdueFormat",
            "Hilfeplan-Überprüfung seit {0} Tagen fällig",
            "Help plan review overdue by {0} days",
            "Revisión del plan de ayuda vencida hace {0} días",
            "Réexamen du plan d'aide en retard de {0} jours");
        // The slot comes before a space and a percent sign in every language; with 85, the English
        // reads "85 % of the quota used".
        Add("Deadline_QuotaHighFormat",
            "{0} % des Kontingents verbraucht",
            "{0} % of the quota used",
            "{0} % del contingente usado",
            "{0} % du contingent utilisé");
        // A fixed text with no slot, for a quota used beyond its limit.
        Add("Deadline_QuotaExceeded",
            "Kontingent überschritten",
            "Quota exceeded",
            "Contingente superado",
            "Contingent dépassé");
        // Spanish and French put an article before the slot ("el", "au"), which fits a date rather
        // than a relative phrase such as Deadline_Tomorrow.
        Add("Deadline_QuotaForecastFormat",
            "Kontingent reicht bei gleichem Tempo bis {0}",
            "At the current pace the quota lasts until {0}",
            "Al ritmo actual el contingente alcanza hasta el {0}",
            "Au rythme actuel, le contingent suffit jusqu'au {0}");
        // Deadline_Today, Deadline_Tomorrow and Deadline_InDaysFormat are lower-case in all four
        // languages, which suits placement inside the sentences above rather than at the start of
        // a line.
        Add("Deadline_Today",
            "heute",
            "today",
            "hoy",
            "aujourd'hui");
        Add("Deadline_Tomorrow",
            "morgen",
            "tomorrow",
            "mañana",
            "demain");
        // With 3, the four texts read "in 3 Tagen", "in 3 days", "en 3 días" and "dans 3 jours".
        Add("Deadline_InDaysFormat",
            "in {0} Tagen",
            "in {0} days",
            "en {0} días",
            "dans {0} jours");
        // Vignette 8: Development report
        Add("DR_Entry",
            "Entwicklungsbericht erstellen",
            "Create development report",
            "Crear informe de desarrollo",
            "Créer un rapport d'évolution");
        // Same words as DocType_DevelopmentReport, under a separate key.
        Add("DR_PageTitle",
            "Entwicklungsbericht",
            "Development report",
            "Informe de desarrollo",
            "Rapport d'évolution");
        // States that the user adds the assessment and recommendation. DR_Footnote below adds that
        // child protection assessments stay out of the report.
        Add("DR_Intro",
            "Die App stellt Rahmen, Verlauf, Ziele und Vereinbarungen des " +
            "Zeitraums zusammen und legt daraus einen bearbeitbaren " +
            "Berichtsentwurf in der Falldokumentation an. Einschätzung und " +
            "Empfehlung ergänzt die Fachkraft selbst.",
            "The app compiles setting, course, goals and agreements for the " +
            "period and creates an editable report draft in the case " +
            "documentation. You add the assessment and recommendation yourself.",
            "La app recopila el marco, la evolución, los objetivos y los " +
            "acuerdos del periodo y crea un borrador editable en la " +
            "documentación del caso. Usted añade la valoración y la " +
            "recomendación.",
            "L'application rassemble cadre, déroulement, objectifs et accords " +
            "de la période et crée un brouillon modifiable dans la " +
            "documentation du dossier. Vous ajoutez l'évaluation et la " +
            "recommandation.");
        // Label for the AI pre-writing choice. DR_UseAiHint and DR_NoAiHint below describe the two
        // outcomes.
        Add("DR_UseAi",
            "Mit Offline-KI vorformulieren",
            "Pre-write with offline AI",
            "Redactar con IA sin conexión",
            "Pré-rédiger avec l'IA hors ligne");
        // Gives a duration of up to a minute; it is the only timing estimate shown to the user in
        // this method.
        Add("DR_UseAiHint",
            "Fasst Verlauf und Ziele in Fließtext zusammen. Dauert je nach " +
            "Gerät bis zu einer Minute.",
            "Summarises course and goals in running text. Takes up to a " +
            "minute depending on the device.",
            "Resume la evolución y los objetivos en texto continuo. Puede " +
            "tardar hasta un minuto.",
            "Résume le déroulement et les objectifs en texte suivi. Peut " +
            "prendre jusqu'à une minute.");
        // The non-AI outcome: key statements taken over with their dates, the same date-backed
        // promise as Pro_ReportAssistant_Benefits.
        Add("DR_NoAiHint",
            "Ohne KI werden die wichtigsten Aussagen aus der Dokumentation " +
            "mit Datum übernommen.",
            "Without AI, the key statements from your documentation are " +
            "taken over with their dates.",
            "Sin IA se incluyen las afirmaciones clave de su documentación " +
            "con su fecha.",
            "Sans IA, les principales affirmations de votre documentation " +
            "sont reprises avec leur date.");
        Add("DR_Generate",
            "Berichtsentwurf erstellen",
            "Create report draft",
            "Crear borrador del informe",
            "Créer le brouillon du rapport");
        // States the same exclusion as VG_Intro, which also leaves child protection assessments
        // out; the two texts concern different outputs.
        Add("DR_Footnote",
            "Kinderschutz-Einschätzungen werden nicht in den Bericht " +
            "übernommen.",
            "Child protection assessments are not included in the report.",
            "Las valoraciones de protección infantil no se incluyen en el " +
            "informe.",
            "Les évaluations de protection de l'enfance ne sont pas reprises " +
            "dans le rapport.");
        // Message for a period whose end precedes its start, sharing the DR_ prefix with the
        // DR_From and DR_To labels at the top of this method.
        Add("DR_PeriodInvalid",
            "Das Ende des Zeitraums liegt vor dem Beginn.",
            "The end of the period is before its start.",
            "El fin del periodo es anterior al inicio.",
            "La fin de la période précède son début.");
        // DR_Collecting, DR_Composing and DR_Writing are progress texts. German and English put a
        // space before the ellipsis; Spanish and French do not.
        Add("DR_Collecting",
            "Daten werden zusammengestellt …",
            "Collecting data …",
            "Recopilando datos…",
            "Collecte des données…");
        Add("DR_Composing",
            "Bericht wird erstellt …",
            "Creating report …",
            "Creando informe…",
            "Création du rapport…");
        Add("DR_Writing",
            "Die Offline-KI formuliert den Bericht …",
            "The offline AI is writing the report …",
            "La IA sin conexión está redactando el informe…",
            "L'IA hors ligne rédige le rapport…");
        // Vignette 9: Easy-read language
        Add("EL_Entry",
            "Vereinbarungen in Leichter Sprache",
            "Agreements in easy-read language",
            "Acuerdos en lectura fácil",
            "Accords en langage facile");
        // In French this says "Langage facile", like EL_Entry, and not "Facile à lire" as in
        // Pro_EasyLanguage_Title.
        Add("EL_PageTitle",
            "Leichte Sprache",
            "Easy-read language",
            "Lectura fácil",
            "Langage facile");
        // States that every text can be adjusted before export, so the simplified texts are
        // editable. EL_AiUsed asks the user to check the AI version.
        Add("EL_Intro",
            "Offene Ziele und Vereinbarungen in einfachen Worten – zum " +
            "Mitgeben an die Familie. Jeder Text lässt sich vor dem Export " +
            "anpassen.",
            "Open goals and agreements in simple words – to give to the " +
            "family. You can adjust every text before exporting.",
            "Objetivos y acuerdos abiertos en palabras sencillas, para " +
            "entregar a la familia. Puede ajustar cada texto antes de " +
            "exportar.",
            "Objectifs et accords ouverts en mots simples – à remettre à la " +
            "famille. Vous pouvez adapter chaque texte avant l'export.");
        // By wording, EL_AiUsed marks text rewritten by the AI, EL_Rewrite is the button for the
        // rewrite, and EL_AiFailed is the message when it fails.
        Add("EL_AiUsed",
            "Mit der Offline-KI umformuliert – bitte prüfen.",
            "Rewritten with the offline AI – please check.",
            "Reformulado con la IA sin conexión; revíselo.",
            "Reformulé avec l'IA hors ligne – merci de vérifier.");
        Add("EL_Rewrite",
            "Mit Offline-KI vereinfachen",
            "Simplify with offline AI",
            "Simplificar con IA sin conexión",
            "Simplifier avec l'IA hors ligne");
        // States the fallback: the simplified version is kept, so a failed AI rewrite leaves the
        // earlier text in place.
        Add("EL_AiFailed",
            "Die KI konnte die Texte nicht umformulieren. Die vereinfachte " +
            "Fassung bleibt erhalten.",
            "The AI could not rewrite the texts. The simplified version is " +
            "kept.",
            "La IA no pudo reformular los textos. Se mantiene la versión " +
            "simplificada.",
            "L'IA n'a pas pu reformuler les textes. La version simplifiée " +
            "est conservée.");
        // Empty-state message for a case with neither open goals nor open agreements.
        Add("EL_NothingOpen",
            "Für diesen Fall gibt es keine offenen Ziele oder Vereinbarungen.",
            "There are no open goals or agreements for this case.",
            "No hay objetivos ni acuerdos abiertos para este caso.",
            "Aucun objectif ni accord ouvert pour ce dossier.");
        // Section headings for goals and agreements. EL_Goal below is the singular form next to
        // the plural heading.
        Add("EL_GoalsSection",
            "Ziele",
            "Goals",
            "Objetivos",
            "Objectifs");
        Add("EL_AgreementsSection",
            "Vereinbarungen",
            "Agreements",
            "Acuerdos",
            "Accords");
        Add("EL_Goal",
            "Ziel",
            "Goal",
            "Objetivo",
            "Objectif");
        // Export label. EL_SavePdf near the end is a separate PDF-saving label under the same EL_
        // prefix.
        Add("EL_Export",
            "Als Blatt für die Familie exportieren",
            "Export as a sheet for the family",
            "Exportar como hoja para la familia",
            "Exporter comme feuille pour la famille");
        // The profile name in quotes is translated per language ("Familie", "Family", "Familia",
        // "Famille"), each with its own quotation marks. VG_Footnote names a profile in the same
        // way.
        Add("EL_Footnote",
            "Der Export nutzt das Profil „Familie“: interne Notizen und " +
            "Einschätzungen werden nicht übernommen.",
            "The export uses the “Family” profile: internal notes and " +
            "assessments are not included.",
            "La exportación usa el perfil «Familia»: no se incluyen notas " +
            "internas ni valoraciones.",
            "L'export utilise le profil « Famille » : notes internes et " +
            "évaluations ne sont pas reprises.");
        // Vignette 10: Genogram and eco-map
        Add("FM_Entry",
            "Genogramm und Netzwerkkarte",
            "Genogram and eco-map",
            "Genograma y mapa de red",
            "Génogramme et carte du réseau");
        // FM_PageTitle and FM_Entry carry identical texts in all four languages, as does
        // Pro_FamilyMap_Title.
        Add("FM_PageTitle",
            "Genogramm und Netzwerkkarte",
            "Genogram and eco-map",
            "Genograma y mapa de red",
            "Génogramme et carte du réseau");
        // FM_ShowNamesHint tells the user to turn this off for supervision, which matches the
        // "with or without names" benefit of the genogram card.
        Add("FM_ShowNames",
            "Namen anzeigen",
            "Show names",
            "Mostrar nombres",
            "Afficher les noms");
        Add("FM_ShowNamesHint",
            "Ausschalten für Supervision und Fallbesprechung",
            "Switch off for supervision and case consultation",
            "Desactívelo para supervisión y consulta de casos",
            "Désactiver pour la supervision et l'intervision");
        // The map is derived from people and addresses, so with none entered there is nothing to
        // draw and this hint explains what to add.
        Add("FM_Empty",
            "Zuerst Beteiligte und Anschriften anlegen. Daraus entsteht die " +
            "Karte automatisch.",
            "First add people and addresses. The map is created from them " +
            "automatically.",
            "Primero añada personas y direcciones. El mapa se crea " +
            "automáticamente a partir de ellos.",
            "Ajoutez d'abord des personnes et des adresses. La carte se crée " +
            "automatiquement à partir d'eux.");
        // The German legend is built from six literal pieces; every piece but the last ends in a
        // space, so the " · " separators survive concatenation. Each language lists the same nine
        // symbols in the same order (circle, square, rounded, capsule, cross, double slash, dashed
        // line, dotted, frame), so the legends can be compared term by term. A new symbol needs an
        // entry in all four.
        Add("FM_LegendShort",
            "Kreis = weiblich · Quadrat = männlich · abgerundet = ohne " +
            "Angabe/divers · Kapsel = Institution · Kreuz = verstorben · " +
            "doppelter Querstrich = getrennt · gestrichelte Linie = " +
            "Lebensgemeinschaft bzw. Netzwerk · gepunktet = Betreuung · " +
            "Rahmen = gemeinsame Anschrift, gestrichelter Rahmen bzw. Umriss = " +
            "andere Anschrift",
            "Circle = female · square = male · rounded = not specified/diverse · " +
            "capsule = institution · cross = deceased · double slash = separated · " +
            "dashed line = cohabitation or network · dotted = care · " +
            "frame = shared address, dashed frame or outline = other address",
            "Círculo = femenino · cuadrado = masculino · redondeado = sin " +
            "especificar/diverso · cápsula = institución · cruz = fallecido/a · " +
            "doble barra = separados · línea discontinua = convivencia o red · " +
            "punteada = cuidado · marco = misma dirección, marco o contorno " +
            "discontinuo = otra dirección",
            "Cercle = féminin · carré = masculin · arrondi = non précisé/divers · " +
            "capsule = institution · croix = décédé·e · double barre = séparés · " +
            "tirets = union libre ou réseau · pointillés = prise en charge · " +
            "cadre = même adresse, cadre ou contour en tirets = autre adresse");
        // FM_ExportPdf here and FM_SavePng and FM_SavePdf near the end are three output labels for
        // the map; the two PDF labels differ only in their verb.
        Add("FM_ExportPdf",
            "Als PDF exportieren",
            "Export as PDF",
            "Exportar como PDF",
            "Exporter en PDF");
        // FM_AddedToMedia confirms this action and says the image can be annotated there with a
        // pen. FM_OpenMedia offers the way to the case media.
        Add("FM_AddToMedia",
            "In Fallmedien übernehmen",
            "Add to case media",
            "Añadir a los medios del caso",
            "Ajouter aux médias du dossier");
        Add("FM_AddedToMedia",
            "Die Karte liegt jetzt als Bild in den Fallmedien. Dort lässt sie " +
            "sich mit dem Stift ergänzen.",
            "The map is now an image in the case media. You can annotate it " +
            "there with a pen.",
            "El mapa está ahora como imagen en los medios del caso. Allí puede " +
            "completarlo con el lápiz.",
            "La carte est maintenant une image dans les médias du dossier. " +
            "Vous pouvez l'annoter au stylet.");
        Add("FM_OpenMedia",
            "Fallmedien öffnen",
            "Open case media",
            "Abrir medios del caso",
            "Ouvrir les médias du dossier");
        // The single {0} follows the word for genogram and a space in every language, so the
        // caller's value always ends the title.
        Add("FM_MediaTitleFormat",
            "Genogramm {0}",
            "Genogram {0}",
            "Genograma {0}",
            "Génogramme {0}");
        // Vignette 11: Case vignette for supervision
        Add("VG_Entry",
            "Fallvignette für Supervision",
            "Case vignette for supervision",
            "Viñeta de caso para supervisión",
            "Vignette de cas pour supervision");
        // A shorter page title than VG_Entry and Pro_CaseVignette_Title; it drops "for
        // supervision".
        Add("VG_PageTitle",
            "Fallvignette",
            "Case vignette",
            "Viñeta de caso",
            "Vignette de cas");
        // Lists three transformations: names replaced by roles, contact details and exact dates
        // removed, and child protection assessments omitted. The last one matches DR_Footnote for
        // the development report.
        Add("VG_Intro",
            "Erstellt eine pseudonymisierte Kurzbeschreibung: Namen werden " +
            "durch Rollen ersetzt, Kontaktdaten und genaue Daten entfernt, " +
            "Kinderschutz-Einschätzungen ausgelassen.",
            "Creates a pseudonymised summary: names are replaced by roles, " +
            "contact details and exact dates removed, child protection " +
            "assessments left out.",
            "Crea un resumen seudonimizado: los nombres se sustituyen por " +
            "roles, se eliminan datos de contacto y fechas exactas y se omiten " +
            "las valoraciones de protección infantil.",
            "Crée un résumé pseudonymisé : les noms sont remplacés par des " +
            "rôles, les coordonnées et dates précises supprimées, les " +
            "évaluations de protection de l'enfance omises.");
        // Label and placeholder for the consultation question, the "own question" item in
        // Pro_CaseVignette_Benefits.
        Add("VG_QuestionLabel",
            "Fragestellung",
            "Question",
            "Pregunta",
            "Question");
        Add("VG_QuestionPlaceholder",
            "Was soll in der Beratung geklärt werden?",
            "What would you like to clarify in the consultation?",
            "¿Qué desea aclarar en la consulta?",
            "Que souhaitez-vous clarifier lors de la consultation ?");
        // Heading for the recent contacts from the case course.
        Add("VG_EntriesLabel",
            "Letzte Kontakte im Verlauf",
            "Recent contacts in the course",
            "Últimos contactos en la evolución",
            "Derniers contacts du déroulement");
        Add("VG_Create",
            "Vignette erstellen",
            "Create vignette",
            "Crear viñeta",
            "Créer la vignette");
        // Names its export profile in quotes, as EL_Footnote does for the family profile. It also
        // asks the user to check whether the family is still recognisable, so the text does not
        // present pseudonymisation as full anonymity.
        Add("VG_Footnote",
            "Der Export nutzt das Profil „Supervision / Beratung“ mit " +
            "zusätzlicher Pseudonymisierung. Vor der Weitergabe bitte prüfen, " +
            "ob die Familie erkennbar bleibt.",
            "The export uses the “Supervision / consultation” profile with " +
            "additional pseudonymisation. Before sharing, check whether the " +
            "family could still be identified.",
            "La exportación usa el perfil «Supervisión / consulta» con " +
            "seudonimización adicional. Antes de compartir, compruebe si la " +
            "familia sigue siendo identificable.",
            "L'export utilise le profil « Supervision / conseil » avec " +
            "pseudonymisation supplémentaire. Avant de partager, vérifiez que " +
            "la famille n'est pas identifiable.");
        // Vignettes 12–17: Pro feature module
        Add("PD_Entry",
            "Praxis-Übersicht",
            "Practice overview",
            "Resumen de actividad",
            "Vue d'ensemble de l'activité");
        // PD_Entry, PD_PageTitle and Pro_PracticeDashboard_Title share their German text.
        // Nav_Practice further down shortens the French to "Vue d'ensemble".
        Add("PD_PageTitle",
            "Praxis-Übersicht",
            "Practice overview",
            "Resumen de actividad",
            "Vue d'ensemble de l'activité");
        // Month navigation labels; the overview is organised per month, as its card body says.
        Add("PD_PreviousMonth",
            "Vorheriger Monat",
            "Previous month",
            "Mes anterior",
            "Mois précédent");
        Add("PD_NextMonth",
            "Nächster Monat",
            "Next month",
            "Mes siguiente",
            "Mois suivant");
        // Heading for the time figures. By wording, PD_TotalHours, PD_DirectHours, PD_TravelHours
        // and PD_DocShareFormat belong under it.
        Add("PD_Time",
            "Arbeitszeit",
            "Working time",
            "Tiempo de trabajo",
            "Temps de travail");
        Add("PD_TotalHours",
            "Gesamt",
            "Total",
            "Total",
            "Total");
        Add("PD_DirectHours",
            "Direkter Kontakt",
            "Direct contact",
            "Contacto directo",
            "Contact direct");
        Add("PD_TravelHours",
            "Fahrzeit",
            "Travel time",
            "Desplazamientos",
            "Trajets");
        // One slot before a percent sign; with 18, the English reads "Documentation (18 % of the
        // time)". This is the documentation share named in Pro_PracticeDashboard_Benefits.
        Add("PD_DocShareFormat",
            "Dokumentation ({0} % der Zeit)",
            "Documentation ({0} % of the time)",
            "Documentación ({0} % del tiempo)",
            "Documentation ({0} % du temps)");
        Add("PD_Kilometers",
            "Gefahrene Kilometer",
            "Kilometres driven",
            "Kilómetros recorridos",
            "Kilomètres parcourus");
        Add("PD_Contacts",
            "Kontakte",
            "Contacts",
            "Contactos",
            "Contacts");
        // PD_RevenueHint explains the basis of this figure. PD_AmountsHidden is the text for a
        // role without access to amounts.
        Add("PD_Revenue",
            "Abrechenbarer Umsatz",
            "Billable revenue",
            "Ingresos facturables",
            "Chiffre d'affaires facturable");
        // Names recorded times and stored rates as the basis, the rates described by the
        // Pro_RateAgreements card. PD_UnpricedFormat covers time without a matching rate.
        Add("PD_RevenueHint",
            "Berechnet aus erfassten Zeiten und den hinterlegten Rechnungssätzen.",
            "Calculated from recorded times and the stored rates.",
            "Calculado a partir de los tiempos registrados y las tarifas guardadas.",
            "Calculé à partir des temps saisis et des tarifs enregistrés.");
        Add("PD_AmountsHidden",
            "Beträge sind für die eigene Rolle ausgeblendet.",
            "Amounts are hidden for your role.",
            "Los importes están ocultos para su rol.",
            "Les montants sont masqués pour votre rôle.");
        // The slot is a number of hours placed before "h"; with 2.5, the English reads "2.5 h
        // without a matching rate – please check the service items." Any decimal separator comes
        // from the filler, not from this text.
        Add("PD_UnpricedFormat",
            "{0} h ohne passenden Rechnungssatz – bitte Leistungspositionen prüfen.",
            "{0} h without a matching rate – please check the service items.",
            "{0} h sin tarifa correspondiente; revise las partidas.",
            "{0} h sans tarif correspondant – vérifiez les prestations.");
        // Heading for open items. PD_QuotaWarnings, PD_OpenSignatures and PD_OpenTimeTracking
        // relate to it by wording.
        Add("PD_Todo",
            "Offene Punkte",
            "Open items",
            "Pendientes",
            "Points ouverts");
        Add("PD_QuotaWarnings",
            "Kontingentwarnungen",
            "Quota warnings",
            "Avisos de contingente",
            "Alertes de contingent");
        Add("PD_OpenTimeTracking",
            "Zur Zeiterfassung",
            "Go to time tracking",
            "Ir al registro de tiempo",
            "Aller au suivi du temps");
        // Matches the "cases with the most hours" item in Pro_PracticeDashboard_Benefits.
        Add("PD_TopCases",
            "Fälle mit den meisten Stunden",
            "Cases with the most hours",
            "Casos con más horas",
            "Dossiers avec le plus d'heures");
        // One slot before a percent sign. The text holds no + or − sign, so any sign must come
        // with the filler, as in "+12 % vs. previous month".
        Add("PD_ChangeFormat",
            "{0} % zum Vormonat",
            "{0} % vs. previous month",
            "{0} % respecto al mes anterior",
            "{0} % par rapport au mois précédent");
        // By wording, the alternative to PD_ChangeFormat for a month that has nothing to compare
        // with.
        Add("PD_NoComparison",
            "Kein Vergleich zum Vormonat",
            "No comparison with previous month",
            "Sin comparación con el mes anterior",
            "Pas de comparaison avec le mois précédent");
        // Action label naming both formats. EI_PageTitle below is the short screen title.
        Add("EI_Action",
            "E-Rechnung erstellen (XRechnung, ZUGFeRD)",
            "Create e-invoice (XRechnung, ZUGFeRD)",
            "Crear factura electrónica (XRechnung, ZUGFeRD)",
            "Créer une facture électronique (XRechnung, ZUGFeRD)");
        Add("EI_PageTitle",
            "E-Rechnung",
            "E-invoice",
            "Factura electrónica",
            "Facture électronique");
        // EI_IssuerSection below and EI_SellerSection further down carry identical texts in all
        // four languages under different keys.
        Add("EI_IssuerTitle",
            "Rechnungssteller für E-Rechnungen",
            "Invoice issuer for e-invoices",
            "Emisor de facturas electrónicas",
            "Émetteur des factures électroniques");
        Add("EI_IssuerSection",
            "Rechnungssteller",
            "Issuer",
            "Emisor",
            "Émetteur");
        // Joined from two literals per language, the first ending in a space. The second sentence
        // states that the issuer data stays on the device and is part of the backup.
        Add("EI_IssuerHint",
            "Diese Angaben stehen auf jeder E-Rechnung. Sie bleiben auf diesem " +
            "Gerät und sind Teil der Sicherung.",
            "These details appear on every e-invoice. They stay on this device " +
            "and are part of your backup.",
            "Estos datos aparecen en cada factura. Se quedan en este " +
            "dispositivo y forman parte de su copia de seguridad.",
            "Ces informations figurent sur chaque facture. Elles restent sur " +
            "cet appareil et font partie de votre sauvegarde.");
        // By the wording of EI_Issue_SellerAddressIncomplete and EI_Issue_SellerContactIncomplete,
        // the required issuer fields are street, postcode and city, and contact person, phone and
        // email.
        Add("EI_Name",
            "Name bzw. Firma",
            "Name or company",
            "Nombre o empresa",
            "Nom ou entreprise");
        Add("EI_ContactName",
            "Ansprechperson",
            "Contact person",
            "Persona de contacto",
            "Interlocuteur");
        Add("EI_Street",
            "Straße",
            "Street",
            "Calle",
            "Rue");
        Add("EI_HouseNumber",
            "Nr.",
            "No.",
            "N.º",
            "N°");
        // Addr_PostalCodeInvalid and the two EI_Issue_*PostalCodeInvalid texts all state a
        // five-digit rule for this field.
        Add("EI_PostalCode",
            "PLZ",
            "Postcode",
            "C.P.",
            "Code postal");
        Add("EI_City",
            "Ort",
            "City",
            "Ciudad",
            "Ville");
        Add("EI_Phone",
            "Telefon",
            "Phone",
            "Teléfono",
            "Téléphone");
        // EI_EmailInvalid gives an example address after "e.g.", and each language shows its own
        // example.
        Add("EI_Email",
            "E-Mail",
            "Email",
            "Correo electrónico",
            "E-mail");
        // Tax section. EI_TaxMode labels the picker, and the four EI_TaxMode_ texts further down
        // are its choices.
        Add("EI_TaxSection",
            "Steuer",
            "Tax",
            "Impuestos",
            "Fiscalité");
        Add("EI_TaxMode",
            "Umsatzsteuer",
            "VAT",
            "IVA",
            "TVA");
        // Cites the statute paragraph in every language and leaves the choice to tax advice. Each
        // language uses three literal pieces, all but the last ending in a space, so "§ 4" and
        // "No. 25" rejoin as one phrase.
        Add("EI_TaxHint",
            "Leistungen der Kinder- und Jugendhilfe sind häufig nach § 4 Nr. " +
            "25 UStG steuerfrei. Die passende Einstellung am besten mit der " +
            "Steuerberatung klären.",
            "Child and youth welfare services are often VAT-exempt under § 4 " +
            "No. 25 UStG. Please check the right setting for you with your tax " +
            "adviser.",
            "Los servicios de protección de menores suelen estar exentos de IVA " +
            "(§ 4 n.º 25 UStG). Consulte la opción correcta con su asesoría " +
            "fiscal.",
            "Les prestations d'aide à l'enfance sont souvent exonérées de TVA " +
            "(§ 4 n° 25 UStG). Vérifiez le bon réglage avec votre conseiller " +
            "fiscal.");
        // EI_Issue_SellerTaxIdMissing asks for a tax number or VAT ID, so either one satisfies it;
        // the VAT ID label itself says optional.
        Add("EI_TaxNumber",
            "Steuernummer",
            "Tax number",
            "Número fiscal",
            "Numéro fiscal");
        Add("EI_VatId",
            "USt-IdNr. (optional)",
            "VAT ID (optional)",
            "NIF-IVA (opcional)",
            "N° TVA intracommunautaire (facultatif)");
        // Four modes: two exemptions (§ 4 No. 25 and § 19 UStG) and two rates, 19 % and 7 %. For
        // the rate modes, a net of 100.00 gives VAT 19.00 and a total of 119.00 at 19 %, or VAT
        // 7.00 and a total of 107.00 at 7 %. The two exempt modes name no rate.
        Add("EI_TaxMode_ExemptSocialServices",
            "Steuerfrei nach § 4 Nr. 25 UStG (Jugendhilfe)",
            "Exempt under § 4 No. 25 UStG (youth welfare)",
            "Exento según § 4 n.º 25 UStG (protección de menores)",
            "Exonéré selon § 4 n° 25 UStG (aide à l'enfance)");
        Add("EI_TaxMode_SmallBusiness",
            "Kleinunternehmer nach § 19 UStG",
            "Small business under § 19 UStG",
            "Pequeña empresa según § 19 UStG",
            "Petite entreprise selon § 19 UStG");
        Add("EI_TaxMode_Standard",
            "19 % Umsatzsteuer",
            "19 % VAT",
            "19 % de IVA",
            "TVA 19 %");
        Add("EI_TaxMode_Reduced",
            "7 % Umsatzsteuer",
            "7 % VAT",
            "7 % de IVA",
            "TVA 7 %");
        // IBAN is required per EI_Issue_IbanMissing and checked per EI_Issue_IbanInvalid; BIC is
        // marked optional in every language.
        Add("EI_BankSection",
            "Bankverbindung",
            "Bank details",
            "Datos bancarios",
            "Coordonnées bancaires");
        Add("EI_Iban",
            "IBAN",
            "IBAN",
            "IBAN",
            "IBAN");
        Add("EI_Bic",
            "BIC (optional)",
            "BIC (optional)",
            "BIC (opcional)",
            "BIC (facultatif)");
        Add("EI_AccountHolder",
            "Kontoinhaber:in",
            "Account holder",
            "Titular de la cuenta",
            "Titulaire du compte");
        // Number settings: a prefix, the next number and a preview through EI_NumberPreviewFormat.
        Add("EI_NumberSection",
            "Rechnungsnummern",
            "Invoice numbers",
            "Números de factura",
            "Numéros de facture");
        Add("EI_NumberPrefix",
            "Präfix",
            "Prefix",
            "Prefijo",
            "Préfixe");
        // "{yyyy}" and "{mm}" are literal text shown to the user, naming prefix placeholders; they
        // are not numbered slots like {0}. Per the hint, the sequential number is appended with
        // four digits, so a next number of 12 appears as "0012" after the expanded prefix.
        Add("EI_NumberPrefixHint",
            "Platzhalter: {yyyy} = Jahr, {mm} = Monat. Die laufende Nummer wird " +
            "vierstellig angehängt.",
            "Placeholders: {yyyy} = year, {mm} = month. The sequential number " +
            "is appended with four digits.",
            "Marcadores: {yyyy} = año, {mm} = mes. El número correlativo se " +
            "añade con cuatro dígitos.",
            "Variables : {yyyy} = année, {mm} = mois. Le numéro séquentiel est " +
            "ajouté sur quatre chiffres.");
        Add("EI_NextNumber",
            "Nächste Nummer",
            "Next number",
            "Próximo número",
            "Prochain numéro");
        // A payment term in days. EI_DueDate and EI_PaymentTermsFormat are the date-based texts
        // for the same term.
        Add("EI_PaymentDays",
            "Zahlungsziel (Tage)",
            "Payment term (days)",
            "Plazo de pago (días)",
            "Délai de paiement (jours)");
        // One slot for the number as it would be formed. With prefix "RE-" and next number 5, the
        // four-digit rule of EI_NumberPrefixHint gives "Next invoice number: RE-0005".
        Add("EI_NumberPreviewFormat",
            "Nächste Rechnungsnummer: {0}",
            "Next invoice number: {0}",
            "Próximo número de factura: {0}",
            "Prochain numéro de facture : {0}");
        Add("EI_InvoiceSection",
            "Rechnung",
            "Invoice",
            "Factura",
            "Facture");
        Add("EI_InvoiceNumber",
            "Rechnungsnummer",
            "Invoice number",
            "Número de factura",
            "Numéro de facture");
        Add("EI_IssueDate",
            "Rechnungsdatum",
            "Invoice date",
            "Fecha de factura",
            "Date de facture");
        Add("EI_DueDate",
            "Fällig am",
            "Due on",
            "Vence el",
            "Échéance");
        // The German example is a file reference ("Aktenzeichen"); the other languages render it
        // as a file or case reference.
        Add("EI_Note",
            "Hinweis auf der Rechnung (z. B. Aktenzeichen)",
            "Note on the invoice (e.g. file reference)",
            "Nota en la factura (p. ej., referencia)",
            "Mention sur la facture (p. ex. référence du dossier)");
        // By wording, the buyer fields that the EI_Issue_Buyer texts ask for are name, Leitweg-ID
        // or email, and postcode and city.
        Add("EI_BuyerSection",
            "Rechnungsempfänger",
            "Recipient",
            "Destinatario",
            "Destinataire");
        // German keeps the bare term, while the other languages add "buyer reference" in
        // parentheses. EI_Issue_BuyerReferenceMissing uses the same term for its gap message.
        Add("EI_LeitwegId",
            "Leitweg-ID",
            "Leitweg-ID (buyer reference)",
            "Leitweg-ID (referencia del comprador)",
            "Leitweg-ID (référence acheteur)");
        // States that the ID comes from the youth welfare office or funding body and is remembered
        // per recipient.
        Add("EI_LeitwegHint",
            "Die Leitweg-ID stellt das Jugendamt bzw. der Kostenträger bereit. " +
            "Sie wird pro Empfänger gemerkt.",
            "You get the Leitweg-ID from the youth welfare office or funding " +
            "body. It is remembered per recipient.",
            "La Leitweg-ID se la facilita la oficina de menores o el " +
            "financiador. Se guarda por destinatario.",
            "La Leitweg-ID vous est fournie par le service ou le financeur. " +
            "Elle est mémorisée par destinataire.");
        // Carries one example ID written identically in all four languages; it must stay the same
        // in each so the example matches across translations.
        Add("EI_LeitwegFormatHint",
            "Das sieht nicht wie eine Leitweg-ID aus (Beispiel: " +
            "05315000-12345-67). Bitte die Angabe des Empfängers prüfen.",
            "This does not look like a Leitweg-ID (example: 05315000-12345-67). " +
            "Please check with the recipient.",
            "No parece una Leitweg-ID (ejemplo: 05315000-12345-67). " +
            "Compruébelo con el destinatario.",
            "Cela ne ressemble pas à une Leitweg-ID (exemple : " +
            "05315000-12345-67). Vérifiez auprès du destinataire.");
        Add("EI_BuyerName",
            "Name des Empfängers",
            "Recipient name",
            "Nombre del destinatario",
            "Nom du destinataire");
        // Same texts as EI_IssuerSection, under a separate key.
        Add("EI_SellerSection",
            "Rechnungssteller",
            "Issuer",
            "Emisor",
            "Émetteur");
        Add("EI_LinesSection",
            "Positionen",
            "Line items",
            "Partidas",
            "Lignes");
        // Three slots in a fixed order: net, VAT, total. Every translation keeps that order, with
        // French using "HT" and "TTC". Filled with 100.00, 19.00 and 119.00, the English reads
        // "Net 100.00 · VAT 19.00 · Total 119.00".
        Add("EI_TotalFormat",
            "Netto {0} · USt {1} · Gesamt {2}",
            "Net {0} · VAT {1} · Total {2}",
            "Neto {0} · IVA {1} · Total {2}",
            "HT {0} · TVA {1} · TTC {2}");
        // Heading for the list of missing items. EI_IssuesFormat is the variant with a {0} slot
        // after a newline.
        Add("EI_MissingTitle",
            "Für eine gültige E-Rechnung fehlt noch:",
            "Still missing for a valid e-invoice:",
            "Aún falta para una factura electrónica válida:",
            "Il manque encore pour une facture électronique valide :");
        // The slot follows a newline, which suits a list of the short EI_Issue_ labels. With the
        // single item "IBAN", the English shows "Please complete first:" with "IBAN" on the next
        // line.
        Add("EI_IssuesFormat",
            "Zuerst bitte ergänzen:\n{0}",
            "Please complete first:\n{0}",
            "Complete primero:\n{0}",
            "Veuillez d'abord compléter :\n{0}");
        // Names only XRechnung; the ZUGFeRD output has its own label, EI_SaveZugferd.
        Add("EI_Create",
            "XRechnung erstellen und teilen",
            "Create and share XRechnung",
            "Crear y compartir XRechnung",
            "Créer et partager la XRechnung");
        // German uses five literal pieces, English and French four, Spanish three; each piece but
        // the last ends in a space. Spanish and French leave out the example portal names. The
        // last sentence says the invoice number advances afterwards, as EI_Saved does.
        Add("EI_Footnote",
            "Die Datei entspricht dem Standard XRechnung 3.0 (UBL). Sie kann im " +
            "E-Rechnungsportal des Empfängers hochgeladen (z. B. ZRE, OZG-RE oder " +
            "Landesportal) oder per E-Mail versendet werden, wenn der Empfänger " +
            "das zulässt. Die Rechnungsnummer wird danach automatisch " +
            "hochgezählt.",
            "The file complies with the XRechnung 3.0 standard (UBL). Upload it " +
            "to the recipient's e-invoicing portal (e.g. ZRE, OZG-RE or the state " +
            "portal) or send it by email if the recipient allows it. The invoice " +
            "number is then incremented automatically.",
            "El archivo cumple el estándar XRechnung 3.0 (UBL). Súbalo al portal " +
            "de facturación del destinatario o envíelo por correo si lo permite. " +
            "Después, el número de factura se incrementa automáticamente.",
            "Le fichier est conforme au standard XRechnung 3.0 (UBL). Déposez-le " +
            "sur le portail de facturation du destinataire ou envoyez-le par " +
            "e-mail si c'est accepté. Le numéro de facture est ensuite incrémenté " +
            "automatiquement.");
        // One slot for the due date. Spanish and French put an article before it ("el", "au").
        Add("EI_PaymentTermsFormat",
            "Zahlbar ohne Abzug bis {0}.",
            "Payable without deduction by {0}.",
            "Pagadero sin descuento hasta el {0}.",
            "Payable sans escompte jusqu'au {0}.");
        // The suffix after EI_Unit_ identifies the unit being labelled: hours, minutes,
        // kilometres, lump sum and plain units. "km" is the same everywhere, and minutes are "min"
        // in every language except German "Min.".
        Add("EI_Unit_HUR", "Std.", "hrs", "h", "h");
        Add("EI_Unit_MIN", "Min.", "min", "min", "min");
        Add("EI_Unit_KMT", "km", "km", "km", "km");
        Add("EI_Unit_LS", "pauschal", "lump sum", "global", "forfait");
        Add("EI_Unit_C62", "Einheiten", "units", "unidades", "unités");
        // The missing-data EI_Issue_ items are bare field names without a verb, so they read as a
        // list under EI_MissingTitle or EI_IssuesFormat. The invalid-data items further down are
        // full sentences instead.
        Add("EI_Issue_InvoiceNumberMissing", "Rechnungsnummer",
            "Invoice number", "Número de factura", "Numéro de facture");
        Add("EI_Issue_BuyerReferenceMissing", "Leitweg-ID des Empfängers",
            "Recipient's Leitweg-ID", "Leitweg-ID del destinatario",
            "Leitweg-ID du destinataire");
        Add("EI_Issue_BuyerNameMissing", "Name des Empfängers",
            "Recipient name", "Nombre del destinatario", "Nom du destinataire");
        Add("EI_Issue_BuyerAddressIncomplete", "PLZ und Ort des Empfängers",
            "Recipient's postcode and city", "C.P. y ciudad del destinatario",
            "Code postal et ville du destinataire");
        // The parenthesis allows either a Leitweg-ID or an email. EI_Issue_BuyerEndpointInvalid
        // covers an address that is not a valid email.
        Add("EI_Issue_BuyerEndpointMissing", "Elektronische Adresse des Empfängers (Leitweg-ID oder E-Mail)",
            "Recipient's electronic address (Leitweg-ID or email)",
            "Dirección electrónica del destinatario (Leitweg-ID o correo)",
            "Adresse électronique du destinataire (Leitweg-ID ou e-mail)");
        Add("EI_Issue_SellerNameMissing", "Name bzw. Firma (Rechnungssteller)",
            "Your name or company (issuer)", "Su nombre o empresa (emisor)",
            "Votre nom ou entreprise (émetteur)");
        Add("EI_Issue_SellerAddressIncomplete", "Anschrift des Rechnungsstellers (Straße, PLZ, Ort)",
            "Your address (street, postcode, city)", "Su dirección (calle, C.P., ciudad)",
            "Votre adresse (rue, code postal, ville)");
        Add("EI_Issue_SellerContactIncomplete", "Ansprechperson, Telefon und E-Mail des Rechnungsstellers",
            "Issuer's contact person, phone and email",
            "Persona de contacto, teléfono y correo del emisor",
            "Interlocuteur, téléphone et e-mail de l'émetteur");
        Add("EI_Issue_SellerTaxIdMissing", "Steuernummer oder USt-IdNr.",
            "Tax number or VAT ID", "Número fiscal o NIF-IVA",
            "Numéro fiscal ou n° de TVA");
        Add("EI_Issue_IbanMissing", "IBAN", "IBAN", "IBAN", "IBAN");
        // Describes invalidity as a check-digit mismatch. In the IBAN scheme, the check digits are
        // the two after the country code and are verified by the mod 97 rule.
        Add("EI_Issue_IbanInvalid", "Die IBAN ist ungültig (Prüfziffer stimmt nicht).",
            "The IBAN is invalid (check digits do not match).",
            "El IBAN no es válido (dígitos de control incorrectos).",
            "L'IBAN n'est pas valide (clé de contrôle incorrecte).");
        // Two email texts, one for the issuer and one for the recipient's electronic address.
        // EI_EmailInvalid below is a general field message that includes an example address.
        Add("EI_Issue_SellerEmailInvalid", "Die E-Mail-Adresse des Rechnungsstellers ist ungültig.",
            "The issuer's email address is invalid.",
            "La dirección de correo electrónico del emisor no es válida.",
            "L’adresse e-mail de l’émetteur n’est pas valide.");
        Add("EI_Issue_BuyerEndpointInvalid", "Die elektronische Adresse des Empfängers ist keine gültige E-Mail-Adresse.",
            "The recipient's electronic address is not a valid email address.",
            "La dirección electrónica del destinatario no es una dirección de correo válida.",
            "L’adresse électronique du destinataire n’est pas une adresse e-mail valide.");
        Add("EI_EmailInvalid", "Die E-Mail-Adresse ist ungültig, z. B. name@traeger.de.",
            "The email address is invalid, e.g. name@provider.org.",
            "La dirección de correo electrónico no es válida, p. ej. nombre@entidad.es.",
            "L’adresse e-mail n’est pas valide, p. ex. nom@structure.fr.");
        // The Addr_ texts are general address checks: a five-digit postcode, and three cases where
        // one part is given without its partner (street without postcode, address without city,
        // house number without street).
        Add("Addr_PostalCodeInvalid",
            "Die Postleitzahl muss aus fünf Ziffern bestehen.",
            "The postal code must consist of five digits.",
            "El código postal debe tener cinco dígitos.",
            "Le code postal doit comporter cinq chiffres.");
        Add("Addr_PostalCodeMissing",
            "Zur Straße fehlt die Postleitzahl.",
            "The postal code for the street is missing.",
            "Falta el código postal de la calle.",
            "Le code postal de la rue manque.");
        Add("Addr_CityMissing",
            "Zur Anschrift fehlt der Ort.",
            "The town or city is missing from the address.",
            "Falta la localidad en la dirección.",
            "La ville manque dans l’adresse.");
        Add("Addr_StreetMissing",
            "Zur Hausnummer fehlt die Straße.",
            "The street for the house number is missing.",
            "Falta la calle del número.",
            "La rue correspondant au numéro manque.");
        // Asks for a two-letter country code in the style of ISO 3166, with DE and AT as examples
        // in every language.
        Add("Addr_CountryInvalid",
            "Bitte das Land als zweistelliges Kürzel angeben, z. B. DE oder AT.",
            "Please enter the country as a two-letter code, e.g. DE or AT.",
            "Indique el país con un código de dos letras, p. ej. DE o AT.",
            "Veuillez indiquer le pays sous forme de code à deux lettres, p. ex. DE ou AT.");
        // Invoice-specific forms of Addr_PostalCodeInvalid for the issuer and the recipient, with
        // the same five-digit rule.
        Add("EI_Issue_SellerPostalCodeInvalid", "Die Postleitzahl des Rechnungsstellers muss aus fünf Ziffern bestehen.",
            "The issuer's postal code must consist of five digits.",
            "El código postal del emisor debe tener cinco dígitos.",
            "Le code postal de l’émetteur doit comporter cinq chiffres.");
        Add("EI_Issue_BuyerPostalCodeInvalid", "Die Postleitzahl des Empfängers muss aus fünf Ziffern bestehen.",
            "The recipient's postal code must consist of five digits.",
            "El código postal del destinatario debe tener cinco dígitos.",
            "Le code postal du destinataire doit comporter cinq chiffres.");
        // Two line-item checks: no priced billable lines in the period at all, or some lines
        // lacking price or quantity.
        Add("EI_Issue_NoLines", "Keine abrechenbaren Positionen mit Preis im Zeitraum",
            "No billable priced items in the period",
            "No hay partidas facturables con precio en el periodo",
            "Aucune ligne facturable avec prix sur la période");
        Add("EI_Issue_LineWithoutPrice", "Positionen ohne Preis oder Menge",
            "Items without price or quantity",
            "Partidas sin precio o cantidad",
            "Lignes sans prix ni quantité");
        // EI_Issue_InvoiceNumberInUse, EI_Issue_InvoiceNumberNotInSeries and
        // EI_Issue_InvoiceNumberAlreadyIssued describe three separate numbering conflicts: a
        // number used for another recipient, a number outside this device's series, and a number
        // already issued.
        Add("EI_Issue_InvoiceNumberInUse", "Diese Rechnungsnummer wurde bereits für einen anderen Empfänger verwendet",
            "This invoice number has already been used for another recipient",
            "Este número de factura ya se usó para otro destinatario",
            "Ce numéro de facture a déjà été utilisé pour un autre destinataire");
        Add("EI_NumberAssignedHint", "Die Rechnungsnummer wird automatisch vergeben.",
            "The invoice number is assigned automatically.",
            "El número de factura se asigna automáticamente.",
            "Le numéro de facture est attribué automatiquement.");
        Add("EI_Issue_InvoiceNumberNotInSeries", "Die Rechnungsnummer gehört nicht zum Nummernkreis dieses Geräts",
            "The invoice number does not belong to this device's number series",
            "El número de factura no pertenece a la serie de numeración de este dispositivo",
            "Le numéro de facture n'appartient pas à la série de numérotation de cet appareil");
        Add("EI_Issue_InvoiceNumberAlreadyIssued", "Diese Rechnungsnummer wurde bereits vergeben",
            "This invoice number has already been issued",
            "Este número de factura ya se ha emitido",
            "Ce numéro de facture a déjà été émis");
        // Points the user to the rates from the Pro_RateAgreements card when line amounts differ
        // from the invoice draft.
        Add("EI_Issue_AmountMismatch", "Positionsbeträge weichen vom Rechnungsentwurf ab – bitte Rechnungssätze prüfen",
            "Line amounts differ from the invoice draft – please check the rates",
            "Los importes de las partidas no coinciden con el borrador; revise las tarifas",
            "Les montants des lignes diffèrent du projet de facture – vérifiez les tarifs");
        // Explains that one record can span several funding bodies and that each needs its own
        // invoice. EI_UnnamedRecipient labels items without a funding body, and
        // EI_Issue_MixedCurrencies is a further issue about lines that differ.
        Add("EI_MultipleRecipientsHint",
            "Der Nachweis enthält Leistungen für mehrere Kostenträger. Jede Rechnung enthält nur die Positionen des gewählten Empfängers – für jeden Kostenträger ist eine eigene Rechnung nötig.",
            "The record contains services for several funding bodies. Each invoice contains only the items of the selected recipient – create a separate invoice for each funding body.",
            "El justificante contiene servicios de varios financiadores. Cada factura incluye solo las partidas del destinatario elegido: cree una factura por financiador.",
            "Le justificatif contient des prestations pour plusieurs financeurs. Chaque facture ne contient que les lignes du destinataire choisi – créez une facture par financeur.");
        Add("EI_UnnamedRecipient", "Ohne Kostenträger",
            "Without funding body", "Sin financiador", "Sans financeur");
        Add("EI_Issue_MixedCurrencies", "Positionen in unterschiedlichen Währungen",
            "Items in different currencies",
            "Partidas en distintas monedas",
            "Lignes dans des devises différentes");
        // Same four texts as Pro_LearnMore. Pro_Subscribe below is the subscription call to
        // action.
        Add("Pro_MoreInfo",
            "Mehr erfahren",
            "Learn more",
            "Más información",
            "En savoir plus");
        Add("Pro_Subscribe",
            "Pro abonnieren",
            "Subscribe to Pro",
            "Suscribirse a Pro",
            "S'abonner à Pro");
        // Four literal pieces per language, each but the last ending in a space. It describes one
        // subscription carried across computer and mobile apps by one account ID, and names the
        // organisation licence as in Pro_ManagedNote.
        Add("Pro_DesktopNote",
            "Pro gibt es als Abo direkt hier am Computer oder in der App für " +
            "iPhone, iPad und Android – mit derselben Focus-Family-ID gilt es " +
            "auf allen Geräten. Organisationen erhalten alle Funktionen über " +
            "ihre Lizenz.",
            "Pro is available as a subscription right here on the computer or in " +
            "the app for iPhone, iPad and Android – with the same Focus Family ID " +
            "it applies on all devices. Organisations get all features through " +
            "their licence.",
            "Pro está disponible como suscripción aquí mismo en el ordenador o en " +
            "la app para iPhone, iPad y Android; con el mismo ID de Focus Family " +
            "es válida en todos los dispositivos. Las organizaciones obtienen " +
            "todas las funciones con su licencia.",
            "Pro est disponible sous forme d'abonnement directement ici sur " +
            "l'ordinateur ou dans l'application iPhone, iPad et Android – avec le " +
            "même identifiant Focus Family, il s'applique sur tous les appareils. " +
            "Les organisations obtiennent toutes les fonctions via leur licence.");
        // The same uppercase "PRO" in all four languages; Tools_ProHint refers to this mark by the
        // same word.
        Add("Pro_Badge",
            "PRO",
            "PRO",
            "PRO",
            "PRO");
        // French uses the shorter "Vue d'ensemble" here, while PD_Entry's French adds "de
        // l'activité".
        Add("Nav_Practice",
            "Praxis-Übersicht",
            "Practice overview",
            "Resumen de actividad",
            "Vue d'ensemble");
        // Locked-state text for the practice overview, which is a Pro feature.
        Add("PD_Locked",
            "Die Praxis-Übersicht ist eine Pro-Funktion.",
            "The practice overview is a Pro feature.",
            "El resumen de actividad es una función Pro.",
            "La vue d'ensemble est une fonction Pro.");
        // FM_SavePng, FM_SavePdf, EL_SavePdf and VG_SavePdf are save labels for the map, the
        // easy-read sheet and the vignette. Common_SavedTo below confirms a save.
        Add("FM_SavePng",
            "Als PNG speichern", "Save as PNG", "Guardar como PNG",
            "Enregistrer en PNG");
        Add("FM_SavePdf",
            "Als PDF speichern", "Save as PDF", "Guardar como PDF",
            "Enregistrer en PDF");
        // The Common_ prefix marks a text not bound to one feature. The slot follows a colon, and
        // French puts a space before the colon, giving "Enregistré : " followed by the value.
        Add("Common_SavedTo",
            "Gespeichert: {0}", "Saved: {0}", "Guardado: {0}",
            "Enregistré : {0}");
        Add("EL_SavePdf",
            "Als PDF speichern", "Save as PDF", "Guardar como PDF",
            "Enregistrer en PDF");
        Add("VG_SavePdf",
            "Vignette als PDF speichern", "Save vignette as PDF",
            "Guardar viñeta como PDF", "Enregistrer la vignette en PDF");
        // EI_Saved confirms this save and, like EI_ZugferdSaved, states that the next invoice
        // number has been incremented.
        Add("EI_SaveXml",
            "XRechnung speichern", "Save XRechnung", "Guardar XRechnung",
            "Enregistrer la XRechnung");
        Add("EI_Saved",
            "Die XRechnung wurde gespeichert. Die nächste Rechnungsnummer " +
            "wurde hochgezählt.",
            "The XRechnung has been saved. The next invoice number has been " +
            "incremented.",
            "La XRechnung se ha guardado. Se ha incrementado el siguiente número de factura.",
            "La XRechnung a été enregistrée. Le numéro de facture suivant " +
            "a été incrémenté.");
        // Names both outputs, PDF and XML. EI_ZugferdSaved and EI_ZugferdFootnote describe a
        // PDF/A-3 with embedded XML plus the same XML as a separate file.
        Add("EI_SaveZugferd",
            "ZUGFeRD speichern (PDF + XML)", "Save ZUGFeRD (PDF + XML)",
            "Guardar ZUGFeRD (PDF + XML)", "Enregistrer ZUGFeRD (PDF + XML)");
        Add("EI_ZugferdSaved",
            "Die ZUGFeRD-Rechnung wurde als PDF/A-3 mit eingebetteter XML und " +
            "als separate XML-Datei gespeichert. Die nächste Rechnungsnummer " +
            "wurde hochgezählt.",
            "The ZUGFeRD invoice has been saved as a PDF/A-3 with embedded XML " +
            "and as a separate XML file. The next invoice number has been " +
            "incremented.",
            "La factura ZUGFeRD se ha guardado como PDF/A-3 con XML incrustado " +
            "y como archivo XML independiente. Se ha incrementado el siguiente " +
            "número de factura.",
            "La facture ZUGFeRD a été enregistrée en PDF/A-3 avec XML intégré " +
            "et sous forme de fichier XML séparé. Le numéro de facture suivant " +
            "a été incrémenté.");
        // The embedded file name factur-x.xml is written identically in every language because it
        // is a file name, not a word to translate.
        Add("EI_ZugferdFootnote",
            "ZUGFeRD 2.x (Factur-X, Profil EN 16931): eine PDF/A-3-Rechnung zum " +
            "Lesen mit eingebetteter Datei factur-x.xml, dazu dieselbe XML-Datei " +
            "separat. Geeignet für Empfänger, die eine lesbare PDF mit " +
            "maschinenlesbaren Rechnungsdaten annehmen.",
            "ZUGFeRD 2.x (Factur-X, EN 16931 profile): a readable PDF/A-3 invoice " +
            "with the embedded file factur-x.xml, plus the same XML file " +
            "separately. Suitable for recipients that accept a readable PDF with " +
            "machine-readable invoice data.",
            "ZUGFeRD 2.x (Factur-X, perfil EN 16931): una factura PDF/A-3 legible " +
            "con el archivo incrustado factur-x.xml y, además, el mismo archivo " +
            "XML por separado. Adecuada para destinatarios que aceptan un PDF " +
            "legible con datos de factura procesables.",
            "ZUGFeRD 2.x (Factur-X, profil EN 16931) : une facture PDF/A-3 " +
            "lisible avec le fichier intégré factur-x.xml, ainsi que le même " +
            "fichier XML séparément. Adaptée aux destinataires qui acceptent un " +
            "PDF lisible avec des données de facture exploitables.");
        // One slot at the end, after a colon, for the failure detail; with "missing IBAN" the
        // English reads "The e-invoice could not be created: missing IBAN".
        Add("EI_ExportFailed",
            "Die E-Rechnung konnte nicht erstellt werden: {0}",
            "The e-invoice could not be created: {0}",
            "No se pudo crear la factura electrónica: {0}",
            "La facture électronique n'a pas pu être créée : {0}");
        // Three setup messages: a required permission, issuer data not yet entered (EI_EditIssuer
        // is the label for entering it), and no case or month chosen in the records area.
        Add("EI_PermissionRequired",
            "Für E-Rechnungen ist eine Berechtigung erforderlich.",
            "A permission is required for e-invoices.",
            "Se necesita un permiso para las facturas electrónicas.",
            "Une autorisation est nécessaire pour les factures électroniques.");
        Add("EI_IssuerNotConfigured",
            "Rechnungsdaten sind noch nicht hinterlegt.",
            "Invoicing details have not been set up yet.",
            "Aún no se han registrado los datos de facturación.",
            "Les données de facturation ne sont pas encore renseignées.");
        Add("EI_SelectCase",
            "Bitte zuerst einen Fall und einen Monat im Bereich Nachweise wählen.",
            "Please select a case and a month in the records area first.",
            "Seleccione primero un caso y un mes en la sección de justificantes.",
            "Veuillez d'abord choisir un dossier et un mois dans la section justificatifs.");
        Add("EI_EditIssuer",
            "Rechnungssteller bearbeiten", "Edit issuer", "Editar emisor",
            "Modifier l'émetteur");
        // Refers to the "PRO" mark of Pro_Badge and to the Professional subscription named in
        // Pro_IncludedNote.
        Add("Tools_ProHint",
            "Mit PRO markierte Werkzeuge gehören zum Professional-Abo.",
            "Tools marked PRO are part of the Professional subscription.",
            "Las herramientas marcadas con PRO forman parte de la suscripción Professional.",
            "Les outils marqués PRO font partie de l'abonnement Professional.");
        // A second saved message beside CP_Saved; it says the assessment was saved as
        // documentation rather than only "saved".
        Add("CP_SavedDesktop",
            "Die Einschätzung wurde als Dokumentation gespeichert.",
            "The assessment has been saved as documentation.",
            "La valoración se ha guardado como documentación.",
            "L'évaluation a été enregistrée comme documentation.");
    }
}
