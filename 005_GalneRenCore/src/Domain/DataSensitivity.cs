namespace GalneRen.Core.Domain;

/// <summary>Data classification for logging, export and backup — ADR-0018.</summary>
public enum DataSensitivity
{
    /// <summary>Non-sensitive configuration (e.g. ServerURL before use).</summary>
    PublicConfig = 0,

    /// <summary>Operational app data (e.g. profile, device name).</summary>
    Operational = 1,

    /// <summary>Sensitive work data (e.g. case references).</summary>
    Sensitive = 2,

    /// <summary>Highly sensitive: credentials, session, encryption keys.</summary>
    HighlySensitive = 3,
}
