/*
 * Turns iCalendar text into the busy-time events inside an import window, all in a target zone's
 * wall-clock time. Read unfolds the text into content lines, parses each into name, parameters and
 * value, and tracks BEGIN/END on a stack to collect each VEVENT's properties as a draft. Drafts
 * become events only after the whole text is read, because moved instances (RECURRENCE-ID) must be
 * known before their series is expanded. TryParseMoment converts every moment into the target
 * zone, TryExpand produces recurrence occurrences, and Add clips them to the window and to
 * MaxEvents. Malformed input is reported through the intact, unsupported and tooLarge flags of the
 * result rather than rejected.
 */
using System.Globalization;
using System.Text;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Scheduling;

/// <summary>
/// Reads an iCalendar (.ics) text into the busy times it states inside an import window, in the
/// local wall-clock time of a zone. Recurring events are expanded (FREQ daily, weekly, monthly or
/// yearly with INTERVAL, COUNT, UNTIL, weekly BYDAY and EXDATE); any other recurrence part marks
/// the read as using unsupported rules. Cancelled and free (transparent) events block nothing.
/// </summary>
public static class IcsCalendar
{
    /// <summary>More occurrences than this inside the window mark the calendar as too large.</summary>
    public const int MaxEvents = 20_000;

    /// <summary>How many recurrence steps one event may take before the read gives up on it.</summary>
    private const int MaxSteps = 200_000;

    /// <summary>A cheap look: the text opens a VCALENDAR near its start.</summary>
    public static bool LooksLikeCalendar(string? content)
    {
        if (string.IsNullOrWhiteSpace(content)) return false;
        // A byte order mark and leading blank lines or spaces are skipped, and the comparison
        // ignores case.
        var head = content.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
        return head.StartsWith("BEGIN:VCALENDAR", StringComparison.OrdinalIgnoreCase);
    }

