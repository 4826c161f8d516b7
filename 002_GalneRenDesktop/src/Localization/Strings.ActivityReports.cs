/*
 * Fills the localisation table with texts for time entries, signature capture, document
 * signatures, activity reports, invoice drafts, goals, checkpoints, the roadmap, caseworker
 * fields, read-only banners and sync conflicts. One private method makes a flat run of Add calls.
 * Every call passes a key followed by four texts, always in the order German, English, Spanish,
 * French. Texts containing {0} or {1} are composite format strings whose arguments come from the
 * caller, so every translation of one key must keep the same placeholders. Several keys form
 * numbered series that share a prefix and count up from 0.
 */
namespace GalneRen.Desktop.Localization;

/// <summary>
/// Schlüssel→Text-Tabelle der Desktop-Oberfläche (Deutsch, Englisch,
/// Spanisch, Französisch).
/// </summary>
public static partial class Strings
{
    /// <summary>
    /// Only adds entries through Add; nothing here reads, formats or returns a text. Add takes its
    /// arguments by position, so the order key, German, English, Spanish, French must hold for
    /// every call. All five arguments are strings, so the compiler cannot catch a swapped pair, and
    /// the wrong language would show up in that slot.
    /// </summary>
    private static void RegisterActivityReports()
    {
        // ---- Tätigkeitsnachweis -------------------------------------------
        Add("Time_SegmentOverview", "Übersicht", "Overview", "Resumen", "Aperçu");
        Add("Time_SegmentEntries", "Einträge", "Entries", "Entradas", "Saisies");
        // Spanish and French render "report" here as Justificantes and Justificatifs, the same
        // nouns the Report_ keys use further down. This keeps one term between the segment tab and
        // the report screens.
        Add("Time_SegmentReports", "Nachweise", "Reports", "Justificantes", "Justificatifs");

        Add("Time_EntriesEmpty", "Keine Zeiteinträge im Zeitraum.",
            "No time entries in this period.", "No hay entradas de tiempo en este periodo.", "Aucune saisie de temps sur cette période.");
        Add("Time_EntriesHint", "Klick öffnet den Eintrag.",
            "Click opens the entry.", "Un clic abre la entrada.", "Un clic ouvre la saisie.");
        // The label text fixes the span at 90 days in all four languages. If the period shown
        // alongside it changes, the number has to change in each translation, because nothing ties
        // the text to a value.
        Add("Time_EntriesRange", "Letzte 90 Tage",
            "Last 90 days", "Últimos 90 días", "90 derniers jours");
        Add("Time_Locked", "Abgeschlossen", "Closed", "Cerrado", "Clôturé");
        // By its wording, {0} takes a date and {1} takes a name. The placeholders appear in the
        // same order in all four languages. Composite formatting would still allow a translation
        // to reorder them if its grammar needed it.
        Add("Time_LockedBanner",
            "Abgeschlossen am {0} durch {1}. Dieser Eintrag kann nicht mehr geändert werden.",
            "Closed on {0} by {1}. This entry can no longer be changed.",
            "Cerrado el {0} por {1}. Esta entrada ya no se puede modificar.",
            "Clôturé le {0} par {1}. Cette saisie ne peut plus être modifiée.");
        // A bare noun with no placeholder. Each language uses a department or role word for it,
        // not a personal form.
        Add("Time_LockedUnknown", "Leitung", "Management", "Dirección", "Direction");

        // Tells the user that an entry for the same appointment arrived by synchronisation and
        // points them to the existing one. It names no entry and takes no format arguments.
        Add("Editor_ErrEntryArrivedMeanwhile",
            "Für diesen Termin wurde inzwischen ein Zeiteintrag synchronisiert. Bitte diesen Entwurf schließen und den vorhandenen Eintrag öffnen.",
            "A time entry for this appointment was synchronised in the meantime. Please close this draft and open the existing entry.",
            "Mientras tanto se sincronizó una entrada de tiempo para esta cita. Cierre este borrador y abra la entrada existente.",
            "Une saisie de temps pour ce rendez-vous a été synchronisée entre-temps. Veuillez fermer ce brouillon et ouvrir la saisie existante.");
        // French texts in this table put a space before ? and : (for example "Supprimer cet
        // objectif ?" and "Enregistré : {0}"), following French typography. New French texts
        // should follow the same spacing.
        Add("Editor_ConfirmDeleteTime",
            "Diesen Zeiteintrag wirklich löschen?",
            "Delete this time entry?", "¿Eliminar esta entrada de tiempo?", "Supprimer cette saisie de temps ?");

        Add("Contact_Mode", "Kontaktart", "Contact mode", "Tipo de contacto", "Type de contact");
        // Numbered series with only 0, 1 and 2 registered, so a key built from any other number
        // has no entry among these registrations. Contact_Mode above is the field label;
        // Report_ColContact further down is a separate, shorter column label for the same idea.
        Add("ContactMode_0", "Nicht festgelegt", "Unspecified", "Sin especificar", "Non précisé");
        Add("ContactMode_1", "Klientenkontakt", "Client contact", "Contacto con el cliente", "Contact client");
        Add("ContactMode_2", "Indirekt", "Indirect", "Indirecto", "Indirect");

        Add("Activity_Description", "Tätigkeit (Nachweis)", "Activity (report)", "Actividad (justificante)", "Activité (justificatif)");
        Add("Activity_ChoosePhrase", "Formulierung wählen", "Choose wording", "Elegir formulación", "Choisir une formulation");
        // Same texts as Activity_ChoosePhrase in all four languages. Keeping two keys lets the
        // button wording and the picker title be reworded independently.
        Add("Phrase_PickTitle", "Formulierung wählen", "Choose wording", "Elegir formulación", "Choisir une formulation");
        Add("Phrase_Search", "Suchen …", "Search …", "Buscar …", "Rechercher …");
        Add("Phrase_Insert", "Übernehmen", "Apply", "Aplicar", "Appliquer");
        // By its wording, {0} is a count. The French "(s)" covers both singular and plural in one
        // text, while the Spanish plural "seleccionadas" reads correctly only for counts other
        // than one.
        Add("Phrase_Selected", "{0} ausgewählt", "{0} selected", "{0} seleccionadas", "{0} sélectionnée(s)");
        Add("Phrase_Templates", "Textbausteine", "Text snippets", "Fragmentos de texto", "Blocs de texte");
        // Heading for wordings that sit outside any group, as opposed to the Phrase_Templates
        // group heading just above.
        Add("Phrase_Ungrouped", "Weitere Formulierungen", "More wordings", "Otras formulaciones", "Autres formulations");
        Add("Phrase_Empty", "Keine Formulierungen gefunden.", "No wordings found.", "No se encontraron formulaciones.", "Aucune formulation trouvée.");

        Add("Signature_Section", "Unterschrift", "Signature", "Firma", "Signature");
        // Numbered series 0 to 2 for not signed, signed and declined. Signature_Decline below has
        // its own key. Its Spanish adjective is feminine, agreeing with "firma", while the state
        // label uses the masculine form, so the two keys cannot share one text.
        Add("Signature_State_0", "Nicht unterzeichnet", "Not signed", "Sin firmar", "Non signé");
        Add("Signature_State_1", "Unterzeichnet", "Signed", "Firmado", "Signé");
        Add("Signature_State_2", "Verweigert", "Declined", "Rechazado", "Refusé");
        Add("Signature_Collect", "Unterschrift einholen", "Collect signature", "Obtener firma", "Recueillir la signature");
        Add("Signature_Decline", "Verweigert", "Declined", "Rechazada", "Refusée");
        Add("Signature_Reset", "Zurücksetzen", "Reset", "Restablecer", "Réinitialiser");
        // Here {0} is the signer's name and {1} the date. This is the reverse of
        // Time_LockedBanner, where {0} is the date and {1} the name. Arguments passed in the wrong
        // order would read plausibly but be wrong.
        Add("Signature_SignedBy", "Unterzeichnet von {0} am {1}", "Signed by {0} on {1}",
            "Firmado por {0} el {1}", "Signé par {0} le {1}");
        Add("Signature_SaveFirst", "Bitte zuerst speichern.", "Please save first.",
            "Guarde primero, por favor.", "Veuillez d'abord enregistrer.");
        // The text limits signatures to entries linked to a case. It carries no placeholder, so
        // the message cannot name the entry concerned.
        Add("Signature_CaseRequired",
            "Unterschriften sind nur für fallbezogene Einträge möglich.",
            "Signatures are only available for case-related entries.",
            "Las firmas solo son posibles para entradas relacionadas con un caso.",
            "Les signatures ne sont possibles que pour les saisies liées à un cas.");

        Add("Signature_WindowTitle", "Unterschrift einholen", "Collect signature", "Obtener firma", "Recueillir la signature");
        Add("Signature_Summary", "Zusammenfassung", "Summary", "Resumen", "Résumé");
        // Field label for the signer's name. Signature_ErrName is the matching validation text for
        // the same field.
        Add("Signature_SignerName", "Name der unterzeichnenden Person", "Name of the signer", "Nombre de la persona que firma", "Nom du signataire");
        Add("Signature_SignerRole", "Rolle", "Role", "Rol", "Rôle");
        // Fallback text for the role choice. It shares its German, English and Spanish wording
        // with ContactMode_0 but is a separate key, so either can change alone.
        Add("Signature_NoRole", "Keine Angabe", "Not specified", "Sin especificar", "Non précisé");
        Add("Signature_PadHint", "Bitte hier unterschreiben", "Please sign here", "Firme aquí, por favor", "Veuillez signer ici");
        Add("Signature_Clear", "Löschen", "Clear", "Borrar", "Effacer");
        Add("Signature_Sign", "Unterschreiben", "Sign", "Firmar", "Signer");
        Add("Signature_ErrName", "Bitte den Namen der unterzeichnenden Person angeben.",
            "Please enter the signer's name.", "Introduzca el nombre de la persona que firma.", "Veuillez saisir le nom du signataire.");
        // Validation text for an empty signature pad, separate from the missing-name message just
        // above.
        Add("Signature_ErrEmpty", "Bitte zuerst unterschreiben.", "Please sign first.", "Firme primero, por favor.", "Veuillez d'abord signer.");

        // Tells the signer the recorded work changed while the dialog was open and asks them to
        // review the summary again. It takes no arguments, so it does not say which details
        // changed.
        Add("Signature_ErrSummaryChanged",
            "Die erfassten Leistungen haben sich geändert, während dieser Dialog offen war. Bitte die Zusammenfassung erneut prüfen und dann unterschreiben.",
            "The recorded work changed while this dialog was open. Please review the summary again before signing.",
            "Las prestaciones registradas cambiaron mientras este diálogo estaba abierto. Revise el resumen antes de firmar.",
            "Les prestations enregistrées ont changé pendant que cette boîte de dialogue était ouverte. Veuillez revérifier le résumé avant de signer.");
        Add("Signature_ErrNoEntries",
            "Für diesen Termin gibt es noch keine Zeiteinträge.",
            "There are no time entries for this appointment yet.",
            "Todavía no hay entradas de tiempo para esta cita.",
            "Il n'y a pas encore de saisies de temps pour ce rendez-vous.");
        // Consent sentence for a time-entry signature. It refers to the summary "above", so it
        // reads correctly only when placed below that summary. DocSig_Consent is the matching
        // sentence for document signatures.
        Add("Signature_Consent", "Mit der Unterschrift wird die oben zusammengefasste Leistung bestätigt.",
            "The signature confirms the service summarised above.",
            "Con la firma se confirma la prestación resumida arriba.",
            "La signature confirme la prestation résumée ci-dessus.");

        // ---- Unterschriften im Dokumenten-PDF / -DOCX --------------------
        Add("DocSig_Section", "Unterschriften", "Signatures", "Firmas", "Signatures");
        // The hint names PDF and DOCX and says signatures are stored with the document in the
        // library. If the export formats or the storage place change, all four translations of
        // this text must change too.
        Add("DocSig_Hint", "Optional: Unterschriften werden als Bild in PDF und DOCX eingefügt und mit dem Dokument in der Bibliothek gespeichert.",
            "Optional: signatures are embedded as images in PDF and DOCX and stored with the document in the library.",
            "Opcional: las firmas se insertan como imagen en PDF y DOCX y se guardan con el documento en la biblioteca.",
            "Facultatif : les signatures sont insérées sous forme d'image dans le PDF et le DOCX et enregistrées avec le document dans la bibliothèque.");
        Add("DocSig_None", "Noch keine Unterschriften erfasst.", "No signatures captured yet.",
            "Aún no se han registrado firmas.", "Aucune signature enregistrée pour le moment.");
        Add("DocSig_SignPractitioner", "Fachkraft unterschreiben", "Sign as practitioner",
            "Firmar como profesional", "Signer (professionnel·le)");
        // The colon in the German and the middle dot in the French belong to gender-inclusive
        // spellings, not separators. Any code splitting these texts on ":" or "·" would break
        // them.
        Add("DocSig_AddGuardian", "Sorgeberechtigte:n hinzufügen", "Add guardian",
            "Añadir tutor/a legal", "Ajouter un·e responsable légal·e");
        Add("DocSig_Remove", "Entfernen", "Remove", "Quitar", "Retirer");
        Add("DocSig_Title", "Dokument unterschreiben", "Sign document",
            "Firmar documento", "Signer le document");
        Add("DocSig_Document", "Dokument", "Document", "Documento", "Document");
        Add("DocSig_Consent", "Mit der Unterschrift wird der Inhalt des oben genannten Dokuments zur Kenntnis genommen und bestätigt.",
            "The signature acknowledges and confirms the content of the document named above.",
            "Con la firma se toma conocimiento y se confirma el contenido del documento indicado arriba.",
            "La signature atteste la prise de connaissance et la confirmation du contenu du document mentionné ci-dessus.");
        // Numbered series 0 to 2 for practitioner, guardian and other person. As with the other
        // series, only these three suffixes are registered.
        Add("DocSig_Role_0", "Fachkraft", "Practitioner", "Profesional", "Professionnel·le");
        Add("DocSig_Role_1", "Sorgeberechtigte:r", "Guardian", "Tutor/a legal", "Responsable légal·e");
        Add("DocSig_Role_2", "Weitere Person", "Other person", "Otra persona", "Autre personne");

        Add("Report_Scope", "Nachweis für", "Report for", "Justificante para", "Justificatif pour");
        // Report_ScopeCase and Report_Case carry identical texts but are separate keys. The first
        // names a scope choice and the second a field, so each can be reworded alone.
        Add("Report_ScopeCase", "Fall", "Case", "Caso", "Cas");
        Add("Report_ScopeWorker", "Fachkraft", "Professional", "Profesional", "Professionnel(le)");
        Add("Report_Case", "Fall", "Case", "Caso", "Cas");
        Add("Report_PeriodKind", "Zeitraum", "Period", "Periodo", "Période");
        // Report_PeriodMonth and Report_PeriodYear repeat the texts of Report_Month and
        // Report_Year below. The Period keys name the choice of period type, and the plain keys
        // label the month and year fields.
        Add("Report_PeriodMonth", "Monat", "Month", "Mes", "Mois");
        Add("Report_PeriodYear", "Jahr", "Year", "Año", "Année");
        Add("Report_PeriodTotal", "Gesamt", "Total", "Total", "Total");
        Add("Report_Month", "Monat", "Month", "Mes", "Mois");
        Add("Report_Year", "Jahr", "Year", "Año", "Année");
        Add("Report_TotalHours", "Gesamt FLS", "Total hours", "Horas totales", "Heures totales");
        // A pair label with a slash between target and actual in every language. Report_NoTarget
        // is the lowercase text for when no target exists, and it reads as a value in place of a
        // number.
        Add("Report_Target", "Soll / Haben", "Target / actual", "Objetivo / real", "Prévu / réalisé");
        Add("Report_NoTarget", "kein Soll", "no target", "sin objetivo", "pas d'objectif");
        // The Spanish text shortens "client contact" to just "Contacto", unlike the French and
        // English, to keep the pair label short.
        Add("Report_ContactShare", "Klientenkontakt / Indirekt", "Client contact / indirect",
            "Contacto / indirecto", "Contact client / indirect");
        Add("Report_Signed", "Unterzeichnet", "Signed", "Firmado", "Signé");
        Add("Report_Closed", "Abgeschlossen", "Closed", "Cerrado", "Clôturé");
        Add("Report_Open", "Offen", "Open", "Abierto", "Ouvert");
        Add("Report_Yes", "Ja", "Yes", "Sí", "Oui");
        Add("Report_No", "Nein", "No", "No", "Non");
        Add("Report_Rows", "Zeilen", "Rows", "Filas", "Lignes");
        // Column headers for the report table. Each is a single short word per language, and
        // Report_ColContact differs from the longer field label Contact_Mode.
        Add("Report_ColDate", "Datum", "Date", "Fecha", "Date");
        Add("Report_ColActivity", "Tätigkeit", "Activity", "Actividad", "Activité");
        Add("Report_ColFrom", "Von", "From", "Desde", "De");
        Add("Report_ColTo", "Bis", "To", "Hasta", "À");
        Add("Report_ColHours", "Stunden", "Hours", "Horas", "Heures");
        Add("Report_ColContact", "Kontaktart", "Contact", "Contacto", "Contact");
        Add("Report_ColSignature", "Unterschrift", "Signature", "Firma", "Signature");
        Add("Report_ColCase", "Fall", "Case", "Caso", "Cas");
        Add("Report_Empty", "Keine Einträge im gewählten Zeitraum.",
            "No entries in the selected period.", "No hay entradas en el periodo seleccionado.", "Aucune saisie sur la période sélectionnée.");
        Add("Report_NoCase", "Bitte einen Fall auswählen.",
            "Please select a case.", "Seleccione un caso.", "Veuillez sélectionner un cas.");
        // English and partly Spanish and French keep the format name unchanged after the verb, so
        // the three export labels differ only in PDF, XLSX and CSV.
        Add("Report_ExportPdf", "Export PDF", "Export PDF", "Exportar PDF", "Exporter PDF");
        Add("Report_ExportXlsx", "Export XLSX", "Export XLSX", "Exportar XLSX", "Exporter XLSX");
        Add("Report_ExportCsv", "Export CSV", "Export CSV", "Exportar CSV", "Exporter CSV");
        // The label names JSON as the draft's format in all four languages. Report_InvoiceTitle
        // further down is the same wording without the format name.
        Add("Report_InvoiceDraft", "Rechnungsentwurf (JSON)", "Invoice draft (JSON)", "Borrador de factura (JSON)", "Projet de facture (JSON)");
        // Takes one argument after the colon. The French again places a space before the colon.
        Add("Report_Exported", "Gespeichert: {0}", "Saved: {0}", "Guardado: {0}", "Enregistré : {0}");
        // Here {0} is the record number and {1} the version, in that order in all four languages.
        // The sentence ends with a full stop inside the text.
        Add("Report_RecordNumber", "Nachweisnummer {0} (Version {1}).", "Record number {0} (version {1}).",
            "Número de justificante {0} (versión {1}).", "Numéro de justificatif {0} (version {1}).");
        // {0} follows a colon and carries the failure text supplied by the caller, so the message
        // is only as clear as that argument.
        Add("Report_ExportFailed", "Export fehlgeschlagen: {0}", "Export failed: {0}",
            "Error al exportar: {0}", "Échec de l'export : {0}");
        Add("Report_LibraryStored", "In Dokumentbibliothek des Falls abgelegt.",
            "Stored in the case document library.", "Guardado en la biblioteca de documentos del caso.", "Enregistré dans la bibliothèque de documents du cas.");
        Add("Report_FileTitle", "Tätigkeitsnachweis", "Activity report", "Justificante de actividad", "Justificatif d'activité");
        Add("Report_DraftPromptTitle", "Tätigkeitsnachweis exportieren", "Export activity report",
            "Exportar justificante de actividad", "Exporter le justificatif d'activité");
        // Prompt stating that not every entry is formally closed. Report_ExportFinal and
        // Report_ExportDraft below are the two choice labels that read as answers to it, and
        // Report_DraftPromptTitle is its title.
        Add("Report_DraftPrompt", "Nicht alle Einträge dieses Nachweises sind formal abgeschlossen.",
            "Not all entries in this report are formally closed.",
            "No todas las entradas de este justificante están cerradas formalmente.",
            "Toutes les entrées de ce justificatif ne sont pas clôturées formellement.");
        Add("Report_ExportFinal", "Als Final exportieren", "Export as final",
            "Exportar como definitivo", "Exporter comme définitif");
        Add("Report_ExportDraft", "Als Entwurf exportieren", "Export as draft",
            "Exportar como borrador", "Exporter comme brouillon");
        Add("Report_InvoiceTitle", "Rechnungsentwurf", "Invoice draft", "Borrador de factura", "Projet de facture");
        Add("Invoice_NonBillable", "Nicht abrechenbar", "Non-billable", "No facturable", "Non facturable");
        Add("Invoice_WithoutRateItem", "Ohne Leistungsposition", "Without rate item", "Sin partida de tarifa", "Sans poste tarifaire");
        // Wraps {0} with a parenthetical suffix. Invoice_WithoutRateItem above is the same phrase
        // standing alone, without a placeholder.
        Add("Invoice_WithoutRateItemFormat", "{0} (ohne Leistungsposition)", "{0} (without rate item)", "{0} (sin partida de tarifa)", "{0} (sans poste tarifaire)");
        // Here {0} is the number of cost bearers. The wording is plural in every language, so it
        // reads naturally only for counts of two or more.
        Add("Invoice_MultipleRecipients",
            "Dieser Nachweis umfasst {0} Kostenträger. Die Positionen sind je Kostenträger getrennt aufgeführt.",
            "This report spans {0} cost bearers. Line items are listed separately per cost bearer.",
            "Este justificante abarca {0} entidades pagadoras. Las partidas se indican por separado para cada una.",
            "Ce justificatif couvre {0} organismes payeurs. Les postes sont listés séparément par organisme payeur.");
        // States that no grand total is given when the currencies differ. It takes no argument, so
        // it does not list the currencies involved.
        Add("Invoice_MixedCurrencies", "Beträge in unterschiedlichen Währungen, keine Gesamtsumme.",
            "Amounts in different currencies, no grand total.", "Importes en distintas monedas, sin total general.", "Montants dans des devises différentes, pas de total général.");
        // Invoice_PricingFrozen and Invoice_PricingNotFrozen are alternatives by wording: one says
        // prices come from the state recorded at closure, the other says current rate items were
        // used. The Recipients pair below follows the same pattern for cost bearers, measures and
        // legal bases.
        Add("Invoice_PricingFrozen", "Die Preise entsprechen dem beim Abschluss festgehaltenen Stand der Leistungspositionen.",
            "Prices reflect the rate items as recorded at closure.", "Los precios corresponden a las partidas de tarifa registradas en el cierre.", "Les prix correspondent aux postes tarifaires enregistrés lors de la clôture.");
        Add("Invoice_PricingNotFrozen", "Der Abschluss enthält keine festgehaltenen Preise; es wurden die aktuellen Leistungspositionen verwendet.",
            "The closure holds no recorded prices; the current rate items were used.", "El cierre no contiene precios registrados; se han usado las partidas de tarifa actuales.", "La clôture ne contient aucun prix enregistré ; les postes tarifaires actuels ont été utilisés.");
        Add("Invoice_RecipientsFrozen", "Kostenträger, Maßnahmen und Rechtsgrundlagen entsprechen dem beim Abschluss festgehaltenen Stand.",
            "Cost bearers, measures and legal bases reflect the state recorded at closure.", "Las entidades pagadoras, medidas y bases legales corresponden al estado registrado en el cierre.", "Les organismes payeurs, mesures et bases légales correspondent à l'état enregistré lors de la clôture.");
        Add("Invoice_RecipientsNotFrozen", "Der Abschluss enthält keine festgehaltenen Kostenträgerdaten; Kostenträger, Maßnahmen und Rechtsgrundlagen entsprechen dem aktuellen Stand.",
            "The closure holds no recorded cost-bearer data; cost bearers, measures and legal bases reflect the current state.", "El cierre no contiene datos registrados de entidades pagadoras; las entidades pagadoras, medidas y bases legales corresponden al estado actual.", "La clôture ne contient aucune donnée d'organisme payeur enregistrée ; les organismes payeurs, mesures et bases légales correspondent à l'état actuel.");
        // {0} follows the label word. The French and Spanish use longer phrases, so space for the
        // label must allow for them.
        Add("Report_HashLabel", "Prüfsumme {0}", "Checksum {0}", "Suma de verificación {0}", "Somme de contrôle {0}");
        // Same texts as Report_FileTitle. A separate key lets the entry point from a case be
        // relabelled without renaming exported files.
        Add("Report_OpenFromCase", "Tätigkeitsnachweis", "Activity report", "Justificante de actividad", "Justificatif d'activité");

        // ---- Ziele / Prüfpunkte / Roadmap ----------------------------------
        Add("Roadmap_Tab", "Ziele & Roadmap", "Goals & roadmap", "Objetivos y hoja de ruta", "Objectifs et feuille de route");
        Add("Roadmap_Title", "Roadmap", "Roadmap", "Hoja de ruta", "Feuille de route");
        // The empty-state text describes what the roadmap shows: goals, help plan meetings and
        // recorded time. If the chart's contents change, all four texts must change with it.
        Add("Roadmap_Empty", "Noch keine Ziele oder Prüfpunkte. Die Roadmap zeigt Ziele, Hilfeplangespräche und erfasste Zeiten auf einer Zeitachse.",
            "No goals or checkpoints yet. The roadmap shows goals, help plan meetings and recorded time on a timeline.",
            "Aún no hay objetivos ni puntos de control. La hoja de ruta muestra objetivos, reuniones del plan de ayuda y tiempos registrados en una línea temporal.",
            "Aucun objectif ni point de contrôle pour le moment. La feuille de route affiche les objectifs, réunions du plan d'aide et temps saisis sur une frise.");
        // The legend spells out each symbol, including that darker columns mean client contact and
        // red marks today. These meanings are only text here, so any change to the chart's colours
        // or shapes needs a matching edit in each language. Items are separated by " · ".
        Add("Roadmap_Legend", "Balken: Ziele (Status farbig) · Rauten: Prüfpunkte · Säulen: Stunden je Monat (dunkel = Klientenkontakt) · gestrichelt: Kontingent · rot: heute",
            "Bars: goals (colored by status) · diamonds: checkpoints · columns: hours per month (dark = client contact) · dashed: quota · red: today",
            "Barras: objetivos (color según estado) · rombos: puntos de control · columnas: horas por mes (oscuro = contacto) · discontinua: cuota · rojo: hoy",
            "Barres : objectifs (couleur = statut) · losanges : points de contrôle · colonnes : heures par mois (foncé = contact client) · pointillés : quota · rouge : aujourd'hui");
        // {0} is the number of goals, {1} the number of checkpoints and {2} hours, with the unit
        // "h" written after {2} inside the text.
        Add("Roadmap_Summary", "{0} Ziele · {1} Prüfpunkte · {2} h erfasst", "{0} goals · {1} checkpoints · {2} h recorded",
            "{0} objetivos · {1} puntos de control · {2} h registradas", "{0} objectifs · {1} points de contrôle · {2} h saisies");

        // Takes a date in {0}. Goals_Achieved below is the same phrase without a placeholder, used
        // as a field label.
        Add("Goals_AchievedOn", "Erreicht am {0}", "Achieved on {0}",
            "Alcanzado el {0}", "Atteint le {0}");
        Add("Goals_Title", "Ziele", "Goals", "Objetivos", "Objectifs");
        Add("Goals_New", "Neues Ziel", "New goal", "Nuevo objetivo", "Nouvel objectif");
        Add("Goals_Empty", "Keine Ziele für diesen Fall.", "No goals for this case.", "No hay objetivos para este caso.", "Aucun objectif pour ce cas.");
        // Goals_Predecessor and Goals_Review each have a "No …" partner key (Goals_NoPredecessor,
        // Goals_NoReview) for the empty choice.
        Add("Goals_Predecessor", "Vorgänger", "Predecessor", "Predecesor", "Prédécesseur");
        Add("Goals_NoPredecessor", "Kein Vorgänger", "No predecessor", "Sin predecesor", "Aucun prédécesseur");
        Add("Goals_Review", "Prüfpunkt", "Checkpoint", "Punto de control", "Point de contrôle");
        Add("Goals_NoReview", "Kein Prüfpunkt", "No checkpoint", "Sin punto de control", "Aucun point de contrôle");
        Add("Goals_Target", "Zieldatum", "Target date", "Fecha objetivo", "Date cible");
        // Goals_HasTarget and Goals_HasAchieved are toggle labels paired with the date labels
        // Goals_Target and Goals_Achieved.
        Add("Goals_HasTarget", "Zieldatum festlegen", "Set target date", "Fijar fecha objetivo", "Définir une date cible");
        Add("Goals_Achieved", "Erreicht am", "Achieved on", "Alcanzado el", "Atteint le");
        Add("Goals_HasAchieved", "Erreicht", "Achieved", "Alcanzado", "Atteint");
        Add("Goals_Steps", "Teilschritte", "Steps", "Pasos", "Étapes");
        Add("Goals_StepAdd", "Teilschritt hinzufügen", "Add step", "Añadir paso", "Ajouter une étape");
        Add("Goals_StepPlaceholder", "Neuer Teilschritt …", "New step …", "Nuevo paso …", "Nouvelle étape …");
        Add("Goals_EditorTitle", "Ziel", "Goal", "Objetivo", "Objectif");
        Add("Goals_EditorNew", "Neues Ziel", "New goal", "Nuevo objetivo", "Nouvel objectif");
        Add("Goals_EditorEdit", "Ziel bearbeiten", "Edit goal", "Editar objetivo", "Modifier l'objectif");
        Add("Goals_ErrTitle", "Bitte einen Titel angeben.", "Please enter a title.", "Introduzca un título.", "Veuillez saisir un titre.");
        Add("Goals_ConfirmDelete", "Dieses Ziel wirklich löschen?", "Delete this goal?", "¿Eliminar este objetivo?", "Supprimer cet objectif ?");
        // Numbered series 0 to 4 with five statuses, the longest series in this method.
        // GoalStatus_0 shares its texts with ReviewStatus_0, but the two series are separate keys.
        Add("GoalStatus_0", "Geplant", "Planned", "Planificado", "Planifié");
        Add("GoalStatus_1", "Aktiv", "Active", "Activo", "Actif");
        Add("GoalStatus_2", "Pausiert", "Paused", "Pausado", "En pause");
        Add("GoalStatus_3", "Erreicht", "Achieved", "Alcanzado", "Atteint");
        Add("GoalStatus_4", "Beendet", "Ended", "Finalizado", "Terminé");

        Add("Reviews_Title", "Prüfpunkte", "Checkpoints", "Puntos de control", "Points de contrôle");
        Add("Reviews_New", "Neuer Prüfpunkt", "New checkpoint", "Nuevo punto de control", "Nouveau point de contrôle");
        Add("Reviews_Empty", "Keine Prüfpunkte für diesen Fall.", "No checkpoints for this case.", "No hay puntos de control para este caso.", "Aucun point de contrôle pour ce cas.");
        Add("Reviews_EditorTitle", "Prüfpunkt", "Checkpoint", "Punto de control", "Point de contrôle");
        Add("Reviews_EditorNew", "Neuer Prüfpunkt", "New checkpoint", "Nuevo punto de control", "Nouveau point de contrôle");
        Add("Reviews_EditorEdit", "Prüfpunkt bearbeiten", "Edit checkpoint", "Editar punto de control", "Modifier le point de contrôle");
        Add("Reviews_ConfirmDelete", "Diesen Prüfpunkt wirklich löschen?", "Delete this checkpoint?", "¿Eliminar este punto de control?", "Supprimer ce point de contrôle ?");
        Add("Reviews_Kind", "Art", "Kind", "Tipo", "Type");
        Add("Reviews_Summary", "Zusammenfassung", "Summary", "Resumen", "Résumé");
        Add("Reviews_NextDate", "Nächster Prüfpunkt", "Next checkpoint", "Próximo punto de control", "Prochain point de contrôle");
        // Toggle label paired with the Reviews_NextDate field label above, following the same Has
        // pattern as the goal dates.
        Add("Reviews_HasNextDate", "Nächsten Prüfpunkt planen", "Plan next checkpoint", "Planificar próximo punto de control", "Planifier le prochain point de contrôle");
        Add("Reviews_Appointment", "Verknüpfter Termin", "Linked appointment", "Cita vinculada", "Rendez-vous lié");
        Add("Reviews_NoAppointment", "Kein Termin", "No appointment", "Sin cita", "Aucun rendez-vous");
        Add("Reviews_FromCalendar", "aus Kalender", "from calendar", "del calendario", "depuis le calendrier");
        Add("Reviews_ErrTitle", "Bitte einen Titel angeben.", "Please enter a title.", "Introduzca un título.", "Veuillez saisir un titre.");

        // ReviewKind has suffixes 0 to 2 and ReviewStatus has 0 to 2. The two series are
        // independent, so a kind number and a status number with the same value name different
        // things.
        Add("ReviewKind_0", "Hilfeplangespräch", "Help plan meeting", "Reunión del plan de ayuda", "Réunion du plan d'aide");
        Add("ReviewKind_1", "Zwischenprüfung", "Interim review", "Revisión intermedia", "Bilan intermédiaire");
        Add("ReviewKind_2", "Abschlussprüfung", "Final review", "Revisión final", "Bilan final");
        Add("ReviewStatus_0", "Geplant", "Planned", "Planificado", "Planifié");
        Add("ReviewStatus_1", "Durchgeführt", "Held", "Realizado", "Tenu");
        Add("ReviewStatus_2", "Abgesagt", "Cancelled", "Cancelado", "Annulé");

        // The German keeps its abbreviation, while the other languages use a descriptive phrase
        // with the office named in parentheses.
        Add("Case_CaseworkerName", "ASD-Fachkraft (Jugendamt)", "Caseworker (youth welfare office)",
            "Trabajador/a social (oficina de menores)", "Référent(e) (service jeunesse)");
        Add("Case_CaseworkerContact", "Kontakt ASD-Fachkraft", "Caseworker contact",
            "Contacto del trabajador/a social", "Contact du/de la référent(e)");
        Add("Time_ForeignBadge", "Andere Fachkraft", "Other professional", "Otro/a profesional", "Autre professionnel(le)");
        // Banner text stating that the entry belongs to another professional and is read-only.
        // Time_ForeignBadge above is the short badge text for the same case.
        Add("Time_ForeignBanner",
            "Dieser Zeiteintrag gehört einer anderen Fachkraft und kann hier nur gelesen werden.",
            "This time entry belongs to another professional and is read-only here.",
            "Esta entrada de tiempo pertenece a otro/a profesional y aquí solo se puede leer.",
            "Cette saisie de temps appartient à un(e) autre professionnel(le) et est en lecture seule ici.");

        // Says the entry was saved and the signature removed because signed details changed. It
        // takes no argument naming which details changed.
        Add("Signature_RemovedOnEdit",
            "Die Unterschrift wurde entfernt, weil unterschriebene Angaben geändert wurden. Der Eintrag ist gespeichert – die Unterschrift kann erneut eingeholt werden.",
            "The signature was removed because signed details were changed. The entry is saved – the signature can be collected again.",
            "La firma se eliminó porque se modificaron datos firmados. La entrada está guardada; la firma puede obtenerse de nuevo.",
            "La signature a été retirée car des informations signées ont été modifiées. La saisie est enregistrée – la signature peut être recueillie à nouveau.");
        Add("Signature_Role", "Rolle: {0}", "Role: {0}", "Rol: {0}", "Rôle : {0}");
        Add("Signature_SummaryTitle", "Unterschriebene Zusammenfassung", "Signed summary", "Resumen firmado", "Résumé signé");
        Add("Signature_IntegrityOk", "Integrität geprüft", "Integrity verified", "Integridad verificada", "Intégrité vérifiée");
        // Paired with Signature_IntegrityOk above. It names both the summary and the image as
        // possible sources of the difference from the stored hash.
        Add("Signature_IntegrityFailed",
            "Warnung: Integrität nicht bestätigt – Zusammenfassung oder Bild weichen vom gespeicherten Hash ab.",
            "Warning: integrity not confirmed – summary or image differ from the stored hash.",
            "Advertencia: integridad no confirmada – el resumen o la imagen difieren del hash guardado.",
            "Avertissement : intégrité non confirmée – le résumé ou l'image diffèrent de l'empreinte enregistrée.");
        // The text tells the user the image will be loaded at the next sync. It carries no
        // placeholder, so it gives no time or status.
        Add("Signature_ImagePending",
            "Unterschriftsbild noch nicht verfügbar (wird beim nächsten Abgleich geladen).",
            "Signature image not available yet (loaded on next sync).",
            "La imagen de la firma aún no está disponible (se carga en la próxima sincronización).",
            "Image de signature pas encore disponible (chargée à la prochaine synchronisation).");
        Add("Signature_Immutable", "Unterschriften sind unveränderlich.", "Signatures are immutable.",
            "Las firmas son inmutables.", "Les signatures sont immuables.");

        Add("Report_FromSnapshot", "Abschluss-Stand", "Closure snapshot", "Estado de cierre", "État de clôture");
        // Explains the Report_FromSnapshot label: the report as frozen at closure, as opposed to
        // the current entries that Report_HashMismatchHint compares against.
        Add("Report_FromSnapshotHint", "Zeigt den beim Abschluss eingefrorenen Stand des Nachweises.",
            "Shows the report as frozen at closure.", "Muestra el justificante tal como se congeló al cierre.", "Affiche le justificatif tel que figé à la clôture.");
        Add("Report_HashMismatch", "Abweichung", "Mismatch", "Discrepancia", "Écart");
        // Mismatch hint asking the user to inform management. Its Spanish uses the informal
        // "Informa" while most other Spanish texts here use the formal address.
        Add("Report_HashMismatchHint",
            "Die aktuellen Einträge weichen vom abgeschlossenen Stand ab. Bitte Leitung informieren.",
            "The current entries differ from the closed snapshot. Please inform management.",
            "Las entradas actuales difieren del estado cerrado. Informa a la dirección.",
            "Les saisies actuelles diffèrent de l'état clôturé. Veuillez informer la direction.");
        Add("Report_WorkerOwnOnly", "Nur eigene Einträge.", "Own entries only.", "Solo entradas propias.", "Uniquement vos propres saisies.");

        // ---- Sync-Konflikte -----------------------------------------------
        Add("Conflict_Section", "Sync-Konflikte", "Sync conflicts", "Conflictos de sincronización", "Conflits de synchronisation");
        Add("Conflict_None", "Keine offenen Konflikte.", "No open conflicts.", "No hay conflictos abiertos.", "Aucun conflit ouvert.");
        // States that an entry recorded or changed offline was rejected by the server because its
        // period had been closed. It is one specific conflict text, and Conflict_Generic below
        // covers versions that simply differ.
        Add("Conflict_PeriodClosed",
            "Dieser Zeiteintrag wurde offline erfasst oder geändert, der Zeitraum ist aber inzwischen abgeschlossen. Der Server hat die Änderung abgelehnt.",
            "This time entry was recorded or changed offline, but the period has since been closed. The server rejected the change.",
            "Esta entrada de tiempo se registró o modificó sin conexión, pero el periodo ya está cerrado. El servidor rechazó el cambio.",
            "Cette saisie de temps a été enregistrée ou modifiée hors ligne, mais la période a depuis été clôturée. Le serveur a refusé la modification.");
        Add("Conflict_Generic", "Lokale und Server-Version unterscheiden sich.", "Local and server versions differ.",
            "Las versiones local y del servidor difieren.", "Les versions locale et serveur diffèrent.");
        Add("Conflict_KeepMine", "Lokal behalten", "Keep local", "Conservar local", "Garder la version locale");
        Add("Conflict_Discard", "Verwerfen", "Discard", "Descartar", "Abandonner");
        Add("Conflict_TakeServer", "Server übernehmen", "Take server", "Usar servidor", "Utiliser la version du serveur");
        // Conflict_KeepMineHint and Conflict_DiscardHint each explain one of the choice labels
        // above, so renaming a choice may require rewording its hint.
        Add("Conflict_KeepMineHint", "Der Eintrag bleibt nur auf diesem Gerät.", "The entry stays on this device only.",
            "La entrada permanece solo en este dispositivo.", "La saisie reste uniquement sur cet appareil.");
        Add("Conflict_DiscardHint", "Die lokale Änderung wird gelöscht.", "The local change is deleted.",
            "El cambio local se elimina.", "La modification locale est supprimée.");
        // The long text quotes three button labels verbatim in each language: Conflict_KeepMine,
        // Conflict_TakeServer and Conflict_DetachSignature. If any of those labels is renamed, the
        // quoted names here must be changed in the same language. Each language uses its own
        // quotation marks.
        Add("Conflict_SignatureEvidence",
            "Der Server konnte die Unterschrift zu diesem Zeiteintrag nicht bestätigen: Die Unterschrift fehlt, ist unbekannt oder passt nicht zum Inhalt des Eintrags. „Lokal behalten“ lässt den Eintrag nur auf diesem Gerät bestehen. „Server übernehmen“ stellt die Server-Version wieder her; „Unterschrift lösen“ entfernt die Verknüpfung zur Unterschrift, damit der Eintrag erneut synchronisiert werden kann.",
            "The server could not confirm the signature for this time entry: the signature is missing, unknown or does not match the entry's content. “Keep local” keeps the entry on this device only. “Take server” restores the server version; “Detach signature” removes the link to the signature so the entry can sync again.",
            "El servidor no pudo confirmar la firma de esta entrada de tiempo: la firma falta, es desconocida o no coincide con el contenido de la entrada. «Conservar local» mantiene la entrada solo en este dispositivo. «Usar servidor» restaura la versión del servidor; «Desvincular firma» elimina el vínculo con la firma para que la entrada pueda sincronizarse de nuevo.",
            "Le serveur n’a pas pu confirmer la signature de cette saisie de temps : la signature est absente, inconnue ou ne correspond pas au contenu de la saisie. « Garder la version locale » conserve la saisie uniquement sur cet appareil. « Utiliser la version du serveur » restaure la version du serveur ; « Détacher la signature » supprime le lien avec la signature afin que la saisie puisse être synchronisée à nouveau.");
        Add("Conflict_DetachSignature", "Unterschrift lösen", "Detach signature", "Desvincular firma", "Détacher la signature");
        Add("Conflict_DetachSignatureHint",
            "Die Unterschriftsverknüpfung wird entfernt und der Eintrag erneut synchronisiert.",
            "The signature link is removed and the entry is synced again.",
            "Se elimina el vínculo con la firma y la entrada se sincroniza de nuevo.",
            "Le lien avec la signature est supprimé et la saisie est synchronisée à nouveau.");
        // {0} is a count, and "(s)" in each language covers singular and plural in one text.
        Add("Conflict_Count", "{0} Konflikt(e)", "{0} conflict(s)", "{0} conflicto(s)", "{0} conflit(s)");
        // Unlike the numbered series, this key ends in a word after ConflictType_. Its texts reuse
        // the time-entry noun used throughout the rest of this table.
        Add("ConflictType_WorkTimeEntry", "Zeiteintrag", "Time entry", "Entrada de tiempo", "Saisie de temps");
    }
}
