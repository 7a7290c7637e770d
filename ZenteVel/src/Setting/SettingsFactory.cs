using System;
using System.IO;
using System.Xml;
using ZenteVel.FileAccess;
using ZenteVel.Logging;

namespace ZenteVel.Setting
{
    /// <summary>
    /// Reads a settings file written by Settings.Save. A zipped file is opened through the zip
    /// object set at start-up and its Settings.xml entry read.
    /// </summary>
    public class SettingsFactory
    {
        private const string ZIP_SETTINGS_ENTRY = "Settings.xml";

        private static IZipFactory _Zip;

        /// <summary>Null until a stream is read, and after an invalid one.</summary>
        public Settings Settings { get; private set; }

        public static void SetZipObject(IZipFactory Zip)
        {
            _Zip = Zip;
        }

        public void CreateSettingsFromXmlStream(Stream Input)
        {
            Settings = null;
            try
            {
                if (_Zip != null && IsZip(Input))
                {
                    IZip zip = _Zip.Create();
                    zip.Open(Input);
                    Input = zip[ZIP_SETTINGS_ENTRY];
                    if (Input == null)
                    {
                        return;
                    }
                }
                Settings = Settings.Load(Input);
            }
            catch (Exception ex) when (ex is XmlException || ex is FormatException || ex is ArgumentException)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, $"SettingsFactory>CreateSettingsFromXmlStream: invalid settings. {ex.Message}");
            }
        }

        private static bool IsZip(Stream Input)
        {
            if (!Input.CanSeek)
            {
                return false;
            }
            long start = Input.Position;
            bool isZip = Input.ReadByte() == 'P' && Input.ReadByte() == 'K';
            Input.Position = start;
            return isZip;
        }
    }
}
