/*
 * Turns a spoken transcript into a structured documentation draft by fixed rules.
 * CreateDocumentationDraft splits the transcript with the injected segmenter and neutralizes each
 * sentence. It then puts each sentence into exactly one bucket: assessment, agreement or next
 * step, by the first marker list that matches, otherwise course. Only non-empty buckets become
 * sections, after an overview of up to three high-scoring sentences. The title joins the note
 * label with an optional alias and a dd.MM.yyyy date.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace GalneRen.Core.Services;

/// <summary>
/// Rule-based, on-device documentation assistance. Deterministic: the same
/// input always yields the same draft. The word sources are free text; the
/// offline build carries German stop-words and neutralizing markers because
/// the use case is inherently regional (ADR 3.15b).
/// </summary>
public sealed partial class LocalTextAssistant : ILocalAiService
{
    /// <summary>
    /// Runs of Unicode letters and decimal digits count as words, so punctuation and apostrophes
    /// split text into separate words.
    /// </summary>
    [GeneratedRegex(@"[\p{L}\p{Nd}]+")]
    private static partial Regex WordPattern();

    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>Spoken fillers; removed even as a comma-separated lead-in.</summary>
    private static readonly string[] Fillers = ["ähm", "äh", "öhm", "ähem", "mhm", "hm", "halt", "sozusagen", "quasi"];

    /// <summary>
    /// Markers are matched as plain substrings of the lowercased sentence, so they also hit inside
    /// longer words; the space after "wirkt" keeps it from matching a sentence that ends in
    /// "wirkt.".
    /// </summary>
    private static readonly string[] AssessmentMarkers =
    [
        "denke", "glaube", "finde", "meiner meinung", "meines erachtens", "aus meiner sicht",
        "einschätzung", "wirkte", "wirkt ", "schien", "eindruck", "auffällig", "bewerte", "vermute"
    ];
    private static readonly string[] AgreementMarkers =
        ["vereinbart", "abgemacht", "abgesprochen", "verabredet", "zugesagt", "einigt", "vereinbarung"];
    /// <summary>
    /// This list is checked last, so a sentence containing both "vereinbart" and "nächste" goes to
    /// agreements, not next steps.
    /// </summary>
    private static readonly string[] NextStepMarkers =
    [
        "nächste", "als nächstes", "folgetermin", "wiedervorlage", "kümmert sich", "übernimmt",
        "soll bis", "wird bis", "beim nächsten", "bis zum nächsten"
    ];

    /// <summary>
    /// Case-insensitive, so capitalised sentence starts such as "Der" are filtered as well.
    /// </summary>
    private static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "der", "die", "das", "und", "oder", "aber", "ich", "du", "er", "sie", "es", "wir",
        "ihr", "ein", "eine", "einen", "einem", "einer", "ist", "war", "sind", "hat", "habe",
        "haben", "dass", "weil", "mit", "für", "auf", "in", "im", "an", "am", "zu", "zum",
        "zur", "den", "dem", "des", "auch", "nicht", "sich", "sein", "seine", "ihre", "noch",
        "schon", "sehr", "dann", "als", "wie", "so", "bei", "von", "vom", "aus", "nach",
        "über", "unter", "wieder", "mal", "etwas", "einfach", "man", "war", "wurde", "worden"
    };

    private readonly ISentenceSegmenter _segmenter;

    public LocalTextAssistant(ISentenceSegmenter segmenter) => _segmenter = segmenter;

    public bool IsAvailable => true;

    public DocumentationDraft CreateDocumentationDraft(LocalAiDraftInput input, DraftLabels? labels = null)
    {
        ArgumentNullException.ThrowIfNull(input);
        labels ??= new DraftLabels();

        var course = new List<string>();
        var assessment = new List<string>();
        var agreement = new List<string>();
        var next = new List<string>();
        var all = new List<string>();

        foreach (var raw in _segmenter.Split(input.Transcript ?? string.Empty))
        {
            // Markers are tested on the lowercased raw sentence, not the neutralized one, so
            // "meiner Meinung nach" still marks an assessment after Neutralize has rewritten it.
            var lower = raw.ToLower(De);
            var neutral = Neutralize(raw);
            // Sentences made only of fillers end up empty and are left out of every section,
            // including the overview.
            if (neutral.Length == 0)
            {
                continue;
            }
            all.Add(neutral);
            // The order of these checks sets precedence: assessment wins over agreement, which
            // wins over next step.
            if (ContainsAny(lower, AssessmentMarkers))
            {
                assessment.Add(StripAssessmentLead(neutral));
            }
            else if (ContainsAny(lower, AgreementMarkers))
            {
                agreement.Add(neutral);
            }
            else if (ContainsAny(lower, NextStepMarkers))
            {
                next.Add(neutral);
            }
            else
            {
                course.Add(neutral);
            }
        }

        var sections = new List<DraftSection>();
        // Draws from every kept sentence whatever its bucket, so overview text is repeated in the
        // other sections.
        var overview = Summarize(all, 3);
        if (overview.Count > 0)
        {
            sections.Add(new DraftSection(labels.Overview, string.Join(" ", overview)));
        }
        if (course.Count > 0)
        {
            sections.Add(new DraftSection(labels.Course, string.Join(Environment.NewLine, course)));
        }
        if (assessment.Count > 0)
        {
            sections.Add(new DraftSection(labels.Assessment, Bullets(assessment)));
        }
        if (agreement.Count > 0)
        {
            sections.Add(new DraftSection(labels.Agreements, Bullets(agreement)));
        }
        if (next.Count > 0)
        {
            sections.Add(new DraftSection(labels.NextSteps, Bullets(next)));
        }

        // With label "Notiz" and alias "K7", the title reads "Notiz – K7 – " plus the date; a
        // default date or a blank alias drops that part.
        var alias = string.IsNullOrWhiteSpace(input.CaseAlias) ? string.Empty : " – " + input.CaseAlias;
        var date = input.Date == default ? string.Empty : " – " + input.Date.ToString("dd.MM.yyyy", De);
        return new DocumentationDraft(labels.NoteTitle + alias + date, sections);
    }

    /// <summary>
    /// Replaces spoken fillers and first-person assessment markers with neutral
    /// technical wording; the draft is always a draft, never final text.
    /// </summary>
    private static string Neutralize(string sentence)
    {
        var result = sentence.Trim();
        result = Regex.Replace(result, @"\bmeiner Meinung nach\b", "aus fachlicher Sicht", RegexOptions.IgnoreCase);
        result = Regex.Replace(result, @"\bmeines Erachtens\b", "aus fachlicher Sicht", RegexOptions.IgnoreCase);
        foreach (var filler in Fillers)
        {
            // Removes the filler as a whole word plus an optional comma and following spaces, so
            // "Äh, wir haben" becomes "wir haben" and later "Wir haben.".
            result = Regex.Replace(result, @"\b" + Regex.Escape(filler) + @"\b[,]?\s*", string.Empty,
                RegexOptions.IgnoreCase);
        }
        // Removing words can leave double spaces behind; they are collapsed here before
        // capitalising.
        result = Regex.Replace(result, @"\s{2,}", " ").Trim();
        if (result.Length == 0)
        {
            return result;
        }
        result = char.ToUpper(result[0], De) + result[1..];
        // A period is appended unless the sentence already ends in a period, "!", "?" or an
        // ellipsis character.
        if (!".!?…".Contains(result[^1]))
        {
            result += ".";
        }
        return result;
    }

    /// <summary>"Ich denke, X" becomes the neutral "Aus fachlicher Sicht: X".</summary>
    private static string StripAssessmentLead(string sentence)
    {
        // Only a leading first-person verb is stripped, e.g. "Ich glaube, sie ist überfordert."
        // becomes "Aus fachlicher Sicht: Sie ist überfordert.". "meine" is not an assessment
        // marker, so it is stripped only when another marker put the sentence here.
        var lead = Regex.Match(sentence, @"^Ich (denke|glaube|finde|meine|vermute)\b[,:]?\s*",
            RegexOptions.IgnoreCase);
        if (!lead.Success)
        {
            return sentence;
        }
        var rest = sentence[lead.Length..].Trim();
        // If nothing follows the lead, the sentence is kept unchanged instead of yielding an empty
        // statement.
        if (rest.Length == 0)
        {
            return sentence;
        }
        rest = char.ToUpper(rest[0], De) + rest[1..];
        return "Aus fachlicher Sicht: " + rest;
    }

    /// <summary>
    /// Deterministic frequency-based extraction: the sentences with the densest
    /// content words, ordered as they appeared in the transcript.
    /// </summary>
    private static IReadOnlyList<string> Summarize(IReadOnlyList<string> sentences, int max)
    {
        // With max sentences or fewer, all are returned in transcript order and no scoring is
        // done.
        if (sentences.Count <= max)
        {
            return sentences;
        }
        var freq = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var sentence in sentences)
        {
            foreach (var word in Words(sentence))
            {
                if (!StopWords.Contains(word))
                {
                    freq[word] = freq.GetValueOrDefault(word) + 1;
                }
            }
        }
        return sentences
            .Select((s, idx) =>
            {
                var content = Words(s).Where(w => !StopWords.Contains(w)).ToList();
                // The score is the mean transcript-wide count of the sentence's content words.
                // Content words counted 3 and 1 give 2.0, so repeated topic words are favoured
                // over length. Sentences made only of stop words score 0.
                double score = content.Count == 0 ? 0
                    : (double)content.Sum(w => freq.GetValueOrDefault(w)) / content.Count;
                return (Sentence: s, Index: idx, Score: score);
            })
            .OrderByDescending(x => x.Score)
            .Take(max)
            .OrderBy(x => x.Index)
            .Select(x => x.Sentence)
            .ToList();
    }

    private static string Bullets(IEnumerable<string> items) =>
        string.Join(Environment.NewLine, items.Select(i => "– " + i));

    /// <summary>
    /// Ordinal comparison expects a haystack that is already lowercased, because every marker is
    /// lowercase.
    /// </summary>
    private static bool ContainsAny(string haystackLower, string[] needles)
    {
        foreach (var needle in needles)
        {
            if (haystackLower.Contains(needle, StringComparison.Ordinal))
            {
                return true;
            }
        }
        return false;
    }

    private static IEnumerable<string> Words(string text) =>
        WordPattern().Matches(text).Select(m => m.Value);
}
