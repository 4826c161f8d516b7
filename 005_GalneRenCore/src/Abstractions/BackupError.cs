namespace GalneRen.Core.Abstractions;

/// <summary>
/// Fehler einer Backup-Datei. <see cref="WrongPassword" /> wird an der
/// Schlüssel-Prüf-MAC festgestellt, <see cref="CorruptOrUnsupported" />
/// an rahmen- oder authentifizierungsverletzenden Daten.
/// </summary>
public enum BackupError
{
    /// <summary>
    /// Detected at the key check, before any payload is trusted, so it is reported separately from
    /// damaged data.
    /// </summary>
    WrongPassword,

    /// <summary>
    /// Framing or authentication of the data failed; the file cannot be used by any version.
    /// </summary>
    CorruptOrUnsupported,

    /// <summary>
    /// Eine gueltige, aber von dieser Anwendung nicht verstandene Version.
    /// Ein anderes Wort als <see cref="CorruptOrUnsupported" /> gerade wegen
    /// der Formatversionen: die Meldung muss sonst eine Datei beschuldigen,
    /// die beschaedigt ist und die eine aeltere Anwendung aufspielen koennte.
    /// </summary>
    UnsupportedVersion,
}
