/*
 * Produces a one-page A4 PDF consent form with interactive AcroForm fields, and supplies the
 * default mapping from its field names to data paths. Create first draws the static labels, the
 * wrapped paragraph and the signature boxes through XGraphics. It then places the form widgets
 * through FormBuilder, using the same top-down coordinates. The field-name constants are shared by
 * the mapping rows, FieldNames, some visible labels and the widgets, so each name appears
 * identically in all of them. FormBuilder must exist before any widget is added, because its
 * constructor creates the /AcroForm dictionary and the /Fields array that every widget is appended
 * to.
 */
using System.Globalization;
using System.Text;
using GalneRen.Core.Domain.Export;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace GalneRen.Infrastructure.Export.Rendering;

public static class SampleFormTemplateGenerator
{
    public const string TemplateName = "Schweigepflichtsentbindung (Beispiel)";
    public const string FileName = "schweigepflichtsentbindung-beispiel.pdf";
    public const string DocumentTypeId = "consent";
    public const string TemplateVersion = "1.0";
    public const string FieldProvider = "Traeger";
    public const string FieldProviderAddress = "TraegerAnschrift";
    public const string FieldCaseReference = "Aktenzeichen";
    public const string FieldCaseAlias = "Fallbezeichnung";
    public const string FieldWorker = "Fachkraft";
    public const string FieldDate = "Datum";
    public const string FieldPeriodFrom = "ZeitraumVon";
    public const string FieldPeriodTo = "ZeitraumBis";
    public const string FieldConsentGranted = "EinwilligungErteilt";
    public const string FieldConsentRevoked = "EinwilligungWiderrufen";
    public const string FieldScope = "UmfangDerEntbindung";
    public const string FieldSignaturePractitioner = "UnterschriftFachkraft";
    public const string FieldSignaturePractitionerName = "UnterschriftFachkraftName";
    public const string FieldSignaturePractitionerDate = "UnterschriftFachkraftDatum";
    public const string FieldSignatureGuardian1 = "UnterschriftSorgeberechtigt1";
    public const string FieldSignatureGuardian1Name = "UnterschriftSorgeberechtigt1Name";
    public const string FieldSignatureGuardian1Date = "UnterschriftSorgeberechtigt1Datum";
    public const string FieldSignatureGuardian2 = "UnterschriftSorgeberechtigt2";
    public const string FieldSignatureGuardian2Name = "UnterschriftSorgeberechtigt2Name";
    public const string FieldSignatureGuardian2Date = "UnterschriftSorgeberechtigt2Datum";

    /// <summary>
    /// Row order fixes the order of FieldNames and of the fields in every mapping DefaultMapping
    /// returns. The revoked checkbox row carries a null path.
    /// </summary>
    private static readonly (string Field, string Path, PdfFormFieldKind Kind)[] DefaultMappingRows =
    [
        (FieldProvider, "Provider.Name", PdfFormFieldKind.Text),
        (FieldProviderAddress, "Provider.Address", PdfFormFieldKind.Text),
        (FieldCaseReference, "Case.Reference", PdfFormFieldKind.Text),
        (FieldCaseAlias, "Case.Alias", PdfFormFieldKind.Text),
        (FieldWorker, "Worker.Name", PdfFormFieldKind.Text),
        (FieldDate, "Report.Date", PdfFormFieldKind.Text),
        (FieldPeriodFrom, "Report.PeriodFrom", PdfFormFieldKind.Text),
        (FieldPeriodTo, "Report.PeriodTo", PdfFormFieldKind.Text),
        (FieldConsentGranted, "Const.Checked", PdfFormFieldKind.CheckBox),
        (FieldConsentRevoked, null, PdfFormFieldKind.CheckBox),
        (FieldScope, "Content", PdfFormFieldKind.Text),
        (FieldSignaturePractitioner, "Signature.Practitioner", PdfFormFieldKind.Signature),
        (FieldSignaturePractitionerName, "Signature.PractitionerName", PdfFormFieldKind.Text),
        (FieldSignaturePractitionerDate, "Signature.PractitionerDate", PdfFormFieldKind.Text),
        (FieldSignatureGuardian1, "Signature.Guardian1", PdfFormFieldKind.Signature),
        (FieldSignatureGuardian1Name, "Signature.Guardian1Name", PdfFormFieldKind.Text),
        (FieldSignatureGuardian1Date, "Signature.Guardian1Date", PdfFormFieldKind.Text),
        (FieldSignatureGuardian2, "Signature.Guardian2", PdfFormFieldKind.Signature),
        (FieldSignatureGuardian2Name, "Signature.Guardian2Name", PdfFormFieldKind.Text),
        (FieldSignatureGuardian2Date, "Signature.Guardian2Date", PdfFormFieldKind.Text)
    ];

