/*
 * Fills one part of a shared string table that a static partial class builds. Three private
 * registration methods call Add for each key, passing the key and then the German, English,
 * Spanish and French wording, in that order. The keys cover several features: exporting case cover
 * sheets, revising filed forms with signature history, turning images into a PDF, practitioner
 * access when sharing, creating a case from a source file, recorded trips and application updates.
 * Keys whose text holds {0}-style markers are format templates, and the caller supplies those
 * values when the text is shown. The methods read no state and only add entries through Add.
 */
namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    #region Dokumentenlesen, Aktenvorblatt, Scans und Unterschriften

    /// <summary>
    /// Registers the keys for document types, cover sheets, revised forms, scans, sharing and case
    /// import. The prefixes group keys by feature: DocTypeId_ names document types, CoverSheet_ the
    /// cover sheet export, CaseFile_ revision and history, Scan_ image import, Share_ the sharing
    /// list and Import_ the new-case flow. Every call passes exactly five strings, so any new key
    /// also needs all four translations.
    /// </summary>
    private static void RegisterCaseFileTools()
    {
        // The cover sheet type comes first. The four scan types that follow share one leading
        // label within each language, so they read as a group when listed together.
        Add("DocTypeId_CaseCoverSheet", "Aktenvorblatt", "Case cover sheet", "Hoja de portada del caso", "Fiche de couverture du dossier");
        // The French text keeps a space before the colon, as French punctuation requires. Keep
        // that space when editing the French column.
        Add("DocTypeId_ScanContract", "Scan: Vertrag/Einwilligung", "Scan: contract/consent", "Escaneo: contrato/consentimiento", "Scan : contrat/consentement");
        Add("DocTypeId_ScanReport", "Scan: Bericht", "Scan: report", "Escaneo: informe", "Scan : rapport");
        Add("DocTypeId_ScanRecord", "Scan: Nachweis", "Scan: record", "Escaneo: justificante", "Scan : justificatif");
        Add("DocTypeId_ScanOther", "Scan: Sonstiges", "Scan: other", "Escaneo: otro", "Scan : autre");

        // Aktenvorblatt aus der Falltabelle
        Add("CoverSheet_Entry", "Aktenvorblatt", "Case cover sheet", "Hoja de portada", "Fiche de couverture");
        // This label ends in an ellipsis in all four languages, as Scan_Entry and Import_Entry do.
        // Keep the ellipsis in every translation of a new entry label.
        Add("CoverSheet_FromMap", "Als Aktenvorblatt (Tabelle) …", "As case cover sheet (table) …", "Como hoja de portada (tabla) …", "Comme fiche de couverture (tableau) …");
        // This is the dialog title, which is the entry label without its ellipsis. Spanish and
        // French shorten "case cover sheet" here, as they already do in CoverSheet_Entry.
        Add("CoverSheet_Title", "Aktenvorblatt exportieren", "Export case cover sheet", "Exportar hoja de portada", "Exporter la fiche de couverture");
        // This is still one Add call; the English, Spanish and French sentences sit on the
        // following lines. The four sentences name the same four groups of people: young people,
        // parents, siblings and others.
        Add("CoverSheet_Intro", "Tabellarisches Fall-Deckblatt mit jungen Menschen, Eltern, Geschwistern und weiteren Beteiligten aus den Falldaten.",
            "Tabular case cover sheet with young people, parents, siblings and other people from the case data.",
            "Portada tabular del caso con jóvenes, progenitores, hermanos y otras personas a partir de los datos del caso.",
            "Fiche de couverture sous forme de tableau avec les jeunes, les parents, la fratrie et les autres personnes issues des données du dossier.");
        // PDF and Word (DOCX) read the same in every language. Each still gets all four arguments,
        // so the key has an entry for every language.
        Add("CoverSheet_Pdf", "PDF", "PDF", "PDF", "PDF");
        Add("CoverSheet_Docx", "Word (DOCX)", "Word (DOCX)", "Word (DOCX)", "Word (DOCX)");
        // This is the option to file the export in the case file, not just save it to disk.
        // Spanish and French use the same wording as the Scan_Import button.
        Add("CoverSheet_SaveToCaseFile", "In der E-Akte ablegen", "File in the case file", "Archivar en el expediente", "Classer dans le dossier");
        // This is the option label. Its consequences are spelled out in
        // CoverSheet_PseudonymizeHint below.
        Add("CoverSheet_Pseudonymize", "Namen pseudonymisieren", "Pseudonymise names", "Seudonimizar nombres", "Pseudonymiser les noms");
        // All four sentences list the same five omitted items: address, phone numbers, exact birth
        // date, place of birth and health insurer. They also keep the same two retained parts, the
        // town and the birth year. Keep these lists matching whenever one language is edited.
        Add("CoverSheet_PseudonymizeHint",
            "Beim Pseudonymisieren entfallen Anschrift (bis auf den Ort), Telefonnummern, genaues Geburtsdatum (bis auf das Jahr), Geburtsort und Krankenkasse.",
            "When pseudonymising, address (except the town), phone numbers, exact date of birth (except the year), place of birth and health insurer are left out.",
            "Al seudonimizar se omiten la dirección (salvo la localidad), los teléfonos, la fecha de nacimiento exacta (salvo el año), el lugar de nacimiento y el seguro médico.",
            "En cas de pseudonymisation, l’adresse (sauf la ville), les numéros de téléphone, la date de naissance exacte (sauf l’année), le lieu de naissance et la caisse d’assurance maladie sont omis.");
        // This is the action button of the export dialog. CoverSheet_NoFormat below covers the
        // case where no output format is ticked.
        Add("CoverSheet_Export", "Exportieren", "Export", "Exportar", "Exporter");
        // This message asks for at least one format. It is phrased as a request and takes no
        // values.
        Add("CoverSheet_NoFormat", "Bitte mindestens ein Format wählen.", "Please choose at least one format.", "Elija al menos un formato.", "Veuillez choisir au moins un format.");
        // {0} is a count of saved files. For example, 2 gives "2 file(s) saved." The "(s)" style
        // covers singular and plural with one key in every language.
        Add("CoverSheet_Saved", "{0} Datei(en) gespeichert.", "{0} file(s) saved.", "{0} archivo(s) guardado(s).", "{0} fichier(s) enregistré(s).");
        // This is the success text for filing in the case file. It differs from CoverSheet_Saved,
        // which reports files written, and it takes no count.
        Add("CoverSheet_Filed", "Das Aktenvorblatt liegt in der E-Akte.", "The cover sheet is in the case file.", "La hoja de portada está en el expediente.", "La fiche de couverture est dans le dossier.");
        // This is the single failure text for the export. It does not say which format or step
        // failed.
        Add("CoverSheet_Failed", "Das Aktenvorblatt konnte nicht erstellt werden.", "The cover sheet could not be created.", "No se pudo crear la hoja de portada.", "La fiche de couverture n'a pas pu être créée.");

        // Formular überarbeiten – neue Version mit Historie
        Add("CaseFile_Revise_Title", "Formular bearbeiten", "Edit form", "Editar formulario", "Modifier le formulaire");
        // The intro states the revision rule: fields start from the filed state, saving creates a
        // new version and the previous one stays as history. CaseFile_History below lists those
        // older versions.
        Add("CaseFile_Revise_Intro", "Die Angaben sind mit dem abgelegten Stand vorbelegt. Beim Speichern entsteht eine neue Version; die bisherige bleibt als Historie erhalten.",
            "The fields are prefilled with the filed version. Saving creates a new version; the previous one is kept as history.",
            "Los campos se rellenan con la versión archivada. Al guardar se crea una nueva versión; la anterior se conserva como historial.",
            "Les champs reprennent la version classée. L'enregistrement crée une nouvelle version ; la précédente est conservée dans l'historique.");
        // This button files a new version rather than overwriting. Every language uses its own
        // verb for filing, matching the other filing labels in this method.
        Add("CaseFile_Revise_Save", "Neue Version ablegen", "File new version", "Archivar nueva versión", "Classer une nouvelle version");
        // This is the heading for the signatures already attached to the filed version. The three
        // keys after it describe what happens to them.
        Add("CaseFile_Revise_Existing", "Vorhandene Unterschriften", "Existing signatures", "Firmas existentes", "Signatures existantes");
        // This is the warning for when the case data has changed since signing. It takes no count,
        // unlike CaseFile_Revise_WillDiscard, which states how many signatures are lost.
        Add("CaseFile_Revise_AtRisk", "Die Falldaten haben sich seit der Unterschrift geändert. Beim Speichern werden die vorhandenen Unterschriften verworfen.",
            "The case data changed since signing. Saving will discard the existing signatures.",
            "Los datos del caso cambiaron desde la firma. Al guardar se descartarán las firmas existentes.",
            "Les données du dossier ont changé depuis la signature. L'enregistrement supprimera les signatures existantes.");
        // {0} is the number of signatures that will be discarded. For example, 3 gives "The
        // changes discard 3 existing signature(s). They must be collected again afterwards."
        Add("CaseFile_Revise_WillDiscard", "Die Änderungen verwerfen {0} vorhandene Unterschrift(en). Diese müssen danach neu eingeholt werden.",
            "The changes discard {0} existing signature(s). They must be collected again afterwards.",
            "Los cambios descartan {0} firma(s) existente(s). Habrá que recogerlas de nuevo.",
            "Les modifications suppriment {0} signature(s) existante(s). Elles devront être recueillies à nouveau.");
        // This is the counterpart to the discard messages. When the content is unchanged,
        // signatures survive and more can be added, so no confirmation is needed.
        Add("CaseFile_Revise_Keep", "Unveränderter Inhalt: vorhandene Unterschriften bleiben erhalten, weitere können nachgetragen werden.",
            "Content unchanged: existing signatures are kept and more can be added.",
            "Contenido sin cambios: las firmas existentes se conservan y se pueden añadir más.",
            "Contenu inchangé : les signatures existantes sont conservées et d'autres peuvent être ajoutées.");
        // The confirmation question and the CaseFile_Revise_Discard button beside it both name the
        // two effects together: signatures go and a new version is filed.
        Add("CaseFile_Revise_ConfirmDiscard", "Unterschriften verwerfen und neue Version ablegen?", "Discard signatures and file a new version?", "¿Descartar las firmas y archivar una nueva versión?", "Supprimer les signatures et classer une nouvelle version ?");
        Add("CaseFile_Revise_Discard", "Verwerfen und ablegen", "Discard and file", "Descartar y archivar", "Supprimer et classer");
        // This is the outcome when saving finds nothing changed. It states that no version was
        // created, so the history stays as it was.
        Add("CaseFile_Revise_NoChanges", "Keine Änderungen – es wurde keine neue Version angelegt.", "No changes – no new version was created.", "Sin cambios: no se creó ninguna versión nueva.", "Aucune modification – aucune nouvelle version créée.");
        // This is the success text after a new version has been filed. It takes no version number.
        Add("CaseFile_Revise_Saved", "Neue Version in der E-Akte abgelegt.", "New version filed in the case file.", "Nueva versión archivada en el expediente.", "Nouvelle version classée dans le dossier.");
        // This note is separate from the signature messages. It reports that the template behind
        // the form has changed, and that the new version uses the current template.
        Add("CaseFile_Revise_TemplateChanged", "Die Vorlage wurde seit dem Ausfüllen geändert. Die neue Version verwendet den aktuellen Stand der Vorlage.",
            "The template changed since it was filled in. The new version uses the current template.",
            "La plantilla cambió desde que se rellenó. La nueva versión usa la plantilla actual.",
            "Le modèle a changé depuis le remplissage. La nouvelle version utilise le modèle actuel.");
        // {0} is the count of older versions. For example, 4 gives "Older versions (4)".
        Add("CaseFile_History", "Ältere Versionen ({0})", "Older versions ({0})", "Versiones anteriores ({0})", "Versions précédentes ({0})");
        // The two values are joined by a middle dot. For example, 2 and x give "Version 2 · x" in
        // English and "Versión 2 · x" in Spanish.
        Add("CaseFile_VersionFormat", "Version {0} · {1}", "Version {0} · {1}", "Versión {0} · {1}", "Version {0} · {1}");

        // Bilder einlesen
        Add("Scan_Entry", "Bilder als Dokument einlesen …", "Import images as document …", "Importar imágenes como documento …", "Importer des images comme document …");
        // This is the dialog title, which is Scan_Entry without its trailing ellipsis.
        Add("Scan_Title", "Bilder als Dokument einlesen", "Import images as document", "Importar imágenes como documento", "Importer des images comme document");
        // The intro names only JPG and PNG. HEIC images are handled by the separate HEIC messages
        // further down.
        Add("Scan_Intro", "Fotos oder gescannte Seiten (JPG, PNG) werden in der gewählten Reihenfolge zu einem PDF zusammengefasst und in der E-Akte abgelegt.",
            "Photos or scanned pages (JPG, PNG) are combined into one PDF in the chosen order and filed in the case file.",
            "Las fotos o páginas escaneadas (JPG, PNG) se combinan en un PDF en el orden elegido y se archivan en el expediente.",
            "Les photos ou pages numérisées (JPG, PNG) sont réunies en un PDF dans l'ordre choisi et classées dans le dossier.");
        // This is the add button. It ends with an ellipsis like the other labels that lead on to a
        // further choice.
        Add("Scan_AddImages", "Bilder hinzufügen …", "Add images …", "Añadir imágenes …", "Ajouter des images …");
        // This is one plural noun in each language. It is kept apart from Scan_AddImages so it can
        // stand alone.
        Add("Scan_ImagesFilter", "Bilder", "Images", "Imágenes", "Images");
        // {0} is a page number. For example, 3 gives "Page 3" in English and "Página 3" in
        // Spanish.
        Add("Scan_PageFormat", "Seite {0}", "Page {0}", "Página {0}", "Page {0}");
        // The move and rotate labels describe per-page actions, used for ordering and turning
        // pages before they are combined into a single PDF.
        Add("Scan_MoveUp", "Nach oben", "Move up", "Subir", "Monter");
        Add("Scan_MoveDown", "Nach unten", "Move down", "Bajar", "Descendre");
        Add("Scan_RotateLeft", "Links drehen", "Rotate left", "Girar a la izquierda", "Pivoter à gauche");
        Add("Scan_RotateRight", "Rechts drehen", "Rotate right", "Girar a la derecha", "Pivoter à droite");
        // This is the document name field. Its Spanish and French wording matches Import_Alias
        // only loosely, since the two keys are separate.
        Add("Scan_Name", "Bezeichnung", "Name", "Nombre", "Nom");
        Add("Scan_Section", "Abschnitt", "Section", "Sección", "Section");
        // The label says recognition runs on this device. Scan_OcrUnavailable covers devices where
        // it cannot run.
        Add("Scan_RunOcr", "Text erkennen (OCR, auf diesem Gerät)", "Recognise text (OCR, on this device)", "Reconocer texto (OCR, en este dispositivo)", "Reconnaître le texte (OCR, sur cet appareil)");
        // The message tells the user that filing still goes ahead without searchable text, rather
        // than stopping.
        Add("Scan_OcrUnavailable", "Texterkennung ist auf diesem Gerät nicht verfügbar. Das Dokument wird ohne durchsuchbaren Text abgelegt.",
            "Text recognition is not available on this device. The document is filed without searchable text.",
            "El reconocimiento de texto no está disponible en este dispositivo. El documento se archiva sin texto buscable.",
            "La reconnaissance de texte n'est pas disponible sur cet appareil. Le document est classé sans texte consultable.");
        // This is the filing button. Spanish and French match CoverSheet_SaveToCaseFile, while the
        // German and English wording differs slightly.
        Add("Scan_Import", "In E-Akte ablegen", "File in case file", "Archivar en el expediente", "Classer dans le dossier");
        // This is the validation text for an empty page list. It takes no values.
        Add("Scan_NoPages", "Bitte mindestens ein Bild hinzufügen.", "Please add at least one image.", "Añada al menos una imagen.", "Veuillez ajouter au moins une image.");
        // {0} carries a value that the caller supplies. The text asks the user to add the images
        // again after converting them. Import_HeicUnsupported says "select" instead.
        Add("Scan_HeicUnsupported", "HEIC-Bilder werden auf diesem Gerät nicht unterstützt ({0}). Bitte als JPG oder PNG exportieren und erneut hinzufügen.",
            "HEIC images are not supported on this device ({0}). Please export them as JPG or PNG and add them again.",
            "Las imágenes HEIC no son compatibles en este dispositivo ({0}). Expórtelas como JPG o PNG y añádalas de nuevo.",
            "Les images HEIC ne sont pas prises en charge sur cet appareil ({0}). Veuillez les exporter en JPG ou PNG et les ajouter à nouveau.");
        // This is the text for a HEIC image that was accepted but could not be converted. Its {0}
        // slot works like the one in Scan_HeicUnsupported.
        Add("Scan_HeicConvertFailed", "Das HEIC-Bild konnte nicht umgewandelt werden ({0}).", "The HEIC image could not be converted ({0}).", "No se pudo convertir la imagen HEIC ({0}).", "L'image HEIC n'a pas pu être convertie ({0}).");
        // This is the import flow's version of the HEIC message. It asks the user to select a
        // single image again, where the scan message asks them to add images again.
        Add("Import_HeicUnsupported", "HEIC-Bilder werden auf diesem Gerät nicht unterstützt ({0}). Bitte als JPG oder PNG exportieren und erneut auswählen.",
            "HEIC images are not supported on this device ({0}). Please export the image as JPG or PNG and select it again.",
            "Las imágenes HEIC no son compatibles en este dispositivo ({0}). Exporte la imagen como JPG o PNG y selecciónela de nuevo.",
            "Les images HEIC ne sont pas prises en charge sur cet appareil ({0}). Veuillez exporter l'image en JPG ou PNG et la sélectionner à nouveau.");
        // The text is identical in all four languages to Scan_HeicConvertFailed. It is kept under
        // its own key, so changing one does not change the other.
        Add("Import_HeicConvertFailed", "Das HEIC-Bild konnte nicht umgewandelt werden ({0}).", "The HEIC image could not be converted ({0}).", "No se pudo convertir la imagen HEIC ({0}).", "L'image HEIC n'a pas pu être convertie ({0}).");
        // {0} fills in the unsupported item. For example, x gives "File format not supported: x".
        Add("Scan_UnsupportedFile", "Dateiformat nicht unterstützt: {0}", "File format not supported: {0}", "Formato de archivo no compatible: {0}", "Format de fichier non pris en charge : {0}");
        // {0} fills in the file that could not be read, placed after the colon in every language.
        Add("Scan_ReadFailed", "Datei konnte nicht gelesen werden: {0}", "File could not be read: {0}", "No se pudo leer el archivo: {0}", "Le fichier n'a pas pu être lu : {0}");
        // The Stage_ suffixes 0 to 4 follow the order of the work: prepare pages, recognise text,
        // create the PDF, file it, done. {0} and {1} are progress values. For example, 2 and 5
        // give "Preparing pages (2/5) …".
        Add("Scan_Stage_0", "Seiten werden vorbereitet ({0}/{1}) …", "Preparing pages ({0}/{1}) …", "Preparando páginas ({0}/{1}) …", "Préparation des pages ({0}/{1}) …");
        // This uses the same progress pattern as stage 0, for the recognition pass. For example, 4
        // and 5 give "Recognising text (4/5) …".
        Add("Scan_Stage_1", "Text wird erkannt ({0}/{1}) …", "Recognising text ({0}/{1}) …", "Reconociendo texto ({0}/{1}) …", "Reconnaissance du texte ({0}/{1}) …");
        // Stages 2 to 4 take no values, because they are single steps rather than page loops.
        Add("Scan_Stage_2", "PDF wird erstellt …", "Creating PDF …", "Creando PDF …", "Création du PDF …");
        Add("Scan_Stage_3", "Wird in der E-Akte abgelegt …", "Filing in the case file …", "Archivando en el expediente …", "Classement dans le dossier …");
        Add("Scan_Stage_4", "Fertig.", "Done.", "Listo.", "Terminé.");
        // Only outcome 0 takes two values: pages filed and pages with recognised text. For
        // example, 5 and 3 give "Filed: 5 page(s), text recognised on 3 page(s)." Outcomes 1 to 3
        // take only the page count.
        Add("Scan_Ocr_0", "Abgelegt: {0} Seite(n), Text auf {1} Seite(n) erkannt.", "Filed: {0} page(s), text recognised on {1} page(s).", "Archivado: {0} página(s), texto reconocido en {1} página(s).", "Classé : {0} page(s), texte reconnu sur {1} page(s).");
        // Outcomes 1 to 3 are distinct. Outcome 1 means recognition ran but found no text, 2 means
        // recognition was not available, and 3 means it was not used.
        Add("Scan_Ocr_1", "Abgelegt: {0} Seite(n), kein Text erkannt.", "Filed: {0} page(s), no text recognised.", "Archivado: {0} página(s), no se reconoció texto.", "Classé : {0} page(s), aucun texte reconnu.");
        Add("Scan_Ocr_2", "Abgelegt: {0} Seite(n), Texterkennung nicht verfügbar.", "Filed: {0} page(s), text recognition not available.", "Archivado: {0} página(s), reconocimiento de texto no disponible.", "Classé : {0} page(s), reconnaissance de texte indisponible.");
        Add("Scan_Ocr_3", "Abgelegt: {0} Seite(n), ohne Texterkennung.", "Filed: {0} page(s), without text recognition.", "Archivado: {0} página(s), sin reconocimiento de texto.", "Classé : {0} page(s), sans reconnaissance de texte.");
        // This is the single failure text for the whole scan import. It does not name a step.
        Add("Scan_Failed", "Die Bilder konnten nicht abgelegt werden.", "The images could not be filed.", "No se pudieron archivar las imágenes.", "Les images n'ont pas pu être classées.");

        // Fachkräfte im Freigabedialog
        Add("Share_ParticipantsTitle", "Fachkräfte mit Zugriff", "Practitioners with access", "Profesionales con acceso", "Professionnels ayant accès");
        // This label and Share_ViaTeam are lower-case in every language.
        Add("Share_Responsible", "verantwortlich", "responsible", "responsable", "responsable");
        Add("Share_ViaTeam", "über Team", "via team", "a través del equipo", "via l'équipe");

        // Neuer Fall aus einer Datei (Aktenvorblatt, lokale KI)
        Add("Import_Entry", "Aus Aktenvorblatt …", "From cover sheet …", "Desde hoja de portada …", "Depuis une fiche de couverture …");
        // This is the title of the import dialog. It pairs with Import_Entry, which carries the
        // ellipsis.
        Add("Import_Title", "Neuer Fall aus Aktenvorblatt", "New case from cover sheet", "Nuevo caso desde hoja de portada", "Nouveau dossier depuis une fiche de couverture");
        // The intro lists the accepted source kinds and states two promises: reading happens on
        // this device, and nothing is created before review.
        Add("Import_SourceIntro", "Aktenvorblatt oder andere Unterlage wählen (PDF, Word, Excel/CSV, Text, Foto). Die Daten werden auf diesem Gerät ausgelesen und vor dem Anlegen zur Prüfung angezeigt.",
            "Choose a cover sheet or other document (PDF, Word, Excel/CSV, text, photo). The data is read on this device and shown for review before the case is created.",
            "Elija una hoja de portada u otro documento (PDF, Word, Excel/CSV, texto, foto). Los datos se leen en este dispositivo y se muestran para revisión antes de crear el caso.",
            "Choisissez une fiche de couverture ou un autre document (PDF, Word, Excel/CSV, texte, photo). Les données sont lues sur cet appareil et affichées pour vérification avant la création du dossier.");
        // The drop hint and the choose button offer two ways to pick the same single source file.
        Add("Import_DropHint", "Datei hierher ziehen", "Drop a file here", "Arrastre un archivo aquí", "Déposez un fichier ici");
        Add("Import_ChooseFile", "Datei wählen …", "Choose file …", "Elegir archivo …", "Choisir un fichier …");
        Add("Import_FilesFilter", "Unterlagen", "Documents", "Documentos", "Documents");
        Add("Import_RemoveFile", "Datei entfernen", "Remove file", "Quitar archivo", "Retirer le fichier");
        Add("Import_FileRead", "Text gelesen.", "Text read.", "Texto leído.", "Texte lu.");
        // This is shown instead of Import_FileRead when the text came from recognition rather than
        // from the file's own text. It asks for a more careful check.
        Add("Import_FileOcr", "Text per Texterkennung gelesen – bitte besonders sorgfältig prüfen.", "Text read via text recognition – please check carefully.", "Texto leído mediante reconocimiento de texto: revisar con atención.", "Texte lu par reconnaissance de texte – à vérifier avec soin.");
        Add("Import_ReadFailed", "Die Datei konnte nicht gelesen werden.", "The file could not be read.", "No se pudo leer el archivo.", "Le fichier n'a pas pu être lu.");
        // The prompt is marked optional. Import_NeedSource below asks for a file or an
        // instruction, so at least one of the two must be given.
        Add("Import_Prompt", "Anweisung an die lokale KI (optional)", "Instruction for the local AI (optional)", "Instrucción para la IA local (opcional)", "Instruction pour l'IA locale (facultatif)");
        // Each translation wraps its sample instruction in that language's quotation marks: „ “ in
        // German, “ ” in English, « » in Spanish, and « » with inner spaces in French.
        Add("Import_PromptHint", "z. B. „Neue Familie einrichten: Mutter Anna Weber, Sohn Ben (8), Schulbegleitung ab 1. November“",
            "e.g. “Set up a new family: mother Anna Weber, son Ben (8), school accompaniment from 1 November”",
            "p. ej. «Crear una nueva familia: madre Anna Weber, hijo Ben (8), acompañamiento escolar desde el 1 de noviembre»",
            "p. ex. « Créer une nouvelle famille : mère Anna Weber, fils Ben (8 ans), accompagnement scolaire à partir du 1er novembre »");
        Add("Import_UseAi", "Lokale KI verwenden", "Use local AI", "Usar IA local", "Utiliser l'IA locale");
        // The message states the fallback when the model is not loaded: only the cover sheet is
        // evaluated, and the instruction is not used.
        Add("Import_AiNeedsDownload", "Das lokale KI-Modell ist noch nicht geladen. Es lässt sich im Bereich KI-Assistent herunterladen; ohne Modell wird nur das Aktenvorblatt ausgewertet.",
            "The local AI model is not loaded yet. It can be downloaded in the AI assistant section; without it only the cover sheet is evaluated.",
            "El modelo de IA local aún no está cargado. Se puede descargar en la sección del asistente de IA; sin él solo se evalúa la hoja de portada.",
            "Le modèle d'IA locale n'est pas encore chargé. Il peut être téléchargé dans la section Assistant IA ; sans lui, seule la fiche de couverture est analysée.");
        Add("Import_Analyze", "Auslesen", "Read data", "Leer datos", "Lire les données");
        // Import_NeedSource, Import_PromptNeedsPro and Import_PromptNeedsAi are three separate
        // refusals: nothing given at all, an instruction without the required edition, and an
        // instruction with no file and no local AI.
        Add("Import_NeedSource", "Bitte eine Datei wählen oder eine Anweisung eingeben.", "Please choose a file or enter an instruction.", "Elija un archivo o escriba una instrucción.", "Veuillez choisir un fichier ou saisir une instruction.");
        Add("Import_PromptNeedsPro", "Anweisungen an die KI sind Teil von Professional. Ohne KI lässt sich ein Aktenvorblatt weiterhin auslesen.", "Instructions for the AI are part of Professional. Without AI a cover sheet can still be read.", "Las instrucciones para la IA forman parte de Professional. Sin IA se puede seguir leyendo una hoja de portada.", "Les instructions pour l'IA font partie de Professional. Sans IA, une fiche de couverture peut toujours être lue.");
        Add("Import_PromptNeedsAi", "Für eine reine Anweisung wird die lokale KI benötigt.", "An instruction without a file needs the local AI.", "Una instrucción sin archivo necesita la IA local.", "Une instruction sans fichier nécessite l'IA locale.");
        Add("Import_Working", "Daten werden ausgelesen …", "Reading data …", "Leyendo datos …", "Lecture des données …");
        Add("Import_Cancelled", "Abgebrochen.", "Cancelled.", "Cancelado.", "Annulé.");
        Add("Import_Failed", "Der Fall konnte nicht vorbereitet werden.", "The case could not be prepared.", "No se pudo preparar el caso.", "Le dossier n'a pas pu être préparé.");
        // The quoted button name must match Import_Commit in each language. It does: "Fall
        // anlegen", "Create case", "Crear caso" and "Créer le dossier".
        Add("Import_ReviewIntro", "Erkannte Angaben prüfen und bei Bedarf korrigieren. Erst mit „Fall anlegen“ wird etwas gespeichert.",
            "Check the recognised details and correct them if needed. Nothing is saved until “Create case”.",
            "Revise los datos reconocidos y corríjalos si es necesario. No se guarda nada hasta «Crear caso».",
            "Vérifiez les données reconnues et corrigez-les si besoin. Rien n'est enregistré avant « Créer le dossier ».");
        Add("Import_CaseSection", "Fall", "Case", "Caso", "Dossier");
        Add("Import_Alias", "Fallbezeichnung", "Case name", "Nombre del caso", "Nom du dossier");
        // The hint warns that the suggested case name is a real name taken from the document, and
        // suggests an abbreviation or pseudonym for more privacy.
        Add("Import_AliasHint", "Vorschlag aus den Namen im Dokument (Klarname). Für mehr Datenschutz ein Kürzel oder Pseudonym wählen.", "Suggested from the names in the document (real name). For more privacy choose an abbreviation or pseudonym.", "Sugerido a partir de los nombres del documento (nombre real). Para más privacidad, elija una abreviatura o un seudónimo.", "Proposé à partir des noms du document (nom réel). Pour plus de confidentialité, choisissez une abréviation ou un pseudonyme.");
        // The em dashes mark this as a prompt entry rather than a real type of help.
        Add("Import_ChooseHelpType", "— Hilfeart wählen —", "— Choose type of help —", "— Elegir tipo de ayuda —", "— Choisir le type d'aide —");
        Add("Import_CustomHelpType", "Bezeichnung der Hilfe", "Name of the help", "Nombre de la ayuda", "Intitulé de l'aide");
        Add("Import_StartDate", "Beginn", "Start", "Inicio", "Début");
        Add("Import_Caseworker", "Fallzuständige Fachkraft (Jugendamt)", "Responsible caseworker (youth office)", "Profesional responsable (oficina de menores)", "Référent·e (service de l'aide à l'enfance)");
        Add("Import_CaseworkerContact", "Kontakt", "Contact", "Contacto", "Contact");
        Add("Import_Authority", "Zuständige Stelle", "Responsible authority", "Organismo responsable", "Autorité compétente");
        Add("Import_Measure", "Maßnahme", "Measure", "Medida", "Mesure");
        // This is one short word per language, for marking required fields. Import_MissingRequired
        // is the matching validation message.
        Add("Import_Required", "Pflichtangabe", "Required", "Obligatorio", "Obligatoire");
        Add("Import_PersonsSection", "Beteiligte", "People", "Personas", "Personnes");
        Add("Import_Include", "Übernehmen", "Include", "Incluir", "Reprendre");
        // This is a very short marker for values supplied by the AI. It is "IA" in both Spanish
        // and French.
        Add("Import_FromAi", "KI", "AI", "IA", "IA");
        Add("Import_AddressesSection", "Anschriften", "Addresses", "Direcciones", "Adresses");
        Add("Import_AddressUnknown", "Anschrift unbekannt", "Address unknown", "Dirección desconocida", "Adresse inconnue");
        Add("Import_QuestionsSection", "Rückfragen", "Questions", "Preguntas", "Questions");
        Add("Import_WarningsSection", "Hinweise", "Notes", "Avisos", "Remarques");
        // The note states the limit on AI output: only values found in the document or the
        // instruction were taken over.
        Add("Import_AiAssisted", "Mit lokaler KI ergänzt. Nur Werte, die im Dokument bzw. in der Anweisung vorkommen, wurden übernommen.", "Completed with the local AI. Only values found in the document or instruction were used.", "Completado con la IA local. Solo se usaron valores presentes en el documento o la instrucción.", "Complété par l'IA locale. Seules les valeurs présentes dans le document ou l'instruction ont été reprises.");
        Add("Import_SaveSource", "Quelldokument in der E-Akte ablegen", "File the source document in the case file", "Archivar el documento de origen en el expediente", "Classer le document source dans le dossier");
        Add("Import_Commit", "Fall anlegen", "Create case", "Crear caso", "Créer le dossier");
        Add("Import_Back", "Zurück", "Back", "Atrás", "Retour");
        Add("Import_FixAnswers", "Bitte die markierten Rückfragen korrigieren.", "Please correct the highlighted questions.", "Corrija las preguntas marcadas.", "Veuillez corriger les questions signalées.");
        Add("Import_MissingRequired", "Bitte die Pflichtangaben ergänzen.", "Please fill in the required details.", "Complete los datos obligatorios.", "Veuillez compléter les informations obligatoires.");
        // This is a partial-success text. The case exists, but filing the source document failed,
        // so it is worded differently from Import_Failed.
        Add("Import_SourceFailed", "Der Fall wurde angelegt, das Quelldokument konnte aber nicht in der E-Akte abgelegt werden.", "The case was created, but the source document could not be filed in the case file.", "Se creó el caso, pero el documento de origen no se pudo archivar en el expediente.", "Le dossier a été créé, mais le document source n'a pas pu être classé.");
        Add("Import_Created", "Fall angelegt.", "Case created.", "Caso creado.", "Dossier créé.");
    }
    #endregion
    #region Fahrtenbuch und Streckenskizze

    /// <summary>
    /// Registers the keys for a recorded trip, its route sketch and one editor confirmation. The
    /// sketch text says no map service is used.
    /// </summary>
    private static void RegisterTravel()
    {
        Add("Trip_Section", "Aufgezeichnete Fahrt", "Recorded trip", "Trayecto registrado", "Trajet enregistré");
        // This template has four slots. Trip_SummaryNoTimes keeps only the first two, so {2} and
        // {3} are the start and end times. For example, 12.5, x, 08:00 and 08:40 give "12.5 km · x
        // · 08:00–08:40".
        Add("Trip_Summary", "{0} km · {1} · {2}–{3}", "{0} km · {1} · {2}–{3}", "{0} km · {1} · {2}–{3}", "{0} km · {1} · {2}–{3}");
        Add("Trip_SummaryNoTimes", "{0} km · {1}", "{0} km · {1}", "{0} km · {1}", "{0} km · {1}");
        Add("Trip_Destination", "Ziel: {0}", "Destination: {0}", "Destino: {0}", "Destination : {0}");
        // {0} is a count of position fixes. For example, 240 gives "Route sketch from 240 position
        // fixes, without a map service".
        Add("Trip_RoutePoints", "Streckenskizze aus {0} Messpunkten, ohne Kartendienst", "Route sketch from {0} position fixes, without a map service", "Croquis de la ruta a partir de {0} puntos, sin servicio de mapas", "Croquis de l’itinéraire à partir de {0} points, sans service de cartographie");
        // This is the text for a trip that has no recorded route. It takes no values.
        Add("Trip_NoRoute", "Für diese Fahrt wurde keine Strecke aufgezeichnet.", "No route was recorded for this trip.", "No se registró ninguna ruta para este trayecto.", "Aucun itinéraire n’a été enregistré pour ce trajet.");
        // {0} is the distance shown in the badge. For example, 12.5 gives "Trip 12.5 km".
        Add("Trip_ListBadge", "Fahrt {0} km", "Trip {0} km", "Trayecto {0} km", "Trajet {0} km");
        // This key carries the Editor_ prefix but sits with the travel keys, because deleting a
        // time entry here also deletes the linked trip and its route.
        Add("Editor_ConfirmDeleteTimeWithTrip", "Diesen Zeiteintrag und die verknüpfte Fahrt samt Strecke löschen?", "Delete this time entry and the linked trip including its route?", "¿Eliminar esta entrada de tiempo y el trayecto vinculado con su ruta?", "Supprimer cette saisie de temps ainsi que le trajet lié et son itinéraire ?");
    }
    #endregion
    #region Updates

    /// <summary>
    /// Registers the keys for update notice, download and install, error outcomes and a manual
    /// check for updates.
    /// </summary>
    private static void RegisterUpdates()
    {
        // {0} is the offered version text, placed in the same spot in all four languages.
        Add("Update_Available", "Update auf Version {0} verfügbar", "Update to version {0} available", "Actualización a la versión {0} disponible", "Mise à jour vers la version {0} disponible");
        // HintRelaunch and HintManual differ only in the restart: the first says the app starts
        // again by itself, the second says the user has to start it again.
        Add("Update_HintRelaunch", "Focus Family wird für die Installation beendet und danach neu gestartet.", "Focus Family closes for the installation and starts again afterwards.", "Focus Family se cerrará para la instalación y se volverá a abrir después.", "Focus Family se ferme pour l'installation puis redémarre.");
        Add("Update_HintManual", "Focus Family wird für die Installation beendet und muss danach neu gestartet werden.", "Focus Family closes for the installation and has to be started again afterwards.", "Focus Family se cerrará para la instalación y habrá que volver a abrirla después.", "Focus Family se ferme pour l'installation et doit ensuite être relancée.");
        // These four buttons are short actions; Update_Retry pairs with the error messages below.
        Add("Update_Install", "Herunterladen und installieren", "Download and install", "Descargar e instalar", "Télécharger et installer");
        Add("Update_InstallNow", "Jetzt installieren", "Install now", "Instalar ahora", "Installer maintenant");
        Add("Update_Retry", "Erneut versuchen", "Try again", "Reintentar", "Réessayer");
        Add("Update_Later", "Später", "Later", "Más tarde", "Plus tard");
        Add("Update_Downloading", "Update wird heruntergeladen …", "Downloading update …", "Descargando la actualización …", "Téléchargement de la mise à jour …");
        // This is the network error text. It advises checking the connection and retrying.
        Add("Update_ErrorNetwork", "Das Update konnte nicht heruntergeladen werden. Die Verbindung prüfen und erneut versuchen.", "The update could not be downloaded. Check the connection and try again.", "No se pudo descargar la actualización. Compruebe la conexión e inténtelo de nuevo.", "La mise à jour n'a pas pu être téléchargée. Vérifiez la connexion et réessayez.");
        // The signature error states that the update was not installed. An update that cannot be
        // verified stops at this point.
        Add("Update_ErrorSignature", "Die Echtheit des Updates konnte nicht bestätigt werden. Es wurde nicht installiert.", "The authenticity of the update could not be confirmed. It was not installed.", "No se pudo confirmar la autenticidad de la actualización. No se ha instalado.", "L'authenticité de la mise à jour n'a pas pu être confirmée. Elle n'a pas été installée.");
        // The host name appears in all four texts, so changing it means editing each of them.
        Add("Update_ErrorNoKey", "Updates lassen sich in dieser Version nicht automatisch installieren. Das Installationspaket steht auf downloads.example bereit.", "Updates cannot be installed automatically in this version. The installer is available at downloads.example.", "En esta versión las actualizaciones no se pueden instalar automáticamente. El instalador está disponible en downloads.example.", "Dans cette version, les mises à jour ne peuvent pas être installées automatiquement. Le programme d'installation est disponible sur downloads.example.");
        // {0} is the location of the downloaded file. It is given so the user can start the
        // installer by hand.
        Add("Update_ErrorLaunch", "Das Installationsprogramm konnte nicht gestartet werden. Die heruntergeladene Datei liegt unter: {0}", "The installer could not be started. The downloaded file is located at: {0}", "No se pudo iniciar el instalador. El archivo descargado se encuentra en: {0}", "Le programme d'installation n'a pas pu être lancé. Le fichier téléchargé se trouve ici : {0}");
        // This is the title of the confirmation dialog. Update_ConfirmManual,
        // Update_ConfirmUnsaved and Update_ConfirmInstall provide its body texts and button.
        Add("Update_ConfirmTitle", "Update installieren?", "Install update?", "¿Instalar la actualización?", "Installer la mise à jour ?");
        Add("Update_ConfirmManual", "Die Installation öffnet sich in der Softwareverwaltung, Focus Family wird beendet. Nach der Installation die App neu starten.", "The installation opens in the software manager and Focus Family closes. Start the app again after the installation.", "La instalación se abrirá en el gestor de software y Focus Family se cerrará. Después de la instalación, vuelva a abrir la aplicación.", "L'installation s'ouvre dans le gestionnaire de logiciels et Focus Family se ferme. Relancez l'application après l'installation.");
        // This warns that closing for installation loses changes in open editing windows. The app
        // is not said to save them first.
        Add("Update_ConfirmUnsaved", "Es sind noch Bearbeitungsfenster mit möglicherweise ungespeicherten Änderungen geöffnet. Beim Beenden gehen diese Änderungen verloren.", "Editing windows with possibly unsaved changes are still open. These changes are lost when the app closes.", "Todavía hay ventanas de edición abiertas con cambios posiblemente sin guardar. Al cerrar la aplicación se perderán.", "Des fenêtres d'édition contenant peut-être des modifications non enregistrées sont encore ouvertes. Ces modifications seront perdues à la fermeture.");
        Add("Update_ConfirmInstall", "Beenden und installieren", "Close and install", "Cerrar e instalar", "Fermer et installer");
        // The manual check goes through Update_Checking and ends in either Update_UpToDate or
        // Update_CheckFailed.
        Add("Update_CheckNow", "Nach Updates suchen", "Check for updates", "Buscar actualizaciones", "Rechercher des mises à jour");
        Add("Update_Checking", "Suche nach Updates …", "Checking for updates …", "Buscando actualizaciones …", "Recherche de mises à jour …");
        Add("Update_UpToDate", "Focus Family ist auf dem neuesten Stand.", "Focus Family is up to date.", "Focus Family está actualizada.", "Focus Family est à jour.");
        // This is the failure text for the check itself. It is separate from the download and
        // install errors above.
        Add("Update_CheckFailed", "Die Suche nach Updates ist fehlgeschlagen. Später erneut versuchen.", "Checking for updates failed. Try again later.", "No se pudieron buscar actualizaciones. Inténtelo más tarde.", "La recherche de mises à jour a échoué. Réessayez plus tard.");
    }

    #endregion
}
