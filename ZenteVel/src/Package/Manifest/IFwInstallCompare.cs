/*
 * Compares a device's firmware specs, giving a FwInstallCompareRetVal result.
 */
namespace ZenteVel.Package.Manifest
{
    public interface IFwInstallCompare
    {
        FwInstallCompareRetVal Compare(DeviceFwSpecs FwSpecs);
    }
}
