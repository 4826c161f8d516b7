/*
 * Fills the localized text table with the licensing and document-template messages. Each Add call
 * passes a key and then the same message in German, English, Spanish and French, always in that
 * order. Keys are grouped by prefix: License_ for the licence, subscription and recovery-code
 * screens, and DocTpl_ for template badges and counts. Several texts quote other entries' button
 * labels or state fixed numbers such as device counts and time limits. Those quotes and numbers
 * must be kept in step by hand, because nothing in this code links them.
 */
using System.Collections.Concurrent;

namespace GalneRen.Desktop.Localization;

public static partial class Strings
{
    /// <summary>
    /// Registers every License_ key in one pass. A new entry must supply the key plus four texts in
    /// German, English, Spanish, French order. Leaving one out or swapping two would put a message
    /// in another language's position.
    /// </summary>
    private static void RegisterLicensing()
    {
        // The English texts in this method use British spelling (licence, organisation). The
        // template method further down uses "Organization", so spelling is consistent only within
        // each method.
        Add("License_Manage", "Lizenz verwalten", "Manage licence", "Gestionar licencia", "Gérer la licence");
        // Shown for the free tier. Every language states that no account is needed for the basic
        // features, so all four texts must change together if that ever stops being true.
        Add("License_FreeNoAccount", "Kostenlose Version – die Grundfunktionen sind ohne Konto nutzbar.", "Free version – the basic features can be used without an account.", "Versión gratuita: las funciones básicas se pueden usar sin cuenta.", "Version gratuite – les fonctions de base sont utilisables sans compte.");
        // Sends the user to a section called Licence in the mobile app, using that section's name
        // in each language. If that label changes, all four sentences here need the same change.
        Add("License_StatusDeviceLimit", "Das Geräte-Limit dieser Focus-Family-ID ist erreicht. Ein nicht mehr genutztes Gerät in der App für iPhone, iPad oder Android unter Lizenz entfernen oder den Support kontaktieren.", "The device limit of this Focus Family ID has been reached. Remove a device that is no longer used under Licence in the app for iPhone, iPad or Android, or contact support.", "Se ha alcanzado el límite de dispositivos de este ID de Focus Family. Quite un dispositivo que ya no se use en Licencia de la app para iPhone, iPad o Android, o contacte con el soporte.", "La limite d'appareils de cet identifiant Focus Family est atteinte. Retirez un appareil qui n'est plus utilisé sous Licence dans l'application iPhone, iPad ou Android, ou contactez le support.");
        // A revoked device is a separate case from the device limit above. The limit text tells
        // the user to remove some other device, while this one says the current device itself was
        // signed off.
        Add("License_StatusDeviceRevoked", "Dieses Gerät wurde für die Lizenz abgemeldet.", "This device has been removed from the licence.", "Este dispositivo se ha dado de baja de la licencia.", "Cet appareil a été retiré de la licence.");
        Add("License_StatusExpired", "Das Abo ist abgelaufen.", "The subscription has expired.", "La suscripción ha caducado.", "L'abonnement a expiré.");
        // Names a passing network state of the licence server. The error text
        // License_ErrUnreachable below says the same for a failed action and adds what to do.
        Add("License_StatusOffline", "Lizenzserver derzeit nicht erreichbar.", "Licence server currently unreachable.", "El servidor de licencias no está disponible en este momento.", "Serveur de licences actuellement injoignable.");
        // Paired with License_ManagedPaddleEnding on the next line. Both name the same web
        // purchase; the second adds that the subscription was cancelled but stays active until the
        // paid period ends.
        Add("License_ManagedPaddle", "Abo über den Webkauf (Paddle)", "Subscription via web purchase (Paddle)", "Suscripción mediante compra web (Paddle)", "Abonnement via achat web (Paddle)");
        Add("License_ManagedPaddleEnding", "Abo über den Webkauf (Paddle) – gekündigt, Pro bleibt bis zum Ende des bezahlten Zeitraums aktiv.", "Subscription via web purchase (Paddle) – cancelled, Pro stays active until the end of the paid period.", "Suscripción mediante compra web (Paddle): cancelada, Pro sigue activo hasta el final del periodo pagado.", "Abonnement via achat web (Paddle) – résilié, Pro reste actif jusqu'à la fin de la période payée.");
        // These four Managed texts (app store, Google Play, web purchase, promotional) each name
        // where a subscription is administered, so the user knows where to cancel or change it.
        Add("License_ManagedAppStore", "Verwaltet im App Store", "Managed in the App Store", "Gestionada en la App Store", "Gérée dans l'App Store");
        Add("License_ManagedGooglePlay", "Verwaltet bei Google Play", "Managed in Google Play", "Gestionada en Google Play", "Gérée dans Google Play");
        Add("License_ManagedWeb", "Verwaltet über den Webkauf", "Managed via the web purchase", "Gestionada mediante la compra web", "Gérée via l'achat web");
        Add("License_ManagedPromotional", "Freigeschaltet durch Northwind Labs", "Activated by Northwind Labs", "Activada por Northwind Labs", "Activée par Northwind Labs");
        // The {0:d} item asks .NET composite formatting for the short date pattern of whichever
        // culture does the formatting. For example, 31 March in a German culture prints with the
        // day first and dots between the parts. Every translation must keep exactly one {0} item.
        Add("License_PaidUntil", "Bezahlt bis {0:d}", "Paid until {0:d}", "Pagado hasta el {0:d}", "Payé jusqu'au {0:d}");
        // Covers a licence that comes from an organisation instead of a personal subscription.
        // License_OrgUnreachable on the next line is the matching message for when that
        // organisation's server cannot be reached.
        Add("License_OrgSeat", "Die Lizenz stellt die Organisation bereit.", "The licence is provided by the organisation.", "La licencia la proporciona la organización.", "La licence est fournie par l'organisation.");
        Add("License_OrgUnreachable", "Der Organisationsserver ist gerade nicht erreichbar. Später erneut versuchen.", "The organisation server is currently unreachable. Try again later.", "El servidor de la organización no está disponible en este momento. Inténtelo más tarde.", "Le serveur de l'organisation est actuellement injoignable. Réessayez plus tard.");
        Add("License_IdLabel", "Focus-Family-ID", "Focus Family ID", "ID de Focus Family", "Identifiant Focus Family");
        // States that one ID covers phones, tablets and other computers. This is the same promise
        // behind the "use existing ID" and recovery-code texts further down.
        Add("License_IdHint", "Dieselbe ID gilt auf allen Geräten: in der App für iPhone, iPad und Android und auf weiteren Computern.", "The same ID applies on all devices: in the app for iPhone, iPad and Android and on other computers.", "El mismo ID vale en todos los dispositivos: en la app para iPhone, iPad y Android y en otros ordenadores.", "Le même identifiant s'applique sur tous les appareils : dans l'application iPhone, iPad et Android et sur d'autres ordinateurs.");
        // Names only the internet connection as the cause, so it fits a failure to create the ID,
        // not a refusal by the server.
        Add("License_IdUnavailable", "Die Focus-Family-ID konnte nicht angelegt werden. Internetverbindung prüfen und erneut versuchen.", "The Focus Family ID could not be created. Check the internet connection and try again.", "No se pudo crear el ID de Focus Family. Compruebe la conexión a internet e inténtelo de nuevo.", "L'identifiant Focus Family n'a pas pu être créé. Vérifiez la connexion internet et réessayez.");
        Add("License_Copy", "Kopieren", "Copy", "Copiar", "Copier");
        // General copy confirmation. Copying the recovery code uses License_CodeCopied instead,
        // which also warns that the clipboard will be cleared.
        Add("License_Copied", "In die Zwischenablage kopiert.", "Copied to the clipboard.", "Copiado al portapapeles.", "Copié dans le presse-papiers.");
        // The product name is identical in all four languages. It still has to be passed four
        // times to keep the argument pattern.
        Add("License_SubscribeHeading", "Focus Family Pro", "Focus Family Pro", "Focus Family Pro", "Focus Family Pro");
        // The limit of three devices is written into every translation. If the limit enforced
        // elsewhere changes, these four sentences become wrong. No price appears here because the
        // text sends the user to the checkout page for it.
        Add("License_SubscribeBody", "Alle Pro-Funktionen auf bis zu drei Geräten mit derselben Focus-Family-ID. Den Preis zeigt die Bezahlseite vor dem Abschluss.", "All Pro features on up to three devices with the same Focus Family ID. The checkout page shows the price before you complete the purchase.", "Todas las funciones Pro en hasta tres dispositivos con el mismo ID de Focus Family. La página de pago muestra el precio antes de completar la compra.", "Toutes les fonctions Pro sur trois appareils maximum avec le même identifiant Focus Family. La page de paiement affiche le prix avant la finalisation.");
        Add("License_SubscribeMonthly", "Monatlich abonnieren", "Subscribe monthly", "Suscribirse mensualmente", "S'abonner au mois");
        Add("License_SubscribeYearly", "Jährlich abonnieren", "Subscribe yearly", "Suscribirse anualmente", "S'abonner à l'année");
        // Describes the browser checkout. The texts on the next lines (waiting, check now,
        // success, timed out) follow the steps of that checkout.
        Add("License_SubscribeHint", "Die Bezahlung läuft über Paddle im Browser. Nach dem Abschluss wird Pro hier automatisch freigeschaltet.", "Payment is handled by Paddle in the browser. After the purchase, Pro is activated here automatically.", "El pago se realiza con Paddle en el navegador. Tras la compra, Pro se activa aquí automáticamente.", "Le paiement s'effectue via Paddle dans le navigateur. Après l'achat, Pro est activé ici automatiquement.");
        Add("License_Waiting", "Warten auf den Abschluss im Browser …", "Waiting for the purchase to be completed in the browser …", "Esperando a que se complete la compra en el navegador …", "En attente de la finalisation dans le navigateur …");
        Add("License_CheckNow", "Jetzt prüfen", "Check now", "Comprobar ahora", "Vérifier maintenant");
        Add("License_PurchaseSuccess", "Pro ist aktiv. Vielen Dank!", "Pro is active. Thank you!", "Pro está activo. ¡Gracias!", "Pro est actif. Merci !");
        // Quotes the button label from License_CheckNow two lines above in each language, inside
        // that language's own quotation marks. Renaming the button means editing this text as
        // well.
        Add("License_WaitTimedOut", "Noch keine Freischaltung erkannt. Nach dem Abschluss im Browser „Jetzt prüfen“ wählen.", "No activation detected yet. Choose “Check now” after completing the purchase in the browser.", "Aún no se ha detectado la activación. Tras completar la compra en el navegador, elija «Comprobar ahora».", "Aucune activation détectée pour l'instant. Après l'achat dans le navigateur, choisissez « Vérifier maintenant ».");
        Add("License_ManageSubscription", "Abo verwalten", "Manage subscription", "Gestionar suscripción", "Gérer l'abonnement");
        Add("License_OpenBrowserFailed", "Der Browser konnte nicht geöffnet werden.", "The browser could not be opened.", "No se pudo abrir el navegador.", "Le navigateur n'a pas pu être ouvert.");
        Add("License_UseExisting", "Vorhandene Focus-Family-ID verwenden", "Use an existing Focus Family ID", "Usar un ID de Focus Family existente", "Utiliser un identifiant Focus Family existant");
        // Explains why an existing ID is useful. License_UseExistingWarning on the next line
        // explains what it costs, so the two are meant to be read together.
        Add("License_UseExistingHint", "Mit ID und Wiederherstellungscode aus der App oder von einem anderen Computer gilt ein bestehendes Pro-Abo auch hier.", "With the ID and recovery code from the app or another computer, an existing Pro subscription applies here too.", "Con el ID y el código de recuperación de la app o de otro ordenador, una suscripción Pro existente también vale aquí.", "Avec l'identifiant et le code de récupération de l'application ou d'un autre ordinateur, un abonnement Pro existant s'applique aussi ici.");
        // Warns that taking over an ID creates a new recovery code and makes the entered one
        // invalid. License_RecoverNewCode later repeats this after the takeover has happened.
        Add("License_UseExistingWarning", "Die bisherige Focus-Family-ID dieses Geräts wird ersetzt. Dabei entsteht ein neuer Wiederherstellungscode; der eingegebene Code ist danach ungültig.", "The current Focus Family ID of this device will be replaced. A new recovery code is created; the code entered becomes invalid afterwards.", "Se sustituirá el ID de Focus Family actual de este dispositivo. Se genera un nuevo código de recuperación; el código introducido deja de ser válido.", "L'identifiant Focus Family actuel de cet appareil sera remplacé. Un nouveau code de récupération est créé ; le code saisi n'est ensuite plus valable.");
        Add("License_RecoveryCodeLabel", "Wiederherstellungscode", "Recovery code", "Código de recuperación", "Code de récupération");
        Add("License_UseExistingApply", "ID übernehmen", "Use this ID", "Usar este ID", "Utiliser cet identifiant");
        Add("License_RecoverDone", "Die Focus-Family-ID wurde übernommen.", "The Focus Family ID has been applied.", "Se ha aplicado el ID de Focus Family.", "L'identifiant Focus Family a été repris.");
        // Means the ID or code was entered incompletely. A complete entry that the server rejects
        // uses License_ErrRecoverFailed instead, and an ID already in use on this device uses
        // License_RecoverSame.
        Add("License_RecoverInvalid", "ID oder Wiederherstellungscode unvollständig.", "ID or recovery code incomplete.", "ID o código de recuperación incompletos.", "Identifiant ou code de récupération incomplet.");
        Add("License_RecoverSame", "Diese Focus-Family-ID wird auf diesem Gerät bereits verwendet.", "This Focus Family ID is already used on this device.", "Este ID de Focus Family ya se usa en este dispositivo.", "Cet identifiant Focus Family est déjà utilisé sur cet appareil.");
        // Explains why replacing the ID is refused while a web subscription runs on the current
        // ID. It quotes the License_ManageSubscription label in each language, so renaming that
        // button means editing this text too.
        Add("License_RecoverBlocked", "Mit der aktuellen Focus-Family-ID läuft ein Pro-Abo über den Webkauf. Damit es nicht verloren geht, lässt sich die ID hier nicht ersetzen. Bei Bedarf zuerst das Abo über „Abo verwalten“ kündigen und den Wiederherstellungscode sichern.", "A Pro subscription via web purchase is running on the current Focus Family ID. So that it is not lost, the ID cannot be replaced here. If needed, first cancel the subscription via “Manage subscription” and save the recovery code.", "Con el ID de Focus Family actual hay una suscripción Pro activa mediante compra web. Para no perderla, el ID no se puede sustituir aquí. Si es necesario, cancele primero la suscripción en «Gestionar suscripción» y guarde el código de recuperación.", "Un abonnement Pro via achat web est en cours avec l'identifiant Focus Family actuel. Pour ne pas le perdre, l'identifiant ne peut pas être remplacé ici. Si nécessaire, résiliez d'abord l'abonnement via « Gérer l'abonnement » et conservez le code de récupération.");
        Add("License_ErrRecoverFailed", "ID oder Wiederherstellungscode stimmen nicht.", "The ID or recovery code is incorrect.", "El ID o el código de recuperación no son correctos.", "L'identifiant ou le code de récupération est incorrect.");
        Add("License_ShowRecovery", "Wiederherstellungscode anzeigen", "Show recovery code", "Mostrar código de recuperación", "Afficher le code de récupération");
        // Asks for the app-lock PIN before the code is shown. When no app lock is set up,
        // License_ShowRecoveryNoLock asks for confirmation instead, and a wrong or locked PIN uses
        // License_PinWrong.
        Add("License_ShowRecoveryAuth", "Zur Anzeige die PIN der App-Sperre eingeben.", "Enter the app lock PIN to show the code.", "Introduzca el PIN del bloqueo de la app para mostrar el código.", "Saisissez le code PIN du verrouillage de l'application pour afficher le code.");
        Add("License_ShowRecoveryConfirm", "Anzeigen", "Show", "Mostrar", "Afficher");
        Add("License_PinWrong", "PIN falsch oder vorübergehend gesperrt.", "Wrong PIN or temporarily locked.", "PIN incorrecto o bloqueado temporalmente.", "Code PIN incorrect ou temporairement bloqué.");
        Add("License_RecoveryHint", "Den Code sicher aufbewahren, zum Beispiel in einem Passwort-Manager. Mit ID und Code lässt sich Pro auf weiteren Geräten nutzen und die ID nach einem Gerätewechsel wiederherstellen.", "Keep the code in a safe place, for example in a password manager. With the ID and code, Pro can be used on other devices and the ID can be restored after changing devices.", "Guarde el código en un lugar seguro, por ejemplo en un gestor de contraseñas. Con el ID y el código, Pro puede usarse en otros dispositivos y el ID puede restaurarse tras cambiar de dispositivo.", "Conservez le code en lieu sûr, par exemple dans un gestionnaire de mots de passe. Avec l'identifiant et le code, Pro peut être utilisé sur d'autres appareils et l'identifiant restauré après un changement d'appareil.");
        Add("License_RecoveryNone", "Auf diesem Gerät ist kein Wiederherstellungscode gespeichert.", "No recovery code is stored on this device.", "No hay ningún código de recuperación guardado en este dispositivo.", "Aucun code de récupération n'est enregistré sur cet appareil.");
        // The 60 seconds appears only as text in every language. Nothing here clears the
        // clipboard, so the number must be kept equal to whatever delay is actually used.
        Add("License_CodeCopied", "Code kopiert. Die Zwischenablage wird nach 60 Sekunden geleert.", "Code copied. The clipboard is cleared after 60 seconds.", "Código copiado. El portapapeles se vaciará al cabo de 60 segundos.", "Code copié. Le presse-papiers sera vidé au bout de 60 secondes.");
        // Ends with a question in every language, so it is meant to sit above a yes/no choice
        // rather than stand as a plain notice.
        Add("License_ShowRecoveryNoLock", "Für diese App ist keine App-Sperre eingerichtet. Wer ID und Wiederherstellungscode kennt, kann diese Lizenz nutzen. Code jetzt anzeigen?", "No app lock is set up for this app. Anyone who knows the ID and the recovery code can use this licence. Show the code now?", "No hay ningún bloqueo de la aplicación configurado. Quien conozca el ID y el código de recuperación puede usar esta licencia. ¿Mostrar el código ahora?", "Aucun verrouillage n'est configuré pour cette application. Toute personne connaissant l'identifiant et le code de récupération peut utiliser cette licence. Afficher le code maintenant ?");
        // Covers a stored code that is known to be outdated because the ID was taken over on
        // another device. License_RecoveryUnverified on the next line covers the case where
        // validity simply cannot be checked.
        Add("License_RecoveryStale", "Der auf diesem Gerät gespeicherte Code gilt nicht mehr: Die Focus-Family-ID wurde auf einem anderen Gerät übernommen, dabei ist ein neuer Code entstanden. Bei Bedarf hier einen neuen Code erzeugen.", "The code stored on this device is no longer valid: the Focus Family ID was taken over on another device, which created a new code. If needed, create a new code here.", "El código guardado en este dispositivo ya no es válido: el ID de Focus Family se ha recuperado en otro dispositivo y con ello se generó un código nuevo. Si es necesario, genere aquí un código nuevo.", "Le code enregistré sur cet appareil n'est plus valable : l'identifiant Focus Family a été repris sur un autre appareil, ce qui a créé un nouveau code. Si nécessaire, créez ici un nouveau code.");
        Add("License_RecoveryUnverified", "Ob der gespeicherte Code noch gilt, lässt sich gerade nicht prüfen. Die Internetverbindung prüfen und erneut versuchen oder einen neuen Code erzeugen.", "It is not possible to check right now whether the stored code is still valid. Check the internet connection and try again, or create a new code.", "Ahora no es posible comprobar si el código guardado sigue siendo válido. Compruebe la conexión a internet y vuelva a intentarlo, o genere un código nuevo.", "Impossible de vérifier pour le moment si le code enregistré est encore valable. Vérifiez la connexion Internet et réessayez, ou créez un nouveau code.");
        // Label for creating a new code. The next four texts follow that action: confirm title,
        // confirm body, done and failed.
        Add("License_RotateRecovery", "Neuen Code erzeugen", "Create new code", "Generar código nuevo", "Créer un nouveau code");
        Add("License_RotateConfirmTitle", "Neuen Wiederherstellungscode erzeugen?", "Create a new recovery code?", "¿Generar un nuevo código de recuperación?", "Créer un nouveau code de récupération ?");
        // States that devices already signed in stay active when a new code is created. Only the
        // recovery code becomes invalid, not existing device registrations.
        Add("License_RotateConfirmBody", "Der bisherige Code wird dabei überall ungültig, auch auf anderen Geräten und in gespeicherten Notizen. Geräte, die bereits angemeldet sind, bleiben aktiv. Den neuen Code anschließend sicher aufbewahren.", "The previous code then stops working everywhere, including on other devices and in saved notes. Devices that are already signed in stay active. Keep the new code in a safe place afterwards.", "El código anterior dejará de ser válido en todas partes, también en otros dispositivos y en notas guardadas. Los dispositivos ya activados siguen funcionando. Guarde después el nuevo código en un lugar seguro.", "L'ancien code ne sera alors plus valable nulle part, y compris sur d'autres appareils et dans des notes enregistrées. Les appareils déjà activés restent actifs. Conservez ensuite le nouveau code en lieu sûr.");
        Add("License_RotateDone", "Neuer Wiederherstellungscode erzeugt. Der bisherige Code gilt nirgends mehr. Den neuen Code jetzt sicher aufbewahren.", "New recovery code created. The previous code no longer works anywhere. Keep the new code in a safe place now.", "Se ha generado un nuevo código de recuperación. El código anterior ya no es válido en ningún sitio. Guarde ahora el nuevo código en un lugar seguro.", "Nouveau code de récupération créé. L'ancien code n'est plus valable nulle part. Conservez dès maintenant le nouveau code en lieu sûr.");
        Add("License_RotateFailed", "Es konnte kein neuer Code erzeugt werden. Die Internetverbindung prüfen und erneut versuchen.", "A new code could not be created. Check the internet connection and try again.", "No se pudo generar un código nuevo. Compruebe la conexión a internet y vuelva a intentarlo.", "Impossible de créer un nouveau code. Vérifiez la connexion Internet et réessayez.");
        // Shown after taking over an ID. It matches the warning in License_UseExistingWarning that
        // the entered code stops working everywhere.
        Add("License_RecoverNewCode", "Neuer Wiederherstellungscode für diese ID. Der bisher verwendete Code ist ab sofort ungültig, auch auf anderen Geräten. Den neuen Code jetzt sicher aufbewahren.", "New recovery code for this ID. The code used so far is no longer valid, including on other devices. Keep the new code in a safe place now.", "Nuevo código de recuperación para este ID. El código usado hasta ahora deja de ser válido, también en otros dispositivos. Guarde ahora el nuevo código en un lugar seguro.", "Nouveau code de récupération pour cet identifiant. Le code utilisé jusqu'ici n'est plus valable, y compris sur d'autres appareils. Conservez dès maintenant le nouveau code en lieu sûr.");
        Add("License_Refresh", "Aktualisieren", "Refresh", "Actualizar", "Actualiser");
        // The Err texts from here to License_ErrUnreachable cover the reasons a purchase or
        // subscription action can fail: already active, platform, billing unavailable, no
        // purchase, portal unavailable and server unreachable.
        Add("License_ErrAlreadyActive", "Pro ist für diese Focus-Family-ID bereits aktiv.", "Pro is already active for this Focus Family ID.", "Pro ya está activo para este ID de Focus Family.", "Pro est déjà actif pour cet identifiant Focus Family.");
        Add("License_ErrPlatform", "Auf diesem Gerät ist der Kauf nicht möglich.", "Purchasing is not possible on this device.", "No es posible comprar en este dispositivo.", "L'achat n'est pas possible sur cet appareil.");
        Add("License_ErrBillingUnavailable", "Der Kauf ist gerade nicht möglich. Später erneut versuchen.", "Purchasing is not possible right now. Try again later.", "La compra no es posible en este momento. Inténtelo más tarde.", "L'achat n'est pas possible pour le moment. Réessayez plus tard.");
        Add("License_ErrNoPurchase", "Für diese Focus-Family-ID gibt es keinen Webkauf.", "There is no web purchase for this Focus Family ID.", "No hay ninguna compra web para este ID de Focus Family.", "Il n'existe aucun achat web pour cet identifiant Focus Family.");
        // When no management portal is available, this text points to the links in the emailed
        // receipts instead.
        Add("License_ErrPortalUnavailable", "Die Abo-Verwaltung ist hier nicht verfügbar. Kündigung und Zahlungsdaten lassen sich über die Links in den E-Mail-Belegen von Paddle ändern.", "Subscription management is not available here. Cancellation and payment details can be changed via the links in Paddle's e-mail receipts.", "La gestión de la suscripción no está disponible aquí. La cancelación y los datos de pago se pueden cambiar con los enlaces de los recibos por correo de Paddle.", "La gestion de l'abonnement n'est pas disponible ici. La résiliation et les données de paiement se modifient via les liens des reçus e-mail de Paddle.");
        Add("License_ErrUnreachable", "Lizenzserver nicht erreichbar. Internetverbindung prüfen und erneut versuchen.", "Licence server unreachable. Check the internet connection and try again.", "Servidor de licencias no disponible. Compruebe la conexión a internet e inténtelo de nuevo.", "Serveur de licences injoignable. Vérifiez la connexion internet et réessayez.");
        // Uses "Professional" rather than "Pro". It concerns an organisation account that has no
        // assigned licence but could use a personal subscription.
        Add("License_OwnProHint", "Die Administration hat diesem Konto keine Lizenz zugewiesen. Mit einem eigenen Professional-Abo stehen alle Funktionen und die Synchronisation zur Verfügung.", "The administration has not assigned a licence to this account. With your own Professional subscription, all features and sync are available.", "La administración no ha asignado ninguna licencia a esta cuenta. Con una suscripción Professional propia están disponibles todas las funciones y la sincronización.", "L’administration n’a attribué aucune licence à ce compte. Avec un abonnement Professional personnel, toutes les fonctions et la synchronisation sont disponibles.");
        Add("License_OwnProUse", "Abo für dieses Konto verwenden", "Use subscription for this account", "Usar la suscripción para esta cuenta", "Utiliser l’abonnement pour ce compte");
        Add("License_OwnProReleased", "Die Administration hat die Zuordnung des Professional-Abos zu diesem Konto aufgehoben. Für die Synchronisation lässt es sich hier erneut zuordnen.", "The administration has released the link between the Professional subscription and this account. It can be linked again here to sync.", "La administración ha anulado la asignación de la suscripción Professional a esta cuenta. Para sincronizar, puede volver a asignarse aquí.", "L’administration a annulé l’association de l’abonnement Professional à ce compte. Pour la synchronisation, il peut être associé à nouveau ici.");
        // Quotes the License_OwnProUse button text from a few lines above in each language. That
        // button label must match this quote.
        Add("License_OwnProLinkedElsewhere", "Dieses Professional-Abo ist derzeit einem anderen Konto zugeordnet. Über „Abo für dieses Konto verwenden“ lässt es sich hierher übertragen.", "This Professional subscription is currently linked to another account. Use “Use subscription for this account” to move it here.", "Esta suscripción Professional está asignada actualmente a otra cuenta. Con «Usar la suscripción para esta cuenta» puede transferirse aquí.", "Cet abonnement Professional est actuellement associé à un autre compte. « Utiliser l’abonnement pour ce compte » permet de le transférer ici.");
        // The 7-day waiting period is written into all four texts. It has to be changed by hand if
        // the waiting period it describes changes.
        Add("License_OwnProLinkCooldown", "Dieses Professional-Abo wird bereits von einem anderen Konto verwendet. Ein Wechsel ist nach 7 Tagen möglich oder sobald die Administration die bisherige Zuordnung aufhebt.", "This Professional subscription is already used by another account. Switching is possible after 7 days or as soon as the administration releases the previous assignment.", "Esta suscripción Professional ya la utiliza otra cuenta. El cambio es posible después de 7 días o en cuanto la administración anule la asignación anterior.", "Cet abonnement Professional est déjà utilisé par un autre compte. Un changement est possible après 7 jours ou dès que l’administration annule l’attribution précédente.");
    }

