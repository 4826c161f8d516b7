namespace GalneRen.Ai.Onnx;

/// <summary>
/// Detects when the model drifted into another language DETERMINISTICALLY.
///
/// A filter instruction was never enough for a quantized 2B model: the same prompt would land
/// in the filing's own language once and in another the next. Rules were tried and consistently
/// failed on FUNCTION WORDS: "ist", "immer", "mit", "the", "an" are too short or too common to
/// tell languages apart, and the rule that worked once broke on the next filing.
///
/// A language is judged by its STOPWORDS instead: the high-frequency grammatical words
/// ("der", "die", "das", "und", "ist", "sind", "nicht", "ein", "eine", "zu", "für", "auf",
/// "von", "mit") that prose uses MANY times, versus a handful for
/// the same language embedded in another one.
///
/// Windowed over the text: the part that drifted is CUT, the part that stayed German is kept.
/// </summary>
internal static class LanguageDrift
{
    /// <summary>Tokens examined per window.</summary>
    private const int Window = 8;

    /// <summary>Foreign hits needed before a window counts as drifted.</summary>
    private const int MinForeignHits = 3;

    /// <summary>The foreign language must beat the expected one by at least this.</summary>
    private const int Margin = 2;

    private static HashSet<string> Set(params string[] words) =>
        new(words, StringComparer.OrdinalIgnoreCase);

