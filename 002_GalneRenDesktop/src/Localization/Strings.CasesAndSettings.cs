/*
 * Fills the shared translation table with the texts for the case list and case detail view, the
 * calendar, tasks and appointments, time tracking, and the settings screen. Each of the five
 * private register methods consists only of calls to Add. Every call passes one key followed by
 * the German, English, Spanish and French text, in that fixed order. No key appears twice across
 * these methods, so each text can be changed without affecting another entry. Texts holding {0},
 * {1} or {2} are composite format strings, so every language must keep the same placeholders for a
 * caller's arguments to fill each variant completely.
 */
namespace GalneRen.Desktop.Localization;

/// <summary>
/// Source of the UI translations: a static dictionary
/// <c>key → (de, en, es, fr)</c>.
/// </summary>
public static partial class Strings
{
    #region Cases view

    /// <summary>
    /// Registers the texts of the case list and of each tab of the case detail view. Because every
    /// entry is positional (key, de, en, es, fr), swapping two string arguments shows the wrong
    /// language without any error.
    /// </summary>
    private static void RegisterCases()
    {
        // This label is quoted verbatim in Cases_SelectHint2 in all four languages, so renaming it
        // here means updating that quotation too.
        Add("Cases_New", "Neuer Fall", "New case", "Nuevo caso", "Nouveau cas");
        Add("Cases_EmptyList", "Noch keine Fälle angelegt.",
            "No cases yet.", "Aún no hay casos.", "Aucun cas pour le moment.");
        // Registered with the case texts even though its prefix is Layout_. Each variant describes
        // both gestures, dragging and double-clicking, and both must survive a rewording.
        Add("Layout_ResizeHint",
            "Ziehen ändert die Breite der Liste, Doppelklick stellt sie zurück",
            "Drag to change the width of the list, double-click to reset it",
            "Arrastrar cambia el ancho de la lista; doble clic lo restablece",
            "Faire glisser modifie la largeur de la liste, un double-clic la rétablit");
        // Together with Cases_SelectHint2, this forms the hint shown when no case is chosen.
        Add("Cases_SelectHint", "Einen Fall aus der Liste wählen",
            "Select a case from the list", "Seleccione un caso de la lista",
            "Sélectionnez un cas dans la liste");
        Add("Cases_HideList", "Fallliste ausblenden",
            "Hide case list", "Ocultar la lista de casos", "Masquer la liste des cas");
        Add("Cases_ShowList", "Fallliste einblenden",
            "Show case list", "Mostrar la lista de casos", "Afficher la liste des cas");
        Add("Cases_Switch", "Fall wechseln", "Switch case", "Cambiar de caso", "Changer de cas");
        // Watermark text for the case switcher. It names both search targets, the case and its
        // file number, in every language.
        Add("Cases_SwitchWatermark", "Fall oder Aktenzeichen suchen",
            "Search case or file number", "Buscar caso o número de expediente",
            "Rechercher un cas ou un numéro de dossier");
        Add("Cases_NoneSelected", "Kein Fall gewählt",
            "No case selected", "Ningún caso seleccionado", "Aucun cas sélectionné");
        // Starts lower-case with "or" because it continues Cases_SelectHint. Each language quotes
        // the exact text of Cases_New with its own quotation marks: „…“ in German, “…” in English,
        // «…» in Spanish and « … » in French.
        Add("Cases_SelectHint2", "oder mit „Neuer Fall“ einen neuen anlegen.",
            "or create a new one with “New case”.",
            "o cree uno nuevo con «Nuevo caso».",
            "ou créez-en un avec « Nouveau cas ».");
        // Meant to sit in front of further text, hence the trailing separator and space. With {0}
        // = "A-12", the English variant yields "Ref. A-12 · ".
        Add("Cases_FileRefPrefix", "Az. {0} · ", "Ref. {0} · ", "Exp. {0} · ", "Réf. {0} · ");

        // Tab labels of the case detail view. Detail_Audio is identical in all four languages but
        // still needs four arguments.
        Add("Detail_Overview", "Übersicht", "Overview", "Resumen", "Aperçu");
        Add("Detail_Appointments", "Termine", "Appointments", "Citas", "Rendez-vous");
        Add("Detail_Media", "Medien", "Media", "Medios", "Médias");
        Add("Detail_Audio", "Audio", "Audio", "Audio", "Audio");
        Add("Detail_Documents", "Dokumente", "Documents", "Documentos", "Documents");
        Add("Detail_Files", "Dateien & Exporte", "Files & exports", "Archivos y exportaciones", "Fichiers et exports");
        Add("Detail_NoAddress", "Keine Anschrift hinterlegt.",
            "No address on file.", "No hay dirección registrada.", "Aucune adresse enregistrée.");
        Add("Detail_KeyInfo", "Wichtige Informationen",
            "Important information", "Información importante", "Informations importantes");
        Add("Detail_NoNotes", "Keine Notizen hinterlegt.",
            "No notes on file.", "No hay notas registradas.", "Aucune note enregistrée.");
        // Same wording as Cal_NewAppointment, but a separate key, so the detail view and the
        // calendar can be reworded independently.
        Add("Detail_NewAppointment", "Neuer Termin", "New appointment", "Nueva cita", "Nouveau rendez-vous");
        Add("Detail_NoAppointments", "Keine Termine für diesen Fall.",
            "No appointments for this case.", "No hay citas para este caso.", "Aucun rendez-vous pour ce cas.");
        Add("Detail_NewTask", "Neue Aufgabe", "New task", "Nueva tarea", "Nouvelle tâche");
        Add("Detail_NoTasks", "Keine Aufgaben für diesen Fall.",
            "No tasks for this case.", "No hay tareas para este caso.", "Aucune tâche pour ce cas.");
        // Drop-zone hint for the media tab. Detail_NoMedia below refers to "the area above",
        // meaning this zone, so both texts should change together.
        Add("Detail_MediaDropHint", "Fotos/Videos hierher ziehen",
            "Drag photos/videos here", "Arrastre fotos/vídeos aquí", "Glissez des photos/vidéos ici");
        Add("Detail_NoMedia", "Noch keine Medien. Fotos oder Videos in die Fläche oben ziehen.",
            "No media yet. Drag photos or videos into the area above.",
            "Aún no hay medios. Arrastre fotos o vídeos al área de arriba.",
            "Aucun média pour le moment. Glissez des photos ou vidéos dans la zone ci-dessus.");
        // Audio counterpart of the media drop hint. Detail_NoAudio below calls its entries voice
        // memos, and so does Detail_VoiceMemo.
        Add("Detail_AudioDropHint", "Audiodateien hierher ziehen",
            "Drag audio files here", "Arrastre archivos de audio aquí", "Glissez des fichiers audio ici");
        Add("Detail_NoAudio", "Noch keine Sprachnotizen. Audiodateien in die Fläche oben ziehen.",
            "No voice memos yet. Drag audio files into the area above.",
            "Aún no hay notas de voz. Arrastre archivos de audio al área de arriba.",
            "Aucune note vocale pour le moment. Glissez des fichiers audio dans la zone ci-dessus.");
        // The file types in parentheses are examples and are written identically in all four
        // languages.
        Add("Detail_DocDropHint", "Dokumente (PDF, DOCX, …) hierher ziehen",
            "Drag documents (PDF, DOCX, …) here",
            "Arrastre documentos (PDF, DOCX, …) aquí",
            "Glissez des documents (PDF, DOCX, …) ici");
        // The button text names the macOS Finder in every language rather than a translated term.
        Add("Detail_RevealInFinder", "Im Finder", "In Finder", "En Finder", "Dans le Finder");
        Add("Detail_NoDocuments", "Noch keine Dokumente. Dateien in die Fläche oben ziehen.",
            "No documents yet. Drag files into the area above.",
            "Aún no hay documentos. Arrastre archivos al área de arriba.",
            "Aucun document pour le moment. Glissez des fichiers dans la zone ci-dessus.");
        // Button label that Detail_DocNotAvailable quotes verbatim in each language, so the two
        // must stay in step.
        Add("Detail_ReloadDocuments", "Dokumente nachladen", "Reload documents", "Recargar documentos", "Recharger les documents");
        // Takes three arguments in fixed order: downloaded, uploaded, still outstanding. With 3, 1
        // and 2, the English variant reads "3 file(s) downloaded, 1 uploaded, 2 still
        // outstanding."
        Add("Detail_ReloadDocumentsResult",
            "{0} Datei(en) geladen, {1} hochgeladen, {2} noch offen.",
            "{0} file(s) downloaded, {1} uploaded, {2} still outstanding.",
            "{0} archivo(s) descargado(s), {1} subido(s), {2} aún pendiente(s).",
            "{0} fichier(s) téléchargé(s), {1} envoyé(s), {2} encore en attente.");
        // Has no placeholder. The same text covers both named causes, an unreachable server and a
        // missing sign-in.
        Add("Detail_ReloadDocumentsFailed",
            "Nachladen fehlgeschlagen – Server nicht erreichbar oder nicht angemeldet.",
            "Reload failed – server unreachable or not signed in.",
            "Error al recargar: servidor no accesible o sesión no iniciada.",
            "Échec du rechargement – serveur inaccessible ou non connecté.");
        // Start of the per-document state texts. Downloading, AwaitingUpload and UploadPending
        // take no argument, while Rejected and Retry each take one.
        Add("Detail_DocStateDownloading", "Datei wird geladen …",
            "Downloading file…", "Descargando archivo…", "Téléchargement du fichier…");
        Add("Detail_DocStateAwaitingUpload",
            "Datei wird noch vom anderen Gerät hochgeladen",
            "File is still being uploaded from the other device",
            "El archivo aún se está subiendo desde el otro dispositivo",
            "Le fichier est encore en cours d’envoi depuis l’autre appareil");
        Add("Detail_DocStateUploadPending", "Übertragung zum Server ausstehend",
            "Upload to server pending", "Subida al servidor pendiente", "Envoi vers le serveur en attente");
        // {0} is inserted inside the parentheses unchanged in every language.
        Add("Detail_DocStateRejected", "Übertragung abgelehnt ({0})",
            "Transfer rejected ({0})", "Transferencia rechazada ({0})", "Transfert refusé ({0})");
        // {0} is placed after "next attempt" and forms the end of the sentence in all four
        // variants.
        Add("Detail_DocStateRetry", "Übertragung fehlgeschlagen – nächster Versuch {0}",
            "Transfer failed – next attempt {0}",
            "Transferencia fallida – próximo intento {0}",
            "Transfert échoué – prochaine tentative {0}");
        // Quotes the Detail_ReloadDocuments label in each language's quotation style, pointing the
        // user to that button.
        Add("Detail_DocNotAvailable",
            "Die Datei wurde noch nicht vollständig synchronisiert. Bitte später erneut versuchen oder „Dokumente nachladen“ wählen.",
            "The file has not been fully synchronized yet. Please try again later or choose “Reload documents”.",
            "El archivo todavía no se ha sincronizado por completo. Inténtelo de nuevo más tarde o elija «Recargar documentos».",
            "Le fichier n’a pas encore été entièrement synchronisé. Veuillez réessayer plus tard ou choisir « Recharger les documents ».");
        // Single-argument text. With {0} = "A-12", the English variant yields "File reference
        // A-12".
        Add("Detail_FileNumber", "Aktenzeichen {0}",
            "File reference {0}", "Expediente {0}", "Référence {0}");
        // Lower-case because it is meant to follow other text; {0} is the only variable part.
        Add("Detail_Since", "seit {0}", "since {0}", "desde {0}", "depuis {0}");
        // Singular type names for the four kinds of attachments, matching the four tabs Media,
        // Audio and Documents, with media split into photo and video.
        Add("Detail_Photo", "Foto", "Photo", "Foto", "Photo");
        Add("Detail_Video", "Video", "Video", "Vídeo", "Vidéo");
        Add("Detail_VoiceMemo", "Sprachnotiz", "Voice memo", "Nota de voz", "Note vocale");
        Add("Detail_Document", "Dokument", "Document", "Documento", "Document");
    }