    public static IcsReadResult Read(string content, IcsImportWindow window, TimeZoneInfo? zone = null)
    {
        // Only the window is checked; a null content is read as empty text below and yields an
        // empty, non-calendar result.
        ArgumentNullException.ThrowIfNull(window);
        var target = zone ?? TimeZoneInfo.Local;
        var events = new List<IcsEvent>();
        // isCalendar is set only by a VCALENDAR opened at the outermost level; intact drops on any
        // malformed line or component; unsupported marks a dropped recurring series; tooLarge
        // marks hitting MaxEvents or MaxSteps.
        var isCalendar = false;
        var intact = true;
        var unsupported = false;
        var tooLarge = false;
        // Open component names, innermost on top; properties count only while VEVENT is on top, so
        // those of a nested VALARM are not mixed into the event.
        var stack = new Stack<string>();
        // Properties of the VEVENT being read, null outside one; EXDATE lines are kept apart
        // because they may repeat, while other properties keep their first value.
        Dictionary<string, (string Value, Dictionary<string, string> Params)>? current = null;
        List<(string Value, Dictionary<string, string> Params)> exdates = [];
        var drafts = new List<EventDraft>();

        foreach (var line in Unfold(content ?? string.Empty))
        {
            if (!TryParseLine(line, out var name, out var parameters, out var value))
            {
                // Only non-blank lines that are not name:value pairs count against intact.
                if (line.Trim().Length > 0) intact = false;
                continue;
            }

            if (name == "BEGIN")
            {
                var component = value.Trim().ToUpperInvariant();
                if (component == "VCALENDAR" && stack.Count == 0) isCalendar = true;
                stack.Push(component);
                if (component == "VEVENT")
                {
                    current = new Dictionary<string, (string, Dictionary<string, string>)>(StringComparer.Ordinal);
                    // A new list is assigned rather than cleared, since the previous one is still
                    // held by the finished draft.
                    exdates = [];
                }
                continue;
            }

            if (name == "END")
            {
                var component = value.Trim().ToUpperInvariant();
                // A stray or mismatched END marks the text as damaged; the popped name is
                // discarded either way.
                if (stack.Count == 0 || stack.Pop() != component)
                {
                    intact = false;
                    continue;
                }
                // A draft is made only when its VEVENT closes properly, so an event left open at
                // the end of the text is dropped.
                if (component == "VEVENT" && current is not null)
                {
                    drafts.Add(new EventDraft(current, exdates));
                    current = null;
                }
                continue;
            }

            if (current is not null && stack.Count > 0 && stack.Peek() == "VEVENT")
            {
                // TryAdd keeps the first value of a repeated property; every EXDATE line is kept
                // with its own parameters, since each may carry its own TZID.
                if (name == "EXDATE") exdates.Add((value, parameters));
                else current.TryAdd(name, (value, parameters));
            }
        }

        // Components still open at the end (a truncated file) mark the read as not intact, but
        // events already closed are kept.
        if (stack.Count > 0) intact = false;

        // Moved or changed instances (RECURRENCE-ID) replace the occurrence of their series.
        var overridden = new HashSet<(string Uid, DateTime Start)>();
        // A separate first pass, because an override may come before or after its series. The key
        // is UID plus the RECURRENCE-ID in target time, the same form expanded occurrences take,
        // so a moved instance suppresses exactly the occurrence it replaces.
        foreach (var draft in drafts)
        {
            if (draft.Props.TryGetValue("RECURRENCE-ID", out var rid) && draft.Props.TryGetValue("UID", out var ruid)
                && TryParseMoment(rid.Value, rid.Params, target, out var ridStart, out _))
                overridden.Add((ruid.Value, ridStart));
        }

        foreach (var draft in drafts)
        {
            // An event without a readable DTSTART cannot be placed; it is dropped and the read
            // counts as not intact.
            if (!draft.Props.TryGetValue("DTSTART", out var dtStart)
                || !TryParseMoment(dtStart.Value, dtStart.Params, target, out var start, out var allDay, out var sourceZone, out var localStart))
            {
                intact = false;
                continue;
            }

            var status = draft.Props.TryGetValue("STATUS", out var s) ? s.Value.Trim().ToUpperInvariant() : string.Empty;
            var transparent = draft.Props.TryGetValue("TRANSP", out var t) && t.Value.Trim().Equals("TRANSPARENT", StringComparison.OrdinalIgnoreCase);
            // Left out before expansion, so they never count against MaxEvents.
            if (status == "CANCELLED" || transparent) continue;

            var uid = draft.Props.TryGetValue("UID", out var u) ? u.Value.Trim() : string.Empty;
            var summary = draft.Props.TryGetValue("SUMMARY", out var sum) ? Unescape(sum.Value) : string.Empty;
            // One length, taken from the event's own start, is applied to every occurrence; a bad
            // DTEND or DURATION only clears intact and the event is still kept.
            var length = Length(draft.Props, start, allDay, target, out var lengthOk);
            if (!lengthOk) intact = false;

            // A plain event, and an override instance even if it carries an RRULE, is added once
            // at its own start.
            if (!draft.Props.TryGetValue("RRULE", out var rrule) || draft.Props.ContainsKey("RECURRENCE-ID"))
            {
                Add(events, window, uid, summary, start, start + length, allDay, ref tooLarge);
                continue;
            }

            var excluded = new HashSet<DateTime>();
            foreach (var (exValue, exParams) in draft.Exdates)
            {
                // One EXDATE may list several moments; each is converted to target time like the
                // occurrences, and unreadable ones are ignored without touching intact.
                foreach (var part in exValue.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    if (TryParseMoment(part, exParams, target, out var ex, out _)) excluded.Add(ex);
                }
            }

            // Expansion starts from DTSTART in the wall clock of the zone it was written in, so a
            // series keeps its hour in that zone across daylight-saving changes and is converted
            // per occurrence.
            if (!TryExpand(rrule.Value, localStart, sourceZone, target, allDay, window, out var occurrences, out var ruleTooLarge))
            {
                // An unsupported rule drops the whole series, first occurrence included.
                unsupported = true;
                continue;
            }
            // Hitting a limit still keeps the occurrences produced so far.
            tooLarge |= ruleTooLarge;
            foreach (var occurrence in occurrences)
            {
                // Exclusions and overrides match by exact target-time equality, so an EXDATE
                // written in another zone still matches once converted.
                if (excluded.Contains(occurrence) || overridden.Contains((uid, occurrence))) continue;
                Add(events, window, uid, summary, occurrence, occurrence + length, allDay, ref tooLarge);
            }
        }

        // Coverage is reported only when the text was a calendar.
        return new IcsReadResult(events, isCalendar, intact, tooLarge, unsupported,
            isCalendar ? window.From : null, isCalendar ? window.Until : null);
    }

