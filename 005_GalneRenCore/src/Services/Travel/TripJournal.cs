using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Line-based persistence of a trip. A trip is a short sequence of records:
/// one start record, batched portions of coordinates and an optional end.
///
/// Every record is complete the moment it is written. A torn final line simply
/// fails to parse and is skipped, and <see cref="Replay"/> rebuilds the trace
/// from the records that were written.
///
/// Records are NDJSON, one per line. Coordinates are rounded to seven decimal
/// places and accuracy to a tenth of a metre to keep lines short.
/// </summary>
public static class TripJournalCodec
{
    /// <summary>
    /// Only headers whose "v" is at most this value are replayed; raising it makes older builds
    /// refuse the new journals.
    /// </summary>
    private const int Version = 1;

    /// <summary>
    /// Produces the start record, which must be the first readable line of a journal or Replay
    /// returns null.
    /// </summary>
    public static string Header(TripRecording recording)
    {
        ArgumentNullException.ThrowIfNull(recording);

        var node = new JsonObject
        {
            ["t"] = "start",
            ["v"] = Version,
            ["id"] = recording.Id.ToString("D"),
            ["at"] = recording.StartedAt.ToUnixTimeMilliseconds(),
            ["case"] = recording.CaseId?.ToString("D"),
            ["appt"] = recording.AppointmentId?.ToString("D"),
        };

        return node.ToJsonString();
    }

    /// <summary>
    /// Produces one "pts" record per flush. Each point is an array of latitude, longitude, Unix
    /// milliseconds, accuracy or null, and an anchor flag of 1 or 0; ParsePoint reads these
    /// positions, so their order is part of the format.
    /// </summary>
    public static string Points(IEnumerable<RecordedPoint> points)
    {
        ArgumentNullException.ThrowIfNull(points);

        var array = new JsonArray();
        foreach (var recorded in points)
        {
            var point = recorded.Point;
            // Rounding to 7 decimals keeps about a centimetre of precision, e.g. 52.52000123456
            // becomes 52.5200012.
            array.Add(new JsonArray(
                Math.Round(point.Latitude, 7),
                Math.Round(point.Longitude, 7),
                point.Timestamp.ToUnixTimeMilliseconds(),
                point.AccuracyMeters is { } accuracy ? Math.Round(accuracy, 1) : null,
                recorded.IsAnchor ? 1 : 0));
        }

        var node = new JsonObject { ["t"] = "pts", ["p"] = array };
        return node.ToJsonString();
    }

    /// <summary>
    /// The "auto" key is written only for automatic endings, so a missing key reads back as a
    /// manual stop.
    /// </summary>
    public static string End(DateTimeOffset endedAt, bool automatic = false)
    {
        var node = new JsonObject
        {
            ["t"] = "end",
            ["at"] = endedAt.ToUnixTimeMilliseconds(),
        };

        if (automatic)
        {
            node["auto"] = 1;
        }

        return node.ToJsonString();
    }

    /// <summary>
    /// Rebuilds a trip from its records in the order they were written. Anything
    /// that does not parse — including the torn final line of a crashed run — is
    /// skipped. Points are restored as they were recorded without running the
    /// filter again, so a point recorded as an anchor comes back as an anchor.
    /// </summary>
    public static TripRecording? Replay(IEnumerable<string> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);

        TripRecording? recording = null;

        foreach (var line in lines)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            JsonNode? node;
            try
            {
                // A torn final line from a crash lands here and is skipped rather than aborting
                // the replay.
                node = JsonNode.Parse(line);
            }
            catch (System.Text.Json.JsonException)
            {
                continue;
            }

            if (node is not JsonObject record)
            {
                continue;
            }

            // GetValue throws InvalidOperationException when "t" is not a string, and that
            // exception is not caught here.
            var kind = record["t"]?.GetValue<string>();

