using System;
using System.Collections.Generic;
using System.Linq;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// One read-model row per stored document. The primary constructor carries the projected values;
/// the body adds members derived from them, so those stay consistent with the row without being
/// stored twice.
/// </summary>
public sealed record CaseFileEntry(
    /// <summary>The backing stored document (one read-model row per document).</summary>
    Guid DocumentId,
    /// <summary>Konnexität — the case/person this record is about (null ⇒ unassigned).</summary>
    Guid? CaseId,
    /// <summary>P1/P2 — the (possibly customized) display name.</summary>
    string DisplayName,
    /// <summary>The template's own default title (the basis of P4 name revert).</summary>
    string Title,
    /// <summary>Registry type id (fosfam.*, or unknown-type).</summary>
    string DocumentTypeId,
    /// <summary>Which of the case-style sections this record belongs to.</summary>
    CaseFileSection Section,
    /// <summary>P1 — content creation.</summary>
    DateTimeOffset CreatedAt,
    /// <summary>P1 — render/export date.</summary>
    DateTimeOffset GeneratedAt,
    /// <summary>P1 — last edit.</summary>
    DateTimeOffset UpdatedAt,
    /// <summary>P1 — created-by.</summary>
    string AuthorName,
    /// <summary>AM2 — authenticated author identifier when the document knows one.</summary>
    Guid? AuthorUserId,
    /// <summary>Document version (P1 bundle metadata).</summary>
    int Version,
    /// <summary>The one shared status vocabulary (Entwurf/Zu prüfen/Bereit/Signiert/Archiviert).</summary>
    DocumentStatusLevel Status,
    /// <summary>Privacy profile id.</summary>
    string ProfileId,
    /// <summary>The template linkage snapshot (null for non-template documents).</summary>
    CaseFileTemplateInfo? Template,
    /// <summary>P1 attachments — the rendered bundle files.</summary>
    IReadOnlyList<CaseFileFileInfo> Files,
    /// <summary>P3 — Signaturvermerk rows, oldest first (empty until someone signs).</summary>
    IReadOnlyList<CaseFileSignatureInfo> Signatures,
    /// <summary>P3 — privacy attribute.</summary>
    bool Pseudonymized,
    /// <summary>P3 — privacy attribute.</summary>
    bool Encrypted,
    /// <summary>P2 — the registry says the body variables may be edited.</summary>
    bool IsEditable,
    /// <summary>P2 — a finalized document (new version or variant required).</summary>
    bool IsLocked,
    /// <summary>
    /// The stored document's revisability flag. Drives the editorial-revision actions as a
    /// <i>separate</i> axis from <see cref="IsEditable"/>.
    /// </summary>
    bool IsRevisable = false)
{

        /// <summary>
        /// The date used by <see cref="CaseFileSort.ReferenceDate"/> ordering, as computed by
        /// <see cref="CaseFileOrdering.ReferenceDate"/> when the row is projected.
        /// </summary>
        public DateOnly ReferenceDate { get; init; }

        /// <summary>P3 Signaturvermerk is "signed" when at least one Vermerk exists.</summary>
        public bool IsSigned => Signatures.Count > 0;

        /// <summary>PP8 — the operator overrode the template title (the pencil-rename signal).</summary>
        public bool HasCustomName => !string.Equals(DisplayName, Title, StringComparison.Ordinal);

        /// <summary>
        /// The attached file that P1 Anhänge downloads: the first file that is not a
        /// sidecar format, or the first attachment when there is none. Null ⇒ the
        /// record carries no files.
        /// </summary>
        public string? PrimaryFileName =>
            Files.FirstOrDefault(f => f.Format is not (ExportFormat.Json or ExportFormat.Xml))?.FileName
            ?? Files.FirstOrDefault()?.FileName;

        /// <summary>Sum of the rendered bundle files: the aggregate "Size" of the P1 record.</summary>
        public long TotalBytes => Files.Sum(f => f.SizeBytes);

        /// <summary>Project one stored document into a Case File row.</summary>
        public static CaseFileEntry From(StoredDocument d) => new(
            DocumentId: d.Id,
            CaseId: d.CaseId,
            DisplayName: d.EffectiveName,
            Title: d.Title,
            DocumentTypeId: d.DocumentTypeId,
            Section: CaseFileSections.Resolve(d),
            CreatedAt: d.CreatedAt,
            GeneratedAt: d.GeneratedAt,
            UpdatedAt: d.UpdatedAt,
            AuthorName: d.AuthorName,
            AuthorUserId: d.AuthorUserId,
            Version: d.Version,
            Status: d.Status,
            ProfileId: d.ProfileId,
            Template: d.TemplateFill is { } f
                ? new CaseFileTemplateInfo(
                    f.TemplateId, f.TemplateName, f.TemplateVersion, f.TemplateKind,
                    f.DocumentTypeId, f.Category, f.FilledAt, f.PreviousDocumentId, f.DataFingerprint)
                : null,
            Files: d.Files.Select(f => new CaseFileFileInfo(
                f.FileName, f.Format, f.MimeType, f.SizeBytes,
                f.ContentSha256, f.BlobSha256, f.BlobName)).ToList(),
            Signatures: d.Signatures.OrderBy(s => s.SignedAt).Select(s => new CaseFileSignatureInfo(
                s.SignerName, s.Role, s.SignedAt, s.BlobSha256, s.SignerUserId, s.DeviceId, s.BlobName, s.ConsentText)).ToList(),
            Pseudonymized: d.Pseudonymized,
            Encrypted: d.Encrypted,
            IsEditable: DocumentTypeCatalog.IsEditable(d),
            IsLocked: d.IsLocked,
            IsRevisable: d.IsRevisable)
        { ReferenceDate = CaseFileOrdering.ReferenceDate(d) };

        /// <summary>
        /// Bucket the rows by the case-style sections (in <see cref="CaseFileSections.Ordered"/>
        /// order), drop empty buckets, apply the free-text filter, and sort each bucket by the
        /// active <see cref="CaseFileSort"/> via <see cref="CaseFileOrdering.Sort"/>.
        /// <paramref name="typeLabel"/> resolves the type id to its label for the search and
        /// the ordering. The trimmed query must occur case-insensitively in the display name,
        /// type label, title, author, template name, a file name or a signer name.
        /// </summary>
        public static IReadOnlyList<CaseFileGroup> Group(
            IEnumerable<CaseFileEntry> entries, string? query = null,
            CaseFileSort sort = CaseFileSort.ReferenceDate,
            Func<string, string>? typeLabel = null)
        {
            // Filtering stays lazy until GroupBy enumerates it, so the source sequence is read
            // exactly once here.
            IEnumerable<CaseFileEntry> filtered = entries;
            // A null, empty or whitespace-only query leaves every row in place, so an empty search
            // box shows the full case file.
            if (!string.IsNullOrWhiteSpace(query))
            {
                // Trimming lets " Müller " match "Müller". Inner spaces stay, so "Max Müller" must
                // occur as one run.
                var q = query.Trim();
                // Matching is an unanchored substring test under the current culture, ignoring
                // case, so results can differ between UI cultures. Without a typeLabel the type
                // label is never searched; a null AuthorName or a null Template simply does not
                // match rather than throwing.
                filtered = filtered.Where(e =>
                    e.DisplayName.Contains(q, StringComparison.CurrentCultureIgnoreCase)
                    || (typeLabel?.Invoke(e.DocumentTypeId).Contains(q, StringComparison.CurrentCultureIgnoreCase) ?? false)
                    || e.Title.Contains(q, StringComparison.CurrentCultureIgnoreCase)
                    || (e.AuthorName?.Contains(q, StringComparison.CurrentCultureIgnoreCase) ?? false)
                    || (e.Template?.TemplateName.Contains(q, StringComparison.CurrentCultureIgnoreCase) ?? false)
                    || e.Files.Any(f => f.FileName.Contains(q, StringComparison.CurrentCultureIgnoreCase))
                    || e.Signatures.Any(s => s.SignerName.Contains(q, StringComparison.CurrentCultureIgnoreCase)));
            }

            // Sorting runs per section, after filtering, so each group is ordered on its own and
            // only matching rows are sorted. Sections absent from the filtered rows get no bucket
            // at all.
            var buckets = filtered.GroupBy(e => e.Section)
                .ToDictionary(g => g.Key, g => CaseFileOrdering.Sort(g, sort, typeLabel).ToList());
            // An empty input or a query matching nothing yields an empty list, never null.
            var result = new List<CaseFileGroup>();
            // Walking CaseFileSections.Ordered, not the dictionary, fixes the group order
            // regardless of which rows arrived first. A section with rows that is missing from
            // Ordered would be dropped from the result.
            foreach (var section in CaseFileSections.Ordered)
            {
                // The count check keeps an empty group out even if a bucket somehow holds no rows;
                // GroupBy itself never yields empty groups.
                if (buckets.TryGetValue(section, out var rows) && rows.Count > 0)
                    result.Add(new CaseFileGroup(section, rows));
            }
            return result;
        }
}