    /// <summary>
    /// Returns a new mapping on each call, so callers can change it without affecting other calls;
    /// flatten is copied into FlattenAfterFill.
    /// </summary>
    public static PdfFormMapping DefaultMapping(bool flatten = true)
    {
        var mapping = new PdfFormMapping { FlattenAfterFill = flatten };
        foreach (var row in DefaultMappingRows)
        {
            mapping.Fields.Add(new PdfFormFieldMapping(row.Field, row.Path, row.Kind));
        }

        return mapping;
    }

    /// <summary>
    /// Margin plus ContentWidth gives 56 + 483 = 539, the right end that Rule draws to, which
    /// leaves 56 pt on the right of an A4 page about 595 pt wide.
    /// </summary>
    private const double Margin = 56;
    private const double ContentWidth = 483;
    /// <summary>
    /// Bit 13 of a text field's /Ff flags is the PDF Multiline flag: 1 &lt;&lt; 12 = 4096.
    /// </summary>
    private const int MultilineFlag = 1 << 12;
    public static IReadOnlyList<string> FieldNames { get; } = DefaultMappingRows.Select(r => r.Field).ToList();

    public static byte[] Create()
    {
        // Registers the font resolver before any XFont is created, so that
        // OpenSansFontResolver.FamilyName can be resolved.
        OpenSansFontResolver.EnsureRegistered();
        var document = new PdfDocument { Info = { Title = TemplateName } };
        var page = document.AddPage();
        page.Size = PageSize.A4;
        // Built before drawing begins, so the catalog already holds /AcroForm when the widgets are
        // added after the graphics block.
        var form = new FormBuilder(document, page);
        using (var gfx = XGraphics.FromPdfPage(page))
        {
            var title = new XFont(OpenSansFontResolver.FamilyName, 17, XFontStyleEx.Bold);
            var section = new XFont(OpenSansFontResolver.FamilyName, 10.5, XFontStyleEx.Bold);
            var label = new XFont(OpenSansFontResolver.FamilyName, 8);
            var body = new XFont(OpenSansFontResolver.FamilyName, 9.5);
            // The vertical values are text baselines measured from the top of the page, because
            // Text aligns with BaseLineLeft.
            Text(gfx, "Schweigepflichtsentbindung", title, Margin, 46);
            Text(gfx, "Entbindung von der Schweigepflicht nach § 203 StGB / § 65 SGB VIII", body, Margin, 70);
            Rule(gfx, 86);

            Text(gfx, "Träger / Einrichtung", label, Margin, 100);
            Text(gfx, "Anschrift", label, Margin, 142);
            // The field-name constants double as printed labels here, so the visible captions
            // match the field names exactly.
            Text(gfx, FieldCaseReference, label, Margin, 196);
            Text(gfx, FieldCaseAlias, label, 306, 196);
            Text(gfx, FieldWorker, label, Margin, 244);
            Text(gfx, FieldDate, label, 306, 244);
            Text(gfx, "Die Entbindung gilt für den Zeitraum vom", label, Margin, 292);
            Text(gfx, "bis", label, 246, 292);

            Paragraph(gfx, body, "Hiermit entbinde ich die oben genannte Fachkraft des Trägers gegenüber den am Hilfeprozess beteiligten Stellen von der Schweigepflicht nach § 203 StGB. Die Entbindung gilt ausschließlich für den oben bezeichneten Zeitraum und für den unten beschriebenen Umfang. Sie erfolgt freiwillig und kann jederzeit ohne Angabe von Gründen mit Wirkung für die Zukunft widerrufen werden. Mir ist bekannt, dass mir aus einer Verweigerung oder einem Widerruf keine Nachteile entstehen.", Margin, 344, ContentWidth);
            Text(gfx, "Einwilligung erteilt", body, 78, 424);
            Text(gfx, "Einwilligung widerrufen", body, 78, 448);
            Text(gfx, "Umfang der Entbindung / Bemerkungen", section, Margin, 482);
            Text(gfx, "Unterschriften", section, Margin, 606);
            Text(gfx, FieldWorker, label, Margin, 628);
            Text(gfx, "Sorgeberechtigte:r 1", label, Margin, 690);
            Text(gfx, "Sorgeberechtigte:r 2", label, Margin, 752);
            Text(gfx, "Name in Druckbuchstaben", label, 260, 628);
            Text(gfx, FieldDate, label, 446, 628);
            Text(gfx, "Name in Druckbuchstaben", label, 260, 690);
            Text(gfx, FieldDate, label, 446, 690);
            Text(gfx, "Name in Druckbuchstaben", label, 260, 752);
            Text(gfx, FieldDate, label, 446, 752);
            // These boxes share the signature widgets' position and size (Margin, top, 190 × 44),
            // so each widget sits exactly over its drawn frame.
            SignatureArea(gfx, 634);
            SignatureArea(gfx, 696);
            SignatureArea(gfx, 758);
        }

        // Each field's top lies 6 pt below its label baseline; for example, the label at 100 gives
        // a field at 106, and the label at 628 gives name and date fields at 646.
        form.Text(FieldProvider, Margin, 106, ContentWidth, 20);
        form.Text(FieldProviderAddress, Margin, 148, ContentWidth, 36, multiline: true);
        form.Text(FieldCaseReference, Margin, 202, 230, 20);
        form.Text(FieldCaseAlias, 306, 202, 233, 20);
        form.Text(FieldWorker, Margin, 250, 230, 20);
        form.Text(FieldDate, 306, 250, 120, 20);
        form.Text(FieldPeriodFrom, 76, 298, 140, 20);
        form.Text(FieldPeriodTo, 271, 298, 140, 20);
        // The 13 pt boxes run from 414 to 427 and from 438 to 451, beside the captions drawn at x
        // 78 on baselines 424 and 448.
        form.CheckBox(FieldConsentGranted, Margin, 414, 13);
        form.CheckBox(FieldConsentRevoked, Margin, 438, 13);
        form.Text(FieldScope, Margin, 492, ContentWidth, 100, multiline: true);
        form.Signature(FieldSignaturePractitioner, Margin, 634, 190, 44);
        form.Text(FieldSignaturePractitionerName, 260, 646, 170, 20);
        form.Text(FieldSignaturePractitionerDate, 446, 646, 93, 20);
        form.Signature(FieldSignatureGuardian1, Margin, 696, 190, 44);
        form.Text(FieldSignatureGuardian1Name, 260, 708, 170, 20);
        form.Text(FieldSignatureGuardian1Date, 446, 708, 93, 20);
        form.Signature(FieldSignatureGuardian2, Margin, 758, 190, 44);
        form.Text(FieldSignatureGuardian2Name, 260, 770, 170, 20);
        form.Text(FieldSignatureGuardian2Date, 446, 770, 93, 20);
        using var stream = new MemoryStream();
        // The false argument leaves the memory stream open, and the saved bytes are returned from
        // it.
        document.Save(stream, false);
        return stream.ToArray();
    }

