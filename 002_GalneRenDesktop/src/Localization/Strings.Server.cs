/*
 * Registers the texts for the server connection and sign-in screen, the setup-link confirmation
 * steps, and the sign-in and sync failure messages. Each entry is an Add call with a key followed
 * by German, English, Spanish and French text. Many entries are composite format strings using
 * {0}, and SetupLink_OrgBody also uses {1} and {2}. Whichever language is chosen receives the same
 * arguments, so every translation of an entry must use the same placeholder numbers. The Server_
 * keys are split into two runs, with the SetupLink_ group in between.
 */
namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    private static void RegisterServer()
    {
        Add("Server_Title", "Serververbindung", "Server connection", "Conexión al servidor", "Connexion au serveur");
        // The intro says the app works purely locally without a connection, so the later messages
        // describing the device or connection state assume that local mode.
        Add("Server_Intro", "Optional: mit dem Träger-Server synchronisieren. Ohne Verbindung arbeitet die App rein lokal.", "Optional: sync with the organization server. Without a connection the app works purely locally.", "Opcional: sincronización con el servidor de la organización. Sin conexión la app funciona solo localmente.", "Facultatif : synchroniser avec le serveur de l’organisme. Sans connexion, l’application fonctionne uniquement en local.");
        Add("Server_Address", "Serveradresse", "Server address", "Dirección del servidor", "Adresse du serveur");
        // Server_Connect and SetupLink_Connect hold the same texts in all four languages but are
        // separate keys.
        Add("Server_Connect", "Verbinden", "Connect", "Conectar", "Se connecter");
        Add("Server_Email", "E-Mail", "Email", "Correo electrónico", "E-mail");
        Add("Server_Password", "Passwort", "Password", "Contraseña", "Mot de passe");
        Add("Server_MfaCode", "Authenticator-Code", "Authenticator code", "Código del autenticador", "Code d’authentification");
        Add("Server_Login", "Anmelden", "Sign in", "Iniciar sesión", "Se connecter");
        Add("Server_SyncNow", "Jetzt synchronisieren", "Sync now", "Sincronizar ahora", "Synchroniser maintenant");
        Add("Server_Disconnect", "Trennen", "Disconnect", "Desconectar", "Déconnecter");
        Add("Server_Connecting", "Verbindung wird hergestellt…", "Connecting…", "Conectando…", "Connexion…");
        // {0} receives whatever value the caller passes. For example, with the argument srv1 the
        // English text reads "Connected to srv1. Please sign in now." and the German reads
        // "Verbunden mit srv1. Bitte jetzt anmelden.".
        Add("Server_ConnectedLogin", "Verbunden mit {0}. Bitte jetzt anmelden.", "Connected to {0}. Please sign in now.", "Conectado a {0}. Inicie sesión ahora.", "Connecté à {0}. Veuillez vous connecter maintenant.");
        Add("Server_LoggingIn", "Anmeldung läuft…", "Signing in…", "Iniciando sesión…", "Connexion en cours…");
        Add("Server_Authenticated", "Angemeldet. Synchronisieren ist jetzt möglich.", "Signed in. You can now synchronize.", "Sesión iniciada. Ya puede sincronizar.", "Connecté. Vous pouvez maintenant synchroniser.");
        Add("Server_EnterMfa", "Bitte den Code aus der Authenticator-App eingeben.", "Please enter the code from your authenticator app.", "Introduzca el código de su app de autenticación.", "Veuillez saisir le code de votre application d’authentification.");
        // The word passkey is left untranslated in the Spanish and French texts.
        Add("Server_PasskeyButton", "Mit Passkey anmelden", "Sign in with passkey", "Iniciar sesión con passkey", "Se connecter avec un passkey");
        Add("Server_OrganizationButton", "Mit Organisationskonto anmelden", "Sign in with organization account", "Iniciar sesión con la cuenta de la organización", "Se connecter avec le compte de l’organisation");
        // This is the named variant of the button above: {0} is placed directly after the verb
        // phrase, e.g. "Sign in with" followed by the argument. The unnamed variant has no
        // placeholder.
        Add("Server_OrganizationButtonNamed", "Mit {0} anmelden", "Sign in with {0}", "Iniciar sesión con {0}", "Se connecter avec {0}");
        Add("Server_OrganizationOnlyHint", "Die Anmeldung erfolgt über das Organisationskonto.", "Sign-in uses the organization account.", "El inicio de sesión se realiza con la cuenta de la organización.", "La connexion s’effectue avec le compte de l’organisation.");
        Add("Server_OrganizationBrowser", "Die Anmeldung mit dem Organisationskonto wird im Browser fortgesetzt.", "Sign-in with the organization account continues in the browser.", "El inicio de sesión con la cuenta de la organización continúa en el navegador.", "La connexion avec le compte de l’organisation se poursuit dans le navigateur.");
        // The three Browser texts each give a different reason why sign-in moves to the browser
        // (SSO, passkey, required password change). Each one ends by saying what to do there.
        Add("Server_SsoBrowser", "Dieses Konto verwendet Single Sign-On (SSO). Die Anmeldung wird im Browser fortgesetzt – dort die SSO-Anmeldung wählen.", "This account uses single sign-on (SSO). Sign-in continues in the browser – choose the SSO sign-in there.", "Esta cuenta usa el inicio de sesión único (SSO). El inicio de sesión continúa en el navegador: elija allí el inicio de sesión SSO.", "Ce compte utilise l’authentification unique (SSO). La connexion se poursuit dans le navigateur – choisissez-y la connexion SSO.");
        Add("Server_PasskeyBrowser", "Dieses Konto verwendet die Anmeldung per Passkey. Die Anmeldung wird im Browser fortgesetzt – dort mit dem Passkey bestätigen.", "This account uses passkey sign-in. Sign-in continues in the browser – confirm there with your passkey.", "Esta cuenta usa el inicio de sesión con passkey. El inicio de sesión continúa en el navegador: confírmelo allí con su passkey.", "Ce compte utilise la connexion par passkey. La connexion se poursuit dans le navigateur – confirmez-y avec votre passkey.");
        Add("Server_PasswordChangeBrowser", "Für dieses Konto muss zuerst ein eigenes Passwort festgelegt werden. Die Anmeldung wird im Browser fortgesetzt – dort das Startpasswort ersetzen.", "This account must set its own password first. Sign-in continues in the browser – replace the initial password there.", "Esta cuenta debe establecer primero su propia contraseña. El inicio de sesión continúa en el navegador: sustituya allí la contraseña inicial.", "Ce compte doit d’abord définir son propre mot de passe. La connexion se poursuit dans le navigateur – remplacez-y le mot de passe initial.");
        // This version has no placeholder; Server_LoginFailedEx further down carries the failure
        // detail in {0}.
        Add("Server_LoginFailed", "Anmeldung fehlgeschlagen. E-Mail/Passwort prüfen.", "Sign-in failed. Check email/password.", "Error al iniciar sesión. Compruebe el correo/contraseña.", "Échec de la connexion. Vérifiez l’e-mail/le mot de passe.");
        Add("Server_CancelSignIn", "Anmeldung abbrechen", "Cancel sign-in", "Cancelar inicio de sesión", "Annuler la connexion");
        Add("Server_ChangeServer", "Serveradresse ändern", "Change server address", "Cambiar la dirección del servidor", "Modifier l’adresse du serveur");
        // The hint states the rule that the server address can be changed only until the first
        // successful sign-in. Server_ChangeServerDone confirms that the address was removed.
        Add("Server_ChangeServerHint", "Die Anmeldung steht noch aus. Bis zur ersten erfolgreichen Anmeldung lässt sich die Serveradresse noch ändern.", "Sign-in is still pending. Until the first successful sign-in, the server address can still be changed.", "El inicio de sesión sigue pendiente. Hasta el primer inicio de sesión correcto, la dirección del servidor todavía puede cambiarse.", "La connexion est encore en attente. Jusqu’à la première connexion réussie, l’adresse du serveur peut encore être modifiée.");
        Add("Server_ChangeServerDone", "Serveradresse entfernt. Jetzt die richtige Adresse eingeben.", "Server address removed. Enter the correct address now.", "Dirección del servidor eliminada. Introduzca ahora la dirección correcta.", "Adresse du serveur supprimée. Saisissez maintenant la bonne adresse.");
        // {0} is a number of minutes. For example, with 10 the English reads "within 10 minutes".
        // Because the unit is fixed in the plural in every language, a value of 1 still reads "1
        // minutes".
        Add("Server_BrowserTimedOut", "Die Anmeldung im Browser wurde nicht innerhalb von {0} Minuten abgeschlossen. Bitte erneut anmelden.", "Sign-in in the browser was not completed within {0} minutes. Please sign in again.", "El inicio de sesión en el navegador no se completó en {0} minutos. Vuelva a iniciar sesión.", "La connexion dans le navigateur n’a pas été terminée en {0} minutes. Veuillez vous reconnecter.");
        Add("Server_BrowserCancelled", "Anmeldung abgebrochen.", "Sign-in cancelled.", "Inicio de sesión cancelado.", "Connexion annulée.");
        // The 502 is literal text in all four languages, given as an example status code; it is
        // not a placeholder.
        Add("Server_BrowserFailed", "Die Anmeldung im Browser ist fehlgeschlagen. Bitte erneut versuchen. Zeigt der Browser einen Serverfehler (z. B. 502), die Verwaltung informieren.", "Sign-in in the browser failed. Please try again. If the browser shows a server error (e.g. 502), inform the administration.", "El inicio de sesión en el navegador ha fallado. Inténtelo de nuevo. Si el navegador muestra un error del servidor (p. ej., 502), informe a la administración.", "La connexion dans le navigateur a échoué. Veuillez réessayer. Si le navigateur affiche une erreur du serveur (p. ex. 502), informez l’administration.");
        Add("Server_Syncing", "Wird synchronisiert…", "Synchronizing…", "Sincronizando…", "Synchronisation…");
        // In every language {0} follows a middle dot (·) directly after the signed-in phrase.
        Add("Server_SignedIn", "Angemeldet · {0}. Die Synchronisation läuft automatisch.", "Signed in · {0}. Synchronization runs automatically.", "Sesión iniciada · {0}. La sincronización se ejecuta automáticamente.", "Connecté · {0}. La synchronisation s’exécute automatiquement.");
        // The locked hint, the already-connected notice and the auto-sync hint all say that only
        // the administration can change or end the connection.
        Add("Server_LockedHint", "Die Verbindung ist fest eingerichtet und kann nur in der Verwaltung (Admin-Panel) getrennt werden.", "The connection is permanently set up and can only be removed in the administration (admin panel).", "La conexión está configurada de forma permanente y solo puede eliminarse en la administración (panel de administración).", "La connexion est configurée de façon permanente et ne peut être supprimée que dans l’administration (panneau d’administration).");
        Add("Server_AlreadyConnected", "Es ist bereits ein Server verbunden. Die Verbindung kann nur in der Verwaltung geändert werden.", "A server is already connected. The connection can only be changed in the administration.", "Ya hay un servidor conectado. La conexión solo puede cambiarse en la administración.", "Un serveur est déjà connecté. La connexion ne peut être modifiée que dans l’administration.");
        Add("Server_AutoSyncHint", "Die Synchronisation läuft automatisch im Hintergrund. Die Verbindung wird ausschließlich in der Verwaltung getrennt.", "Synchronization runs automatically in the background. The connection is ended only by the administration.", "La sincronización se ejecuta automáticamente en segundo plano. La conexión solo se finaliza desde la administración.", "La synchronisation s’exécute automatiquement en arrière-plan. La connexion n’est interrompue que par l’administration.");
        Add("Server_Disconnected", "Verbindung getrennt. Lokaler Modus aktiv.", "Disconnected. Local mode active.", "Desconectado. Modo local activo.", "Déconnecté. Mode local actif.");
        Add("Server_NoConnection", "Noch keine Serververbindung eingerichtet.", "No server connection set up yet.", "Aún no hay conexión al servidor configurada.", "Aucune connexion au serveur configurée pour l’instant.");
        // ConnectedTo and NotLoggedIn both put {0} after the server wording; NotLoggedIn appends
        // the sign-in state after a dash.
        Add("Server_ConnectedTo", "Verbunden mit {0}", "Connected to {0}", "Conectado a {0}", "Connecté à {0}");
        Add("Server_NotLoggedIn", "Server {0} – nicht angemeldet", "Server {0} – not signed in", "Servidor {0} – sin iniciar sesión", "Serveur {0} – non connecté");
        Add("Server_EnterAddress", "Bitte eine Serveradresse eingeben.", "Please enter a server address.", "Introduzca una dirección de servidor.", "Veuillez saisir une adresse de serveur.");
        // The failure detail goes into {0} after a colon. As in the other French texts here, the
        // French version puts a space before the colon.
        Add("Server_ConnectFailed", "Verbindung fehlgeschlagen: {0}", "Connection failed: {0}", "Error de conexión: {0}", "Échec de la connexion : {0}");

        // These texts describe a sequence: an invalid-link notice, a host confirmation with a
        // Check server button, an organization confirmation with a name line and a Connect button,
        // a progress text while credentials are retrieved, and an expired-link notice.
        Add("SetupLink_Invalid", "Der Anmeldelink ist ungültig oder unvollständig.", "The sign-in link is invalid or incomplete.", "El enlace de inicio de sesión no es válido o está incompleto.", "Le lien de connexion est invalide ou incomplet.");
        Add("SetupLink_HostTitle", "Server-Verbindung bestätigen", "Confirm server connection", "Confirmar la conexión con el servidor", "Confirmer la connexion au serveur");
        // Each \n\n inserts a blank line before and after the server shown for {0}, so the server
        // appears on its own line between the question and the warning.
        Add("SetupLink_HostBody", "Ein Einrichtungslink möchte Focus Family mit diesem Server verbinden:\n\n{0}\n\nNur fortfahren, wenn der Link von der eigenen Organisation stammt. Im nächsten Schritt wird nur der Server geprüft; Falldaten werden dabei nicht übertragen.", "A setup link wants to connect Focus Family to this server:\n\n{0}\n\nOnly continue if the link comes from your own organization. The next step only checks the server; no case data is transferred.", "Un enlace de configuración quiere conectar Focus Family con este servidor:\n\n{0}\n\nContinúe solo si el enlace procede de su propia organización. En el siguiente paso solo se comprueba el servidor; no se transfieren datos de casos.", "Un lien de configuration souhaite connecter Focus Family à ce serveur :\n\n{0}\n\nNe continuez que si le lien provient de votre propre organisation. L’étape suivante vérifie uniquement le serveur ; aucune donnée de dossier n’est transmise.");
        Add("SetupLink_CheckServer", "Server prüfen", "Check server", "Comprobar servidor", "Vérifier le serveur");
        Add("SetupLink_OrgTitle", "Mit dieser Organisation verbinden?", "Connect to this organization?", "¿Conectar con esta organización?", "Se connecter à cette organisation ?");
        // Three placeholders, each on its own line via \n: {0} server, {1} organization, {2}
        // instance ID. For example, with A, B and C the English begins "Server: A", "Organization:
        // B", "Instance ID: C", followed by a blank line and the upload warning. A translation
        // that drops or renumbers one of them omits or misplaces that value.
        Add("SetupLink_OrgBody", "Server: {0}\nOrganisation: {1}\nInstanz-ID: {2}\n\nNach der Anmeldung werden alle auf diesem Gerät gespeicherten Fälle auf den Server dieser Organisation hochgeladen und dort synchronisiert.", "Server: {0}\nOrganization: {1}\nInstance ID: {2}\n\nAfter sign-in, all cases stored on this device will be uploaded to this organization’s server and synchronized there.", "Servidor: {0}\nOrganización: {1}\nID de instancia: {2}\n\nTras iniciar sesión, todos los casos guardados en este dispositivo se subirán al servidor de esta organización y se sincronizarán allí.", "Serveur : {0}\nOrganisation : {1}\nID d’instance : {2}\n\nAprès la connexion, tous les dossiers enregistrés sur cet appareil seront téléversés sur le serveur de cette organisation et y seront synchronisés.");
        // {0} is a name shown in the app, supplied by the caller.
        Add("SetupLink_OrgName", "Name in der App: {0}", "Name in the app: {0}", "Nombre en la aplicación: {0}", "Nom dans l’application : {0}");
        Add("SetupLink_Connect", "Verbinden", "Connect", "Conectar", "Se connecter");
        Add("SetupLink_Claiming", "Zugangsdaten werden abgerufen…", "Retrieving credentials…", "Obteniendo credenciales…", "Récupération des identifiants…");
        // One message covers both an expired link and a link that was already used; the two cases
        // are not told apart.
        Add("SetupLink_Expired", "Der Anmeldelink ist abgelaufen oder wurde bereits verwendet. Bitte in der Verwaltung einen neuen Link erstellen.", "The sign-in link has expired or was already used. Please create a new link in the administration.", "El enlace de inicio de sesión ha caducado o ya se ha utilizado. Cree un nuevo enlace en la administración.", "Le lien de connexion a expiré ou a déjà été utilisé. Veuillez créer un nouveau lien dans l’administration.");

        // This variant of Server_LoginFailed carries the failure detail in {0}.
        Add("Server_LoginFailedEx", "Anmeldung fehlgeschlagen: {0}", "Sign-in failed: {0}", "Error al iniciar sesión: {0}", "Échec de la connexion : {0}");
        // Three device outcomes get separate texts: blocked or removed (denied), removed or
        // revoked with local data kept (removed), and waiting for approval (pending).
        Add("Server_LoginDeviceDenied", "Anmeldung abgelehnt: Dieses Gerät ist auf dem Server gesperrt oder entfernt. Bitte im Admin-Panel freigeben oder das Gerät neu verbinden.", "Sign-in rejected: this device is blocked or removed on the server. Please approve it in the admin panel or reconnect the device.", "Inicio de sesión rechazado: este dispositivo está bloqueado o eliminado en el servidor. Apruébelo en el panel de administración o vuelva a conectar el dispositivo.", "Connexion refusée : cet appareil est bloqué ou supprimé sur le serveur. Veuillez l’approuver dans le panneau d’administration ou reconnecter l’appareil.");
        Add("Server_LoginDeviceRemoved", "Anmeldung abgelehnt: Dieses Gerät wurde im Admin-Panel entfernt oder widerrufen. Die lokalen Daten bleiben erhalten. Eine neue Verbindung ist nur über eine bewusste Neuregistrierung möglich, die ggf. von der Verwaltung freigegeben werden muss.", "Sign-in rejected: this device was removed or revoked in the admin panel. Your local data is preserved. Reconnecting requires a deliberate re-registration, which may need approval by the administration.", "Inicio de sesión rechazado: este dispositivo fue eliminado o revocado en el panel de administración. Sus datos locales se conservan. Volver a conectar requiere un nuevo registro deliberado, que puede necesitar la aprobación de la administración.", "Connexion refusée : cet appareil a été supprimé ou révoqué dans le panneau d’administration. Vos données locales sont conservées. Une reconnexion nécessite un réenregistrement délibéré, qui peut devoir être approuvé par l’administration.");
        Add("Server_LoginDevicePending", "Anmeldung noch nicht möglich: Dieses Gerät wartet auf die Freigabe durch die Verwaltung.", "Sign-in not yet possible: this device is waiting for approval by the administration.", "Aún no es posible iniciar sesión: este dispositivo está a la espera de la aprobación de la administración.", "Connexion pas encore possible : cet appareil attend l’approbation de l’administration.");
        // The German and English texts are identical to Sync_PendingApproval in the onboarding
        // texts, but the Spanish and French differ.
        Add("Server_DevicePendingApproval", "Gerät registriert – wartet auf Freigabe durch die Verwaltung.", "Device registered – waiting for approval by the administration.", "Dispositivo registrado – a la espera de la aprobación de la administración.", "Appareil enregistré – en attente d’approbation par l’administration.");
        // The message asks the user to allow keychain access and then try again; it has no
        // placeholder.
        Add("Server_KeychainUnavailable", "Auf den Schlüsselbund konnte nicht zugegriffen werden. Bitte den Zugriff erlauben und erneut versuchen.", "The keychain could not be accessed. Please allow access and try again.", "No se pudo acceder al llavero. Permita el acceso e inténtelo de nuevo.", "Impossible d’accéder au trousseau. Veuillez autoriser l’accès et réessayer.");
        // {0} receives the sync failure detail after a colon, in the same pattern as
        // Server_ConnectFailed and Server_LoginFailedEx.
        Add("Server_SyncFailed", "Synchronisation fehlgeschlagen: {0}", "Synchronization failed: {0}", "Error de sincronización: {0}", "Échec de la synchronisation : {0}");
    }
}
