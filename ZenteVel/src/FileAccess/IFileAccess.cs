/*
 * Turns a path relative to one of the base folders into a full path.
 */
namespace ZenteVel.FileAccess
{
    public interface IFileAccess
    {
        string GetFullPath(ViewType BasePath, string RelativePath);
    }
}