    /// <summary>
    /// Writes form fields as raw PDF dictionaries directly into the document's object table,
    /// instead of through a higher-level form API.
    /// </summary>
    private sealed class FormBuilder
    {
        private readonly PdfDocument _document;
        private readonly PdfPage _page;
        private readonly PdfArray _fields;

        public FormBuilder(PdfDocument document, PdfPage page)
        {
            _document = document;
            _page = page;
            var acroForm = new PdfDictionary(document);
            document.Internals.AddObject(acroForm);
            _fields = new PdfArray(document);
            acroForm.Elements["/Fields"] = _fields;
            // The default appearance string selects the /Helv resource at 9 pt in black;
            // /NeedAppearances asks viewers to generate the look of fields that have no /AP
            // stream, which covers the text and signature fields.
            acroForm.Elements["/DA"] = new PdfString("/Helv 9 Tf 0 g");
            acroForm.Elements["/NeedAppearances"] = new PdfBoolean(true);
            // Helvetica is one of the standard Type1 fonts, so it is referenced by name with
            // WinAnsiEncoding and not embedded; the /Helv key in /DR is what the /DA strings refer
            // to.
            var font = new PdfDictionary(document);
            font.Elements["/Type"] = new PdfName("/Font");
            font.Elements["/Subtype"] = new PdfName("/Type1");
            font.Elements["/BaseFont"] = new PdfName("/Helvetica");
            font.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
            document.Internals.AddObject(font);
            var fonts = new PdfDictionary(document);
            fonts.Elements["/Helv"] = font.Reference;
            var resources = new PdfDictionary(document);
            resources.Elements["/Font"] = fonts;
            acroForm.Elements["/DR"] = resources;
            ((PdfDictionary)document.Internals.Catalog).Elements["/AcroForm"] = acroForm.Reference;
        }

