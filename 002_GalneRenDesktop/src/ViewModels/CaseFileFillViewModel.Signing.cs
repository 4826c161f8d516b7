using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Desktop.Localization;
using GalneRen.Desktop.Services;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class CaseFileFillViewModel
{
    // ---- Speichern -------------------------------------------------------

    /// <summary>Fingerprint of the content the captured signatures were bound to.</summary>
    private async Task<string> FingerprintAsync(CaseFileFillRequest request)
    {
        // The fingerprint ignores signatures and the expected fingerprint. So a practitioner and
        // then a guardian signing the same content both bind to one value.
        var withoutSignatures = request with
        {
            Signatures = Array.Empty<CapturedSignature>(),
            ExpectedFingerprint = null,
        };
        // In revision, the fingerprint comes from the comparison against the source document
        // rather than from the content alone.
        if (_draft is not null)
        {
            var check = await _filler.CheckRevisionAsync(_draft.Source, withoutSignatures);
            return check.Fingerprint;
        }
        return await _filler.GetContentFingerprintAsync(withoutSignatures);
    }

    /// <summary>
    /// Changed content drops the captured signatures instead of blocking the edit:
    /// a signature certifies the exact content it saw, so a different document needs a new one.
    /// </summary>
    private void InvalidateSignatures()
    {
        // The fingerprint is reset even with no signatures, so the next capture computes a fresh
        // one.
        _signedFingerprint = null;
        if (!Signatures.HasAny) return;
        Signatures.Clear();
        Error = Localizer.T("CaseFile_SignaturesDropped");
    }

    private async Task<bool> SignaturesStillMatchAsync(CaseFileFillRequest request)
    {
        // With no signatures there is nothing bound, so any content may proceed.
        if (!Signatures.HasAny) return true;
        if (string.Equals(await FingerprintAsync(request), _signedFingerprint, StringComparison.Ordinal))
        {
            return true;
        }
        InvalidateSignatures();
        return false;
    }

    /// <summary>
    /// Checks readiness before a signature is captured and binds the first signature to the
    /// fingerprint of the current content.
    /// </summary>
    private async Task<bool> PrepareCaptureAsync()
    {
        // BuildRequest sets Error for a missing template or name. When CanSubmit is false, nothing
        // is captured.
        var request = CanSubmit ? BuildRequest() : null;
        if (request is null) return false;
        if (!await SignaturesStillMatchAsync(request)) return false;
        if (Signatures.HasAny) return true; // additional signatures bind to the existing fingerprint

        Error = "";
        // The first signature binds to the content as it is now, before the signature dialog
        // opens.
        _signedFingerprint = await FingerprintAsync(request);
        return true;
    }

    private Dictionary<string, string> EnteredValues()
    {
        // Keys compare ordinally. A repeated field name keeps the value of its last row.
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var field in Fields.Where(f => f.IsEditable))
        {
            values[field.FieldName] = field.Value;
        }
        return values;
    }

    private CaseFileFillRequest? BuildRequest()
    {
        if (SelectedTemplate is null)
        {
            Error = Localizer.T("CaseFile_Fill_TemplateRequired");
            return null;
        }
        if (string.IsNullOrWhiteSpace(DisplayName))
        {
            Error = Localizer.T("CaseFile_Fill_NameRequired");
            return null;
        }
        Error = "";
        // The fingerprint is sent only alongside signatures, so unsigned content is never held to
        // an old fingerprint.
        return new CaseFileFillRequest(_caseId, SelectedTemplate.Template,
            DisplayName.Trim(), Signatures.Items.ToList(), EnteredValues(),
            ExpectedFingerprint: Signatures.HasAny ? _signedFingerprint : null);
    }

    [RelayCommand]
    private async Task SignAsPractitionerAsync()
    {
        // The profile fixes who a practitioner is - read it fresh so a change takes effect at once
        var settings = await _store.GetSettingsAsync();
        if (await PrepareCaptureAsync() is false) return;
        await Signatures.CollectAsync(DisplayName.Trim(), settings.ProfessionalName, DocumentSignerRole.Practitioner);
    }

    [RelayCommand]
    private async Task AddGuardianSignatureAsync()
    {
        if (await PrepareCaptureAsync() is false) return;
        await Signatures.CollectAsync(DisplayName.Trim(), null, DocumentSignerRole.Guardian);
    }

    [RelayCommand]
    private void RemoveSignature(DocumentSignatureRow row) => Signatures.Remove(row);

    [RelayCommand]
    private async Task PreviewAsync()
    {
        var request = CanSubmit ? BuildRequest() : null;
        if (request is null) return;

        // Never preview stale signatures - confirm they still match first
        if (await SignaturesStillMatchAsync(request) is false) return;

        Busy = true;
        try
        {
            var preview = _draft is null
                ? await _filler.PreviewAsync(request)
                : await _filler.PreviewRevisionAsync(_draft.Source, request);

            // Render back onto a file of its own kind - a Word form opened as a PDF would fail
            var extension = Path.GetExtension(preview.FileName);
            // One preview scope is created on first use and reused until ReleasePreviews disposes
            // it.
            _previews ??= DesktopPreviewCache.CreateScope();
            var path = await _previews.WriteAsync(preview.Content, extension);
            if (OpenFile is not null)
            {
                await OpenFile(path);
            }
            else
            {
                DesktopFiles.Open(path);
            }
        }
        catch (CaseFileContentChangedException)
        {
            // The content no longer matches the bound signatures, so they are dropped.
            // InvalidateSignatures sets the message only if some were held.
            InvalidateSignatures();
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CaseFileFill.Preview");
            Error = GalneRen.Core.Localization.UserFacingException.MessageOf(ex)
                    ?? Localizer.T("CaseFile_Fill_Failed");
        }
        finally
        {
            Busy = false;
        }
    }

    /// <summary>
    /// Speichert. Testbar ohne die UI.
    /// </summary>
    public async Task<bool> SaveInternalAsync()
    {
        var request = CanSubmit ? BuildRequest() : null;
        if (request is null) return false;

        // Never save stale signatures - confirm they still match first
        if (await SignaturesStillMatchAsync(request) is false) return false;

        if (_draft is not null)
        {
            return await ReviseInternalAsync(_draft, request);
        }

        Busy = true;
        try
        {
            var stored = await _filler.FillAsync(request);

            Saved = stored;
            Signatures.Clear(); // single-use prompt; the document keeps them embedded
            return true;
        }
        catch (CaseFileContentChangedException)
        {
            InvalidateSignatures();
            return false;
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CaseFileFill.Save");
            Error = Localizer.T("CaseFile_Fill_Failed");
            return false;
        }
        finally
        {
            Busy = false;
        }
    }

    /// <summary>
    /// Revision saves: the fingerprint bound to signatures is the content proof.
    /// An actually changed document that holds signatures asks <b>before</b> they are discarded.
    /// </summary>
    private async Task<bool> ReviseInternalAsync(CaseFileRevisionDraft draft, CaseFileFillRequest request)
    {
        Busy = true;
        try
        {
            var check = await _filler.CheckRevisionAsync(draft.Source, request);
            WillDiscardSignatures = check.WillDiscardSignatures;
            UpdateRevisionHint();

            // An unchanged revision is not saved. The dialog stays open with a notice instead of
            // an error.
            if (check.HasChanges is false)
            {
                Notice = Localizer.T("CaseFile_Revise_NoChanges");
                return false;
            }

            // Without a Confirm host, the revision proceeds without asking.
            if (check.WillDiscardSignatures && Confirm is not null)
            {
                // Off Busy while the host asks - the operator may take their time over the dialog
                var text = string.Format(Localizer.T("CaseFile_Revise_WillDiscard"),
                               check.ExistingSignatureCount)
                           + "\n\n" + Localizer.T("CaseFile_Revise_ConfirmDiscard");
                Busy = false;
                // Declining returns false, and the finally block clears Busy.
                if (await Confirm(text) is false)
                {
                    return false;
                }
                Busy = true;
            }

            // Bind any newly captured signatures to the fingerprint of the viewed comparison
            var apply = Signatures.HasAny && _signedFingerprint is null
                ? request with { ExpectedFingerprint = check.Fingerprint }
                : request;

            var stored = await _filler.ReviseAsync(draft.Source, apply);
            Saved = stored;
            Signatures.Clear();
            return true;
        }
        catch (CaseFileContentChangedException)
        {
            InvalidateSignatures();
            return false;
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, "CaseFileFill.Revise");
            Error = GalneRen.Core.Localization.UserFacingException.MessageOf(ex)
                    ?? Localizer.T("CaseFile_Fill_Failed");
            return false;
        }
        finally
        {
            Busy = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The dialog closes only after a successful save. A failure leaves it open with Error or
        // Notice set.
        if (await SaveInternalAsync() is false) return;
        ReleasePreviews();
        RequestClose?.Invoke();
    }

    [RelayCommand]
    private void Cancel()
    {
        ReleasePreviews();
        RequestClose?.Invoke();
    }

    public void ReleasePreviews()
    {
        // Safe to call repeatedly, because the scope is nulled after disposal.
        _previews?.Dispose();
        _previews = null;
    }
}
