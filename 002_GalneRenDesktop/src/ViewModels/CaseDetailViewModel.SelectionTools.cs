/*
 * Adds bindable case-detail state and the commands that open documents, reports and scans for the
 * currently selected case summary. The bindable properties are generated by the MVVM toolkit from
 * the partial declarations. Changing the documentation filter text or the sort option re-runs
 * ShowDocumentations. Each command first checks that SelectedItem is a CaseSummaryItem and does
 * nothing otherwise. The child-protection and easy-language commands also read a printer role from
 * JSON settings and fall back to a default role if reading it fails.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalneRen.Core.Entities;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Documents;
using GalneRen.Core.Services.Reporting;
using GalneRen.Desktop.Services;
using Microsoft.Extensions.Logging;

namespace GalneRen.Desktop.ViewModels;

public sealed partial class CaseDetailViewModel
{
    /// <summary>
    /// Each [ObservableProperty] partial property gets a generated body that stores the value and
    /// raises change notifications only when the value actually differs, so bound views refresh
    /// without hand-written setters.
    /// </summary>
    [ObservableProperty]
    public partial bool NoDocumentation { get; set; }
    [ObservableProperty]
    public partial bool NoMeasures { get; set; }
    [ObservableProperty]
    public partial bool NoActiveMeasures { get; set; }
    [ObservableProperty]
    public partial bool NoEndedMeasures { get; set; }

    [ObservableProperty]
    public partial bool NoAppointments { get; set; }
    [ObservableProperty]
    public partial bool NoTasks { get; set; }
    [ObservableProperty]
    public partial bool NoMedia { get; set; }

    [ObservableProperty]
    public partial bool NoAudio { get; set; }
    [ObservableProperty]
    public partial bool NoDocuments { get; set; }

    [ObservableProperty]
    public partial bool HasCaseDeadlines { get; set; }

    [ObservableProperty]
    public partial bool ShowProBadges { get; set; }

    [ObservableProperty]
    public partial CaseRoadmap? Roadmap { get; set; }

    [ObservableProperty]
    public partial bool NoGoals { get; set; }

    [ObservableProperty]
    public partial bool NoReviews { get; set; }

    [ObservableProperty]
    public partial bool HasRoadmap { get; set; }

    /// <summary>
    /// MaybeNull tells nullable analysis that this string getter can return null even though its
    /// type is non-nullable, so readers should null-check it.
    /// </summary>
    [ObservableProperty, MaybeNull]
    public partial string RoadmapSummary { get; set; }

    [ObservableProperty, MaybeNull]
    public partial string[] DelegationColleagueNames { get; set; }
    [ObservableProperty]
    public partial int DelegationColleagueIndex { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset? DelegationFrom { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset? DelegationUntil { get; set; }
    [ObservableProperty]
    public partial bool DelegationsAvailable { get; set; }
    [ObservableProperty]
    public partial bool DelegationsUnavailable { get; set; }
    [ObservableProperty, MaybeNull]
    public partial string DelegationError { get; set; }

    [ObservableProperty]
    public partial bool IsCaseOwner { get; set; }

    [ObservableProperty]
    public partial bool HasParticipants { get; set; }

    [ObservableProperty, MaybeNull]
    public partial string TransferStatus { get; set; }

    [ObservableProperty, MaybeNull]
    public partial string DocumentationQuery { get; set; }

    [ObservableProperty, MaybeNull]
    public partial CaseFileSortOption DocumentationSort { get; set; }

    [ObservableProperty]
    public partial bool HasDocumentations { get; set; }
    [ObservableProperty, MaybeNull]
    public partial string DocumentsNotice { get; set; }
    [ObservableProperty]
    public partial bool ReloadingDocuments { get; set; }

    /// <summary>
    /// The toolkit calls these partial hooks after the new value has been stored, so
    /// ShowDocumentations already sees the updated query or sort option when it rebuilds the
    /// listing.
    /// </summary>
    partial void OnDocumentationQueryChanged(string value) => ShowDocumentations();

    partial void OnDocumentationSortChanged(CaseFileSortOption value) => ShowDocumentations();

    [RelayCommand]
    private async Task OpenChildProtection()
    {
        // Both a summary selection and an active child-protection entry are required; without
        // either one, the command quietly does nothing.
        if (SelectedItem is not CaseSummaryItem summary || summary.ActiveChildProtection is null)
        {
            return;
        }

        PrinterRole role;
        // Any exception while reading the JSON setting is logged and replaced by a default
        // PrinterRole, so a bad setting never stops the document from opening.
        try
        {
            role = JsonSerializer.Deserialize<PrinterRole>(Settings.ChildProtectionPrinterRoleJson, JsonSerializerCache.Options);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Failed to deserialize print role settings");
            role = new PrinterRole();
        }

        // The context bundles the resolved role, the configured print scale and the selected
        // summary.
        await ShowChildProtectionAsync(new ChildProtectionDocumentContext(role, Settings.ChildProtectionPrintScale, summary));
    }

    [RelayCommand]
    private async Task OpenDevelopmentReport()
    {
        if (SelectedItem is CaseSummaryItem summary)
        {
            await ShowDevelopmentReportAsync(summary);
        }
    }

    [RelayCommand]
    private async Task OpenFamilyMap()
    {
        if (SelectedItem is CaseSummaryItem summary)
        {
            await ShowFamilyMapAsync(summary);
        }
    }

    [RelayCommand]
    private async Task ScanImagesAsync()
    {
        if (SelectedItem is CaseSummaryItem summary)
        {
            await ScanCaseFileAsync(summary);
        }
    }

    [RelayCommand]
    private async Task OpenCoverSheet()
    {
        if (SelectedItem is CaseSummaryItem summary)
        {
            // A new default context is built on every call, so no cover-sheet state carries over
            // from one opening to the next.
            await ShowCoverSheetAsync(new CaseCoverSheetDocumentContext(), summary);
        }
    }

    [RelayCommand]
    private async Task OpenEasyLanguage()
    {
        if (SelectedItem is not CaseSummaryItem summary)
        {
            return;
        }

        PrinterRole role;
        try
        {
            // This uses the same fallback as the child-protection command but reads the report
            // printer role setting instead.
            role = JsonSerializer.Deserialize<PrinterRole>(Settings.ReportPrinterRoleJson, JsonSerializerCache.Options);
        }
        catch (Exception e)
        {
            Logger.LogError(e, "Failed to deserialize print role settings");
            role = new PrinterRole();
        }

        // The summary is passed twice: once inside the document context and once as a separate
        // argument.
        await ShowEasyLanguageAsync(new CaseEasyLanguageDocumentContext(role, summary), summary);
    }

    [RelayCommand]
    private async Task OpenVignette()
    {
        if (SelectedItem is CaseSummaryItem summary)
        {
            await ShowBehavioralVignetteAsync(summary);
        }
    }
}