        public void Text(string name, double x, double top, double width, double height, bool multiline = false)
        {
            var field = Widget(name, "/Tx", x, top, width, height, multiline ? MultilineFlag : 0);
            field.Elements["/MK"] = Border();
            field.Elements["/BS"] = BorderStyle();
        }
        /// <summary>
        /// Creates an empty /Sig field with the same gray border and underline style as the text
        /// fields.
        /// </summary>
        public void Signature(string name, double x, double top, double width, double height)
        {
            var field = Widget(name, "/Sig", x, top, width, height, flags: 0);
            field.Elements["/MK"] = Border();
            field.Elements["/BS"] = BorderStyle();
        }
        /// <summary>
        /// Size 13 yields an "on" state that strokes the square 0.5 0.5 12 12 and fills an inner
        /// square 2.5 2.5 8 8, and an "off" state with the outline only. /Yes is the on-state name,
        /// and both /AS and /V begin as /Off, so the box starts unchecked.
        /// </summary>
        public void CheckBox(string name, double x, double top, double size)
        {
            var field = Widget(name, "/Btn", x, top, size, size, flags: 0);
            var on = State("0 G 0.5 0.5 " + Num(size - 1) + " " + Num(size - 1) + " re S 0 g 2.5 2.5 " + Num(size - 5) + " " + Num(size - 5) + " re f", size);
            var off = State("0 G 0.5 0.5 " + Num(size - 1) + " " + Num(size - 1) + " re S", size);
            var states = new PdfDictionary(_document);
            states.Elements["/Yes"] = on;
            states.Elements["/Off"] = off;
            var appearance = new PdfDictionary(_document);
            appearance.Elements["/N"] = states;
            field.Elements["/AP"] = appearance;
            field.Elements["/AS"] = new PdfName("/Off");
            field.Elements["/V"] = new PdfName("/Off");
        }

        /// <summary>
        /// Wraps a content stream in a form XObject whose /BBox runs from 0,0 to size,size,
        /// matching the widget rectangle.
        /// </summary>
        private PdfReference State(string content, double size)
        {
            var state = new PdfDictionary(_document);
            state.Elements["/Type"] = new PdfName("/XObject");
            state.Elements["/Subtype"] = new PdfName("/Form");
            state.Elements["/BBox"] = new PdfRectangle(new XRect(0, 0, size, size));
            state.CreateStream(Encoding.ASCII.GetBytes(content));
            _document.Internals.AddObject(state);
            return state.Reference;
        }

