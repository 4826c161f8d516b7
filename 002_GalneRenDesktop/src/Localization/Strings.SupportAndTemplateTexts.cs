/*
 * Registers the German, English, Spanish and French display texts for the help and contact dialog
 * and for the text-snippet feature in the shared partial Strings class. Each Add call passes one
 * key and then four translations, always in that language order, as the text content shows. The
 * two private methods only fill entries, and a key has an entry only after its method has run.
 * Some texts carry composite-format placeholders such as {0} and {1}, and some keys end in a
 * number, forming series that are counted from zero.
 */
namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    /// <summary>
    /// Every key added here begins with Support_. All four translations of one key sit in a single
    /// call, so a new text must supply all four strings in the same German, English, Spanish,
    /// French order.
    /// </summary>
    private static void RegisterSupport()
    {
        // The opener carries a trailing ellipsis after a space, the usual menu sign that a command
        // opens a further window, while the window title has none. The same ellipsis character is
        // used in all four languages.
        Add("Support_Title", "Hilfe & Kontakt", "Help & contact", "Ayuda y contacto", "Aide et contact");
        Add("Support_Open", "Hilfe & Kontakt …", "Help & contact …", "Ayuda y contacto …", "Aide et contact …");
        // The title and body below promise that stored content stays on the device and list
        // exactly what is transmitted: the written text, the reply address and technical details
        // shown in full beforehand. If what the dialog sends ever changes, all four bodies must be
        // reworded together so the promise still matches.
        Add("Support_NoDataTitle", "Es werden keine App-Daten übertragen", "No app data is transmitted", "No se transmiten datos de la aplicación", "Aucune donnée de l'application n'est transmise");
        Add("Support_NoDataBody", "Fälle, Termine, Aufgaben, Dokumente, Notizen, Kontakte und alle weiteren Inhalte bleiben auf diesem Gerät. Übermittelt werden nur der hier geschriebene Text, die Rückmeldeadresse und technische Angaben, die vor dem Absenden vollständig angezeigt werden. Weil keine Daten mitgeschickt werden, braucht es eine möglichst genaue Beschreibung: Was ist passiert, an welcher Stelle, mit welchen Schritten, und was wurde stattdessen erwartet? Nur so lässt sich ein Fehler beheben oder ein Wunsch berücksichtigen.", "Cases, appointments, tasks, documents, notes, contacts and all other content stay on this device. Only the text written here, the reply address and technical details are transmitted, and all of it is shown in full before sending. Because no data is sent along, the description needs to be as precise as possible: what happened, where, after which steps, and what was expected instead? Only then can an error be fixed or a request be considered.", "Los casos, citas, tareas, documentos, notas, contactos y demás contenidos permanecen en este dispositivo. Solo se transmiten el texto escrito aquí, la dirección de respuesta y datos técnicos, que se muestran completos antes del envío. Como no se envía ningún dato, la descripción debe ser lo más precisa posible: qué ha pasado, dónde, con qué pasos y qué se esperaba en su lugar. Solo así se puede corregir un error o tener en cuenta una petición.", "Les dossiers, rendez-vous, tâches, documents, notes, contacts et tous les autres contenus restent sur cet appareil. Seuls le texte rédigé ici, l'adresse de réponse et des informations techniques sont transmis, et tout est affiché en intégralité avant l'envoi. Comme aucune donnée n'est jointe, la description doit être aussi précise que possible : que s'est-il passé, à quel endroit, après quelles étapes, et qu'attendait-on à la place ? C'est la seule façon de corriger une erreur ou de prendre en compte une demande.");
        Add("Support_PrivacyLink", "Welche Daten übertragen werden und Löschfristen", "Which data is transmitted and retention periods", "Qué datos se transmiten y plazos de supresión", "Données transmises et délais de suppression");
        // The four kinds use the suffixes Security, Bug, Feature and Contact. The same suffixes
        // recur in the KindHint_, Hint_ and Description_ series below, so adding a kind means
        // adding one entry to each series to keep them parallel.
        Add("Support_ChooseKind", "Worum geht es?", "What is it about?", "¿De qué se trata?", "De quoi s'agit-il ?");
        Add("Support_Kind_Security", "Sicherheitsmeldung", "Security report", "Aviso de seguridad", "Signalement de sécurité");
        Add("Support_Kind_Bug", "Fehler melden", "Report a bug", "Notificar un error", "Signaler une erreur");
        Add("Support_Kind_Feature", "Funktionswunsch", "Feature request", "Sugerir una función", "Suggestion de fonction");
        Add("Support_Kind_Contact", "Allgemeine Anfrage", "General enquiry", "Consulta general", "Demande générale");
        // The security hint says the report goes straight to the security team, which matches the
        // separate security recipient label further down. Its wording should stay in line with
        // that label.
        Add("Support_KindHint_Security", "Vermutete Sicherheitslücke oder Datenschutzproblem – geht direkt an das Sicherheitsteam.", "Suspected vulnerability or data protection issue – goes straight to the security team.", "Posible vulnerabilidad o problema de protección de datos: llega directamente al equipo de seguridad.", "Vulnérabilité présumée ou problème de protection des données – transmis directement à l'équipe sécurité.");
        Add("Support_KindHint_Bug", "Etwas funktioniert nicht wie erwartet.", "Something does not work as expected.", "Algo no funciona como se esperaba.", "Quelque chose ne fonctionne pas comme prévu.");
        Add("Support_KindHint_Feature", "Eine Idee, was Focus Family im Arbeitsalltag besser unterstützen könnte.", "An idea for how Focus Family could better support daily work.", "Una idea de cómo Focus Family podría apoyar mejor el trabajo diario.", "Une idée pour que Focus Family soutienne mieux le travail quotidien.");
        Add("Support_KindHint_Contact", "Fragen zu Lizenz, Einrichtung oder allem anderen.", "Questions about licensing, setup or anything else.", "Preguntas sobre licencias, configuración o cualquier otro tema.", "Questions sur la licence, la configuration ou tout autre sujet.");
        // The per-kind Hint_ texts guide what to write. The security hint asks for purely
        // technical wording without case content, which repeats the rule stated in
        // Support_NoNames.
        Add("Support_Hint_Security", "Bitte beschreiben, welche Schwachstelle vermutet wird, in welchem Bereich sie auftritt und wie sie sich nachvollziehen lässt. Rein technisch schreiben, ohne Fallinhalte.", "Please describe the suspected weakness, the area where it occurs and how it can be reproduced. Write in technical terms only, without case content.", "Describa qué debilidad se sospecha, en qué área aparece y cómo se puede reproducir. Escriba solo en términos técnicos, sin contenidos de casos.", "Décrivez la faiblesse présumée, le domaine concerné et la manière de la reproduire. Rédigez uniquement en termes techniques, sans contenu de dossier.");
        Add("Support_Hint_Bug", "Je genauer, desto besser: Was ist passiert, in welcher Ansicht, nach welchen Schritten, und was hätte stattdessen passieren sollen? Fehlermeldungen bitte wörtlich übernehmen.", "The more precise, the better: what happened, in which view, after which steps, and what should have happened instead? Please quote error messages word for word.", "Cuanto más preciso, mejor: qué ha pasado, en qué vista, tras qué pasos y qué debería haber pasado. Copie los mensajes de error literalmente.", "Plus c'est précis, mieux c'est : que s'est-il passé, dans quelle vue, après quelles étapes, et que devait-il se passer ? Recopiez les messages d'erreur mot pour mot.");
        Add("Support_Hint_Feature", "Bitte die Arbeitssituation beschreiben, in der die Funktion helfen würde, und welcher Nutzen daraus entsteht.", "Please describe the work situation in which the feature would help and what benefit it would bring.", "Describa la situación de trabajo en la que ayudaría la función y qué beneficio aportaría.", "Décrivez la situation de travail dans laquelle la fonction aiderait et le bénéfice attendu.");
        Add("Support_Hint_Contact", "Bitte das Anliegen so beschreiben, dass es ohne Rückfrage beantwortet werden kann.", "Please describe the matter so that it can be answered without further questions.", "Describa la consulta de forma que se pueda responder sin más preguntas.", "Décrivez la demande de façon à pouvoir y répondre sans autre question.");
        // The Description_ series gives the main text field a different label per kind. Security
        // and Contact use a plain noun, while Bug and Feature use a question or a phrase.
        Add("Support_Description_Security", "Beschreibung", "Description", "Descripción", "Description");
        Add("Support_Description_Bug", "Was ist passiert?", "What happened?", "¿Qué ha pasado?", "Que s'est-il passé ?");
        Add("Support_Description_Feature", "Anliegen und Anwendungsfall", "Request and use case", "Petición y caso de uso", "Demande et cas d'usage");
        Add("Support_Description_Contact", "Nachricht", "Message", "Mensaje", "Message");
        // Steps labels exist only for the bug and security kinds, and only the security one is
        // marked optional. Expected and Benefit below carry no kind suffix, and there is no Steps
        // key for Feature or Contact.
        Add("Support_StepsBug", "Schritte zum Nachvollziehen", "Steps to reproduce", "Pasos para reproducirlo", "Étapes pour reproduire");
        Add("Support_StepsSecurity", "Schritte zum Nachvollziehen (freiwillig)", "Steps to reproduce (optional)", "Pasos para reproducirlo (opcional)", "Étapes pour reproduire (facultatif)");
        Add("Support_Expected", "Erwartetes Verhalten", "Expected behaviour", "Comportamiento esperado", "Comportement attendu");
        Add("Support_Benefit", "Nutzen im Arbeitsalltag", "Benefit in daily work", "Beneficio en el trabajo diario", "Bénéfice au quotidien");
        // This warning says the text is checked and not sent if it names a stored person. The
        // refusal messages that match it are Support_Err_ProtectedTermFound and
        // Support_Err_ProtectedTermsUnavailable.
        Add("Support_NoNames", "Keine Namen, Adressen oder Fallinhalte eintragen. Der Text wird geprüft und nicht versendet, wenn er eine gespeicherte Person nennt.", "Do not enter names, addresses or case content. The text is checked and not sent if it names a stored person.", "No introduzca nombres, direcciones ni contenidos de casos. El texto se revisa y no se envía si menciona a una persona registrada.", "Ne saisissez ni noms, ni adresses, ni contenus de dossiers. Le texte est vérifié et n'est pas envoyé s'il nomme une personne enregistrée.");
        Add("Support_TitleField", "Titel", "Title", "Título", "Titre");
        // The hint calls the reply address a required field. Support_Err_ReplyEmailInvalid is the
        // matching error text.
        Add("Support_ReplyEmail", "E-Mail-Adresse für die Antwort", "E-mail address for the reply", "Correo electrónico para la respuesta", "Adresse e-mail pour la réponse");
        Add("Support_ReplyEmailHint", "Pflichtfeld. An diese Adresse geht die Antwort.", "Required. The reply is sent to this address.", "Obligatorio. La respuesta se envía a esta dirección.", "Obligatoire. La réponse est envoyée à cette adresse.");
        // Check, the review title and hint, and Send describe a two-step flow in their wording:
        // the text is checked first, then shown exactly as it will be sent, and only then sent.
        // The review hint says the text can still be corrected at that stage.
        Add("Support_Check", "Prüfen", "Check", "Revisar", "Vérifier");
        Add("Support_ReviewTitle", "Das wird übermittelt", "This is what will be sent", "Esto es lo que se enviará", "Voici ce qui sera transmis");
        Add("Support_ReviewHint", "Die technischen Angaben und der Text unten werden genau so versendet. Der Text lässt sich vor dem Absenden noch korrigieren.", "The technical details and the text below are sent exactly as shown. The text can still be corrected before sending.", "Los datos técnicos y el texto de abajo se envían exactamente así. El texto aún se puede corregir antes del envío.", "Les informations techniques et le texte ci-dessous sont envoyés tels quels. Le texte peut encore être corrigé avant l'envoi.");
        // Recipient, Reference, Subject, Technical details and Request text are the captions of
        // the review summary.
        Add("Support_Recipient", "Empfänger", "Recipient", "Destinatario", "Destinataire");
        Add("Support_Reference", "Referenz", "Reference", "Referencia", "Référence");
        Add("Support_Subject", "Betreff", "Subject", "Asunto", "Objet");
        Add("Support_TechnicalFields", "Technische Angaben", "Technical details", "Datos técnicos", "Informations techniques");
        Add("Support_Body", "Text der Anfrage", "Request text", "Texto de la solicitud", "Texte de la demande");
        Add("Support_Send", "Absenden", "Send", "Enviar", "Envoyer");
        // The two recipient labels are identical up to the dash and differ only in the team named
        // after it, one for security reports and one for general support.
        Add("Support_RecipientSecurity", "Samplesoft – Sicherheitsteam", "Samplesoft – Security team", "Samplesoft – Equipo de seguridad", "Samplesoft – Équipe sécurité");
        Add("Support_RecipientSupport", "Samplesoft – Focus Family Support", "Samplesoft – Focus Family support", "Samplesoft – Soporte de Focus Family", "Samplesoft – Support Focus Family");
        // This text is a composite format string: {0} receives the reference and {1} the reply
        // address. For example, formatting with a reference of R-17 yields "Reference: R-17."
        // followed by the address sentence. Every translation keeps both placeholders, so a
        // changed translation must not drop either one.
        Add("Support_Result_Sent", "Die Anfrage wurde übermittelt. Referenz: {0}. Die Antwort geht an {1}.", "The request was sent. Reference: {0}. The reply will go to {1}.", "La solicitud se ha enviado. Referencia: {0}. La respuesta llegará a {1}.", "La demande a été transmise. Référence : {0}. La réponse sera envoyée à {1}.");
        // Sent, Offline, RateLimited, Rejected and ServerError give one result text per send
        // outcome. Only Offline names the copy and e-mail alternatives, which match the CopyText
        // and SendByMail buttons.
        Add("Support_Result_Offline", "Keine Verbindung zum Dienst. Die Anfrage wurde nicht übermittelt. Sie lässt sich später erneut senden, kopieren oder per E-Mail verschicken.", "No connection to the service. The request was not sent. It can be sent again later, copied or sent by e-mail.", "No hay conexión con el servicio. La solicitud no se ha enviado. Puede volver a enviarse más tarde, copiarse o enviarse por correo electrónico.", "Aucune connexion au service. La demande n'a pas été transmise. Elle peut être renvoyée plus tard, copiée ou envoyée par e-mail.");
        Add("Support_Result_RateLimited", "Gerade wurden zu viele Anfragen gesendet. Bitte später erneut versuchen.", "Too many requests were sent just now. Please try again later.", "Se han enviado demasiadas solicitudes. Inténtelo de nuevo más tarde.", "Trop de demandes ont été envoyées. Veuillez réessayer plus tard.");
        Add("Support_Result_Rejected", "Der Dienst hat die Anfrage abgelehnt, zum Beispiel weil sie zu lang ist. Bitte den Text kürzen und erneut senden.", "The service rejected the request, for example because it is too long. Please shorten the text and send it again.", "El servicio ha rechazado la solicitud, por ejemplo por ser demasiado larga. Acorte el texto y vuelva a enviarla.", "Le service a refusé la demande, par exemple parce qu'elle est trop longue. Raccourcissez le texte et renvoyez-la.");
        Add("Support_Result_ServerError", "Beim Dienst ist ein Fehler aufgetreten. Die Anfrage wurde nicht übermittelt. Bitte später erneut versuchen.", "An error occurred at the service. The request was not sent. Please try again later.", "Se ha producido un error en el servicio. La solicitud no se ha enviado. Inténtelo de nuevo más tarde.", "Une erreur s'est produite côté service. La demande n'a pas été transmise. Veuillez réessayer plus tard.");
        // The text ends with a colon and names no address itself, so it reads as complete only
        // when something is shown right after it.
        Add("Support_FallbackHint", "Alternativ lässt sich der geprüfte Text kopieren oder im E-Mail-Programm an diese Adresse senden:", "Alternatively, the checked text can be copied or sent from the e-mail program to this address:", "También se puede copiar el texto revisado o enviarlo desde el programa de correo a esta dirección:", "Le texte vérifié peut aussi être copié ou envoyé depuis la messagerie à cette adresse :");
        Add("Support_CopyText", "Text kopieren", "Copy text", "Copiar el texto", "Copier le texte");
        Add("Support_SendByMail", "Per E-Mail senden", "Send by e-mail", "Enviar por correo", "Envoyer par e-mail");
        // Confirmation text for the copy action, stating that the text is now on the clipboard.
        Add("Support_Copied", "Der Text liegt in der Zwischenablage.", "The text is on the clipboard.", "El texto está en el portapapeles.", "Le texte se trouve dans le presse-papiers.");
        // Shown when the dialog has been disabled by the administration for this device. Unlike
        // the Support_Result_ texts, it describes no send outcome.
        Add("Support_NotAvailable", "Hilfe & Kontakt ist für dieses Gerät durch die Administration deaktiviert.", "Help & contact has been disabled for this device by the administration.", "La administración ha desactivado Ayuda y contacto para este dispositivo.", "L'administration a désactivé Aide et contact pour cet appareil.");
        // Validation messages for missing or invalid input. Title, description, reply address and
        // body each have their own key.
        Add("Support_Err_TitleMissing", "Es fehlt ein Titel.", "A title is missing.", "Falta un título.", "Il manque un titre.");
        Add("Support_Err_DescriptionMissing", "Es fehlt eine Beschreibung.", "A description is missing.", "Falta una descripción.", "Il manque une description.");
        Add("Support_Err_ReplyEmailInvalid", "Für die Antwort wird eine gültige E-Mail-Adresse benötigt.", "A valid e-mail address is required for the reply.", "Se necesita un correo electrónico válido para la respuesta.", "Une adresse e-mail valide est nécessaire pour la réponse.");
        // The text ends with a colon, so it reads as a lead-in to whatever is displayed after it.
        // The Unavailable text below covers a check that could not run and also says nothing is
        // sent.
        Add("Support_Err_ProtectedTermFound", "Der Text nennt eine gespeicherte Person, Adresse oder Fallbezeichnung und wird deshalb nicht versendet:", "The text names a stored person, address or case label and is therefore not sent:", "El texto menciona una persona, dirección o denominación de caso registrada y por eso no se envía:", "Le texte nomme une personne, une adresse ou un intitulé de dossier enregistré et n'est donc pas envoyé :");
        Add("Support_Err_ProtectedTermsUnavailable", "Die Datenschutzprüfung war nicht möglich. Aus Vorsicht wird nichts versendet.", "The data protection check was not possible. As a precaution, nothing is sent.", "No ha sido posible la comprobación de protección de datos. Por precaución no se envía nada.", "La vérification de protection des données n'a pas été possible. Par précaution, rien n'est envoyé.");
        Add("Support_Err_BodyMissing", "Der Text der Anfrage ist leer.", "The request text is empty.", "El texto de la solicitud está vacío.", "Le texte de la demande est vide.");
        // The Support_Field_ suffixes keep a camelCase spelling such as replyEmail or
        // productVersion. A key built at run time from a field name must use this spelling
        // exactly, or it will not match any entry here.
        Add("Support_Field_reference", "Referenz", "Reference", "Referencia", "Référence");
        Add("Support_Field_kind", "Art", "Kind", "Tipo", "Type");
        Add("Support_Field_replyEmail", "Antwortadresse", "Reply address", "Dirección de respuesta", "Adresse de réponse");
        Add("Support_Field_surface", "Anwendung", "Application", "Aplicación", "Application");
        Add("Support_Field_productVersion", "App-Version", "App version", "Versión de la app", "Version de l'app");
        // German, English and French keep the word Build unchanged, while Spanish translates it.
        Add("Support_Field_build", "Build", "Build", "Compilación", "Build");
        Add("Support_Field_platform", "Plattform", "Platform", "Plataforma", "Plateforme");
        Add("Support_Field_osVersion", "Betriebssystemversion", "Operating system version", "Versión del sistema operativo", "Version du système");
        Add("Support_Field_deviceModel", "Gerätemodell", "Device model", "Modelo de dispositivo", "Modèle d'appareil");
        Add("Support_Field_culture", "Sprache", "Language", "Idioma", "Langue");
        Add("Support_Field_serverVersion", "Serverversion", "Server version", "Versión del servidor", "Version du serveur");
        Add("Support_Field_serverInstanceId", "Serverinstanz", "Server instance", "Instancia del servidor", "Instance du serveur");
        Add("Support_Field_licenceType", "Lizenz", "Licence", "Licencia", "Licence");
        Add("Support_Field_focusFamilyId", "Focus-Family-ID", "Focus Family ID", "ID de Focus Family", "Identifiant Focus Family");
        // Security category, severity and component are the only field labels tied to one kind.
        Add("Support_Field_securityCategory", "Art der Meldung", "Type of report", "Tipo de aviso", "Type de signalement");
        Add("Support_Field_securitySeverity", "Schwere", "Severity", "Gravedad", "Gravité");
        Add("Support_Field_securityComponent", "Betroffener Bereich", "Affected area", "Área afectada", "Domaine concerné");
    }

    /// <summary>
    /// Adds the key Nav_Templates plus every Tmpl_, TmplScope_ and TmplCat_ key, using the same
    /// argument order as RegisterSupport.
    /// </summary>
    private static void RegisterTemplateTexts()
    {
        // The Nav_ prefix sets the navigation label apart from the Tmpl_ texts. The feature's name
        // differs by language: English and Spanish say snippet, while French says modèle.
        Add("Nav_Templates", "Textbausteine", "Text snippets", "Fragmentos de texto", "Modèles de texte");
        Add("Tmpl_New", "Neuer Textbaustein", "New snippet", "Nuevo fragmento", "Nouveau modèle");
        Add("Tmpl_Edit", "Textbaustein bearbeiten", "Edit snippet", "Editar fragmento", "Modifier le modèle");
        Add("Tmpl_Title", "Titel", "Title", "Título", "Titre");
        Add("Tmpl_TitleHint", "Kurzer Name des Bausteins", "Short name of the snippet", "Nombre corto del fragmento", "Nom court du modèle");
        Add("Tmpl_Text", "Text", "Text", "Texto", "Texte");
        // Hint texts such as TitleHint and TextHint describe the expected input of their field.
        // TextHint ends in an ellipsis with no space before it.
        Add("Tmpl_TextHint", "Inhalt, der eingefügt wird…", "Content that gets inserted…", "Contenido que se insertará…", "Contenu à insérer…");
        Add("Tmpl_Category", "Kategorie", "Category", "Categoría", "Catégorie");
        Add("Tmpl_Favorite", "Favorit", "Favorite", "Favorito", "Favori");
        Add("Tmpl_Scope", "Bereich", "Scope", "Ámbito", "Portée");
        Add("Tmpl_Search", "Textbausteine durchsuchen…", "Search snippets…", "Buscar fragmentos…", "Rechercher des modèles…");
        Add("Tmpl_Empty", "Keine Textbausteine vorhanden.", "No snippets available.", "No hay fragmentos disponibles.", "Aucun modèle disponible.");
        Add("Tmpl_SelectHint", "Baustein auswählen oder neu anlegen.", "Select a snippet or create a new one.", "Seleccione un fragmento o cree uno nuevo.", "Sélectionnez un modèle ou créez-en un nouveau.");
        // The read-only label and its hint both describe snippets that are managed centrally and
        // cannot be edited here.
        Add("Tmpl_ReadOnly", "Schreibgeschützt", "Read-only", "Solo lectura", "Lecture seule");
        Add("Tmpl_ReadOnlyHint", "Dieser Baustein wird zentral verwaltet und kann hier nicht bearbeitet werden.", "This snippet is centrally managed and cannot be edited here.", "Este fragmento se gestiona de forma centralizada y no se puede editar aquí.", "Ce modèle est géré de manière centralisée et ne peut pas être modifié ici.");
        Add("Tmpl_Delete", "Löschen", "Delete", "Eliminar", "Supprimer");
        // Show hidden, Hide, Unhide and the Hidden tag label the actions and list marker for
        // hiding a snippet without deleting it, which Delete covers.
        Add("Tmpl_ShowHidden", "Ausgeblendete anzeigen", "Show hidden", "Mostrar ocultos", "Afficher les masqués");
        Add("Tmpl_Hide", "Ausblenden", "Hide", "Ocultar", "Masquer");
        Add("Tmpl_Unhide", "Einblenden", "Unhide", "Mostrar", "Afficher");
        Add("Tmpl_HiddenTag", "Ausgeblendet", "Hidden", "Oculto", "Masqué");
        Add("Tmpl_TitleRequired", "Bitte einen Titel eingeben.", "Please enter a title.", "Introduzca un título.", "Veuillez saisir un titre.");
        // A composite format with one placeholder, {0}, kept in all four translations.
        // DuplicateTag below is the short marker for a title used more than once.
        Add("Tmpl_TitleDuplicateFormat", "Ein Textbaustein mit diesem Titel ist bereits vorhanden ({0}). Bitte einen eindeutigen Titel wählen.", "A text snippet with this title already exists ({0}). Please choose a unique title.", "Ya existe un bloque de texto con este título ({0}). Introduzca un título único.", "Un bloc de texte portant ce titre existe déjà ({0}). Veuillez choisir un titre unique.");
        Add("Tmpl_DuplicateTag", "Titel mehrfach vorhanden", "Title used more than once", "Título repetido", "Titre en double");
        Add("Tmpl_Group", "Gruppe", "Group", "Grupo", "Groupe");
        // The group hint gives a sample section name, which is translated in each language.
        Add("Tmpl_GroupHint", "Abschnitt in der Formulierungsauswahl, z. B. Erziehung", "Section in the wording picker, e.g. parenting", "Sección en el selector de formulaciones, p. ej. educación", "Section dans le sélecteur de formulations, p. ex. éducation");
        // The picker name is quoted with each language's own marks: German low-high quotes,
        // escaped straight quotes in English, and guillemets in Spanish and French, where French
        // adds spaces inside them. The escaped quotes are needed for the English string to stay
        // one C# literal.
        Add("Tmpl_ActivityReportHint", "Formulierungen dieser Kategorie erscheinen in der Auswahl „Formulierung wählen“ des Zeiteintrags.", "Wordings in this category appear in the time entry's \"Choose wording\" picker.", "Las formulaciones de esta categoría aparecen en el selector «Elegir formulación» de la entrada de tiempo.", "Les formulations de cette catégorie apparaissent dans le sélecteur « Choisir une formulation » de la saisie de temps.");
        // Active and the Inactive tag pair a checkbox label with the marker shown on a deactivated
        // snippet, the same pattern as Hide and the Hidden tag.
        Add("Tmpl_Active", "Aktiv", "Active", "Activo", "Actif");
        Add("Tmpl_InactiveTag", "Deaktiviert", "Inactive", "Desactivado", "Désactivé");
        Add("Tmpl_AllCategories", "Alle Kategorien", "All categories", "Todas las categorías", "Toutes les catégories");
        // InsertMenu and PickTitle hold the same four texts under separate keys, so each can be
        // reworded alone.
        Add("Tmpl_InsertMenu", "Textbaustein einfügen", "Insert snippet", "Insertar fragmento", "Insérer un modèle");
        // The label for a snippet feature restricted to the Professional licence. The word
        // Professional is left untranslated in all four languages.
        Add("Tmpl_ProRequired", "Professional-Funktion", "Professional feature", "Función Professional", "Fonction Professional");
        Add("Tmpl_Favorites", "Favoriten", "Favorites", "Favoritos", "Favoris");
        Add("Tmpl_Recent", "Zuletzt verwendet", "Recently used", "Usados recientemente", "Récemment utilisés");
        // SearchDots is a shorter search prompt than Tmpl_Search, and All ends in an ellipsis as
        // well.
        Add("Tmpl_SearchDots", "Suchen…", "Search…", "Buscar…", "Rechercher…");
        Add("Tmpl_All", "Alle…", "All…", "Todos…", "Tous…");
        // The none entry is framed by em dashes in every language.
        Add("Tmpl_None", "— keine —", "— none —", "— ninguno —", "— aucun —");
        Add("Tmpl_PickTitle", "Textbaustein einfügen", "Insert snippet", "Insertar fragmento", "Insérer un modèle");
        Add("Tmpl_Insert", "Einfügen", "Insert", "Insertar", "Insérer");
        // Scope keys run from 0 to 3. A key formed from a number outside that range has no entry
        // here, so adding a scope means adding the next numbered key.
        Add("TmplScope_0", "Persönlich", "Personal", "Personal", "Personnel");
        Add("TmplScope_1", "Team", "Team", "Equipo", "Équipe");
        Add("TmplScope_2", "Organisation", "Organization", "Organización", "Organisation");
        Add("TmplScope_3", "System", "System", "Sistema", "Système");
        // Category keys run from 0 to 8 without gaps. The German text of TmplCat_1 is an
        // abbreviation, while the other three languages use a descriptive phrase.
        Add("TmplCat_0", "Allgemein", "General", "General", "Général");
        Add("TmplCat_1", "SPFH", "Family support", "Ayuda familiar", "Aide familiale");
        Add("TmplCat_2", "Begleiteter Umgang", "Supervised contact", "Contacto supervisado", "Visite accompagnée");
        Add("TmplCat_3", "Netzwerkarbeit", "Network work", "Trabajo en red", "Travail en réseau");
        Add("TmplCat_4", "Hilfeplan", "Help plan", "Plan de ayuda", "Plan d’aide");
        Add("TmplCat_5", "Telefonat", "Phone call", "Llamada", "Appel");
        Add("TmplCat_6", "Dokumentation", "Documentation", "Documentación", "Documentation");
        Add("TmplCat_7", "Sonstige", "Other", "Otro", "Autre");
        // TmplCat_8 is the activity report category that the Tmpl_ActivityReportHint text refers
        // to when it says these wordings appear in the time entry picker.
        Add("TmplCat_8", "Tätigkeitsnachweis", "Activity report", "Justificante de actividad", "Justificatif d'activité");
    }
}
