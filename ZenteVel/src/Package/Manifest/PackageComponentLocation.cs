namespace ZenteVel.Package.Manifest
{
    /// <summary>
    /// Where a component lies in its package: the entry is Url followed by FileName.
    /// </summary>
    public class PackageComponentLocation
    {
        public string FileName { get; set; }

        public string Url { get; set; }
    }
}