        /// <summary>
        /// Uses a single dictionary as both the field and its widget annotation, so it is added to
        /// the AcroForm /Fields and to the page's annotations. /F 4 is the Print flag, so the field
        /// also appears when printed.
        /// </summary>
        private PdfDictionary Widget(string name, string type, double x, double top, double width, double height, int flags)
        {
            var field = new PdfDictionary(_document);
            field.Elements["/Type"] = new PdfName("/Annot");
            field.Elements["/Subtype"] = new PdfName("/Widget");
            field.Elements["/FT"] = new PdfName(type);
            field.Elements["/T"] = new PdfString(name);
            field.Elements["/Ff"] = new PdfInteger(flags);
            field.Elements["/F"] = new PdfInteger(4);
            field.Elements["/DA"] = new PdfString("/Helv 9 Tf 0 g");
            // PDF rectangles are measured from the bottom of the page, so the top-down value is
            // flipped: on an A4 page 841.89 pt high, a field with top 106 and height 20 gets y =
            // 841.89 − 106 − 20 = 715.89.
            field.Elements["/Rect"] = new PdfRectangle(new XRect(x, _page.Height.Point - top - height, width, height));
            field.Elements["/P"] = _page.Reference;
            _document.Internals.AddObject(field);
            _fields.Elements.Add(field.Reference);
            _page.Annotations.Elements.Add(field.Reference);
            return field;
        }

        /// <summary>
        /// The 0.45 gray border color matches the gray of the pen in SignatureArea.
        /// </summary>
        private PdfDictionary Border()
        {
            var color = new PdfDictionary(_document);
            var gray = new PdfArray(_document);
            gray.Elements.Add(new PdfReal(0.45));
            gray.Elements.Add(new PdfReal(0.45));
            gray.Elements.Add(new PdfReal(0.45));
            color.Elements["/BC"] = gray;
            return color;
        }

        /// <summary>
        /// A border 0.6 pt wide with style /U draws only an underline, and the 0.6 width matches
        /// the drawn signature frames.
        /// </summary>
        private PdfDictionary BorderStyle() => new(_document)
        {
            Elements = { ["/W"] = new PdfReal(0.6), ["/S"] = new PdfName("/U") }
        };

        /// <summary>
        /// Uses the invariant culture so the decimal separator is always a dot, as PDF content
        /// syntax requires; up to two decimals are kept, so 12 becomes "12" and 12.5 becomes
        /// "12.5".
        /// </summary>
        private static string Num(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The top argument is the baseline, not the upper edge of the text.
    /// </summary>
    private static void Text(XGraphics gfx, string text, XFont font, double x, double top) => gfx.DrawString(text, font, XBrushes.Black, new XPoint(x, top), XStringFormats.BaseLineLeft);
    private static void SignatureArea(XGraphics gfx, double top) => gfx.DrawRectangle(new XPen(XColor.FromGrayScale(0.45), 0.6), Margin, top, 190, 44);
    private static void Rule(XGraphics gfx, double top) => gfx.DrawLine(new XPen(XColors.Black, 0.8), Margin, top, 539, top);

    /// <summary>
    /// Wraps text greedily into lines of at most width points and draws each line as soon as the
    /// next word would overflow. Lines advance by font.GetHeight(), starting with the first
    /// baseline at top.
    /// </summary>
    private static void Paragraph(XGraphics gfx, XFont font, string text, double x, double top, double width)
    {
        var y = top;
        var line = new StringBuilder();
        // Runs of spaces are collapsed because empty entries are dropped.
        foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            var candidate = line.Length == 0 ? word : line + " " + word;
            // A word that starts an empty line is always accepted, so a single word wider than
            // width is drawn on its own line and not looped on.
            if (line.Length > 0 && gfx.MeasureString(candidate, font).Width > width)
            {
                Text(gfx, line.ToString(), font, x, y);
                y += font.GetHeight();
                line.Clear();
                line.Append(word);
            }
            else
            {
                line.Clear();
                line.Append(candidate);
            }
        }
        // Draws the last, still-pending line; text that is empty or only spaces draws nothing.
        if (line.Length > 0) Text(gfx, line.ToString(), font, x, y);
    }
}
