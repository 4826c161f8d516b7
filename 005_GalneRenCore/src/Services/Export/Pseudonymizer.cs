/*
 * Cleans an already built document model in place according to the chosen cleanup options. Person
 * names become aliases through a redactor built once from the people list. Known and
 * pattern-matched addresses, e-mails, phone numbers and dotted dates become bracketed markers.
 * Apply sends every section block through Scrub, which dispatches by block type to ScrubText.
 * Signatures get their names scrubbed and may lose their drawn image. The redactor and the address
 * list are built once per call and shared by all blocks.
 */
using System.Text.RegularExpressions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Pseudonymisiert und bereinigt das aufgebaute Dokumentmodell gemäss den
/// gewählten Bereinigungsoptionen.
/// Verarbeitet ausschliesslich das bereits gebaute Fachmodell – niemals Rohdatensätze.
/// Deterministisch und vollständig lokal.
/// </summary>
public sealed partial class Pseudonymizer : IPseudonymizationService
{
	public const string AmbiguousNameToken = "[Name entfernt]";

	public DocumentModel Apply(
		DocumentModel document,
		ExportCleanupOptions options,
		IReadOnlyList<Person> people,
		IReadOnlyList<string> addresses)
	{
		// Without any requested reduction the document comes back untouched. Otherwise its
		// sections and signatures are changed in place, and the same instance is returned.
		if (!options.AnyReduction)
		{
			return document;
		}

		// Pseudonymisierung benennt Personen. Eine einseitige Bereinigung
		// (z. B. E-Mail entfernen) darf Namenstexte nicht anfassen.
		NameRedactor? nameRedactor = options.PseudonymizeNames
			? BuildNameRedactor(people, options.PseudonymStyle)
			: null;

		// Stays empty unless addresses are removed, and ScrubText reads it only under
		// RemoveAddress.
		var addressList = options.RemoveAddress ? BuildAddressList(people, addresses) : [];

		foreach (var section in document.Sections)
		{
			// Einschätzung/Bewertung wird auf Wunsch vollständig durch einen Hinweis ersetzt.
			if (options.ExcludeAssessment && IsAssessment(section.Heading))
			{
				// The section is replaced before any scrubbing, so its original content never
				// reaches ScrubText.
				section.Blocks.Clear();
				section.Blocks.Add(new ParagraphBlock(ExportStrings.Get("Export_AssessmentRemoved"), true));
				continue;
			}

			for (var i = 0; i < section.Blocks.Count; i++)
			{
				// Scrub returns new block records rather than mutating them, so each result is
				// written back by index.
				section.Blocks[i] = Scrub(section.Blocks[i], options, nameRedactor, addressList);
			}
		}

		for (var i = 0; i < document.Signatures.Count; i++)
		{
			var sig = document.Signatures[i];
			var name = sig.Name is null ? null : ScrubText(sig.Name, options, nameRedactor, addressList);

			// Gezeichnete Unterschriften sind biometrische Verhaltensdaten: beim
			// Pseudonymisieren bleibt nur die Unterschrift der Fachkraft erhalten.
			var keepSignature = !options.PseudonymizeNames
				|| sig.Role is DocumentSignerRole.Practitioner;
			// Images survive for every signer when names are kept, and only for the Practitioner
			// role when pseudonymizing.
			var clearedFreehand = keepSignature ? sig.ImagePng : null;

			document.Signatures[i] = sig with
			{
				Name = name,
				ImagePng = clearedFreehand,
			};
		}

		// Pseudonymisierte Fassungen werden gekennzeichnet, sofern kein anderes
		// Wasserzeichen gesetzt ist.
		if (options.PseudonymizeNames && document.Watermark == WatermarkKind.None)
		{
			// An existing watermark other than None is left as it is.
			document.Watermark = WatermarkKind.Pseudonymized;
		}

		return document;
	}

	private static DocumentBlock Scrub(DocumentBlock block, ExportCleanupOptions o, NameRedactor? names, List<string> addresses)
	{
		switch (block)
		{
			case ParagraphBlock p:
				return p with { Text = ScrubText(p.Text, o, names, addresses) };

			case BulletListBlock l:
				return new BulletListBlock([.. l.Items.Select(x => ScrubText(x, o, names, addresses))]);

			case KeyValueBlock k:
				// Whole pairs are dropped by key, so with RemoveEmail a key "E-Mail" disappears
				// together with its value. Keys are never scrubbed; only the values of the
				// remaining pairs are.
				return new KeyValueBlock([.. k.Pairs
					.Where(pair => !(o.RemovePhone && IsPhoneKey(pair.Key))
						&& !(o.RemoveEmail && IsEmailKey(pair.Key))
						&& !(o.RemoveAddress && IsAddressKey(pair.Key)))
					.Select(pair => new KeyValuePair<string, string>(
						pair.Key,
						ScrubText(pair.Value, o, names, addresses)))]);

			case TableBlock t:
				// Column headers and the caption stay verbatim; only the cells are scrubbed.
				return new TableBlock(
					Columns: t.Columns,
					Rows: [.. t.Rows.Select(r => (IReadOnlyList<string>)[.. r.Select(c => ScrubText(c, o, names, addresses))])],
					Caption: t.Caption);

			// Images already flagged as anonymized fall through to the default case and are kept.
			case ImageBlock i when !i.IsAnonymized:
				// Gezeichnete Tintenbilder sind biometrische Verhaltensdaten: beim
				// Pseudonymisieren werden sie durch einen Vermerk ersetzt.
				return o.PseudonymizeNames
					? new ParagraphBlock(InkRemovedText, true)
					: block;

			default:
				return block;
		}
	}

	private static string InkRemovedText => ExportStrings.Get("Export_InkRemovedPseudonymized");

