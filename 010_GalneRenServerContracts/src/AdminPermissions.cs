/*
 * Groups admin permission flags into System, Fachlich, Privacy and General sets and works out what
 * a holder effectively has and what an actor may grant. Normalize is the core: it expands the
 * three umbrella flags into their groups, then closes the result over the Implications table.
 * HasAny*, Has, GrantScope and ApplyGrant all normalize before they test or store bits. The group
 * arrays feed both the membership checks and the OR-folded *All masks, so adding a permission to a
 * group changes both.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace GalneRen.Server.Contracts;

/// <summary>
/// Static fields initialize in textual order, so the arrays must stay above All and the masks built
/// from them; moved below, the spread or Aggregate would read a null array and the type initializer
/// would fail.
/// </summary>
public static class AdminPermissions
{
    public static readonly AdminPermission[] System =
    [
        AdminPermission.SystemHealthView,
        AdminPermission.SystemConfig,
        AdminPermission.PolicyView,
        AdminPermission.PolicyEdit,
        AdminPermission.DeviceView,
        AdminPermission.DeviceManage,
        AdminPermission.TechAdminManage,
        AdminPermission.AuditView,
        AdminPermission.ViewDownloads,
        AdminPermission.ViewDiagnostics,
        AdminPermission.MonitoringConfigure,
        AdminPermission.DiagnosticsManage,
        AdminPermission.SsoManage,
        AdminPermission.IntegrationManage,
        AdminPermission.DataRoomManage
    ];

    public static readonly AdminPermission[] Fachlich =
    [
        AdminPermission.CaseView,
        AdminPermission.CaseEdit,
        AdminPermission.CalendarView,
        AdminPermission.CalendarEdit,
        AdminPermission.TaskView,
        AdminPermission.TaskEdit,
        AdminPermission.ManagedSettingsView,
        AdminPermission.ManagedSettingsEdit,
        AdminPermission.TemplateManage,
        AdminPermission.DeletionReview,
        AdminPermission.SetupQr,
        AdminPermission.UserManage,
        AdminPermission.TeamManage,
        AdminPermission.BreakGlass,
        AdminPermission.TimeView,
        AdminPermission.TimeEdit,
        AdminPermission.TemplateTextRead,
        AdminPermission.TemplateTextCreatePersonal,
        AdminPermission.TemplateTextManageOwn,
        AdminPermission.TemplateTextManageTeam,
        AdminPermission.TemplateTextManageOrganization,
        AdminPermission.MeasureCatalogRead,
        AdminPermission.MeasureCatalogManage,
        AdminPermission.BillingRead,
        AdminPermission.BillingManageRateAgreements,
        AdminPermission.BillingManageRateItems,
        AdminPermission.BillingViewAmounts,
        AdminPermission.BillingOverrideClassification,
        AdminPermission.ActivityCatalogRead,
        AdminPermission.ActivityCatalogManage,
        AdminPermission.AssignToOthers,
        AdminPermission.TimeReportManage,
        AdminPermission.TimeReportClose,
        AdminPermission.ContactCardManage,
        AdminPermission.AreaManage,
        AdminPermission.InvoiceIssuerManage,
        AdminPermission.EInvoiceCreate,
        AdminPermission.IntegrationInboxReview
    ];

    public static readonly AdminPermission[] Privacy =
    [
        AdminPermission.PrivacyRequests,
        AdminPermission.PrivacyAccess,
        AdminPermission.PrivacyRectifyErase,
        AdminPermission.PrivacyPortability,
        AdminPermission.PrivacyDocuments,
        AdminPermission.PrivacyRelease,
        AdminPermission.PrivacyLogView
    ];

    public static readonly AdminPermission[] General =
    [
        AdminPermission.LicenseManage,
        AdminPermission.LicensePurchase
    ];

    /// <summary>
    /// Each umbrella flag precedes its own group; General has no umbrella flag. The two role arrays
    /// are left out because every entry in them already appears in Fachlich.
    /// </summary>
    public static readonly AdminPermission[] All = [AdminPermission.SystemAdmin, .. System, AdminPermission.FachAdmin, .. Fachlich, AdminPermission.DataProtection, .. Privacy, .. General];

    public static readonly AdminPermission[] PractitionerRole =
    [
        AdminPermission.CaseView,
        AdminPermission.CaseEdit,
        AdminPermission.CalendarView,
        AdminPermission.CalendarEdit,
        AdminPermission.TaskView,
        AdminPermission.TaskEdit,
        AdminPermission.TimeView,
        AdminPermission.TimeEdit,
        AdminPermission.TemplateTextCreatePersonal,
        AdminPermission.TemplateTextManageOwn
    ];

    /// <summary>
    /// Adds seven entries to the practitioner set; on normalization, TimeReportClose then implies
    /// TimeReportManage and, through it, TimeView.
    /// </summary>
    public static readonly AdminPermission[] TeamLeadRole = [.. PractitionerRole, AdminPermission.TimeReportManage, AdminPermission.TimeReportClose, AdminPermission.TemplateTextManageTeam, AdminPermission.MeasureCatalogRead, AdminPermission.ActivityCatalogRead, AdminPermission.BillingRead, AdminPermission.AssignToOthers];

    /// <summary>
    /// Folds the array into one mask starting from None, so an empty array yields None; the masks
    /// below use the same pattern.
    /// </summary>
    public static readonly AdminPermission PractitionerRoleAll = PractitionerRole.Aggregate(AdminPermission.None, (a, p) => a | p);

    public static readonly AdminPermission TeamLeadRoleAll = TeamLeadRole.Aggregate(AdminPermission.None, (a, p) => a | p);

    public static readonly AdminPermission GeneralAll = General.Aggregate(AdminPermission.None, (a, p) => a | p);

    public static readonly AdminPermission SystemAll = System.Aggregate(AdminPermission.None, (a, p) => a | p);

    public static readonly AdminPermission FachAll = Fachlich.Aggregate(AdminPermission.None, (a, p) => a | p);

    public static readonly AdminPermission PrivacyAll = Privacy.Aggregate(AdminPermission.None, (a, p) => a | p);

    /// <summary>
    /// Normalize applies these rows in one forward pass, so each chain is listed cause before
    /// consequence. TemplateTextManageOrganization sets ManageTeam, which the next row turns into
    /// ManageOwn, then CreatePersonal, then Read. A row placed above the row that sets its cause
    /// would be skipped for inputs that reach it only through the chain.
    /// </summary>
    private static readonly (AdminPermission Cause, AdminPermission Implied)[] Implications =
    [
        (AdminPermission.LicensePurchase, AdminPermission.LicenseManage),
        (AdminPermission.PolicyEdit, AdminPermission.PolicyView),
        (AdminPermission.DeviceManage, AdminPermission.DeviceView),
        (AdminPermission.DiagnosticsManage, AdminPermission.ViewDiagnostics),
        (AdminPermission.CaseEdit, AdminPermission.CaseView),
        (AdminPermission.IntegrationInboxReview, AdminPermission.CaseView),
        (AdminPermission.CalendarEdit, AdminPermission.CalendarView),
        (AdminPermission.TaskEdit, AdminPermission.TaskView),
        (AdminPermission.ManagedSettingsEdit, AdminPermission.ManagedSettingsView),
        (AdminPermission.TimeEdit, AdminPermission.TimeView),
        (AdminPermission.TimeReportClose, AdminPermission.TimeReportManage),
        (AdminPermission.TimeReportManage, AdminPermission.TimeView),
        (AdminPermission.TemplateTextManageOrganization, AdminPermission.TemplateTextManageTeam),
        (AdminPermission.TemplateTextManageTeam, AdminPermission.TemplateTextManageOwn),
        (AdminPermission.TemplateTextManageOwn, AdminPermission.TemplateTextCreatePersonal),
        (AdminPermission.TemplateTextCreatePersonal, AdminPermission.TemplateTextRead),
        (AdminPermission.MeasureCatalogManage, AdminPermission.MeasureCatalogRead),
        (AdminPermission.BillingManageRateAgreements, AdminPermission.BillingRead),
        (AdminPermission.BillingManageRateItems, AdminPermission.BillingRead),
        (AdminPermission.ActivityCatalogManage, AdminPermission.ActivityCatalogRead),
        (AdminPermission.PrivacyPortability, AdminPermission.PrivacyAccess),
        (AdminPermission.PrivacyAccess, AdminPermission.PrivacyRequests),
        (AdminPermission.PrivacyRectifyErase, AdminPermission.PrivacyRequests),
        (AdminPermission.PrivacyRelease, AdminPermission.PrivacyRequests),
        (AdminPermission.PrivacyRequests, AdminPermission.PrivacyLogView)
    ];

    /// <summary>
    /// Compares a single value with an umbrella flag or list entry by equality, without
    /// normalizing, so a combination of several flags returns false unless it equals a listed
    /// entry.
    /// </summary>
    public static bool IsSystem(AdminPermission p) => p == AdminPermission.SystemAdmin || System.Contains(p);
    public static bool IsFach(AdminPermission p) => p == AdminPermission.FachAdmin || Fachlich.Contains(p);
    public static bool IsPrivacy(AdminPermission p) => p == AdminPermission.DataProtection || Privacy.Contains(p);
    public static bool HasAnyPrivacy(AdminPermission p) => (Normalize(p) & (AdminPermission.DataProtection | PrivacyAll)) != AdminPermission.None;
    public static bool HasAnySystem(AdminPermission p) => (Normalize(p) & (AdminPermission.SystemAdmin | SystemAll)) != AdminPermission.None;
    /// <summary>
    /// Normalizes first, so umbrella and implied bits count. HasAnyFach(SystemAdmin) is true
    /// because Normalize adds UserManage, a Fachlich entry, to SystemAdmin.
    /// </summary>
    public static bool HasAnyFach(AdminPermission p) => (Normalize(p) & (AdminPermission.FachAdmin | FachAll)) != AdminPermission.None;

    public static AdminPermission Normalize(AdminPermission p)
    {
        // Umbrellas expand before the implication pass so that the implications also run over the
        // expanded groups.
        if ((p & AdminPermission.SystemAdmin) != AdminPermission.None) p |= SystemAll | AdminPermission.UserManage;
        if ((p & AdminPermission.FachAdmin) != AdminPermission.None) p |= FachAll;
        if ((p & AdminPermission.DataProtection) != AdminPermission.None) p |= PrivacyAll;
        // Worked example: TemplateTextManageOrganization alone gains ManageTeam, ManageOwn,
        // CreatePersonal and Read in this pass, and PrivacyPortability gains PrivacyAccess,
        // PrivacyRequests and PrivacyLogView. Bits are only added, never removed.
        foreach (var (cause, implied) in Implications)
            if ((p & cause) == cause) p |= implied;
        return p;
    }

    /// <summary>
    /// A None requirement is rejected explicitly because any value ANDed with zero equals zero,
    /// which would otherwise pass. Multi-bit requirements need every bit: Has(CaseEdit, CaseView)
    /// is true through the implication, while Has(CaseView, CaseEdit) is false.
    /// </summary>
    public static bool Has(AdminPermission held, AdminPermission required) => required != AdminPermission.None && (Normalize(held) & required) == required;

    public static AdminPermission GrantScope(AdminPermission actor)
    {
        // Only the actor's umbrella flags decide the scope, because no group or implication row
        // lists an umbrella flag. An actor holding only CaseEdit therefore gets None.
        var normalized = Normalize(actor);
        var scope = AdminPermission.None;
        // SystemAdmin may also grant DataProtection and the privacy set, but not FachAdmin or the
        // Fachlich set. General can be granted under either SystemAdmin or FachAdmin.
        if ((normalized & AdminPermission.SystemAdmin) != AdminPermission.None) scope |= AdminPermission.SystemAdmin | SystemAll | AdminPermission.DataProtection | PrivacyAll | GeneralAll;
        if ((normalized & AdminPermission.FachAdmin) != AdminPermission.None) scope |= AdminPermission.FachAdmin | FachAll | GeneralAll;
        if ((normalized & AdminPermission.DataProtection) != AdminPermission.None) scope |= AdminPermission.DataProtection | PrivacyAll;
        return scope;
    }

    public static AdminPermission ApplyGrant(AdminPermission existing, AdminPermission requested, AdminPermission actor)
    {
        var scope = GrantScope(actor);
        // Bits inside the scope come from the request, bits outside it are kept from existing, and
        // the result is then normalized. For example, a FachAdmin actor with existing
        // PrivacyAccess|CaseView and requested CaseEdit|PrivacyLogView gets
        // CaseEdit|CaseView|PrivacyAccess|PrivacyRequests|PrivacyLogView. The requested
        // PrivacyLogView is dropped as out of scope but comes back through the kept PrivacyAccess.
        return Normalize((requested & scope) | (existing & ~scope));
    }
}
