using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.CaseImport;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <inheritdoc cref="CaseImportPersonDraft"/>
/// <remarks>Anzeige- und Bearbeitungssicht: <see cref="CaseImportPersonDraft"/> ist ein reines
/// Daten-Objekt ohne Benachrichtigungen; die Auswahl- und Optionszustände liegen hier und werden
/// vor dem abschließenden Anlegen vollständig zurück-geschrieben (<see cref="ApplyTo"/>).</remarks>
public sealed partial class CaseImportPersonRow : ObservableObject
{
	/// <summary>Stellt den Entwurf zur Bearbeitung in der Oberfläche bereit.</summary>
	public CaseImportPersonRow(CaseImportPersonDraft draft, string addressText)
	{
		this.Draft = draft;
		this._displayName = draft.DisplayName;
		this._include = draft.Include;
		this._hasBirthDate = draft.BirthDate.HasValue;
		// Midnight with a zero offset, so that ApplyTo and the picker get the same calendar date
		// back from DateTime.
		this._birthDate = draft.BirthDate is { } birthDate
			? new DateTimeOffset(birthDate.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero)
			: null;
		// A role missing from RoleChoices selects the first choice.
		this._roleIndex = PersonEditorViewModel.RoleChoices.ToList().IndexOf(draft.Role);
		if (this._roleIndex < 0)
		{
			this._roleIndex = 0;
		}
		// The picker index is taken as the numeric enum value.
		this._lineageIndex = (int)draft.Lineage;
		this.RoleOptions = PersonEditorViewModel.RoleChoices
			.Select(r => DomainLabels.Role(r))
			.ToArray();
		this.LineageOptions = DomainLabels.Lineages;
		// No address yields an empty string, which makes HasAddress false.
		this.AddressText = addressText;
		// Built once from the draft, because these fields are shown but not edited here.
		this.Details = BuildDetails(draft);
		this.IsFromAi = draft.Origin == CaseImportOrigin.Ai;
	}

	/// <summary>Der zugehörige Entwurf.</summary>
	public CaseImportPersonDraft Draft { get; }

	/// <summary>Auswahlliste der Rollen.</summary>
	public string[] RoleOptions { get; }
	/// <summary>Auswahl der Herkunftsseite.</summary>
	public string[] LineageOptions { get; }
	/// <summary>Formatierte zusammengeführte Anschrift (leer falls keine Anschrift enthalten ist).</summary>
	public string AddressText { get; }
	/// <summary>Ob die Person überhaupt eine Anschrift hat.</summary>
	public bool HasAddress => this.AddressText.Length > 0;
	/// <summary>Sonstige Felder, durch „·“ getrennt (leer falls keine vorhanden).</summary>
	public string Details { get; }
	/// <summary>Ob Sonstige-Felder vorhanden sind.</summary>
	public bool HasDetails => this.Details.Length > 0;
	/// <summary>Ob der Eintrag auf einer KI-Antwort beruht.</summary>
	public bool IsFromAi { get; }

	/// <summary>Ob der Eintrag übernommen wird.</summary>
	[ObservableProperty]
	private bool _include;

	/// <summary>Bearbeitbarer Anzeigename.</summary>
	[ObservableProperty]
	private string _displayName;

	/// <summary>Ob ein Geburtsdatum erfasst ist.</summary>
	[ObservableProperty]
	private bool _hasBirthDate;

	/// <summary>Geburtsdatum für die Datumsauswahl.</summary>
	[ObservableProperty]
	private DateTimeOffset? _birthDate;

	/// <summary>Gewählte Rolle.</summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(ShowLineage))]
	[NotifyPropertyChangedFor(nameof(RoleLabel))]
	private int _roleIndex;

	/// <summary>Die aktuell gewählte Rolle.</summary>
	public GalneRen.Core.Domain.ParticipantRole Role
		=> PersonEditorViewModel.RoleChoices[Math.Clamp(this.RoleIndex, 0, PersonEditorViewModel.RoleChoices.Count - 1)];

	/// <summary>Ob die Herkunftsseite wählbar ist (nur bei Familienangehörigen).</summary>
	public bool ShowLineage => PersonRoles.SupportsLineage(this.Role);
	/// <summary>Rollenlabel wie im Personeneditor.</summary>
	public string RoleLabel => DomainLabels.Role(this.Role, this.ShowLineage ? (GalneRen.Core.Domain.FamilyLineage)this.LineageIndex : GalneRen.Core.Domain.FamilyLineage.Unspecified);
	/// <summary>Herkunftsseite.</summary>
	[ObservableProperty]
	private int _lineageIndex;

