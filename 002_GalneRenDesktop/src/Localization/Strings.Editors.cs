/*
 * Registers the titles, field labels, sample text and validation messages for the case,
 * appointment, task and time-entry editors. Each entry is one Add call with a key followed by
 * German, English, Spanish and French text, in that fixed order. RegisterEditors only passes these
 * entries to Add; storage and language selection happen there.
 */
namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    private static void RegisterEditors()
    {
        // Add takes its four texts by position, so swapping two arguments would put a text under
        // the wrong language without any error.
        Add("Editor_TitleCase", "Fall", "Case", "Caso", "Cas");
        Add("Editor_TitleAppointment", "Termin", "Appointment", "Cita", "Rendez-vous");
        Add("Editor_TitleTask", "Aufgabe", "Task", "Tarea", "Tâche");
        Add("Editor_TitleTime", "Zeiteintrag", "Time entry", "Entrada de tiempo", "Saisie de temps");

        // New and Edit titles come in pairs, one pair for each of the four editor titles above.
        Add("Editor_NewCase", "Neuer Fall", "New case", "Nuevo caso", "Nouveau cas");
        Add("Editor_EditCase", "Fall bearbeiten", "Edit case", "Editar caso", "Modifier le cas");
        Add("Editor_NewAppointment", "Neuer Termin", "New appointment", "Nueva cita", "Nouveau rendez-vous");
        Add("Editor_EditAppointment", "Termin bearbeiten", "Edit appointment", "Editar cita", "Modifier le rendez-vous");
        Add("Editor_NewTask", "Neue Aufgabe", "New task", "Nueva tarea", "Nouvelle tâche");
        Add("Editor_EditTask", "Aufgabe bearbeiten", "Edit task", "Editar tarea", "Modifier la tâche");
        Add("Editor_NewTime", "Neuer Zeiteintrag", "New time entry", "Nueva entrada de tiempo", "Nouvelle saisie de temps");
        Add("Editor_EditTime", "Zeiteintrag bearbeiten", "Edit time entry", "Editar entrada de tiempo", "Modifier la saisie de temps");

        Add("Editor_Alias", "Bezeichnung / Kürzel", "Name / short code", "Nombre / abreviatura", "Nom / abréviation");
        // The sample name is identical in all four languages; only the lead-in (z. B., e.g., p.
        // ej., p. ex.) is translated.
        Add("Editor_AliasWatermark", "z. B. Familie Nord", "e.g. Familie Nord", "p. ej. Familie Nord", "p. ex. Familie Nord");
        Add("Editor_FileNumber", "Aktenzeichen", "File number", "Número de expediente", "Numéro de dossier");
        Add("Editor_HelpType", "Hilfeart", "Type of help", "Tipo de ayuda", "Type d’aide");
        Add("Editor_Start", "Beginn", "Start", "Inicio", "Début");
        Add("Editor_Color", "Farbe", "Color", "Color", "Couleur");
        Add("Editor_KeyInfo", "Wichtige Informationen", "Important information", "Información importante", "Informations importantes");

        // Editor_Case holds the same four texts as Editor_TitleCase, but the two are separate
        // keys, so changing one leaves the other unchanged.
        Add("Editor_Case", "Fall", "Case", "Caso", "Cas");
        Add("Editor_Kind", "Art", "Type", "Tipo", "Type");
        Add("Editor_Date", "Datum", "Date", "Fecha", "Date");
        Add("Editor_End", "Ende", "End", "Fin", "Fin");
        Add("Editor_Location", "Ort", "Location", "Lugar", "Lieu");
        // The unit (minutes before) is part of the label text in every language, so changing the
        // unit means changing all four texts.
        Add("Editor_Reminder", "Erinnerung (Min. vorher)", "Reminder (min. before)", "Recordatorio (min. antes)", "Rappel (min. avant)");
        Add("Editor_Title", "Titel", "Title", "Título", "Titre");
        Add("Editor_Description", "Beschreibung", "Description", "Descripción", "Description");
        Add("Editor_Due", "Fällig am", "Due on", "Vence el", "Échéance le");
        Add("Editor_Priority", "Priorität", "Priority", "Prioridad", "Priorité");
        Add("Editor_Minutes", "Minuten", "Minutes", "Minutos", "Minutes");
        Add("Editor_Note", "Notiz", "Note", "Nota", "Note");

        // The Err_ entries are full sentences with a closing full stop and contain no
        // placeholders, so they need no format arguments.
        Add("Editor_ErrAlias", "Bitte eine Bezeichnung angeben.", "Please enter a name.", "Introduzca un nombre.", "Veuillez saisir un nom.");
        Add("Editor_ErrCase", "Bitte einen Fall wählen.", "Please choose a case.", "Seleccione un caso.", "Veuillez choisir un cas.");
        Add("Editor_ErrTitle", "Bitte einen Titel angeben.", "Please enter a title.", "Introduzca un título.", "Veuillez saisir un titre.");
        Add("Editor_ErrMinutes", "Bitte eine gültige Minutenzahl eingeben.", "Please enter a valid number of minutes.", "Introduzca un número de minutos válido.", "Veuillez saisir un nombre de minutes valide.");
    }
}
