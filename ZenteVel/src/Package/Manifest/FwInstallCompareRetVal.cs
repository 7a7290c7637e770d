namespace ZenteVel.Package.Manifest
{
  /// <summary>The return value from the behavior/strategy, Firmware installation comparison</summary>
  public struct FwInstallCompareRetVal
  {
    private readonly bool _Value;
    private readonly bool _IsError;

    public FwInstallCompareRetVal(bool Value, bool IsError)
    {
      _Value = Value;
      _IsError = IsError;
    }

    public bool Value { get { return _Value; } }
    public bool IsError { get { return _IsError; } }
  }
}
