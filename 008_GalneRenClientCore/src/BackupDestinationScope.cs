/*
 * Names two backup destination scopes: local device only or any location.
 */
namespace GalneRen.Client.Core;

public enum BackupDestinationScope
{
    LocalDeviceOnly,
    AnyLocation
}
