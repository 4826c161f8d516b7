using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Export;

namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
/// Reads and fills AcroForm forms with PdfSharp. Two things are done beyond
/// writing the values:
///  - <c>/NeedAppearances</c> is set, so a viewer regenerates the appearance
///    of fields whose value was written without one.
///  - Optionally the result is flattened: the values are drawn onto the pages
///    and the widgets and the form itself are removed.
/// <see cref="Inspect"/> reports JavaScript, launch actions, embedded files,
/// submit-form actions and similar active content found in an upload.
/// </summary>
public static class PdfFormFiller
{
    static readonly byte[] PdfMagic = "%PDF"u8.ToArray();

    const string AcroFormKey = "/AcroForm";
    const string FieldsKey = "/Fields";
    const string KidsKey = "/Kids";
    const string FieldTypeKey = "/FT";
    const string FieldFlagsKey = "/Ff";
    const string PartialNameKey = "/T";
    const string ValueKey = "/V";
    const string AppearanceStateKey = "/AS";
    const string AppearanceKey = "/AP";
    const string OptionsKey = "/Opt";
    const string AnnotsKey = "/Annots";
    const string SubtypeKey = "/Subtype";
    const string RectKey = "/Rect";
    const string NeedAppearancesKey = "/NeedAppearances";
    const string RotateKey = "/Rotate";
    const string ParentKey = "/Parent";
    const string AdditionalActionsKey = "/AA";
    const string OpenActionKey = "/OpenAction";
    const string ActionTypeKey = "/S";
    const string NextActionKey = "/Next";
    const int MaxScanDepth = 64;

    const int RadioFlag = 1 << 15;
    const int PushButtonFlag = 1 << 16;
    const int ComboFlag = 1 << 17;
    const int MultilineFlag = 1 << 12;

    const double FlattenFontSize = 10;
    const double FlattenPadding = 2;

    static readonly string[] ActiveContentKeys =
    [
        "/JS", "/JavaScript", "/EmbeddedFile", "/EmbeddedFiles", "/Launch",
        "/SubmitForm", "/XFA", "/RichMedia",
    ];

    static readonly string[] ActiveActionNames =
    [
        "/JavaScript", "/Launch", "/EmbeddedFile", "/SubmitForm", "/ImportData", "/RichMedia",
    ];

    static readonly string[] AutomaticOnlyActionNames = ["/URI", "/GoToR", "/Movie", "/Sound"];

    // Plain /URI buttons remain importable for ordinary forms, but
    // URI-bearing automatic actions do not.
    static readonly string[] ActiveContentPatterns =
    [
        "/JavaScript", "/JS", "/EmbeddedFile", "/Launch", "/SubmitForm",
        "/ImportData", "/XFA", "/RichMedia",
    ];

    /// <summary>
    /// Compares only the first four bytes with "%PDF"; anything shorter than four bytes is
    /// rejected. Later bytes and the version that follows are not examined here.
    /// </summary>
    public static bool HasPdfMagic(ReadOnlySpan<byte> bytes) =>
        bytes.Length >= PdfMagic.Length && bytes[..PdfMagic.Length].SequenceEqual(PdfMagic);

    /// <summary>
    /// Classifies an uploaded PDF. Never throws: a file that cannot be opened
    /// is reported through <see cref="PdfFormInspection.Problem"/> so the
    /// wizard can explain it instead of surfacing an exception.
    /// </summary>
    public static PdfFormInspection Inspect(byte[] pdfBytes)
    {
        if (!HasPdfMagic(pdfBytes))
            return new PdfFormInspection(false, Array.Empty<PdfFormField>(), Array.Empty<string>(), "not_pdf");

        var active = new SortedSet<string>(StringComparer.Ordinal);
        // The raw byte scan runs before parsing, so its findings are still reported when the file
        // later fails to open and the catch blocks below return only what it found.
        ScanRaw(pdfBytes, active);

        try
        {
            // Opened for import, so the inspection reads the structure and never modifies it.
            using var document = PdfSourceReader.OpenForImport(pdfBytes);
            ScanObjects(document, active);
            var fields = ReadFields(document);
            return new PdfFormInspection(true, fields, [.. active]);
        }
        catch (UserFacingException)
        {
            // Only this exception type is reported as "password_protected". Every other failure
            // passes its own message through as the problem text.
            return new PdfFormInspection(true, Array.Empty<PdfFormField>(), [.. active], "password_protected");
        }
        catch (Exception ex)
        {
            return new PdfFormInspection(true, Array.Empty<PdfFormField>(), [.. active], ex.Message);
        }
    }