    private sealed record EventDraft(
        Dictionary<string, (string Value, Dictionary<string, string> Params)> Props,
        List<(string Value, Dictionary<string, string> Params)> Exdates);

    private static void Add(List<IcsEvent> events, IcsImportWindow window, string uid, string summary,
        DateTime start, DateTime end, bool allDay, ref bool tooLarge)
    {
        // From at midnight is inclusive, the day after Until at midnight exclusive. Example: an
        // event ending at 00:00 on From is outside, while a zero-length event at 00:00 on From is
        // inside because start equals end equals from.
        var from = window.From.ToDateTime(TimeOnly.MinValue);
        var until = window.Until.AddDays(1).ToDateTime(TimeOnly.MinValue);
        // Only occurrences that touch the window; a zero-length one still counts by its start.
        if (end < from || start >= until || (end == from && start < from)) return;
        // Once MaxEvents are stored, further occurrences are dropped and flagged rather than
        // stored.
        if (events.Count >= MaxEvents)
        {
            tooLarge = true;
            return;
        }
        events.Add(new IcsEvent(uid, summary, start, end, allDay));
    }

    private static TimeSpan Length(Dictionary<string, (string Value, Dictionary<string, string> Params)> props,
        DateTime start, bool allDay, TimeZoneInfo target, out bool ok)
    {
        // DTEND wins over DURATION, and an unreadable DTEND falls through to DURATION. With
        // neither, an all-day event lasts one day and a timed one has zero length.
        ok = true;
        if (props.TryGetValue("DTEND", out var dtEnd))
        {
            // Both ends are in target time, so an event whose DTSTART and DTEND use different
            // zones still gets its real length.
            if (TryParseMoment(dtEnd.Value, dtEnd.Params, target, out var end, out _)) return end - start;
            ok = false;
        }
        if (props.TryGetValue("DURATION", out var duration))
        {
            if (TryParseDuration(duration.Value, out var span)) return span;
            ok = false;
        }
        return allDay ? TimeSpan.FromDays(1) : TimeSpan.Zero;
    }

