namespace GalneRen.Core.Services.Companion;

/// <summary>
/// Where an on-device reconstructed trip is in its own life, observable from the companion's side.
/// </summary>
/// <remarks>
/// The two cases are not merely a deadline. Once the wearer has arrived the device shows an editable
/// draft, so the projection offers the trip to the phone <i>now</i> — otherwise a wearer who walked
/// home, lost the device and never logged into the companion could drive indefinitely without the
/// trip ever reaching the documented day.
/// <para/>
/// <b>Why the draft is surfaced immediately.</b> "Show it once, after five minutes" looks tidier but
/// is exactly how a trip gets lost: the wearer puts their watch down, walks away, and never comes
/// back. The framing is <i>arrival</i>, and the prompt asks for <i>review</i> — two things this is
/// not conflating.
/// </remarks>
public enum CompanionTripPhase
{
    /// <summary>Still recording — arrival not yet confirmed.</summary>
    Recording = 0,

    /// <summary>Arrived, and held on an editable on-device draft awaiting the wearer's review. The
    /// companion shows it; nothing is appended until the wearer confirms there.</summary>
    AwaitingReview = 1,
}
