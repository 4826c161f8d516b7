using GalneRen.Core.Abstractions;
using GalneRen.Core.Security;

namespace GalneRen.Infrastructure.Security;

/// <summary>
/// Die geschützten Begriffe aus dem lokalen Speicher: Aliasse und Aktenzeichen der Fälle, die
/// Namen der Personen und Haushalte. Das Ergebnis bleibt im Speicher des Aufrufers.
/// </summary>
public sealed class LocalProtectedTermSource : IProtectedTermSource
{
    private readonly IDataStore _store;

    public LocalProtectedTermSource(IDataStore store)
    {
        _store = store;
    }

    public async Task<IReadOnlyCollection<string>> GetTermsAsync(CancellationToken ct = default)
    {
        await _store.InitializeAsync(ct).ConfigureAwait(false);
        var candidates = new List<string?>();
        foreach (var c in await _store.Cases.AllAsync(ct).ConfigureAwait(false))
            candidates.AddRange([c.Alias, c.FileNumber]);
        foreach (var p in await _store.Persons.AllAsync(ct).ConfigureAwait(false))
            candidates.AddRange([p.DisplayName, p.GivenName, p.FamilyName]);
        foreach (var h in await _store.Households.AllAsync(ct).ConfigureAwait(false))
            candidates.AddRange([h.DisplayName, h.FamilyName]);
        return ProtectedTerms.From(candidates);
    }
}
