/*
 * Supplies the path of a scratch directory as a string.
 */
namespace GalneRen.Core.Abstractions;

public interface ISecureWorkspace
{
    string GetScratchDirectory();
}
