using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// The result of an update check: the offered target, version, build and download address.
/// </summary>
public sealed record UpdateOffer(string Target, string Version, int Build, string DownloadUrl);

/// <summary>
/// What the checker has learned, persisted so a restart neither re-asks immediately nor
/// forgets a "Later".
/// </summary>
public sealed record UpdateState
{
    /// <summary>
    /// The last time a check SUCCEEDED — whether it offered an update or said there was none.
    /// </summary>
    public DateTimeOffset? LastSuccessAt { get; init; }

    /// <summary>Every attempt, successful or not; used to back off retries after a failure.</summary>
    public DateTimeOffset? LastAttemptAt { get; init; }

    /// <summary>The build last offered, or <c>null</c> when there is none.</summary>
    public UpdateOffer? Offer { get; init; }

    /// <summary>The build the person chose "Later" for — suppresses the automatic prompt ONLY.</summary>
    public int? DismissedBuild { get; init; }

    /// <summary>When the current <see cref="DismissedBuild"/> was dismissed. Dismissals of older builds never match this build and are therefore inert.</summary>
    public DateTimeOffset? DismissedAt { get; init; }
}

/// <summary>The update schedule and prompt gating.</summary>
public static class UpdateSchedule
{
    /// <summary>
    /// How long until the next check is due. Counts from the last SUCCESSFUL check; without
    /// one, only a recent attempt delays the check by the retry interval, so the first run of
    /// a fresh install checks immediately. A state stamped in the future (clock changed) is
    /// treated as due, so it cannot postpone checking.
    /// </summary>
    public static TimeSpan DelayUntilNextCheck(UpdateState state, DateTimeOffset now, DesktopUpdateOptions options)
    {
        var anchor = state.LastSuccessAt;
        // Example: RetryInterval 30 min, and an attempt 10 min ago with no success yet, gives a 20
        // min wait.
        if (anchor is null)
        {
            // No success ever recorded: an attempt within the retry interval waits out the
            // rest of it; otherwise check now.
            if (state.LastAttemptAt is { } attempted
                && attempted <= now
                && now - attempted < options.RetryInterval)
                return options.RetryInterval - (now - attempted);
            return TimeSpan.Zero;
        }
        var lastRun = anchor.Value;
        if (lastRun > now) return TimeSpan.Zero;
        // Example: CheckInterval 24 h, last success at 10:00, now 20:00 gives 14 h.
        var due = lastRun + options.CheckInterval;
        if (due > now)
            return due - now;

        // A check is due. Back off after a fresh attempt so a server outage is not hammered.
        if (state.LastAttemptAt is { } lastAttempt
            && lastAttempt > lastRun && lastAttempt <= now
            && now - lastAttempt < options.RetryInterval)
            return options.RetryInterval - (now - lastAttempt);
        // Zero here when the latest attempt is the success itself, lies in the future, or is older
        // than the retry interval.
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Whether the automatic, background path may show <paramref name="state"/>'s offer.
    /// Pure on purpose, to test the rule without a clock or a server.
    /// </summary>
    public static bool ShouldOffer(UpdateState state, DesktopUpdateOptions options)
    {
        if (state.Offer is not { } offer) return false;
        // IsNewer decides this, so an offer at or below the running version never prompts.
        if (!UpdateArtifactPolicy.IsNewer(offer.Version, offer.Build, options.CurrentVersion, options.CurrentBuild))
            return false;   // never tell a person who is already on it
        // "Later" holds only for that exact build, and only until a successful check newer than
        // the dismissal. Without any recorded success, the dismissal holds indefinitely.
        return !(state.DismissedBuild == offer.Build
            && state.DismissedAt is { } dismissed
            && (state.LastSuccessAt is not { } seen || dismissed >= seen));
    }
}

/// <summary>Atomic JSON persistence, kept apart from HTTP so scheduling is testable without a server.</summary>
public sealed class UpdateStateStore
{
    public const string DefaultFileName = "update-check.json";

    /// <summary>
    /// Web defaults give camelCase property names on write and case-insensitive matching on read.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    /// <summary>
    /// This lock serialises callers within this process only. Separate processes writing the same
    /// file are not coordinated.
    /// </summary>
    private readonly object _gate = new();

    public UpdateStateStore(string path) => Path = path;

    public string Path { get; }

    public UpdateState Load()
    {
        lock (_gate)
        {
            try
            {
                if (!File.Exists(Path)) return new UpdateState();
                // A file containing the JSON literal null also yields a fresh state.
                return JsonSerializer.Deserialize<UpdateState>(File.ReadAllText(Path), JsonOptions) ?? new UpdateState();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
                // Starting fresh means "check now" — safe. Never let bookkeeping break startup.
                return new UpdateState();
            }
        }
    }

    public void Save(UpdateState state)
    {
        lock (_gate)
        {
            try
            {
                // The Path property hides System.IO.Path, hence the full name.
                var directory = System.IO.Path.GetDirectoryName(Path);
                // A bare file name has no directory part, so there is nothing to create.
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);

                // Writing beside the target and then moving it means a crash mid-write leaves the
                // previous file whole; a reader never sees half a file.
                var temp = Path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(state, JsonOptions));
                File.Move(temp, Path, overwrite: true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A failed save is recorded, not thrown. The next Load may return the older state.
                DesktopDiagnostics.Record(ex, "Updates.SaveState");
            }
        }
    }
}