            // Lines that fail to parse before the start record are skipped, but a readable record
            // of any other kind ends the replay with null.
            if (recording is null)
            {
                if (kind != "start")
                {
                    // The first readable record must be the start record.
                    return null;
                }

                recording = ParseHeader(record);
                if (recording is null)
                {
                    return null;
                }

                continue;
            }

            switch (kind)
            {
                case "end":
                {
                    // An end record without a readable timestamp is ignored, so the trip stays
                    // unfinished.
                    var at = TryLong(record["at"]);
                    if (at is not null)
                    {
                        recording.Finish(
                            DateTimeOffset.FromUnixTimeMilliseconds(at.Value),
                            automatic: TryLong(record["auto"]) == 1);
                    }

                    break;
                }

                // Once an end record has been applied, later point records are dropped, which
                // keeps the trace from growing past its ending.
                case "pts" when recording.IsFinished is false:
                {
                    if (record["p"] is not JsonArray array)
                    {
                        break;
                    }

                    // Bad entries are skipped one at a time, so a single corrupt point does not
                    // discard the rest of its batch.
                    foreach (var entry in array)
                    {
                        var recorded = ParsePoint(entry);
                        if (recorded is null)
                        {
                            continue;
                        }

                        // Points not newer than the last restored one are skipped.
                        if (recording.LastPoint is { } last &&
                            recorded.Point.Timestamp <= last.Timestamp)
                        {
                            continue;
                        }

                        recording.Restore(recorded);
                    }

                    break;
                }
            }
        }

        return recording;
    }

    /// <summary>
    /// Returns null for a missing node, and also for a value that is not an integer, rather than
    /// throwing.
    /// </summary>
    private static long? TryLong(JsonNode? node)
    {
        try
        {
            return node?.GetValue<long>();
        }
        catch (Exception ex) when (ex is InvalidOperationException or FormatException)
        {
            return null;
        }
    }

    private static TripRecording? ParseHeader(JsonObject o)
    {
        try
        {
            // A missing, null or non-integer version makes the header unreadable.
            if (o["v"]?.GetValue<int>() is not { } version || version > Version)
            {
                // Without a version, or from a future writer that may add fields
                // this build cannot interpret, replaying half a trip is worse
                // than admitting it is unreadable.
                return null;
            }

            var id = o["id"]?.GetValue<string>();
            var at = o["at"]?.GetValue<long>();
            if (!Guid.TryParse(id, out var guid) || at is null)
            {
                return null;
            }

            // The case and appointment ids are optional; a missing or malformed id becomes null
            // and the header still counts as valid.
            Guid? caseId = Guid.TryParse(o["case"]?.GetValue<string>(), out var c) ? c : null;
            Guid? appt = Guid.TryParse(o["appt"]?.GetValue<string>(), out var a) ? a : null;

            return new TripRecording(
                guid,
                DateTimeOffset.FromUnixTimeMilliseconds(at.Value),
                caseId,
                appt);
        }
        catch (Exception ex) when (ex is InvalidOperationException or FormatException
                                 or ArgumentOutOfRangeException)
        {
            return null;
        }
    }

    private static RecordedPoint? ParsePoint(JsonNode? node)
    {
        // Accuracy at index 3 may be null, but latitude, longitude, time and the anchor flag are
        // required.
        if (node is not JsonArray a ||
            a.Count < 5 ||
            a[0] is null || a[1] is null || a[2] is null || a[4] is null)
        {
            return null;
        }

        try
        {
            var lat = a[0]!.GetValue<double>();
            var lon = a[1]!.GetValue<double>();
            var ms = a[2]!.GetValue<long>();
            double? accuracy = a[3] is null ? null : a[3]!.GetValue<double>();
            // Any anchor value other than 1 reads back as a regular point.
            var isAnchor = a[4]!.GetValue<int>() == 1;

            var point = new TrackPoint(lat, lon, DateTimeOffset.FromUnixTimeMilliseconds(ms), accuracy);

            // A point with invalid coordinates is not restored.
            return point.HasValidCoordinates ? new RecordedPoint(point, isAnchor) : null;
        }
        catch (Exception ex) when (ex is InvalidOperationException or FormatException
                                 or ArgumentOutOfRangeException)
        {
            return null;
        }
    }
}

