/*
 * Registers the user-facing texts for planning, appointments and tasks, recurring appointments and
 * their validation messages, temporary case cover, and case transfer. Each text is registered once
 * under a string key by passing German, English, Spanish and French translations, in that order,
 * to the shared Add helper of the partial Strings class. Several texts are composite format
 * strings whose {0} and {1} placeholders are filled when the text is shown. All registration
 * happens inside one private method, so this part of the table only exists once code elsewhere in
 * Strings calls it.
 */
namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    /// <summary>
    /// Private, so only code inside the partial Strings class can call it. Its body does nothing
    /// but Add calls, so their order only decides the sequence of registration; no text depends on
    /// another.
    /// </summary>
    private static void RegisterPlanning()
    {
        // The argument order is key, then German, English, Spanish, French. Any new entry has to
        // keep that order, or a translation ends up under the wrong language.
        Add("Nav_Planning", "Planung", "Planning", "Planificación", "Planification");
        Add("Planning_Overview", "Übersicht", "Overview", "Resumen", "Aperçu");
        Add("Planning_Appointments", "Termine", "Appointments", "Citas", "Rendez-vous");
        Add("Planning_Tasks", "Aufgaben", "Tasks", "Tareas", "Tâches");
        // The sentence keeps its full stop in all four languages, unlike the short labels around
        // it, which have none.
        Add("Planning_Empty", "Keine Einträge.", "No entries.", "Sin entradas.", "Aucune entrée.");
        Add("Planning_New", "Neu", "New", "Nuevo", "Nouveau");
        Add("Planning_SwitchView", "Ansicht wechseln", "Switch view", "Cambiar vista", "Changer de vue");
        // Same text as Planning_TypeAppointment but a separate key. Editing one leaves the other
        // unchanged.
        Add("Planning_NewAppointment", "Termin", "Appointment", "Cita", "Rendez-vous");
        Add("Planning_NewTask", "Aufgabe", "Task", "Tarea", "Tâche");
        // The separate keys let the two uses change independently.
        Add("Planning_TypeAppointment", "Termin", "Appointment", "Cita", "Rendez-vous");
        Add("Planning_TypeTask", "Aufgabe", "Task", "Tarea", "Tâche");
        Add("Planning_Cancelled", "Abgesagt", "Cancelled", "Cancelada", "Annulé");
        // Start and end carry a verb in every language, so they read as actions and not as the
        // Planning_TypeAppointment label.
        Add("Appt_Start", "Termin starten", "Start appointment", "Iniciar cita", "Démarrer le rendez-vous");
        Add("Appt_End", "Termin beenden", "End appointment", "Finalizar cita", "Terminer le rendez-vous");
        Add("Appt_FollowUp", "Nachbereiten", "Follow up", "Hacer seguimiento", "Faire le suivi");
        // {0} is the only placeholder and appears once in each translation. If "{0}" is given
        // "10:30", the English text becomes "Running since 10:30".
        Add("Appt_RunningSince", "Läuft seit {0}", "Running since {0}", "En curso desde {0}", "En cours depuis {0}");

        // Recurring appointments.
        Add("Appt_Repeat", "Wiederholung", "Repeat", "Repetición", "Répétition");
        // Daily, weekly and monthly are the three frequency choices that have texts here. In the
        // summaries further down, only weekly and monthly have a format string.
        Add("Appt_RepeatDaily", "Täglich", "Daily", "Diaria", "Quotidien");
        Add("Appt_RepeatWeekly", "Wöchentlich", "Weekly", "Semanal", "Hebdomadaire");
        Add("Appt_RepeatMonthly", "Monatlich", "Monthly", "Mensual", "Mensuel");
        Add("Appt_RepeatFrequency", "Häufigkeit", "Frequency", "Frecuencia", "Fréquence");
        // A literal "N" with no placeholder, so nothing is substituted into it. The actual
        // interval appears only in the summary strings.
        Add("Appt_RepeatIntervalWeeks", "Alle N Wochen", "Every N weeks", "Cada N semanas", "Toutes les N semaines");
        Add("Appt_RepeatWeekdays", "Wochentage", "Weekdays", "Días de la semana", "Jours de la semaine");
        // The Spanish and French texts are both "Fin". They are still separate arguments, so
        // either one can be changed alone.
        Add("Appt_RepeatEndMode", "Ende", "End", "Fin", "Fin");
        Add("Appt_RepeatEndModeDate", "Bis Datum", "Until date", "Hasta una fecha", "Jusqu'à une date");
        Add("Appt_RepeatEndModeCount", "Anzahl Termine", "Number of occurrences", "Número de citas", "Nombre d'occurrences");
        Add("Appt_RepeatEndDate", "Enddatum", "End date", "Fecha final", "Date de fin");
        Add("Appt_RepeatEndCount", "Anzahl", "Count", "Número", "Nombre");
        // Single-interval weekly summary with one slot, the weekdays. For "Monday" the English
        // text reads "Every week on Monday".
        Add("Appt_RepeatSummaryWeekly", "Jede Woche am {0}", "Every week on {0}", "Cada semana el {0}", "Chaque semaine le {0}");
        // Two slots, interval then weekdays, in the same order in every language. A caller passing
        // 2 and "Monday, Thursday" gets "Every 2 weeks on Monday, Thursday" in English and "Alle 2
        // Wochen am Monday, Thursday" in German. The weekday names come from the caller and are
        // not translated here.
        Add("Appt_RepeatSummaryWeeklyN", "Alle {0} Wochen am {1}", "Every {0} weeks on {1}", "Cada {0} semanas el {1}", "Toutes les {0} semaines le {1}");
        // {0} is a day of the month. The value 15 gives "Monthly on day 15" and "Monatlich am Tag
        // 15".
        Add("Appt_RepeatSummaryMonthly", "Monatlich am Tag {0}", "Monthly on day {0}", "Cada mes el día {0}", "Chaque mois le jour {0}");
        // A short lower-case fragment, which suggests it is appended to a summary rather than
        // shown alone. The English text for "{0}" = "31.12." is "until 31.12.", and the Spanish
        // and French texts add their article ("el", "au").
        Add("Appt_RepeatUntil", "bis {0}", "until {0}", "hasta el {0}", "jusqu'au {0}");
        // Count-based ending fragment. The value 10 gives "10 occurrences"; the text has no
        // singular form, so 1 reads "1 occurrences".
        Add("Appt_RepeatTimes", "{0} Termine", "{0} occurrences", "{0} citas", "{0} occurrences");
        Add("Appt_SeriesBadge", "Serientermin", "Recurring appointment", "Cita periódica", "Rendez-vous récurrent");
        // Heading for the three scope texts below (single, following, entire series). Deleting a
        // series uses its own title, Appt_SeriesDeleteTitle, with the same three scope texts.
        Add("Appt_SeriesEditScopeTitle", "Anwenden auf", "Apply to", "Aplicar a", "Appliquer à");
        Add("Appt_SeriesDeleteTitle", "Serientermin löschen", "Delete recurring appointment", "Eliminar cita periódica", "Supprimer le rendez-vous récurrent");
        Add("Appt_SeriesScopeSingle", "Nur dieser Termin", "Only this appointment", "Solo esta cita", "Seulement ce rendez-vous");
        Add("Appt_SeriesScopeFollowing", "Dieser und folgende", "This and following", "Esta y las siguientes", "Celui-ci et les suivants");
        Add("Appt_SeriesScopeEntire", "Ganze Serie", "Entire series", "Toda la serie", "Toute la série");

        // Error texts include their allowed range. The limits 1–12, 1–180, 3 years and 180
        // occurrences are written out in all four languages, so changing a limit means editing
        // each of the four texts by hand.
        Add("Recurrence_IntervalInvalid", "Ungültiges Intervall (1–12).", "Invalid interval (1–12).",
            "Intervalo no válido (1–12).", "Intervalle non valide (1–12).");
        Add("Recurrence_WeekdaysInvalid", "Bitte mindestens einen Wochentag wählen.", "Please select at least one weekday.",
            "Seleccione al menos un día de la semana.", "Veuillez sélectionner au moins un jour de la semaine.");
        // Says exactly one end must be set, by date or by count, matching the two end modes
        // Appt_RepeatEndModeDate and Appt_RepeatEndModeCount.
        Add("Recurrence_EndInvalid", "Bitte genau ein Ende festlegen (Datum oder Anzahl).", "Please set exactly one end (date or count).",
            "Defina exactamente un final (fecha o número).", "Veuillez définir exactement une fin (date ou nombre).");
        Add("Recurrence_EndBeforeStart", "Das Ende liegt vor dem Beginn.", "The end is before the start.",
            "El final es anterior al inicio.", "La fin est antérieure au début.");
        // The count range tops out at 180, the same figure as Recurrence_TooMany. If one changes,
        // the two texts no longer agree.
        Add("Recurrence_CountInvalid", "Ungültige Anzahl (1–180).", "Invalid count (1–180).",
            "Número no válido (1–180).", "Nombre non valide (1–180).");
        // The three-year horizon is written as "3" in each language, not as a placeholder, so it
        // cannot be filled in at runtime.
        Add("Recurrence_HorizonExceeded", "Der Zeitraum ist zu lang (max. 3 Jahre).", "The range is too long (max. 3 years).",
            "El período es demasiado largo (máx. 3 años).", "La période est trop longue (max. 3 ans).");
        Add("Recurrence_TooMany", "Zu viele Termine (max. 180).", "Too many occurrences (max. 180).",
            "Demasiadas citas (máx. 180).", "Trop d'occurrences (max. 180).");

        // Stands on its own outside the recurrence group; the key prefix Appt_ ties it to
        // appointments.
        Add("Appt_TimeEntryNoDuration", "Keine Dauer vorhanden.", "No duration available.", "No hay duración disponible.", "Aucune durée disponible.");

        // Common_ keys are generic texts. Their Spanish "Error" matches the English word, and the
        // French "Annuler" for undo is the same verb used elsewhere for cancel.
        Add("Common_Error", "Fehler", "Error", "Error", "Erreur");
        Add("Common_Undo", "Rückgängig", "Undo", "Deshacer", "Annuler");

        // Temporary cover / delegation.
        Add("Share_DelegationsTitle", "Vertretung", "Temporary cover", "Sustitución", "Remplacement");
        // The hint describes cover as time-limited and ending automatically. The German uses the
        // gender-inclusive form "Kolleg:innen".
        Add("Share_DelegationHint", "Zeitlich begrenzter Fallzugriff für Kolleg:innen – endet automatisch.", "Time-limited case access for colleagues – ends automatically.", "Acceso temporal al caso para colegas: termina automáticamente.", "Accès temporaire au dossier pour des collègues – se termine automatiquement.");
        Add("Share_DelegationAdd", "Vertretung anlegen", "Add cover", "Añadir sustitución", "Ajouter un remplacement");
        Add("Share_DelegationFrom", "Von", "From", "Desde", "Du");
        Add("Share_DelegationUntil", "Bis", "Until", "Hasta", "Au");
        Add("Share_DelegationRevoke", "Beenden", "End", "Terminar", "Terminer");
        // Four texts for four cover states: active, scheduled, expired, revoked. Revoked is shown
        // as "Ended"/"Beendet", which is also the German text of Share_DelegationRevoke's past
        // form.
        Add("Share_DelegationStateActive", "Aktiv", "Active", "Activa", "Actif");
        Add("Share_DelegationStateScheduled", "Geplant", "Scheduled", "Programada", "Planifié");
        Add("Share_DelegationStateExpired", "Abgelaufen", "Expired", "Expirada", "Expiré");
        Add("Share_DelegationStateRevoked", "Beendet", "Ended", "Terminada", "Terminé");
        // One of two texts here requiring a server connection, the other being Transfer_Offline.
        Add("Share_DelegationServerRequired", "Vertretungen erfordern eine Serververbindung.", "Temporary cover requires a server connection.", "La sustitución requiere una conexión al servidor.", "Le remplacement nécessite une connexion au serveur.");
        // The Delegation_ keys below are rejection messages for creating a cover: overlap, length,
        // interval, past period, self, target, permission.
        Add("Delegation_Overlapping", "Für diesen Zeitraum existiert bereits eine Vertretung.", "A cover already exists for this period.", "Ya existe una sustitución para este período.", "Un remplacement existe déjà pour cette période.");
        // The 92-day maximum is written out in all four languages and is not a placeholder.
        Add("Delegation_TooLong", "Der Zeitraum ist zu lang (max. 92 Tage).", "The period is too long (max. 92 days).", "El período es demasiado largo (máx. 92 días).", "La période est trop longue (max. 92 jours).");
        Add("Delegation_InvalidInterval", "Ungültiger Zeitraum.", "Invalid period.", "Período no válido.", "Période non valide.");
        Add("Delegation_AlreadyExpired", "Der Zeitraum liegt in der Vergangenheit.", "The period is in the past.", "El período está en el pasado.", "La période est dans le passé.");
        Add("Delegation_SelfTarget", "Eine Vertretung für sich selbst ist nicht möglich.", "You cannot add a cover for yourself.", "No es posible una sustitución para uno mismo.", "Un remplacement pour soi-même n'est pas possible.");
        Add("Delegation_InvalidTarget", "Ungültige Zielperson.", "Invalid target user.", "Persona de destino no válida.", "Personne cible non valide.");
        Add("Delegation_NotAllowed", "Keine Berechtigung zum Zuweisen.", "You are not allowed to assign.", "Sin permiso para asignar.", "Non autorisé à attribuer.");

        // Case transfer.
        Add("Transfer_Title", "Fall übertragen", "Transfer case", "Transferir caso", "Transférer le dossier");
        // Differs from Transfer_Title only by the trailing ellipsis, which marks the entry that
        // opens the transfer form.
        Add("Transfer_Open", "Fall übertragen …", "Transfer case …", "Transferir caso …", "Transférer le dossier …");
        Add("Transfer_SectionHint", "Übergibt den Fall vollständig an eine Kollegin oder einen Kollegen. Nur die Eigentümerin bzw. der Eigentümer des Falls kann ihn übertragen.", "Hands the case over completely to a colleague. Only the owner of the case can transfer it.", "Entrega el caso por completo a un compañero o compañera. Solo la persona propietaria del caso puede transferirlo.", "Remet entièrement le dossier à un ou une collègue. Seul le ou la propriétaire du dossier peut le transférer.");
        Add("Transfer_Intro", "Die gewählte Person wird neue Eigentümerin bzw. neuer Eigentümer des Falls mit allen Einträgen, Dokumenten und Terminen.", "The selected person becomes the new owner of the case, including all entries, documents and appointments.", "La persona seleccionada pasa a ser la nueva propietaria del caso, con todas sus entradas, documentos y citas.", "La personne choisie devient la nouvelle propriétaire du dossier, avec toutes les entrées, documents et rendez-vous.");
        Add("Transfer_Colleague", "Kollegin oder Kollege", "Colleague", "Compañero o compañera", "Collègue");
        // Keep access chooses between the two hints below: Transfer_HintRemove when it is off and
        // Transfer_HintKeep when it is on, going by their wording.
        Add("Transfer_KeepAccess", "Weiterhin Zugriff behalten", "Keep access", "Mantener el acceso", "Conserver l’accès");
        Add("Transfer_HintRemove", "Nach dem Übertragen wird der Fall von diesem Gerät entfernt.", "After the transfer, the case will be removed from this device.", "Tras la transferencia, el caso se eliminará de este dispositivo.", "Après le transfert, le dossier sera supprimé de cet appareil.");
        Add("Transfer_HintKeep", "Der Fall bleibt auf diesem Gerät und wird weiterhin mit der neuen Eigentümerin bzw. dem neuen Eigentümer geteilt.", "The case stays on this device and remains shared with the new owner.", "El caso permanece en este dispositivo y sigue compartido con la nueva persona propietaria.", "Le dossier reste sur cet appareil et demeure partagé avec la nouvelle personne propriétaire.");
        Add("Transfer_Action", "Übertragen", "Transfer", "Transferir", "Transférer");
        // {0} is the case name inside quotes and {1} the colleague, in that order in all four
        // languages. Each language uses its own quote marks: „ “ in German, “ ” in English, « » in
        // Spanish, and « » with spaces in French.
        Add("Transfer_ConfirmRemove", "Fall „{0}“ an {1} übertragen? Der Fall wird danach von diesem Gerät entfernt.", "Transfer case “{0}” to {1}? The case will then be removed from this device.", "¿Transferir el caso «{0}» a {1}? Después se eliminará de este dispositivo.", "Transférer le dossier « {0} » à {1} ? Le dossier sera ensuite supprimé de cet appareil.");
        // Same two slots and order as Transfer_ConfirmRemove, so one call shape fits both
        // confirmations.
        Add("Transfer_ConfirmKeep", "Fall „{0}“ an {1} übertragen? Der Zugriff auf diesem Gerät bleibt erhalten.", "Transfer case “{0}” to {1}? Access on this device will be kept.", "¿Transferir el caso «{0}» a {1}? Se mantendrá el acceso en este dispositivo.", "Transférer le dossier « {0} » à {1} ? L’accès sur cet appareil est conservé.");
        Add("Transfer_Done", "Fall übertragen.", "Case transferred.", "Caso transferido.", "Dossier transféré.");
        Add("Transfer_Offline", "Keine Serververbindung. Der Fall kann nur online übertragen werden.", "No server connection. The case can only be transferred online.", "Sin conexión con el servidor. El caso solo se puede transferir en línea.", "Pas de connexion au serveur. Le dossier ne peut être transféré qu’en ligne.");
        Add("Transfer_NoColleagues", "Keine Kolleginnen oder Kollegen verfügbar.", "No colleagues available.", "No hay compañeros disponibles.", "Aucun collègue disponible.");
        Add("Transfer_InvalidTarget", "Die gewählte Person kann den Fall nicht übernehmen.", "The selected person cannot take over the case.", "La persona seleccionada no puede asumir el caso.", "La personne choisie ne peut pas reprendre le dossier.");
        Add("Transfer_NotOwner", "Nur die Eigentümerin bzw. der Eigentümer des Falls kann ihn übertragen.", "Only the owner of the case can transfer it.", "Solo la persona propietaria del caso puede transferirlo.", "Seul le ou la propriétaire du dossier peut le transférer.");
        // The case-not-found text asks the user to sync first. It and the next two messages state
        // that the transfer was not carried out and what to do before retrying.
        Add("Transfer_NotFound", "Der Fall ist auf dem Server nicht bekannt. Bitte zuerst synchronisieren.", "The case is not known on the server. Please sync first.", "El servidor no conoce el caso. Sincronice primero.", "Le dossier est inconnu du serveur. Veuillez d’abord synchroniser.");
        Add("Transfer_SyncFailed", "Der Fall konnte vor dem Übertragen nicht vollständig synchronisiert werden. Die Übertragung wurde nicht ausgeführt. Bitte Verbindung prüfen und erneut versuchen.", "The case could not be fully synchronised before the transfer. The transfer was not carried out. Please check the connection and try again.", "No se pudo sincronizar el caso por completo antes de la transferencia. La transferencia no se ha realizado. Compruebe la conexión e inténtelo de nuevo.", "Le dossier n’a pas pu être entièrement synchronisé avant le transfert. Le transfert n’a pas été effectué. Veuillez vérifier la connexion et réessayer.");
        // Lists three blockers together: unsynced changes, open conflicts and files not yet
        // uploaded.
        Add("Transfer_PendingChanges", "Es gibt noch nicht synchronisierte Änderungen, offene Konflikte oder nicht hochgeladene Dateien. Die Übertragung wurde nicht ausgeführt. Bitte zuerst synchronisieren und Konflikte lösen.", "There are still unsynchronised changes, open conflicts or files that have not been uploaded. The transfer was not carried out. Please sync and resolve conflicts first.", "Aún hay cambios sin sincronizar, conflictos abiertos o archivos sin subir. La transferencia no se ha realizado. Sincronice y resuelva los conflictos primero.", "Il reste des modifications non synchronisées, des conflits ouverts ou des fichiers non téléversés. Le transfert n’a pas été effectué. Veuillez d’abord synchroniser et résoudre les conflits.");
        // Private cases combined with keep access get their own refusal text, separate from the
        // generic failure in Transfer_Failed.
        Add("Transfer_PrivateKeepAccess", "Private Fälle können nur ohne Weiterzugriff übertragen werden.", "Private cases can only be transferred without keeping access.", "Los casos privados solo se pueden transferir sin mantener el acceso.", "Les dossiers privés ne peuvent être transférés que sans conserver l’accès.");
        Add("Transfer_Failed", "Der Fall konnte nicht übertragen werden.", "The case could not be transferred.", "No se pudo transferir el caso.", "Le dossier n’a pas pu être transféré.");
    }
}