    private static bool TryExpand(string rule, DateTime localStart, TimeZoneInfo? sourceZone, TimeZoneInfo target, bool allDay,
        IcsImportWindow window, out List<DateTime> occurrences, out bool tooLarge)
    {
        occurrences = [];
        tooLarge = false;
        string? freq = null;
        var interval = 1;
        int? count = null;
        DateTime? until = null;
        var byDay = new List<DayOfWeek>();
        foreach (var part in rule.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var eq = part.IndexOf('=');
            // A part without a key, or with a key not handled below, makes the rule unsupported;
            // WKST is accepted, but weeks always start on Monday in the weekly step.
            if (eq <= 0) return false;
            var key = part[..eq].ToUpperInvariant();
            var val = part[(eq + 1)..].Trim();
            switch (key)
            {
                case "FREQ": freq = val.ToUpperInvariant(); break;
                case "INTERVAL":
                    // NumberStyles.None accepts only plain digits, so a sign, spaces or zero
                    // reject the rule.
                    if (!int.TryParse(val, NumberStyles.None, CultureInfo.InvariantCulture, out interval) || interval < 1) return false;
                    break;
                case "COUNT":
                    if (!int.TryParse(val, NumberStyles.None, CultureInfo.InvariantCulture, out var c) || c < 1) return false;
                    count = c;
                    break;
                case "UNTIL":
                    // UNTIL is read without parameters: a trailing Z means UTC, otherwise the
                    // target's wall clock; it is compared with occurrences in target time.
                    if (!TryParseMoment(val, new Dictionary<string, string>(), target, out var u, out _)) return false;
                    until = u;
                    break;
                case "BYDAY":
                    foreach (var day in val.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                    {
                        // Only bare two-letter codes are known; an ordinal form such as 1MO gives
                        // null and makes the rule unsupported.
                        if (DayOf(day) is not { } d) return false;
                        byDay.Add(d);
                    }
                    break;
                case "WKST": break;
                default: return false;
            }
        }
        if (freq is not ("DAILY" or "WEEKLY" or "MONTHLY" or "YEARLY")) return false;
        if (byDay.Count > 0 && freq != "WEEKLY") return false;
        // A weekly rule without BYDAY repeats on DTSTART's weekday.
        if (freq == "WEEKLY" && byDay.Count == 0) byDay.Add(localStart.DayOfWeek);

        // Occurrences at or after windowEnd end the series; those before earliest are counted for
        // COUNT but not kept.
        var windowEnd = window.Until.AddDays(1).ToDateTime(TimeOnly.MinValue);
        // Occurrences long before the window only count towards COUNT; a month of slack keeps
        // multi-day events that reach into the window.
        var earliest = window.From.AddDays(-31).ToDateTime(TimeOnly.MinValue);
        var produced = 0;
        // All-day and floating starts stay as they are; others are read in their source zone, with
        // gap times moved by Adjust, and converted to target.
        DateTime ToTarget(DateTime local) => allDay || sourceZone is null
            ? local
            : TimeZoneInfo.ConvertTime(Adjust(local, sourceZone), sourceZone, target);

        // Each step is computed from localStart rather than from the previous result, so a clamped
        // month end does not drift into later steps.
        for (var step = 0; step < MaxSteps; step++)
        {
            IEnumerable<DateTime> candidates;
            switch (freq)
            {
                case "DAILY":
                    candidates = [localStart.AddDays((double)step * interval)];
                    break;
                case "WEEKLY":
                    // Monday of DTSTART's week, keeping its time of day, advanced 7 × INTERVAL
                    // days per step; ((int)day + 6) % 7 numbers Monday 0 to Sunday 6. Example: a
                    // Wednesday start gives (3 + 6) % 7 = 2, so weekStart is two days earlier.
                    var weekStart = localStart.AddDays(-(((int)localStart.DayOfWeek + 6) % 7) + 7.0 * step * interval);
                    // Days are taken Monday-first so candidates rise within a week, and days
                    // before DTSTART in the first week are dropped.
                    candidates = byDay.Distinct().OrderBy(d => ((int)d + 6) % 7)
                        .Select(d => weekStart.AddDays(((int)d + 6) % 7))
                        .Where(d => d >= localStart);
                    break;
                case "MONTHLY":
                    var month = localStart.AddMonths(step * interval);
                    // A 31st falls out in shorter months rather than moving (RFC 5545).
                    candidates = month.Day == localStart.Day ? [month] : [];
                    break;
                default:
                    var year = localStart.AddYears(step * interval);
                    // The same day check applies yearly, so a leap-day start recurs only in leap
                    // years.
                    candidates = year.Day == localStart.Day ? [year] : [];
                    break;
            }

            foreach (var local in candidates)
            {
                var occurrence = ToTarget(local);
                // UNTIL is checked before COUNT, and COUNT counts every occurrence from DTSTART,
                // also those before earliest, so a COUNT=10 series that began long ago may leave
                // nothing in the window.
                if (until is { } last && occurrence > last) return true;
                if (count is { } max && produced >= max) return true;
                produced++;
                if (occurrence >= windowEnd) return true;
                if (occurrence < earliest) continue;
                occurrences.Add(occurrence);
                // The series is cut once it holds more than MaxEvents occurrences; Add applies the
                // cap across all events.
                if (occurrences.Count > MaxEvents)
                {
                    tooLarge = true;
                    return true;
                }
            }
        }

        // Running out of steps before the window end or a limit flags the calendar as too large,
        // yet the rule counts as supported and its occurrences are kept.
        tooLarge = true;
        return true;
    }

    private static DayOfWeek? DayOf(string code) => code.ToUpperInvariant() switch
    {
        "MO" => DayOfWeek.Monday,
        "TU" => DayOfWeek.Tuesday,
        "WE" => DayOfWeek.Wednesday,
        "TH" => DayOfWeek.Thursday,
        "FR" => DayOfWeek.Friday,
        "SA" => DayOfWeek.Saturday,
        "SU" => DayOfWeek.Sunday,
        _ => null,
    };

    private static bool TryParseMoment(string value, Dictionary<string, string> parameters, TimeZoneInfo target,
        out DateTime local, out bool allDay) =>
        TryParseMoment(value, parameters, target, out local, out allDay, out _, out _);

    /// <summary>
    /// A DATE or DATE-TIME value as wall-clock time in <paramref name="target"/>; also the zone
    /// it was written in (null for UTC, floating and dates) and its own wall-clock time.
    /// </summary>
    private static bool TryParseMoment(string value, Dictionary<string, string> parameters, TimeZoneInfo target,
        out DateTime local, out bool allDay, out TimeZoneInfo? sourceZone, out DateTime sourceLocal)
    {
        local = default;
        sourceLocal = default;
        sourceZone = null;
        var text = value.Trim();
        // A value is a date when VALUE=DATE is given or it is exactly eight characters long; dates
        // keep their calendar day and are not converted between zones.
        allDay = (parameters.TryGetValue("VALUE", out var kind) && kind.Equals("DATE", StringComparison.OrdinalIgnoreCase))
                 || text.Length == 8;
        if (allDay)
        {
            // Only the first eight characters are read, so a date-time tagged VALUE=DATE still
            // gives its day.
            if (!DateTime.TryParseExact(text.Length >= 8 ? text[..8] : text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out local))
                return false;
            sourceLocal = local;
            return true;
        }

        // Date-times are accepted with or without seconds; a UTC value reports UTC as its source
        // zone, so recurrences from it are converted per occurrence.
        var utc = text.EndsWith('Z');
        if (!DateTime.TryParseExact(utc ? text[..^1] : text, ["yyyyMMdd'T'HHmmss", "yyyyMMdd'T'HHmm"], CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var wall))
            return false;
        sourceLocal = wall;
        if (utc)
        {
            local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(wall, DateTimeKind.Utc), target);
            sourceZone = TimeZoneInfo.Utc;
            return true;
        }

        // Adjust runs first because TimeZoneInfo.ConvertTime throws for a time that does not exist
        // in the source zone.
        if (parameters.TryGetValue("TZID", out var tzid) && FindZone(tzid) is { } zone)
        {
            sourceZone = zone;
            local = TimeZoneInfo.ConvertTime(Adjust(wall, zone), zone, target);
            return true;
        }

        // Floating time (or an unknown zone name) is read as the target's own wall clock.
        local = wall;
        return true;
    }

