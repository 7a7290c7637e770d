namespace PelvaVio.Library.IO
{
    /// <summary>
    /// One settings part of a package: the name it was added under and its part URI.
    /// </summary>
    public class SettingsPart
    {
        public SettingsPart(string PartName, string PartUrl)
        {
            this.PartName = PartName;
            this.PartUrl = PartUrl;
        }

        public string PartName { get; set; }

        public string PartUrl { get; set; }
    }
}
