using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Binds a documentation entry’s validated signatures to its exact contents.
///
/// A signature is a promise that the person saw and approved <em>this</em> text.
/// <see cref="Fingerprint"/> therefore folds in every field and section body that
/// appears in the printed document: change a sentence afterwards and the
/// signatures on the old wording no longer cover it, so they are discarded and
/// the signer has to sign again.
///
/// The fingerprint is recorded on the entry once, at signing time, and later
/// compared with the fingerprint of the current contents.
/// </summary>
public static class DocumentationSignatureGuard
{
    // A character that cannot occur in notes, separating sections predictably.
    private const char SectionSeparator = '\u001F';

    /// <summary>Fingerprint of the entry as it is printed: header plus ordered sections.</summary>
    public static string Fingerprint(Documentation documentation, IEnumerable<DocumentationSection> sections)
    {
        ArgumentNullException.ThrowIfNull(documentation);
        ArgumentNullException.ThrowIfNull(sections);
        // Sections are passed with their sort order so the fingerprint follows printed order, not
        // the order they were loaded in.
        return Fingerprint(
            documentation.Title,
            documentation.Date,
            documentation.PeriodStart,
            documentation.PeriodEnd,
            sections.Select(s => (s.Heading, s.Body, s.SortOrder)));
    }

    /// <summary>Fingerprint from raw parts, e.g. before the documentation is saved.</summary>
    public static string Fingerprint(
        string title,
        DateOnly date,
        DateOnly? periodStart,
        DateOnly? periodEnd,
        IEnumerable<(string Heading, string Body, int SortOrder)> sections)
    {
        var builder = new StringBuilder();
        // Dates use a fixed invariant format so the same entry hashes identically under any
        // culture; a missing period bound contributes an empty field.
        builder
            .Append((title ?? string.Empty).Trim()).Append('|')
            .Append(date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)).Append('|')
            .Append(periodStart?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty).Append('|')
            .Append(periodEnd?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);

        // Heading order breaks ties in sort order, so two sections sharing a sort order still hash
        // the same way each time.
        foreach (var section in (sections ?? []).OrderBy(s => s.SortOrder).ThenBy(s => s.Heading ?? string.Empty, StringComparer.Ordinal))
        {
            // The separator between heading and body keeps moving text from one into the other
            // from producing the same string.
            builder.Append('|')
                .Append(Normalize(section.Heading))
                .Append(SectionSeparator)
                .Append(Normalize(section.Body));
        }

        var bytes = Encoding.UTF8.GetBytes(builder.ToString());
        // The result is 64 lowercase hex characters; Matches compares it ordinally, so the casing
        // must stay the same on both sides.
        return Convert.ToHexStringLower(SHA256.HashData(bytes));
    }

    /// <summary>True when the entry is marked signed and carries signatures.</summary>
    public static bool IsSigned(Documentation documentation)
    {
        ArgumentNullException.ThrowIfNull(documentation);
        // Both the state and at least one signature are required, so a Signed state with an empty
        // list reads as unsigned.
        return documentation.SignatureState == SignatureState.Signed
            && documentation.Signatures.Count > 0;
    }

    /// <summary>True when <paramref name="fingerprint"/> is the one the signatures were given for.</summary>
    public static bool Matches(Documentation documentation, string fingerprint)
    {
        return IsSigned(documentation)
            && string.Equals(documentation.SignatureFingerprint, fingerprint, StringComparison.Ordinal);
    }

    /// <summary>
    /// True when the entry is signed and its stored fingerprint still matches its
    /// current contents – i.e. when the signatures genuinely cover what is printed.
    /// This is the correct test for everything that decides whether the entry is
    /// shown as signed; comparing raw signatures is not, because an unsigned edit
    /// leaves them physically intact.
    /// </summary>
    public static bool HasValidSignatures(Documentation documentation, IEnumerable<DocumentationSection> sections) =>
        Matches(documentation, Fingerprint(documentation, sections));

    /// <summary>True when there are signatures that no longer cover the entry.</summary>
    public static bool ShouldInvalidate(Documentation documentation, IEnumerable<DocumentationSection> sections)
    {
        return IsSigned(documentation)
            && !Matches(documentation, Fingerprint(documentation, sections));
    }

    /// <summary>
    /// Stores signatures together with the fingerprint they were given for.
    /// With nothing to store, this is <see cref="Invalidate"/>.
    /// </summary>
    public static void Apply(
        Documentation documentation,
        IEnumerable<DocumentationSection> sections,
        IEnumerable<DocumentSignature> signatures,
        DateTimeOffset signedAt)
    {
        ArgumentNullException.ThrowIfNull(documentation);
        ArgumentNullException.ThrowIfNull(signatures);

        // Signatures without a blob name have no image to load, so they are dropped before
        // deciding whether anything is left to store.
        var stored = signatures.Where(s => !string.IsNullOrWhiteSpace(s.BlobName)).ToList();
        if (stored.Count == 0)
        {
            // An empty call leaves the entry unsigned, and records an invalidation time only if
            // signatures were present before.
            Invalidate(documentation, signedAt);
            return;
        }

        documentation.Signatures = stored;
        // The fingerprint is taken from the sections as they are now, so any later edit to them
        // makes Matches fail.
        documentation.SignatureFingerprint = Fingerprint(documentation, sections);
        documentation.SignatureState = SignatureState.Signed;
        documentation.SignedAt = signedAt.ToUniversalTime();
        // A fresh signing clears the earlier discard marker, so the entry no longer reports that
        // signatures were removed.
        documentation.SignaturesInvalidatedAt = null;
    }

    /// <summary>
    /// Call after any edit that changes displayed content. Returns the signatures
    /// that were removed so callers can delete their backing image blobs – or an
    /// empty list when nothing needed invalidating.
    /// </summary>
    public static IReadOnlyList<DocumentSignature> ApplyOnEdit(
        Documentation documentation,
        IEnumerable<DocumentationSection> sections,
        DateTimeOffset at)
    {
        if (!ShouldInvalidate(documentation, sections))
        {
            return Array.Empty<DocumentSignature>();
        }

        return Invalidate(documentation, at);
    }

    /// <summary>
    /// Removes signatures unconditionally and records that they were discarded.
    /// Returns the removed signatures so backing blobs can be cleaned up.
    /// </summary>
    public static IReadOnlyList<DocumentSignature> Invalidate(Documentation documentation, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(documentation);

        // The list is copied before it is replaced, so the caller gets the old signatures for
        // deleting their blobs.
        var removed = documentation.Signatures.ToList();
        documentation.Signatures = new List<DocumentSignature>();
        documentation.SignatureFingerprint = null;
        documentation.SignedAt = null;
        documentation.SignatureState = SignatureState.NotSigned;
        // The invalidation time is set only when something was really removed, so clearing an
        // unsigned entry never marks it as invalidated.
        if (removed.Count > 0)
        {
            documentation.SignaturesInvalidatedAt = at.ToUniversalTime();
        }
        return removed;
    }

    // LF and CR LF are the same text once it has been copied around.
    private static string Normalize(string? text) =>
        (text ?? string.Empty).Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Trim();
}
