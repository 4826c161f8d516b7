using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>Receives the export profiles provided by the server.</summary>
public interface IServerExportProfileStore
{
    void SetServerProfiles(IReadOnlyList<ExportProfile> profiles);
}