    /// <summary>
    /// Writes <paramref name="values"/> into the mapped fields.
    /// <paramref name="values"/> is keyed by placeholder token; the field side
    /// comes from <paramref name="mapping"/>.
    /// <paramref name="flatten"/> defaults to the mapping's own setting, so a
    /// caller only needs to pass it to override what the request asked for.
    /// </summary>
    public static byte[] Fill(
        byte[] pdfBytes,
        IReadOnlyDictionary<string, string> values,
        PdfFormMapping mapping,
        bool? flatten = null,
        IReadOnlyList<SignatureField>? signatures = null,
        IReadOnlyDictionary<string, string>? fieldValues = null)
    {
        OpenSansFontResolver.EnsureRegistered();
        // An explicit argument wins even when it is false, so a caller can switch off flattening
        // that the mapping asked for.
        var doFlatten = flatten ?? mapping.FlattenAfterFill;

        using var document = PdfSourceReader.OpenForModify(pdfBytes);
        // A document without an /AcroForm entry cannot be filled, so this throws instead of
        // returning the bytes unchanged.
        var acroForm = GetAcroForm(document) ?? throw new InvalidOperationException(CoreStrings.Get("Doc_NoFormFields"));

        var written = new Dictionary<string, FilledValue>(StringComparer.Ordinal);
        var hasImages = false;
        // The field list is materialised first, because filling changes dictionaries that the lazy
        // walk would otherwise read while it is still running.
        foreach (var field in TerminalFields(acroForm).ToList())
        {
            var fieldName = FullName(field);
            var entry = mapping.Find(fieldName);
            var kind = ClassifyField(field);

            // A field mapped to a signature token gets the drawn signature of
            // its slot, or nothing when that slot was never drawn.
            var isSignatureToken = entry is { IsMapped: true }
                && PdfSignaturePlaceholders.IsSignatureToken(entry.Placeholder);
            // Only the Signature part of a signature token reaches this branch. Other parts of a
            // signature token still fall through to the placeholder route below, but they never
            // take a direct value.
            if (entry is { IsMapped: true } && PdfSignaturePlaceholders.Parse(entry.Placeholder) is { Part: PdfSignaturePart.Image } token)
            {
                var image = TemplatePlaceholders.SignatureFor(signatures, token.Slot);
                var bytes = image is { HasImage: true } ? image.ImagePng : null;
                // Any existing value and appearance is cleared, so that an old signature
                // appearance cannot show through beneath the drawn image or in its place.
                ClearValue(field);
                written[fieldName] = new FilledValue(kind, string.Empty, bytes);
                // A drawn image can only reach the page through flattening, so one image forces a
                // flatten even when flattening was not requested.
                if (bytes is { Length: > 0 }) hasImages = true;
                continue;
            }

            // A full-fidelity filling names its widgets directly in
            // fieldValues; those values win over the placeholder route, which
            // only carries one value under token keys and so cannot address
            // several fields that share a token.
            string? direct = null;
            // Signature tokens never take a direct value, so a fieldValues entry can never replace
            // the drawn signature route.
            var hasDirect = !isSignatureToken
                && fieldValues is not null
                && fieldValues.TryGetValue(fieldName, out direct);
            if (hasDirect || (entry is { IsMapped: true }))
            {
                // A direct entry whose value is null counts as present and writes an empty string;
                // it does not fall back to the placeholder.
                var raw = hasDirect
                    ? direct ?? string.Empty
                    : TemplatePlaceholders.Resolve(values, entry!.Placeholder);

                // Safeguarded text is masked before it reaches the field.
                var value = TextBlockerRedaction.Mask(raw);

                // The masked value is the one written and also the one recorded for flattening, so
                // a flattened page never draws the unmasked text.
                ApplyValue(acroForm, field, fieldName, kind, value);
                written[fieldName] = new FilledValue(kind, value);
            }
        }

        // Without this a text box fills with its value but a viewer may draw
        // it empty, because appearance regeneration is what NeedAppearances
        // asks for. Harmless to viewers that ignore it.
        acroForm.Elements.SetBoolean(NeedAppearancesKey, true);

        // Values are collected after every field has been written, so unmapped fields also keep
        // their current text when the page is flattened.
        if (doFlatten || hasImages) Flatten(document, CollectFlattenValues(acroForm, written));

        using var stream = new MemoryStream();
        // The false argument passes no validation step to Save.
        document.Save(stream, false);
        return stream.ToArray();
    }

    /// <summary>Current value of every terminal field, keyed by full name.</summary>
    public static IReadOnlyDictionary<string, string> ReadValues(byte[] pdfBytes)
    {
        using var document = PdfSourceReader.OpenForImport(pdfBytes);
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        var acroForm = GetAcroForm(document);
        if (acroForm is null) return values;

        foreach (var field in TerminalFields(acroForm))
            values[FullName(field)] = ValueText(field.Elements[ValueKey]);
        return values;
    }

    public static bool HasAcroForm(byte[] pdfBytes)
    {
        using var document = PdfSourceReader.OpenForImport(pdfBytes);
        var acroForm = GetAcroForm(document);
        // A form whose field tree holds no terminal field counts as having no form.
        return acroForm is not null && TerminalFields(acroForm).Any();
    }

    // ------------------------------------------------------------------
    // Field writing

