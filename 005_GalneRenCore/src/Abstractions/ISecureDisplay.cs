/*
 * Platform hooks for screenshot protection and app switcher privacy support.
 */
namespace GalneRen.Core.Abstractions;

public interface ISecureDisplay
{
    void SetScreenshotProtection(bool enabled);
    bool SupportsAppSwitcherPrivacy { get; }
}
