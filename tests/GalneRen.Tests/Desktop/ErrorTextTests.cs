/*
 * Pins down how ErrorText turns an exception into text: KeyOf picks a localization key and For
 * yields the text to display. A UserFacingException found as an inner exception is shown verbatim.
 * Sync refusals map by SyncErrorKind. HTTP transport errors, even when wrapped in another
 * exception or an AggregateException, and timed-out cancellations map to Err_Network. Anything
 * else maps to the localized Err_Unexpected text.
 */
using System.Net.Http;
using GalneRen.Core.Localization;
using GalneRen.Desktop.Localization;
using GalneRen.Sync.Client;

namespace GalneRen.Tests.Desktop;

public sealed class ErrorTextTests
{
    [Fact]
    public void A_user_facing_message_is_shown_as_it_is()
    {
        // The user-facing exception is the inner one, so For must search past the outer exception,
        // and the outer message "technical" must not be shown.
        var ex = new InvalidOperationException("technical", new UserFacingException("Die Sicherung ist beschädigt."));
        Assert.Equal("Die Sicherung ist beschädigt.", ErrorText.For(ex));
    }

    [Fact]
    public void A_refused_sync_request_is_named_by_its_kind()
    {
        Assert.Equal("Err_AuthRequired", ErrorText.KeyOf(new SyncApiException(SyncErrorKind.AuthenticationRequired, "x")));
        Assert.Equal("Err_SeatUnavailable", ErrorText.KeyOf(new SyncApiException(SyncErrorKind.SeatUnavailable, "x")));
        Assert.Equal("Err_AccessDenied", ErrorText.KeyOf(new SyncApiException(SyncErrorKind.Forbidden, "x")));
    }

    [Fact]
    public void Only_a_timed_out_cancellation_counts_as_a_network_fault()
    {
        // A TaskCanceledException counts as a network fault only when its inner exception is a
        // TimeoutException; a bare cancellation falls to the general key.
        Assert.Equal("Err_Network", ErrorText.KeyOf(new TaskCanceledException("t", new TimeoutException())));
        Assert.Equal("Err_Unexpected", ErrorText.KeyOf(new TaskCanceledException()));
    }

    [Fact]
    public void A_wrapped_transport_error_is_unwrapped()
    {
        Assert.Equal("Err_Network", ErrorText.KeyOf(new InvalidOperationException("x", new HttpRequestException("down"))));
        // The AggregateException also holds a FormatException, yet the transport error among its
        // inner exceptions still decides the key.
        Assert.Equal("Err_Network", ErrorText.KeyOf(new AggregateException(new HttpRequestException("down"), new FormatException())));
    }

    [Fact]
    public void Any_other_fault_shows_the_localized_general_message()
    {
        Assert.Equal(Localizer.T("Err_Unexpected"), ErrorText.For(new FormatException("bad input")));
        // Guards that For returns the looked-up text rather than the raw key.
        Assert.NotEqual("Err_Unexpected", ErrorText.For(new FormatException("bad input")));
    }
}