    #endregion

    #region Calendar, Tasks

    /// <summary>
    /// Holds only the two calendar texts. The appointment deletion texts are registered in
    /// RegisterTasks instead.
    /// </summary>
    private static void RegisterCalendar()
    {
        Add("Cal_NewAppointment", "Neuer Termin", "New appointment", "Nueva cita", "Nouveau rendez-vous");
        Add("Cal_NoUpcoming", "Keine kommenden Termine.",
            "No upcoming appointments.", "No hay citas próximas.", "Aucun rendez-vous à venir.");
    }

    /// <summary>
    /// Despite its name, this also registers Common_NoCase, the appointment deletion texts and the
    /// planning overdue badge.
    /// </summary>
    private static void RegisterTasks()
    {
        // The em dashes frame the text in every language, which marks it as a placeholder choice
        // rather than a real case.
        Add("Common_NoCase", "— Kein Fall —", "— No case —", "— Sin caso —", "— Aucun cas —");
        Add("Tasks_NewTask", "Neue Aufgabe", "New task", "Nueva tarea", "Nouvelle tâche");
        Add("Tasks_NoOpen", "Keine offenen Aufgaben.",
            "No open tasks.", "No hay tareas abiertas.", "Aucune tâche ouverte.");
        // Section headings that group tasks by due state: overdue, today, upcoming, no date and
        // done.
        Add("Tasks_Overdue", "Überfällig", "Overdue", "Vencidas", "En retard");
        Add("Tasks_Today", "Heute", "Today", "Hoy", "Aujourd’hui");
        Add("Tasks_Upcoming", "Demnächst", "Upcoming", "Próximamente", "À venir");
        Add("Tasks_NoDate", "Ohne Datum", "No date", "Sin fecha", "Sans date");
        Add("Tasks_Done", "Erledigt", "Done", "Completadas", "Terminées");
        // Ends with a space so that a date can be appended directly. For example, "due " followed
        // by a date reads "due 3 May".
        Add("Tasks_DuePrefix", "fällig ", "due ", "vence ", "échéance ");
        // Used instead of the due prefix when a task has no due date.
        Add("Tasks_NoDue", "ohne Termin", "no due date", "sin fecha", "sans échéance");

        Add("Appt_Delete", "Termin löschen", "Delete appointment", "Eliminar cita", "Supprimer le rendez-vous");
        // Confirmation question asked before an appointment is deleted. The three
        // Appt_DeleteBlocked texts that follow cover the cases where deletion is refused.
        Add("Appt_DeleteConfirm", "Diesen Termin endgültig löschen?",
            "Delete this appointment permanently?",
            "¿Eliminar esta cita definitivamente?",
            "Supprimer définitivement ce rendez-vous ?");
        // One refusal text per blocking reason: a signature, time entries, or documentation. None
        // takes an argument, and each is a complete sentence.
        Add("Appt_DeleteBlockedSigned",
            "Für diesen Termin liegt bereits eine Unterschrift vor. Er kann deshalb nicht gelöscht werden.",
            "This appointment has already been signed and therefore cannot be deleted.",
            "Esta cita ya está firmada y por eso no se puede eliminar.",
            "Ce rendez-vous a déjà été signé et ne peut donc pas être supprimé.");
        Add("Appt_DeleteBlockedTime",
            "Zu diesem Termin gibt es bereits Zeiteinträge. Er kann deshalb nicht gelöscht werden.",
            "This appointment already has time entries and therefore cannot be deleted.",
            "Esta cita ya tiene registros de tiempo y por eso no se puede eliminar.",
            "Ce rendez-vous comporte déjà des saisies de temps et ne peut donc pas être supprimé.");
        Add("Appt_DeleteBlockedDocumented",
            "Zu diesem Termin gibt es bereits eine Dokumentation. Er kann deshalb nicht gelöscht werden.",
            "This appointment has already been documented and therefore cannot be deleted.",
            "Esta cita ya está documentada y por eso no se puede eliminar.",
            "Ce rendez-vous a déjà été documenté et ne peut donc pas être supprimé.");

        // Task deletion has a confirmation text but, unlike appointments, no refusal texts in this
        // file.
        Add("Task_Delete", "Aufgabe löschen", "Delete task", "Eliminar tarea", "Supprimer la tâche");
        Add("Task_DeleteConfirm", "Diese Aufgabe endgültig löschen?",
            "Delete this task permanently?",
            "¿Eliminar esta tarea definitivamente?",
            "Supprimer définitivement cette tâche ?");

        // Spanish uses the singular "Vencida" here but the plural "Vencidas" for Tasks_Overdue, so
        // the two keys are not interchangeable even though the German and English texts match.
        Add("Planning_OverdueBadge", "Überfällig", "Overdue", "Vencida", "En retard");
    }