    static void ApplyValue(
        PdfDictionary acroForm,
        PdfDictionary field,
        string name,
        PdfFormFieldKind kind,
        string value)
    {
        switch (kind)
        {
            case PdfFormFieldKind.CheckBox:
                SetCheckBox(field, TemplatePlaceholders.IsTruthy(value));
                break;
            case PdfFormFieldKind.RadioGroup:
                SetRadio(field, value);
                break;
            case PdfFormFieldKind.Choice:
                // Choice values are written as a string without being checked against /Opt.
                field.Elements.SetString(ValueKey, value);
                break;
            case PdfFormFieldKind.Text:
                SetText(acroForm, field, name, value);
                break;
            case PdfFormFieldKind.Signature:
                // Signature fields are never filled with text; any value and
                // appearance they carry is cleared.
                ClearValue(field);
                break;
            default:
                field.Elements.SetString(ValueKey, value);
                break;
        }
    }

    static void ClearValue(PdfDictionary field)
    {
        field.Elements.Remove(ValueKey);
        field.Elements.Remove(AppearanceKey);
        foreach (var widget in Widgets(field))
        {
            widget.Elements.Remove(AppearanceKey);
            widget.Elements.Remove(AppearanceStateKey);
        }
    }

    static void SetText(PdfDictionary acroForm, PdfDictionary field, string name, string value)
    {
        // The raw /V is written first, so the value is kept even if the PdfSharp field model below
        // is missing or throws.
        field.Elements.SetString(ValueKey, value);

        // Where PdfSharp has parsed the form, setting the text through its
        // field model lets it rebuild the appearance stream as well.
        try
        {
            if (acroForm is PdfAcroForm parsed && parsed.Fields[name] is PdfTextField built)
                built.Text = value;
        }
        catch (Exception)
        {
            // Appearance regeneration is best effort. NeedAppearances still
            // asks the viewer to do it, so the value is never silently lost.
            field.Elements.SetString(ValueKey, value);
            // A stale appearance stream would show the old text, so it is removed and the viewer
            // is left to rebuild it from /V.
            field.Elements.Remove(AppearanceKey);
        }
    }

    static void SetCheckBox(PdfDictionary field, bool isChecked)
    {
        // "/Yes" is used only for a widget that names no on state in its /AP /N dictionary.
        string? fieldState = null;
        foreach (var widget in Widgets(field))
        {
            var state = isChecked ? OnStateName(widget) ?? "/Yes" : "/Off";
            widget.Elements.SetName(AppearanceStateKey, state);
            fieldState ??= state;
        }
        field.Elements.SetName(ValueKey, fieldState ?? (isChecked ? "/Yes" : "/Off"));
    }

    static void SetRadio(PdfDictionary field, string value)
    {
        // The match ignores a leading slash and letter case, so "/Choice1", "choice1" and
        // "Choice1" all select the same widget.
        var wanted = value.Trim().TrimStart('/');
        string? selected = null;

        foreach (var widget in Widgets(field))
        {
            var on = OnStateName(widget);
            // The selected check stops after the first match. If several widgets share an on
            // state, only the first one is turned on and the rest are set to /Off.
            var match = on is not null && selected is null && wanted.Length > 0
                && string.Equals(on.TrimStart('/'), wanted, StringComparison.OrdinalIgnoreCase);
            widget.Elements.SetName(AppearanceStateKey, match ? on! : "/Off");
            if (match) selected = on;
        }

        // When nothing matches, or the value is empty, the whole group is set to /Off.
        field.Elements.SetName(ValueKey, selected ?? "/Off");
    }

    static string? OnStateName(PdfDictionary widget)
    {
        var appearance = widget.Elements.GetDictionary(AppearanceKey);
        var states = appearance?.Elements.GetDictionary("/N");
        if (states is null) return null;
        // The first key that is not /Off is taken as the on state; any further on states are
        // ignored.
        foreach (var key in states.Elements.Keys)
            if (key != "/Off") return key;
        return null;
    }

    // ------------------------------------------------------------------
    // Flattening

    static Dictionary<string, FilledValue> CollectFlattenValues(
        PdfDictionary acroForm, Dictionary<string, FilledValue> mapped)
    {
        var all = new Dictionary<string, FilledValue>(StringComparer.Ordinal);
        foreach (var field in TerminalFields(acroForm).ToList())
        {
            var name = FullName(field);
            // Fields without a name, and repeated full names, are skipped; for a repeated name the
            // first field found decides the value.
            if (name.Length > 0 && !all.ContainsKey(name))
                all[name] = mapped.TryGetValue(name, out var given)
                    ? given
                    : new FilledValue(ClassifyField(field), ValueText(field.Elements[ValueKey]));
        }
        return all;
    }

