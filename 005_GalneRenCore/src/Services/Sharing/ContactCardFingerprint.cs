using System.Globalization;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Sharing;

/// <summary>
/// The stable signature of the content of a <see cref="StaffContactCard"/>.
///
/// It is deliberately <b>canonical</b>: sorted and separated only at defined points. Neither the UI
/// language nor the <c>Availability</c> slot's row order may cause the signature to differ - otherwise
/// every device would detect the same card as new and alert again.
///
/// The fixed comparison per BUILD spec § 6.12 is authoritative and is not changed.
/// </summary>
public static class ContactCardFingerprint
{
    /// <summary>
    /// Mark of a delimited value within the signature. It is not part of any legitimate value, so no two
    /// different value sequences can yield the same signature.
    /// </summary>
    private const char Separator = '\u001F';

    /// <summary>
    /// Stable signature of the comparison-relevant content of a work contact card (BUILD spec § 6.12).
    /// Preview fields (<see cref="StaffContactCard.PreviewFirstName"/>,
    /// <see cref="StaffContactCard.PreviewLastName"/>, <see cref="StaffContactCard.PreviewOrganizationName"/>)
    /// and the carrier <see cref="StaffContactCard.DocumentJson"/> are never part of the signature; the
    /// share release toggle (identity disclosure) is fully contained
    /// (<see cref="StaffContactCard.ShareEnabled"/>, Concept REL-04).
    ///
    /// The signature is <b>canonical</b>: the order in which storage or server yield the availability slots
    /// has no influence. The slots are sorted by weekday, then start
    /// (<see cref="StaffContactCard.Availability"/>), the order the model fixes as well
    /// (<see cref="StaffContactCard.NormalizeAvailability"/>). For a card loaded on its own this order is
    /// therefore already given; the fixed sort additionally ensures the signature does not fail even where
    /// a cached card record escapes the model's fixed form.
    /// The <c>EmergencyContact</c> value plainly belongs to the content (BUILD spec § 6.12, the preview
    /// equally shows the emergency contact in the signature change).
    /// </summary>
    public static string Of(StaffContactCard card)
    {
        ArgumentNullException.ThrowIfNull(card);
        var builder = new System.Text.StringBuilder();
        // The field order is part of the signature. Reordering or inserting a field changes every
        // stored signature, and every device would then treat the cards as new.
        Append(builder, card.DisplayName);
        Append(builder, card.JobTitle);
        Append(builder, card.OrganizationName);
        Append(builder, card.Department);
        Append(builder, card.OfficePhone);
        Append(builder, card.MobilePhone);
        Append(builder, card.Email);
        Append(builder, card.Website);
        // A null address yields the same empty values as an address whose fields are all empty.
        Append(builder, card.Address?.Street);
        Append(builder, card.Address?.HouseNumber);
        Append(builder, card.Address?.PostalCode);
        Append(builder, card.Address?.City);
        Append(builder, card.Address?.AdditionalLine);
        Append(builder, card.Address?.CountryCode);
        Append(builder, card.AvailabilityNote);
        Append(builder, card.EmergencyContact);
        Append(builder, card.Note);
        // The enable switch derives the server's identity disclosure (C-05) and unpublishes the card
        // (Concept REL-04); its measurable effect belongs in the signature - otherwise it could not be
        // integration-tested (Bug-115).
        Append(builder, card.ShareEnabled ? "1" : "0");
        // Only the legal slots count (N-24 parity): a cached card record (SyncRoundTripTests) can still
        // carry the competing (unreachable) hours shape from the server's private DTO, whose presence
        // must not change the signature.
        foreach (var slot in card.Availability.Where(slot => slot.IsValid)
                     .OrderBy(slot => slot.Day).ThenBy(slot => slot.From))
        {
            // The weekday is written as an invariant number, never a localised name, so the UI
            // language cannot change the signature.
            Append(builder, ((int)slot.Day).ToString(CultureInfo.InvariantCulture));
            // The "HH:mm" format drops seconds. Two slots that differ only in seconds sign the
            // same.
            Append(builder, slot.From.ToString("HH:mm", CultureInfo.InvariantCulture));
            Append(builder, slot.To.ToString("HH:mm", CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    /// <summary>Appends one value to the signature, delimited by a mark no value can contain.</summary>
    private static void Append(System.Text.StringBuilder builder, string? value)
    {
        // Values are trimmed and null becomes empty, so null, "" and "  " are indistinguishable.
        // Every value ends with the separator, even an empty one, so ("A","") and ("","A") still
        // differ.
        builder.Append(value?.Trim() ?? string.Empty).Append(Separator);
    }
}
