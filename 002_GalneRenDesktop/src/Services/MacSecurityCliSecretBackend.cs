/*
 * Stores, reads and deletes Keychain generic passwords by running /usr/bin/security, keyed by the
 * service name given at construction and the account. Every call goes through Run, which captures
 * the tool's output and exit code. Only Set turns a failing exit into an exception; Get maps it to
 * null and Remove ignores it.
 */
using System.Diagnostics;

namespace GalneRen.Desktop.Services;

/// <summary>Secrets as generic passwords in the macOS Keychain, through the <c>security</c> tool.</summary>
public sealed class MacSecurityCliSecretBackend : ISecretBackend
{
    private readonly string _service;

    public MacSecurityCliSecretBackend(string service) => _service = service;

    public string? Get(string account)
    {
        var (code, stdout, _) = Run("find-generic-password", "-s", _service, "-a", account, "-w");
        // With -w, stdout holds only the value; a missing item exits non-zero.
        return code == 0 ? stdout.TrimEnd('\n') : null;
    }

    public void Set(string account, string value)
    {
        // -U replaces an existing item of the same service and account.
        var (code, _, stderr) = Run("add-generic-password", "-s", _service, "-a", account, "-w", value, "-U");
        if (code != 0) throw new SecretBackendUnavailableException(stderr.Trim(), null);
    }

    public void Remove(string account) => Run("delete-generic-password", "-s", _service, "-a", account);

    private static (int Code, string Stdout, string Stderr) Run(params string[] args)
    {
        var info = new ProcessStartInfo("/usr/bin/security")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        // ArgumentList passes each value as its own argument, so spaces or quotes in an account or
        // value need no escaping.
        foreach (var arg in args) info.ArgumentList.Add(arg);
        try
        {
            using var process = Process.Start(info) ?? throw new SecretBackendUnavailableException("The security tool did not start.", null);
            var stdout = process.StandardOutput.ReadToEnd();
            var stderr = process.StandardError.ReadToEnd();
            process.WaitForExit(5000);
            return (process.ExitCode, stdout, stderr);
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            // A Win32Exception from Process.Start, as when the tool cannot be launched, is
            // reported as the backend being unavailable, with the cause kept as the inner
            // exception.
            throw new SecretBackendUnavailableException("The security tool is not available.", ex);
        }
    }
}