    static void Flatten(PdfDocument document, Dictionary<string, FilledValue> values)
    {
        var font = new XFont(OpenSansFontResolver.FamilyName, FlattenFontSize);

        foreach (var rawPage in document.Pages)
        {
            // The cast is needed because only a PdfPage can give an XGraphics and its /Rotate.
            var page = (PdfPage)rawPage;
            var annots = page.Elements.GetArray(AnnotsKey);
            if (annots is null) continue;

            var kept = new List<PdfItem>();
            var images = new List<XImage>();
            // The graphics object is disposed before the annotation array is rewritten and before
            // the images are released.
            using (var gfx = XGraphics.FromPdfPage(page))
            {
                foreach (var item in annots.Elements.Items)
                {
                    var widget = AsDictionary(item);
                    // Annotations that are not widgets, such as links and comments, are kept on
                    // the page. Every widget is dropped, whether or not it had a value to draw.
                    if (widget is null || widget.Elements.GetName(SubtypeKey) != "/Widget")
                    {
                        kept.Add(item);
                        continue;
                    }

                    var field = FieldFor(widget);
                    if (field is not null && values.TryGetValue(FullName(field), out var value))
                        DrawValue(gfx, page, widget, field, value, font, images);
                }
            }

            // The images are released only once the drawing has been written.
            foreach (var image in images) image.Dispose();

            annots.Elements.Clear();
            foreach (var item in kept) annots.Elements.Add(item);
            // The /Annots entry is removed when it ends up empty, so no empty array is left
            // behind.
            if (annots.Elements.Count == 0) page.Elements.Remove(AnnotsKey);
        }

        // No widgets remain, so the form-level hooks have nothing left to drive.
        document.Internals.Catalog.Elements.Remove(AcroFormKey);
    }

    /// <summary>
    /// Draws one value into the widget's rectangle, turned against the page's
    /// <c>/Rotate</c> so that it lines up with the widget as displayed.
    /// </summary>
    static void DrawValue(
        XGraphics gfx,
        PdfPage page,
        PdfDictionary widget,
        PdfDictionary field,
        FilledValue value,
        XFont font,
        List<XImage> images)
    {
        var rect = widget.Elements.GetRectangle(RectKey);
        // /Rect corners may come in either order, so they are normalised to a bottom-left corner
        // and a positive size.
        var left = Math.Min(rect.X1, rect.X2);
        var bottom = Math.Min(rect.Y1, rect.Y2);
        var width = Math.Abs(rect.X2 - rect.X1);
        var height = Math.Abs(rect.Y2 - rect.Y1);
        // A widget of zero size, such as a hidden field, draws nothing.
        if (width <= 0 || height <= 0) return;

        var rotation = PageRotation(page);
        var swapsPageBounds = rotation is 90 or 270;

        // Move to the widget's centre in the top-down drawing frame, turn
        // against the page rotation and draw into a box whose sides follow
        // that turn.
        var displayBottom = gfx.PageSize.Height - (bottom + height);
        // At 90° or 270° the box swaps width and height: a widget 200 wide and 20 high becomes a
        // 20-wide, 200-high drawing box, so that after the turn the text runs along the widget.
        var local = new XRect(0, 0, swapsPageBounds ? height : width, swapsPageBounds ? width : height);
        var saved = gfx.Save();
        gfx.TranslateTransform(left + width / 2, displayBottom + height / 2);
        if (rotation != 0) gfx.RotateTransform(-rotation);
        gfx.TranslateTransform(-local.Width / 2, -local.Height / 2);
        DrawInBox(gfx, local, field, widget, value, font, images);
        // The graphics state is restored, so the transforms do not carry over into the next widget
        // on the same page.
        gfx.Restore(saved);
    }

    static void DrawInBox(XGraphics gfx, XRect box, PdfDictionary field, PdfDictionary widget, FilledValue value, XFont font, List<XImage> images)
    {
        // A drawn signature (PNG) draws onto the signature widget, fitted into
        // its box.
        var png = value.Image;
        // An image takes precedence over the field kind, so a signature image is drawn even on a
        // field classified as text.
        if (png is { Length: > 0 })
        {
            DrawSignatureImage(gfx, box, value.Image!, images);
            return;
        }

        switch (value.Kind)
        {
            case PdfFormFieldKind.CheckBox:
            case PdfFormFieldKind.RadioGroup:
                if (!IsTurnedOn(field, widget)) return;
                DrawCross(gfx, box);
                break;
            case PdfFormFieldKind.Signature:
                // A drawn signature is the PNG branch above; a signature slot
                // that never got one draws nothing rather than a cross.
                break;
            default:
                // Empty text draws nothing, so no blank run is produced.
                if (value.Value.Length == 0) return;
                // The inner width never falls below 1. Example: a 3-wide box less 2×2 padding
                // would be −1, so it is clamped to 1.
                var innerW = Math.Max(1, box.Width - FlattenPadding * 2);
                var line = new XRect(box.X + FlattenPadding, box.Y, innerW, box.Height);
                var lineHeight = font.GetHeight();
                if (IsMultiline(field) || value.Value.Contains('\n'))
                {
                    DrawMultiline(gfx, value.Value, font, line);
                    break;
                }
                // A single line is centred vertically. Example: in a box 20 high with a 12-high
                // line, it is drawn 4 below the top.
                DrawLine(gfx, value.Value, font, line.X, line.Y + Math.Max(0, (line.Height - lineHeight) / 2), line.Width, lineHeight);
                break;
        }
    }

    const double SignaturePadding = 1.5;

