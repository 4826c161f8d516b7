/*
 * Registers texts for the first-run welcome, sync-conflict choices, licence states, sync status,
 * the sign-in result page, report fallbacks and the full app reset. Each entry is an Add call with
 * a key followed by German, English, Spanish and French text. Keys are grouped by prefix (Onb_,
 * Conflict_, License_, Sync_, Login_, Report_, Settings_), not by the file's name. None of these
 * texts contains a format placeholder, so every entry can be shown exactly as stored.
 */
namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    private static void RegisterOnboarding()
    {
        // The product name Focus Family is never translated. Renaming it means editing every
        // occurrence in this file, including the reset texts at the end.
        Add("Onb_Title", "Willkommen bei Focus Family", "Welcome to Focus Family", "Bienvenido a Focus Family", "Bienvenue sur Focus Family");
        Add("Onb_Subtitle", "Mehr Zeit für die Menschen, weniger für Verwaltung – lokal und verschlüsselt.", "More time for people, less for admin – local and encrypted.", "Más tiempo para las personas, menos para la administración: local y cifrado.", "Plus de temps pour les personnes, moins pour l’administratif – local et chiffré.");
        Add("Onb_Server", "Serververbindung (optional)", "Server connection (optional)", "Conexión al servidor (opcional)", "Connexion au serveur (optionnelle)");
        Add("Onb_Start", "Los geht’s", "Get started", "Empezar", "C’est parti");
        Add("Onb_WindowTitle", "Willkommen", "Welcome", "Bienvenido", "Bienvenue");

        // The message names its two choices in quotation marks, using each language's own style
        // („…“, “…”, «…», « … »). These quoted labels are literal text, not lookups of other keys,
        // so renaming a choice also requires editing this message.
        Add("Conflict_RecreateDenied", "Dieser Eintrag wurde zentral gelöscht und kann nicht wiederhergestellt werden. „Lokal behalten“ lässt die eigene Fassung nur auf diesem Gerät bestehen, „Verwerfen“ entfernt sie.",
            "This entry was deleted centrally and cannot be restored. “Keep local” keeps your version on this device only, “Discard” removes it.",
            "Esta entrada se eliminó de forma centralizada y no se puede restaurar. «Conservar local» mantiene su versión solo en este dispositivo; «Descartar» la elimina.",
            "Cette entrée a été supprimée de manière centralisée et ne peut pas être restaurée. « Garder la version locale » conserve votre version uniquement sur cet appareil, « Abandonner » la supprime.");
        // Each hint belongs to one choice named in the message above: KeepHint to the keep-local
        // choice, DiscardHint to the discard choice.
        Add("Conflict_RecreateDeniedKeepHint", "Der Eintrag bleibt nur auf diesem Gerät und wird nicht erneut gesendet.",
            "The entry stays on this device only and is not sent again.",
            "La entrada permanece solo en este dispositivo y no se vuelve a enviar.",
            "L’entrée reste uniquement sur cet appareil et n’est pas renvoyée.");
        Add("Conflict_RecreateDeniedDiscardHint", "Die lokale Fassung wird gelöscht; der Eintrag bleibt zentral gelöscht.",
            "The local version is deleted; the entry stays deleted centrally.",
            "La versión local se elimina; la entrada permanece eliminada de forma centralizada.",
            "La version locale est supprimée ; l’entrée reste supprimée de manière centralisée.");

        // The quoted choices match the labels registered just below as Conflict_KeepDeletion and
        // Conflict_RestoreServer, word for word in every language. For example, the German
        // „Löschung beibehalten“ and the French « Conserver la suppression » match. Renaming
        // either label therefore requires the same change inside this message.
        Add("Conflict_DeletedLocally", "Dieser Eintrag wurde auf diesem Gerät gelöscht, auf dem Server aber inzwischen geändert. „Löschung beibehalten“ löscht ihn auch zentral, „Server-Fassung wiederherstellen“ holt die geänderte Fassung zurück.",
            "This entry was deleted on this device but has since been changed on the server. “Keep deletion” deletes it centrally as well, “Restore server version” brings back the changed version.",
            "Esta entrada se eliminó en este dispositivo, pero mientras tanto se modificó en el servidor. «Mantener la eliminación» la elimina también de forma centralizada; «Restaurar la versión del servidor» recupera la versión modificada.",
            "Cette entrée a été supprimée sur cet appareil, mais modifiée entre-temps sur le serveur. « Conserver la suppression » la supprime aussi de manière centralisée, « Restaurer la version du serveur » récupère la version modifiée.");
        Add("Conflict_KeepDeletion", "Löschung beibehalten", "Keep deletion", "Mantener la eliminación", "Conserver la suppression");
        Add("Conflict_RestoreServer", "Server-Fassung wiederherstellen", "Restore server version", "Restaurar la versión del servidor", "Restaurer la version du serveur");
        // KeepDeletionHint and RestoreServerHint each explain the effect of the label of the same
        // name above.
        Add("Conflict_KeepDeletionHint", "Die Löschung wird beim nächsten Abgleich auch zentral ausgeführt.",
            "The deletion is also applied centrally on the next sync.",
            "La eliminación también se aplica de forma centralizada en la próxima sincronización.",
            "La suppression est aussi appliquée de manière centralisée lors de la prochaine synchronisation.");
        Add("Conflict_RestoreServerHint", "Die geänderte Fassung vom Server wird auf diesem Gerät wiederhergestellt.",
            "The changed version from the server is restored on this device.",
            "La versión modificada del servidor se restaura en este dispositivo.",
            "La version modifiée du serveur est restaurée sur cet appareil.");

        // The keys use the spelling License, but the English texts use the British spelling
        // licence, so a text search for one spelling misses the other. The name Professional is
        // identical in all four languages.
        Add("License_PlanOrganization", "Organisation", "Organisation", "Organización", "Organisation");
        Add("License_PlanProfessional", "Professional", "Professional", "Professional", "Professional");
        Add("License_PlanFree", "Kostenlos", "Free", "Gratuito", "Gratuit");
        // License_None and License_NoPremium are different states: the first means no licence at
        // all, the second means no premium licence.
        Add("License_None", "Keine Lizenz aktiv – über eine Organisation oder einen Kauf verfügbar.", "No licence active – available through an organisation or a purchase.", "Sin licencia activa: disponible a través de una organización o una compra.", "Aucune licence active – disponible via une organisation ou un achat.");
        Add("License_Active", "Lizenz aktiv.", "Licence active.", "Licencia activa.", "Licence active.");
        Add("License_NoPremium", "Keine aktive Premium-Lizenz.", "No active premium licence.", "Sin licencia premium activa.", "Aucune licence premium active.");

        Add("Sync_LoginFirst", "Bitte zuerst anmelden.", "Please sign in first.", "Inicie sesión primero.", "Veuillez d’abord vous connecter.");
        Add("Sync_ServerUnreachable", "Server nicht erreichbar.", "Server not reachable.", "Servidor no disponible.", "Serveur injoignable.");
        // This message and Server_LoginDeviceRemoved in the server texts both say that local data
        // is kept, so they should stay consistent when either one changes.
        Add("Sync_DeviceRemoved", "Dieses Gerät wurde im Admin-Panel entfernt. Die Server-Anmeldung wurde getrennt; die lokalen Daten bleiben erhalten und können weiterhin geöffnet und exportiert werden.",
            "This device was removed in the admin panel. The server connection has been disconnected; your local data is kept and can still be opened and exported.",
            "Este dispositivo se eliminó en el panel de administración. Se desconectó la conexión con el servidor; sus datos locales se conservan y se pueden abrir y exportar.",
            "Cet appareil a été retiré dans le panneau d’administration. La connexion au serveur a été coupée ; vos données locales sont conservées et restent consultables et exportables.");
        // The German and English texts are identical to Server_DevicePendingApproval, but the
        // Spanish and French differ in punctuation and wording. The two keys are therefore not
        // exact copies.
        Add("Sync_PendingApproval", "Gerät registriert – wartet auf Freigabe durch die Verwaltung.", "Device registered – waiting for approval by the administration.", "Dispositivo registrado: esperando la aprobación de la administración.", "Appareil enregistré – en attente de validation par l’administration.");

        // The Done and Failed texts form title/body pairs. Both bodies send the user back to the
        // app instead of continuing in the window that shows them.
        Add("Login_DoneTitle", "Anmeldung abgeschlossen", "Sign-in complete", "Inicio de sesión completado", "Connexion terminée");
        Add("Login_DoneBody", "Dieses Fenster kann jetzt geschlossen werden. Weiter geht es in der App.", "You can close this window and return to the app.", "Puede cerrar esta ventana y volver a la app.", "Vous pouvez fermer cette fenêtre et revenir à l’app.");
        Add("Login_FailedTitle", "Anmeldung fehlgeschlagen", "Sign-in failed", "Error de inicio de sesión", "Échec de la connexion");
        Add("Login_FailedBody", "Bitte in der App erneut versuchen.", "Please try again in the app.", "Vuelva a intentarlo en la app.", "Veuillez réessayer dans l’app.");

        // In French, the case fallback uses Dossier while the editor texts use Cas, so the same
        // concept reads differently in reports and in editors.
        Add("Report_FallbackCase", "Fall", "Case", "Caso", "Dossier");
        Add("Report_FallbackWorker", "Fachkraft", "Professional", "Profesional", "Professionnel");

        // The ellipsis in the button label is separated by a space in all four languages.
        Add("Settings_ResetApp", "App vollständig zurücksetzen …", "Reset app completely …", "Restablecer la app por completo …", "Réinitialiser complètement l’app …");
        // The hint lists what the reset deletes and what it keeps (the downloaded AI model and
        // this device's licence). Both this hint and the confirmation below must stay consistent
        // with what the reset actually removes.
        Add("Settings_ResetAppHint", "Löscht alle Daten auf diesem Gerät einschließlich der Serververbindung, z. B. um sich mit einem anderen Server zu verbinden. Das heruntergeladene KI-Modell und die Lizenz dieses Geräts bleiben erhalten.",
            "Deletes all data on this device including the server connection, for example to connect to a different server. The downloaded AI model and this device’s licence are kept.",
            "Elimina todos los datos de este dispositivo, incluida la conexión con el servidor, por ejemplo para conectarse a otro servidor. Se conservan el modelo de IA descargado y la licencia de este dispositivo.",
            "Supprime toutes les données de cet appareil, y compris la connexion au serveur, par exemple pour se connecter à un autre serveur. Le modèle d’IA téléchargé et la licence de cet appareil sont conservés.");
        // The confirmation warns about unsynced changes and a restart as on first setup. It also
        // says the device stays listed on the previous server until the administration removes it.
        Add("Settings_ResetAppConfirm", "Wirklich zurücksetzen? Nicht synchronisierte Änderungen gehen verloren. Focus Family startet danach neu wie bei der ersten Einrichtung. Auf dem bisherigen Server bleibt dieses Gerät gelistet, bis die Administration es entfernt.",
            "Really reset? Changes that have not been synced are lost. Focus Family then restarts as on first setup. The previous server keeps listing this device until the administration removes it.",
            "¿Restablecer de verdad? Se pierden los cambios no sincronizados. Después Focus Family se reinicia como en la primera configuración. El servidor anterior seguirá mostrando este dispositivo hasta que la administración lo elimine.",
            "Vraiment réinitialiser ? Les modifications non synchronisées sont perdues. Focus Family redémarre ensuite comme lors de la première configuration. L’ancien serveur continue d’afficher cet appareil jusqu’à ce que l’administration le supprime.");
        // The reset group reads in this order: the button label, the hint, the confirmation text,
        // the PIN field label, then the final button label.
        Add("Settings_ResetAppPin", "PIN der App-Sperre", "App lock PIN", "PIN del bloqueo de la app", "PIN du verrouillage de l’app");
        Add("Settings_ResetAppFinal", "Zurücksetzen und neu starten", "Reset and restart", "Restablecer y reiniciar", "Réinitialiser et redémarrer");
        // This title/message pair covers a reset that could not finish because files are in use.
        // The message says the app starts only once the reset is complete and that the reset
        // continues on the next start.
        Add("Settings_ResetIncompleteTitle", "Zurücksetzen nicht abgeschlossen", "Reset not completed", "Restablecimiento no completado", "Réinitialisation non terminée");
        Add("Settings_ResetIncompleteMessage", "Einige Dateien im Datenordner von Focus Family sind noch in Verwendung, zum Beispiel ein geöffnetes Dokument. Damit keine neuen Daten verloren gehen, startet die App erst nach vollständigem Zurücksetzen. Bitte geöffnete Dokumente schließen und Focus Family erneut starten; das Zurücksetzen wird dann fortgesetzt.",
            "Some files in the Focus Family data folder are still in use, for example an open document. So that no new data is lost, the app only starts once the reset is complete. Please close open documents and start Focus Family again; the reset then continues.",
            "Algunos archivos de la carpeta de datos de Focus Family siguen en uso, por ejemplo un documento abierto. Para que no se pierdan datos nuevos, la app solo se inicia cuando el restablecimiento está completo. Cierre los documentos abiertos e inicie Focus Family de nuevo; el restablecimiento continuará.",
            "Certains fichiers du dossier de données de Focus Family sont encore utilisés, par exemple un document ouvert. Pour ne perdre aucune nouvelle donnée, l'application ne démarre qu'une fois la réinitialisation terminée. Fermez les documents ouverts et relancez Focus Family ; la réinitialisation se poursuivra.");
    }
}
