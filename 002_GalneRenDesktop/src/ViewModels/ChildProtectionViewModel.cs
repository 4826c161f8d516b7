using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Erfassungsassistent „Kindeswohlgefährdung vermutet“. Der Assistent
/// strukturiert die Erfassung und zeigt, wann eine insoweit erfahrene
/// Fachkraft (§ 8a SGB VIII) beteiligt und – falls nötig – das Jugendamt
/// informiert werden soll.
/// </summary>
public sealed partial class ChildProtectionViewModel : ViewModelBase, IEditorDialog
{
	private readonly IDataStore _store;
	private readonly IClock _clock;
	private readonly Guid _caseId;

	[ObservableProperty] private DateTimeOffset? _date;
	[ObservableProperty] private string _childrenConcerned = "";

	/// <summary>„Anzeichen/Signale“ als Auswahlliste.</summary>
	public ObservableCollection<ChildProtectionIndicatorOption> Indicators { get; }
		= new(Enum.GetValues<ChildProtectionIndicator>()
			.Select(i => new ChildProtectionIndicatorOption(i)));

	[ObservableProperty] private string _observations = "";

	/// <summary>Fachkraft-Block (§ 8a SGB VIII).</summary>
	[ObservableProperty] private bool _expertConsulted;
	[ObservableProperty] private string _expertName = "";
	[ObservableProperty] private DateTimeOffset? _expertConsultedOn;

	/// <summary>„Einschätzung der Gefährdung“ – Bezeichnungen der Skala.</summary>
	public string[] RatingOptions { get; } = Enum.GetValues<ChildProtectionRating>()
		.Select(ChildProtectionAssessment.RatingLabel).ToArray();

	[ObservableProperty] private int _ratingIndex = 1;
	[ObservableProperty] private string _ratingReason = "";
	[ObservableProperty] private bool _isAcute;

	/// <summary>
	/// The clamp keeps an out-of-range index, such as -1 with no selection, on the nearest end of
	/// the scale before the cast.
	/// </summary>
	private ChildProtectionRating Rating
		=> (ChildProtectionRating)Math.Clamp(RatingIndex, 0, RatingOptions.Length - 1);

	/// <summary>Hinweis unter der Skala (abhängig von der Einschätzung).</summary>
	[ObservableProperty] private bool _expertRecommended;
	/// <summary>Begründung nötig, wenn Eltern oder Kind nicht einbezogen wurden.</summary>
	[ObservableProperty] private bool _involvementReasonNeeded;

	/// <summary>„Einbeziehung der Personensorgeberechtigten und des Kindes“.</summary>
	[ObservableProperty] private bool _guardiansInvolved = true;
	[ObservableProperty] private bool _childInvolved = true;
	[ObservableProperty] private string _involvementNote = "";

	/// <summary>„Hilfeangebote / Maßnahmen“ und „Schutzplanung“.</summary>
	[ObservableProperty] private string _supportOffered = "";
	[ObservableProperty] private string _protectionPlan = "";

	/// <summary>Jugendamt-Block.</summary>
	[ObservableProperty] private bool _youthOfficeInformed;
	[ObservableProperty] private string _youthOfficeContact = "";
	[ObservableProperty] private DateTimeOffset? _youthOfficeInformedOn;

	/// <summary>Wiedervorlage (optional).</summary>
	[ObservableProperty] private bool _hasReviewDate = true;
	[ObservableProperty] private DateTimeOffset? _reviewDate;

	public event Action? RequestClose;

	public ChildProtectionViewModel(IDataStore store, IClock clock, Guid caseId)
	{
		_store = store;
		_clock = clock;
		_caseId = caseId;
		// The form dates start at midnight of the clock's today, so DateOnly conversion later
		// yields that same day.
		var today = new DateTimeOffset(clock.Today.ToDateTime(TimeOnly.MinValue));
		Date = today;
		ExpertConsultedOn = today;
		YouthOfficeInformedOn = today;
		// The review date defaults to 14 days ahead, matching the fallback used when the picker is
		// cleared.
		ReviewDate = today.AddDays(14);
		UpdateHints();
	}

	/// <summary>Id der zuletzt gespeicherten Unterlage.</summary>
	public Guid? SavedDocumentationId { get; private set; }

	/// <summary>Anzahl der im letzten Speichern erzeugten Aufgaben.</summary>
	public int CreatedTasks { get; private set; }

	/// <summary>Kind-Personen aus den Falldaten vorschlagen.</summary>
	public async Task LoadAsync()
	{
		var children = (await _store.GetPersonsForCaseAsync(_caseId)).Where(p => p.IsActive && PersonRoles.IsChild(p))
			.Select(p => p.DisplayName).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
		// Names are filled in only while the field is blank, so text the user already typed is
		// kept.
		if (children.Count > 0 && string.IsNullOrWhiteSpace(ChildrenConcerned))
			ChildrenConcerned = string.Join(", ", children);
	}

