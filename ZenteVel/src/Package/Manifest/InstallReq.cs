namespace ZenteVel.Package.Manifest
{
  //takes a device Key and fw type and device specificaiton and install type and gives the boolean answer as to whether that fw should be installed or not.
  public class InstallReq
  {
    private InstallType _Type;
    private IFwInstallCompare _Comparison;

    public InstallReq(InstallType Type, IFwInstallCompare Comparison)
    {
      _Type = Type;
      _Comparison = Comparison;
    }

    /// <summary>
    /// Get install type
    /// </summary>
    public InstallType Type { get { return _Type; } }

    /// <summary>
    /// get the comparer that can be used to automatically compare a device spec to see if the device is a valid candidate for installation.
    /// </summary>
    public IFwInstallCompare Comparer { get { return _Comparison; } }
  }
}
