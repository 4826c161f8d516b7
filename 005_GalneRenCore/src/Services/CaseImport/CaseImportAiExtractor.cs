/*
 * Reads a case document with the on-device model and turns the answer into a checked
 * CaseImportDraft. ExtractAsync cuts the text to what the model's context window allows and sends
 * fixed German instructions together with the optional hint and the document. From the answer it
 * takes the span from the first to the last brace as JSON. Map then copies a value into the draft
 * only if it passes its check, and counts rejected values as discarded. Model failures, answers
 * without JSON and unparsable JSON come back as a failed result; only a cancellation by the caller
 * propagates.
 */
using System.Globalization;
using System.Text.Json;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Ai;
using Microsoft.Extensions.AI;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Lets the on-device model read a case document into a <see cref="CaseImportDraft"/>. The model
/// answers with JSON; every value is checked before it enters the draft: names must occur in the
/// document or the instruction, dates and help types must parse, addresses must be structured.
/// What fails a check is counted as discarded, never applied.
/// </summary>
public sealed class CaseImportAiExtractor
{
    /// <summary>Characters of document text sent when the model names no context window.</summary>
    public const int DefaultMaxInputChars = 24_000;

    private readonly ILocalAiModel _model;
    /// <summary>
    /// This optional second model, when given, replaces the main one for every use through the
    /// Model property.
    /// </summary>
    private readonly ILocalAiModel? _extractionModel;

    public CaseImportAiExtractor(ILocalAiModel model, ILocalAiModel? extractionModel = null)
    {
        ArgumentNullException.ThrowIfNull(model);
        _model = model;
        _extractionModel = extractionModel;
    }

    private ILocalAiModel Model => _extractionModel ?? _model;

    /// <summary>The model is on the device; nothing has to be downloaded first.</summary>
    public bool IsAvailable => !Model.RequiresDownload;

    public async Task<CaseImportAiResult> ExtractAsync(string text, string? prompt, DateOnly today,
        IProgress<CaseImportProgress>? progress = null, CancellationToken ct = default)
    {
        text ??= string.Empty;
        progress?.Report(new CaseImportProgress(CaseImportStage.PreparingAi, 0.3));
        // The limit is three characters per token minus 4,000, never below 2,000. A window of
        // 8,192 tokens allows 20,576 characters, and one of 1,500 tokens gives 2,000. Without a
        // known window, 24,000 characters are sent.
        var maxChars = Model.ContextWindowTokens is { } tokens ? Math.Max(2_000, tokens * 3 - 4_000) : DefaultMaxInputChars;
        var truncated = text.Length > maxChars;
        // Only the text sent to the model is cut; the grounding checks in Map still search the
        // whole document.
        var input = truncated ? text[..maxChars] : text;

        string answer;
        try
        {
            var client = await Model.EnsureReadyAsync(null, ct).ConfigureAwait(false);
            progress?.Report(new CaseImportProgress(CaseImportStage.Analyzing, 0.5, 1, 1));
            var messages = new List<ChatMessage>
            {
                new(ChatRole.System, Instructions(today)),
                new(ChatRole.User, (prompt is null ? string.Empty : "Hinweis der Fachkraft: " + prompt + "\n\n") + "Dokument:\n" + input),
            };
            // A temperature of 0 makes the sampling as deterministic as the model allows.
            var response = await client.GetResponseAsync(messages, new ChatOptions { Temperature = 0f }, ct).ConfigureAwait(false);
            answer = response.Text ?? string.Empty;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only a cancellation that the caller asked for through ct is rethrown.
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception, including a cancellation that did not come from ct, is reported
            // to the model. It gives a failed result with no chunk processed.
            Model.ReportGenerationFailure(ex);
            return new CaseImportAiResult { Failed = true, Truncated = truncated, ChunksProcessed = 0 };
        }

        // The span from the first '{' to the last '}' is taken, so text or code fences around the
        // JSON do not stop parsing.
        var start = answer.IndexOf('{');
        var end = answer.LastIndexOf('}');
        // Without such a span the result is failed. Refused is set when the model still wrote some
        // text, such as a sentence declining the task.
        if (start < 0 || end <= start)
            return new CaseImportAiResult { Failed = true, Refused = answer.Trim().Length > 0, Truncated = truncated, ChunksProcessed = 1 };

        try
        {
            using var json = JsonDocument.Parse(answer[start..(end + 1)]);
            // The hint is appended to the source, so values the professional gave in the hint also
            // pass the grounding checks.
            var (draft, discarded) = Map(json.RootElement, text + "\n" + prompt, today);
            return new CaseImportAiResult { Draft = draft, Discarded = discarded, Truncated = truncated, ChunksProcessed = 1 };
        }
        catch (JsonException)
        {
            // Broken JSON inside the braces counts as failed, but the one chunk still counts as
            // processed.
            return new CaseImportAiResult { Failed = true, Truncated = truncated, ChunksProcessed = 1 };
        }
    }

    private static string Instructions(DateOnly today) =>
        "Du liest Unterlagen der Kinder- und Jugendhilfe und überträgst nur, was dort steht. Antworte ausschließlich mit JSON "
        + "ohne weiteren Text in dieser Form: {\"alias\":null,\"fileNumber\":null,\"helpType\":null,\"startDate\":null,"
        + "\"caseworkerName\":null,\"responsibleAuthority\":null,\"persons\":[{\"name\":\"\",\"role\":\"\",\"isChild\":false,"
        + "\"birthDate\":null,\"address\":null,\"phone\":null,\"email\":null}]}. Daten als TT.MM.JJJJ, unbekannte Werte als null. "
        + "Erfinde nichts. Heute ist der " + today.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + ".";

