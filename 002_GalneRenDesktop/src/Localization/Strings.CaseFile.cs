/*
 * Fills the localized text table for the case-file tool with texts for the document list and its
 * search and sort controls, the record sheet and its export, template-based form filling, template
 * categories, kinds and statuses, the record-sheet field labels, and document type names. A single
 * private method does this only through Add calls. Entries whose names end in Format hold numbered
 * placeholders such as {0} and {1} for values supplied when the text is shown. Each of those
 * entries uses the same placeholders in all four languages.
 */
namespace GalneRen.Desktop.Localization;

// Texte des E-Akten-Werkzeugs: Sammelliste, Aktenblatt, Vorlagen-Ausfüllung,
// Akten-Tab der Fallansicht, Dokumenttyp-Anhänge und Metadatenliste des Blatts.
public static partial class Strings
{
    /// <summary>
    /// Each Add call passes the key first, then the German, English, Spanish and French wording.
    /// The four texts are told apart only by their position, so swapping two arguments files a text
    /// under the wrong language without any error. Keys are plain strings, so the Detail_ entries
    /// here belong to the same table as the CaseFile_ and DocTypeId_ entries.
    /// </summary>
    private static void RegisterCaseFile()
    {
        // The Detail_ prefix is part of the key. Callers have to use it exactly as written here,
        // even though the entry is registered next to the CaseFile_ texts.
        Add("Detail_CaseFile", "E-Akte", "Case file", "Expediente electrónico", "Dossier électronique");
        // This is the Linux counterpart of the Windows message below. It says imported documents
        // are kept without a searchable text index, so the wording describes a degraded mode
        // rather than an error.
        Add("Detail_OcrUnavailable", "Texterkennung (OCR) ist unter Linux nicht verfügbar. Importierte Dokumente werden ohne durchsuchbaren Textindex gespeichert.",
            "Text recognition (OCR) is not available on Linux. Imported documents are stored without a searchable text index.",
            "El reconocimiento de texto (OCR) no está disponible en Linux. Los documentos importados se guardan sin índice de texto.",
            "La reconnaissance de texte (OCR) n’est pas disponible sous Linux. Les documents importés sont enregistrés sans index de texte.");
        // The Windows settings path is written out separately in each language with arrow
        // separators. If those menu labels change, all four variants need the same update or they
        // will point users to different places.
        Add("Detail_OcrLanguageMissing", "Für die Texterkennung (OCR) fehlt unter Windows eine Erkennungssprache. Installieren Sie unter Einstellungen → Zeit und Sprache → Sprache und Region bei Ihrer Sprache (z. B. Deutsch) die Sprachfunktion „Optische Zeichenerkennung“ und starten Sie Focus Family neu. Bis dahin werden Dokumente ohne durchsuchbaren Text gespeichert.",
            "Text recognition (OCR) on Windows needs a recognition language. In Settings → Time & language → Language & region, install the “Optical character recognition” feature for your language (for example German) and restart Focus Family. Until then, documents are stored without searchable text.",
            "El reconocimiento de texto (OCR) en Windows necesita un idioma de reconocimiento. En Configuración → Hora e idioma → Idioma y región, instale para su idioma (por ejemplo, alemán) la característica «Reconocimiento óptico de caracteres» y reinicie Focus Family. Hasta entonces, los documentos se guardan sin texto buscable.",
            "La reconnaissance de texte (OCR) sous Windows nécessite une langue de reconnaissance. Dans Paramètres → Heure et langue → Langue et région, installez pour votre langue (par exemple l’allemand) la fonctionnalité « Reconnaissance optique de caractères », puis redémarrez Focus Family. En attendant, les documents sont enregistrés sans texte consultable.");

        Add("CaseFile_Section_Contracts", "Verträge & Einwilligungen", "Contracts & consents", "Contratos y consentimientos", "Contrats et consentements");
        Add("CaseFile_Section_Reports", "Berichte & Dokumentationen", "Reports & documentation", "Informes y documentación", "Rapports et documentation");
        Add("CaseFile_Section_Records", "Nachweise", "Records", "Justificantes", "Justificatifs");
        Add("CaseFile_Section_Imports", "Importe", "Imports", "Importaciones", "Imports");
        Add("CaseFile_Section_Notes", "Notizen", "Notes", "Notas", "Notes");
        Add("CaseFile_Section_Other", "Sonstiges", "Other", "Otros", "Autres");

        // The trailing ellipsis is part of the text in every language. A placeholder in the search
        // box therefore shows it without any extra formatting.
        Add("CaseFile_Search", "E-Akte durchsuchen …", "Search case file …", "Buscar en el expediente …", "Rechercher dans le dossier …");
        Add("CaseFile_SortLabel", "Sortieren nach", "Sort by", "Ordenar por", "Trier par");
        // The five sort option labels, from reference date to document type, are separate keys
        // from the record-sheet labels further down. So "Dokumenttyp" appears here and again as
        // CaseFile_Ev_DocumentType, and each copy can be reworded on its own.
        Add("CaseFile_SortReferenceDate", "Bezugsdatum", "Reference date", "Fecha de referencia", "Date de référence");
        Add("CaseFile_SortCreated", "Erstellt", "Created", "Creado", "Créé");
        Add("CaseFile_SortModified", "Geändert", "Modified", "Modificado", "Modifié");
        Add("CaseFile_SortName", "Name", "Name", "Nombre", "Nom");
        Add("CaseFile_SortDocumentType", "Dokumenttyp", "Document type", "Tipo de documento", "Type de document");
        // Takes one value in slot {0}, which follows the label in every language. For example,
        // formatting the German text with "12.03." gives "Bezugsdatum 12.03.".
        Add("CaseFile_ReferenceDateFormat", "Bezugsdatum {0}", "Reference date {0}", "Fecha de referencia {0}", "Date de référence {0}");

        // Needs two values separated by a middle dot, {0} first and {1} second. With "A" and "B"
        // the English text reads "Appointment A · B".
        Add("Detail_AppointmentLinkedFormat", "Termin {0} · {1}", "Appointment {0} · {1}", "Cita {0} · {1}", "Rendez-vous {0} · {1}");

        // Suchfeld der Dokumentationsgruppe.
        Add("Detail_DocumentationSearch", "Dokumentationen durchsuchen", "Search documentation", "Buscar documentación", "Rechercher dans la documentation");

        // Datum der Dokumentationseinträge samt Erfassungsdatum.
        Add("Detail_DocumentationDateFormat", "{0} · erfasst am {1}", "{0} · recorded on {1}", "{0} · registrado el {1}", "{0} · saisi le {1}");

        // Two different empty-list messages exist. This one states the case file has no documents
        // at all. The next one states that documents exist but none match the search text, so the
        // two conditions must not share a key.
        Add("CaseFile_Empty", "Die E-Akte ist noch leer.", "The case file is still empty.", "El expediente todavía está vacío.", "Le dossier est encore vide.");
        Add("CaseFile_NoMatches", "Keine Dokumente passen zur Suche.", "No documents match the search.", "Ningún documento coincide con la búsqueda.", "Aucun document ne correspond à la recherche.");
        Add("CaseFile_FillForm", "Formular ausfüllen", "Fill in form", "Rellenar formulario", "Remplir un formulaire");
        Add("CaseFile_FillUnavailable", "Formulare können in dieser Umgebung nicht ausgefüllt werden.", "Forms cannot be filled in this environment.", "No se pueden rellenar formularios en este entorno.", "Les formulaires ne peuvent pas être remplis dans cet environnement.");
        // The single placeholder sits inside language-specific quotation marks: German „“, English
        // “”, Spanish «» and French « » with spaces. A value passed in should therefore not bring
        // its own quotes.
        Add("CaseFile_ConfirmDeleteFormat", "„{0}“ endgültig aus der E-Akte löschen?", "Delete “{0}” permanently from the case file?", "¿Eliminar «{0}» definitivamente del expediente?", "Supprimer définitivement « {0} » du dossier ?");
        Add("CaseFile_Rename", "Umbenennen", "Rename", "Renombrar", "Renommer");
        // All four variants tell the user that an empty entry falls back to the original title.
        // Handling of empty input and this wording have to stay in agreement.
        Add("CaseFile_RenamePrompt", "Neue Bezeichnung für das Dokument (leer = ursprünglicher Titel)",
            "New name for the document (empty = original title)",
            "Nuevo nombre del documento (vacío = título original)",
            "Nouveau nom du document (vide = titre d'origine)");

        // CaseFile_Evidence and CaseFile_EvidenceTitle carry identical texts in all four
        // languages. Keeping them as two keys lets a button label and a title change
        // independently.
        Add("CaseFile_Evidence", "Aktenblatt", "Record sheet", "Hoja de expediente", "Fiche de dossier");
        Add("CaseFile_EvidenceTitle", "Aktenblatt", "Record sheet", "Hoja de expediente", "Fiche de dossier");
        Add("CaseFile_EvidencePdf", "Aktenblatt als PDF", "Record sheet as PDF", "Hoja de expediente como PDF", "Fiche de dossier en PDF");
        Add("CaseFile_EvidenceCopy", "Text kopieren", "Copy text", "Copiar texto", "Copier le texte");
        Add("CaseFile_EvidenceCopied", "Das Aktenblatt wurde in die Zwischenablage kopiert.",
            "The record sheet was copied to the clipboard.", "La hoja de expediente se copió al portapapeles.", "La fiche de dossier a été copiée dans le presse-papiers.");
        // One value follows the colon. The French variant puts a space before the colon, as French
        // typography requires, so the text is not identical apart from the words.
        Add("CaseFile_EvidenceSavedFormat", "Aktenblatt gespeichert: {0}", "Record sheet saved: {0}", "Hoja de expediente guardada: {0}", "Fiche de dossier enregistrée : {0}");
        Add("CaseFile_Signed", "Unterschrieben", "Signed", "Firmado", "Signé");
        // A single count fills {0}, and the plural is written as "(en)" or "(s)" so one text
        // covers any number. A count of 2 gives "2 Unterschrift(en)" in German and "2
        // signature(s)" in English.
        Add("CaseFile_SignaturesFormat", "{0} Unterschrift(en)", "{0} signature(s)", "{0} firma(s)", "{0} signature(s)");
        // {0} is followed by {1} inside parentheses after a literal "v". Formatting with "Consent"
        // and 3 yields "Template: Consent (v3)" in English, so the second value should be the bare
        // version without its own "v".
        Add("CaseFile_TemplateFormat", "Vorlage: {0} (v{1})", "Template: {0} (v{1})", "Plantilla: {0} (v{1})", "Modèle : {0} (v{1})");

        // The message tells users that templates come from an admin panel and are synchronized
        // automatically. It is shown as guidance only and gives no action inside this tool.
        Add("CaseFile_NoTemplates", "Es sind keine Vorlagen des Trägers verfügbar. Vorlagen werden im Admin-Panel hinterlegt und automatisch synchronisiert.",
            "No organization templates are available. Templates are managed in the admin panel and synchronized automatically.",
            "No hay plantillas de la organización disponibles. Las plantillas se gestionan en el panel de administración y se sincronizan automáticamente.",
            "Aucun modèle de l'organisation n'est disponible. Les modèles sont gérés dans le panneau d'administration et synchronisés automatiquement.");
        // The wording commits to two rules: signed documents cannot be edited, and filling a form
        // again creates a new instance. The label quoted inside it must stay in step with the
        // CaseFile_FillForm text on every change.
        Add("CaseFile_LockedHint", "Unterschriebene Dokumente sind unveränderlich – „Formular ausfüllen“ erzeugt eine neue Instanz.",
            "Signed documents are immutable – “Fill in form” creates a new instance.",
            "Los documentos firmados son inmutables: «Rellenar formulario» crea una nueva instancia.",
            "Les documents signés sont immuables – « Remplir un formulaire » crée une nouvelle instance.");
        Add("CaseFile_TabHint", "Alle Dokumente des Falls mit Nachweis, Vorlagen und Unterschriften.",
            "Every document of this case with evidence, templates and signatures.",
            "Todos los documentos del caso con comprobante, plantillas y firmas.",
            "Tous les documents du dossier avec justificatif, modèles et signatures.");
        Add("CaseFile_MoreActions", "Weitere Aktionen", "More actions", "Más acciones", "Autres actions");
        // This text states that earlier signatures were discarded after a content change and must
        // be collected again. It informs the user after the fact and asks for no confirmation.
        Add("CaseFile_SignaturesDropped", "Der Inhalt hat sich geändert. Bereits erfasste Unterschriften wurden verworfen und müssen neu eingeholt werden.",
            "The content changed. Signatures captured earlier were discarded and have to be collected again.",
            "El contenido ha cambiado. Las firmas ya capturadas se han descartado y deben recogerse de nuevo.",
            "Le contenu a changé. Les signatures déjà recueillies ont été supprimées et doivent être recueillies à nouveau.");
        // The text says filing stays impossible until the template's form fields load completely.
        // It matches the case where the fields could not be read, not a general save failure,
        // which has its own CaseFile_Fill_Failed text.
        Add("CaseFile_SchemaFailed", "Die Formularfelder dieser Vorlage konnten nicht geladen werden. Ablegen ist erst möglich, wenn die Vorlage vollständig vorliegt.",
            "The form fields of this template could not be loaded. Filing is only possible once the template is fully available.",
            "No se han podido cargar los campos del formulario de esta plantilla. Solo se puede archivar cuando la plantilla está completa.",
            "Les champs du formulaire de ce modèle n'ont pas pu être chargés. Le classement n'est possible qu'une fois le modèle entièrement disponible.");
        Add("CaseFile_Fields", "Formularfelder", "Form fields", "Campos del formulario", "Champs du formulaire");
        // The hint says defaults come from the template and that every field can be overridden. It
        // pairs with the CaseFile_Fields heading above it.
        Add("CaseFile_FieldsHint", "Die Vorbelegung stammt aus der Vorlage. Jedes Feld lässt sich hier überschreiben.",
            "Defaults come from the template. You can override every field here.",
            "Los valores previos vienen de la plantilla. Puede sobrescribir cada campo aquí.",
            "Les valeurs par défaut proviennent du modèle. Vous pouvez remplacer chaque champ ici.");
        Add("CaseFile_FieldChecked", "Angekreuzt", "Checked", "Marcado", "Coché");
        // This is an alternative signing hint for templates that bring their own signature fields.
        // It says signatures go straight into the form rather than anywhere else.
        Add("CaseFile_SignInFormHint", "Diese Vorlage hat eigene Unterschriftsfelder. Die Unterschriften werden direkt im Formular platziert.",
            "This template has its own signature fields. Signatures are placed directly in the form.",
            "Esta plantilla tiene sus propios campos de firma. Las firmas se colocan directamente en el formulario.",
            "Ce modèle possède ses propres champs de signature. Les signatures sont placées directement dans le formulaire.");

        Add("CaseFile_Fill_Title", "Formular ausfüllen", "Fill in form", "Rellenar formulario", "Remplir un formulaire");
        // The introduction describes the whole filling flow in one sentence: pick a template, fill
        // it with case data, optionally collect signatures from the practitioner and guardians,
        // and file the result as a new document.
        Add("CaseFile_Fill_Intro", "Eine Vorlage des Trägers wählen. Sie wird mit den Falldaten befüllt, kann von Fachkraft und Sorgeberechtigten unterschrieben werden und landet als neues Dokument in der E-Akte.",
            "Choose an organization template. It is filled with case data, can be signed by the practitioner and guardians and is filed as a new document in the case file.",
            "Elija una plantilla de la organización. Se rellena con los datos del caso, puede ser firmada por el profesional y los tutores y se archiva como nuevo documento en el expediente.",
            "Choisissez un modèle de l'organisation. Il est rempli avec les données du dossier, peut être signé par l'intervenant et les responsables légaux et est classé comme nouveau document dans le dossier.");
        Add("CaseFile_Fill_Template", "Vorlage", "Template", "Plantilla", "Modèle");
        Add("CaseFile_Fill_DisplayName", "Bezeichnung in der E-Akte", "Name in the case file", "Nombre en el expediente", "Nom dans le dossier");
        Add("CaseFile_Fill_Preview", "Vorschau", "Preview", "Vista previa", "Aperçu");
        Add("CaseFile_Fill_Save", "In E-Akte ablegen", "File in case file", "Archivar en el expediente", "Classer dans le dossier");
        Add("CaseFile_Fill_Saved", "Das Dokument wurde in der E-Akte abgelegt.", "The document was filed in the case file.", "El documento se archivó en el expediente.", "Le document a été classé dans le dossier.");
        Add("CaseFile_Fill_Failed", "Das Formular konnte nicht erzeugt werden.", "The form could not be generated.", "No se pudo generar el formulario.", "Le formulaire n'a pas pu être généré.");
        // These two validation messages cover a missing template and a missing name. They
        // correspond to the two inputs labeled CaseFile_Fill_Template and
        // CaseFile_Fill_DisplayName.
        Add("CaseFile_Fill_TemplateRequired", "Bitte eine Vorlage auswählen.", "Please select a template.", "Seleccione una plantilla.", "Veuillez sélectionner un modèle.");
        Add("CaseFile_Fill_NameRequired", "Bitte eine Bezeichnung eingeben.", "Please enter a name.", "Introduzca un nombre.", "Veuillez saisir un nom.");

        // Vorlagenkategorien und -arten.
        Add("CaseFile_Category_consent", "Einwilligung", "Consent", "Consentimiento", "Consentement");
        // The category key suffixes are lowercase (consent, contract, report, form, other), unlike
        // the PascalCase Kind_ and Status_ suffixes. Any key built from a category value has to
        // reproduce exactly this spelling.
        Add("CaseFile_Category_contract", "Vertrag", "Contract", "Contrato", "Contrat");
        Add("CaseFile_Category_report", "Bericht", "Report", "Informe", "Rapport");
        Add("CaseFile_Category_form", "Formular", "Form", "Formulario", "Formulaire");
        Add("CaseFile_Category_other", "Sonstiges", "Other", "Otros", "Autre");
        // Kind_ covers two template formats, DOCX and PDF form. Status_ covers three stages, and
        // Final is worded "Abgeschlossen" in German.
        Add("CaseFile_Kind_Docx", "DOCX-Vorlage", "DOCX template", "Plantilla DOCX", "Modèle DOCX");
        Add("CaseFile_Kind_PdfForm", "PDF-Formular", "PDF form", "Formulario PDF", "Formulaire PDF");
        Add("CaseFile_Status_Draft", "Entwurf", "Draft", "Borrador", "Brouillon");
        Add("CaseFile_Status_Reviewed", "Geprüft", "Reviewed", "Revisado", "Vérifié");
        Add("CaseFile_Status_Final", "Abgeschlossen", "Final", "Finalizado", "Finalisé");

        // Metadatenliste des Aktenblatts.
        Add("CaseFile_Ev_Document", "Dokument", "Document", "Documento", "Document");
        // From here to CaseFile_Ev_No, each entry is a row label or group heading of the record
        // sheet's metadata list. Some of them repeat texts from the sort and section labels above
        // but remain separate keys.
        Add("CaseFile_Ev_DisplayName", "Bezeichnung", "Name", "Nombre", "Nom");
        Add("CaseFile_Ev_OriginalTitle", "Ursprünglicher Titel", "Original title", "Título original", "Titre d'origine");
        Add("CaseFile_Ev_Section", "Bereich der E-Akte", "Case file section", "Sección del expediente", "Section du dossier");
        Add("CaseFile_Ev_DocumentType", "Dokumenttyp", "Document type", "Tipo de documento", "Type de document");
        Add("CaseFile_Ev_Status", "Status", "Status", "Estado", "Statut");
        Add("CaseFile_Ev_Version", "Version", "Version", "Versión", "Version");
        Add("CaseFile_Ev_CreatedAt", "Angelegt am", "Created at", "Creado el", "Créé le");
        Add("CaseFile_Ev_GeneratedAt", "Erzeugt am", "Generated at", "Generado el", "Généré le");
        Add("CaseFile_Ev_UpdatedAt", "Zuletzt geändert", "Last changed", "Última modificación", "Dernière modification");
        Add("CaseFile_Ev_Author", "Erstellt von", "Created by", "Creado por", "Créé par");
        // CaseFile_Ev_AuthorUserId here and CaseFile_Ev_SignerUserId further down share the text
        // "Benutzer-ID". One labels the author, the other a signer, so they stay separate.
        Add("CaseFile_Ev_AuthorUserId", "Benutzer-ID", "User id", "ID de usuario", "ID utilisateur");
        Add("CaseFile_Ev_DocumentId", "Dokument-ID", "Document id", "ID del documento", "ID du document");
        Add("CaseFile_Ev_CaseId", "Fall-ID", "Case id", "ID del caso", "ID du dossier");
        // CaseFile_Ev_TemplateSection and CaseFile_Ev_TemplateName have the same text in every
        // language. The next line therefore shows the same word as this one unless either is
        // reworded.
        Add("CaseFile_Ev_TemplateSection", "Vorlage", "Template", "Plantilla", "Modèle");
        Add("CaseFile_Ev_TemplateName", "Vorlage", "Template", "Plantilla", "Modèle");
        Add("CaseFile_Ev_TemplateVersion", "Vorlagenversion", "Template version", "Versión de la plantilla", "Version du modèle");
        Add("CaseFile_Ev_TemplateKind", "Vorlagenart", "Template kind", "Tipo de plantilla", "Type de modèle");
        Add("CaseFile_Ev_TemplateCategory", "Kategorie", "Category", "Categoría", "Catégorie");
        Add("CaseFile_Ev_TemplateId", "Vorlagen-ID", "Template id", "ID de la plantilla", "ID du modèle");
        Add("CaseFile_Ev_FilledAt", "Ausgefüllt am", "Filled at", "Rellenado el", "Rempli le");
        Add("CaseFile_Ev_Files", "Dateien", "Files", "Archivos", "Fichiers");
        Add("CaseFile_Ev_FileName", "Dateiname", "File name", "Nombre de archivo", "Nom du fichier");
        Add("CaseFile_Ev_FileSize", "Größe", "Size", "Tamaño", "Taille");
        // The SHA-256 label is identical in all four languages. The signature checksum label below
        // adds a translated word in front of the same algorithm name.
        Add("CaseFile_Ev_FileSha256", "SHA-256", "SHA-256", "SHA-256", "SHA-256");
        Add("CaseFile_Ev_FileFormat", "Format", "Format", "Formato", "Format");
        Add("CaseFile_Ev_Signatures", "Unterschriften", "Signatures", "Firmas", "Signatures");
        Add("CaseFile_Ev_SignerName", "Name", "Name", "Nombre", "Nom");
        Add("CaseFile_Ev_SignerRole", "Rolle", "Role", "Rol", "Rôle");
        Add("CaseFile_Ev_SignedAt", "Unterschrieben am", "Signed at", "Firmado el", "Signé le");
        Add("CaseFile_Ev_SignatureSha256", "Prüfsumme (SHA-256)", "Checksum (SHA-256)", "Suma de comprobación (SHA-256)", "Somme de contrôle (SHA-256)");
        Add("CaseFile_Ev_SignerUserId", "Benutzer-ID", "User id", "ID de usuario", "ID utilisateur");
        Add("CaseFile_Ev_SignerDevice", "Gerät", "Device", "Dispositivo", "Appareil");
        Add("CaseFile_Ev_Consent", "Einwilligungstext", "Consent text", "Texto de consentimiento", "Texte de consentement");
        Add("CaseFile_Ev_NoSignatures", "Keine Unterschriften", "No signatures", "Sin firmas", "Aucune signature");
        Add("CaseFile_Ev_Flags", "Merkmale", "Attributes", "Atributos", "Attributs");
        Add("CaseFile_Ev_Pseudonymized", "Pseudonymisiert", "Pseudonymized", "Seudonimizado", "Pseudonymisé");
        Add("CaseFile_Ev_Encrypted", "Verschlüsselt", "Encrypted", "Cifrado", "Chiffré");
        Add("CaseFile_Ev_Locked", "Unveränderlich", "Immutable", "Inmutable", "Immuable");
        // The Yes and No labels are filled in for the Pseudonymized, Encrypted and Locked
        // attributes. In Spanish "No" has the same spelling as in English.
        Add("CaseFile_Ev_Yes", "Ja", "Yes", "Sí", "Oui");
        Add("CaseFile_Ev_No", "Nein", "No", "No", "Non");

        // Fachliche Dokumenttyp-Anhänge (Wire-Zeichenfolgen der Vorlagenverwaltung).
        Add("DocTypeId_CaseProgressNote", "Verlaufsdokumentation", "Case progress note", "Nota de evolución", "Note d'évolution");
        // The DocTypeId_ entries give readable names for document types. Every one of them carries
        // all four translations.
        Add("DocTypeId_ContactNote", "Gesprächsnotiz", "Contact note", "Nota de contacto", "Note de contact");
        Add("DocTypeId_PhoneNote", "Telefonnotiz", "Phone note", "Nota telefónica", "Note téléphonique");
        Add("DocTypeId_AssistedContactReport", "Umgangsbericht", "Supervised contact report", "Informe de contacto supervisado", "Rapport de visite accompagnée");
        Add("DocTypeId_AssistedContactShortReport", "Umgangskurzbericht", "Supervised contact short report", "Informe breve de contacto supervisado", "Rapport bref de visite accompagnée");
        Add("DocTypeId_AssistedContactCancellation", "Umgangsabsage", "Supervised contact cancellation", "Cancelación de contacto supervisado", "Annulation de visite accompagnée");
        Add("DocTypeId_ProgressReport", "Fortschreibungsbericht", "Progress report", "Informe de seguimiento", "Rapport d'avancement");
        Add("DocTypeId_DevelopmentReport", "Entwicklungsbericht", "Development report", "Informe de desarrollo", "Rapport de développement");
        Add("DocTypeId_StatusReport", "Sachstandsbericht", "Status report", "Informe de situación", "Rapport de situation");
        Add("DocTypeId_FinalReport", "Abschlussbericht", "Final report", "Informe final", "Rapport final");
        Add("DocTypeId_CaseHandover", "Fallübergabe", "Case handover", "Traspaso del caso", "Transmission du dossier");
        Add("DocTypeId_CaseOverview", "Fallübersicht", "Case overview", "Resumen del caso", "Aperçu du dossier");
        Add("DocTypeId_CaseTimeline", "Fallchronologie", "Case timeline", "Cronología del caso", "Chronologie du dossier");
        Add("DocTypeId_GoalAgreement", "Zielvereinbarung", "Goal agreement", "Acuerdo de objetivos", "Convention d'objectifs");
        Add("DocTypeId_IncidentReport", "Vorfallmeldung", "Incident report", "Informe de incidente", "Rapport d'incident");
        // The legal reference "§ 8a" is kept unchanged in every language, while the surrounding
        // words are translated.
        Add("DocTypeId_ChildProtectionAssessment", "Kinderschutz-Einschätzung (§ 8a)", "Child protection assessment (§ 8a)", "Valoración de protección infantil (§ 8a)", "Évaluation de protection de l'enfance (§ 8a)");
        Add("DocTypeId_ServiceHours", "Fachleistungsstunden", "Service hours", "Horas de prestación", "Heures de prestation");
        Add("DocTypeId_ServiceRecord", "Leistungsnachweis", "Service record", "Justificante de prestación", "Justificatif de prestation");
        Add("DocTypeId_ActivityRecord", "Tätigkeitsnachweis", "Activity report", "Justificante de actividad", "Justificatif d'activité");
        Add("DocTypeId_MileageReport", "Kilometerliste", "Mileage log", "Registro de kilometraje", "Relevé kilométrique");
        Add("DocTypeId_FamilySummary", "Familienübersicht", "Family summary", "Resumen familiar", "Synthèse familiale");
        Add("DocTypeId_FreeText", "Freitext", "Free text", "Texto libre", "Texte libre");
        // The record sheet appears again as a document type, with the same four texts as
        // CaseFile_Evidence, under its own key.
        Add("DocTypeId_CaseFileEvidence", "Aktenblatt", "Record sheet", "Hoja de expediente", "Fiche de dossier");
        Add("DocTypeId_Imported", "Importiertes Dokument", "Imported document", "Documento importado", "Document importé");
        // Documentation is the last registered entry. Its German, English and French texts are
        // spelled identically, and only the Spanish one differs.
        Add("DocTypeId_Documentation", "Dokumentation", "Documentation", "Documentación", "Documentation");
    }
}
