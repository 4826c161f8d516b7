/*
 * Three on/off switches for reminder kinds; each starts enabled in a new instance.
 */
namespace GalneRen.Core.Domain;

/// <summary>
/// Benachrichtigungseinstellungen — bewusst nur Art<em>en</em>.
/// </summary>
public sealed class NotificationPreference : EntityBase
{
    public bool AppointmentReminders { get; set; } = true;
    public bool FollowUpReminders { get; set; } = true;

    public bool TaskReminders { get; set; } = true;
}
