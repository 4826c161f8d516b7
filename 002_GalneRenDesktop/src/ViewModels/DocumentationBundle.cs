using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// A composed documentation entry with its sections and the follow-up tasks it brings, saved
/// together (assessment, development report).
/// </summary>
public sealed class DocumentationBundle
{
    private readonly Documentation _documentation;
    private readonly IReadOnlyList<DraftSection> _sections;
    private readonly IReadOnlyList<WorkTask> _tasks;

    private DocumentationBundle(Documentation documentation, IReadOnlyList<DraftSection> sections, IReadOnlyList<WorkTask> tasks)
    {
        _documentation = documentation;
        _sections = sections;
        _tasks = tasks;
    }

    public static DocumentationBundle Create(Documentation documentation, IReadOnlyList<DraftSection> sections,
        IReadOnlyList<WorkTask>? tasks = null) => new(documentation, sections, tasks ?? []);

    /// <summary>Stores the entry first, then its sections in their order, then the tasks.</summary>
    public async Task SaveAsync(IDataStore store)
    {
        await store.Documentations.UpsertAsync(_documentation);
        var order = 0;
        foreach (var section in _sections)
        {
            await store.DocumentationSections.UpsertAsync(new DocumentationSection
            {
                DocumentationId = _documentation.Id,
                Heading = section.Heading,
                Body = section.Body,
                SortOrder = order++,
            });
        }
        foreach (var task in _tasks)
            await store.Tasks.UpsertAsync(task);
    }
}
