/*
 * Marks an install as either required or optional, nothing else.
 */
namespace ZenteVel.Package.Manifest
{
    public enum InstallType
    {
        Required,
        Optional
    }
}