    /// <summary>
    /// Fits a drawn signature into a signature widget: inset by the padding,
    /// scaled uniformly and centred. An image that cannot be prepared or
    /// decoded draws nothing, never a throw.
    /// </summary>
    static void DrawSignatureImage(XGraphics gfx, XRect box, byte[] png, List<XImage> images)
    {
        if (!DocumentImageSource.TryPrepare(png, "form-signature", out var image))
            return;

        XImage decoded;
        try
        {
            // The stream wraps the array without copying it and is not kept; the decoded image
            // stays in the list until the page is written.
            decoded = XImage.FromStream(new MemoryStream(image.Bytes, writable: false));
        }
        catch (Exception)
        {
            return;
        }
        // The image is registered before any early return below, so it is always disposed once the
        // page is done.
        images.Add(decoded);

        var inner = new XRect(
            box.X + SignaturePadding, box.Y + SignaturePadding,
            Math.Max(1, box.Width - SignaturePadding * 2),
            Math.Max(1, box.Height - SignaturePadding * 2));
        if (decoded.PixelWidth <= 0 || decoded.PixelHeight <= 0) return;

        // The image is scaled uniformly to the tighter side. Example: a 400×100 image in a 100×50
        // box gets min(0.25, 0.5) = 0.25 and is drawn at 100×25.
        var scale = Math.Min(inner.Width / decoded.PixelWidth, inner.Height / decoded.PixelHeight);
        if (scale <= 0 || double.IsNaN(scale) || double.IsInfinity(scale)) return;

        var width = decoded.PixelWidth * scale;
        var height = decoded.PixelHeight * scale;
        gfx.DrawImage(
            decoded,
            inner.X + (inner.Width - width) / 2,
            inner.Y + (inner.Height - height) / 2,
            width,
            height);
    }

    static bool IsTurnedOn(PdfDictionary field, PdfDictionary widget)
    {
        var state = widget.Elements.GetName(AppearanceStateKey);
        // The field's /V is used only when the widget has no /AS of its own.
        if (string.IsNullOrEmpty(state)) state = field.Elements.GetName(ValueKey);
        return state is { Length: > 0 } && state != "/Off";
    }

    static int PageRotation(PdfPage page)
    {
        // /Rotate is inheritable: a page without its own entry takes the value
        // from an ancestor /Pages node.
        PdfDictionary? node = page;
        // The depth limit stops the walk on a /Parent cycle.
        for (var depth = 0; node is not null && depth++ < MaxScanDepth; node = node.Elements.GetDictionary(ParentKey))
        {
            if (node.Elements[RotateKey] is PdfInteger rotation)
            {
                // The angle is normalised into 0..359 and rounded down to a multiple of 90.
                // Example: −90 becomes 270, and 100 becomes 90.
                var value = ((rotation.Value % 360) + 360) % 360;
                return value - value % 90;
            }
        }
        return 0;
    }

    static void DrawMultiline(XGraphics gfx, string text, XFont font, XRect box)
    {
        var lineHeight = font.GetHeight();
        var y = box.Top + FlattenPadding;
        foreach (var line in Wrap(gfx, text, font, box.Width))
        {
            // Lines that would spill past the box are dropped; the 0.01 tolerance absorbs rounding
            // on a line that fits exactly.
            if (y + lineHeight > box.Bottom + 0.01) return;
            DrawLine(gfx, line, font, box.X, y, box.Width, lineHeight);
            y += lineHeight;
        }
    }

    static void DrawLine(XGraphics gfx, string line, XFont font, double x, double y, double width, double lineHeight)
    {
        // The block run here must match the mask text produced by TextBlockerRedaction exactly, or
        // masked text would be drawn as plain glyphs.
        if (!line.Contains("████", StringComparison.Ordinal))
        {
            gfx.DrawString(line, font, XBrushes.Black,
                new XRect(x, y, width, lineHeight), XStringFormats.TopLeft);
            return;
        }

        // Each masked run is drawn as a solid bar of a fixed width, so the
        // length of the hidden text does not show.
        var cursor = x;
        // Every bar has the width of "MMMM", whatever the length of the run it replaces.
        var blockWidth = gfx.MeasureString("MMMM", font).Width;
        var segments = line.Split("████", StringSplitOptions.None);
        for (var i = 0; i < segments.Length; i++)
        {
            if (segments[i].Length > 0)
            {
                gfx.DrawString(segments[i], font, XBrushes.Black,
                    new XPoint(cursor, y + font.Size),
                    XStringFormats.BaseLineLeft);
                cursor += gfx.MeasureString(segments[i], font).Width;
            }
            if (i < segments.Length - 1)
            {
                // The bar covers the middle 76% of the line height, leaving 12% above and below.
                gfx.DrawRectangle(XBrushes.Black, cursor, y + lineHeight * 0.12, blockWidth, lineHeight * 0.76);
                cursor += blockWidth;
            }
        }
    }

    static IEnumerable<string> Wrap(XGraphics gfx, string text, XFont font, double width)
    {
        foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
        {
            var current = new StringBuilder();
            foreach (var word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var candidate = current.Length == 0 ? word : current + " " + word;
                // A single word wider than the box still stands alone on its own line, never
                // split. Runs of spaces collapse to one.
                if (current.Length > 0 && gfx.MeasureString(candidate, font).Width > width)
                {
                    yield return current.ToString();
                    current.Clear();
                    current.Append(word);
                    continue;
                }
                current.Clear();
                current.Append(candidate);
            }
            // Each paragraph ends with one yield, so an empty paragraph still takes up a blank
            // line.
            yield return current.ToString();
        }
    }

