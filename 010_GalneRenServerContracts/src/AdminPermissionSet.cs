/*
 * Models an open-ended set of admin permissions as a bit set of 64-bit words, where each
 * permission defined below takes the next ordinal and so one bit. Static initialization fills the
 * name, ordinal and legacy-bit tables through Define, so those tables must be declared before the
 * permission fields that fill them. The set operators combine word arrays, and every result is
 * trimmed of trailing zero words so that equal sets compare and hash alike. Sets convert to a
 * comma-delimited name string for storage and JSON, and to and from a single long of fixed legacy
 * bit positions, which only the first 63 permissions have.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalneRen.Server.Contracts;

/// <summary>Arbiträre Admin-Berechtigungsmenge.</summary>
[JsonConverter(typeof(AdminPermissionJsonConverter))]
public readonly struct AdminPermission : IEquatable<AdminPermission>
{
    /// <summary>
    /// Parallel tables indexed by ordinal: Names, LegacyBitList and DefinedList each gain one entry
    /// per Define call, so position i in all three describes the same permission.
    /// </summary>
    private static readonly List<string> Names = [];
    private static readonly List<int?> LegacyBitList = [];
    /// <summary>
    /// Name-to-ordinal lookups. Define throws on a duplicate name because Dictionary.Add rejects
    /// duplicate keys, and the case-insensitive table also rejects two names that differ only by
    /// case.
    /// </summary>
    private static readonly Dictionary<string, int> Ordinals = new(StringComparer.Ordinal);
    private static readonly Dictionary<string, int> OrdinalsIgnoreCase = new(StringComparer.OrdinalIgnoreCase);
    private static readonly List<AdminPermission> DefinedList = [];

    // Exakte retired Bits aus 2.0.x und ihre historische Reihenfolge.
    public static readonly AdminPermission None = default;
    /// <summary>
    /// The ordinal is the position in this list, and the legacy bit is given explicitly. It must be
    /// unique and within 0..62; here it equals the ordinal.
    /// </summary>
    public static readonly AdminPermission SystemAdmin = Define(nameof(SystemAdmin), 0);
    public static readonly AdminPermission FachAdmin = Define(nameof(FachAdmin), 1);
    public static readonly AdminPermission SystemConfig = Define(nameof(SystemConfig), 2);
    public static readonly AdminPermission PolicyView = Define(nameof(PolicyView), 3);
    public static readonly AdminPermission PolicyEdit = Define(nameof(PolicyEdit), 4);
    public static readonly AdminPermission DeviceView = Define(nameof(DeviceView), 5);
    public static readonly AdminPermission DeviceManage = Define(nameof(DeviceManage), 6);
    public static readonly AdminPermission TechAdminManage = Define(nameof(TechAdminManage), 7);
    public static readonly AdminPermission AuditView = Define(nameof(AuditView), 8);
    public static readonly AdminPermission SystemHealthView = Define(nameof(SystemHealthView), 9);
    public static readonly AdminPermission CaseView = Define(nameof(CaseView), 10);
    public static readonly AdminPermission CaseEdit = Define(nameof(CaseEdit), 11);
    public static readonly AdminPermission CalendarView = Define(nameof(CalendarView), 12);
    public static readonly AdminPermission CalendarEdit = Define(nameof(CalendarEdit), 13);
    public static readonly AdminPermission TaskView = Define(nameof(TaskView), 14);
    public static readonly AdminPermission TaskEdit = Define(nameof(TaskEdit), 15);
    public static readonly AdminPermission ManagedSettingsView = Define(nameof(ManagedSettingsView), 16);
    public static readonly AdminPermission ManagedSettingsEdit = Define(nameof(ManagedSettingsEdit), 17);
    public static readonly AdminPermission UserManage = Define(nameof(UserManage), 18);
    public static readonly AdminPermission TeamManage = Define(nameof(TeamManage), 19);
    public static readonly AdminPermission BreakGlass = Define(nameof(BreakGlass), 20);
    public static readonly AdminPermission TemplateManage = Define(nameof(TemplateManage), 21);
    public static readonly AdminPermission DeletionReview = Define(nameof(DeletionReview), 22);
    public static readonly AdminPermission SetupQr = Define(nameof(SetupQr), 23);
    public static readonly AdminPermission TimeView = Define(nameof(TimeView), 24);
    public static readonly AdminPermission TimeEdit = Define(nameof(TimeEdit), 25);
    public static readonly AdminPermission LicenseManage = Define(nameof(LicenseManage), 26);
    public static readonly AdminPermission TemplateTextRead = Define(nameof(TemplateTextRead), 27);
    public static readonly AdminPermission TemplateTextCreatePersonal = Define(nameof(TemplateTextCreatePersonal), 28);
    public static readonly AdminPermission TemplateTextManageOwn = Define(nameof(TemplateTextManageOwn), 29);
    public static readonly AdminPermission TemplateTextManageTeam = Define(nameof(TemplateTextManageTeam), 30);
    public static readonly AdminPermission TemplateTextManageOrganization = Define(nameof(TemplateTextManageOrganization), 31);
    public static readonly AdminPermission MeasureCatalogRead = Define(nameof(MeasureCatalogRead), 32);
    public static readonly AdminPermission MeasureCatalogManage = Define(nameof(MeasureCatalogManage), 33);
    public static readonly AdminPermission BillingRead = Define(nameof(BillingRead), 34);
    public static readonly AdminPermission BillingManageRateAgreements = Define(nameof(BillingManageRateAgreements), 35);
    public static readonly AdminPermission BillingManageRateItems = Define(nameof(BillingManageRateItems), 36);
    public static readonly AdminPermission BillingViewAmounts = Define(nameof(BillingViewAmounts), 37);
    public static readonly AdminPermission BillingOverrideClassification = Define(nameof(BillingOverrideClassification), 38);
    public static readonly AdminPermission ActivityCatalogRead = Define(nameof(ActivityCatalogRead), 39);
    public static readonly AdminPermission ActivityCatalogManage = Define(nameof(ActivityCatalogManage), 40);
    public static readonly AdminPermission ViewDownloads = Define(nameof(ViewDownloads), 41);
    public static readonly AdminPermission ViewDiagnostics = Define(nameof(ViewDiagnostics), 42);
    public static readonly AdminPermission AssignToOthers = Define(nameof(AssignToOthers), 43);
    public static readonly AdminPermission DataProtection = Define(nameof(DataProtection), 44);
    public static readonly AdminPermission PrivacyRequests = Define(nameof(PrivacyRequests), 45);
    public static readonly AdminPermission PrivacyAccess = Define(nameof(PrivacyAccess), 46);
    public static readonly AdminPermission PrivacyRectifyErase = Define(nameof(PrivacyRectifyErase), 47);
    public static readonly AdminPermission PrivacyPortability = Define(nameof(PrivacyPortability), 48);
    public static readonly AdminPermission PrivacyDocuments = Define(nameof(PrivacyDocuments), 49);
    public static readonly AdminPermission PrivacyRelease = Define(nameof(PrivacyRelease), 50);
    public static readonly AdminPermission PrivacyLogView = Define(nameof(PrivacyLogView), 51);
    public static readonly AdminPermission TimeReportManage = Define(nameof(TimeReportManage), 52);
    public static readonly AdminPermission TimeReportClose = Define(nameof(TimeReportClose), 53);
    public static readonly AdminPermission ContactCardManage = Define(nameof(ContactCardManage), 54);
    public static readonly AdminPermission MonitoringConfigure = Define(nameof(MonitoringConfigure), 55);
    public static readonly AdminPermission DiagnosticsManage = Define(nameof(DiagnosticsManage), 56);
    public static readonly AdminPermission LicensePurchase = Define(nameof(LicensePurchase), 57);
    public static readonly AdminPermission AreaManage = Define(nameof(AreaManage), 58);
    public static readonly AdminPermission SsoManage = Define(nameof(SsoManage), 59);
    public static readonly AdminPermission InvoiceIssuerManage = Define(nameof(InvoiceIssuerManage), 60);
    public static readonly AdminPermission EInvoiceCreate = Define(nameof(EInvoiceCreate), 61);
    public static readonly AdminPermission IntegrationManage = Define(nameof(IntegrationManage), 62);
    /// <summary>
    /// These two have no legacy bit, so ToLegacyBits drops them and FromLegacyBits never yields
    /// them. IntegrationInboxReview takes ordinal 63 (bit 63 of word 0), and DataRoomManage takes
    /// ordinal 64, the first bit of a second word.
    /// </summary>
    public static readonly AdminPermission IntegrationInboxReview = Define(nameof(IntegrationInboxReview), null);
    public static readonly AdminPermission DataRoomManage = Define(nameof(DataRoomManage), null);

    /// <summary>
    /// Ordinal n lives in word n / 64 at bit n % 64. Null means the empty set, and a non-null array
    /// never ends with a zero word.
    /// </summary>
    private readonly ulong[]? _bits;

    private AdminPermission(ulong[]? bits)
    {
        // Trimming here is what lets Equals compare arrays word by word and GetHashCode hash them:
        // {SystemAdmin} built as [1, 0] or as [1] ends up as the same one-word array.
        _bits = Trim(bits);
    }

    public static IReadOnlyList<AdminPermission> Defined => DefinedList;

    public bool IsEmpty => _bits is null;

    /// <summary>
    /// A single-member set yields its own name, the empty set gives "None", and a larger set gives
    /// the comma-and-space list from ToString.
    /// </summary>
    public string Name => Count == 1 ? Names[MemberOrdinals().First()] : ToString();

    /// <summary>Retired 2.0.x-Bit, falls der Wert exakt ein alter Bitwert ist.</summary>
    public int? LegacyBit => Count == 1 ? LegacyBitList[MemberOrdinals().First()] : null;

    /// <summary>
    /// Sums PopCount over all words. Bits only ever come from Define, and ~ is masked by the
    /// defined universe, so each set bit counts one defined permission.
    /// </summary>
    public int Count
    {
        get
        {
            if (_bits is null)
            {
                return 0;
            }

            var count = 0;
            foreach (var bit in _bits)
            {
                count += System.Numerics.BitOperations.PopCount(bit);
            }
            return count;
        }
    }

    /// <summary>
    /// Maps each member ordinal back to its single-permission value from DefinedList.
    /// </summary>
    public IEnumerable<AdminPermission> Members => MemberOrdinals().Select(i => DefinedList[i]);

    /// <summary>
    /// Yields ordinals in ascending definition order, which fixes the order of names in ToString
    /// and ToStorage no matter how the set was built.
    /// </summary>
    private IEnumerable<int> MemberOrdinals()
    {
        if (_bits is null)
        {
            yield break;
        }

        for (var i = 0; i < Names.Count; i++)
        {
            if (Contains(i))
            {
                yield return i;
            }
        }
    }

    /// <summary>
    /// Called only from the static field initializers above, once per permission, so ordinals run
    /// 0, 1, 2 and onward in textual order.
    /// </summary>
    private static AdminPermission Define(string name, int? legacyBit)
    {
        var ordinal = Names.Count;
        // Rejects a legacy bit outside 0..62, which keeps 1L << bit a positive long, and rejects a
        // bit already taken by an earlier permission.
        if (legacyBit is { } bit && (bit is < 0 or > 62 || LegacyBitList.Contains(bit)))
        {
            throw new InvalidOperationException($"Invalid legacy bit {bit} for {name}.");
        }

        Names.Add(name);
        LegacyBitList.Add(legacyBit);
        Ordinals.Add(name, ordinal);
        OrdinalsIgnoreCase.Add(name, ordinal);

        // Allocates just enough words for this ordinal; for example, ordinal 64 gives the two-word
        // array [0, 1].
        var bits = new ulong[ordinal / 64 + 1];
        bits[ordinal / 64] = 1UL << (ordinal % 64);
        var permission = new AdminPermission(bits);
        DefinedList.Add(permission);
        return permission;
    }

    /// <summary>
    /// Ordinals beyond the array length count as absent, since the trimmed trailing words were all
    /// zero.
    /// </summary>
    private bool Contains(int ordinal) => _bits is not null
        && ordinal / 64 < _bits.Length
        && (_bits[ordinal / 64] & (1UL << (ordinal % 64))) != 0;

    private static ulong[]? Trim(ulong[]? bits)
    {
        if (bits is null)
        {
            return null;
        }

        var length = bits.Length;
        while (length > 0 && bits[length - 1] == 0)
        {
            length--;
        }

        // Returns the same array when nothing was trimmed and a shortened copy otherwise; an
        // all-zero input becomes null, which is None.
        return length == 0 ? null : length == bits.Length ? bits : bits[..length];
    }

    private static AdminPermission Combine(
        AdminPermission a,
        AdminPermission b,
        Func<ulong, ulong, ulong> op)
    {
        // The shorter operand is padded with zero words through Word, so combining a one-word set
        // with a two-word set still computes every word.
        var length = Math.Max(a._bits?.Length ?? 0, b._bits?.Length ?? 0);
        if (length == 0)
        {
            return None;
        }

        var result = new ulong[length];
        for (var i = 0; i < length; i++)
        {
            result[i] = op(Word(a, i), Word(b, i));
        }
        return new AdminPermission(result);
    }

    private static ulong Word(AdminPermission p, int index)
    {
        var bits = p._bits;
        return bits is null || index >= bits.Length ? 0 : bits[index];
    }

    private static AdminPermission? _universe;

    /// <summary>
    /// Union of all defined permissions, built on first use and then cached. It bounds ~ so that a
    /// complement never contains undefined ordinals.
    /// </summary>
    private static AdminPermission Universe()
    {
        if (_universe is { } cached)
        {
            return cached;
        }

        var result = None;
        foreach (var p in DefinedList)
        {
            result |= p;
        }
        _universe = result;
        return result;
    }

    public static AdminPermission operator |(AdminPermission a, AdminPermission b)
        => Combine(a, b, static (x, y) => x | y);

    public static AdminPermission operator &(AdminPermission a, AdminPermission b)
        => Combine(a, b, static (x, y) => x & y);

    /// <summary>
    /// Computes Universe AND NOT a; for example, ~None is every defined permission and ~Universe()
    /// is None.
    /// </summary>
    public static AdminPermission operator ~(AdminPermission a)
        => Combine(Universe(), a, static (x, y) => x & ~y);

    public static bool operator ==(AdminPermission a, AdminPermission b) => a.Equals(b);

    public static bool operator !=(AdminPermission a, AdminPermission b) => !a.Equals(b);

    public bool Equals(AdminPermission other)
    {
        // If either side is null, the two are equal only when both are empty. Otherwise, because
        // both arrays are trimmed, a word-by-word match is exact.
        if (_bits is null || other._bits is null)
        {
            return _bits is null && other._bits is null;
        }
        return _bits.AsSpan().SequenceEqual(other._bits);
    }

    public override bool Equals(object? obj) => obj is AdminPermission other && Equals(other);

    /// <summary>
    /// Hashes the trimmed words, so values that Equals treats as the same also hash the same.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        if (_bits is not null)
        {
            foreach (var bit in _bits)
            {
                hash.Add(bit);
            }
        }
        return hash.ToHashCode();
    }

    public override string ToString() => IsEmpty ? "None" : string.Join(", ", MemberOrdinals().Select(i => Names[i]));

    /// <summary>Persistenzformat: Komma + sortierte Namen + abschließendes Komma.</summary>
    public string ToStorage() => IsEmpty ? string.Empty : "," + string.Join(",", MemberOrdinals().Select(i => Names[i])) + ",";

    /// <summary>
    /// Parses any comma list of exact-case names, with or without the outer commas. Blanks are
    /// skipped and unknown names are dropped silently, so ",PolicyView,Foo," yields PolicyView, and
    /// null or empty yields None.
    /// </summary>
    public static AdminPermission FromStorage(string? value)
    {
        var result = None;
        if (string.IsNullOrEmpty(value))
        {
            return result;
        }
        foreach (var name in value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            if (Ordinals.TryGetValue(name, out var ordinal))
            {
                result |= DefinedList[ordinal];
            }
        }
        return result;
    }

    /// <summary>
    /// Wraps a single permission's name in commas so that it matches one whole entry inside a
    /// ToStorage string; a bare name could also match part of a longer name.
    /// </summary>
    public static string StorageToken(AdminPermission single) => "," + single.Name + ",";

    /// <summary>
    /// Accepts exactly one trimmed name, so a combined value such as "CaseView, CaseEdit" from
    /// ToString returns false. On failure, permission stays None.
    /// </summary>
    public static bool TryParse(string? name, bool ignoreCase, out AdminPermission permission)
    {
        permission = None;
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }
        if (!(ignoreCase ? OrdinalsIgnoreCase : Ordinals).TryGetValue(name.Trim(), out var ordinal))
        {
            return false;
        }
        permission = DefinedList[ordinal];
        return true;
    }

    // Kompatibilität für vorhandene Legacy-Operatoren.
    public long ToLegacyBits()
    {
        // ORs in each member's fixed legacy position and leaves out members that have none; for
        // example, SystemAdmin | DataRoomManage gives 1.
        long bits = 0;
        foreach (var i in MemberOrdinals())
        {
            if (LegacyBitList[i] is { } bit)
            {
                bits |= 1L << bit;
            }
        }
        return bits;
    }

    /// <summary>
    /// Scans every defined permission and keeps those whose legacy bit is set. Bits with no such
    /// permission, including bit 63, are ignored, so FromLegacyBits(-1) yields all 63 legacy
    /// permissions.
    /// </summary>
    public static AdminPermission FromLegacyBits(long bits)
    {
        var result = None;
        for (var i = 0; i < DefinedList.Count; i++)
        {
            if (LegacyBitList[i] is { } bit && (bits & (1L << bit)) != 0)
            {
                result |= DefinedList[i];
            }
        }
        return result;
    }

    /// <summary>Statische Legacy-Tabelle für Migrationen und Kompatibilitätstests.</summary>
    public static IReadOnlyList<(string Name, int Bit)> LegacyBits() =>
        Enumerable.Range(0, Names.Count)
            .Where(static i => LegacyBitList[i] is not null)
            .Select(i => (Names[i], LegacyBitList[i]!.Value))
            .ToList();
}

/// <summary>
/// Reads a JSON number as legacy bits and any other token through GetString, where JSON null gives
/// None. Writing always emits the storage string, so a value read in as a number goes back out as
/// names.
/// </summary>
public sealed class AdminPermissionJsonConverter : JsonConverter<AdminPermission>
{
    public override AdminPermission Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.TokenType switch
    {
        JsonTokenType.Number => AdminPermission.FromLegacyBits(reader.GetInt64()),
        _ => AdminPermission.FromStorage(reader.GetString())
    };

    public override void Write(Utf8JsonWriter writer, AdminPermission value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value.ToStorage());
}
