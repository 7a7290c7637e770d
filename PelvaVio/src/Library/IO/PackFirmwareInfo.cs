namespace PelvaVio.Library.IO
{
    /// <summary>
    /// The firmware a settings package carries, as SettingsPackageIo.GetFirmwareInfo reads it from
    /// the firmware relationship. _IsValid is false when the package has no firmware.
    /// </summary>
    public class PackFirmwareInfo
    {
        public bool _IsValid;
        public int _Vid;
        public int _Pid;
        public string _PartUri;
        public string _Version;

        public PackFirmwareInfo()
        {
        }

        public PackFirmwareInfo(string PartUri, int Vid, int Pid, string Version)
        {
            _IsValid = true;
            _PartUri = PartUri;
            _Vid = Vid;
            _Pid = Pid;
            _Version = Version;
        }
    }
}