    static void DrawCross(XGraphics gfx, XRect box)
    {
        var inset = Math.Min(box.Width, box.Height) * 0.2;
        var pen = new XPen(XColors.Black, 1.2);
        gfx.DrawLine(pen, box.Left + inset, box.Top + inset, box.Right - inset, box.Bottom - inset);
        gfx.DrawLine(pen, box.Left + inset, box.Bottom - inset, box.Right - inset, box.Top + inset);
    }

    static bool IsMultiline(PdfDictionary field) =>
        (InheritedInteger(field, FieldFlagsKey) & MultilineFlag) != 0;

    /// <summary>
    /// The field dictionary behind a widget: the widget itself for a merged
    /// field/widget annotation, otherwise its /Parent when that is a field.
    /// </summary>
    static PdfDictionary? FieldFor(PdfDictionary widget)
    {
        // A widget that carries /FT or /T is its own field, as in a merged field/widget
        // annotation.
        if (widget.Elements.ContainsKey(FieldTypeKey) || widget.Elements.ContainsKey(PartialNameKey))
            return widget;

        var parent = widget.Elements.GetDictionary(ParentKey);
        // A parent that has /Kids but no /FT of its own is treated as a grouping node, and the
        // widget stands for itself.
        return parent is not null
            && (!parent.Elements.ContainsKey(KidsKey) || parent.Elements.ContainsKey(FieldTypeKey))
            ? parent
            : widget;
    }

    /// <summary>A field's widgets, or itself when it is its own widget.</summary>
    static IEnumerable<PdfDictionary> Widgets(PdfDictionary field)
    {
        var kids = field.Elements.GetArray(KidsKey);
        if (kids is not null)
        {
            var any = false;
            foreach (var item in kids.Elements.Items)
            {
                var dict = AsDictionary(item);
                if (dict is null) continue;
                any = true;
                yield return dict;
            }
            // The field itself is returned only when it has no kid dictionaries, so a field whose
            // kids are all unresolvable still yields one widget.
            if (any) yield break;
        }
        yield return field;
    }

    // ------------------------------------------------------------------
    // AcroForm access. PdfSharp parses /Fields onto PdfAcroForm, but filling
    // walks the raw dictionary instead so keys PdfSharp does not model — /Opt,
    // /V on radio groups — are neither lost nor emitted in a shape we cannot
    // vouch for.

    static PdfDictionary? GetAcroForm(PdfDocument document)
    {
        var catalog = document.Internals.Catalog;
        if (!catalog.Elements.ContainsKey(AcroFormKey)) return null;

        try
        {
            // PdfSharp may throw while modelling a malformed form; the raw dictionary is used as a
            // fallback so the fields can still be walked.
            return document.AcroForm;
        }
        catch (Exception)
        {
            return catalog.Elements.GetDictionary(AcroFormKey);
        }
    }

    static IReadOnlyList<PdfFormField> ReadFields(PdfDocument document)
    {
        var acroForm = GetAcroForm(document);
        if (acroForm is null) return Array.Empty<PdfFormField>();

        var fields = new List<PdfFormField>();
        var visited = new HashSet<string>(StringComparer.Ordinal);
        foreach (var field in TerminalFields(acroForm))
        {
            var name = FullName(field);
            // Unnamed fields and repeated full names are left out, so each name is listed only
            // once.
            if (name.Length == 0 || !visited.Add(name)) continue;

            var kind = ClassifyField(field);
            fields.Add(new PdfFormField(
                name,
                kind,
                kind is PdfFormFieldKind.Choice or PdfFormFieldKind.RadioGroup ? ReadOptions(field) : null,
                kind == PdfFormFieldKind.Text && IsMultiline(field)));
        }
        return fields;
    }

    /// <summary>
    /// Field dictionaries that can carry a value. Kids that carry a /T name
    /// are descended; a node without such kids is returned when it has a
    /// field type of its own or inherited.
    /// </summary>
    static IEnumerable<PdfDictionary> TerminalFields(PdfDictionary acroForm)
    {
        var roots = acroForm.Elements.GetArray(FieldsKey);
        if (roots is null) yield break;

        var stack = new Stack<PdfDictionary>();
        // Items are pushed in reverse order so that they pop in document order.
        foreach (var item in roots.Elements.Items.Reverse())
            if (AsDictionary(item) is { } dict) stack.Push(dict);

        var guard = 0;
        // The guard caps the walk at 10,000 pops, which also ends a /Kids cycle; any fields beyond
        // that cap are silently left out.
        while (stack.Count > 0 && guard++ < 10_000)
        {
            var field = stack.Pop();
            var kids = field.Elements.GetArray(KidsKey);
            var hasChildFields = false;
            if (kids is not null)
            {
                foreach (var item in kids.Elements.Items.Reverse())
                {
                    var child = AsDictionary(item);
                    // Kids without /T are widgets, not child fields, so their parent stays the
                    // terminal field.
                    if (child is not null && child.Elements.ContainsKey(PartialNameKey))
                    {
                        hasChildFields = true;
                        stack.Push(child);
                    }
                }
            }

            // A node without a field type, even an inherited one, is a pure grouping node and is
            // not returned.
            if (!hasChildFields && InheritedName(field, FieldTypeKey) is { })
                yield return field;
        }
    }

