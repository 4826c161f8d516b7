/*
 * Shared enums for client versions, attachment scanning, templates, institutions, settings,
 * conflicts, storage, sync changes and visibility, plus the fokus.* scope strings in SyncScopes.
 */
using System.Collections.Immutable;

namespace GalneRen.Server.Contracts;

/// <summary>
/// None of these enums set explicit values, so each member's number is its zero-based declaration
/// position. For example, HardBlocked is 2, and inserting a member shifts the numbers of the
/// members after it.
/// </summary>
public enum ClientVersionSupport { Supported, SoftBlocked, HardBlocked }
public enum AttachmentScanState { Pending, Scanning, Clean, Rejected }
public enum OrgTemplateKind
{
    ExportProfile,
    DocxTemplate,
    TextSnippet,
    Institution,
    MeasureTemplate,
    ActivityType,
    PdfFormTemplate,
}

public enum InstitutionType
{
    CostBearer,
    ServiceProvider,
    NetworkPartner,
    YouthWelfareOffice,
    Other,
}

public enum ManagedSettingScope { Global, Team, User, Device, Area }
public enum ConflictClass { AppendOnly, SimpleRecord, Document, Attachment }
public enum StorageScope { LocalOnly, ServerSynced }
public enum SyncChangeKind { Upsert, Tombstone, AccessRevoked, PolicyUpdate }
public enum VisibilityScope { Private, Team, Restricted, Organization }

public static class SyncScopes
{
    public const string Sync = "fokus.sync";
    public const string Profile = "fokus.profile";
    public const string Files = "fokus.files";
    public const string Admin = "fokus.admin";
}