	/// <summary>
	/// Names go first, then exact known addresses, then the generic street pattern. This order lets
	/// a listed address turn into a single marker before the pattern can match part of it. Address
	/// literals are escaped and matched case-insensitively.
	/// </summary>
	private static string ScrubText(string text, ExportCleanupOptions o, NameRedactor? names, List<string> addresses)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}

		if (names is not null)
		{
			text = names.Apply(text);
		}

		if (o.RemoveAddress)
		{
			foreach (var address in addresses)
			{
				text = Regex.Replace(text, Regex.Escape(address), "[Anschrift entfernt]", RegexOptions.IgnoreCase);
			}

			// Auch ohne genaue Kopie: Adresse als "Straße, Hausnummer, PLZ Ort".
			text = StreetRegex().Replace(text, "[Anschrift entfernt]");
		}

		if (o.RemoveEmail)
		{
			text = EmailRegex().Replace(text, "[E-Mail entfernt]");
		}

		if (o.RemovePhone)
		{
			text = PhoneRegex().Replace(text, "[Telefon entfernt]");
		}

		if (o.RemoveBirthDate)
		{
			// Every dotted date with a four-digit year is replaced, whatever it refers to.
			text = BirthDateRegex().Replace(text, "[Datum entfernt]");
		}

		return text;
	}

	/// <summary>
	/// Entries are trimmed, and entries of four characters or fewer are dropped. Duplicates are
	/// removed case-insensitively, and the rest is sorted longest first. With "Hauptstr. 5" and
	/// "Hauptstr. 5, 12345 Ort", the longer entry is replaced first as a whole.
	/// </summary>
	private static List<string> BuildAddressList(IReadOnlyList<Person> people, IReadOnlyList<string> addresses)
	{
		var result = new List<string>();

		// Übergebene Adressen und Adressen aller Personen, am Ende vom längsten zum
		// kürzesten sortiert, damit kürzere Treffer längere nicht vorab zerschneiden.
		foreach (var address in addresses.Concat(people.Select(p => p.Address ?? string.Empty)))
		{
			if (!string.IsNullOrWhiteSpace(address) && address.Trim().Length > 4
				&& !result.Contains(address.Trim(), StringComparer.OrdinalIgnoreCase))
			{
				result.Add(address.Trim());
			}
		}

		return [.. result.OrderByDescending(a => a.Length)];
	}

	private static NameRedactor BuildNameRedactor(IReadOnlyList<Person> people, PseudonymStyle style)
	{
		var mapping = new List<KeyValuePair<Person, string>>();
		var index = 0;
		// People without any full name get no alias and use no index. For [unnamed, B, C], B
		// becomes "Person 1" and C becomes "Person 2".
		foreach (var person in people.Where(p => NameRedactor.FullNames(p).Any()))
		{
			index++;
			// Fixed role aliases are not unique, so two people with the Mother role both become
			// "Mutter".
			var alias = style == PseudonymStyle.Numbered
				? $"Person {index}"
				: RoleAlias(person.Role, index);

			mapping.Add(new KeyValuePair<Person, string>(person, alias));
		}

		return NameRedactor.ForPeople(mapping, AmbiguousNameToken);
	}

	private static string RoleAlias(ParticipantRole role, int i)
	{
		return role switch
		{
			ParticipantRole.Child => $"Kind {(char)('A' + (i - 1) % 26)}.",
			ParticipantRole.Mother => "Mutter",
			ParticipantRole.Father => "Vater",
			ParticipantRole.FosterCarer => "Pflegeperson",
			ParticipantRole.LegalGuardian => "Sorgeberechtigte:r",
			_ => $"Person {i}",
		};
	}

	/// <summary>
	/// Substring match, so a heading such as "Risikobewertung" also counts as an assessment.
	/// </summary>
	private static bool IsAssessment(string h) =>
		h.Contains("Einschätzung", StringComparison.OrdinalIgnoreCase) ||
		h.Contains("Bewertung", StringComparison.OrdinalIgnoreCase);

	private static bool IsPhoneKey(string k) => k.Contains("Telefon", StringComparison.OrdinalIgnoreCase) || k.StartsWith("Tel", StringComparison.OrdinalIgnoreCase);

	private static bool IsEmailKey(string k) => k.Contains("mail", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// "Ort" must match exactly, so a key like "Geburtsort" is kept.
	/// </summary>
	private static bool IsAddressKey(string k) =>
		k.Contains("Anschrift", StringComparison.OrdinalIgnoreCase)
		|| k.Contains("Adresse", StringComparison.OrdinalIgnoreCase)
		|| k.Equals("Ort", StringComparison.OrdinalIgnoreCase)
		|| k.Contains("Standort", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Matches forms like "Lindenweg 12a, 12345 Musterstadt": street word, house number, optional letter
	/// and comma, five-digit postcode, place.
	/// </summary>
	[GeneratedRegex(@"[A-Za-zäöüÄÖÜß.\-]+\s+\d+\s*[a-z]?,?\s*\d{5}\s+[A-Za-zäöüÄÖÜß.\-]+")]
	private static partial Regex StreetRegex();

	/// <summary>
	/// The match needs at least eight characters, so a five-digit postcode alone is not taken for a
	/// phone number.
	/// </summary>
	[GeneratedRegex(@"(\+?\d[\d\s/\-()]{6,}\d)")]
	private static partial Regex PhoneRegex();

	[GeneratedRegex(@"[\w.\-]+@[\w.\-]+\.\w{2,}")]
	private static partial Regex EmailRegex();

	[GeneratedRegex(@"\b\d{1,2}\.\d{1,2}\.\d{4}\b")]
	private static partial Regex BirthDateRegex();
}