    /// <summary>A wall-clock time inside a spring-forward gap is moved past the gap.</summary>
    private static DateTime Adjust(DateTime wall, TimeZoneInfo zone)
    {
        var unspecified = DateTime.SpecifyKind(wall, DateTimeKind.Unspecified);
        // The gap is taken as one hour: a missing 02:30 becomes 03:30.
        return zone.IsInvalidTime(unspecified) ? unspecified.AddHours(1) : unspecified;
    }

    private static TimeZoneInfo? FindZone(string id)
    {
        var name = id.Trim().Trim('"');
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(name);
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            // Some exporters prefix the zone with a path ("/mozilla.org/.../Europe/Berlin").
            var slash = name.IndexOf('/', StringComparison.Ordinal) >= 0 ? string.Join('/', name.Split('/').TakeLast(2)) : null;
            // Only the last two path segments are retried, and not when they equal the name
            // already tried.
            if (slash is not null && slash != name)
            {
                try { return TimeZoneInfo.FindSystemTimeZoneById(slash); }
                catch (Exception inner) when (inner is TimeZoneNotFoundException or InvalidTimeZoneException) { }
            }
            // The caller then reads the time as floating.
            return null;
        }
    }

    private static bool TryParseDuration(string value, out TimeSpan span)
    {
        span = TimeSpan.Zero;
        var text = value.Trim().ToUpperInvariant();
        var negative = text.StartsWith('-');
        text = text.TrimStart('+', '-');
        // Example: PT1H30M adds 1 hour at H and 30 minutes at M inside the time part, 90 minutes
        // in all; -P1D gives minus one day.
        if (!text.StartsWith('P')) return false;
        var inTime = false;
        var number = new StringBuilder();
        foreach (var c in text[1..])
        {
            if (char.IsDigit(c)) { number.Append(c); continue; }
            if (c == 'T') { inTime = true; continue; }
            if (number.Length == 0) return false;
            var n = int.Parse(number.ToString(), CultureInfo.InvariantCulture);
            number.Clear();
            span += (c, inTime) switch
            {
                ('W', false) => TimeSpan.FromDays(7 * n),
                ('D', false) => TimeSpan.FromDays(n),
                ('H', true) => TimeSpan.FromHours(n),
                ('M', true) => TimeSpan.FromMinutes(n),
                ('S', true) => TimeSpan.FromSeconds(n),
                _ => TimeSpan.MinValue,
            };
            // A designator not allowed in its part, such as Y or an M before T, adds
            // TimeSpan.MinValue, which makes the sum negative and rejects the value.
            if (span < TimeSpan.Zero) return false;
        }
        if (negative) span = -span;
        // Digits left over without a designator reject the value.
        return number.Length == 0;
    }

    /// <summary>Content lines with folded continuations (leading space or tab) joined.</summary>
    private static IEnumerable<string> Unfold(string content)
    {
        var current = new StringBuilder();
        // CRLF, lone CR and LF all end a line, and a leading BOM is removed.
        foreach (var raw in content.TrimStart('\uFEFF').Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            // The continuation loses only its first character: DESCRIPTION:ab followed by a line "
            // cd" becomes DESCRIPTION:abcd.
            if (raw.Length > 0 && (raw[0] == ' ' || raw[0] == '\t'))
            {
                current.Append(raw, 1, raw.Length - 1);
                continue;
            }
            // Empty logical lines are never yielded; a blank line ends the current one.
            if (current.Length > 0) yield return current.ToString();
            current.Clear().Append(raw);
        }
        if (current.Length > 0) yield return current.ToString();
    }

    private static bool TryParseLine(string line, out string name, out Dictionary<string, string> parameters, out string value)
    {
        name = string.Empty;
        value = string.Empty;
        parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var inQuotes = false;
        var colon = -1;
        // The first colon outside double quotes ends the name and parameters, so a quoted
        // parameter value may hold colons; no such colon, or one at the start, rejects the line.
        for (var i = 0; i < line.Length; i++)
        {
            if (line[i] == '"') inQuotes = !inQuotes;
            else if (line[i] == ':' && !inQuotes) { colon = i; break; }
        }
        if (colon <= 0) return false;
        var head = line[..colon].Split(';');
        name = head[0].Trim().ToUpperInvariant();
        foreach (var p in head.Skip(1))
        {
            var eq = p.IndexOf('=');
            // Names ignore case and values lose their quotes; a parameter without '=' is ignored
            // and a repeated one keeps its last value.
            if (eq > 0) parameters[p[..eq].Trim()] = p[(eq + 1)..].Trim().Trim('"');
        }
        value = line[(colon + 1)..];
        return name.Length > 0;
    }

    /// <summary>
    /// Escapes for newline, comma and semicolon are resolved before the doubled backslash.
    /// </summary>
    private static string Unescape(string text) =>
        text.Replace("\\n", "\n").Replace("\\N", "\n").Replace("\\,", ",").Replace("\\;", ";").Replace("\\\\", "\\").Trim();
}
