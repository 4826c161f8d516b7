namespace GalneRen.Core.Security;

/// <summary>
/// Decides, before anything is opened, whether an existing workspace can be read with a key that is
/// known to be valid. Without this an unreadable protected store and a genuinely new workspace look
/// exactly the same to the caller.
///
/// <para>
/// The states are deliberately distinct. <see cref="WorkspaceKeyState.Unknown"/> is
/// the answer when secure storage cannot be queried at all, which is usually a transient condition
/// rather than a property of the data. It is kept separate from
/// <see cref="WorkspaceKeyState.Unreadable"/> so that every caller can treat it as "leave the
/// files alone and ask again later".
/// </para>
/// </summary>
public sealed class WorkspaceKeyGate
{
    private string _workspaceRoot;
    private System.Collections.Generic.IReadOnlySet<string> _retainedEntries;
    private System.Func<bool> _keyAccessible;
    private System.Func<string> _readKey;
    private System.Func<bool> _databaseExists;

    /// <param name="retainedEntries">Top-level workspace entries that belong to things other than the
    /// database and must survive it being removed.</param>
    /// <param name="keyAccessible">False when secure storage cannot currently be queried; this reads as
    /// "not ready yet", not as "no key".</param>
    public WorkspaceKeyGate(string workspaceRoot, System.Collections.Generic.IReadOnlySet<string> retainedEntries, System.Func<bool> keyAccessible, System.Func<string> readKey, System.Func<bool> databaseExists)
    {
        _workspaceRoot = workspaceRoot;
        _retainedEntries = retainedEntries;
        _keyAccessible = keyAccessible;
        _readKey = readKey;
        _databaseExists = databaseExists;
    }

    public WorkspaceKeyState Evaluate()
    {
        string key;
        try
        {
            // A throwing secure store is treated like an inaccessible one, so neither can ever be
            // mistaken for a missing key.
            if (!_keyAccessible()) return WorkspaceKeyState.Unknown;
            key = _readKey();
        }
        catch
        {
            return WorkspaceKeyState.Unknown;
        }

        // A key is present: it decides on its own, and the database is not consulted.
        if (!string.IsNullOrEmpty(key))
        {
            return IsUsableKey(key) ? WorkspaceKeyState.Ready : WorkspaceKeyState.Unreadable;
        }

        // No key but an existing database means the data cannot be opened; only the absence of
        // both counts as a new workspace.
        return _databaseExists() ? WorkspaceKeyState.Unreadable : WorkspaceKeyState.Fresh;
    }

    /// <summary>Removes files left by an abandoned earlier setup, then clears the marker.</summary>
    public System.Collections.Generic.IReadOnlyList<Exception> DiscardLeftovers(System.Action clearMarker)
    {
        System.Collections.Generic.IReadOnlyList<Exception> failures;
        try
        {
            failures = DeleteWorkspaceEntries();
        }
        catch (Exception e)
        {
            // A directory that cannot even be enumerated is reported like any other failure.
            failures = new[] { e };
        }

        // Cleared even when some deletions failed; callers get the failures back to decide what to
        // report.
        clearMarker();
        return failures;
    }

    /// <summary>
    /// Discards a workspace whose key is known not to open it.
    /// </summary>
    /// <remarks>
    /// Protect-before-clear. The marker and the key are what make a leftover workspace recognisable
    /// on the next access, so they are cleared only after the files have actually gone.
    /// </remarks>
    public void DiscardUnreadable(System.Action removeSecrets, System.Action clearMarker)
    {
        // Any deletion failure aborts before the secrets are removed, keeping the workspace
        // recognisable as unreadable on the next run.
        var failures = DeleteWorkspaceEntries();
        if (failures.Count > 0)
            throw new System.IO.IOException(
                "Workspace files could not be deleted completely.",
                new System.AggregateException(failures));
        if (_databaseExists())
            throw new System.IO.IOException("The unreadable database could not be deleted.");

        removeSecrets();
        clearMarker();

        // Read back after removal so a secure store that silently kept the key is reported rather
        // than ignored.
        if (!string.IsNullOrEmpty(_readKey()))
            throw new System.InvalidOperationException("The unusable key could not be removed from secure storage.");
    }

    /// <summary>Deletes every workspace entry not retained, recording failures rather than stopping at the first.</summary>
    public System.Collections.Generic.IReadOnlyList<Exception> DeleteWorkspaceEntries()
    {
        var failures = new System.Collections.Generic.List<Exception>();
        if (!System.IO.Directory.Exists(_workspaceRoot)) return failures;

        // Materialised first so that deleting entries does not disturb the enumeration.
        foreach (var entry in System.IO.Directory.EnumerateFileSystemEntries(_workspaceRoot).ToList())
        {
            var name = System.IO.Path.GetFileName(entry);

            // Dot-prefixed entries are always kept, whether or not they appear in the retained
            // set.
            if (name.StartsWith('.')) continue;
            if (_retainedEntries.Contains(name)) continue;

            try
            {
                if (System.IO.Directory.Exists(entry))
                    System.IO.Directory.Delete(entry, recursive: true);
                else
                    System.IO.File.Delete(entry);
            }
            catch (Exception ex)
            {
                failures.Add(ex);
            }
        }

        return failures;
    }

    /// <summary>True when the stored value is either a key ring or a single 32-byte key.</summary>
    public static bool IsUsableKey(string stored)
    {
        // A ring is usable only if it parses and its active key is 32 bytes; any parse failure
        // counts as unusable rather than throwing.
        if (KeyRingSerializer.LooksLikeRing(stored))
        {
            try { return KeyRingSerializer.Parse(stored).ActiveKey.Length == 32; }
            catch { return false; }
        }

        // Otherwise the value must be Base64 decoding to exactly 32 bytes, for example 44 Base64
        // characters with one trailing '='.
        try { return Convert.FromBase64String(stored).Length == 32; }
        catch (FormatException) { return false; }
    }
}
