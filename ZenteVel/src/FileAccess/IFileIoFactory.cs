/*
 * Makes file accessors, either unbound or bound to the given URL or path.
 */
namespace ZenteVel.FileAccess
{
    public interface IFileIoFactory
    {
        IFileIO Create();

        IFileIO Create(string Url);
    }
}
