using System;
using System.IO;
using System.Linq;
using System.Reflection;
using PdfSharp.Fonts;

// ============================================================================
// infrastructure/GalneRen.Infrastructure.Export/Rendering/OpenSansFontResolver.cs
//
// Schriftinfrastruktur: Open Sans (Google Fonts) ist als eingebettete
// Ressource in die Assembly eingebacken, damit kein Rendering auf den
// Schriften des Zielsystems angewiesen ist und die PDF unabhaengig vom Geraet
// identisch bleibt.
//  * PDF/UA-1 / PDF/A-4 verlangen eingebettete Schriften.
//  * Backup-Rekonstruktion: die PDF muss ohne App lesbar bleiben.
// ============================================================================

namespace GalneRen.Infrastructure.Export.Rendering;

/// <summary>
/// IFontResolver aus den eingebackenen Open-Sans-Dateien
/// (Gewichtung ueber den Dateinamen; der Ersatz-Fallback aus PdfSharp' eigenem
/// Resolver ist damit hinfaellig).
/// </summary>
internal sealed class OpenSansFontResolver : IFontResolver, IFontResolverMarker
{
    /// <summary>
    /// Guards the one-time assignment of the process-wide font resolver.
    /// </summary>
    private static readonly object Gate = new();

    private const string Family = "Open Sans";
    /// <summary>
    /// Face names are internal keys that pass from ResolveTypeface to GetFont; they must match
    /// between the two methods.
    /// </summary>
    private const string RegularFace = "OpenSans#Regular";
    private const string BoldFace = "OpenSans#Semibold";

    private static bool _registered;
    private static byte[]? _regular;
    private static byte[]? _bold;

    /// <summary>Einmal je Prozess registrieren; danach ist jede Schriftabfrage
    /// von unserem Resolver beantwortet.</summary>
    public static void EnsureRegistered()
    {
        // Fast path without locking once registration is done; the second check inside the lock
        // stops two threads both assigning the resolver.
        if (_registered)
        {
            return;
        }
        lock (Gate)
        {
            if (_registered)
            {
                return;
            }
            GlobalFontSettings.FontResolver = new OpenSansFontResolver();
            _registered = true;
        }
    }

    /// <summary>
    /// Family name and italic are ignored: every request maps to Open Sans, and italic text renders
    /// upright.
    /// </summary>
    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        => new(isBold ? BoldFace : RegularFace);

    /// <summary>
    /// Any face name other than the bold key gets the regular font.
    /// </summary>
    public byte[] GetFont(string faceName)
        => faceName == BoldFace
            ? Load("OpenSans-Semibold.ttf", ref _bold)
            : Load("OpenSans-Regular.ttf", ref _regular);

    /// <summary>Familienname der eingebetteten Schrift.</summary>
    public static string FamilyName => Family;

    /// <summary>
    /// The cache is filled without a lock; concurrent first calls may each read the resource, and
    /// the last one stored wins with identical bytes.
    /// </summary>
    private static byte[] Load(string fileName, ref byte[]? cache)
    {
        if (cache is not null)
        {
            return cache;
        }
        var assembly = typeof(OpenSansFontResolver).Assembly;
        // Matched by suffix because manifest resource names carry the assembly namespace prefix;
        // First throws if the file is not embedded.
        var resource = assembly.GetManifestResourceNames()
            .First(r => r.EndsWith(fileName, StringComparison.Ordinal));
        using var stream = assembly.GetManifestResourceStream(resource)!;
        using var ms = new MemoryStream();
        stream.CopyTo(ms);
        cache = ms.ToArray();
        return cache;
    }
}
