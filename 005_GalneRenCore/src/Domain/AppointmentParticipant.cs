namespace GalneRen.Core.Domain;

/// <summary>Eine Person, die zu einem Termin gehört, und ob sie anwesend war.</summary>
public sealed class AppointmentParticipant : EntityBase
{
    public Guid AppointmentId { get; set; }
    public bool WasPresent { get; set; }
}
