/*
 * Tests writing in the desktop app against its own store and blob store. A documentation is edited
 * in a window, gains a template text and is finalized to a PDF. A rich note with ink is saved and
 * read back as PDF and DOCX, activity phrases are picked into a time entry, and a child-protection
 * assessment first reports missing points and then saves. View models are built directly from the
 * registered services, and results are checked by reading the store back or decoding the files
 * written. Template texts count each use, which the tests check through UsageCount.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Reporting;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Services;
using GalneRen.Desktop.ViewModels;
using GalneRen.Desktop.Views;
using GalneRen.Tests.Rendering;
using static GalneRen.Tests.Desktop.Documents.DocumentCases;

namespace GalneRen.Tests.Desktop.Documents;

/// <summary>Documentation and the child-protection assessment, over the app's own store and files.</summary>
[Collection(AppServicesCollection.Name)]
public sealed class DocumentationTests : AppServicesTest
{
    [AvaloniaFact]
    public async Task A_documentation_written_with_a_template_text_is_finalized_to_a_pdf_in_the_case_file()
    {
        var kase = await NewCaseAsync("Familie Kranz");
        var snippet = new TemplateText { Title = "Abschluss", Text = "Die Mutter nimmt die Termine zuverlässig wahr." };
        await Store.TemplateTexts.UpsertAsync(snippet);
        // ConfirmDialog always answers false, so any confirmation the editor asks for is declined.
        var editor = new DocumentationEditorViewModel(Store, Get<IDocumentBlobStore>(), kase.Id, null)
        {
            ConfirmDialog = (_, _, _, _) => Task.FromResult(false),
        };
        // Loading starts in the constructor, and awaiting LoadTask makes the editor's state ready
        // before the window binds to it.
        await editor.LoadTask;
        var window = new DocumentationEditorWindow { DataContext = editor };
        window.Show();
        var body = window.FindControl<TextBox>("BodyBox")!;
        body.Text = "## Verlauf\nGespräch über die Tagesstruktur. ";

        // Without a licence the snippet shortcut opens no picker.
        body.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.T, KeyModifiers = KeyModifiers.Control | KeyModifiers.Shift });
        // RunJobs processes queued dispatcher work, so a picker opened by the key handler would
        // already be among OwnedWindows at the check.
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(window.OwnedWindows);

        // Beyond the gate the picker finds the snippet and the insertion puts it at the caret and records the use.
        var picker = new TemplateTextPickerViewModel(await Store.GetTemplateTextsAsync(), TemplateTextUserContext.Empty) { Query = "zuverlässig" };
        picker.PickCommand.Execute(Assert.Single(picker.Results));
        // Moving the caret to the end makes the snippet get appended after the existing body.
        body.CaretIndex = body.Text.Length;
        await TemplateTextInsertion.InsertAsync(body, picker.Picked!);
        Assert.EndsWith(snippet.Text, editor.Body);
        // The insertion both changes the editor's Body and raises the snippet's UsageCount from 0
        // to 1.
        Assert.Equal(1, (await Store.TemplateTexts.GetAsync(snippet.Id))!.UsageCount);

        editor.DocTitle = "Hausbesuch Kranz";
        // Finalizing stores the documentation as Finalized and files a rendered PDF among the
        // case's stored documents.
        await editor.FinalizeCommand.ExecuteAsync(null);
        window.Close();

        var doc = Assert.Single(await Store.GetDocumentationsForCaseAsync(kase.Id));
        Assert.Equal(DocumentationStatus.Finalized, doc.Status);
        var pdf = Assert.Single(await Store.GetStoredDocumentsForCaseAsync(kase.Id));
        // PdfText.Of extracts the PDF's text, which must contain the title, the "Verlauf" heading
        // and the inserted snippet.
        var text = PdfText.Of(await Get<IDocumentBlobStore>().ReadAsync(Assert.Single(pdf.Files).BlobName));
        Assert.Contains("Hausbesuch Kranz", text);
        Assert.Contains("Verlauf", text);
        Assert.Contains("Die Mutter nimmt die Termine zuverlässig wahr.", text);
    }

    [AvaloniaFact]
    public async Task A_free_text_note_with_handwriting_is_filed_as_pdf_and_docx()
    {
        var kase = await NewCaseAsync("Familie Kranz");
        var ink = TestImages.Png;
        // CaptureInk returns a fixed capture at once, made of the test PNG and strokes built from
        // a short point list, so no drawing window opens.
        var note = new RichNoteEditorViewModel(Get<IRichNoteService>(), Get<IDocumentBlobStore>(), kase.Id, null)
        {
            DocTitle = "Notiz Hausbesuch",
            CaptureInk = _ => Task.FromResult<DesktopInkCapture?>(new DesktopInkCapture(ink, 1, 1,
                RichNoteInkStrokes.From(RichNoteInkStrokes.PointsFormat, 1, 1, [1, 2, 3]))),
        };
        await note.LoadTask;
        ((RichNoteTextRow)note.Blocks[0]).Text = "Die Kinder wirkten entspannt.";
        await note.AddInkCommand.ExecuteAsync(null);
        // Saving files one stored document, which the library can open both as PDF and as DOCX.
        await note.SaveCommand.ExecuteAsync(null);

        var stored = Assert.Single(await Store.GetStoredDocumentsForCaseAsync(kase.Id));
        Assert.Equal(note.Saved!.Id, stored.Id);
        var library = Get<IDocumentLibrary>();
        Assert.Contains("Die Kinder wirkten entspannt.", PdfText.Of((await library.OpenAsync(stored.Id, ExportFormat.Pdf)).Content));
        using var word = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(new MemoryStream((await library.OpenAsync(stored.Id, ExportFormat.Docx)).Content), false);
        Assert.Contains("Die Kinder wirkten entspannt.", word.MainDocumentPart!.Document.Body!.InnerText);
        // The ink shows up in the DOCX as at least one image part.
        Assert.NotEmpty(word.MainDocumentPart.ImageParts);
    }

    [AvaloniaFact]
    public async Task Phrases_picked_for_a_time_entry_fill_its_activity_text_and_count_as_used()
    {
        // The time editor gets one case option with Guid.Empty and the full list of activity
        // types, and the remaining arguments are null.
        var editor = new TimeEditorViewModel(Store, [new CaseOption(Guid.Empty, "—")], await ActivityTypeChoices.AllAsync(Store), null!, null);
        ActivityPhrasePickerWindow? window = null;
        // A class handler on WindowOpenedEvent captures the picker window when the command opens
        // it, and disposing the subscription removes the handler.
        using var opened = Window.WindowOpenedEvent.AddClassHandler<ActivityPhrasePickerWindow>((w, _) => window = w);

        // The command is not awaited yet because it completes only after PickCommand closes the
        // picker.
        var choose = editor.ChoosePhraseCommand.ExecuteAsync(null);
        await SettleAsync(() => window is not null);
        var picker = (ActivityPhrasePickerViewModel)window!.DataContext!;
        // The first two phrases of the first group are selected.
        var phrases = picker.Groups[0].Items.Take(2).ToList();
        phrases.ForEach(p => p.IsSelected = true);
        picker.PickCommand.Execute(null);
        await choose;

        // The activity text equals the two phrases joined by ActivityPhraseCatalog.Join, and each
        // phrase's template ends with UsageCount 1.
        Assert.Equal(ActivityPhraseCatalog.Join(phrases.Select(p => p.Text)), editor.ActivityDescription);
        foreach (var phrase in phrases)
            Assert.Equal(1, (await Store.TemplateTexts.GetAsync(phrase.Template!.Id))!.UsageCount);
    }

    [AvaloniaFact]
    public async Task The_assessment_names_missing_points_once_then_saves_with_its_indicators_and_review_task()
    {
        // The case has one child, whose name the assessment shows as ChildrenConcerned.
        var kase = await NewCaseAsync("Familie Lenz", new Person { DisplayName = "Tim Lenz", IsChild = true, Role = ParticipantRole.Child });
        var assessment = new ChildProtectionViewModel(Store, Get<IClock>(), kase.Id);
        await assessment.LoadAsync();
        Assert.Equal("Tim Lenz", assessment.ChildrenConcerned);
        assessment.Indicators.Single(i => i.Indicator == ChildProtectionIndicator.DomesticViolence).IsSelected = true;
        assessment.Observations = "Tim berichtet von Streit zu Hause.";

        // The first save returns false and reports issues without storing anything. The identical
        // second call saves, so missing points are named only once.
        Assert.False(await assessment.SaveAsync(false));
        Assert.True(assessment.HasIssues);
        Assert.Empty(await Store.GetDocumentationsForCaseAsync(kase.Id));
        Assert.True(await assessment.SaveAsync(false));

        // The saved assessment opens in the documentation editor as a finalized entry.
        var doc = Assert.Single(await Store.GetDocumentationsForCaseAsync(kase.Id));
        // The saved documentation has type ChildProtection, and its id is the one the assessment
        // reports.
        Assert.Equal((DocumentationType.ChildProtection, assessment.SavedDocumentationId), (doc.Type, (Guid?)doc.Id));
        var shown = new DocumentationEditorViewModel(Store, Get<IDocumentBlobStore>(), kase.Id, doc);
        await shown.LoadTask;
        Assert.True(shown.IsFinalized);
        Assert.Contains("Tim berichtet von Streit zu Hause.", shown.Body);
        // Each selected indicator is written into the body with "☒" before its label.
        Assert.Contains("☒ " + ChildProtectionAssessment.IndicatorLabel(ChildProtectionIndicator.DomesticViolence), shown.Body);
        // Saving also created at least one review task, and CreatedTasks matches the number of
        // tasks on the case.
        Assert.Equal(assessment.CreatedTasks, (await Store.GetTasksForCaseAsync(kase.Id)).Count);
        Assert.True(assessment.CreatedTasks > 0);
    }
}