    private static (CaseImportDraft Draft, int Discarded) Map(JsonElement root, string source, DateOnly today)
    {
        var draft = new CaseImportDraft();
        var discarded = 0;
        // Every grounding check does an ordinal substring search in this one key built from the
        // whole source.
        var sourceKey = CaseImportText.Key(source);
        // A value whose key is empty never counts as found.
        bool InSource(string? value) => CaseImportText.Key(value) is { Length: > 0 } key && sourceKey.Contains(key, StringComparison.Ordinal);

        // A missing or non-string field gives null without counting. A string that is not found in
        // the source is dropped and counted as discarded.
        string? Grounded(JsonElement element, string name)
        {
            if (Str(element, name) is not { } value) return null;
            if (InSource(value)) return value;
            discarded++;
            return null;
        }

        // The alias is taken as given, without a source check.
        draft.Alias = Str(root, "alias");
        draft.FileNumber = Grounded(root, "fileNumber");
        draft.CaseworkerName = Grounded(root, "caseworkerName");
        draft.ResponsibleAuthority = Grounded(root, "responsibleAuthority");
        if (Str(root, "helpType") is { } help)
        {
            // A help type name that FromName does not know is dropped and counted.
            draft.HelpType = CaseImportHelpTypes.FromName(help);
            if (draft.HelpType is null) discarded++;
        }
        if (Str(root, "startDate") is { } startText)
        {
            draft.StartDate = CaseImportText.ParseDate(startText, today);
            // A start date that does not parse, or that lies more than one year after today, is
            // cleared and counted.
            if (draft.StartDate is null || draft.StartDate > today.AddYears(1)) { draft.StartDate = null; discarded++; }
        }

        if (root.TryGetProperty("persons", out var persons) && persons.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in persons.EnumerateArray())
            {
                // Entries that are not objects or have no name string are skipped without
                // counting.
                if (item.ValueKind != JsonValueKind.Object || Str(item, "name") is not { } name) continue;
                // A name the document does not contain is an invention of the model.
                if (!CaseImportText.Words(name).All(w => w.Length < 2 || sourceKey.Contains(CaseImportText.Key(w), StringComparison.Ordinal)))
                {
                    // Every word of two or more characters must occur in the source, otherwise the
                    // whole person is dropped and counted. One-letter words are not checked.
                    discarded++;
                    continue;
                }

                var parsed = CaseImportText.ParseName(name);
                // When CaseImportRoles recognizes the role text, the role decides role, gender and
                // child status. Otherwise the role is OtherNetworkPartner and the gender comes
                // from the parsed name.
                var role = Str(item, "role") is { } roleText ? CaseImportRoles.Match(roleText) : null;
                var person = new CaseImportPersonDraft
                {
                    DisplayName = parsed.DisplayName,
                    GivenName = parsed.GivenName,
                    FamilyName = parsed.FamilyName,
                    Gender = role?.Gender ?? parsed.Gender,
                    Role = role?.Role ?? ParticipantRole.OtherNetworkPartner,
                    RoleText = Str(item, "role"),
                    Origin = CaseImportOrigin.Ai,
                };
                // A person is a child when the matched role says so, when the role is Child, or
                // when the model set isChild to true. Any other JSON value for isChild is ignored.
                person.IsChild = role?.IsChild == true || person.Role == ParticipantRole.Child
                    || (item.TryGetProperty("isChild", out var child) && child.ValueKind == JsonValueKind.True);
                if (Str(item, "birthDate") is { } birth)
                {
                    person.BirthDate = CaseImportText.ParseDate(birth, today);
                    // A birth date that does not parse, or that lies after today, is cleared and
                    // counted.
                    if (person.BirthDate is null || person.BirthDate > today) { person.BirthDate = null; discarded++; }
                }
                if (Str(item, "address") is { } addressText)
                {
                    var address = CaseImportText.ParseAddress(addressText);
                    // A structured address is kept only when its street occurs in the source. The
                    // person then refers to the draft's address entry by its key and is marked as
                    // a household member.
                    if (address.Structured is not null && InSource(address.Structured.Street))
                    {
                        person.AddressKey = draft.AddOrFindAddress(address.Structured).Key;
                        person.IsHouseholdMember = true;
                    }
                    else if (address.HasValue)
                    {
                        // An address that is unstructured or whose street is not in the source is
                        // kept as raw text with a warning, and it is not counted as discarded.
                        person.RawAddress = address.Raw;
                        draft.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.AiAddressUnverified, address.Raw, person.Key));
                    }
                }
                // Phone numbers not found in the source are dropped without counting. The e-mail
                // addresses below are not checked against the source.
                foreach (var number in CaseImportText.ParsePhones(Str(item, "phone")).Where(InSource))
                    person.Phones.Add(new CaseImportPhoneDraft { Label = PhoneLabel.Private, Number = number });
                foreach (var mail in CaseImportText.ParseEmails(Str(item, "email")))
                    person.Emails.Add(new CaseImportEmailDraft { Label = EmailLabel.Private, Address = mail });
                draft.Persons.Add(person);
            }
        }

        return (draft, discarded);
    }

    /// <summary>
    /// Only JSON strings that CaseImportText.Clean keeps are returned; numbers, null and other
    /// kinds give null.
    /// </summary>
    private static string? Str(JsonElement element, string name) =>
        element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            && CaseImportText.Clean(value.GetString()) is { } text
            ? text
            : null;
}
