namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Pairs keep their list order and may repeat a key, since a list is used rather than a dictionary.
/// </summary>
public sealed record KeyValueBlock(IReadOnlyList<KeyValuePair<string, string>> Pairs) : DocumentBlock;

/// <summary>
/// Each row is a separate list, so nothing here forces a row's length to match the column count.
/// </summary>
public sealed record TableBlock(
    IReadOnlyList<string> Columns,
    IReadOnlyList<IReadOnlyList<string>> Rows,
    string? Caption = null) : DocumentBlock;

/// <summary>Erzwingt einen Seitenumbruch im Dokument-Datenmodell.</summary>
public sealed record PageBreakBlock : DocumentBlock;

/// <summary>PNG-Bild (10.4), optional anonymisiert.</summary>
public sealed record ImageBlock(byte[] Png, int Width, int Height, bool IsAnonymized = false) : DocumentBlock
{
    /// <summary>Maximale Bildbreite (Punkte).</summary>
    public const double MaxWidthPoints = 470;

    /// <summary>Maximale Bildhöhe (Punkte); große Fotos werden seitennah begrenzt.</summary>
    public const double MaxHeightPoints = 600;

    /// <summary>
    /// This factor converts pixels to points; 0.75 equals 72 points per inch over 96 pixels per
    /// inch.
    /// </summary>
    public const double PixelToPoint = 0.75;

    /// <summary>
    /// Rechnet Pixel robust in Punkte um und erhält das Seitenverhältnis. Format-Metadaten werden Pixel genannt,
    /// PDF-/DOCX-Layouts rechnen in Punkten.
    /// </summary>
    public (double Width, double Height) FitPoints(double maxWidthPoints = MaxWidthPoints, double maxHeightPoints = MaxHeightPoints)
    {
        // Width and Height are clamped to at least 1 pixel, so a zero or negative size still
        // yields a positive point size and the divisions below never divide by zero.
        var widthPoints = Math.Max(1, Width) * PixelToPoint;
        var heightPoints = Math.Max(1, Height) * PixelToPoint;
        var scaleByWidth = maxWidthPoints / widthPoints;
        var scaleByHeight = maxHeightPoints / heightPoints;
        // The image is never enlarged: if it already fits both limits, its natural size at 0.75 pt
        // per pixel is returned unchanged.
        if (scaleByWidth >= 1d && scaleByHeight >= 1d) return (widthPoints, heightPoints);
        // The tighter limit wins and one factor scales both sides, so the aspect ratio is kept.
        // Example: 800x600 px is 600x450 pt; the width factor 470/600 is about 0.78 and the height
        // factor 600/450 is about 1.33, giving 470x352.5 pt.
        return scaleByWidth <= scaleByHeight
            ? (maxWidthPoints, heightPoints * scaleByWidth)
            : (widthPoints * scaleByHeight, maxHeightPoints);
    }
}

/// <summary>Optionales Branding im Dokument (Organisation, Kontakt, Logo als PNG, Fußnote).</summary>
public sealed class DocumentBranding
{
    public string? OrganizationName { get; set; }
    public string? Address { get; set; }
    public string? Contact { get; set; }
    public byte[]? LogoPng { get; set; }
    public string? FooterNote { get; set; }
}

/// <summary>Namentliches Unterschriftsfeld + optionales Unterschriftsbild (PNG).</summary>
public sealed record SignatureField(
    string Label,
    string? Name = null,
    byte[]? ImagePng = null,
    DateTimeOffset? SignedAt = null,
    DocumentSignerRole? Role = null)
{
    /// <summary>
    /// A non-null but empty array counts as no image.
    /// </summary>
    public bool HasImage => ImagePng is { Length: > 0 };
    /// <summary>Signed by an image or a recorded signing time.</summary>
    public bool HasSignature => HasImage || SignedAt is not null;
    public bool Signed => HasSignature;
    /// <summary>A slot still waiting for its signature.</summary>
    public bool IsOpen => !HasSignature;
    public string? QualificationText { get; init; }
    public string? PlaceAndDateText { get; init; }
}

/// <summary>Metadaten fürs Dokument (ausgelagert bewusst unabhängig vom Layout-Code, Leitfaden 9.5f).</summary>
public sealed class DocumentMetadata
{
    public string? TechnicalDocumentId { get; set; }
    /// <summary>
    /// Versions start at 1 for a new document.
    /// </summary>
    public int DocumentVersion { get; set; } = 1;
    public string? CaseReference { get; set; }
    /// <summary>Anonymisierter Aktenbezug für geteilte Version; fällt sonst auf die Akten-Referenz zurück.</summary>
    public string? CaseAlias { get; set; }
    public string? DocumentTypeId { get; set; }
    public string? DocumentTypeLabel { get; set; }
    public DateOnly? DocumentDate { get; set; }
    public DateOnly? PeriodFrom { get; set; }
    public DateOnly? PeriodTo { get; set; }
    public string Language { get; set; } = "de";
    public string? WorkerId { get; set; }
    public string? OrganizationId { get; set; }
    public string? TemplateId { get; set; }
    public string? TemplateVersion { get; set; }
    public string Creator { get; set; } = "Focus Family";
    public string Producer { get; set; } = "Focus Family";
    public string? Author { get; set; }
    public string? Subject { get; set; }
}

/// <summary>Namenssignatur in Dokument-Metadaten (Leitfaden 9.6).</summary>
public sealed class DocumentSignature
{
    public DocumentSignerRole Role { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string SignerName { get; set; } = string.Empty;
    public DateTimeOffset SignedAt { get; set; }
    public Guid? SignerUserId { get; set; }
    public Guid? DeviceId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string BlobName { get; set; } = string.Empty;
    public string? BlobSha256 { get; set; }
    public Guid? ServerBlobId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? ConsentText { get; set; }
}

/// <summary>Freigabe, Versiegelung oder Gegenzeichnung direkt am finalisierten Dokument.</summary>
public sealed record CapturedSignature(
    string SignerName,
    DocumentSignerRole Role,
    DateTimeOffset SignedAt,
    byte[] ImagePng,
    string? ConsentText = null,
    Guid? SignerUserId = null,
    Guid? DeviceId = null);
