/*
 * String codes naming two data room problems: the data room is unavailable, or a path is invalid.
 */
namespace GalneRen.Server.Contracts;

public static class DataRoomProblemCodes
{
    public const string Unavailable = "dataroom_unavailable";
    public const string InvalidPath = "dataroom_invalid_path";
}
