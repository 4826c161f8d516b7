/*
 * Tidies the end of a finished AI answer using stateless string functions. StripDanglingStub walks
 * back from the end one line at a time and uses IsStubLine to decide whether a line is only a
 * marker. The two collapse methods shorten a doubled sentence mark to one: the regex version does
 * this before any line end, the other only at the very end of the text.
 */
namespace GalneRen.Core.Services.Ai;

using System.Text.RegularExpressions;

/// <summary>
/// Deterministic final cleanup for a completed AI answer.
/// </summary>
public static class AiAnswerCleanup
{
    /// <summary>
    /// Matches exactly two equal marks before optional whitespace and a line end. The lookbehind
    /// rejects a third mark before the pair, so "Wow!!" becomes "Wow!" but "..." and "?!!" stay as
    /// they are.
    /// </summary>
    private static readonly Regex DoubledLineEnd = new(@"(?<![.!?])([.!?])\1(?=\s*(\r?\n|$))",
        RegexOptions.Compiled);

    /// <summary>Drop a trailing fragment that has no content.</summary>
    public static string StripDanglingStub(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var length = text.Length;
        // Each pass drops one trailing stub line, so stubs in a row all go. For "Intro\n- \n" the
        // first pass finds the line "-" starting at 6 and sets length to 6; the next pass finds
        // "Intro" and stops.
        while (true)
        {
            var end = length;
            while (end > 0 && char.IsWhiteSpace(text[end - 1]))
            {
                end--;
            }

            if (end == 0)
            {
                break;
            }

            var start = text.LastIndexOf('\n', end - 1) + 1;
            if (!IsStubLine(text[start..end]))
            {
                break;
            }

            length = start;
        }

        // Trailing whitespace is cut even when no stub was dropped, and text made only of stubs
        // ends up empty.
        while (length > 0 && char.IsWhiteSpace(text[length - 1]))
        {
            length--;
        }

        return text[..length];
    }

    /// <summary>Collapse a doubled sentence end into one.</summary>
    public static string CollapseDoubledLineEnds(string text) =>
        string.IsNullOrEmpty(text) ? text : DoubledLineEnd.Replace(text, "$1");

    /// <summary>Collapse a doubled punctuation end like <c>!!</c> or <c>??</c> into one.</summary>
    public static string CollapseTrailingPunctuation(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var end = text.Length;
        while (end > 0 && char.IsWhiteSpace(text[end - 1]))
        {
            end--;
        }

        if (end < 2)
        {
            return text;
        }

        var last = text[end - 1];
        if (last is not ('!' or '.' or '?'))
        {
            return text;
        }

        var run = 1;
        // Only a run of exactly two is shortened, so "Really??  " becomes "Really?  " with its
        // trailing whitespace kept. The mark before the run is not checked, so "?!!" becomes "?!".
        while (end - run - 1 >= 0 && text[end - run - 1] == last)
        {
            run++;
        }

        return run == 2 ? text[..(end - 1)] + text[end..] : text;
    }

    /// <summary>Whether a line is only a bullet or number marker.</summary>
    public static bool IsStubLine(string line)
    {
        var trimmed = line.Trim();
        if (trimmed.Length == 0)
        {
            return false;
        }

        if (trimmed is "-" or "–" or "—" or "•" or "*")
        {
            return true;
        }

        // Strips Markdown emphasis and heading marks, so "**" and "###" count as stubs, and
        // "**Steps:**" becomes "Steps:", which the colon rule accepts.
        var unwrapped = trimmed.Trim('*', '_', '#').Trim();
        if (unwrapped.Length == 0)
        {
            return true;
        }

        if (unwrapped.EndsWith(':'))
        {
            return true;
        }

        if (unwrapped is "-" or "–" or "—" or "•")
        {
            return true;
        }

        var digits = 0;
        while (digits < unwrapped.Length && char.IsAsciiDigit(unwrapped[digits]))
        {
            digits++;
        }

        // One to three ASCII digits, alone or followed by one '.' or ')', make a stub: "12." and
        // "3)" match, while "1234" and "3. Item" do not.
        if (digits == 0 || digits > 3)
        {
            return false;
        }

        return digits == unwrapped.Length
            || (digits == unwrapped.Length - 1 && unwrapped[digits] is '.' or ')');
    }
}
