/*
 * Pairs a firmware definition found by FwManifestMng.Find with whether its comparison was flagged
 * as an error.
 */
namespace ZenteVel.Package.Manifest
{
  public class FwManifestFindRetVal
  {
    private readonly FwManifestDef _FwManifestDef;
    private readonly bool _IsError;

    public FwManifestFindRetVal(FwManifestDef FwDef, bool IsError)
    {
      _FwManifestDef = FwDef;
      _IsError = IsError;
    }

    public FwManifestDef FwManifestDef { get { return _FwManifestDef; } }
    public bool IsError { get { return _IsError; } }
  }
}
