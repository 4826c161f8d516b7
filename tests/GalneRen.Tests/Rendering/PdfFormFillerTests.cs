/*
 * Runs PdfFormFiller on the form that SampleFormTemplateGenerator creates. Inspect must accept the
 * form and list its fields in the generator's FieldNames order. Fill takes the placeholder map
 * TemplatePlaceholders builds from one case model, plus the default mapping. Unflattened, the fill
 * keeps the AcroForm, and its values read back through ReadValues. Flattened, the form disappears,
 * and the values and the signature are drawn on the page instead.
 */
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;
using GalneRen.Infrastructure.Export.Rendering;
using PdfSharp.Pdf.IO;
using QRCoder;
using Form = GalneRen.Infrastructure.Export.Rendering.SampleFormTemplateGenerator;

namespace GalneRen.Tests.Rendering;

public class PdfFormFillerTests
{
    /// <summary>
    /// The signature's picture is a small QR PNG, so the flattening test has real image bytes to
    /// place on the page.
    /// </summary>
    private static DocumentModel Case()
    {
        var model = new DocumentModel { DocumentTypeId = Form.DocumentTypeId, Title = "Schweigepflichtsentbindung", Date = new DateOnly(2024, 3, 1) };
        model.Branding = new DocumentBranding { OrganizationName = "Jugendhilfe Nord", Address = "Hafenweg 3" };
        model.Metadata.CaseReference = "AZ-2024-17";
        model.Metadata.Author = "Jana Ostrowski";
        using var generator = new QRCodeGenerator();
        using var data = generator.CreateQrCode("signature", QRCodeGenerator.ECCLevel.L);
        model.Signatures.Add(new SignatureField("Fachkraft", "Jana Ostrowski", new PngByteQRCode(data).GetGraphic(2),
            new DateTimeOffset(2024, 3, 1, 9, 0, 0, TimeSpan.Zero), DocumentSignerRole.Practitioner));
        return model;
    }

    [Fact]
    public void Sample_form_is_accepted_with_all_its_fields()
    {
        var inspection = PdfFormFiller.Inspect(Form.Create());

        Assert.True(inspection.IsAcceptable);
        Assert.Equal(Form.FieldNames, inspection.Fields.Select(f => f.Name));
    }

    [Fact]
    public void Fill_writes_the_case_values_into_the_fields()
    {
        var model = Case();
        var filled = PdfFormFiller.Fill(Form.Create(), TemplatePlaceholders.BuildMap(model, Form.TemplateVersion),
            Form.DefaultMapping(flatten: false));

        var values = PdfFormFiller.ReadValues(filled);
        Assert.Equal("Jugendhilfe Nord", values[Form.FieldProvider]);
        Assert.Equal("AZ-2024-17", values[Form.FieldCaseReference]);
        // Checkbox fields read back as Yes or Off, so this expects the default mapping to tick the
        // granted box and clear the revoked one.
        Assert.Equal("Yes", values[Form.FieldConsentGranted]);
        Assert.Equal("Off", values[Form.FieldConsentRevoked]);
    }

    [Fact]
    public void Fill_with_flattening_draws_values_and_signature_and_removes_the_form()
    {
        var model = Case();
        var filled = PdfFormFiller.Fill(Form.Create(), TemplatePlaceholders.BuildMap(model, Form.TemplateVersion),
            Form.DefaultMapping(), signatures: model.Signatures);

        Assert.False(PdfFormFiller.HasAcroForm(filled));
        var text = PdfText.Of(filled);
        Assert.Contains("Jugendhilfe", text);
        Assert.Contains("AZ-2024-17", text);
        using var document = PdfReader.Open(new MemoryStream(filled), PdfDocumentOpenMode.Import);
        // A drawn signature image appears as an entry in the first page's XObject resources, so a
        // non-empty dictionary there shows an image was placed.
        var images = document.Pages[0].Resources.Elements.GetDictionary("/XObject");
        Assert.NotNull(images);
        Assert.NotEmpty(images.Elements.Keys);
    }
}
