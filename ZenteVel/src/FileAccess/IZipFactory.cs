/*
 * Makes new zip readers, each of which is then opened with a stream.
 */
namespace ZenteVel.FileAccess
{
    public interface IZipFactory
    {
        IZip Create();
    }
}
