/*
 * Defines the built-in export profiles as static data: stable string ids, one standalone default
 * profile and a fixed list of seven recipient-specific profiles. Each profile fixes the recipient
 * category, the allowed output formats, the file-name scheme and the document type ids it covers.
 * Some also set print options (cover page, logo, signature fields, manifest) or default cleanup,
 * such as removing contact data before handing files to a family or supervision.
 */
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Built-in profiles. Stable ids; no hard-coded recipients/filesystem paths.
///
/// Reports for the Jugendamt hand over as PDF only. Contact protocols are offered
/// as Word and PDF.
/// </summary>
public static class ExportProfileCatalog
{
    /// <summary>
    /// Id strings are constants so other code can compare against them. The profiles below use
    /// these same values as their Id.
    /// </summary>
    public const string Standard = "profile-standard";
    public const string YouthWelfareOffice = "profile-youth-welfare-office";
    public const string InternalFile = "profile-internal-file";
    public const string FamilyProfile = "profile-family";
    public const string Billing = "profile-billing";
    public const string Contact = "profile-contact";
    public const string CaseHandover = "profile-case-handover";
    public const string Supervision = "profile-supervision";

    /// <summary>
    /// The fallback profile is kept apart from BuiltIn, so enumerating BuiltIn never yields it. It
    /// produces PDF only, with privacy-friendly file names and the logo.
    /// </summary>
    public static readonly ExportProfile StandardProfile = new()
    {
        Id = Standard,
        Name = "Standard",
        IsBuiltIn = true,
        Recipient = RecipientCategory.Internal,
        Formats = new[] { ExportFormat.Pdf },
        FileNameScheme = FileNameScheme.PrivacyFriendly,
        IncludeLogo = true,
    };

    /// <summary>
    /// Profiles appear in declaration order. Properties left unset keep whatever defaults
    /// ExportProfile declares. Two entries share the youth-welfare recipient: the Jugendamt report
    /// profile and the contact profile ("Umgang"), which alone among them also allows Word output.
    /// The family and supervision entries carry cleanup defaults that strip assessments and notes,
    /// or pseudonymize names and remove phone, email and address.
    /// </summary>
    public static readonly IReadOnlyList<ExportProfile> BuiltIn = new[]
    {
        new ExportProfile
        {
            // Only this profile sets IncludeVersionInFileName, so only its files get a "_vN"
            // suffix for versions above 1. It also asks for a cover page and signature fields.
            Id = YouthWelfareOffice,
            Name = "Jugendamt",
            IsBuiltIn = true,
            Recipient = RecipientCategory.YouthWelfareOffice,
            Formats = new[] { ExportFormat.Pdf },
            FileNameScheme = FileNameScheme.PrivacyFriendly,
            CoverPage = true,
            IncludeLogo = true,
            SignatureFields = true,
            IncludeVersionInFileName = true,
            DocumentTypeIds = new[] { "progress-report", "development-report", "final-report", "status-report" },
        },
        new ExportProfile
        {
            Id = InternalFile,
            Name = "Interne Akte",
            IsBuiltIn = true,
            Recipient = RecipientCategory.Internal,
            Formats = new[] { ExportFormat.Pdf },
            IncludeManifest = true,
            DocumentTypeIds = new[] { "case-overview", "case-timeline" },
        },
        new ExportProfile
        {
            Id = FamilyProfile,
            Name = "Familie",
            IsBuiltIn = true,
            Recipient = RecipientCategory.Family,
            Formats = new[] { ExportFormat.Pdf },
            DefaultCleanup = new ExportCleanupOptions
            {
                ExcludeInternalNotes = true,
                ExcludeAssessment = true,
            },
            DocumentTypeIds = new[] { "goal-agreement", "family-summary" },
        },
        new ExportProfile
        {
            Id = Billing,
            Name = "Abrechnung",
            IsBuiltIn = true,
            Recipient = RecipientCategory.Billing,
            Formats = new[] { ExportFormat.Pdf, ExportFormat.Xlsx, ExportFormat.Csv },
            DocumentTypeIds = new[] { "service-hours", "service-record", "activity-record", "mileage-report" },
        },
        new ExportProfile
        {
            Id = Contact,
            Name = "Umgang",
            IsBuiltIn = true,
            Recipient = RecipientCategory.YouthWelfareOffice,
            Formats = new[] { ExportFormat.Pdf, ExportFormat.Docx },
            SignatureFields = true,
            DocumentTypeIds = new[]
            {
                "assisted-contact-report",
                "assisted-contact-short-report",
                "assisted-contact-cancellation",
            },
        },
        new ExportProfile
        {
            Id = CaseHandover,
            Name = "Fallübergabe",
            IsBuiltIn = true,
            Recipient = RecipientCategory.CaseHandover,
            Formats = new[] { ExportFormat.Pdf },
            DocumentTypeIds = new[] { "case-handover" },
        },
        new ExportProfile
        {
            Id = Supervision,
            Name = "Supervision / Beratung",
            IsBuiltIn = true,
            Recipient = RecipientCategory.Supervision,
            Formats = new[] { ExportFormat.Pdf },
            DefaultCleanup = new ExportCleanupOptions
            {
                PseudonymizeNames = true,
                RemovePhone = true,
                RemoveEmail = true,
                RemoveAddress = true,
            },
            DocumentTypeIds = new[] { "case-progress-note" },
        },
    };
}
