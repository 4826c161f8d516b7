/*
 * Registers the app's localized interface texts, each as a key passed to Add together with four
 * translations in a fixed order: German, English, Spanish, French. The texts cover enumerated
 * choices (help types, case status, appointment and work kinds, priority), menu and about labels,
 * the documentation and free-text note editors, the on-device AI assistant, and accessibility,
 * encryption-renewal and security-report labels. Each group sits in its own private static
 * Register method of the partial Strings class. Only other parts of that class can call these
 * methods. The methods hold no logic beyond the Add calls.
 */
using Avalonia;
using Avalonia.Data.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Core;

namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
  /// <summary>
  /// Registers labels for enumerated choices. Keys share a prefix per group and end in a numeric
  /// suffix, so any caller that builds a key from a number depends on these exact suffixes staying
  /// stable.
  /// </summary>
  private static void RegisterEnums()
  {
    // Help types Help_0 to Help_8. Every Add call passes German first, then English, Spanish and
    // French, so a translation in the wrong slot shows up under the wrong language.
    Add("Help_0", "Begleiteter Umgang",      "Supervised contact",      "Contacto supervisado",              "Visite accompagnée");
    Add("Help_1", "Sozialpädagogische Familienhilfe", "Family support (SPFH)", "Ayuda familiar socioeducativa", "Aide familiale socio-éducative");
    Add("Help_2", "Erziehungsbeistandschaft", "Educational assistance", "Asistencia educativa",              "Assistance éducative");
    Add("Help_3", "Flexible Hilfe",          "Flexible help",              "Ayuda flexible",               "Aide flexible");
    Add("Help_4", "Aufsuchende Familienarbeit", "Outreach family work",    "Trabajo familiar de proximidad", "Travail familial de proximité");
    Add("Help_5", "Beratung",                "Counselling",                "Asesoramiento",                "Conseil");
    Add("Help_6", "Netzwerk-/Hilfeplangespräch", "Network/help-plan meeting", "Reunión de red/plan de ayuda", "Réunion réseau/plan d’aide");
    Add("Help_7", "Sonstige",                "Other",                      "Otro",                         "Autre");
    // Help_8 follows Help_7 ("Other"), so suffix order is not alphabetical or display order.
    // Renumbering an existing key would change the text any caller gets for that number.
    Add("Help_8", "Schulbegleitung",         "School accompaniment",       "Acompañamiento escolar",       "Accompagnement scolaire");

    // Status_0 to Status_3. The German "Abgeschlossen" also appears under Doc_StatusFinalized, but
    // the English differs ("Completed" here, "Finalized" there), so the two keys must be edited
    // separately.
    Add("Status_0", "Aktiv",         "Active",    "Activo",        "Actif");
    Add("Status_1", "Pausiert",      "Paused",    "En pausa",      "En pause");
    Add("Status_2", "Abgeschlossen", "Completed", "Finalizado",    "Terminé");
    Add("Status_3", "Archiviert",    "Archived",  "Archivado",     "Archivé");

    // Appointment kinds Appt_0 to Appt_12. Appt_1 repeats the texts of Help_0 word for word, yet
    // it is its own key and changing one does not change the other.
    Add("Appt_0", "Hausbesuch",        "Home visit",       "Visita domiciliaria", "Visite à domicile");
    Add("Appt_1", "Begleiteter Umgang","Supervised contact","Contacto supervisado","Visite accompagnée");
    Add("Appt_2", "Übergabe",          "Handover",         "Entrega",             "Relais");
    Add("Appt_3", "Hilfeplangespräch", "Help-plan meeting","Reunión de plan de ayuda","Réunion plan d’aide");
    Add("Appt_4", "Telefonat",         "Phone call",       "Llamada telefónica",  "Appel téléphonique");
    Add("Appt_5", "Videocall",         "Video call",       "Videollamada",        "Appel vidéo");
    Add("Appt_6", "Netzwerkkontakt",   "Network contact",  "Contacto de red",     "Contact réseau");
    Add("Appt_7", "Behördentermin",    "Authority meeting","Cita con autoridades","Rendez-vous administratif");
    Add("Appt_8", "Schule/Kita",       "School/daycare",   "Escuela/guardería",   "École/crèche");
    Add("Appt_9", "Beratung",          "Counselling",      "Asesoramiento",       "Conseil");
    // Suffixes 10 to 12 are two digits. A key such as "Appt_10" is a separate string and is not
    // read as "Appt_1" followed by a zero.
    Add("Appt_10","Teambesprechung",   "Team meeting",     "Reunión de equipo",   "Réunion d’équipe");
    Add("Appt_11","Dokumentationszeit","Documentation time","Tiempo de documentación","Temps de documentation");
    Add("Appt_12","Sonstige",          "Other",            "Otro",                "Autre");

    // Work_0 to Work_4 are the kinds of recorded work time. Work_4 is the catch-all "Other" in
    // every language.
    Add("Work_0", "Direkter Kontakt", "Direct contact", "Contacto directo", "Contact direct");
    Add("Work_1", "Fahrt",            "Travel",         "Desplazamiento",   "Trajet");
    Add("Work_2", "Dokumentation",    "Documentation",  "Documentación",    "Documentation");
    Add("Work_3", "Telefon",          "Phone",          "Teléfono",         "Téléphone");
    Add("Work_4", "Sonstiges",        "Other",          "Otro",             "Autre");

    // Priority levels run from low (Prio_0) to high (Prio_2). "Normal" is spelled the same in
    // German, English and Spanish but still fills each of those slots, while French uses the
    // feminine "Normale".
    Add("Prio_0", "Niedrig", "Low",    "Baja",  "Basse");
    Add("Prio_1", "Normal",  "Normal", "Normal","Normale");
    Add("Prio_2", "Hoch",    "High",   "Alta",  "Haute");
  }

  /// <summary>
  /// Registers menu-bar and about-dialog texts.
  /// </summary>
  private static void RegisterMenu()
  {
    Add("Menu_View", "Ansicht", "View", "Ver", "Affichage");
    Add("Menu_ToggleSidebar", "Seitenleiste ein-/ausblenden",  "Show/hide sidebar",  "Mostrar/ocultar barra lateral",    "Afficher/masquer la barre latérale");
    Add("Menu_Edit", "Bearbeiten", "Edit", "Editar", "Édition");
    // The German label for the file menu is "Ablage", not a literal translation of "File". A text
    // search for the English term will not find this key.
    Add("Menu_File", "Ablage", "File", "Archivo", "Fichier");
    // The trailing "…" is a single ellipsis character, not three dots, and is repeated in every
    // language.
    Add("Menu_Settings", "Einstellungen…", "Settings…", "Ajustes…", "Réglages…");
    // The product name is written out inside each of the four strings rather than inserted as a
    // placeholder. Renaming the product means editing every translation of Menu_About, Menu_Hide
    // and Menu_Quit.
    Add("Menu_About", "Über Focus Family", "About Focus Family",   "Acerca de Focus Family",           "À propos de Focus Family");
    Add("Menu_Hide",  "Focus Family ausblenden", "Hide Focus Family", "Ocultar Focus Family",          "Masquer Focus Family");
    Add("Menu_Quit",  "Focus Family beenden",    "Quit Focus Family", "Salir de Focus Family",         "Quitter Focus Family");
    // The about tagline is one full sentence with its own period in each language.
    Add("About_Tagline", "Lokal-first Dokumentation für die Familienhilfe.", "Local-first documentation for family support work.", "Documentación local para el trabajo de ayuda familiar.", "Documentation locale d’abord pour l’aide aux familles.");
  }

  /// <summary>
  /// Registers texts for the structured documentation editor, its signature prompts, the free-text
  /// note editor with handwriting blocks, and the document type names.
  /// </summary>
  private static void RegisterDocumentation()
  {
    Add("Detail_Documentation", "Dokumentation", "Documentation", "Documentación", "Documentation");
    // The arguments span several lines. The German „…“, English “…” and Spanish/French «…» marks
    // are literal non-ASCII characters, so they end no C# string and need no escaping.
    Add("Detail_NoDocumentation",
      "Noch keine Dokumentation vorhanden. Mit „Neue Dokumentation“ einen Eintrag anlegen.",
      "No documentation yet. Create one with “New documentation”.",
      "Aún no hay documentación. Cree una con «Nueva documentación».",
      "Pas encore de documentation. Créez-en une avec « Nouvelle documentation ».");

    Add("Doc_New", "Neue Dokumentation", "New documentation", "Nueva documentación", "Nouvelle documentation");
    Add("Doc_Edit", "Dokumentation bearbeiten", "Edit documentation", "Editar documentación", "Modifier la documentation");
    Add("Doc_Title", "Titel", "Title", "Título", "Titre");
    // The placeholder hint gives an example title in each language's own abbreviation style ("z.
    // B.", "e.g.", "p. ej.", "p. ex.").
    Add("Doc_TitleHint", "z. B. Verlaufsbericht August", "e.g. Progress report August", "p. ej. Informe de progreso agosto", "p. ex. Rapport d’évolution août");
    Add("Doc_Type", "Art", "Type", "Tipo", "Type");
    Add("Doc_BodyHint", "Verlauf, Beobachtungen, Gespräche … hier dokumentieren",
      "Document the progress, observations, conversations …",
      "Documenta aquí el progreso, observaciones, conversaciones …",
      "Documentez ici le déroulement, les observations, les entretiens …");
    // Doc_TitleRequired and RichNote_TitleRequired carry identical text in all four languages but
    // are separate keys for the two editors.
    Add("Doc_TitleRequired", "Bitte einen Titel eingeben.", "Please enter a title.", "Introduzca un título.", "Veuillez saisir un titre.");
    Add("Doc_Bold", "Fett", "Bold", "Negrita", "Gras");
    Add("Doc_Strike", "Durchgestrichen", "Strikethrough", "Tachado", "Barré");
    Add("Doc_Heading3", "Überschrift 3", "Heading 3", "Título 3", "Titre 3");
    Add("Doc_Checklist", "Checkliste", "Checklist", "Lista de tareas", "Liste de contrôle");
    Add("Doc_Code", "Code", "Code", "Código", "Code");
    Add("Doc_Link", "Link", "Link", "Enlace", "Lien");
    Add("Doc_Rule", "Trennlinie", "Divider", "Separador", "Séparateur");
    Add("Doc_CreatePdf", "PDF erzeugen", "Create PDF", "Crear PDF", "Créer un PDF");
    // The German "Bearbeitung entsperren" means "unlock editing", while English reads "Reopen for
    // editing". Both label the same key.
    Add("Doc_Reopen", "Bearbeitung entsperren", "Reopen for editing", "Reabrir para editar", "Rouvrir pour édition");
    // The draft and finalized badge texts. Doc_StatusFinalized shares its German word with
    // Status_2.
    Add("Doc_StatusDraft", "Entwurf", "Draft", "Borrador", "Brouillon");
    Add("Doc_StatusFinalized", "Abgeschlossen", "Finalized", "Finalizado", "Finalisé");

    // Section headings for a documentation entry. Doc_Italic was added here rather than next to
    // the other formatting labels, which does not matter because entries are looked up by key.
    Add("Doc_Frame", "Rahmenbedingungen", "Framework", "Marco", "Cadre");
    Add("Doc_Course", "Verlauf", "Progress", "Desarrollo", "Déroulement");
    Add("Doc_Agreements", "Vereinbarungen", "Agreements", "Acuerdos", "Accords");
    Add("Doc_Italic", "Kursiv", "Italic", "Cursiva", "Italique");

    // The hint text says signatures are kept with the documentation and reused in later exports
    // only while the content stays unchanged. Doc_SignaturesInvalidated is the matching message
    // for the changed-content case.
    Add("DocSig_StoredHint",
      "Optional: Unterschriften werden mit der Dokumentation gespeichert und in jeden weiteren Export übernommen, solange der Inhalt unverändert bleibt.",
      "Optional: signatures are stored with the documentation and reused in every further export as long as the content stays unchanged.",
      "Opcional: las firmas se guardan con la documentación y se reutilizan en cada exportación posterior mientras el contenido no cambie.",
      "Facultatif : les signatures sont enregistrées avec la documentation et reprises dans chaque export ultérieur tant que le contenu reste inchangé.");
    Add("Doc_SignBeforeFinalizeTitle", "Dokumentation abschließen", "Finalize documentation", "Finalizar documentación", "Finaliser la documentation");
    // The question offered before finalizing. Doc_SignNow and Doc_FinalizeWithoutSignature are the
    // two answers registered right after it.
    Add("Doc_SignBeforeFinalizeQuestion",
      "Soll die Dokumentation jetzt unterschrieben werden? Die Unterschrift wird mit der Dokumentation gespeichert und in jeden weiteren Export übernommen.",
      "Should the documentation be signed now? The signature is stored with the documentation and reused in every further export.",
      "¿Desea firmar la documentación ahora? La firma se guarda con la documentación y se reutiliza en cada exportación posterior.",
      "Souhaitez-vous signer la documentation maintenant ? La signature est enregistrée avec la documentation et reprise dans chaque export ultérieur.");
    Add("Doc_SignNow", "Jetzt unterschreiben", "Sign now", "Firmar ahora", "Signer maintenant");
    Add("Doc_FinalizeWithoutSignature", "Ohne Unterschrift abschließen", "Finalize without signature", "Finalizar sin firma", "Finaliser sans signature");
    // The English sentence uses an en dash "–" as a separator, while the Spanish uses a semicolon.
    // Each language keeps its own punctuation.
    Add("Doc_SignaturesInvalidated",
      "Die Dokumentation wurde nach der Unterschrift geändert. Die Unterschriften wurden entfernt – sie können erneut eingeholt werden.",
      "The documentation was changed after signing. The signatures were removed – they can be collected again.",
      "La documentación se modificó después de la firma. Las firmas se eliminaron; pueden obtenerse de nuevo.",
      "La documentation a été modifiée après la signature. Les signatures ont été retirées – elles peuvent être recueillies à nouveau.");
    // All four translations contain the {0} placeholder, in different positions. Filling in 2
    // gives "2 stored signature(s) will be reused." in English and "Se reutilizarán 2 firma(s)
    // guardada(s)." in Spanish. A translation without {0} would drop the count.
    Add("Doc_SignaturesReusedFormat",
      "{0} gespeicherte Unterschrift(en) werden übernommen.",
      "{0} stored signature(s) will be reused.",
      "Se reutilizarán {0} firma(s) guardada(s).",
      "{0} signature(s) enregistrée(s) seront reprises.");

    // Texts for the free-text note editor, which mixes text and handwriting blocks.
    Add("RichNote_New", "Freitext-Dokument", "Free-text document", "Documento de texto libre", "Document texte libre");
    Add("RichNote_Edit", "Freitext bearbeiten", "Edit free text", "Editar texto libre", "Modifier le texte libre");
    Add("RichNote_Badge", "Notiz", "Note", "Nota", "Note");
    // Common_Remove uses a shared prefix, unlike its RichNote neighbours. It is registered here
    // only by position, and its key does not depend on which method adds it.
    Add("Common_Remove", "Entfernen", "Remove", "Quitar", "Retirer");
    // The intro names the "Files & exports" area inside typographic quotes in each language. Those
    // titles should match wherever that area's own label is registered.
    Add("RichNote_Intro",
      "Text, Textbausteine und Handschrift lassen sich kombinieren. Beim Speichern entstehen PDF und DOCX unter „Dateien & Exporte“; der Inhalt bleibt hier bearbeitbar.",
      "Combine text, phrases and handwriting. Saving creates a PDF and DOCX under “Files & exports”; the content stays editable here.",
      "Combine texto, frases predefinidas y escritura a mano. Al guardar se crean un PDF y un DOCX en «Archivos y exportaciones»; el contenido sigue siendo editable aquí.",
      "Combinez texte, blocs de texte et écriture manuscrite. L’enregistrement crée un PDF et un DOCX sous « Fichiers et exports » ; le contenu reste modifiable ici.");
    // The example title contains a sample day and month written in each language's usual form.
    Add("RichNote_TitleHint", "z. B. Gesprächsnotiz 12.09.", "e.g. Meeting note 12 Sep", "p. ej. Nota de reunión 12/09", "p. ex. Note d’entretien 12/09");
    Add("RichNote_TextBlock", "Text", "Text", "Texto", "Texte");
    Add("RichNote_TextHint", "Text eingeben …", "Enter text …", "Escriba el texto …", "Saisir le texte …");
    // The leading "+ " is part of the label text itself in every language.
    Add("RichNote_AddText", "+ Text", "+ Text", "+ Texto", "+ Texte");
    Add("RichNote_AddInk", "+ Handschrift", "+ Handwriting", "+ Escritura a mano", "+ Écriture manuscrite");
    Add("RichNote_InkTitle", "Handschrift", "Handwriting", "Escritura a mano", "Écriture manuscrite");
    Add("RichNote_InkHint", "Mit Maus, Trackpad oder Stift schreiben oder zeichnen.",
      "Write or draw with the mouse, trackpad or a pen.",
      "Escriba o dibuje con el ratón, el trackpad o un lápiz.",
      "Écrivez ou dessinez avec la souris, le pavé tactile ou un stylet.");
    Add("RichNote_Undo", "Rückgängig", "Undo", "Deshacer", "Annuler");
    Add("RichNote_TitleRequired", "Bitte einen Titel eingeben.", "Please enter a title.", "Introduzca un título.", "Veuillez saisir un titre.");
    // The validation message for a note with no blocks.
    Add("RichNote_Empty", "Bitte mindestens einen Text- oder Handschrift-Block anlegen.",
      "Please add at least one text or handwriting block.",
      "Añada al menos un bloque de texto o de escritura a mano.",
      "Veuillez ajouter au moins un bloc de texte ou d’écriture manuscrite.");
    Add("RichNote_SaveFailed", "Das Dokument konnte nicht gespeichert werden.",
      "The document could not be saved.", "No se pudo guardar el documento.", "Le document n’a pas pu être enregistré.");
    // From here the French strings use a straight apostrophe ('), while earlier French entries use
    // the typographic one (’). Both are plain characters inside the literal.
    Add("RichNote_InkMissing",
      "Eine enthaltene Handschrift liegt auf diesem Gerät nicht vor. Das Dokument wurde nicht neu erzeugt, damit die Handschrift nicht verloren geht. Bitte erst synchronisieren.",
      "A handwriting asset of this note is not available on this device. The document was not regenerated so the handwriting is not lost. Please synchronise first.",
      "Una parte manuscrita de esta nota no está disponible en este dispositivo. El documento no se ha regenerado para no perder la escritura. Sincronice primero.",
      "Une partie manuscrite de cette note n'est pas disponible sur cet appareil. Le document n'a pas été régénéré afin de ne pas perdre l'écriture. Veuillez d'abord synchroniser.");
    // The conflict text tells the user the document was not overwritten and asks them to close,
    // reopen and redo the change.
    Add("RichNote_Conflict",
      "Das Dokument wurde zwischenzeitlich auf einem anderen Gerät geändert. Es wurde nicht überschrieben. Bitte schließen, neu öffnen und die Änderung erneut eintragen.",
      "The document changed on another device in the meantime. It was not overwritten. Please close, reopen and redo the change.",
      "El documento ha cambiado mientras tanto en otro dispositivo. No se ha sobrescrito. Cierre, vuelva a abrir y repita el cambio.",
      "Le document a changé entre-temps sur un autre appareil. Il n'a pas été écrasé. Fermez, rouvrez et refaites la modification.");
    Add("RichNote_Missing",
      "Dieses Dokument existiert nicht mehr. Es wurde auf einem anderen Gerät gelöscht. Der Text wurde nicht erneut angelegt.",
      "This document no longer exists. It was deleted on another device. The text was not recreated.",
      "Este documento ya no existe. Se eliminó en otro dispositivo. El texto no se ha vuelto a crear.",
      "Ce document n'existe plus. Il a été supprimé sur un autre appareil. Le texte n'a pas été recréé.");
    // The toggle label and its hint. The hint says names are replaced by role aliases in the PDF
    // and DOCX outputs.
    Add("RichNote_Pseudonymize", "Namen pseudonymisieren", "Pseudonymise names", "Seudonimizar nombres", "Pseudonymiser les noms");
    Add("RichNote_PseudonymizeHint",
      "Namen der Beteiligten werden in PDF und DOCX durch Rollenkürzel ersetzt.",
      "Participants’ names are replaced by role aliases in the PDF and DOCX.",
      "Los nombres de los participantes se sustituyen por alias de rol en el PDF y el DOCX.",
      "Les noms des participants sont remplacés par des alias de rôle dans le PDF et le DOCX.");

    // The redaction label includes its own explanation in parentheses, so the full sentence shows
    // wherever this text is used.
    Add("Doc_Redact", "Markiertes schwärzen (wird im Export als schwarzer Balken ausgegeben)",
      "Redact selection (exported as a black bar)",
      "Ocultar selección (se exporta como barra negra)",
      "Caviarder la sélection (exportée sous forme de barre noire)");
    // Heading levels 1 and 2 are registered here, after Doc_Heading3, which was added earlier in
    // this method.
    Add("Doc_Heading1", "Überschrift 1", "Heading 1", "Título 1", "Titre 1");
    Add("Doc_Heading2", "Überschrift 2", "Heading 2", "Título 2", "Titre 2");
    Add("Doc_Bullet", "Aufzählung", "Bullet list", "Lista con viñetas", "Liste à puces");
    Add("Doc_Numbered", "Nummerierte Liste", "Numbered list", "Lista numerada", "Liste numérotée");
    Add("Doc_Quote", "Zitat", "Quote", "Cita", "Citation");
    // Labels the hint that the editor's formatting uses Markdown.
    Add("Doc_MarkdownHint", "Formatierung mit Markdown", "Markdown formatting", "Formato con Markdown", "Mise en forme Markdown");

    // Documentation type names. DocType_Free shows "Notiz"/"Note", the same text as
    // RichNote_Badge, but under a separate key.
    Add("DocType_Progress", "Verlauf", "Progress", "Progreso", "Évolution");
    Add("DocType_Contact", "Kontakt", "Contact", "Contacto", "Contact");
    Add("DocType_Conversation", "Gespräch", "Conversation", "Conversación", "Entretien");
    Add("DocType_Phone", "Telefonat", "Phone call", "Llamada", "Appel");
    Add("DocType_HelpPlan", "Hilfeplan", "Help plan", "Plan de ayuda", "Plan d’aide");
    Add("DocType_Network", "Netzwerk", "Network", "Red", "Réseau");
    Add("DocType_Free", "Notiz", "Note", "Nota", "Note");
  }

  /// <summary>
  /// Registers texts for the on-device AI assistant panel and its model management.
  /// </summary>
  private static void RegisterAi()
  {
    // The subtitle joins three phrases with a middle dot "·" in every language.
    Add("Ai_HeaderSubtitle", "Lokale KI · vollständig offline · unverbindliche fachliche und rechtliche Orientierung", "On-device AI · fully offline · non-binding professional and legal orientation", "IA local · totalmente sin conexión · orientación profesional y jurídica no vinculante", "IA locale · entièrement hors ligne · orientation professionnelle et juridique sans engagement");
    Add("Ai_Ask", "Frage stellen …", "Ask a question …", "Escriba una pregunta …", "Poser une question …");
    Add("Ai_Send", "Senden", "Send", "Enviar", "Envoyer");
    Add("Ai_Reset", "Verlauf zurücksetzen", "Reset conversation", "Restablecer conversación", "Réinitialiser la conversation");
    // The welcome message names the product and states that its guidance is non-binding and does
    // not replace legal advice. Any change to that statement should be made in all four languages.
    Add("Ai_Welcome",
      "Hallo! Ich bin der lokale KI-Assistent von Focus Family – vollständig offline auf diesem Gerät. Ich unterstütze bei fachlichen und rechtlichen Orientierungsfragen der Sozialen Arbeit. Meine Hinweise sind eine unverbindliche Orientierung und ersetzen keine Rechtsberatung.",
      "Hello! I am the on-device AI assistant of Focus Family – fully offline on this device. I help with professional and legal orientation questions in social work. My guidance is a non-binding orientation and does not replace legal advice.",
      "¡Hola! Soy el asistente de IA local de Focus Family, totalmente sin conexión en este dispositivo. Ayudo con preguntas de orientación profesional y jurídica en el trabajo social. Mis indicaciones son una orientación no vinculante y no sustituyen el asesoramiento jurídico.",
      "Bonjour ! Je suis l’assistant IA local de Focus Family, entièrement hors ligne sur cet appareil. J’aide pour les questions d’orientation professionnelle et juridique dans le travail social. Mes indications constituent une orientation sans engagement et ne remplacent pas un conseil juridique.");
    Add("Ai_Activate", "KI-Modell aktivieren", "Activate AI model", "Activar modelo de IA", "Activer le modèle d’IA");
    // {0} is the model size. The unit follows the language, so French shows "Go" after the same
    // number, for example "≈ 4 Go" where English shows "≈ 4 GB".
    Add("Ai_DownloadModel", "Lokales KI-Modell laden (≈ {0} GB, einmalig)", "Download AI model (≈ {0} GB, one-time)", "Descargar modelo de IA (≈ {0} GB, una vez)", "Télécharger le modèle d’IA (≈ {0} Go, une fois)");
    Add("Ai_StatusPreparing", "Modell wird vorbereitet …", "Preparing model …", "Preparando el modelo …", "Préparation du modèle …");
    // {0} is appended after the ellipsis. The caller decides what goes there, such as a
    // percentage.
    Add("Ai_StatusDownloading", "Modell wird geladen … {0}", "Downloading model … {0}", "Descargando el modelo … {0}", "Téléchargement du modèle … {0}");
    // This text is a lowercase fragment with no final period, so it reads as part of a longer line
    // rather than as a sentence.
    Add("Ai_StatusNeedsPrepare", "muss vorbereitet werden", "needs to be prepared", "debe prepararse", "doit être préparé");
    Add("Ai_StatusUnavailable", "Kein lokales KI-Modell auf diesem Gerät", "No on-device AI model on this device", "No hay modelo de IA local en este dispositivo", "Aucun modèle d’IA local sur cet appareil");
    Add("Ai_ModelSection", "Lokales KI-Modell", "On-device AI model", "Modelo de IA local", "Modèle d’IA local");
    // {0} follows the middle dot, in the same style as the subtitle.
    Add("Ai_ModelDownloaded", "Heruntergeladen · {0}", "Downloaded · {0}", "Descargado · {0}", "Téléchargé · {0}");
    Add("Ai_ModelNotDownloaded", "Nicht heruntergeladen", "Not downloaded", "No descargado", "Non téléchargé");
    Add("Ai_ModelDelete", "KI-Modell löschen", "Delete AI model", "Eliminar modelo de IA", "Supprimer le modèle d’IA");
    Add("Ai_ModelDeleteConfirm", "Das lokale KI-Modell wird von diesem Gerät gelöscht und gibt den Speicherplatz frei. Es kann später jederzeit erneut heruntergeladen werden.", "The on-device AI model will be deleted from this device and free up disk space. It can be downloaded again at any time.", "El modelo de IA local se eliminará de este dispositivo y liberará espacio. Se puede volver a descargar en cualquier momento.", "Le modèle d’IA local sera supprimé de cet appareil et libérera de l’espace disque. Il pourra être retéléchargé à tout moment.");
    Add("Ai_ModelDeleted", "KI-Modell gelöscht.", "AI model deleted.", "Modelo de IA eliminado.", "Modèle d’IA supprimé.");
    // Each prefix ends in a space, so a message appended directly to it stays separated. The
    // French includes a space before the colon as well.
    Add("Ai_ErrorPrefix", "Fehler: ", "Error: ", "Error: ", "Erreur : ");
    Add("Ai_ReplyError", "Es ist ein Fehler aufgetreten. Bitte erneut versuchen.", "An error occurred. Please try again.", "Se produjo un error. Inténtelo de nuevo.", "Une erreur s’est produite. Veuillez réessayer.");
  }

  /// <summary>
  /// Registers accessibility labels for list and media actions, the texts for renewing the data
  /// encryption key, and the option labels of the security report form.
  /// </summary>
  private static void RegisterSecurityReport()
  {
    // Accessibility labels describe the action (remove, move, open, play, search) rather than
    // showing visible text.
    Add("A11y_Remove", "Eintrag entfernen", "Remove entry", "Quitar la entrada", "Supprimer l'entrée");
    Add("A11y_MoveUp", "Nach oben verschieben", "Move up", "Mover hacia arriba", "Déplacer vers le haut");
    Add("A11y_MoveDown", "Nach unten verschieben", "Move down", "Mover hacia abajo", "Déplacer vers le bas");
    Add("A11y_OpenMedia", "Medium öffnen", "Open media", "Abrir el archivo", "Ouvrir le média");
    Add("A11y_Play", "Wiedergabe starten", "Start playback", "Iniciar la reproducción", "Lancer la lecture");
    Add("A11y_Search", "Suche öffnen", "Open search", "Abrir la búsqueda", "Ouvrir la recherche");
    // Encryption-renewal texts: an entry label, an explanatory hint, then status texts for
    // running, done, partial, failed and already-running.
    Add("KeyRot_Open", "Verschlüsselung erneuern …", "Renew encryption …", "Renovar el cifrado …", "Renouveler le chiffrement …");
    // The hint says the local data, including attachments, is re-encrypted under a new key, and
    // that the old key stays until that finishes. The English uses "rewraps" for this.
    Add("KeyRot_Hint", "Erzeugt einen neuen Datenschlüssel und verschlüsselt den lokalen Bestand einschließlich der Anhänge darauf um. Der alte Schlüssel wird erst danach verworfen; bis dahin bleibt alles lesbar.", "Creates a new data key and rewraps the local store including attachments onto it. The old key is discarded only afterwards; until then everything stays readable.", "Genera una nueva clave de datos y vuelve a cifrar con ella el contenido local, incluidos los adjuntos. La clave antigua solo se descarta después; hasta entonces todo sigue siendo legible.", "Génère une nouvelle clé de données et rechiffre le contenu local, pièces jointes comprises. L'ancienne clé n'est écartée qu'ensuite ; jusque-là tout reste lisible.");
    Add("KeyRot_Running", "Wird neu verschlüsselt …", "Rewrapping …", "Recifrando …", "Rechiffrement …");
    Add("KeyRot_Done", "Verschlüsselung erneuert", "Encryption renewed", "Cifrado renovado", "Chiffrement renouvelé");
    // The partial-result text asks the user to start the renewal again.
    Add("KeyRot_Partial", "Nicht vollständig – bitte erneut starten", "Not complete – please start again", "Incompleto: vuelva a iniciarlo", "Incomplet : relancez");
    Add("KeyRot_Failed", "Neuverschlüsselung fehlgeschlagen", "Rewrapping failed", "Error al recifrar", "Échec du rechiffrement");
    // The text for a request made while a renewal is already running.
    Add("KeyRot_Busy", "Eine Neuverschlüsselung läuft bereits", "A rewrapping is already running", "Ya se está ejecutando un recifrado", "Un rechiffrement est déjà en cours");
    // Field labels of the security report form, followed by options grouped by the key parts Cat
    // (category), Sev (severity) and Comp (affected area).
    Add("SecRep_Category", "Art der Meldung", "Type of report", "Tipo de aviso", "Type de signalement");
    Add("SecRep_Severity", "Einschätzung der Schwere", "Assessed severity", "Gravedad estimada", "Gravité estimée");
    Add("SecRep_Component", "Betroffener Bereich", "Affected area", "Área afectada", "Domaine concerné");
    // Four categories, the last being Other.
    Add("SecRep_Cat_Vulnerability", "Sicherheitslücke", "Vulnerability", "Vulnerabilidad", "Vulnérabilité");
    Add("SecRep_Cat_SuspectedIncident", "Verdacht auf Vorfall", "Suspected incident", "Sospecha de incidente", "Suspicion d'incident");
    Add("SecRep_Cat_PrivacyConcern", "Datenschutzbedenken", "Data protection concern", "Inquietud sobre protección de datos", "Préoccupation de protection des données");
    Add("SecRep_Cat_Other", "Sonstiges", "Other", "Otros", "Autre");
    // Four severity levels in rising order from Gering/Low to Kritisch/Critical.
    Add("SecRep_Sev_Low", "Gering", "Low", "Baja", "Faible");
    Add("SecRep_Sev_Medium", "Mittel", "Medium", "Media", "Moyenne");
    Add("SecRep_Sev_High", "Hoch", "High", "Alta", "Élevée");
    Add("SecRep_Sev_Critical", "Kritisch", "Critical", "Crítica", "Critique");
    // Affected-area options. SecRep_Comp_Synchronisation is spelled the same in German, English
    // and French.
    Add("SecRep_Comp_MobileApp", "App (Mobil)", "App (mobile)", "Aplicación (móvil)", "Application (mobile)");
    Add("SecRep_Comp_DesktopApp", "App (Desktop)", "App (desktop)", "Aplicación (escritorio)", "Application (bureau)");
    Add("SecRep_Comp_AdminPanel", "Admin-Panel", "Admin panel", "Panel de administración", "Panneau d'administration");
    Add("SecRep_Comp_Server", "Server", "Server", "Servidor", "Serveur");
    Add("SecRep_Comp_Synchronisation", "Synchronisation", "Synchronisation", "Sincronización", "Synchronisation");
    Add("SecRep_Comp_DocumentsAndExport", "Dokumente und Export", "Documents and export", "Documentos y exportación", "Documents et export");
    Add("SecRep_Comp_Licensing", "Lizenzierung", "Licensing", "Licencias", "Licences");
    // SecRep_Comp_Other repeats the texts of SecRep_Cat_Other under its own key, so each option
    // list has its own catch-all entry.
    Add("SecRep_Comp_Other", "Sonstiges", "Other", "Otros", "Autre");
  }
}
