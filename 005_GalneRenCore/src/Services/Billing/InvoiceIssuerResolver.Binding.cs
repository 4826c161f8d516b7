using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

public static partial class InvoiceIssuerResolver
{
    /// <summary>A workspace approved by its employer's server (<see cref="ServerBindingState.Bound"/>).</summary>
    private static bool IsServerBound(WorkspaceSettings settings) =>
        settings.ServerBinding == ServerBindingState.Bound;
}
