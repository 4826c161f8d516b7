/*
 * Drives a four-step support dialogue: the user picks a request kind, fills a form whose visible
 * fields depend on that kind, reviews a composed draft with editable subject and body, then sees
 * the send result. CheckAsync turns the form into input, gathers context and protected terms, and
 * asks SupportRequestComposer for a draft. SendAsync revises that draft with the reviewer's edits
 * and hands it to SupportRequestSender. Step, Kind, Draft and Outcome hold the shared state, and
 * their change notifications keep derived flags such as CanGoBack and ShowFallback current.
 * Choosing a kind, composing, sending and opening mail each recheck the context's permission
 * first.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Security;
using GalneRen.Core.Support;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// The whole support dialogue: overview → guided form → review → result.
/// </summary>
public sealed partial class SupportViewModel : ObservableObject
{
    /// <summary>
    /// Languages with their own privacy page; PrivacyUrl uses "en" for any other language, and the
    /// check is ordinal, so it relies on the lowercasing done before it.
    /// </summary>
    private static readonly string[] PrivacyCultures = ["de", "en", "es", "fr"];

    private readonly IProtectedTermSource _terms;
    private readonly ISupportContextSource _context;
    private readonly SupportRequestSender _sender;
    private readonly TimeProvider _time;

    /// <summary>
    /// Every step flag and CanGoBack are re-notified on change, so bound panels switch without
    /// further code.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOverview), nameof(IsForm), nameof(IsReview), nameof(IsResult), nameof(CanGoBack))]
    private SupportStep _step;
    /// <summary>
    /// Decides which optional fields show and which labels, recipient and fallback address apply.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSecurity), nameof(ShowSteps), nameof(ShowExpected), nameof(ShowBenefit),
        nameof(FormTitle), nameof(FormHint), nameof(DescriptionLabel), nameof(StepsLabel), nameof(Recipient),
        nameof(FallbackAddress))]
    private SupportRequestKind _kind = SupportRequestKind.Bug;

    [ObservableProperty] private string _requestTitle = string.Empty;
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private string _steps = string.Empty;
    [ObservableProperty] private string _expected = string.Empty;
    [ObservableProperty] private string _benefit = string.Empty;
    [ObservableProperty] private string _replyEmail = string.Empty;

    /// <summary>
    /// Indices into Categories, Severities and Components; Pick clamps them into range, and the
    /// defaults of 1 select the second value Enum.GetValues returns.
    /// </summary>
    [ObservableProperty] private int _categoryIndex;
    [ObservableProperty] private int _severityIndex = 1;
    [ObservableProperty] private int _componentIndex = 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasMessage))]
    private string _message = string.Empty;

    /// <summary>The body as the reviewer left it after any edit; what is actually sent.</summary>
    [ObservableProperty] private string _editableBody = string.Empty;

    /// <summary>
    /// The subject as left on the review step; SendAsync passes it with EditableBody to Revise.
    /// </summary>
    [ObservableProperty] private string _editableSubject = string.Empty;
    /// <summary>
    /// Set by CheckAsync and replaced by the revised draft in SendAsync; Reference and Subject read
    /// from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Reference), nameof(Subject))]
    private SupportRequestDraft? _draft;
    /// <summary>
    /// Null until a send finishes; CheckAsync and leaving the result step reset it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSent), nameof(ShowFallback), nameof(CanGoBack))]
    private SupportSendOutcome? _outcome;

    [ObservableProperty] private string _resultText = string.Empty;
    [ObservableProperty] private bool _isBusy;

    public SupportViewModel(IProtectedTermSource terms, ISupportContextSource context,
        SupportRequestSender sender, TimeProvider? time = null)
    {
        _terms = terms;
        _context = context;
        _sender = sender;
        _time = time ?? TimeProvider.System;
        // The reply address starts as the account email, or empty when there is none.
        _replyEmail = context.AccountEmail ?? string.Empty;

        // Each list follows Enum.GetValues order, the same order Pick uses, so a selected index
        // maps back to the matching enum value.
        Categories = Enum.GetValues<SecurityReportCategory>().Select(v => Localizer.T("SecRep_Cat_" + v)).ToList();
        Severities = Enum.GetValues<SecurityReportSeverity>().Select(v => Localizer.T("SecRep_Sev_" + v)).ToList();
        Components = Enum.GetValues<SecurityReportComponent>().Select(v => Localizer.T("SecRep_Comp_" + v)).ToList();
    }

    /// <summary>The technical fields of the composed request, shown to the reviewer before sending.</summary>
    public ObservableCollection<SupportFieldRow> TechnicalFields { get; } = [];

    public IReadOnlyList<string> Categories { get; }
    public IReadOnlyList<string> Severities { get; }
    public IReadOnlyList<string> Components { get; }

    public event Action? CloseRequested;

    public bool IsOverview => Step == SupportStep.Overview;
    public bool IsForm => Step == SupportStep.Form;
    public bool IsReview => Step == SupportStep.Review;
    public bool IsResult => Step == SupportStep.Result;

    /// <summary>
    /// From the result step one can only go back after a failed send, so a sent request is not
    /// reopened for editing.
    /// </summary>
    public bool CanGoBack => Step is SupportStep.Form or SupportStep.Review || (IsResult && !IsSent);

    public bool IsSecurity => Kind == SupportRequestKind.Security;
    public bool ShowSteps => Kind is SupportRequestKind.Bug or SupportRequestKind.Security;
    public bool ShowExpected => Kind == SupportRequestKind.Bug;
    public bool ShowBenefit => Kind == SupportRequestKind.Feature;

    public string FormTitle => Localizer.T("Support_Kind_" + Kind);
    public string FormHint => Localizer.T("Support_Hint_" + Kind);
    public string DescriptionLabel => Localizer.T("Support_Description_" + Kind);
    /// <summary>
    /// Only Bug and Security show steps, so every kind other than Bug gets the security label here.
    /// </summary>
    public string StepsLabel => Localizer.T(Kind == SupportRequestKind.Bug ? "Support_StepsBug" : "Support_StepsSecurity");

    public bool HasMessage => Message.Length > 0;
    public bool IsSent => Outcome == SupportSendOutcome.Sent;
    public bool ShowFallback => Outcome is SupportSendOutcome.Rejected or SupportSendOutcome.ServerError;

    public string Reference => Draft?.Reference ?? string.Empty;

    public string Subject => Draft?.Subject ?? string.Empty;

    public string Recipient => Localizer.T(Kind == SupportRequestKind.Security
        ? "Support_RecipientSecurity" : "Support_RecipientSupport");

    public string FallbackAddress => SupportMail.AddressFor(Kind);

    /// <summary>
    /// Empty when there is no draft or support is not allowed in the current context.
    /// </summary>
    public string FallbackText => Draft is { } draft && _context.IsAllowed
        ? SupportMail.FullText(draft) : string.Empty;

    /// <summary>
    /// The link is built within SupportMail.MaxMailtoLength.
    /// </summary>
    public string MailtoUrl => Draft is { } draft && _context.IsAllowed
        ? SupportMail.MailtoUrl(draft, SupportMail.MaxMailtoLength) : string.Empty;

    public static string PrivacyUrl(string culture)
    {
        // Keeps only the language part: "de-AT" gives "de"; "pt_BR" gives "pt", which then falls
        // back to "en"; null gives an empty string and also "en".
        var lang = (culture ?? string.Empty).Split('-', '_')[0].ToLowerInvariant();
        if (!PrivacyCultures.Contains(lang, StringComparer.Ordinal)) lang = "en";
        return "https://app.example/support?culture=" + lang;
    }

    /// <summary>False, a message and a close request when support is not available in the current context.</summary>
    public bool EnsureAllowed()
    {
        // When not allowed, sets the message and raises CloseRequested before returning false.
        if (_context.IsAllowed) return true;
        Message = Localizer.T("Support_NotAvailable");
        CloseRequested?.Invoke();
        return false;
    }

    [RelayCommand] private void ChooseSecurity() => Choose(SupportRequestKind.Security);
    [RelayCommand] private void ChooseBug() => Choose(SupportRequestKind.Bug);
    [RelayCommand] private void ChooseFeature() => Choose(SupportRequestKind.Feature);
    [RelayCommand] private void ChooseContact() => Choose(SupportRequestKind.Contact);

    public void Choose(SupportRequestKind kind)
    {
        if (!EnsureAllowed()) return;
        Kind = kind;
        Message = string.Empty;
        // Fills the reply address only when the field is blank, keeping anything the user typed.
        if (ReplyEmail.Length == 0 && _context.AccountEmail is { Length: > 0 } email) ReplyEmail = email;
        Step = SupportStep.Form;
    }

    [RelayCommand]
    private void OpenPrivacy() => DesktopFiles.OpenUrl(PrivacyUrl(_context.Culture));

    [RelayCommand]
    private void Back()
    {
        Message = string.Empty;
        // Review returns to Form, Result returns to Review unless sent, and Form or Overview go to
        // Overview.
        Step = Step switch
        {
            SupportStep.Review => SupportStep.Form,
            SupportStep.Result => IsSent ? SupportStep.Result : SupportStep.Review,
            _ => SupportStep.Overview,
        };
        // Leaving the result clears the outcome so IsSent and ShowFallback reset; after a
        // successful send the step stays Result and the outcome is kept.
        if (Step != SupportStep.Result) Outcome = null;
    }

    [RelayCommand]
    public async Task CheckAsync()
    {
        // IsBusy stops overlapping runs; the finally block clears it on every exit, including
        // early returns and exceptions.
        if (IsBusy || !EnsureAllowed()) return;
        IsBusy = true;
        Message = string.Empty;
        try
        {
            // Fields hidden for the current kind are sent empty, so text typed before switching
            // kind stays out of the request; the three security values are picked for every kind.
            var input = new SupportRequestInput
            {
                Kind = Kind,
                Title = RequestTitle,
                Description = Description,
                Steps = ShowSteps ? Steps : string.Empty,
                Expected = ShowExpected ? Expected : string.Empty,
                Benefit = ShowBenefit ? Benefit : string.Empty,
                ReplyEmail = ReplyEmail,
                SecurityCategory = Pick<SecurityReportCategory>(CategoryIndex),
                SecuritySeverity = Pick<SecurityReportSeverity>(SeverityIndex),
                SecurityComponent = Pick<SecurityReportComponent>(ComponentIndex),
            };
            var context = await _context.BuildAsync();
            var protectedTerms = await _terms.GetTermsAsync();
            // The timestamp comes from the injected TimeProvider, which defaults to the system
            // clock.
            var result = SupportRequestComposer.Compose(input, context, protectedTerms, _time.GetUtcNow());
            // A rejected composition stays on the form and shows each problem as one line of the
            // message.
            if (!result.Accepted)
            {
                Message = Describe(result.Problems);
                return;
            }

            Draft = result.Draft;
            EditableSubject = result.Draft.Subject;
            EditableBody = result.Draft.Body;
            // Old rows are cleared first so fields from an earlier check do not linger; each row
            // keeps its key, a localized label and the value.
            TechnicalFields.Clear();
            foreach (var field in result.Draft.TechnicalFields)
                TechnicalFields.Add(new SupportFieldRow(field.Key, Localizer.T("Support_Field_" + field.Key), field.Value));
            Outcome = null;
            Step = SupportStep.Review;
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    public async Task SendAsync()
    {
        // Sending needs a draft from CheckAsync; without one the command does nothing.
        if (IsBusy || Draft is null || !EnsureAllowed()) return;
        IsBusy = true;
        Message = string.Empty;
        try
        {
            var protectedTerms = await _terms.GetTermsAsync();
            // The reviewer's edits are checked again against the protected terms; on rejection the
            // step, draft and edit fields stay as they were.
            var revised = SupportRequestComposer.Revise(Draft, EditableSubject, EditableBody, protectedTerms);
            if (!revised.Accepted)
            {
                Message = Describe(revised.Problems);
                return;
            }
            // The edit fields take the revised values, so the review shows exactly what was sent.
            Draft = revised.Draft;
            EditableSubject = revised.Draft.Subject;
            EditableBody = revised.Draft.Body;

            var result = await _sender.SendAsync(revised.Draft);
            Outcome = result.Outcome;
            // A sent request reports the server's reference and the draft's reply address; any
            // other outcome uses a text keyed by the outcome's name.
            ResultText = result.Outcome == SupportSendOutcome.Sent
                ? string.Format(Localizer.T("Support_Result_Sent"), result.Reference, revised.Draft.ReplyEmail)
                : Localizer.T("Support_Result_" + result.Outcome);
            Step = SupportStep.Result;
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private void OpenMail()
    {
        if (!EnsureAllowed()) return;
        // Does nothing when MailtoUrl is empty.
        if (MailtoUrl is { Length: > 0 } url) DesktopFiles.OpenSupportMail(url);
    }

    [RelayCommand]
    private void Close() => CloseRequested?.Invoke();

    private static T Pick<T>(int index) where T : struct, Enum
    {
        var values = Enum.GetValues<T>();
        // Out-of-range indices snap to the nearest end: with three values, 5 gives the third and
        // -1 the first.
        return values[Math.Clamp(index, 0, values.Length - 1)];
    }

    /// <summary>
    /// Each problem gets its own line with a localized reason, followed by its evidence in quotes
    /// when there is any.
    /// </summary>
    private static string Describe(IReadOnlyList<SupportRequestProblem> problems) =>
        string.Join(Environment.NewLine, problems.Select(p =>
            Localizer.T("Support_Err_" + p.Reason) + (p.Evidence is { Length: > 0 } ? " „" + p.Evidence + "“" : "")));
}
