using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services.Export;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>One row of the signatures section: the captured mark plus its display strings.</summary>
public sealed record DocumentSignatureRow(
    CapturedSignature Signature,
    string SignerName,
    string RoleLabel,
    string SignedAtText)
{
    /// <summary>The one-line layout the list and the preview both use.</summary>
    public string Summary => $"{SignerName} · {RoleLabel} · {SignedAtText}";
}

/// <summary>
/// Owner of captured signatures for the export documents. The generate flow applies it to the
/// document model through <see cref="ApplyTo"/>. It collects; it decides nothing.
///
/// <para><b>Collection surface.</b> <see cref="CollectAsync"/> drives the signature pad
/// (see <c>DocumentSignatureViewModel</c>) and, once the signer signs, adds a fresh
/// <see cref="CapturedSignature"/> to this same collector, so several signatures can be
/// collected one at a time.</para>
///
/// <para><b>Freshness.</b> A signature added through <see cref="Add"/> (versus
/// <see cref="AddStored"/>) is <i>fresh</i>; <see cref="KeepOnlyFresh"/> and
/// <see cref="ClearFresh"/> work on that subset.</para>
/// </summary>
public sealed class DocumentSignatureCollector
{
    private readonly IClock _clock;
    private readonly DocumentSignatureSet _set = new();
    private readonly List<CapturedSignature> _fresh = new();

    public DocumentSignatureCollector(IClock clock) => _clock = clock;

    public ObservableCollection<DocumentSignatureRow> Rows { get; } = new();

    /// <summary>Every signature the collector currently holds, fresh and stored.</summary>
    public IReadOnlyList<CapturedSignature> Items => _set.Items;

    /// <summary>The subset added as fresh (see the class summary).</summary>
    public IReadOnlyList<CapturedSignature> Fresh => _fresh;

    public bool HasAny => _set.Count > 0;

    public bool HasFresh => _fresh.Count > 0;

    /// <summary>Raised after any add / remove / clear so the owner can refresh its reports.</summary>
    public event Action? Changed;

    /// <summary>
    /// Injection point for the signature dialog. The concrete dialog lives in the view layer,
    /// so the ViewModel layer keeps only this delegate.
    /// </summary>
    public Func<DocumentSignatureViewModel, Task>? ShowDialog { get; set; }

    public void Add(CapturedSignature signature)
    {
        _set.Add(signature);
        _fresh.Add(signature);
        PruneFresh();
        Refresh();
    }

    /// <summary>Adds a signature without marking it fresh.</summary>
    public void AddStored(CapturedSignature signature)
    {
        _set.Add(signature);
        PruneFresh();
        Refresh();
    }

    public void Remove(DocumentSignatureRow? row)
    {
        // A null row is ignored and Changed is not raised.
        if (row is null)
        {
            return;
        }
        _set.Remove(row.Signature);
        PruneFresh();
        Refresh();
    }

    public void Clear()
    {
        _set.Clear();
        _fresh.Clear();
        Refresh();
    }

    /// <summary>Forgets that the signatures are fresh without changing them.</summary>
    public void ClearFresh() => _fresh.Clear();

    /// <summary>Keeps only the fresh signatures, dropping any stored entry.</summary>
    public void KeepOnlyFresh()
    {
        var keep = _fresh.ToList();
        _set.Clear();
        _fresh.Clear();
        foreach (var signature in keep)
        {
            // Add marks each one fresh again and rebuilds Rows once per signature.
            Add(signature);
        }
        // With no fresh signatures the loop never runs, so only this call empties Rows and raises
        // Changed.
        Refresh();
    }

    /// <summary>
    /// Keeps Fresh a subset of Items, matched by reference. A fresh signature that the set no
    /// longer holds drops out of Fresh, even if an equal value remains in the set.
    /// </summary>
    private void PruneFresh()
        => _fresh.RemoveAll(s => !_set.Items.Any(kept => ReferenceEquals(kept, s)));

    /// <summary>
    /// Opens the signature pad (when a dialog is wired) and adds what the signer captured.
    /// Cancelling leaves the collector untouched.
    /// </summary>
    public async Task CollectAsync(string documentTitle, string presetName, DocumentSignerRole role)
    {
        // With no dialog wired this does nothing, so nothing is added.
        if (ShowDialog is null)
        {
            return;
        }
        var vm = new DocumentSignatureViewModel(_clock, documentTitle, presetName, role);
        await ShowDialog(vm);
        // Result stays null on cancel, so the collector is left as it was.
        if (vm.Result is { } captured)
        {
            Add(captured);
        }
    }

    /// <summary>Copies the collected signatures onto the model about to be rendered or signed.</summary>
    public void ApplyTo(DocumentModel model, bool defaultFields)
        => _set.ApplyTo(model, defaultFields);

    private void Refresh()
    {
        // Rows is rebuilt in full in the set's order, so row order always follows Items.
        Rows.Clear();
        foreach (var signature in _set.Items)
        {
            Rows.Add(new DocumentSignatureRow(
                signature,
                signature.SignerName,
                DocumentSignatureViewModel.RoleLabel(signature.Role),
                signature.SignedAt.ToLocalTime().ToString("g", CultureInfo.CurrentCulture)));
        }
        // Raised after Rows is rebuilt, so handlers see the current rows.
        Changed?.Invoke();
    }
}
