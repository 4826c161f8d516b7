/*
 * Registers the display texts for a contact card that is passed on to families, and for a
 * scheduling assistant that overlays calendars and recorded commitments. Two private static
 * methods of the partial Strings class, RegisterContacts and RegisterScheduling, each make a fixed
 * run of Add calls and read no input. Every call passes a lookup key followed by the same text in
 * German, English, Spanish and French, in that order. The two methods share nothing with each
 * other except the Add calls they both make.
 */
namespace GalneRen.Desktop.Localization;

// Texte für Kontaktkarte, Weitergabe (vCard/QR/Teilen) sowie die Terminfindung.
public static partial class Strings
{
    /// <summary>
    /// Adds the contact-card and sharing texts. It takes no arguments and has no branches, so each
    /// call hands Add exactly the same keys and texts in the same order.
    /// </summary>
    private static void RegisterContacts()
    {
        // Argument order is key, German, English, Spanish, French; a new entry must keep all four
        // languages in these positions, or a language gets another language's text.
        Add("ContactCard_Section", "Kontaktkarte", "Contact card", "Tarjeta de contacto", "Fiche de contact");
        // Long texts are split over several lines only for layout; this is still a single Add call
        // with one key and four texts.
        Add("ContactCard_SectionHint",
            "Diese Angaben werden an Familien weitergegeben – in der App per Teilen, QR-Code, E-Mail oder Nachricht.",
            "These details are what you pass on to families – from the app via share sheet, QR code, email or message.",
            "Estos son los datos que facilita a las familias: desde la app al compartir, con código QR, correo o mensaje.",
            "Ce sont les informations transmises aux familles – depuis l'application via le partage, un code QR, un e-mail ou un message.");
        Add("ContactCard_Name", "Name", "Name", "Nombre", "Nom");
        Add("ContactCard_JobTitle", "Funktion", "Role", "Función", "Fonction");
        Add("ContactCard_Organization", "Träger / Einrichtung", "Provider / organisation", "Entidad / institución", "Organisme / établissement");
        Add("ContactCard_Department", "Bereich / Team", "Department / team", "Área / equipo", "Service / équipe");
        Add("ContactCard_OfficePhone", "Telefon (dienstlich)", "Phone (work)", "Teléfono (trabajo)", "Téléphone (professionnel)");
        Add("ContactCard_MobilePhone", "Mobil", "Mobile", "Móvil", "Mobile");
        Add("ContactCard_Email", "E-Mail", "Email", "Correo electrónico", "E-mail");
        Add("ContactCard_Website", "Web", "Web", "Web", "Web");
        Add("ContactCard_Availability", "Erreichbarkeit", "Availability", "Disponibilidad", "Disponibilité");
        // The "two windows per weekday" limit lives only in this text. Whatever enforces it is not
        // in this file, so changing the number here changes only what users read.
        Add("ContactCard_AvailabilityHint", "Tag anhaken und Zeiten eintragen – bis zu zwei Zeitfenster je Wochentag.", "Tick the day and enter the times – up to two windows per weekday.", "Marque el día e introduzca los horarios: hasta dos franjas por día.", "Cochez le jour et saisissez les horaires – jusqu'à deux plages par jour.");
        Add("ContactCard_AvailabilityNote", "Hinweis zur Erreichbarkeit", "Note on availability", "Nota sobre la disponibilidad", "Remarque sur la disponibilité");
        // This is a lead-in phrase with no placeholder, so the emergency contact has to appear
        // next to it rather than inside it.
        Add("ContactCard_Emergency", "Im Notfall erreichbar unter", "In an emergency, contact", "En caso de emergencia, contactar con", "En cas d'urgence, contacter");
        Add("ContactCard_Note", "Notiz", "Note", "Nota", "Remarque");
        // Label for the option that allows sharing; ContactShare_Blocked further down is the
        // message for the case where sharing of a card has since been blocked.
        Add("ContactCard_ShareAllowed", "Karte darf weitergegeben werden", "Card may be passed on", "La tarjeta puede facilitarse", "La fiche peut être transmise");
        // Unlike most other entries, the English text ("maintained centrally") does not name the
        // administration, while the German, Spanish and French texts do.
        Add("ContactCard_Managed", "Diese Angaben pflegt die Verwaltung.", "These details are maintained centrally.", "Estos datos los gestiona la administración.", "Ces informations sont gérées par l'administration.");
        Add("ContactCard_Saved", "Kontaktdaten gespeichert.", "Contact details saved.", "Datos de contacto guardados.", "Coordonnées enregistrées.");
        Add("ContactCard_Exported", "vCard gespeichert.", "vCard saved.", "vCard guardada.", "vCard enregistrée.");
        Add("ContactCard_Export", "vCard speichern", "Save vCard", "Guardar vCard", "Enregistrer vCard");
        Add("ContactCard_Manage", "Bearbeiten", "Edit", "Editar", "Modifier");
        // Each language uses its own quotation marks around the Edit label („…“, “…”, «…», « … »).
        // The quoted word matches the ContactCard_Manage text in that language, so renaming one
        // means renaming the other.
        Add("ContactCard_Empty", "Noch keine Kontaktdaten hinterlegt – über „Bearbeiten“ ausfüllen.", "No contact details yet – fill them in via “Edit”.", "Todavía sin datos de contacto: complételos en «Editar».", "Pas encore de coordonnées – renseignez-les via « Modifier ».");
        Add("ContactShare_Copied", "Kontaktdaten kopiert.", "Contact details copied.", "Datos de contacto copiados.", "Coordonnées copiées.");
        Add("ContactShare_Copy", "Kopieren", "Copy", "Copiar", "Copier");
        Add("ContactShare_Email", "E-Mail", "Email", "Correo", "E-mail");
        Add("ContactShare_Substitutes", "Aktuelle Vertretungen", "Current cover arrangements", "Suplencias actuales", "Remplacements en cours");
        Add("ContactShare_SubstitutesHint", "Diese Kontaktdaten lassen sich stellvertretend weitergeben.", "You can pass these contact details on in your place.", "Puede facilitar estos datos de contacto en su lugar.", "Vous pouvez transmettre ces coordonnées à votre place.");
        // The ContactCard_Conflict entries belong together: a title and body for a card that was
        // changed elsewhere, two choice labels, and the follow-up messages for each outcome.
        Add("ContactCard_ConflictTitle", "Änderung nicht übernommen", "Change not applied", "Cambio no aplicado", "Modification non appliquée");
        Add("ContactCard_ConflictBody", "Die Karte wurde zwischenzeitlich an anderer Stelle geändert. Bitte entscheiden, welche Fassung gelten soll.", "The card was changed elsewhere in the meantime. Please decide which version should apply.", "Mientras tanto, la tarjeta se modificó en otro lugar. Decida qué versión debe prevalecer.", "La fiche a été modifiée ailleurs entre-temps. Veuillez choisir la version à retenir.");
        // The two choice labels pair with their outcome messages: KeepLocal with
        // ConflictKeptLocal, and KeepServer with ConflictKeptServer.
        Add("ContactCard_ConflictKeepLocal", "Meine Fassung senden", "Send my version", "Enviar mi versión", "Envoyer ma version");
        Add("ContactCard_ConflictKeepServer", "Andere Fassung übernehmen", "Take the other version", "Adoptar la otra versión", "Reprendre l'autre version");
        // This text promises that the local version is sent with the next sync, not right away, so
        // the wording has to stay in step with how that choice is handled.
        Add("ContactCard_ConflictKeptLocal", "Die eigene Fassung wird beim nächsten Abgleich übertragen.", "Your version will be sent with the next sync.", "Su versión se enviará en la próxima sincronización.", "Votre version sera transmise lors de la prochaine synchronisation.");
        // Follow-up text for when the card has changed yet again while a choice was being made; it
        // asks for a new decision instead of reporting a result.
        Add("ContactCard_ConflictChangedAgain", "Die Karte wurde inzwischen erneut geändert. Bitte noch einmal entscheiden.", "The card has changed again in the meantime. Please decide once more.", "Mientras tanto, la tarjeta volvió a cambiar. Decida de nuevo.", "La fiche a de nouveau changé entre-temps. Veuillez décider une nouvelle fois.");
        // Says the local version is kept when the server cannot be reached, so in that case this
        // message is the one shown instead of ConflictKeptServer.
        Add("ContactCard_ConflictNeedsServer", "Dafür ist eine Verbindung zum Server nötig. Die eigene Fassung bleibt erhalten.", "That needs a connection to the server. Your version is kept.", "Para eso hace falta conexión con el servidor. Se conserva su versión.", "Cela nécessite une connexion au serveur. Votre version est conservée.");
        Add("ContactCard_ConflictKeptServer", "Die andere Fassung wurde übernommen.", "The other version has been applied.", "Se ha adoptado la otra versión.", "L'autre version a été reprise.");
        // Uses the ContactShare prefix like the other sharing texts, yet it reports a change to
        // the card's sharing permission.
        Add("ContactShare_Blocked", "Die Weitergabe dieser Karte wurde inzwischen gesperrt.", "Passing this card on has been blocked in the meantime.", "Mientras tanto se ha bloqueado la difusión de esta tarjeta.", "La transmission de cette fiche a été bloquée entre-temps.");
        Add("ContactShare_ActionQr", "QR-Code", "QR code", "Código QR", "Code QR");
        // The phrase "saved straight to the phone" only holds if the QR code carries contact data
        // a phone camera can import, which fits the vCard texts above.
        Add("ContactShare_QrHint", "Mit der Kamera scannen – die Kontaktdaten lassen sich direkt im Telefon speichern.", "Scan with the camera – the contact details can be saved straight to the phone.", "Escanee con la cámara: los datos de contacto pueden guardarse directamente en el teléfono.", "Scannez avec l'appareil photo : les coordonnées peuvent être enregistrées directement sur le téléphone.");
    }