    #endregion

    #region Time

    /// <summary>
    /// Time-tracking labels: the week and month summaries, a per-type breakdown for the month, and
    /// two empty-state messages.
    /// </summary>
    private static void RegisterTime()
    {
        Add("Time_NewEntry", "Neuer Zeiteintrag", "New time entry", "Nueva entrada de tiempo", "Nouvelle saisie de temps");
        Add("Time_ThisWeek", "Diese Woche", "This week", "Esta semana", "Cette semaine");
        Add("Time_ThisMonth", "Dieser Monat", "This month", "Este mes", "Ce mois");
        Add("Time_ByKind", "Nach Art (Monat)", "By type (month)", "Por tipo (mes)", "Par type (mois)");
        Add("Time_NoEntries", "Noch keine Zeiten erfasst.",
            "No times recorded yet.", "Aún no hay tiempos registrados.", "Aucun temps enregistré pour l’instant.");
        // The 30-day span appears as a number in all four variants and must be changed in every
        // language at once.
        Add("Time_AllSigned",
            "Alle Zeitbuchungen der letzten 30 Tage sind unterschrieben oder benötigen keine Unterschrift.",
            "All time entries of the last 30 days are signed or need no signature.",
            "Todas las entradas de tiempo de los últimos 30 días están firmadas o no requieren firma.",
            "Toutes les saisies de temps des 30 derniers jours sont signées ou ne nécessitent pas de signature.");
    }

