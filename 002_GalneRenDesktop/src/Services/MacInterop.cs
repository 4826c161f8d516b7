/*
 * Sets the app's Dock badge by sending Objective-C messages from C#. It looks up classes and
 * selectors by name, then calls objc_msgSend through three typed overloads that differ only in
 * their argument shape. SetDockBadge goes from NSApplication's shared instance to its Dock tile
 * and sets the badge label there, passing a null pointer to clear it.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace GalneRen.Desktop.Services;

/// <summary>The macOS calls the desktop makes directly, through the Objective-C runtime.</summary>
[SupportedOSPlatform("macos")]
internal static class MacInterop
{
    private const string ObjC = "/usr/lib/libobjc.dylib";

    [DllImport(ObjC)]
    private static extern IntPtr objc_getClass(string name);

    [DllImport(ObjC)]
    private static extern IntPtr sel_registerName(string name);

    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    private static extern IntPtr Send(IntPtr receiver, IntPtr selector);

    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    private static extern IntPtr Send(IntPtr receiver, IntPtr selector, IntPtr argument);

    /// <summary>
    /// The string overload lets the marshaller pass the label as a native C string, UTF-8 on macOS,
    /// which stringWithUTF8String: then turns into an NSString.
    /// </summary>
    [DllImport(ObjC, EntryPoint = "objc_msgSend")]
    private static extern IntPtr Send(IntPtr receiver, IntPtr selector, string argument);

    /// <summary>Shows <paramref name="label"/> on the app's Dock icon; an empty label clears it.</summary>
    public static void SetDockBadge(string label)
    {
        var app = Send(objc_getClass("NSApplication"), sel_registerName("sharedApplication"));
        var tile = Send(app, sel_registerName("dockTile"));
        var text = string.IsNullOrEmpty(label)
            ? IntPtr.Zero
            : Send(objc_getClass("NSString"), sel_registerName("stringWithUTF8String:"), label);
        Send(tile, sel_registerName("setBadgeLabel:"), text);
    }
}
