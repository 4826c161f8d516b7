using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// The single consented signing standard. Builds the printed signature block, the stored
/// <see cref="DocumentSignature"/> and the audit hash the same way for every export
/// artifact, so no document type implements its own half-signature.
/// Pure mapping with no persistence or UI.
/// </summary>
public static class DocumentSignatureBlock
{
    public const string PractitionerLabel = "Fachkraft";
    public const string GuardianLabel = "Sorgeberechtigte:r";
    public const string OtherLabel = "Weitere unterzeichnende Person";

    /// <summary>
    /// Any role not listed, including values added later to the enum, prints the generic label.
    /// </summary>
    public static string Label(DocumentSignerRole role) => role switch
    {
        DocumentSignerRole.Practitioner => PractitionerLabel,
        DocumentSignerRole.Guardian => GuardianLabel,
        _ => OtherLabel,
    };

    /// <summary>
    /// Maps the captured signature onto the PDF's printed block (same image, same name,
    /// same date, same role).
    /// </summary>
    public static SignatureField ToField(CapturedSignature signature) => new(
        Label: Label(signature.Role),
        Name: signature.SignerName,
        ImagePng: signature.ImagePng,
        SignedAt: signature.SignedAt,
        Role: signature.Role);

    /// <summary>
    /// Maps a captured signature onto the record the consent/audit trail stores: image,
    /// signer identity, and the SHA-256 of the image so later tampering is detectable.
    /// The signer user and device carried by the signature take precedence;
    /// <paramref name="signerUserId"/> and <paramref name="deviceId"/> only fill in when it has none.
    /// </summary>
    public static DocumentSignature ToStored(
        CapturedSignature signature,
        string blobName,
        Guid? signerUserId = null,
        Guid? deviceId = null)
    {
        // The stored time is converted to UTC so records from different devices compare on one
        // clock; the printed field keeps the captured value as is.
        return new DocumentSignature
        {
            SignerName = signature.SignerName,
            Role = signature.Role,
            SignedAt = signature.SignedAt.ToUniversalTime(),
            SignerUserId = signature.SignerUserId ?? signerUserId,
            DeviceId = signature.DeviceId ?? deviceId,
            BlobName = blobName,
            BlobSha256 = ImageHash(signature.ImagePng),
            ConsentText = signature.ConsentText,
        };
    }

    /// <summary>SHA-256 (lower-case hex) of the signature image.</summary>
    public static string ImageHash(byte[] png)
        => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(png)).ToLowerInvariant();

    /// <summary>
    /// Printed block of an artifact: every captured signature (practitioner first)
    /// is its own field carrying image + name + time, so a Fachkraft AND each
    /// consenting guardian end up ON THE DOCUMENT. Without captured signatures exactly
    /// one empty line per relevant role is printed (default for signature-required
    /// profiles). Re-exporting an artifact that already signed must not duplicate
    /// signatures, hence the reset first.
    /// </summary>
    public static void Apply(
        DocumentModel model,
        IReadOnlyList<CapturedSignature> signatures,
        bool defaultFields)
    {
        // Clearing first makes Apply idempotent: replaying the same set twice yields the same
        // block, not doubled fields.
        model.Signatures.Clear();
        // A null list is treated as no signatures, so only the default empty lines (if requested)
        // are printed.
        var captured = signatures ?? Array.Empty<CapturedSignature>();

        // Practitioner(s) first: each practitioner signature is its own field, in capture order.
        var practitioners = captured.Where(s => s.Role == DocumentSignerRole.Practitioner).ToList();
        // Practitioner fields keep capture order; they are never sorted by time.
        if (practitioners.Count > 0)
        {
            model.Signatures.AddRange(practitioners.Select(ToField));
        }
        else if (defaultFields)
        {
            // Placeholder with no name, image or time: one blank Fachkraft line when nobody in
            // that role signed.
            model.Signatures.Add(new SignatureField(PractitionerLabel, null, null, null, DocumentSignerRole.Practitioner));
        }

        // Guardians and any other roles share one group, ordered by signing time; OrderBy is
        // stable, so equal times keep capture order.
        var others = captured
            .Where(s => s.Role != DocumentSignerRole.Practitioner)
            .OrderBy(s => s.SignedAt)
            .ToList();
        if (others.Count > 0)
        {
            model.Signatures.AddRange(others.Select(ToField));
        }
        else if (defaultFields)
        {
            // The blank line for cosigners is always labelled as guardian, even if only other
            // roles could sign.
            model.Signatures.Add(new SignatureField(GuardianLabel, null, null, null, DocumentSignerRole.Guardian));
        }
    }
}
