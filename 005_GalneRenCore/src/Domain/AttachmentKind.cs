/*
 * Attachment kinds with fixed values; Pdf is 0, so it is the default.
 */
namespace GalneRen.Core.Domain;

public enum AttachmentKind
{
    Pdf = 0,
    Image = 1,
    Text = 2,
    Other = 3
}