    #endregion

    #region Settings

    /// <summary>
    /// The largest register method. It covers general profile data, appearance, the provider,
    /// server connection, security and PIN handling, privacy, data deletion, legal links, status
    /// messages, theme and auto-lock choices, and license feature names.
    /// </summary>
    private static void RegisterSettings()
    {
        Add("Settings_Title", "Einstellungen", "Settings", "Ajustes", "Réglages");

        Add("Settings_General", "Allgemein", "General", "General", "Général");
        Add("Settings_ProName", "Name der Fachkraft", "Practitioner name", "Nombre del profesional", "Nom de l’intervenant·e");
        // Example value shown in the empty name field. Only the abbreviation for "for example"
        // differs between languages.
        Add("Settings_ProNameHint", "z. B. Anna Muster", "e.g. Anna Muster", "p. ej. Anna Muster", "p. ex. Anna Muster");
        // The parenthetical states the purpose of the address, travel times, in each language.
        Add("Settings_Home", "Startadresse (für Fahrzeiten)", "Start address (for travel times)", "Dirección de inicio (para desplazamientos)", "Adresse de départ (pour les trajets)");
        Add("Settings_HomeHint", "Straße, Ort", "Street, city", "Calle, ciudad", "Rue, ville");

        Add("Settings_Appearance", "Erscheinungsbild", "Appearance", "Apariencia", "Apparence");
        Add("Settings_Language", "Sprache", "Language", "Idioma", "Langue");

        Add("Settings_Provider", "Träger / Organisation", "Provider / organisation", "Organización", "Organisme");
        Add("Settings_ProviderName", "Name des Trägers", "Provider name", "Nombre de la organización", "Nom de l’organisme");
        Add("Settings_Contact", "Kontakt", "Contact", "Contacto", "Contact");
        // Tells the user where the provider details appear: as letterhead or cover page of
        // exported documents.
        Add("Settings_ProviderNote", "Erscheint als Briefkopf/Deckblatt in exportierten Dokumenten.",
            "Shown as letterhead/cover page in exported documents.",
            "Aparece como membrete/portada en los documentos exportados.",
            "Apparaît en en-tête/page de garde des documents exportés.");
        // Shown when the provider details come from the administration and are read-only in this
        // screen.
        Add("Settings_ManagedNote",
            "Diese Angaben werden von der Verwaltung vorgegeben und können hier nicht geändert werden.",
            "These details are set by the administration and cannot be changed here.",
            "La administración define estos datos y no pueden cambiarse aquí.",
            "Ces informations sont définies par l’administration et ne peuvent pas être modifiées ici.");

        Add("Settings_Server", "Server / Synchronisation", "Server / synchronisation", "Servidor / sincronización", "Serveur / synchronisation");
        // Connect and Manage are alternative button labels for the server section. Both end with
        // an ellipsis, signalling that a further dialog follows.
        Add("Settings_ServerConnect", "Server verbinden…", "Connect server…", "Conectar al servidor…", "Connecter le serveur…");
        Add("Settings_ServerManage", "Verbindung verwalten…", "Manage connection…", "Gestionar conexión…", "Gérer la connexion…");

        Add("Settings_Security", "Sicherheit", "Security", "Seguridad", "Sécurité");
        Add("Settings_AppLock", "App-Sperre aktivieren", "Enable app lock", "Activar bloqueo de la app", "Activer le verrouillage");
        Add("Settings_AutoLock", "Automatisch sperren nach", "Auto-lock after", "Bloquear automáticamente tras", "Verrouiller automatiquement après");
        // The hint next to it says the current PIN is required for both changing and removing.
        // Pin_RemoveNeedsCurrent and Pin_CurrentWrong are the matching messages.
        Add("Settings_CurrentPin", "Aktuelle PIN", "Current PIN", "PIN actual", "Code PIN actuel");
        Add("Settings_CurrentPinHint", "zum Ändern/Entfernen nötig", "required to change/remove", "necesario para cambiar/eliminar", "requis pour modifier/supprimer");
        Add("Settings_NewPin", "Neue PIN", "New PIN", "Nuevo PIN", "Nouveau code PIN");
        // States the same six-digit minimum as Pin_TooShort, so both texts must name the same
        // number.
        Add("Settings_PinHint", "mind. 6 Ziffern", "min. 6 digits", "mín. 6 dígitos", "min. 6 chiffres");
        Add("Settings_ConfirmPin", "Neue PIN bestätigen", "Confirm new PIN", "Confirmar nuevo PIN", "Confirmer le nouveau PIN");
        Add("Settings_SavePin", "PIN speichern", "Save PIN", "Guardar PIN", "Enregistrer le PIN");
        Add("Settings_RemovePin", "PIN entfernen", "Remove PIN", "Eliminar PIN", "Supprimer le PIN");
        Add("Pin_ChangeButton", "PIN einrichten / ändern", "Set up / change PIN", "Configurar / cambiar PIN", "Configurer / modifier le PIN");
        Add("Pin_DialogTitle", "PIN ändern", "Change PIN", "Cambiar PIN", "Modifier le PIN");
        // Intro of the PIN dialog. It says the PIN is asked for when unlocking.
        Add("Pin_DialogIntro", "Eine PIN festlegen, um die App zu sperren. Diese wird beim Entsperren abgefragt.",
            "Set a PIN to lock the app. It is required to unlock.",
            "Establezca un PIN para bloquear la app. Se solicita al desbloquear.",
            "Définissez un code PIN pour verrouiller l’application. Il est demandé au déverrouillage.");

        Add("Settings_Privacy", "Datenschutz", "Privacy", "Privacidad", "Confidentialité");
        Add("Settings_CrashReports", "Absturzberichte an den Server senden",
            "Send crash reports to the server", "Enviar informes de fallos al servidor", "Envoyer les rapports de plantage au serveur");
        // Promises in every language that reports exclude case data, names and notes, and that
        // nothing is sent without a server connection. All four variants must make the same
        // promise.
        Add("Settings_CrashReportsHint",
            "Nach einem Absturz wird ein technischer Bericht ohne Falldaten, Namen oder Notizen an den verbundenen Träger-Server übermittelt. Ohne Server-Verbindung wird nichts gesendet.",
            "After a crash, a technical report without case data, names or notes is sent to the connected organisation server. Nothing is sent without a server connection.",
            "Tras un fallo se envía un informe técnico sin datos de casos, nombres ni notas al servidor de la organización conectado. Sin conexión al servidor no se envía nada.",
            "Après un plantage, un rapport technique sans données de dossier, noms ni notes est transmis au serveur de l’organisme connecté. Sans connexion au serveur, rien n’est envoyé.");

        // {0} is the number of files that could not yet be removed. With 2, the English variant
        // reads "but 2 file(s) could not be removed yet".
        Add("Settings_DeletePartial",
            "Die Datensätze wurden gelöscht, {0} Datei(en) konnten noch nicht entfernt werden. Der Löschauftrag bleibt gespeichert und wird beim nächsten Start wiederholt.",
            "The records were deleted, but {0} file(s) could not be removed yet. The deletion order is kept and retried at the next start.",
            "Se eliminaron los registros, pero {0} archivo(s) aún no se pudieron eliminar. La orden de borrado se conserva y se reintentará en el próximo inicio.",
            "Les enregistrements ont été supprimés, mais {0} fichier(s) n’ont pas encore pu être retirés. L’ordre de suppression est conservé et réessayé au prochain démarrage.");
        // No placeholder. Asks the user to retry once running write or synchronisation work has
        // finished.
        Add("Settings_DeleteBusy",
            "Es laufen noch Schreib- oder Synchronisationsvorgänge. Bitte einen Moment warten und es erneut versuchen.",
            "Write or synchronisation operations are still running. Please wait a moment and try again.",
            "Todavía se están ejecutando operaciones de escritura o sincronización. Espere un momento e inténtelo de nuevo.",
            "Des opérations d’écriture ou de synchronisation sont encore en cours. Veuillez patienter un instant et réessayer.");
        // Registered under settings despite its Sync_ prefix. It explains a skipped
        // synchronisation while local data is being deleted.
        Add("Sync_MaintenanceActive",
            "Synchronisation übersprungen: Gerade werden lokale Daten gelöscht.",
            "Synchronisation skipped: local data is being deleted right now.",
            "Sincronización omitida: se están eliminando datos locales en este momento.",
            "Synchronisation ignorée : des données locales sont en cours de suppression.");

        // Heading and entries of the legal section. EULA is the same in all four languages.
        Add("Settings_LegalTitle", "Rechtliches", "Legal", "Información legal", "Mentions légales");
        Add("Settings_LegalPrivacy", "Datenschutzerklärung", "Privacy policy", "Política de privacidad", "Politique de confidentialité");
        Add("Settings_LegalEula", "EULA", "EULA", "EULA", "EULA");
        Add("Settings_LegalImprint", "Impressum", "Imprint", "Aviso legal", "Mentions légales");
        Add("Settings_LegalContact", "Kontakt", "Contact", "Contacto", "Contact");
        Add("Settings_ShowAlias", "Fallkürzel in Benachrichtigungen zeigen",
            "Show case alias in notifications", "Mostrar alias del caso en notificaciones", "Afficher l’alias du cas dans les notifications");
        Add("Settings_EnableTime", "Zeiterfassung aktivieren",
            "Enable time tracking", "Activar registro de tiempo", "Activer le suivi du temps");
        // Labels for optional areas: hour contingents, the assistance group and local AI
        // assistance. Settings_LocalAi and License_Feature_local_ai carry identical texts under
        // two keys.
        Add("Settings_Contingents", "Stundenkontingente", "Hour contingents", "Contingentes de horas", "Contingents d’heures");
        Add("Settings_Assist", "Unterstützung", "Assistance", "Asistencia", "Assistance");
        Add("Settings_LocalAi", "Lokale KI-Unterstützung", "Local AI assistance", "Asistencia de IA local", "Assistance IA locale");

        Add("Settings_About", "Über", "About", "Acerca de", "À propos");

        // Demo data and full deletion. Settings_DemoLoading, DemoLoaded and AllDeleted further
        // down are their status messages.
        Add("Settings_LoadDemo", "Beispieldaten laden",
            "Load sample data", "Cargar datos de ejemplo", "Charger des données d’exemple");
        Add("Settings_DeleteAll", "Alle Daten löschen",
            "Delete all data", "Eliminar todos los datos", "Supprimer toutes les données");
        // The first step of deleting everything asks for confirmation. Settings_DeleteFinal is the
        // label of the final, irreversible button.
        Add("Settings_DeleteConfirm", "Wirklich alle Fälle, Termine und Dokumente unwiderruflich löschen?",
            "Permanently delete all cases, appointments and documents?",
            "¿Eliminar de forma permanente todos los casos, citas y documentos?",
            "Supprimer définitivement tous les cas, rendez-vous et documents ?");
        Add("Settings_DeleteFinal", "Endgültig löschen",
            "Delete permanently", "Eliminar definitivamente", "Supprimer définitivement");
        // Same texts as Confirm_DiscardTitle, but kept as a separate key.
        Add("Settings_Dirty", "Ungespeicherte Änderungen",
            "Unsaved changes", "Cambios sin guardar", "Modifications non enregistrées");
        Add("Settings_Saved", "Gespeichert.", "Saved.", "Guardado.", "Enregistré.");
        // Takes two arguments, inserted as "{0} ({1})". Only the Spanish variant translates the
        // word "Version".
        Add("Settings_Version", "Focus Family Desktop · Version {0} ({1})",
            "Focus Family Desktop · Version {0} ({1})",
            "Focus Family Desktop · Versión {0} ({1})",
            "Focus Family Desktop · Version {0} ({1})");
        Add("Settings_DemoLoading", "Beispieldaten werden geladen…",
            "Loading sample data…", "Cargando datos de ejemplo…", "Chargement des données d’exemple…");
        Add("Settings_DemoLoaded", "Beispieldaten geladen.",
            "Sample data loaded.", "Datos de ejemplo cargados.", "Données d’exemple chargées.");
        Add("Settings_AllDeleted", "Alle Daten wurden gelöscht.",
            "All data has been deleted.", "Se han eliminado todos los datos.", "Toutes les données ont été supprimées.");
        // Validation messages of the PIN form: wrong current PIN, too short, mismatching
        // confirmation, saved, missing current PIN on removal, and removed.
        Add("Pin_CurrentWrong", "Aktuelle PIN ist falsch.",
            "Current PIN is incorrect.", "El PIN actual es incorrecto.", "Le code PIN actuel est incorrect.");
        Add("Pin_TooShort", "Bitte eine PIN mit mindestens 6 Ziffern wählen.",
            "Please choose a PIN with at least 6 digits.",
            "Elija un PIN de al menos 6 dígitos.",
            "Choisissez un code PIN d’au moins 6 chiffres.");
        Add("Pin_Mismatch", "Die PINs stimmen nicht überein.",
            "The PINs do not match.", "Los PIN no coinciden.", "Les codes PIN ne correspondent pas.");
        Add("Pin_Saved", "PIN gespeichert.", "PIN saved.", "PIN guardado.", "Code PIN enregistré.");
        Add("Pin_RemoveNeedsCurrent", "Zum Entfernen bitte die aktuelle PIN eingeben.",
            "Enter the current PIN to remove it.",
            "Introduzca el PIN actual para eliminarlo.",
            "Saisissez le PIN actuel pour le supprimer.");
        Add("Pin_Removed", "PIN entfernt.", "PIN removed.", "PIN eliminado.", "Code PIN supprimé.");
        // Status pair with Pin_IsSet. It warns that enabling the lock has no effect until a PIN
        // exists.
        Add("Pin_NotSet", "Kein PIN gesetzt – die Sperre greift erst nach dem Festlegen einer PIN.",
            "No PIN set – the lock only applies once a PIN is set.",
            "Sin PIN – el bloqueo solo se aplica tras establecer un PIN.",
            "Aucun PIN défini – le verrouillage ne s’applique qu’après avoir défini un PIN.");
        Add("Pin_IsSet", "PIN ist gesetzt.", "A PIN is set.", "Hay un PIN establecido.", "Un code PIN est défini.");
        // The three server status lines. Connected and NotSignedIn each take one argument, while
        // the local-mode text takes none.
        Add("Server_StatusConnected", "Verbunden mit {0}", "Connected to {0}", "Conectado a {0}", "Connecté à {0}");
        Add("Server_StatusNotSignedIn", "Server {0} – nicht angemeldet",
            "Server {0} – not signed in", "Servidor {0} – sin sesión", "Serveur {0} – non connecté");
        Add("Server_StatusLocal", "Keine Serververbindung (lokaler Modus).",
            "No server connection (local mode).",
            "Sin conexión al servidor (modo local).",
            "Aucune connexion au serveur (mode local).");

        // Display names for the three theme choices: system, light and dark.
        Add("Theme_System", "System", "System", "Sistema", "Système");
        Add("Theme_Light", "Hell", "Light", "Claro", "Clair");
        Add("Theme_Dark", "Dunkel", "Dark", "Oscuro", "Sombre");

        // Each key suffix equals the lock delay in seconds as its label spells it out. For
        // example, AutoLock_120 reads "2 minutes" and AutoLock_300 reads "5 minutes".
        Add("AutoLock_30", "30 Sekunden", "30 seconds", "30 segundos", "30 secondes");
        Add("AutoLock_60", "1 Minute", "1 minute", "1 minuto", "1 minute");
        Add("AutoLock_120", "2 Minuten", "2 minutes", "2 minutos", "2 minutes");
        Add("AutoLock_300", "5 Minuten", "5 minutes", "5 minutos", "5 minutes");

        // Names Touch ID in every language, with the system password as the alternative way to
        // unlock.
        Add("Bio_Label", "Mit Touch ID / Systemkennwort entsperren",
            "Unlock with Touch ID / system password",
            "Desbloquear con Touch ID / contraseña del sistema",
            "Déverrouiller avec Touch ID / mot de passe système");

        // ── Upload hints ──
        Add("Sync_FilesPending", "{0} Datei(en) ausstehend", "{0} file(s) pending", "{0} archivo(s) pendiente(s)", "{0} fichier(s) en attente");

        // ── License (Professional features) ──
        Add("License_Feature_professional", "Professional-Lizenz", "Professional license", "Licencia Professional", "Licence Professional");
        // License feature names share the "License_Feature_" prefix followed by a lower-case
        // identifier with underscores. Any key assembled from such an identifier must match this
        // spelling exactly.
        Add("License_Feature_server_sync", "Server-Synchronisation", "Server synchronization", "Sincronización con el servidor", "Synchronisation serveur");
        Add("License_Feature_local_ai", "Lokale KI-Unterstützung", "Local AI assistance", "Asistencia de IA local", "Assistance IA locale");
        Add("License_Feature_advanced_export", "Erweiterter Export", "Advanced export", "Exportación avanzada", "Export avancé");
        Add("License_Feature_organization_member", "Organisations-Mitglied", "Organization member", "Miembro de la organización", "Membre de l’organisation");
        // Title and hint shown for a locked professional feature. The hint names the menu path
        // Settings › License in each language's own words.
        Add("License_FeatureLockedTitle", "Professional-Funktion", "Professional feature", "Función Professional", "Fonction Professional");
        Add("License_FeatureLockedHint",
            "Diese Funktion ist Teil von Focus Family Professional. Freischaltung über eine Professional- oder Organisations-Lizenz unter Einstellungen › Lizenz.",
            "This feature is part of Focus Family Professional. Activate a Professional or Organisation license under Settings › License.",
            "Esta función forma parte de Focus Family Professional. Active una licencia Professional u Organización en Ajustes › Licencia.",
            "Cette fonction fait partie de Focus Family Professional. Activez une licence Professional ou Organisation dans Réglages › Licence.");

        // ── Confirm discard ──
        Add("Confirm_DiscardTitle", "Ungespeicherte Änderungen",
            "Unsaved changes", "Cambios sin guardar", "Modifications non enregistrées");
        // Body of the discard confirmation. Its question is answered with the Confirm_Discard
        // button label that follows.
        Add("Confirm_DiscardBody", "Es gibt ungespeicherte Änderungen. Diese verwerfen?",
            "You have unsaved changes. Do you want to discard them?",
            "Hay cambios sin guardar. ¿Desea descartarlos?",
            "Des modifications ne sont pas enregistrées. Voulez-vous les abandonner ?");
        // The last entry of RegisterSettings. The discard texts form a title, body and button
        // group that should stay consistent across all four languages.
        Add("Confirm_Discard", "Verwerfen", "Discard", "Descartar", "Abandonner");
    }

    #endregion
}
