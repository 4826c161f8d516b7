/*
 * Keeps an in-memory table of UI texts keyed by string. Each key gets a four-language row, and
 * three more dictionaries hold further translations addressed by language index 4 to 6. The static
 * constructor fills everything once, before the class is first used, by running the registration
 * methods in a fixed order: Add writes rows and Extend writes the extra tables. Get turns a key
 * and a language index into text, and Localized applies Get to an array. Registering a key again
 * replaces its row and records the key in DuplicateKeys, so the last registration wins.
 */
namespace GalneRen.Desktop.Localization;

/// <summary>
/// Lightweight key → localized list lookup (the de/en/es/fr + Turkish + Russian + Polish UI; a missing
/// language falls back to English). The first four columns are the core languages; TR/RU/PL live in an
/// extension table keyed by language index.
/// </summary>
public static partial class Strings
{
    /// <summary>
    /// Each row holds exactly four strings, one per language index, so row[index] is valid for
    /// indices 0 to 3.
    /// </summary>
    private static readonly Dictionary<string, string[]> Map = new();
    /// <summary>
    /// There is one table for each of the language indices 4, 5 and 6, and position 0 here holds
    /// index 4.
    /// </summary>
    private static readonly Dictionary<string, string>[] Extended = { new(), new(), new() };
    /// <summary>
    /// Gets an entry each time Add finds a key already in Map, so a key added three times appears
    /// twice.
    /// </summary>
    private static readonly List<string> Duplicates = new();
    internal static IReadOnlyList<string> DuplicateKeys => Duplicates;
    internal static void Add(string key, string de, string en, string es, string fr)
    {
        // This check has to come before the assignment, because after it the key would always be
        // present.
        if (Map.ContainsKey(key)) Duplicates.Add(key);
        Map[key] = [de, en, es, fr];   // order = SupportedLanguages (de, en, es, fr, tr, ru, pl)
    }

    /// <summary>
    /// The index must be 4, 5 or 6, since any other value makes the array access below throw.
    /// Entries overwrite earlier values for the same key, and unlike Add this records no
    /// duplicates.
    /// </summary>
    internal static void Extend(int index, (string Key, string Value)[] entries)
    {
        var table = Extended[index - BaseLanguageCount];
        foreach (var (key, value) in entries) table[key] = value;
    }

    /// <summary>
    /// Uses the same offset as Extend, so the same range of 4 to 6 applies.
    /// </summary>
    internal static IReadOnlyDictionary<string, string> ExtendedTable(int index) => Extended[index - BaseLanguageCount];

    internal static IEnumerable<string> Keys => Map.Keys;

    /// <summary>
    /// This is the number of columns in each Map row. Subtracting it maps a language index onto
    /// Extended, so index 5 becomes Extended[1].
    /// </summary>
    private const int BaseLanguageCount = 4;

    /// <summary>Translates a key at a language index; unknown keys return the key unchanged, and a key missing for a
    /// given language falls back to English.</summary>
    public static string Get(string key, int index)
    {
        // Only Map decides whether a key is known, so a key that exists only in an extended table
        // still comes back unchanged.
        if (!Map.TryGetValue(key, out var row)) return key;
        // The core languages read straight from the row. For example, Get("DataRoom_Refresh", 2)
        // returns "Actualizar".
        if (index >= 0 && index < row.Length) return row[index];
        // For index 5 this checks Extended[1]. If the key is missing there, control drops through
        // to the English return below.
        if (index >= BaseLanguageCount && index < BaseLanguageCount + Extended.Length
            && Extended[index - BaseLanguageCount].TryGetValue(key, out var text)) return text;
        // This return is also reached for negative indices and for indices of 7 or more, since
        // both fail the range tests above.
        return row[EnglishIndex];
    }

    /// <summary>
    /// The result has the same length and order as keys, and each entry is resolved through Get. An
    /// empty array gives an empty array.
    /// </summary>
    public static string[] Localized(string[] keys, int index)
    {
        var result = new string[keys.Length];
        for (var i = 0; i < keys.Length; i++) result[i] = Get(keys[i], index);
        return result;
    }

