/*
 * Stores secrets in the Linux Secret Service through libsecret's synchronous password calls, keyed
 * by two string attributes, service and account. LinuxSecretServiceBackend hands each request to
 * LibSecret, whose Call helper builds an unmanaged SecretSchema and a GLib hash table of
 * attributes, runs one libsecret call against them and frees every allocation afterwards. A
 * GError, a missing library and a store that reports false all become
 * SecretBackendUnavailableException.
 */
using System.Runtime.InteropServices;

namespace GalneRen.Desktop.Services;

/// <summary>Secrets in the Linux Secret Service (GNOME Keyring, KWallet) through libsecret.</summary>
public sealed class LinuxSecretServiceBackend : ISecretBackend
{
    private readonly string _service;

    public LinuxSecretServiceBackend(string service) => _service = service;

    public string? Get(string account) => LibSecret.Lookup(_service, account);

    public void Set(string account, string value) => LibSecret.Store(_service, account, value);

    public void Remove(string account) => LibSecret.Clear(_service, account);
}

/// <summary>
/// The few libsecret calls the desktop needs: a password per (service, account) pair in the
/// default collection. Every failure to reach the Secret Service, a missing library included,
/// surfaces as <see cref="SecretBackendUnavailableException"/>.
/// </summary>
internal static class LibSecret
{
    private const string SecretLibrary = "libsecret-1.so.0";
    private const string GLibLibrary = "libglib-2.0.so.0";
    private const string SchemaName = "de.zalvavex.galneren.Secret";

    // SecretSchema: name, flags, 32 × { name, type }, reserved int and seven reserved pointers.
    private static readonly int SchemaSize = IntPtr.Size * 2 + 32 * IntPtr.Size * 2 + IntPtr.Size * 8;

    public static string? Lookup(string service, string account)
    {
        return Call(service, account, (schema, attributes) =>
        {
            var error = IntPtr.Zero;
            // With no matching item and no error, this returns a null pointer, which becomes a
            // null result here.
            var secret = secret_password_lookupv_sync(schema, attributes, IntPtr.Zero, ref error);
            ThrowOnError(error);
            if (secret == IntPtr.Zero) return null;
            // The string is copied into managed memory before secret_password_free releases
            // libsecret's copy.
            try { return Marshal.PtrToStringUTF8(secret); }
            finally { secret_password_free(secret); }
        });
    }

    public static void Store(string service, string account, string value)
    {
        Call<object?>(service, account, (schema, attributes) =>
        {
            var error = IntPtr.Zero;
            var stored = secret_password_storev_sync(schema, attributes, "default", $"{service} {account}", value, IntPtr.Zero, ref error);
            ThrowOnError(error);
            // A false result without a GError still counts as a failed store.
            if (!stored) throw new SecretBackendUnavailableException("The Secret Service did not store the secret.", null);
            return null;
        });
    }

    public static void Clear(string service, string account)
    {
        Call<object?>(service, account, (schema, attributes) =>
        {
            var error = IntPtr.Zero;
            // False without an error only means nothing was stored.
            secret_password_clearv_sync(schema, attributes, IntPtr.Zero, ref error);
            ThrowOnError(error);
            return null;
        });
    }

    /// <summary>Builds the schema and the attribute table for one call and frees both after it.</summary>
    private static T Call<T>(string service, string account, Func<IntPtr, IntPtr, T> call)
    {
        // Every UTF-8 string made for the schema or the attributes is listed here, so the finally
        // block frees it whichever step fails.
        var strings = new List<IntPtr>();
        IntPtr Utf8(string s)
        {
            var p = Marshal.StringToCoTaskMemUTF8(s);
            strings.Add(p);
            return p;
        }

        var schema = IntPtr.Zero;
        var attributes = IntPtr.Zero;
        try
        {
            // With 8-byte pointers the block is 8 × 2 + 32 × 8 × 2 + 8 × 8 = 16 + 512 + 64 = 592
            // bytes.
            schema = Marshal.AllocHGlobal(SchemaSize);
            // Zero-filling first leaves the flags, both attribute types and all unused attribute
            // slots at zero; the null name in the third slot ends the attribute list.
            for (var offset = 0; offset < SchemaSize; offset += IntPtr.Size) Marshal.WriteIntPtr(schema, offset, IntPtr.Zero);
            // flags stay SECRET_SCHEMA_NONE; both attributes are strings (type 0).
            Marshal.WriteIntPtr(schema, 0, Utf8(SchemaName));
            // Attribute i's name sits at 2 + 2i pointers from the start, so the first is at 2 ×
            // IntPtr.Size and the second at 4 × IntPtr.Size (offsets 16 and 32 with 8-byte
            // pointers).
            Marshal.WriteIntPtr(schema, IntPtr.Size * 2, Utf8("service"));
            Marshal.WriteIntPtr(schema, IntPtr.Size * 4, Utf8("account"));

            var glib = NativeLibrary.Load(GLibLibrary);
            // The table uses GLib's own string hash and equality functions and no destroy
            // functions. Unref therefore releases only the table, while the keys and values stay
            // owned by the strings list, which is freed after the table.
            attributes = g_hash_table_new(NativeLibrary.GetExport(glib, "g_str_hash"), NativeLibrary.GetExport(glib, "g_str_equal"));
            g_hash_table_insert(attributes, Utf8("service"), Utf8(service));
            g_hash_table_insert(attributes, Utf8("account"), Utf8(account));
            // The delegate runs inside the try, so a libsecret entry point that fails to bind on
            // its first call also becomes SecretBackendUnavailableException.
            return call(schema, attributes);
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            throw new SecretBackendUnavailableException("libsecret is not installed.", ex);
        }
        finally
        {
            if (attributes != IntPtr.Zero) g_hash_table_unref(attributes);
            if (schema != IntPtr.Zero) Marshal.FreeHGlobal(schema);
            foreach (var p in strings) Marshal.FreeCoTaskMem(p);
        }
    }

    /// <summary>
    /// A GError holds a 32-bit domain and a 32-bit code before its message pointer, so the pointer
    /// is read at offset 8. The message is copied before g_error_free releases the error.
    /// </summary>
    private static void ThrowOnError(IntPtr error)
    {
        if (error == IntPtr.Zero) return;
        // GError: domain (guint32), code (gint), message (gchar*).
        var message = Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(error, 8)) ?? "Secret Service error.";
        g_error_free(error);
        throw new SecretBackendUnavailableException(message, null);
    }

    [DllImport(SecretLibrary)]
    private static extern IntPtr secret_password_lookupv_sync(IntPtr schema, IntPtr attributes, IntPtr cancellable, ref IntPtr error);

    [DllImport(SecretLibrary)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool secret_password_storev_sync(IntPtr schema, IntPtr attributes,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string collection, [MarshalAs(UnmanagedType.LPUTF8Str)] string label,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string password, IntPtr cancellable, ref IntPtr error);

    [DllImport(SecretLibrary)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool secret_password_clearv_sync(IntPtr schema, IntPtr attributes, IntPtr cancellable, ref IntPtr error);

    [DllImport(SecretLibrary)]
    private static extern void secret_password_free(IntPtr password);

    [DllImport(GLibLibrary)]
    private static extern IntPtr g_hash_table_new(IntPtr hashFunc, IntPtr equalFunc);

    [DllImport(GLibLibrary)]
    private static extern void g_hash_table_insert(IntPtr table, IntPtr key, IntPtr value);

    [DllImport(GLibLibrary)]
    private static extern void g_hash_table_unref(IntPtr table);

    [DllImport(GLibLibrary)]
    private static extern void g_error_free(IntPtr error);
}