	/// <summary>
	/// RoleLabel also depends on the lineage, and the attributes on _roleIndex cover only role
	/// changes.
	/// </summary>
	partial void OnLineageIndexChanged(int value) => this.OnPropertyChanged(nameof(RoleLabel));

	private static string BuildDetails(CaseImportPersonDraft d)
	{
		List<string> parts = [];
		if (d.Gender != GalneRen.Core.Domain.PersonGender.Unspecified)
		{
			parts.Add(PersonRoles.GenderLabel(d.Gender));
		}
		if (!string.IsNullOrWhiteSpace(d.BirthPlace))
		{
			parts.Add(d.BirthPlace.Trim());
		}
		if (d.DeathDate is { } death)
		{
			// The death date is inserted as dd.MM.yyyy into the localized template.
			parts.Add(string.Format(Localizer.T("Persons_DeathDate"), death.ToString("dd.MM.yyyy")));
		}
		if (!string.IsNullOrWhiteSpace(d.Nationality))
		{
			parts.Add(d.Nationality.Trim());
		}
		if (d.MaritalStatus != GalneRen.Core.Domain.MaritalStatus.Unknown)
		{
			parts.Add(PersonRoles.MaritalStatusLabel(d.MaritalStatus));
		}
		if (!string.IsNullOrWhiteSpace(d.HealthInsurance))
		{
			parts.Add(d.HealthInsurance.Trim());
		}
		if (!string.IsNullOrWhiteSpace(d.ChildBenefitNumber))
		{
			parts.Add(d.ChildBenefitNumber.Trim());
		}
		if (!string.IsNullOrWhiteSpace(d.Organization))
		{
			parts.Add(d.Organization.Trim());
		}
		// Phones and e-mails with blank entries are skipped, so they add no empty separators.
		foreach (CaseImportPhoneDraft phone in d.Phones.Where(p => !string.IsNullOrWhiteSpace(p.Number)))
		{
			parts.Add(DomainLabels.PhoneLabelText(phone.Label) + ": " + phone.Number);
		}
		foreach (CaseImportEmailDraft email in d.Emails.Where(e => !string.IsNullOrWhiteSpace(e.Address)))
		{
			parts.Add(email.Address);
		}
		// No parts give an empty string, so HasDetails is false.
		return string.Join(" · ", parts);
	}

	/// <summary>Schreibt die Auswahl in den Entwurf zurück — ein geändertes Namensfeld wird
	/// neu in Vor-/Nachname aufgeteilt.</summary>
	public void ApplyTo(DateOnly today)
	{
		// Include is copied back on every call, whether or not anything else changed.
		this.Draft.Include = this.Include;
		string name = this.DisplayName?.Trim() ?? string.Empty;
		// Given and family names are split again only when the trimmed text differs ordinally from
		// the draft. An unchanged name keeps the imported split, and an unparsable one sets both
		// to null.
		if (!string.Equals(name, this.Draft.DisplayName, StringComparison.Ordinal))
		{
			CaseImportParsedName? parsed = CaseImportText.ParseNames(name).FirstOrDefault();
			this.Draft.DisplayName = name;
			this.Draft.GivenName = parsed?.GivenName;
			this.Draft.FamilyName = parsed?.FamilyName;
		}
		this.Draft.Role = this.Role;
		// IsChild is only ever set here and never cleared, so choosing another role keeps an
		// earlier true value.
		if (this.Role == GalneRen.Core.Domain.ParticipantRole.Child)
		{
			this.Draft.IsChild = true;
		}
		// Lineage is kept only for roles that support it, otherwise unspecified. The index is cast to the
		// enum and clamped to the listed options.
		this.Draft.Lineage = this.ShowLineage
			? (GalneRen.Core.Domain.FamilyLineage)Math.Clamp(this.LineageIndex, 0, this.LineageOptions.Length - 1)
			: GalneRen.Core.Domain.FamilyLineage.Unspecified;
		// A birth date is written back only while HasBirthDate is set, and a date after today
		// becomes null. The offset is ignored, so a picker value of 2015-03-07T00:00+00:00 yields
		// 2015-03-07.
		this.Draft.BirthDate = this.HasBirthDate && this.BirthDate is { } dto
			? DateOnly.FromDateTime(dto.DateTime) is var d && d <= today ? d : null
			: null;
	}
}

