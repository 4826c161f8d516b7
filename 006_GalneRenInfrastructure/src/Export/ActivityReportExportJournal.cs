namespace GalneRen.Infrastructure.Export;

public sealed class ActivityReportExportJournalState
{
    /// <summary>
    /// The last check-in <c>device_code</c> this device has used — reused from then on, so the number
    /// prefix <c>"{physical}/{device}/"</c> never changes because of code assignment (checkout errors,
    /// restore, a re-install).
    /// Absent when the device still uses a physical serial number.
    /// </summary>
    public string? DeviceCode { get; set; }

    /// <summary>How many numbers each sequence has issued: sequence key → last period number.</summary>
    public Dictionary<int, int> Sequences { get; set; } = new();

    /// <summary>One entry per logical activity report.</summary>
    public List<ActivityReportExportJournalEntry> Entries { get; set; } = new();
}

public sealed class ActivityReportExportJournalEntry
{
    /// <summary>
    /// Outcomes are matched back to entries through this Id, so it must stay stable once the entry
    /// is saved.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Logical report number — the same across a split into parts (the per-device period number).</summary>
    public string Number { get; set; } = string.Empty;

    /// <summary>Version inside the same number: 1 for the first copy, 2+ for splits into parts.</summary>
    public int Version { get; set; }

    public string? PreviousNumber { get; set; }

    /// <summary>Stable key for a split copy — only live entries play a part in splitting into parts.</summary>
    public string ReportKey { get; set; } = string.Empty;

    public DateTimeOffset ExportedAt { get; set; }

    public string ContentSha256 { get; set; } = string.Empty;

    /// <summary>Recorded separately; if false (active time was recorded via anonymous check-in after export), the whole copy may move server-side.</summary>
    public bool WorkerScope { get; set; }

    public Guid? CaseId { get; set; }
    public Guid? WorkerId { get; set; }
    public string PeriodKey { get; set; } = string.Empty;
    public DateOnly? PeriodStart { get; set; }
    public DateOnly? PeriodEnd { get; set; }
    public List<Guid> CaseIds { get; set; } = new();
    public List<Guid> EntryIds { get; set; } = new();
    public bool IsDraft { get; set; }
    public int Source { get; set; }

    public List<ActivityReportExportJournalFile> Files { get; set; } = new();
}

public sealed class ActivityReportExportJournalFile
{
    /// <summary>
    /// Format must be unique within an entry, because upload outcomes are matched by ordinal,
    /// case-sensitive Format.
    /// </summary>
    public string Format { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    public string MimeType { get; set; } = string.Empty;
    public long Length { get; set; }
    public string FileSha256 { get; set; } = string.Empty;

    /// <summary>
    /// The copy's body for upload, outside the journal: uploads take a snapshot of the
    /// frozen file instead of the mutable case root. Null means the copy is already uploaded
    /// (<see cref="UploadedAt"/> is set) or was recovered from the ZIP — then the body is not needed
    /// and only the journal record remains.
    /// </summary>
    public string? PendingBlob { get; set; }

    /// <summary>When the body reached the server. Empty means still pending.</summary>
    public DateTimeOffset? UploadedAt { get; set; }

    /// <summary>The last permanent upload failure, for example unknown case or wrong hash.</summary>
    public string? FailureCode { get; set; }

    /// <summary>How many attempts had been made — since the upload surface shows why something did not reach the server.</summary>
    public int Attempts { get; set; }
}

/// <summary>
/// Das Protokoll der verbrieften Leistungsnachweise eines Geräts: Gerätekennung, vergebene
/// Nummern je Jahr und ein Eintrag je Exportakt. Die Datei und die zum Hochladen vorgehaltenen
/// Kopien liegen verschlüsselt (Anhangsschlüssel) im angegebenen Ordner.
/// </summary>
public sealed class ActivityReportExportJournal
{
    private const string JournalFileName = "journal.ffj";
    private const string PendingFolderName = "pending";

    private static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new()
    {
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    private readonly GalneRen.Core.Security.AttachmentProtectorProvider _protection;
    private readonly string _directory;
    /// <summary>
    /// Every load and rewrite of the journal runs under this gate, so two updates never lose each
    /// other's changes.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public ActivityReportExportJournal(GalneRen.Core.Security.AttachmentProtectorProvider protection, string directory)
    {
        ArgumentNullException.ThrowIfNull(protection);
        ArgumentException.ThrowIfNullOrWhiteSpace(directory);
        _protection = protection;
        _directory = directory;
    }

    private string JournalPath => Path.Combine(_directory, JournalFileName);

    /// <summary>The current journal; an empty one when nothing was recorded yet.</summary>
    public async Task<ActivityReportExportJournalState> LoadAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            return await ReadAsync(ct).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Reloads the journal, hands it to <paramref name="mutate"/> and writes it back when the
    /// callback returns true; the whole read-modify-write runs under the journal's gate.
    /// </summary>
    public async Task<bool> UpdateAsync(Func<ActivityReportExportJournalState, bool> mutate, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(mutate);
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var state = await ReadAsync(ct).ConfigureAwait(false);
            if (!mutate(state)) return false;
            Directory.CreateDirectory(_directory);
            var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
            await protector.WriteBytesAsync(JournalPath,
                System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(state, JsonOptions), ct).ConfigureAwait(false);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Keeps the bytes of one exported copy, encrypted, until it is uploaded; returns its path.</summary>
    public async Task<string> WritePendingAsync(byte[] content, string extension, CancellationToken ct = default)
    {
        var folder = Path.Combine(_directory, PendingFolderName);
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, $"{Guid.NewGuid():N}.{extension.TrimStart('.')}");
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        await protector.WriteBytesAsync(path, content, ct).ConfigureAwait(false);
        return path;
    }

    /// <summary>The plain bytes of a pending copy; a missing file throws an <see cref="IOException"/>.</summary>
    public async Task<byte[]> ReadPendingAsync(string path, CancellationToken ct = default)
    {
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        return await protector.ReadBytesAsync(path, ct).ConfigureAwait(false);
    }

    private async Task<ActivityReportExportJournalState> ReadAsync(CancellationToken ct)
    {
        if (!File.Exists(JournalPath)) return new ActivityReportExportJournalState();
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        var bytes = await protector.ReadBytesAsync(JournalPath, ct).ConfigureAwait(false);
        return System.Text.Json.JsonSerializer.Deserialize<ActivityReportExportJournalState>(bytes, JsonOptions)
            ?? new ActivityReportExportJournalState();
    }
}