    /// <summary>
    /// This is the column of the English text in every Map row.
    /// </summary>
    private const int EnglishIndex = 1;   // SupportedLanguages = ["de", "en", "es", "fr", "tr", "ru", "pl"]

    /// <summary>
    /// Field initializers run before this body, so Map, Extended and Duplicates already exist when
    /// the registrations start. Because Add overwrites, a key registered by two of these methods
    /// keeps the text from the later one.
    /// </summary>
    static Strings()
    {
        RegisterCommon();
        RegisterNav();
        RegisterToday();
        RegisterCases();
        RegisterCalendar();
        RegisterTasks();
        RegisterTime();
        RegisterSettings();
        RegisterOnboarding();
        RegisterEditors();
        RegisterServer();
        RegisterEnums();
        RegisterMenu();
        RegisterDocumentation();
        RegisterAi();
        RegisterSecurityReport();
        RegisterSupport();
        RegisterTemplateTexts();
        RegisterPersons();
        RegisterMeasures();
        RegisterBilling();
        RegisterPlanning();
        RegisterActivityReports();
        RegisterDocumentTemplates();
        RegisterCaseFile();
        RegisterContacts();
        RegisterScheduling();
        RegisterProFeatures();
        RegisterCaseFileTools();
        RegisterTravel();
        RegisterUpdates();
        RegisterLicensing();
        RegisterDataRoom();
        RegisterTurkish();
        RegisterRussian();
        RegisterPolish();
    }

