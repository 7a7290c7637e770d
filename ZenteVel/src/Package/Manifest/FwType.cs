/*
 * Names the two kinds of firmware: application and bootloader.
 */
namespace ZenteVel.Package.Manifest
{
    public enum FwType
    {
        App,
        Bootloader
    }
}