    /// <summary>
    /// Registers the DocTpl_ keys with the same argument order: key, then German, English, Spanish,
    /// French.
    /// </summary>
    private static void RegisterDocumentTemplates()
    {
        Add("DocTpl_None", "Keine Vorlage", "No template", "Sin plantilla", "Aucun modèle");
        Add("DocTpl_BadgePdf", "PDF-Formular", "PDF form", "Formulario PDF", "Formulaire PDF");
        // The badge reads DOCX in all four languages, and each copy is still passed separately.
        Add("DocTpl_BadgeDocx", "DOCX", "DOCX", "DOCX", "DOCX");
        // Takes two numbered items, {0} for the number of form fields and {1} for how many are
        // mapped. For example, formatting with 12 and 9 gives "12 form fields, 9 mapped" in
        // English. Each translation must keep both items.
        Add("DocTpl_FormFieldsFormat", "{0} Formularfelder, {1} zugeordnet", "{0} form fields, {1} mapped", "{0} campos de formulario, {1} asignados", "{0} champs de formulaire, {1} associés");
        // Takes one {0} item for the number of placeholders. For example, 4 gives "4
        // placeholders".
        Add("DocTpl_PlaceholdersFormat", "{0} Platzhalter", "{0} placeholders", "{0} marcadores", "{0} espaces réservés");
        // Uses the American spelling "Organization", unlike the British spelling in the licensing
        // texts above.
        Add("DocTpl_FromServer", "Vorlage des Trägers", "Organization template", "Plantilla de la organización", "Modèle de l'organisation");
    }
}