    /// <summary>
    /// Adds the scheduling-assistant and calendar texts. Several Calendars_ keys and the later
    /// Scheduling_ keys are registered here as well, so a key's prefix does not show which method
    /// adds it.
    /// </summary>
    private static void RegisterScheduling()
    {
        // Keys are unique across both methods in this file; Calendars_Title and Scheduling_Title
        // are separate entries even though they are related.
        Add("Scheduling_Title", "Terminfindung", "Find a time", "Buscar una cita", "Trouver un créneau");
        // Sets out the rule the assistant's results are read against: your own calendar and the
        // selected participants' commitments are overlaid.
        Add("Scheduling_Hint",
            "Die Suche legt den eigenen Kalender und die Belegungen der gewählten Beteiligten übereinander.",
            "The search lays your calendar and the commitments of the selected participants on top of each other.",
            "La búsqueda superpone su calendario y los compromisos de las personas seleccionadas.",
            "La recherche superpose votre agenda et les indisponibilités des personnes sélectionnées.");
        Add("Scheduling_Participants", "Wer soll dabei sein?", "Who should be there?", "¿Quién debe asistir?", "Qui doit être présent ?");
        Add("Scheduling_Range", "Zeitraum", "Period", "Periodo", "Période");
        Add("Scheduling_DayWindow", "Tagesfenster", "Time of day", "Franja del día", "Plage horaire");
        Add("Scheduling_Duration", "Dauer", "Duration", "Duración", "Durée");
        // The entries with {0}, {1} and {2} are composite-format patterns. Every translation has
        // to keep the same indices; for example, "{0} minutes" with 30 fills in as "30 minutes".
        Add("Scheduling_Minutes", "{0} Minuten", "{0} minutes", "{0} minutos", "{0} minutes");
        Add("Scheduling_Weekend", "Wochenende einbeziehen", "Include the weekend", "Incluir el fin de semana", "Inclure le week-end");
        // This option text says "everyone"; the Scheduling_Busy and Scheduling_Unclear entries
        // below name the people who cannot come or are uncertain for a suggested time.
        Add("Scheduling_OnlyPerfect", "Nur Termine, an denen alle können", "Only times that suit everyone", "Solo horarios que convienen a todos", "Uniquement les créneaux qui conviennent à tous");
        Add("Scheduling_Search", "Vorschläge suchen", "Find proposals", "Buscar propuestas", "Chercher des propositions");
        Add("Scheduling_Use", "Übernehmen", "Use this time", "Usar este horario", "Retenir ce créneau");
        // The pattern is the same in all four languages. The en dash between {1} and {2} makes
        // those two read as a range, with {0} set in front of it.
        Add("Scheduling_Slot", "{0} {1}–{2}", "{0} {1}–{2}", "{0} {1}–{2}", "{0} {1}–{2}");
        Add("Scheduling_AllFree", "Alle können", "Everyone is free", "Todos pueden", "Tout le monde est libre");
        // {0} is one string, so if several people are unavailable they must be joined into a
        // single value before formatting.
        Add("Scheduling_Busy", "Nicht dabei: {0}", "Not available: {0}", "No disponible: {0}", "Indisponible : {0}");
        // There is only a plural form, so a count of 1 reads as "1 proposals";
        // Scheduling_NothingFound covers the zero case with its own text.
        Add("Scheduling_Found", "{0} Vorschläge", "{0} proposals", "{0} propuestas", "{0} propositions");
        Add("Scheduling_NothingFound", "Kein Vorschlag im gewählten Rahmen. Zeitraum, Tagesfenster oder Auswahl ändern.", "No proposal in the chosen frame. Change the period, the time of day or the selection.", "Ninguna propuesta en el marco elegido. Cambie el periodo, la franja o la selección.", "Aucune proposition dans ce cadre. Modifiez la période, la plage ou la sélection.");
        // This text stands in place of the Scheduling_Entries count when a participant has no
        // commitments.
        Add("Scheduling_NoCalendar", "Keine Belegungen hinterlegt", "No commitments recorded", "Sin compromisos registrados", "Aucune indisponibilité enregistrée");
        Add("Scheduling_Entries", "{0} Belegungen", "{0} commitments", "{0} compromisos", "{0} indisponibilités");
        // The English, Spanish and French texts name the person ("you"), while the German text
        // names "own calendar", so this label does not carry the same meaning in every language.
        Add("Scheduling_You", "eigener Kalender", "you", "usted", "vous");
        // Reports an invalid time-of-day window; the rule for when a window counts as invalid is
        // not part of this text.
        Add("Scheduling_RangeInvalid", "Das Tagesfenster ist ungültig.", "The time of day window is invalid.", "La franja del día no es válida.", "La plage horaire est invalide.");

        // Kalender & Belegungen
        Add("Calendars_Title", "Kalender & Belegungen", "Calendars & commitments", "Calendarios y compromisos", "Agendas et indisponibilités");
        // The hint names both sources a participant's commitments can come from: a read-in shared
        // calendar and manually recorded appointments.
        Add("Calendars_Hint",
            "Einen geteilten Kalender einlesen oder Termine ohne eigene Beteiligung erfassen – beides zählt bei der Terminfindung.",
            "Read in a shared calendar or record appointments without you – both count in the scheduling assistant.",
            "Importe un calendario compartido o registre citas sin usted: ambos cuentan en la búsqueda de citas.",
            "Importez un agenda partagé ou notez des rendez-vous sans vous – les deux comptent dans la recherche de créneaux.");
        Add("Calendars_ImportFile", "Datei einlesen", "Read file", "Leer archivo", "Lire un fichier");
        Add("Calendars_ImportUrl", "Link einlesen", "Read link", "Leer enlace", "Lire un lien");
        // Hint for the link field; it names ICS and webcal as the accepted address kinds.
        Add("Calendars_ImportUrlHint", "Adresse des geteilten Kalenders (ICS/webcal)", "Address of the shared calendar (ICS/webcal)", "Dirección del calendario compartido (ICS/webcal)", "Adresse de l'agenda partagé (ICS/webcal)");
        Add("Calendars_Imports", "Eingelesene Kalender", "Imported calendars", "Calendarios importados", "Agendas importés");
        // Two placeholders: going by the wording, {0} is when the calendar was read and {1} is how
        // many entries it has.
        Add("Calendars_ImportedAt", "Eingelesen am {0} · {1} Einträge", "Read on {0} · {1} entries", "Importado el {0} · {1} entradas", "Lu le {0} · {1} entrées");
        Add("Calendars_Imported", "{0} Einträge übernommen.", "{0} entries taken over.", "{0} entradas incorporadas.", "{0} entrées reprises.");
        Add("Calendars_ImportFailed", "Der Kalender konnte nicht gelesen werden.", "The calendar could not be read.", "No se pudo leer el calendario.", "L'agenda n'a pas pu être lu.");
        Add("Calendars_Unnamed", "Kalender", "Calendar", "Calendario", "Agenda");
        Add("Calendars_Busy", "Belegt", "Busy", "Ocupado", "Occupé");
        // {0} is the same leading value in both this pattern and Calendars_Window; all-day entries
        // get a fixed suffix instead of a {1}–{2} time range.
        Add("Calendars_AllDayOn", "{0} · ganztägig", "{0} · all day", "{0} · todo el día", "{0} · toute la journée");
        Add("Calendars_Window", "{0} · {1}–{2}", "{0} · {1}–{2}", "{0} · {1}–{2}", "{0} · {1}–{2}");
        Add("Calendars_AddManual", "Belegung erfassen", "Record a commitment", "Registrar un compromiso", "Noter une indisponibilité");
        Add("Calendars_AddManualHint", "Für Termine ohne eigene Beteiligung – etwa Schule, Therapie oder Arbeitszeit.", "For appointments without you – school, therapy or working hours.", "Para citas sin usted: escuela, terapia u horario laboral.", "Pour les rendez-vous sans vous – école, thérapie ou horaires de travail.");
        Add("Calendars_TitlePlaceholder", "Anlass (optional)", "Reason (optional)", "Motivo (opcional)", "Motif (facultatif)");
        Add("Calendars_AllDay", "Ganztägig", "All day", "Todo el día", "Toute la journée");
        Add("Calendars_Add", "Hinzufügen", "Add", "Añadir", "Ajouter");
        Add("Calendars_Commitments", "Kommende Belegungen", "Upcoming commitments", "Próximos compromisos", "Prochaines indisponibilités");
        Add("Calendars_Open", "Kalender", "Calendars", "Calendarios", "Agendas");
        // Counterpart to Scheduling_Busy for participants whose calendar data is not reliable;
        // Scheduling_UnclearNote explains the marking.
        Add("Scheduling_Unclear", "Unklar: {0}", "Unclear: {0}", "Sin certeza: {0}", "Incertain : {0}");
        Add("Scheduling_Incomplete", "Kalenderdaten unvollständig", "Calendar data incomplete", "Datos de calendario incompletos", "Données d'agenda incomplètes");
        // Explains why suggestions can carry an unclear mark: some participants are missing
        // reliable calendar data, not that they are busy.
        Add("Scheduling_UnclearNote",
            "Für einzelne Beteiligte fehlen gesicherte Kalenderdaten. Diese Zeiten sind als unklar gekennzeichnet.",
            "Reliable calendar data is missing for some participants. Those times are marked as unclear.",
            "Faltan datos fiables de calendario para algunas personas. Esos horarios se marcan como inciertos.",
            "Des données d'agenda fiables manquent pour certaines personnes. Ces horaires sont signalés comme incertains.");
        // The three import failure texts (damaged, too large, unsupported repeat rules) all
        // promise that the previous state is kept, so an import that fails must not replace the
        // data already stored.
        Add("Calendars_ImportDamaged", "Die Datei ist unvollständig oder beschädigt. Der bisherige Stand bleibt erhalten.", "The file is incomplete or damaged. The previous state is kept.", "El archivo está incompleto o dañado. Se conserva el estado anterior.", "Le fichier est incomplet ou endommagé. L'état précédent est conservé.");
        Add("Calendars_ImportTooLarge", "Der Kalender enthält zu viele Termine. Der bisherige Stand bleibt erhalten.", "The calendar holds too many entries. The previous state is kept.", "El calendario contiene demasiadas citas. Se conserva el estado anterior.", "L'agenda contient trop de rendez-vous. L'état précédent est conservé.");
        Add("Calendars_ImportUnsupported", "Der Kalender nutzt Wiederholungsregeln, die diese App nicht sicher auswerten kann. Der bisherige Stand bleibt erhalten.", "The calendar uses repeat rules this app cannot read reliably. The previous state is kept.", "El calendario usa reglas de repetición que esta app no puede interpretar con seguridad. Se conserva el estado anterior.", "L’agenda utilise des règles de répétition que cette app ne peut pas interpréter de façon fiable. L’état précédent est conservé.");
        // Unlike the other failures, this one says nothing was saved because the person or case no
        // longer exists.
        Add("Calendars_ImportGone", "Person oder Fall sind nicht mehr vorhanden. Es wurde nichts gespeichert.", "The person or the case no longer exists. Nothing was saved.", "La persona o el caso ya no existen. No se guardó nada.", "La personne ou le dossier n’existe plus. Rien n’a été enregistré.");
        // {0} names the existing import. The answer is given by the two labels that follow: update
        // the existing import, or add the calendar as another one.
        Add("Calendars_ReplaceAsk", "Für diese Person gibt es bereits eine Einlesung von „{0}“. Soll sie aktualisiert werden?", "This person already has an import of \"{0}\". Update it?", "Esta persona ya tiene una importación de «{0}». ¿Actualizarla?", "Cette personne a déjà un import de « {0} ». Le mettre à jour ?");
        Add("Calendars_ReplaceUpdate", "Aktualisieren", "Update", "Actualizar", "Mettre à jour");
        Add("Calendars_ReplaceAdd", "Zusätzlich aufnehmen", "Add as another calendar", "Añadir como otro calendario", "Ajouter comme autre agenda");
        // The question is answered by one of the next four labels; the "(recommended)" mark sits
        // only on the three-day option.
        Add("Calendars_AutoRefreshAsk", "Wie oft soll dieser Kalender automatisch aktualisiert werden?", "How often should this calendar refresh itself?", "¿Con qué frecuencia debe actualizarse este calendario?", "À quelle fréquence cet agenda doit-il se mettre à jour ?");
        Add("Calendars_AutoRefreshOff", "Nicht automatisch", "Not automatically", "No automáticamente", "Pas automatiquement");
        Add("Calendars_AutoRefreshDaily", "Täglich", "Daily", "A diario", "Chaque jour");
        Add("Calendars_AutoRefresh3Days", "Alle 3 Tage (empfohlen)", "Every 3 days (recommended)", "Cada 3 días (recomendado)", "Tous les 3 jours (recommandé)");
        Add("Calendars_AutoRefreshWeekly", "Wöchentlich", "Weekly", "Semanalmente", "Chaque semaine");
        // {0} is a number of hours, so the daily, three-day and weekly choices read as 24, 72 and
        // 168 here; Calendars_AutoRefreshNever is the text for no automatic refresh.
        Add("Calendars_AutoRefreshEvery", "Aktualisiert sich alle {0} h", "Refreshes every {0} h", "Se actualiza cada {0} h", "Mise à jour toutes les {0} h");
        Add("Calendars_AutoRefreshNever", "Nur manuell", "Manual only", "Solo manual", "Manuel uniquement");
        // Separates a successful read that produced nothing blocking from a failed read: entries
        // marked as free do not count as commitments.
        Add("Calendars_ImportedEmpty", "Der Kalender wurde gelesen, enthält im Zeitraum aber keine blockierenden Termine – etwa weil alle Einträge als „frei“ markiert sind (typisch für Feiertagskalender).", "The calendar was read but holds no blocking appointments in the period – for example because every entry is marked “free” (typical for holiday calendars).", "El calendario se leyó, pero no contiene citas que bloqueen en el periodo: por ejemplo, porque todas las entradas están marcadas como «libre» (típico de los calendarios de festivos).", "L’agenda a été lu mais ne contient aucun rendez-vous bloquant sur la période – par exemple parce que toutes les entrées sont marquées « libre » (typique des agendas de jours fériés).");
        // {0} is the point up to which the calendar data counts as reliable; after that point,
        // times can fall under the unclear marking.
        Add("Calendars_CoveredUntil", "Gesichert bis {0}", "Reliable until {0}", "Fiable hasta {0}", "Fiable jusqu'au {0}");
    }
}