    /// <summary>Dot-joined /T path from the document root.</summary>
    static string FullName(PdfDictionary field)
    {
        var parts = new List<string>();
        PdfDictionary? node = field;
        var guard = 0;
        while (node is not null && guard++ < MaxScanDepth)
        {
            var name = node.Elements.GetString(PartialNameKey);
            // Nodes without a name add no segment, so no empty part appears between the dots.
            if (!string.IsNullOrEmpty(name)) parts.Add(name);
            node = node.Elements.GetDictionary(ParentKey);
        }
        parts.Reverse();
        return string.Join(".", parts);
    }

    static PdfFormFieldKind ClassifyField(PdfDictionary field) =>
        InheritedName(field, FieldTypeKey) switch
        {
            "/Tx" => PdfFormFieldKind.Text,
            "/Sig" => PdfFormFieldKind.Signature,
            "/Btn" => (InheritedInteger(field, FieldFlagsKey) & PushButtonFlag) != 0
                ? PdfFormFieldKind.Other
                : (InheritedInteger(field, FieldFlagsKey) & RadioFlag) != 0
                    ? PdfFormFieldKind.RadioGroup
                    : PdfFormFieldKind.CheckBox,
            "/Ch" => PdfFormFieldKind.Choice,
            _ => PdfFormFieldKind.Other,
        };

    static IReadOnlyList<string> ReadOptions(PdfDictionary field)
    {
        var options = new List<string>();
        var opt = InheritedArray(field, OptionsKey);
        if (opt is not null)
        {
            foreach (var item in opt.Elements.Items)
            {
                switch (item)
                {
                    case PdfString text:
                        options.Add(text.Value);
                        break;
                    case PdfArray pair when pair.Elements.Count > 0:
                        // For an [export, display] pair the last element, the display text, is
                        // taken.
                        options.Add(ValueText(pair.Elements[pair.Elements.Count - 1]));
                        break;
                }
            }
        }
        if (options.Count == 0)
        {
            // A form without /Opt still carries each choice on its widgets.
            foreach (var widget in Widgets(field))
            {
                var on = OnStateName(widget);
                if (on is not null) options.Add(on.TrimStart('/'));
            }
        }
        return options;
    }

    static string ValueText(PdfItem? item) => item switch
    {
        PdfString text => text.Value,
        PdfName name => name.Value.TrimStart('/'),
        PdfReference reference => ValueText(reference.Value),
        PdfArray array => string.Join(", ", array.Elements.Items.Select(ValueText)),
        null => string.Empty,
        _ => item.ToString() ?? string.Empty,
    };

    /// <summary>Field attributes inherit; /FT, /Ff and /V are the ones that do.</summary>
    static string? InheritedName(PdfDictionary field, string key)
    {
        PdfDictionary? node = field;
        var guard = 0;
        while (node is not null && guard++ < MaxScanDepth)
        {
            if (node.Elements[key] is PdfName name) return name.Value;
            node = node.Elements.GetDictionary(ParentKey);
        }
        return null;
    }

    static int InheritedInteger(PdfDictionary field, string key)
    {
        PdfDictionary? node = field;
        var guard = 0;
        while (node is not null && guard++ < MaxScanDepth)
        {
            if (node.Elements[key] is PdfInteger number) return number.Value;
            node = node.Elements.GetDictionary(ParentKey);
        }
        return 0;
    }

    static PdfArray? InheritedArray(PdfDictionary field, string key)
    {
        PdfDictionary? node = field;
        var guard = 0;
        while (node is not null && guard++ < MaxScanDepth)
        {
            var array = node.Elements.GetArray(key);
            if (array is not null) return array;
            node = node.Elements.GetDictionary(ParentKey);
        }
        return null;
    }

    // ------------------------------------------------------------------
    // Active-content detection

    static void ScanRaw(byte[] bytes, SortedSet<string> findings)
    {
        // Latin-1 maps every byte to one character, so names in the
        // uncompressed parts of the file are found exactly as written.
        var text = Encoding.Latin1.GetString(bytes);
        foreach (var pattern in ActiveContentPatterns)
        {
            var start = 0;
            while ((start = text.IndexOf(pattern, start, StringComparison.Ordinal)) >= 0)
            {
                // "/JS" must not match inside "/JSMax"-style identifiers.
                var end = start + pattern.Length;
                // Only the first standalone match of each pattern is recorded, since one hit is
                // enough to report it.
                if (end >= text.Length || !IsNameChar(text[end]))
                {
                    findings.Add(pattern);
                    break;
                }
                start = end;
            }
        }
    }

    static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c is '-' or '.' or '_';

