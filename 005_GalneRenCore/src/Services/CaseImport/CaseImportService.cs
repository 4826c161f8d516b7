/*
 * Reads uploaded files into text, then turns a document into a case draft: the cover sheet is
 * parsed locally on the thread pool, the AI extractor may run and its draft is merged in, and
 * finally an alias is suggested and household addresses are linked. One date from Today is used
 * for the whole draft. ApplyAnswers then writes the user's answers into a draft.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Ai;

namespace GalneRen.Core.Services.CaseImport;

public sealed record CaseImportProgress(CaseImportStage Stage, double Fraction, int Step = 0, int Steps = 0)
{
    /// <summary>
    /// Stages other than Analyzing build their resource key from the enum name, so Merging looks up
    /// "CaseImport_Stage_Merging".
    /// </summary>
    public string Message => Stage switch
    {
        CaseImportStage.Analyzing => CoreStrings.Format("CaseImport_Stage_Analyzing", Step, Steps),
        _ => CoreStrings.Get($"CaseImport_Stage_{Stage}")
    };
}

public sealed record CaseImportOptions
{
    public CaseImportAiMode AiMode { get; init; } = CaseImportAiMode.Auto;

    /// <summary>Optional free-text instruction, e.g. "this is a supplementary assistance" or corrections.</summary>
    public string? UserPrompt { get; init; }
}

/// <summary>Turns documents into a <see cref="CaseImportDraft"/>: locally parsed, then enriched by the on-device AI.</summary>
public sealed class CaseImportService
{
    private readonly ICaseImportDocumentReader _reader;
    private readonly CaseImportAiExtractor? _ai;
    private readonly IClock? _clock;

    public CaseImportService(ICaseImportDocumentReader reader, ILocalAiModel? aiModel = null, IClock? clock = null,
        ILocalAiModel? extractionModel = null)
    {
        _reader = reader;
        // An extractor exists when either model is given; aiModel is preferred as the first
        // argument. With neither model, _ai stays null and IsAiAvailable is false.
        _ai = aiModel is null && extractionModel is null ? null : new CaseImportAiExtractor(aiModel ?? extractionModel!, extractionModel);
        _clock = clock;
    }

    public bool IsAiAvailable => _ai?.IsAvailable ?? false;

    /// <summary>
    /// An injected clock replaces the system date.
    /// </summary>
    DateOnly Today => _clock?.Today ?? DateOnly.FromDateTime(DateTime.Today);

    /// <summary>Reads a file into text on the thread pool, so the UI thread does not wait for it.</summary>
    public Task<CaseImportReadResult> ReadAsync(byte[] content, string fileName, string? mimeType = null, CancellationToken ct = default)
    {
        var reader = _reader;
        // A missing reader yields an Unsupported failure instead of a thread-pool run.
        return reader is null
            ? Task.FromResult(CaseImportReadResult.Failed(CaseImportReadError.Unsupported))
            : Task.Run(() => reader.ReadAsync(content, fileName, mimeType, ct), ct);
    }

    public async Task<CaseImportDraft> CreateDraftAsync(CaseImportDocument document,
        CaseImportOptions? options = null, IProgress<CaseImportProgress>? progress = null, CancellationToken ct = default)
    {
        options ??= new CaseImportOptions();
        document ??= CaseImportDocument.Empty;
        var today = Today;
        // A blank instruction counts as none; otherwise it is trimmed before detection and
        // grounding.
        var prompt = string.IsNullOrWhiteSpace(options.UserPrompt) ? null : options.UserPrompt.Trim();

        progress?.Report(new CaseImportProgress(CaseImportStage.Parsing, 0.1));
        // Parsing runs on the thread pool to keep the UI responsive.
        var parsed = document;
        // The parser gets the same date the AI and the answers later use.
        var draft = await Task.Run(() => CoverSheetParser.Parse(parsed, today), ct).ConfigureAwait(false);

        // A help type named in the instruction overrides the one read from the cover sheet.
        if (prompt is not null && CaseImportHelpTypes.Detect(prompt) is { } promptType)
            draft.HelpType = promptType;

        // In Auto mode the AI runs when there is an instruction, the cover sheet was not
        // recognized or no primary child was found; any mode besides Auto and Always skips it.
        var useAi = options.AiMode switch
        {
            CaseImportAiMode.Auto => prompt is not null || !draft.RecognizedCoverSheet || draft.PrimaryChild is null,
            CaseImportAiMode.Always => true,
            _ => false,
        };

        // The AI needs input: a non-empty document or an instruction.
        if (useAi && (!document.IsEmpty || prompt is not null))
        {
            if (!IsAiAvailable)
                draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.AiUnavailable));
            else
            {
                var result = await _ai!.ExtractAsync(document.ToCompactText(), prompt, today, progress, ct).ConfigureAwait(false);
                progress?.Report(new CaseImportProgress(CaseImportStage.Merging, 0.9));
                if (result.Refused)
                    draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.AiRefused));
                // A refused result gets only the AiRefused warning, even when it is also marked
                // failed.
                if (result.Failed)
                {
                    if (!result.Refused)
                        draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.AiFailed));
                }
                else
                {
                    // Merging happens only for a result that did not fail. A grounding exists only
                    // with an instruction, so without one Pick never replaces values that are
                    // already set.
                    CaseImportMerger.Merge(draft, result.Draft!,
                        prompt is null ? null : new CaseImportGrounding(prompt, today));
                    draft.AiAssisted = true;
                }
                // The discarded count is recorded even when extraction failed.
                draft.AiDiscardedValues = result.Discarded;
                if (result.Discarded > 0)
                    draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.AiValuesDiscarded, result.Discarded.ToString(System.Globalization.CultureInfo.CurrentCulture)));
                if (result.Truncated)
                    draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.AiInputTruncated));
            }
        }

        // The alias is suggested after merging, so it sees the persons and fields the AI added.
        if (string.IsNullOrWhiteSpace(draft.Alias))
            draft.Alias = CaseImportQuestions.SuggestAlias(draft);

        // Household members without an address of their own take the child's address.
        CaseImportMerger.LinkHouseholdMembers(draft);

        progress?.Report(new CaseImportProgress(CaseImportStage.Done, 1));
        return draft;
    }

    public CaseImportApplyResult ApplyAnswers(CaseImportDraft draft, IReadOnlyDictionary<string, string> answers)
        => CaseImportQuestions.Apply(draft, answers, Today);
}