    /// <summary>
    /// Adds the data room texts to Map only. At indices 4 to 6 these keys fall back to English
    /// unless an extended table supplies them.
    /// </summary>
    private static void RegisterDataRoom()
    {
        Add("Menu_DataRoom", "Datenraum …", "Data room …", "Sala de datos …", "Salle de données …");
        Add("DataRoom_Title", "Datenraum", "Data room", "Sala de datos", "Salle de données");
        Add("DataRoom_Sources", "Quellen", "Sources", "Fuentes", "Sources");
        Add("DataRoom_NoSources", "Für dieses Konto ist noch kein Datenraum freigegeben.", "No data room has been shared with this account yet.", "Todavía no se ha compartido ninguna sala de datos con esta cuenta.", "Aucune salle de données n’a encore été partagée avec ce compte.");
        Add("DataRoom_Refresh", "Aktualisieren", "Refresh", "Actualizar", "Actualiser");
        Add("DataRoom_ColName", "Name", "Name", "Nombre", "Nom");
        Add("DataRoom_ColSize", "Größe", "Size", "Tamaño", "Taille");
        Add("DataRoom_ColModified", "Geändert", "Modified", "Modificado", "Modifié");
        Add("DataRoom_Empty", "Dieser Ordner ist leer.", "This folder is empty.", "Esta carpeta está vacía.", "Ce dossier est vide.");
        Add("DataRoom_SaveOffline", "Offline speichern", "Save offline", "Guardar sin conexión", "Enregistrer hors ligne");
        Add("DataRoom_RemoveOffline", "Offline-Kopie entfernen", "Remove offline copy", "Quitar copia sin conexión", "Supprimer la copie hors ligne");
        Add("DataRoom_OfflineSaved", "offline gespeichert", "saved offline", "guardado sin conexión", "enregistré hors ligne");
        Add("DataRoom_OfflineTitle", "Offline verfügbar", "Available offline", "Disponible sin conexión", "Disponible hors ligne");
        Add("DataRoom_OfflineEmpty", "Noch keine Dokumente offline gespeichert. Offline-Kopien sind möglich, wenn der Träger sie für eine Quelle erlaubt.", "No documents saved offline yet. Offline copies are possible when the provider allows them for a source.", "Aún no hay documentos guardados sin conexión. Las copias sin conexión son posibles si la entidad las permite para una fuente.", "Aucun document enregistré hors ligne pour l’instant. Les copies hors ligne sont possibles lorsque l’organisme les autorise pour une source.");
        // {0} and {1} are composite format placeholders. Every translation keeps both, so the same
        // two arguments fill in each language.
        Add("DataRoom_OfflineFrom", "{0} · gespeichert am {1}", "{0} · saved on {1}", "{0} · guardado el {1}", "{0} · enregistré le {1}");
        Add("DataRoom_OfflineHint", "Keine Verbindung zum Server. Offline gespeicherte Dokumente sind weiterhin verfügbar.", "No connection to the server. Documents saved offline remain available.", "Sin conexión con el servidor. Los documentos guardados sin conexión siguen disponibles.", "Pas de connexion au serveur. Les documents enregistrés hors ligne restent disponibles.");
        Add("DataRoom_Unavailable", "Datenraum zurzeit nicht erreichbar. Offline gespeicherte Dokumente sind weiterhin verfügbar.", "Data room currently unreachable. Documents saved offline remain available.", "Sala de datos no disponible en este momento. Los documentos guardados sin conexión siguen disponibles.", "Salle de données actuellement inaccessible. Les documents enregistrés hors ligne restent disponibles.");
        Add("DataRoom_NotFound", "Ordner oder Dokument wurde nicht gefunden. Bitte aktualisieren.", "Folder or document not found. Please refresh.", "No se encontró la carpeta o el documento. Actualice la vista.", "Dossier ou document introuvable. Veuillez actualiser.");
        Add("DataRoom_Error", "Der Datenraum konnte nicht geladen werden.", "The data room could not be loaded.", "No se pudo cargar la sala de datos.", "Impossible de charger la salle de données.");
        Add("DataRoom_NotConnected", "Der Datenraum steht zur Verfügung, sobald dieses Gerät mit dem Server des Trägers verbunden ist.", "The data room becomes available once this device is connected to the provider’s server.", "La sala de datos estará disponible cuando este dispositivo esté conectado al servidor de la entidad.", "La salle de données sera disponible dès que cet appareil sera connecté au serveur de l’organisme.");
        Add("DataRoom_SavedNotOpened", "Gespeichert. Dateien dieses Typs öffnet Focus Family aus Sicherheitsgründen nicht selbst.", "Saved. For security reasons Focus Family does not open files of this type itself.", "Guardado. Por seguridad, Focus Family no abre por sí mismo archivos de este tipo.", "Enregistré. Pour des raisons de sécurité, Focus Family n'ouvre pas lui-même les fichiers de ce type.");
        Add("DataRoom_TypeNotOpened", "Dateien dieses Typs öffnet Focus Family aus Sicherheitsgründen nicht. Sie lassen sich über „Speichern unter …“ ablegen.", "For security reasons Focus Family does not open files of this type. They can be stored via “Save as …”.", "Por seguridad, Focus Family no abre archivos de este tipo. Pueden guardarse con «Guardar como…».", "Pour des raisons de sécurité, Focus Family n'ouvre pas les fichiers de ce type. Ils peuvent être enregistrés via « Enregistrer sous… ».");
        Add("DataRoom_SaveFailed", "Die Offline-Kopie konnte nicht gespeichert werden. Bitte freien Speicherplatz prüfen.", "The offline copy could not be saved. Please check the free disk space.", "No se pudo guardar la copia sin conexión. Compruebe el espacio libre en disco.", "La copie hors ligne n'a pas pu être enregistrée. Vérifiez l'espace disque disponible.");
        Add("DataRoom_OfflineRevoked", "Für diese Quelle sind Offline-Kopien nicht mehr erlaubt. Vorhandene Kopien wurden entfernt.", "Offline copies are no longer allowed for this source. Existing copies were removed.", "Ya no se permiten copias sin conexión para esta fuente. Se han eliminado las copias existentes.", "Les copies hors ligne ne sont plus autorisées pour cette source. Les copies existantes ont été supprimées.");
        Add("DataRoom_OpenFailed", "Das Dokument konnte nicht geöffnet werden.", "The document could not be opened.", "No se pudo abrir el documento.", "Impossible d’ouvrir le document.");
    }
}
