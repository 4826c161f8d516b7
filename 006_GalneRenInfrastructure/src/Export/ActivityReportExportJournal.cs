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
    /// The copy's body for upload, outside the journal: FOK-661 made uploads take a snapshot of the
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
