namespace eaSie.Resources {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von einem StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die ".ResX"-Datei und führen dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("eaSie.Resources.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die About ähnelt.
        /// </summary>
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die You are not logged in anymore. Please try again to login to the system ähnelt.
        /// </summary>
        public static string AccessTokenExpired {
            get {
                return ResourceManager.GetString("AccessTokenExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Interpretation ähnelt.
        /// </summary>
        public static string Analysis {
            get {
                return ResourceManager.GetString("Analysis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Anzeige aktivieren? ähnelt.
        /// </summary>
        public static string AnalysisViewEnabled {
            get {
                return ResourceManager.GetString("AnalysisViewEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die © Siemens, Version ähnelt.
        /// </summary>
        public static string AppCopyrightString {
            get {
                return ResourceManager.GetString("AppCopyrightString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Login/Logout ähnelt.
        /// </summary>
        public static string AuthenticateViewTitle {
            get {
                return ResourceManager.GetString("AuthenticateViewTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ihre Anmeldung ausschlägt werden ähnelt.
        /// </summary>
        public static string AuthenticationFailed {
            get {
                return ResourceManager.GetString("AuthenticationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Stellen Sie sicher, dass die Zugangsdaten vollständig und korrekt sind und wiederholen Sie die Anmeldung. ähnelt.
        /// </summary>
        public static string AuthenticationFailedHint {
            get {
                return ResourceManager.GetString("AuthenticationFailedHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte warten ähnelt.
        /// </summary>
        public static string AuthenticationPageLoadPlaceholder {
            get {
                return ResourceManager.GetString("AuthenticationPageLoadPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Erfolgreich angemeldet ähnelt.
        /// </summary>
        public static string AuthenticationSucceeded {
            get {
                return ResourceManager.GetString("AuthenticationSucceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sie sind leider nicht für die Verwendung der Applikation zugelassen.
        ///Bitte kontaktieren Sie Ihren Systemadministrator. ähnelt.
        /// </summary>
        public static string AuthorizationFailed {
            get {
                return ResourceManager.GetString("AuthorizationFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Auto-Login ähnelt.
        /// </summary>
        public static string AutoLogInEnabledLabel {
            get {
                return ResourceManager.GetString("AutoLogInEnabledLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Build ähnelt.
        /// </summary>
        public static string BuildPrefix {
            get {
                return ResourceManager.GetString("BuildPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sie müssen der Applikation gestatten, die Kamera zu verwenden, damit Sie die Funktionalität nutzen können. ähnelt.
        /// </summary>
        public static string CameraPermission {
            get {
                return ResourceManager.GetString("CameraPermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Chat ähnelt.
        /// </summary>
        public static string Chat {
            get {
                return ResourceManager.GetString("Chat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der Chatbot ist zur Zeit leider nicht verfügbar. ähnelt.
        /// </summary>
        public static string ChatbotNotAvailable {
            get {
                return ResourceManager.GetString("ChatbotNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte Frage oder Befehl eingeben ähnelt.
        /// </summary>
        public static string ChatInputPlaceholder {
            get {
                return ResourceManager.GetString("ChatInputPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einstellungen von App und Server gespeichert ähnelt.
        /// </summary>
        public static string ConfigSavedMessage {
            get {
                return ResourceManager.GetString("ConfigSavedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Warnung ähnelt.
        /// </summary>
        public static string ConnectionLostHeader {
            get {
                return ResourceManager.GetString("ConnectionLostHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die Verbindung zum Server geht&apos;s verloren. Bitte versuchen Sie, sich erneut einzuloggen. ähnelt.
        /// </summary>
        public static string ConnectionLostMessage {
            get {
                return ResourceManager.GetString("ConnectionLostMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Datenbank ähnelt.
        /// </summary>
        public static string DatabaseSettingsLabel {
            get {
                return ResourceManager.GetString("DatabaseSettingsLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Datenbank löschen ähnelt.
        /// </summary>
        public static string DeleteLocalDatabase {
            get {
                return ResourceManager.GetString("DeleteLocalDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wollen Sie wirklich alle Nachrichten löschen? ähnelt.
        /// </summary>
        public static string DeleteMessagesQuestion {
            get {
                return ResourceManager.GetString("DeleteMessagesQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sie können Benachrichtigungen in den Android-Einstellungen deaktivieren. ähnelt.
        /// </summary>
        public static string DisableNotificationMessage {
            get {
                return ResourceManager.GetString("DisableNotificationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sie deaktivieren Notifikationen in den Android-Einstellungen. ähnelt.
        /// </summary>
        public static string DisableNotificationMessageCryptic {
            get {
                return ResourceManager.GetString("DisableNotificationMessageCryptic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Der eaSie-Server ist unter dem angegeben DNS-Wert für Spracherfassung und Sprachwiedergabe nicht erreichbar. ähnelt.
        /// </summary>
        public static string DnsNotAvailable {
            get {
                return ResourceManager.GetString("DnsNotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Adresse ähnelt.
        /// </summary>
        public static string EaSieServer {
            get {
                return ResourceManager.GetString("EaSieServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die z.B.: eaSie-Server.mydomain.de ähnelt.
        /// </summary>
        public static string EaSieServerPlaceholder {
            get {
                return ResourceManager.GetString("EaSieServerPlaceholder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Port ähnelt.
        /// </summary>
        public static string EaSieServerPort {
            get {
                return ResourceManager.GetString("EaSieServerPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Willkommen bei eaSie! ähnelt.
        /// </summary>
        public static string eaSieWelcomeMessage {
            get {
                return ResourceManager.GetString("eaSieWelcomeMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Anmeldung im eaSie-Server jedes mal automatisch ausführen? ähnelt.
        /// </summary>
        public static string EnableAutoLogInQuestion {
            get {
                return ResourceManager.GetString("EnableAutoLogInQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die On device database ähnelt.
        /// </summary>
        public static string EnableLocalCacheLabel {
            get {
                return ResourceManager.GetString("EnableLocalCacheLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die On-device-database aktiv? ähnelt.
        /// </summary>
        public static string EnableLocalCacheQuestion {
            get {
                return ResourceManager.GetString("EnableLocalCacheQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NFC ähnelt.
        /// </summary>
        public static string EnableNfcLabel {
            get {
                return ResourceManager.GetString("EnableNfcLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NFC-Unterstützung aktiv? ähnelt.
        /// </summary>
        public static string EnableNfcQuestion {
            get {
                return ResourceManager.GetString("EnableNfcQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Benachrichtigungen ähnelt.
        /// </summary>
        public static string EnableNotificationLabel {
            get {
                return ResourceManager.GetString("EnableNotificationLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wenn die Benachrichtigungen aktiv sind, müssen Sie nicht ständig die App öffnen, um zu schauen, ob ein neuer Messwert registriert wurde. Man wird proaktiv über neue Messungen benachrichtigt. Zur Registrierung von Benachrichtigungen. Wenn die Benachrichtigungen aktiv sind, müssen Sie nicht ständig die App öffnen, um zu schauen, ob ein neuer Messwert registriert wurde. Man wird proaktiv über neue Messungen benachrichtigt. ähnelt.
        /// </summary>
        public static string EnableNotificationMessage {
            get {
                return ResourceManager.GetString("EnableNotificationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die In aktiven Notifikationen wird man über neue Messungen proaktiv informiert. ähnelt.
        /// </summary>
        public static string EnableNotificationMessageCryptic {
            get {
                return ResourceManager.GetString("EnableNotificationMessageCryptic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wollen Sie Benachrichtigungen aktivieren, um über Änderungen an Messungen und Systemänderungen informiert zu werden? ähnelt.
        /// </summary>
        public static string EnableNotificationQuestion {
            get {
                return ResourceManager.GetString("EnableNotificationQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Push-Notifikationen ähnelt.
        /// </summary>
        public static string EnablePushNotificationLabel {
            get {
                return ResourceManager.GetString("EnablePushNotificationLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wollen Sie Push-Notifikationen aktiv? ähnelt.
        /// </summary>
        public static string EnablePushNotificationQuestion {
            get {
                return ResourceManager.GetString("EnablePushNotificationQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wollen Sie ein Feedback senden, damit wir die App weiter verbessern und neue Funktionen einfügen können? Es werden nur Nutzungsinformationen (keine persönlichen Informationen) an Siemens gesendet. ähnelt.
        /// </summary>
        public static string EnableSendFeedbackQuestion {
            get {
                return ResourceManager.GetString("EnableSendFeedbackQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sprachwiedergabe ähnelt.
        /// </summary>
        public static string EnableSpeechLabel {
            get {
                return ResourceManager.GetString("EnableSpeechLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Möchten Sie Sprachwiedergabe in der App aktiv haben? ähnelt.
        /// </summary>
        public static string EnableSpeechQuestion {
            get {
                return ResourceManager.GetString("EnableSpeechQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Spracherfassung ähnelt.
        /// </summary>
        public static string EnableSpeechRecognitionLabel {
            get {
                return ResourceManager.GetString("EnableSpeechRecognitionLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Möchten Sie Spracherfassung in der App aktiv haben? ähnelt.
        /// </summary>
        public static string EnableSpeechRecognitionQuestion {
            get {
                return ResourceManager.GetString("EnableSpeechRecognitionQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fehler ähnelt.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Datei kann nicht geladen werden ähnelt.
        /// </summary>
        public static string FailedToLoadFileMsg {
            get {
                return ResourceManager.GetString("FailedToLoadFileMsg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Imprint ähnelt.
        /// </summary>
        public static string Imprint {
            get {
                return ResourceManager.GetString("Imprint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Info ähnelt.
        /// </summary>
        public static string InfoHeader {
            get {
                return ResourceManager.GetString("InfoHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Benutzername oder Passwort sind falsch. ähnelt.
        /// </summary>
        public static string InvalidLogin {
            get {
                return ResourceManager.GetString("InvalidLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hostname darf nicht leer sein und der Port muss gültig sein. ähnelt.
        /// </summary>
        public static string InvalidServerInformation {
            get {
                return ResourceManager.GetString("InvalidServerInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sprache ähnelt.
        /// </summary>
        public static string LanguageSettingsLabel {
            get {
                return ResourceManager.GetString("LanguageSettingsLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lizenzen ähnelt.
        /// </summary>
        public static string Licenses {
            get {
                return ResourceManager.GetString("Licenses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lizenz für Open-Source-Anwendungen: https://aka.ms/openSourceLicense ähnelt.
        /// </summary>
        public static string LicenseStatement {
            get {
                return ResourceManager.GetString("LicenseStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lokale Datenbank gelöscht ähnelt.
        /// </summary>
        public static string LocalCacheDeletedMessage {
            get {
                return ResourceManager.GetString("LocalCacheDeletedMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Login ähnelt.
        /// </summary>
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Login Informationen ähnelt.
        /// </summary>
        public static string LoginInformation {
            get {
                return ResourceManager.GetString("LoginInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Log-Out ähnelt.
        /// </summary>
        public static string Logout {
            get {
                return ResourceManager.GetString("Logout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Abmeldung fehlgeschlagen ähnelt.
        /// </summary>
        public static string LogoutFailed {
            get {
                return ResourceManager.GetString("LogoutFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Abmeldevorgang läuft ähnelt.
        /// </summary>
        public static string LogoutInProgress {
            get {
                return ResourceManager.GetString("LogoutInProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Erfolgreich abgemeldet ähnelt.
        /// </summary>
        public static string LogoutSucceeded {
            get {
                return ResourceManager.GetString("LogoutSucceeded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Menu ähnelt.
        /// </summary>
        public static string MenuTitle {
            get {
                return ResourceManager.GetString("MenuTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Messages ähnelt.
        /// </summary>
        public static string Messages {
            get {
                return ResourceManager.GetString("Messages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NFC ähnelt.
        /// </summary>
        public static string Nfc {
            get {
                return ResourceManager.GetString("Nfc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NFC-Tag erfolgreich gelöscht ähnelt.
        /// </summary>
        public static string NfcClearSuccess {
            get {
                return ResourceManager.GetString("NfcClearSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte halten Sie das NFC-Tag ähnelt.
        /// </summary>
        public static string NfcClearTag {
            get {
                return ResourceManager.GetString("NfcClearTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sie können nur aus der Datenbank lesen, NFC ist nicht aktiv. ähnelt.
        /// </summary>
        public static string NfcDisabledLabel {
            get {
                return ResourceManager.GetString("NfcDisabledLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NFC-Tag als &apos;nur lesen&apos; sperren ähnelt.
        /// </summary>
        public static string NfcReadOnlyConfirmation {
            get {
                return ResourceManager.GetString("NfcReadOnlyConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Hier können Sie ein NFC-Tag lokal als &apos;nur lesen&apos; sperren ähnelt.
        /// </summary>
        public static string NfcReadOnlyLabel {
            get {
                return ResourceManager.GetString("NfcReadOnlyLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte halten Sie das NFC-Tag ähnelt.
        /// </summary>
        public static string NfcReadTag {
            get {
                return ResourceManager.GetString("NfcReadTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Ihr Gerät besitzt keine NFC-Hardwareunterstützung. ähnelt.
        /// </summary>
        public static string NfcUnavailableLabel {
            get {
                return ResourceManager.GetString("NfcUnavailableLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die NFC-Tag erfolgreich geschrieben ähnelt.
        /// </summary>
        public static string NfcWriteSuccess {
            get {
                return ResourceManager.GetString("NfcWriteSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Bitte halten Sie das NFC-Tag ähnelt.
        /// </summary>
        public static string NfcWriteTag {
            get {
                return ResourceManager.GetString("NfcWriteTag", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die No ähnelt.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die OK ähnelt.
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Möchten Sie die NFC-Einstellungen öffnen? ähnelt.
        /// </summary>
        public static string OpenNFCSettingsQuestion {
            get {
                return ResourceManager.GetString("OpenNFCSettingsQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Möchten Sie die Notifikationseinstellungen öffen? ähnelt.
        /// </summary>
        public static string OpenNotificationSettingsQuestion {
            get {
                return ResourceManager.GetString("OpenNotificationSettingsQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einstellungen öffnen ähnelt.
        /// </summary>
        public static string OpenSettings {
            get {
                return ResourceManager.GetString("OpenSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Passwort ähnelt.
        /// </summary>
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Datenschutzsetzung ähnelt.
        /// </summary>
        public static string Privacy {
            get {
                return ResourceManager.GetString("Privacy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Siemens respektiert Ihre Privatsphäre und ist verpflichtet, Ihre personenbezogenen Daten zu schützen. ähnelt.
        /// </summary>
        public static string PrivacyStatement {
            get {
                return ResourceManager.GetString("PrivacyStatement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die eaSie ähnelt.
        /// </summary>
        public static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die QR-Code Scanner ähnelt.
        /// </summary>
        public static string QRCodeScanner {
            get {
                return ResourceManager.GetString("QRCodeScanner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die /readme.md ähnelt.
        /// </summary>
        public static string ReadMePath {
            get {
                return ResourceManager.GetString("ReadMePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Fehler ähnelt.
        /// </summary>
        public static string ReconnectHeader {
            get {
                return ResourceManager.GetString("ReconnectHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Wiederverbindungsversuch läuft ..... ähnelt.
        /// </summary>
        public static string ReconnectMessage {
            get {
                return ResourceManager.GetString("ReconnectMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Registrierungs-Schwellenwert ähnelt.
        /// </summary>
        public static string RegistrationThreshold {
            get {
                return ResourceManager.GetString("RegistrationThreshold", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Speichern ähnelt.
        /// </summary>
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Feedback senden ähnelt.
        /// </summary>
        public static string SendFeedbackEnabledLabel {
            get {
                return ResourceManager.GetString("SendFeedbackEnabledLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Einstellungen ähnelt.
        /// </summary>
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Benachrichtigung ähnelt.
        /// </summary>
        public static string SettingsSectionLabel_Notification {
            get {
                return ResourceManager.GetString("SettingsSectionLabel_Notification", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sprachunterstützung ähnelt.
        /// </summary>
        public static string SettingsSectionLabel_Speech {
            get {
                return ResourceManager.GetString("SettingsSectionLabel_Speech", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Verschiedene ähnelt.
        /// </summary>
        public static string SettingsSectionLabel_Various {
            get {
                return ResourceManager.GetString("SettingsSectionLabel_Various", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sie müssen der Applikation gestatten, den Speicher zu verwenden, damit Sie die Funktionalität nutzen können. ähnelt.
        /// </summary>
        public static string StoragePermission {
            get {
                return ResourceManager.GetString("StoragePermission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Nutzungsbedingungen ähnelt.
        /// </summary>
        public static string TermsOfUse {
            get {
                return ResourceManager.GetString("TermsOfUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Kontobezeichnung ähnelt.
        /// </summary>
        public static string Username {
            get {
                return ResourceManager.GetString("Username", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die von ähnelt.
        /// </summary>
        public static string VersionPrefix {
            get {
                return ResourceManager.GetString("VersionPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Warnung ähnelt.
        /// </summary>
        public static string WarningHeader {
            get {
                return ResourceManager.GetString("WarningHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Die angegebene Serveradresse ist nicht gültig. ähnelt.
        /// </summary>
        public static string WrongIP {
            get {
                return ResourceManager.GetString("WrongIP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Das eaSie-Passwort, das Sie angegeben haben, ist falsch. ähnelt.
        /// </summary>
        public static string WrongPassword {
            get {
                return ResourceManager.GetString("WrongPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Yes ähnelt.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
