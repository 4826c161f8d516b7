using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Replaces identifying person and address text in an export document.
/// </summary>
public interface IPseudonymizationService
{
    /// <summary>
    /// Applies pseudonymization to the document for the given people and addresses.
    /// </summary>
    DocumentModel Apply(
        DocumentModel document,
        ExportCleanupOptions options,
        IReadOnlyList<Person> people,
        IReadOnlyList<string> addresses);
}