/// <summary>
/// Collects recorded points in memory until a caller flushes them as one
/// journal record through a write delegate. Adding never waits on a write.
/// </summary>
public sealed class TripPointBuffer
{
    /// <summary>
    /// Starts as Guid.Empty, so the owner-checked Add accepts only Guid.Empty until ResetAsync sets
    /// a new owner.
    /// </summary>
    private Guid _owner;
    private readonly object _sync = new();
    private readonly List<RecordedPoint> _pending = [];

    // Serialises flushes and resets. It is held outside _sync (which only
    // guards the in-memory list) so Add stays contention-free.
    private readonly SemaphoreSlim _flushGate = new(1, 1);

    public Guid Owner
    {
        get { lock (_sync) { return _owner; } }
    }

    public int PendingCount
    {
        get { lock (_sync) { return _pending.Count; } }
    }

    public void Add(RecordedPoint point)
    {
        ArgumentNullException.ThrowIfNull(point);

        lock (_sync)
        {
            _pending.Add(point);
        }
    }

    /// <summary>
    /// Returns false, and keeps nothing, when the point belongs to an owner the buffer has already
    /// moved past.
    /// </summary>
    public bool Add(Guid owner, RecordedPoint point)
    {
        ArgumentNullException.ThrowIfNull(point);

        lock (_sync)
        {
            // This check runs under the same lock that ResetAsync uses to swap the owner, so a
            // stale point cannot slip in after a reset.
            if (owner != _owner)
            {
                return false;
            }

            _pending.Add(point);
            return true;
        }
    }

    /// <summary>
    /// Unlike ResetAsync, this does not wait for a running flush; the identity-based removal in
    /// FlushAsync copes with the list being cleared while a write is in progress.
    /// </summary>
    public void Clear()
    {
        lock (_sync)
        {
            _pending.Clear();
        }
    }

    /// <summary>
    /// Empties the pending points and sets a new owner. It waits for any
    /// running flush to finish, so a reset never happens in the middle of a
    /// write. Later calls to <see cref="Add(Guid, RecordedPoint)"/> with the
    /// previous owner are refused.
    /// </summary>
    public async Task ResetAsync(Guid owner, CancellationToken ct = default)
    {
        await _flushGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            lock (_sync)
            {
                _pending.Clear();
                _owner = owner;
            }
        }
        finally
        {
            _flushGate.Release();
        }
    }

    /// <summary>
    /// Writes the accumulated points as one record and returns how many points
    /// were removed from the buffer. The pending list is only cleared once the
    /// write call has returned — a flush that throws leaves every point
    /// buffered for the next attempt. Points added by other threads meanwhile
    /// remain pending.
    /// </summary>
    public async Task<int> FlushAsync(
        Func<IReadOnlyList<RecordedPoint>, Task> write,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(write);

        await _flushGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            List<RecordedPoint> batch;
            lock (_sync)
            {
                if (_pending.Count == 0)
                {
                    return 0;
                }

                // The write receives a snapshot, so Add can keep appending to the live list while
                // the write is awaited.
                batch = [.. _pending];
            }

            // If this throws, nothing is removed and the same points are written again on the next
            // flush.
            await write(batch).ConfigureAwait(false);

            lock (_sync)
            {
                // Remove by identity from the front: points added meanwhile
                // stay pending, and points cleared during the write are not
                // removed twice.
                var removed = 0;
                // Example: batch [A,B,C], and during the write C was cleared and D added, giving
                // [A,B,D]. A and B are removed, the loop stops at D, and the method returns 2.
                while (removed < batch.Count &&
                       _pending.Count > 0 &&
                       ReferenceEquals(_pending[0], batch[removed]))
                {
                    _pending.RemoveAt(0);
                    removed++;
                }

                return removed;
            }
        }
        finally
        {
            _flushGate.Release();
        }
    }
}