	private void UpdateHints()
	{
		// These flags are derived state and are recomputed together, so the hints never mix old
		// and new answers.
		IsAcute = Rating == ChildProtectionRating.AcuteRisk;
		ExpertRecommended = ChildProtectionAssessment.RequiresExpert(Rating);
		// A reason is needed as soon as either the guardians or the child were not involved.
		InvolvementReasonNeeded = !GuardiansInvolved || !ChildInvolved;
		// Eine geänderte Fassung meldet Hinweise erneut.
		_issuesAcknowledged = false;
	}

	/// <summary>
	/// Only these three changes refresh the hints and re-arm the issue warning.
	/// </summary>
	partial void OnRatingIndexChanged(int value) => UpdateHints();
	partial void OnGuardiansInvolvedChanged(bool value) => UpdateHints();
	partial void OnChildInvolvedChanged(bool value) => UpdateHints();

	/// <summary>
	/// A cleared date picker (null) falls back to the given day instead of failing.
	/// </summary>
	private static DateOnly D(DateTimeOffset? value, DateOnly fallback)
		=> value.HasValue ? DateOnly.FromDateTime(value.Value.Date) : fallback;

	/// <summary>
	/// Baut die Fachlogik-Eingabe aus dem Formular (reine Abbildung).
	/// </summary>
	public ChildProtectionInput BuildInput(string? author) => new()
	{
		Date = D(Date, _clock.Today),
		ChildrenConcerned = ChildrenConcerned,
		Indicators = Indicators.Where(i => i.IsSelected).Select(i => i.Indicator).ToList(),
		Observations = Observations,
		ExpertName = ExpertConsulted ? ExpertName : null,
		ExpertConsultedOn = ExpertConsulted ? D(ExpertConsultedOn, _clock.Today) : null,
		Rating = Rating,
		RatingReason = RatingReason,
		GuardiansInvolved = GuardiansInvolved,
		ChildInvolved = ChildInvolved,
		InvolvementNote = InvolvementNote,
		ProtectionPlan = ProtectionPlan,
		SupportOffered = SupportOffered,
		YouthOfficeInformed = YouthOfficeInformed,
		YouthOfficeInformedOn = YouthOfficeInformed ? D(YouthOfficeInformedOn, _clock.Today) : null,
		YouthOfficeContact = YouthOfficeInformed ? YouthOfficeContact : null,
		ReviewDate = HasReviewDate ? D(ReviewDate, _clock.Today.AddDays(14)) : null,
		Author = author,
	};

	/// <summary>
	/// Die bereits angezeigten Hinweise einmalig für die gerade sichtbare
	/// Fassung abhaken.
	/// </summary>
	private bool _issuesAcknowledged;

	[ObservableProperty] private string _issuesText = "";
	[ObservableProperty] private bool _hasIssues;

	[RelayCommand] private Task Save() => SaveAsync(false);

	/// <summary>
	/// Speichert die Unterlage inklusive der Nacharbeits-Aufgaben (Typ
	/// <see cref="DocumentationType.ChildProtection"/>). Liefert bei reinen
	/// Hinweisen <c>false</c>, ohne zu schließen, damit die Beraterin sie
	/// lesen kann – ein zweiter Klick oder <paramref name="force"/> speichert.
	/// </summary>
	public async Task<bool> SaveAsync(bool force)
	{
		var settings = await _store.GetSettingsAsync();
		// The author comes from settings and is used both for the assessment input and the saved
		// record.
		var input = BuildInput(settings.ProfessionalName);

		var issues = ChildProtectionAssessment.Check(input);
		// Issues block the save only once per version of the form. The second click saves, because
		// the flag set below is cleared only by UpdateHints, which runs on rating or involvement
		// changes.
		if (issues.Count > 0 && !force && !_issuesAcknowledged)
		{
			IssuesText = string.Format(Localizer.T("CP_IssuesMessageFormat"),
				string.Join("\n", issues.Select(i => "• " + Localizer.T("CP_Issue_" + i))));
			HasIssues = true;
			_issuesAcknowledged = true;
			return false;
		}

		// The case may be missing, so Title receives a null alias.
		var @case = await _store.Cases.GetAsync(_caseId);
		var doc = new Documentation
		{
			CaseId = _caseId,
			Type = DocumentationType.ChildProtection,
			Title = ChildProtectionAssessment.Title(@case?.Alias, input.Date),
			Date = input.Date,
			Author = settings.ProfessionalName,
			Status = DocumentationStatus.Finalized,
		};
		// Follow-up task dates are based on the clock's today, not on the documented date.
		var tasks = ChildProtectionAssessment.FollowUpTasks(input, _caseId, _clock.Today);
		await DocumentationBundle.Create(doc,
			ChildProtectionAssessment.Compose(input), tasks).SaveAsync(_store);

		// These values are set only after the bundle saved without throwing. On failure the dialog
		// stays open with the previous values.
		SavedDocumentationId = doc.Id;
		CreatedTasks = tasks.Count;
		DesktopEvents.RaiseDataChanged();
		// The dialog is closed only after a successful save.
		RequestClose?.Invoke();
		return true;
	}

	[RelayCommand] private void Cancel() => RequestClose?.Invoke();

	/// <summary>
	/// Notruf (110) wählen.
	/// </summary>
	[RelayCommand]
	private void CallEmergency() => DesktopFiles.OpenUrl("tel:110");
}