    /// <summary>
    /// Walks every object in the file. /OpenAction, /AA, /Names/JavaScript and
    /// form-level hooks live in objects the raw scan also catches by name, but
    /// actions are walked here structurally so a name inside a compressed
    /// stream cannot slip past.
    /// </summary>
    static void ScanObjects(PdfDocument document, SortedSet<string> findings)
    {
        var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
        var automaticTriggers = new List<PdfItem>();
        foreach (var rawObject in document.Internals.GetAllObjects())
            if (rawObject is PdfDictionary dict) ScanDictionary(dict, findings, 0, visited, automaticTriggers);
        // The catalog is scanned explicitly in case the object enumeration does not yield it; the
        // visited set stops it being scanned twice.
        ScanDictionary(document.Internals.Catalog, findings, 0, visited, automaticTriggers);

        var openAction = document.Internals.Catalog.Elements[OpenActionKey];
        if (openAction is not null) automaticTriggers.Add(openAction);

        // OpenAction is one automatic trigger among all the /AA entries found
        // above; each is followed through its action chain.
        var visitedActions = new HashSet<object>(ReferenceEqualityComparer.Instance);
        foreach (var candidate in automaticTriggers)
            ScanAutomaticTrigger(candidate, findings, 0, visitedActions);
    }

    static void ScanDictionary(
        PdfDictionary dict,
        SortedSet<string> findings,
        int depth,
        HashSet<object> visited,
        List<PdfItem> automaticTriggers)
    {
        // Dictionaries reached more than once are scanned only once, so shared and cyclic
        // references terminate.
        if (depth > MaxScanDepth || !visited.Add(dict)) return;

        foreach (var key in dict.Elements.Keys)
        {
            // Key names are reported wherever they appear, not only in action dictionaries.
            if (Array.IndexOf(ActiveContentKeys, key) >= 0) findings.Add(key);

            var value = dict.Elements[key];
            if (key == AdditionalActionsKey && value is not null)
                automaticTriggers.Add(value);

            ScanItem(key, value, findings, depth, visited, automaticTriggers);
        }
    }

    static void ScanArray(
        PdfArray array,
        SortedSet<string> findings,
        int depth,
        HashSet<object> visited,
        List<PdfItem> automaticTriggers)
    {
        if (depth > MaxScanDepth || !visited.Add(array)) return;
        foreach (var item in array.Elements.Items)
            ScanItem(null, item, findings, depth, visited, automaticTriggers);
    }

    static void ScanItem(
        string? key,
        PdfItem? item,
        SortedSet<string> findings,
        int depth,
        HashSet<object> visited,
        List<PdfItem> automaticTriggers)
    {
        switch (item)
        {
            // Action names count only as the value of /S or /Type, so an ordinary name such as a
            // font called /Launch is not reported.
            case PdfName name when (key == ActionTypeKey || key == "/Type")
                                   && Array.IndexOf(ActiveActionNames, name.Value) >= 0:
                findings.Add(name.Value);
                break;
            case PdfDictionary dict:
                ScanDictionary(dict, findings, depth + 1, visited, automaticTriggers);
                break;
            case PdfArray array:
                ScanArray(array, findings, depth + 1, visited, automaticTriggers);
                break;
            case PdfReference reference:
                // A reference does not add depth; only real nesting counts toward the limit.
                ScanItem(key, reference.Value, findings, depth, visited, automaticTriggers);
                break;
        }
    }

    static PdfDictionary? AsDictionary(PdfItem? item) => item switch
    {
        PdfDictionary dict => dict,
        PdfReference reference => AsDictionary(reference.Value),
        _ => null,
    };

    static void ScanAutomaticTrigger(
        PdfItem trigger,
        SortedSet<string> findings,
        int depth,
        HashSet<object> visited)
    {
        var dict = AsDictionary(trigger);
        if (dict is null) return;
        // A dictionary with /S is a single action, as an /OpenAction is; anything else is read as
        // an /AA map of triggers.
        if (dict.Elements[ActionTypeKey] is PdfName)
        {
            ScanAutomaticAction(dict, findings, depth, visited);
            return;
        }

        // An additional-actions dictionary keeps each trigger value separate.
        foreach (var key in dict.Elements.Keys)
            ScanAutomaticAction(AsDictionary(dict.Elements[key]), findings, depth + 1, visited);
    }

    static void ScanAutomaticAction(
        PdfDictionary? action, SortedSet<string> findings, int depth, HashSet<object> visited)
    {
        if (action is null || depth > MaxScanDepth || !visited.Add(action)) return;
        if (action.Elements[ActionTypeKey] is not PdfName typeName) return;

        // /URI, /GoToR, /Movie and /Sound are reported only when an automatic trigger reaches
        // them, so a /URI link behind a button stays allowed.
        if (Array.IndexOf(AutomaticOnlyActionNames, typeName.Value) >= 0) findings.Add(typeName.Value);
        if (Array.IndexOf(ActiveActionNames, typeName.Value) >= 0) findings.Add(typeName.Value);

        // /Next may hold one action or an array of them; both forms are followed.
        var next = action.Elements[NextActionKey];
        if (next is PdfArray array)
        {
            foreach (var item in array.Elements.Items)
                ScanAutomaticAction(AsDictionary(item), findings, depth + 1, visited);
        }
        else if (next is not null)
        {
            ScanAutomaticAction(AsDictionary(next), findings, depth + 1, visited);
        }
    }

    readonly record struct FilledValue(PdfFormFieldKind Kind, string Value, byte[]? Image = null);
}
