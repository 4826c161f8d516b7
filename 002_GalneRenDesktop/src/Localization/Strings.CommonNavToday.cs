/*
 * Registers the interface text for shared labels and error messages, navigation, sync status, the
 * lock and license screens, and the Today view. Each entry is one call to Add: a key, then German,
 * English, Spanish and French text, in that order in every call. The three private methods keep no
 * state of their own and do nothing but hand entries to Add. Keys start with a prefix naming their
 * area, such as Err_, Sync_ or Today_. Values containing {0}-style items are composite format
 * strings, so each caller must supply the arguments in the same order for all four languages.
 */
namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    /// <summary>
    /// Registers the button labels, the Err_ messages and two blocking startup notices. The
    /// arguments are positional strings, so swapping two translations still compiles but puts each
    /// text under the wrong language.
    /// </summary>
    private static void RegisterCommon()
    {
        // The Common_ labels have no format items and can be shown as they are. Most are single
        // words, so they fit buttons in every language.
        Add("Common_Save", "Speichern", "Save", "Guardar", "Enregistrer");
        Add("Common_Cancel", "Abbrechen", "Cancel", "Cancelar", "Annuler");
        Add("Common_Ok", "OK", "OK", "Aceptar", "OK");
        Add("Common_Edit", "Bearbeiten", "Edit", "Editar", "Modifier");
        Add("Common_Open", "Öffnen", "Open", "Abrir", "Ouvrir");
        Add("Common_Done", "Fertig", "Done", "Listo", "Terminé");
        Add("Common_Back", "Zurück", "Back", "Atrás", "Retour");
        Add("Common_Close", "Schließen", "Close", "Cerrar", "Fermer");
        Add("Common_Delete", "Löschen", "Delete", "Eliminar", "Supprimer");
        // Each Err_ entry is a complete sentence for one failure category, with no format item.
        // The message therefore cannot include details such as a status code or a server name.
        Add("Err_Unexpected",
            "Ein unerwarteter Fehler ist aufgetreten. Bitte erneut versuchen.",
            "An unexpected error occurred. Please try again.",
            "Se ha producido un error inesperado. Inténtelo de nuevo.",
            "Une erreur inattendue s’est produite. Veuillez réessayer.");
        // The English, Spanish and French texts each pair the cause with the same advice: check
        // the connection and try again. That advice has to stay in step when any one language is
        // edited.
        Add("Err_Network",
            "Der Server ist nicht erreichbar. Bitte die Internetverbindung prüfen und es erneut versuchen.",
            "The server cannot be reached. Please check the internet connection and try again.",
            "No se puede acceder al servidor. Compruebe la conexión a internet e inténtelo de nuevo.",
            "Le serveur est injoignable. Veuillez vérifier la connexion Internet et réessayer.");
        // This is an error sentence, not a button label. The action it asks for, signing in again,
        // is labelled separately by Server_LoginNow and OfflineLock_Relogin.
        Add("Err_AuthRequired",
            "Die Anmeldung ist abgelaufen. Bitte erneut anmelden.",
            "The sign-in has expired. Please sign in again.",
            "La sesión ha caducado. Inicie sesión de nuevo.",
            "La connexion a expiré. Veuillez vous reconnecter.");
        Add("Err_WrongServer",
            "Dieser Server gehört nicht zur verbundenen Organisation.",
            "This server does not belong to the connected organization.",
            "Este servidor no pertenece a la organización conectada.",
            "Ce serveur n’appartient pas à l’organisation connectée.");
        // The French text is two literals joined with +. Both are constants, so the compiler joins
        // them into one string, and the space at the end of the first piece is what separates the
        // two sentences.
        Add("Err_ClientVersion",
            "Diese App-Version wird vom Server nicht mehr unterstützt. Bitte die App aktualisieren.",
            "This app version is no longer supported by the server. Please update the app.",
            "El servidor ya no admite esta versión de la aplicación. Actualice la aplicación.",
            "Cette version de l’application n’est plus prise en charge par le serveur. "
                + "Veuillez mettre l’application à jour.");
        Add("Err_DeviceNotAuthorized",
            "Dieses Gerät ist für den Server nicht freigegeben.",
            "This device is not authorized for the server.",
            "Este dispositivo no está autorizado en el servidor.",
            "Cet appareil n’est pas autorisé sur le serveur.");
        // This wording and Sync_NoSeat describe the same missing assignment, for different places.
        // This one is a plain error, while the Sync_ variant adds that sync is paused and local
        // data stays available.
        Add("Err_SeatUnavailable",
            "Für dieses Konto ist keine Lizenz zugewiesen.",
            "No license is assigned to this account.",
            "No hay ninguna licencia asignada a esta cuenta.",
            "Aucune licence n’est attribuée à ce compte.");
        // This message and Sync_LicenseUnavailable both describe a temporary outage of the license
        // service. Only the Sync_ form says that the retry will happen on its own.
        Add("Err_LicenseUnavailable",
            "Der Lizenzdienst ist vorübergehend nicht erreichbar. Bitte später erneut versuchen.",
            "The license service is temporarily unavailable. Please try again later.",
            "El servicio de licencias no está disponible temporalmente. Inténtelo más tarde.",
            "Le service de licences est temporairement indisponible. Veuillez réessayer plus tard.");
        Add("Err_AccessDenied",
            "Für diese Aktion fehlt die Berechtigung.",
            "This action is not permitted.",
            "No tiene permiso para esta acción.",
            "Cette action n’est pas autorisée.");
        Add("Err_NotFound",
            "Der Eintrag wurde auf dem Server nicht gefunden.",
            "The entry was not found on the server.",
            "No se encontró la entrada en el servidor.",
            "L’entrée est introuvable sur le serveur.");
        // Like every Err_ text, this message has no placeholder. It cannot show how much space is
        // used or how much is allowed.
        Add("Err_StorageFull",
            "Der Speicherplatz auf dem Server ist aufgebraucht.",
            "The storage space on the server is used up.",
            "El espacio de almacenamiento del servidor se ha agotado.",
            "L’espace de stockage du serveur est épuisé.");
        Add("Err_Server",
            "Der Server hat die Anfrage abgelehnt. Bitte später erneut versuchen.",
            "The server rejected the request. Please try again later.",
            "El servidor ha rechazado la solicitud. Inténtelo más tarde.",
            "Le serveur a refusé la demande. Veuillez réessayer plus tard.");
        // From here on, RegisterCommon adds a few more neutral labels and then two full-screen
        // notices. Each notice has a _Title and a _Message key.
        Add("Common_Address", "Anschrift", "Address", "Dirección", "Adresse");
        Add("Common_Status", "Status", "Status", "Estado", "Statut");
        Add("Common_Search", "Suchen…", "Search…", "Buscar…", "Rechercher…");
        Add("Common_ChooseFile", "Datei wählen…", "Choose file…", "Elegir archivo…", "Choisir un fichier…");
        // The French value continues on the next line because the call wraps. It is still the
        // fifth argument, so it belongs to French.
        Add("Common_LocalEncrypted", "Lokal verschlüsselt", "Locally encrypted", "Cifrado localmente",
            "Chiffré localement");
        // The title and the message of one notice are separate keys with a shared prefix. Each of
        // the two needs all four translations.
        Add("SecretService_Title", "Schlüsselbund erforderlich", "Keyring required", "Se requiere un llavero",
            "Trousseau requis");
        // Each language is built from several literals joined with +. Every piece except the last
        // ends in a space, and removing one would run two words together. The text tells the user
        // that the app stops before creating a key or writing data while no Secret Service keyring
        // can be reached.
        Add("SecretService_Message",
            "Focus Family verschlüsselt alle Daten auf diesem Gerät und bewahrt den Schlüssel "
            + "im Schlüsselbund des Systems auf. Auf diesem Linux-System ist kein Secret "
            + "Service erreichbar. Bitte GNOME Keyring oder KDE Wallet (mit Secret-Service-"
            + "Schnittstelle) installieren und entsperren und die App danach erneut starten. "
            + "Ohne Schlüsselbund wird kein Schlüssel angelegt und es werden keine Daten "
            + "geschrieben.",
            "Focus Family encrypts all data on this device and keeps the key in the system "
            + "keyring. No Secret Service is reachable on this Linux system. Please install "
            + "and unlock GNOME Keyring or KDE Wallet (with the Secret Service interface) and "
            + "start the app again. Without a keyring no key is created and no data is written.",
            "Focus Family cifra todos los datos de este dispositivo y guarda la clave en el "
            + "llavero del sistema. En este sistema Linux no hay ningún Secret Service "
            + "disponible. Instale y desbloquee GNOME Keyring o KDE Wallet (con la interfaz "
            + "Secret Service) y vuelva a iniciar la aplicación. Sin llavero no se crea ninguna "
            + "clave ni se escriben datos.",
            "Focus Family chiffre toutes les données de cet appareil et conserve la clé dans "
            + "le trousseau du système. Aucun Secret Service n’est joignable sur ce système "
            + "Linux. Installez et déverrouillez GNOME Keyring ou KDE Wallet (avec l’interface "
            + "Secret Service), puis relancez l’application. Sans trousseau, aucune clé n’est "
            + "créée et aucune donnée n’est écrite.");
        // This notice pairs with IncompatibleData_Message below. Together they cover local data
        // written by a newer app version.
        Add("IncompatibleData_Title", "Daten nicht kompatibel", "Incompatible data", "Datos incompatibles",
            "Données incompatibles");
        // The message assures the user that the data stays unchanged. It asks for an app update
        // rather than offering any repair, and it has no placeholder for version numbers.
        Add("IncompatibleData_Message",
            "Die lokalen Daten wurden mit einer neueren Version dieser App erstellt und "
            + "können mit dieser Version nicht geöffnet werden. Die Daten bleiben "
            + "unverändert erhalten. Bitte die aktuelle Version der App installieren.",
            "Your local data was created with a newer version of this app and cannot be "
            + "opened with this version. Your data remains untouched. Please install the "
            + "latest version of the app.",
            "Sus datos locales se crearon con una versión más reciente de esta aplicación y "
            + "no se pueden abrir con esta versión. Sus datos permanecen intactos. Instale la "
            + "versión más reciente de la aplicación.",
            "Vos données locales ont été créées avec une version plus récente de cette "
            + "application et ne peuvent pas être ouvertes avec cette version. Vos données "
            + "restent intactes. Veuillez installer la dernière version de l'application.");
    }
    /// <summary>
    /// Registers the sidebar and search labels, the sync status line and its failure states, the
    /// lock screen, the license reminders, the app-lock setup dialog and the offline-lock messages.
    /// Like the other two registration methods, its only work is calling Add.
    /// </summary>
    private static void RegisterNav()
    {
        Add("Nav_Today", "Heute", "Today", "Hoy", "Aujourd’hui");
        Add("Nav_Cases", "Fälle", "Cases", "Casos", "Cas");

        // Collapse and expand are two labels for one sidebar toggle, one for each state. Both need
        // to exist for every language.
        Add("Nav_CollapseSidebar", "Seitenleiste ausblenden", "Collapse sidebar", "Contraer la barra lateral",
            "Réduire la barre latérale");
        Add("Nav_ExpandSidebar", "Seitenleiste einblenden", "Expand sidebar", "Expandir la barra lateral",
            "Développer la barre latérale");
        Add("Nav_License", "Lizenz", "License", "Licencia", "Licence");
        Add("Nav_Calendar", "Kalender", "Calendar", "Calendario", "Calendrier");
        Add("Nav_Tasks", "Aufgaben", "Tasks", "Tareas", "Tâches");
        Add("Nav_Time", "Zeiterfassung", "Time tracking", "Registro de tiempo", "Suivi du temps");
        Add("Nav_Ai", "KI-Assistent", "AI assistant", "Asistente de IA", "Assistant IA");
        // The value is the same word in all four languages. All four arguments are still passed,
        // so every language has its own entry.
        Add("App_Subtitle", "Desktop", "Desktop", "Desktop", "Desktop");
        // The watermark lists the kinds of items that can be searched: cases, appointments, tasks
        // and media. If search covers a new kind of item, this list needs editing in all four
        // languages.
        Add("Search_Watermark", "Fälle, Termine, Aufgaben, Medien durchsuchen…",
            "Search cases, appointments, tasks, media…", "Buscar casos, citas, tareas, medios…",
            "Rechercher cas, rendez-vous, tâches, médias…");
        Add("Search_NoResults", "Keine Treffer", "No results", "Sin resultados", "Aucun résultat");
        // {0} takes one value and appears after the middle dot. With {0} set to "14:05", the
        // English text reads "Synced · 14:05". The state with no sync yet has its own text,
        // Sync_Never.
        Add("Sync_Last", "Synchronisiert · {0}", "Synced · {0}", "Sincronizado · {0}",
            "Synchronisé · {0}");
        // {0} is the sent count and {1} is the received count. With 4 and 7, the English text
        // reads "Synced · 4 sent, 7 received". The counts are inserted as numbers with no singular
        // form, so 1 reads "1 sent".
        Add("Sync_Summary", "Synchronisiert · {0} gesendet, {1} empfangen",
            "Synced · {0} sent, {1} received", "Sincronizado · {0} enviados, {1} recibidos",
            "Synchronisé · {0} envoyés, {1} reçus");
        // The text starts with a comma and a space and has no subject, so it only reads correctly
        // after Sync_Summary. Adding ", 2 files" to "Synced · 4 sent, 7 received" gives "Synced ·
        // 4 sent, 7 received, 2 files".
        Add("Sync_SummaryFiles", ", {0} Dateien", ", {0} files", ", {0} archivos", ", {0} fichiers");
        // This is the same kind of suffix as Sync_SummaryFiles, with {0} as the conflict count.
        // The plural noun is fixed, so 1 reads "1 conflicts".
        Add("Sync_SummaryConflicts", ", {0} Konflikte", ", {0} conflicts", ", {0} conflictos",
            ", {0} conflits");
        // The text starts with a spaced middle dot instead of a comma and has no placeholder. It
        // reads as a closing note after the summary and its count suffixes.
        Add("Sync_SummaryFullResync", " · Datenbestand vollständig mit dem Server abgeglichen",
            " · Data fully reconciled with the server", " · Datos conciliados por completo con el servidor",
            " · Données entièrement rapprochées avec le serveur");
        Add("Sync_Never", "Verbunden – noch nicht synchronisiert", "Connected – not synced yet",
            "Conectado – aún sin sincronizar", "Connecté – pas encore synchronisé");
        // The status line says why sync stopped and what unblocks it. LockSetup_Title and
        // LockSetup_Message below carry the matching dialog text.
        Add("AppLock_RequiredSyncPaused",
            "App-Sperre erforderlich – Sync pausiert, bis PIN/Biometrie eingerichtet ist.",
            "App lock required – sync paused until a PIN/biometrics is set up.",
            "Bloqueo requerido – sincronización en pausa hasta configurar PIN/biometría.",
            "Verrouillage requis – synchronisation en pause jusqu’à configuration du code/biométrie.");
        // The Sync_ status texts that follow are each one line describing why sync is not running.
        // Several of them end by saying that local data remains available.
        Add("Sync_DeviceRemovedStatus", "Gerät im Admin-Panel entfernt – Sync unterbrochen",
            "Device removed in admin panel – sync stopped",
            "Dispositivo eliminado en el panel – sincronización detenida",
            "Appareil supprimé dans le panneau – synchronisation arrêtée");
        Add("Sync_LoginRequired", "Anmeldung nötig", "Sign-in required", "Inicio de sesión necesario",
            "Connexion requise");
        // Each language is made of two literals, and the space at the end of the first one keeps
        // the words apart. The text names no specific administrator and no contact.
        Add("Sync_NoSeat",
            "Kein Seat zugewiesen – Synchronisierung pausiert. Bitte an die Administration wenden; "
            + "lokale Daten bleiben verfügbar.",
            "No seat assigned – sync paused. Please contact your administration; local data remains "
            + "available.",
            "Sin puesto asignado – sincronización en pausa. Póngase en contacto con su administración; "
            + "los datos locales siguen disponibles.",
            "Aucun siège attribué – synchronisation en pause. Contactez votre administration ; les "
            + "données locales restent disponibles.");
        // The wording says sync will retry later, unlike Sync_LicenseRequired. That entry says
        // sync stays disabled until a valid license is present.
        Add("Sync_LicenseUnavailable",
            "Lizenzdienst vorübergehend nicht erreichbar – Synchronisierung wird später erneut versucht. "
            + "Lokale Daten bleiben verfügbar.",
            "Licence service temporarily unavailable – sync will retry later. Local data remains "
            + "available.",
            "Servicio de licencias no disponible temporalmente – la sincronización se reintentará. Los "
            + "datos locales siguen disponibles.",
            "Service de licence temporairement indisponible – nouvelle tentative plus tard. Les "
            + "données locales restent disponibles.");
        Add("Sync_LicenseRequired",
            "Keine aktive Lizenz – die Synchronisierung ist deaktiviert, bis eine gültige Lizenz "
            + "vorliegt. Lokale Daten bleiben verfügbar.",
            "No active licence – synchronisation is disabled until a valid licence is present. Local "
            + "data remains available.",
            "Sin licencia activa – la sincronización está desactivada hasta que exista una licencia "
            + "válida. Los datos locales siguen disponibles.",
            "Aucune licence active – la synchronisation est désactivée jusqu’à l’obtention d’une "
            + "licence valide. Les données locales restent disponibles.");
        Add("Sync_DeviceDenied",
            "Dieses Gerät ist für den Server-Zugriff derzeit nicht zugelassen. Bitte an die "
            + "Administration wenden; lokale Daten bleiben verfügbar.",
            "This device is currently not authorised for server access. Please contact your "
            + "administration; local data remains available.",
            "Este dispositivo no está autorizado actualmente para acceder al servidor. Póngase en "
            + "contacto con su administración; los datos locales siguen disponibles.",
            "Cet appareil n'est actuellement pas autorisé à accéder au serveur. Contactez votre "
            + "administration ; les données locales restent disponibles.");
        // The text gives no number for the device limit, because it has no placeholder. The user
        // only learns that the maximum is reached and that a device has to be removed in the admin
        // panel.
        Add("Sync_DeviceLimit",
            "Dieser Nutzer ist bereits auf der maximal erlaubten Anzahl an Geräten angemeldet. "
            + "Bitte zuerst ein Gerät im Admin-Panel entfernen.",
            "This user is already signed in on the maximum number of devices allowed. Please remove a "
            + "device in the admin panel first.",
            "Este usuario ya ha iniciado sesión en el número máximo de dispositivos permitidos. "
            + "Primero elimine un dispositivo en el panel de administración.",
            "Cet utilisateur est déjà connecté sur le nombre maximal d'appareils autorisés. Supprimez "
            + "d'abord un appareil dans le panneau d'administration.");
        // This is the most general refusal among the Sync_ texts. It names no cause, unlike
        // Sync_DeviceDenied, Sync_NoSeat and Sync_LicenseRequired.
        Add("Sync_Forbidden",
            "Zugriff vom Server abgelehnt – Synchronisierung pausiert. Lokale Daten bleiben verfügbar.",
            "Access denied by the server – sync paused. Local data remains available.",
            "Acceso denegado por el servidor – sincronización en pausa. Los datos locales siguen "
            + "disponibles.",
            "Accès refusé par le serveur – synchronisation en pause. Les données locales restent "
            + "disponibles.");
        Add("Server_LoginNow", "Jetzt anmelden", "Sign in", "Iniciar sesión", "Se connecter");
        // The Lock_ entries below are the lock screen's title, badge, prompt, button and fallback
        // texts.
        Add("Lock_Title", "App gesperrt", "App locked", "App bloqueada", "Application verrouillée");
        Add("Lock_Protected", "Geschützt", "Protected", "Protegido", "Protégé");
        Add("Lock_EnterPin", "Bitte PIN eingeben, um fortzufahren.", "Enter your PIN to continue.",
            "Introduzca su PIN para continuar.", "Saisissez votre code PIN pour continuer.");
        Add("Lock_Unlock", "Entsperren", "Unlock", "Desbloquear", "Déverrouiller");
        // The value is a short action phrase, not a full sentence. It contains the app's name in
        // each language.
        Add("Lock_BiometricReason", "Focus Family entsperren", "Unlock Focus Family",
            "Desbloquear Focus Family", "Déverrouiller Focus Family");
        // The On and Off labels are two separate keys, so a control shows one or the other
        // according to its state.
        Add("Toggle_On", "Ein", "On", "Activado", "Activé");
        Add("Toggle_Off", "Aus", "Off", "Desactivado", "Désactivé");
        // The message has no count, so it does not tell the user how many attempts are left. After
        // too many attempts, Lock_TooManyAttempts carries the waiting time.
        Add("Pin_Wrong", "Falsche PIN. Bitte erneut versuchen.", "Wrong PIN. Please try again.",
            "PIN incorrecto. Inténtelo de nuevo.", "Code PIN incorrect. Veuillez réessayer.");
        // {0:0} uses the custom numeric format "0", which prints the value with no decimals. With
        // 29.6 the English text reads "Please wait 30 seconds". The format item is identical in
        // all four languages.
        Add("Lock_TooManyAttempts", "Zu viele Fehlversuche. Bitte {0:0} Sekunden warten.",
            "Too many failed attempts. Please wait {0:0} seconds.",
            "Demasiados intentos fallidos. Espere {0:0} segundos.",
            "Trop de tentatives échouées. Veuillez patienter {0:0} secondes.");
        // The hint describes a second unlock path: sign in with server credentials, then choose a
        // new PIN. Lock_CredentialUnlock and Lock_NewPinHint are the button and the follow-up
        // message for that path.
        Add("Lock_CredentialUnlockHint",
            "Alternativ mit den Server-Zugangsdaten anmelden und danach eine neue PIN vergeben.",
            "Alternatively, sign in with your server credentials and set a new PIN afterwards.",
            "Como alternativa, inicie sesión con sus credenciales del servidor y establezca un nuevo "
            + "PIN.",
            "Vous pouvez aussi vous connecter avec vos identifiants serveur puis définir un nouveau "
            + "code PIN.");
        // The Spanish value is split across two lines as "Inicio de sesión del " + "servidor". The
        // trailing space in the first piece is needed to keep the last two words apart.
        Add("Lock_CredentialUnlock", "Server-Anmeldung", "Server sign-in", "Inicio de sesión del "
            + "servidor", "Connexion serveur");
        Add("Lock_NewPinHint",
            "Anmeldung erfolgreich. Bitte jetzt eine neue PIN vergeben.",
            "Sign-in successful. Please set a new PIN now.",
            "Inicio de sesión correcto. Establezca ahora un nuevo PIN.",
            "Connexion réussie. Définissez maintenant un nouveau code PIN.");
        // The LicenseReminder_ texts come in two levels, Daily and Urgent. Only the Urgent one
        // warns that the app will be locked.
        Add("LicenseReminder_Title", "Lizenzvalidierung", "License validation",
            "Validación de licencia", "Validation de licence");
        // The threshold of 3 days is written into each translation instead of being passed as an
        // argument. Changing it means editing all four strings.
        Add("LicenseReminder_Daily",
            "Die Lizenz wurde seit mehr als 3 Tagen nicht validiert. Bitte in den nächsten Tagen eine "
            + "Internetverbindung herstellen, damit die Lizenz bestätigt werden kann.",
            "Your license has not been validated for more than 3 days. Please connect to the internet "
            + "within the next days so the license can be confirmed.",
            "Su licencia no se ha validado durante más de 3 días. Conéctese a internet en los próximos "
            + "días para confirmar la licencia.",
            "Votre licence n'a pas été validée depuis plus de 3 jours. Veuillez vous connecter à "
            + "internet dans les prochains jours afin de confirmer la licence.");
        // The 5-day and 10-day figures are literal text in all four languages. The 10 days must
        // match the figure in LicenseValidation_Message.
        Add("LicenseReminder_Urgent",
            "Dringend: Die Lizenz wurde seit mehr als 5 Tagen nicht validiert. Bitte umgehend eine "
            + "Internetverbindung herstellen – nach 10 Tagen ohne Validierung wird die App gesperrt.",
            "Urgent: your license has not been validated for more than 5 days. Please connect to the "
            + "internet as soon as possible – after 10 days without validation the app will be locked.",
            "Urgente: su licencia no se ha validado durante más de 5 días. Conéctese a internet lo antes "
            + "posible; tras 10 días sin validación, la aplicación se bloqueará.",
            "Urgent : votre licence n'a pas été validée depuis plus de 5 jours. Connectez-vous à "
            + "internet au plus vite – après 10 jours sans validation, l'application sera verrouillée.");
        Add("LicenseValidation_Title", "Lizenzvalidierung erforderlich",
            "License validation required", "Validación de licencia requerida",
            "Validation de licence requise");
        // This message repeats the 10-day figure as literal text and assures the user that local
        // data is kept. LicenseValidation_Action and LicenseValidation_Retry label its buttons.
        Add("LicenseValidation_Message",
            "Die Lizenz wurde seit mehr als 10 Tagen nicht validiert. Zum Fortfahren bitte eine "
            + "Internetverbindung herstellen und die Lizenz validieren. Die lokalen Daten bleiben "
            + "erhalten.",
            "Your license has not been validated for more than 10 days. Please connect to the "
            + "internet and validate the license to continue. Your local data is preserved.",
            "Su licencia no se ha validado durante más de 10 días. Conéctese a internet y valide la "
            + "licencia para continuar. Sus datos locales se conservan.",
            "Votre licence n'a pas été validée depuis plus de 10 jours. Connectez-vous à internet et "
            + "validez la licence pour continuer. Vos données locales sont conservées.");
        Add("LicenseValidation_Action", "Jetzt validieren", "Validate now", "Validar ahora",
            "Valider maintenant");
        Add("LicenseValidation_Retry", "Erneut versuchen", "Try again", "Reintentar", "Réessayer");
        // The failure text gives only the connection as the likely cause. It has no placeholder
        // for a server reason.
        Add("LicenseValidation_Failed",
            "Validierung fehlgeschlagen. Bitte Internetverbindung prüfen und erneut versuchen.",
            "Validation failed. Please check the internet connection and try again.",
            "La validación ha fallado. Compruebe la conexión a internet e inténtelo de nuevo.",
            "La validation a échoué. Vérifiez la connexion internet et réessayez.");
        // The next four keys form one confirmation: this button, then a dialog title, a body and a
        // confirm button. The body states that data is kept and an existing subscription is not
        // cancelled.
        Add("LicenseValidation_ContinueFree", "Lizenz entfernen und kostenlos weiter nutzen",
            "Remove license and continue with the free version",
            "Quitar la licencia y seguir con la versión gratuita",
            "Retirer la licence et continuer avec la version gratuite");
        Add("LicenseValidation_ContinueFreeTitle", "Kostenlos weiter nutzen?",
            "Continue with the free version?", "¿Seguir con la versión gratuita?",
            "Continuer avec la version gratuite ?");
        // Each language is four literals joined with +, and every piece except the last ends in a
        // space. The text promises that licensed features come back after the next successful
        // validation.
        Add("LicenseValidation_ContinueFreeMessage",
            "Die App läuft dann als kostenlose Version. Alle Daten bleiben erhalten; Funktionen, die "
            + "eine Lizenz voraussetzen, sind bis zur nächsten erfolgreichen Lizenzvalidierung nicht "
            + "verfügbar. Ein bestehendes Abonnement wird dadurch nicht gekündigt.",
            "The app will then run as the free version. All data is kept; features that require a "
            + "license are unavailable until the next successful license validation. An existing "
            + "subscription is not cancelled.",
            "La aplicación funcionará como versión gratuita. Se conservan todos los datos; las "
            + "funciones que requieren licencia no estarán disponibles hasta la próxima validación "
            + "correcta de la licencia. Una suscripción existente no se cancela.",
            "L’application fonctionnera alors en version gratuite. Toutes les données sont conservées ; "
            + "les fonctions nécessitant une licence restent indisponibles jusqu’à la prochaine "
            + "validation réussie de la licence. Un abonnement existant n’est pas résilié.");
        Add("LicenseValidation_ContinueFreeConfirm", "Kostenlos weiter", "Continue for free",
            "Seguir gratis", "Continuer gratuitement");
        // The LockSetup_ keys make up one dialog. It offers two ways forward: set up a PIN, or
        // disconnect from the server, which has its own confirmation message and button.
        Add("LockSetup_Title", "App-Sperre erforderlich", "App lock required",
            "Bloqueo de la aplicación obligatorio", "Verrouillage de l’application requis");
        Add("LockSetup_Message",
            "Die Organisation verlangt eine App-Sperre. Zum Fortfahren jetzt eine PIN einrichten.",
            "Your organization requires an app lock. Set up a PIN now to continue.",
            "Su organización exige un bloqueo de la aplicación. Configure ahora un PIN para continuar.",
            "Votre organisation exige un verrouillage de l’application. Configurez un code PIN "
            + "maintenant pour continuer.");
        // The French value is "Configurer le code " + "PIN". The trailing space in the first
        // literal separates the two words.
        Add("LockSetup_SetPin", "PIN einrichten", "Set up PIN", "Configurar PIN", "Configurer le code "
            + "PIN");
        Add("LockSetup_Disconnect", "Serververbindung trennen", "Disconnect from server",
            "Desconectar del servidor", "Se déconnecter du serveur");
        // The message explains what disconnecting ends: sync with the organization and the
        // app-lock requirement. LockSetup_DisconnectConfirm labels the button that confirms it.
        Add("LockSetup_DisconnectMessage",
            "Nach dem Trennen endet die Synchronisierung mit der Organisation. Die Pflicht zur "
            + "App-Sperre entfällt dann.",
            "After disconnecting, synchronization with your organization stops. The app lock "
            + "requirement then no longer applies.",
            "Tras desconectar, se detiene la sincronización con su organización. El bloqueo obligatorio "
            + "de la aplicación dejará de aplicarse.",
            "Après la déconnexion, la synchronisation avec votre organisation s’arrête. L’obligation de "
            + "verrouillage de l’application ne s’applique alors plus.");
        Add("LockSetup_DisconnectConfirm", "Trennen", "Disconnect", "Desconectar", "Déconnecter");
        // The offline-lock messages that follow are one per reason: missing, expired, invalid,
        // corrupt, or secure storage unavailable. The first four ask the user to connect or sign
        // in again.
        Add("OfflineLock_Title", "Offline-Zugriff gesperrt", "Offline access locked",
            "Acceso sin conexión bloqueado", "Accès hors ligne verrouillé");
        Add("OfflineLock_Missing",
            "Für dieses Gerät liegt keine gültige Offline-Freigabe des Organisationsservers vor. "
            + "Zum Fortfahren ist eine Verbindung mit dem Server nötig.",
            "This device has no valid offline authorization from the organization server. Connect "
            + "to the server to continue.",
            "Este dispositivo no tiene una autorización sin conexión válida del servidor de la "
            + "organización. Conéctese al servidor para continuar.",
            "Cet appareil ne dispose d'aucune autorisation hors ligne valide du serveur de "
            + "l'organisation. Connectez-vous au serveur pour continuer.");
        Add("OfflineLock_Expired",
            "Der erlaubte Offline-Zeitraum ist abgelaufen. Bitte erneut am Organisationsserver "
            + "anmelden.",
            "The allowed offline period has expired. Please sign in to the organization server "
            + "again.",
            "El período sin conexión permitido ha expirado. Inicie sesión de nuevo en el servidor de "
            + "la organización.",
            "La période hors ligne autorisée a expiré. Veuillez vous reconnecter au serveur de "
            + "l'organisation.");
        Add("OfflineLock_Invalid",
            "Die Offline-Freigabe dieses Geräts ist ungültig. Bitte erneut am Organisationsserver "
            + "anmelden.",
            "This device's offline authorization is invalid. Please sign in to the organization "
            + "server again.",
            "La autorización sin conexión de este dispositivo no es válida. Inicie sesión de nuevo en "
            + "el servidor de la organización.",
            "L'autorisation hors ligne de cet appareil n'est pas valide. Veuillez vous reconnecter au "
            + "serveur de l'organisation.");
        Add("OfflineLock_Corrupt",
            "Die Offline-Freigabe dieses Geräts ist beschädigt. Bitte erneut am Organisationsserver "
            + "anmelden.",
            "This device's offline authorization is damaged. Please sign in to the organization "
            + "server again.",
            "La autorización sin conexión de este dispositivo está dañada. Inicie sesión de nuevo en "
            + "el servidor de la organización.",
            "L'autorisation hors ligne de cet appareil est endommagée. Veuillez vous reconnecter au "
            + "serveur de l'organisation.");
        // This is the only offline-lock reason that offers no way out through signing in. The text
        // says access stays locked for security reasons.
        Add("OfflineLock_StoreUnavailable",
            "Der sichere Speicher dieses Geräts ist derzeit nicht verfügbar. Der Zugriff bleibt aus "
            + "Sicherheitsgründen gesperrt.",
            "The secure storage on this device is currently unavailable. Access remains locked for "
            + "security reasons.",
            "El almacenamiento seguro de este dispositivo no está disponible actualmente. El acceso "
            + "permanece bloqueado por seguridad.",
            "Le stockage sécurisé de cet appareil est actuellement indisponible. L'accès reste verrouillé "
            + "pour des raisons de sécurité.");
        // Reconnect and Sign in are separate button labels for the offline-lock screen.
        // OfflineLock_DataSafe is a one-line reassurance that can be shown with either of them.
        Add("OfflineLock_Reconnect", "Erneut verbinden", "Reconnect", "Reconectar", "Reconnecter");
        Add("OfflineLock_Relogin", "Anmelden", "Sign in", "Iniciar sesión", "Se connecter");
        Add("OfflineLock_DataSafe", "Die lokalen Daten bleiben erhalten.",
            "Your local data is preserved.", "Sus datos locales se conservan.", "Vos données locales sont conservées.");
    }
    /// <summary>
    /// Registers the Today view's labels, the birthday list, the reminder window texts and the
    /// reminder settings hint. Like the other two methods, it does nothing but call Add.
    /// </summary>
    private static void RegisterToday()
    {
        Add("Today_Next", "Nächster Termin", "Next appointment", "Próxima cita", "Prochain rendez-vous");
        Add("Today_Prepare", "Vorbereiten", "Prepare", "Preparar", "Préparer");
        Add("Today_AppointmentsToday", "Termine heute", "Appointments today", "Citas de hoy",
            "Rendez-vous du jour");
        // This is a complete sentence for an empty appointment list. It is a different text from
        // Today_AppointmentsToday, which is only a heading.
        Add("Today_NoAppointments", "Für heute sind keine Termine geplant.",
            "No appointments are planned for today.", "No hay citas previstas para hoy.",
            "Aucun rendez-vous n’est prévu aujourd’hui.");
        Add("Today_FollowUpOpen", "Nachbereitung offen", "Follow-up open", "Seguimiento pendiente",
            "Suivi en attente");
        Add("Today_OpenTasks", "Offene Aufgaben", "Open tasks", "Tareas abiertas", "Tâches ouvertes");
        Add("Today_NoOpenTasks", "Keine offenen Aufgaben.", "No open tasks.", "No hay tareas abiertas.",
            "Aucune tâche ouverte.");
        // The prefix ends with a spaced middle dot and has no placeholder. It only reads correctly
        // when followed by further text, such as "Today · " + "12 cases · 3 open tasks".
        Add("Today_TodayPrefix", "Heute · ", "Today · ", "Hoy · ", "Aujourd’hui · ");
        // {0} is the number of cases and {1} the number of open tasks. With 12 and 3, the English
        // text reads "12 cases · 3 open tasks". The French "cas" is the same in singular and
        // plural.
        Add("Today_Stats", "{0} Fälle · {1} offene Aufgaben", "{0} cases · {1} open tasks",
            "{0} casos · {1} tareas abiertas", "{0} cas · {1} tâches ouvertes");
        // {0} takes the due value already formatted as text. A task with no due date uses
        // Today_TaskNoDate instead.
        Add("Today_TaskDue", "fällig {0}", "due {0}", "vence {0}", "échéance {0}");
        Add("Today_TaskNoDate", "ohne Termin", "no due date", "sin fecha", "sans échéance");
        Add("Birthdays_Title", "Geburtstage", "Birthdays", "Cumpleaños", "Anniversaires");
        Add("Birthdays_ShowAll", "Alle Geburtstage", "All birthdays", "Todos los cumpleaños",
            "Tous les anniversaires");
        // The empty-state text names the rule for the list: only participants of active cases with
        // a recorded date of birth.
        Add("Birthdays_Empty",
            "Für Beteiligte aktiver Fälle ist noch kein Geburtsdatum erfasst.",
            "No date of birth has been recorded for participants in active cases yet.",
            "Aún no se ha registrado ninguna fecha de nacimiento de participantes de casos activos.",
            "Aucune date de naissance n’est encore enregistrée pour les participants aux dossiers actifs.");
        // Today, tomorrow and "in {0} days" are separate keys, so the wording for 0 and 1 day does
        // not go through the numeric template.
        Add("Birthdays_Today", "heute", "today", "hoy", "aujourd’hui");
        Add("Birthdays_Tomorrow", "morgen", "tomorrow", "mañana", "demain");
        // With {0} set to 5, the English text reads "in 5 days". The noun is always plural, which
        // is why the separate words for today and tomorrow exist.
        Add("Birthdays_InDays", "in {0} Tagen", "in {0} days", "en {0} días", "dans {0} jours");
        // {0} is the age. The French text adds the word "ans", so 40 reads "aura 40 ans", while
        // the other languages put the number alone.
        Add("Birthdays_TurnsAge", "wird {0}", "turns {0}", "cumple {0}", "aura {0} ans");
        Add("Menu_Birthdays", "Geburtstage …", "Birthdays …", "Cumpleaños …", "Anniversaires …");
        Add("Reminder_Title", "Erinnerung", "Reminder", "Recordatorio", "Rappel");
        // {0} is the time and {1} the text after the colon. With "09:30" and "Team meeting", the
        // English text reads "Appointment at 09:30: Team meeting". French adds a space before the
        // colon.
        Add("Reminder_Appointment", "Termin um {0}: {1}", "Appointment at {0}: {1}",
            "Cita a las {0}: {1}", "Rendez-vous à {0} : {1}");
        // The neutral variant has only the time slot and no slot for a title. It fits the rule in
        // Settings_RemindersHint that no names are shown while the app is locked or covered.
        Add("Reminder_AppointmentNeutral", "Anstehender Termin um {0}",
            "Upcoming appointment at {0}", "Próxima cita a las {0}", "Rendez-vous à venir à {0}");
        // {0} is a number of minutes, and the unit "min" is fixed text in every language.
        Add("Reminder_Travel", "Fahrzeit {0} min", "Travel time {0} min", "Trayecto {0} min",
            "Trajet {0} min");
        // The template has three format items in the same order in all languages, with {2} as the
        // age; with 40, the English text ends "turns 40 today". The English and French values are
        // each split across two literals, and the space before the line break keeps "{2}" and the
        // following word apart.
        Add("Reminder_Birthday", "Geburtstag: {0} ({1}) wird heute {2}", "Birthday: {0} ({1}) turns {2} "
            + "today", "Cumpleaños: {0} ({1}) cumple hoy {2}", "Anniversaire : {0} ({1}) a {2} ans "
            + "aujourd’hui");
        // The singular and plural neutral birthday messages are separate keys. Only the plural one
        // takes a count, in {0}, and neither names anyone.
        Add("Reminder_BirthdayNeutralOne", "Heute hat eine beteiligte Person Geburtstag.",
            "A participant has a birthday today.", "Hoy cumple años una persona participante.",
            "Une personne participante fête son anniversaire aujourd’hui.");
        // With {0} set to 3, the English text reads "3 participants have a birthday today". A
        // count of 1 should use Reminder_BirthdayNeutralOne, which avoids the plural noun.
        Add("Reminder_BirthdayNeutralMany", "Heute haben {0} beteiligte Personen Geburtstag.",
            "{0} participants have a birthday today.", "Hoy cumplen años {0} personas participantes.",
            "{0} personnes participantes fêtent leur anniversaire aujourd’hui.");
        Add("Settings_BirthdayReminders", "Geburtstagserinnerungen", "Birthday reminders",
            "Recordatorios de cumpleaños", "Rappels d’anniversaire");
        // The hint states the 8:00 start time for birthday reminders as literal text in each
        // language, written the French way as "8 h 00". It also states that the reminder window
        // shows no names while the app is locked or covered.
        Add("Settings_RemindersHint",
            "Solange Focus Family geöffnet ist, erscheint ein Hinweisfenster zur eingestellten "
            + "Vorlaufzeit eines Termins und ab 8:00 Uhr am Geburtstag von Beteiligten aktiver Fälle. "
            + "Ist die App gesperrt oder verdeckt, zeigt das Fenster keine Namen.",
            "While Focus Family is open, a reminder window appears at an appointment’s reminder time "
            + "and from 8:00 on the birthday of participants in active cases. While the app is locked "
            + "or covered, the window shows no names.",
            "Mientras Focus Family está abierto, aparece una ventana de aviso a la hora de recordatorio "
            + "de una cita y a partir de las 8:00 el día del cumpleaños de los participantes de casos "
            + "activos. Si la app está bloqueada u oculta, la ventana no muestra nombres.",
            "Tant que Focus Family est ouvert, une fenêtre de rappel s’affiche à l’heure de rappel d’un "
            + "rendez-vous et à partir de 8 h 00 le jour de l’anniversaire des participants aux dossiers "
            + "actifs. Lorsque l’app est verrouillée ou masquée, la fenêtre n’affiche aucun nom.");
    }
}