/// <summary>Eine ermittelte Daten-Rückfrage in der Import-Kontrolle: die unveränderlichen
/// Angaben (<see cref="Question"/>) plus die änderbare Sicht für die Oberfläche.</summary>
public sealed partial class CaseImportQuestionRow : ObservableObject
{
	/// <summary>Stellt die Rückfrage zur Bearbeitung in der Oberfläche bereit.</summary>
	public CaseImportQuestionRow(CaseImportQuestion question)
	{
		this.Question = question;
		// Values and labels come from the same sequence, so one index addresses both. Null Choices
		// gives empty arrays and leaves Value null for choice questions.
		this.ChoiceValues = question.Choices?.Select(c => c.Value).ToArray() ?? [];
		this.ChoiceLabels = question.Choices?.Select(c => c.Label).ToArray() ?? [];
		// Vorbelegung nach Art
		this._answer = question.Kind is CaseImportQuestionKind.Text or CaseImportQuestionKind.Address
			? question.SuggestedValue ?? string.Empty
			: string.Empty;
		// A suggestion that is not among the choice values, or no suggestion, leaves the index at
		// -1, so nothing is selected.
		this._choiceIndex = question.SuggestedValue is { } sv ? Array.IndexOf(this.ChoiceValues, sv) : -1;
		// Only an exact invariant yyyy-MM-dd suggestion preselects a date. It is built at midnight
		// with a zero offset, so Value returns the same text.
		this._date = question.Kind == CaseImportQuestionKind.Date
			&& DateOnly.TryParseExact(question.SuggestedValue, "yyyy-MM-dd",
				System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None,
				out DateOnly d)
			? new DateTimeOffset(d.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero)
			: null;
	}

	/// <summary>Die zugrunde liegende Rückfrage.</summary>
	public CaseImportQuestion Question { get; }
	/// <summary>Maschinenbezeichner.</summary>
	public string FieldId => this.Question.FieldId;
	/// <summary>Fragetext.</summary>
	public string Prompt => this.Question.Prompt;
	/// <summary>Pflichtantwort verlangt.</summary>
	public bool Required => this.Question.Required;
	/// <summary>Ob die Freitextzeile anzuzeigen ist.</summary>
	public bool IsText => this.Question.Kind is CaseImportQuestionKind.Text or CaseImportQuestionKind.Address;

	/// <summary>Ob die Datumsauswahl anzuzeigen ist.</summary>
	public bool IsDate => this.Question.Kind == CaseImportQuestionKind.Date;
	/// <summary>Ob die Auswahlliste anzuzeigen ist.</summary>
	public bool IsChoice => this.Question.Kind == CaseImportQuestionKind.Choice;
	/// <summary>Auswahllisteneinträge der vorgegebenen Antworten.</summary>
	public string[] ChoiceValues { get; }
	/// <summary>Anzeigetexte zur Auswahlliste.</summary>
	public string[] ChoiceLabels { get; }
	/// <summary>Prüfbefund, leer solange fehlerfrei.</summary>
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasError))]
	private string _error = "";
	/// <summary>Ob der Eintrag einen Prüfbefund anzeigt.</summary>
	public bool HasError => this.Error.Length > 0;

	/// <summary>Antwort als Freitext-Rohdaten.</summary>
	[ObservableProperty]
	private string _answer;
	/// <summary>Antwort als Datum (nullbar solange nichts gewählt).</summary>
	[ObservableProperty]
	private DateTimeOffset? _date;
	/// <summary>Gewählter Eintragsindex in der Auswahlliste (-1 solange nichts gewählt).</summary>
	[ObservableProperty]
	private int _choiceIndex;

	/// <summary>Die aufgelöste Antwort: Datumszeichenkette (<c>yyyy-MM-dd</c>), der vorgegebene
	/// Auswahlwert oder der getrimmte Freitext — eine leere oder fehlende Antwort ergibt
	/// <see langword="null"/>. Aufgelöst aus der Oberflächen-Sicht
	/// (<see cref="Answer"/>/<see cref="Date"/>/<see cref="ChoiceIndex"/>).</summary>
	public string? Value => this.Question.Kind switch
	{
		CaseImportQuestionKind.Date => this.Date is { } d
			? DateOnly.FromDateTime(d.DateTime).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)
			: null,
		CaseImportQuestionKind.Choice => this.ChoiceIndex >= 0 && this.ChoiceIndex < this.ChoiceValues.Length
			? this.ChoiceValues[this.ChoiceIndex]
			: null,
		_ => string.IsNullOrWhiteSpace(this.Answer) ? null : this.Answer.Trim(),
	};
}