    private static readonly Dictionary<string, HashSet<string>> Stopwords =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["de"] = Set(
                "der", "die", "das", "und", "ist", "sind", "war", "nicht", "ich", "sie", "wir",
                "ein", "eine", "einer", "einem", "einen", "zu", "für", "auf", "von", "im",
                "in", "an", "am", "den", "dem", "des", "mit", "auch", "wird", "werden",
                "kann", "können", "muss", "müssen", "bei", "aber", "oder", "wenn", "dann",
                "als", "dass", "sich", "noch", "nur", "wie", "so", "durch", "diese",
                "dieser", "dieses", "man", "es", "er", "ihr", "sein", "haben", "hat",
                "sowie", "bereits", "über", "unter", "gegen", "ohne", "nach", "vor", "aus",
                "um", "mehr", "sehr", "hier", "welche", "welcher", "sollte", "sollen", "damit", "wegen"),
            ["en"] = Set(
                "the", "and", "is", "are", "was", "were", "of", "to", "for", "with", "that",
                "this", "these", "those", "which", "will", "would", "should", "can", "could",
                "must", "here", "every", "their", "they", "it", "its", "from", "have",
                "has", "had", "been", "about", "between", "while", "within", "such",
                "under", "based", "upon", "according", "including",
                "however", "therefore", "whether", "through", "because", "both", "each",
                "where", "when", "what", "who", "how"),
            ["es"] = Set("que", "los", "las", "una", "por", "con", "para", "como", "más",
                "pero", "sus", "este", "esta", "son", "del", "muy", "está",
                "cuando", "porque", "también", "entre", "según", "sobre", "hacia", "desde", "hasta", "aunque"),
            ["fr"] = Set("les", "des", "une", "est", "sont", "pour", "avec",
                "que", "qui", "dans", "sur", "pas", "plus", "cette", "ces", "mais",
                "aux", "leur", "leurs", "être", "entre", "selon", "vers", "depuis", "jusqu", "parce", "toujours"),
            ["it"] = Set("che", "gli", "una", "per", "con", "come", "più", "sono", "nel", "nella", "questo", "questa", "anche", "dei", "delle", "degli", "tra", "fra", "perché", "quando", "molto"),
            ["pt"] = Set("que", "uma", "por", "com", "para", "como", "mais", "são", "está", "seu", "sua",
                "isso", "este", "esta", "também", "entre", "sobre", "quando", "porque", "então"),
            ["tr"] = Set("ve", "bir", "bu", "için", "ile", "da", "de", "ne", "çok", "daha",
                "olarak", "olan", "ama", "gibi", "kadar", "sonra", "şimdi", "değil", "var", "yok", "veya", "ancak", "her", "ise", "göre", "çünkü", "nasıl", "şu", "üzere", "ayrıca"),
            ["ru"] = Set("и", "в", "не", "на", "что", "с", "по", "это",
                "как", "для", "из", "к", "от", "или", "но", "так", "же", "при",
                "если", "также", "чтобы", "был", "была", "быть", "есть", "может", "нужно", "который", "которые", "после", "между"),
            ["pl"] = Set("i", "w", "nie", "na", "się", "jest", "to", "że", "z", "do", "jak", "dla", "oraz", "lub", "ale", "przez", "po", "od", "przy", "także", "który", "które", "była", "być", "może", "należy", "jeśli", "ponieważ", "między", "również"),
            ["nl"] = Set("het", "een", "van", "en", "dat", "voor", "met", "niet", "zijn", "worden", "wordt", "maar", "deze", "door", "over", "onder", "tussen", "omdat", "wanneer", "welke"),
        };

    /// <summary>
    /// The language the prose is WRITTEN in. It dominates: a German filing quotes plenty of
    /// English, and that must not read as English drifting in.
    /// </summary>
    internal static string? DetectPrimary(string text)
    {
        // Null or empty text has no primary language.
        if (string.IsNullOrEmpty(text)) return null;

        // Token indices point into the original text. Lower-casing only affects the word strings.
        var tokens = Tokenize(text);
        // Fewer than Window tokens is too little evidence, so no language is reported.
        if (tokens.Count < Window) return null;

        var counts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // A token that appears in several sets counts for each of them. For example, "que" adds to
        // es, fr and pt, and "de" adds to tr.
        foreach (var (token, _) in tokens)
            foreach (var (lang, set) in Stopwords)
                if (set.Contains(token))
                    counts[lang] = counts.TryGetValue(lang, out var c) ? c + 1 : 1;

        // The language with the most stopwords IS the prose, achieved deterministically by
        // counting.
        var best = string.Empty;
        var bestHits = 0;
        var second = 0;
        // Equal counts fall into the else branch and raise the runner-up. A tie therefore ends
        // with a margin of 0 and returns null, whatever order the dictionary is enumerated in.
        foreach (var (lang, hits) in counts)
        {
            if (hits > bestHits)
            {
                second = bestHits;
                bestHits = hits;
                best = lang;
            }
            else if (hits > second)
            {
                second = hits;
            }
        }

        // The leader needs at least 3 hits and a lead of at least 2. With de 10 and en 4 the
        // result is "de". With de 4 and en 3 it is null.
        return bestHits >= MinForeignHits && bestHits - second >= Margin ? best : null;
    }

    /// <summary>
    /// Index to cut at to remove everything from <paramref name="target"/> onwards, or -1.
    /// </summary>
    internal static int FindCut(string text, string target, int minKeep)
    {
        // An unknown target language yields -1, meaning no cut.
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(target) ||
            !Stopwords.TryGetValue(target, out var targetSet)) return -1;

        var tokens = Tokenize(text);
        if (tokens.Count < Window) return -1;

        var foreign = new List<KeyValuePair<string, HashSet<string>>>();
        foreach (var pair in Stopwords)
            if (!pair.Key.Equals(target, StringComparison.OrdinalIgnoreCase)) foreign.Add(pair);

        // The window slides one token at a time, and the first qualifying window decides the cut.
        // With 20 tokens, the windows end at tokens 8 through 20.
        for (var end = Window; end <= tokens.Count; end++)
        {
            var start = end - Window;
            var ownHits = 0;
            var foreignHits = new Dictionary<string, int>();
            for (var i = start; i < end; i++)
            {
                var (token, _) = tokens[i];
                // A word in the target's set counts only for the target, never as foreign. Shared
                // words like "de" or "an" therefore cannot push a German window towards another
                // language.
                if (targetSet.Contains(token)) { ownHits++; continue; }
                foreach (var (lang, set) in foreign)
                    if (set.Contains(token))
                        foreignHits[lang] = foreignHits.TryGetValue(lang, out var c) ? c + 1 : 1;
            }

            if (foreignHits.Count == 0) continue;

            var worst = string.Empty;
            var worstHits = 0;
            // The comparison is strict, so on a tie the language enumerated first is kept.
            foreach (var (lang, hits) in foreignHits)
                if (hits > worstHits) { worstHits = hits; worst = lang; }

            // Example: 4 English hits against 2 German hits gives a difference of 2, so the window
            // is cut. With 4 English hits against 3 German hits the window is kept.
            if (worstHits < MinForeignHits || worstHits - ownHits < Margin) continue;

            // Cut at the first FOREIGN stopword in the window, not its first word, which may
            // itself be a word of the expected language.
            var firstForeign = start;
            // The loop always finds a token here, because worst's hits were counted only from
            // tokens outside the target set.
            for (var i = start; i < end; i++)
                if (!targetSet.Contains(tokens[i].Word) && Stopwords[worst].Contains(tokens[i].Word))
                {
                    firstForeign = i;
                    break;
                }

            // The cut never falls before minKeep. Snapping can move it back to an earlier sentence
            // end, dropping the whole sentence that holds the foreign word.
            return Math.Max(SnapToSentence(text, tokens[firstForeign].Index), minKeep);
        }

        return -1;
    }

    /// <summary>Cut at a sentence boundary, never inside a word.</summary>
    private static int SnapToSentence(string text, int index)
    {
        // Scans backwards from just before index. For "Das ist gut. The" with index at "The", the
        // cut lands after ". ".
        for (var i = Math.Min(index, text.Length) - 1; i >= 0; i--)
            if (text[i] is '.' or '!' or '?' or '\n')
            {
                // Spaces and line breaks after the terminator go with the removed part, so the
                // kept text ends at the terminator.
                var cut = i + 1;
                while (cut < text.Length && (text[cut] == ' ' || text[cut] == '\r' || text[cut] == '\n')) cut++;
                return cut;
            }

        // With no sentence end before index, the cut stays at the foreign word's start, which is a
        // word boundary.
        return index;
    }

    private static List<(string Word, int Index)> Tokenize(string text)
    {
        var scanned = new List<(string, int)>();
        var i = 0;
        while (i < text.Length)
        {
            // Only letters form words. Digits, apostrophes and hyphens split them, so "jusqu'à"
            // yields "jusqu" and "à".
            if (!char.IsLetter(text[i])) { i++; continue; }
            var start = i;
            while (i < text.Length && char.IsLetter(text[i])) i++;
            // Diacritics are kept: "für" is the word that identifies German, and an ASCII-only
            // tokeniser would have to drop it.
            scanned.Add((text[start..i].ToLowerInvariant(), start));
        }
        return scanned;
    }
}
