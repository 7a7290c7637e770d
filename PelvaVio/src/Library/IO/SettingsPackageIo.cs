/*
 * Keeps a settings package as an in-memory copy, loaded from a file on first use or taken from a
 * caller's stream, and edits it through System.IO.Packaging. Most operations go through OpenExec.
 * It checks that the bytes are a ZIP and tells an OPC package (one with a content-types entry)
 * from a plain ZIP holding Settings.xml. It converts the plain ZIP by adding that settings part
 * and a package relationship, then runs the given action on the opened package; disposing the
 * package writes changes back into the memory copy. Settings parts form a chain: a package
 * relationship points at the first, and each part points at the next. Nothing reaches disk until
 * SaveToFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZenteVel;
using ZenteVel.Memory;
using System.Text;
using ZenteVel.Logging;
using ZenteVel.Setting;
using System.IO.Packaging;
using System.IO.Compression;
using ZenteVel.FileAccess;

namespace PelvaVio.Library.IO
{
    /// <summary>
    ///  Package that can open both ZIP and OPC formats. When a ZIP is opened,
    ///  the settings file is converted to OPC format. 
    /// </summary>
    public class SettingsPackageIo : IPackage
    {
        public const string MAIN_SETTINGS_PART_NAME = "/Settings.xml";
        public const string FILE_PREVIEW_PART_NAME = "/Preview/SettingsPreview.html";
        public const string SETTINGS_PROPERTIES_NAME = "/docProps/pririlio.xml";

        private const string OPC_TYPES_XML = "/[Content_Types].xml";

        private const string PACKAGE_SETTINGS_REL = "http://schemas.pririlio.ca/controllerSettings/2013/settings";
        private const string PACKAGE_FIRMWARE_REL = "http://schemas.pririlio.ca/controllerFirmware/2013/dfuFirmware";

        private const string PACKAGE_PREVIEW_REL = "http://schemas.pririlio.ca/controllerSettings/2016/relationships/preview";
        private const string PACKAGE_PROPERTIES_JALRIREX_REL = "http://schemas.pririlio.ca/controllerSettings/2016/relationships/properties";

        private const string XML_MIME = "text/xml";

        private const string SETTINGS_MIME = "application/vnd.ca.pririlio.configurator.settings";
        private const string DFU_MIME = "application/octet-stream";
        private const string HTML_MIME = "text/html";

        /// <summary>
        /// OpenExec returns OPC or ZIP after running the action; the error values mean the action
        /// was not run.
        /// </summary>
        public enum PackageType
        {
            OPC,
            ZIP,
            InvalidUrlError,
            InvalidPackageError,
            OtherError
        };

        private string _Url;
        private FileIO _Fio;
        private MemoryStream _MemStream;

        /// <summary>
        /// Builds a throwaway instance and opens it with no action, so a plain ZIP is converted
        /// only inside that instance's memory copy and the file itself is not written.
        /// </summary>
        public static bool IsSettingsFile(string Uri)
        {
            return new SettingsPackageIo(Uri).IsSettingsFile();
        }

        /// <summary>
        /// A null Url leaves no file behind the instance, so calls that load through OpenExec need
        /// a stream from LoadPackage first.
        /// </summary>
        public SettingsPackageIo(string Url)
        {
            _Url = Url;

            if (_Url != null)
            {
                _Fio = new FileIO(_Url);
            }
        }
        public SettingsPackageIo(MemoryStream MemStream)
        {
            _MemStream = MemStream;
        }

        /// <summary>
        /// Opening with FileMode.Create and disposing at once leaves an empty package in the
        /// stream, which the Add methods later reopen with FileMode.Open.
        /// </summary>
        public SettingsPackageIo()
        {
            _MemStream = new MemoryStream();

            using (Package pack = System.IO.Packaging.Package.Open(_MemStream, FileMode.Create, FileAccess.ReadWrite))
            {
                // Set up package    
            }
        }
        public MemoryStream MemStream
        {
            get
            {
                return _MemStream;
            }
        }
        public string Uri
        {
            get
            {
                return _Url;
            }
        }

        /// <summary>
        /// Copies from the source stream's current position and drops any file, so SaveToFile does
        /// nothing afterwards; the copy is left positioned at its end, and GetPackage and OpenExec
        /// rewind it.
        /// </summary>
        public void LoadPackage(Stream PackageStream)
        {
            _MemStream = new MemoryStream();
            PackageStream.CopyTo(_MemStream);

            _Fio = null;
            _Url = null;
        }

        /// <summary>
        /// Rewinds and returns the live memory stream itself, so anything the caller writes to it
        /// changes the package.
        /// </summary>
        public MemoryStream GetPackage()
        {
            _MemStream.Position = 0;
            return _MemStream;
        }


        /// <summary>
        /// Opens the memory copy directly, without the ZIP check or conversion done by OpenExec, so
        /// the stream must already hold a package, for example from the parameterless constructor;
        /// Settings is copied from its current position, so the caller rewinds it first.
        /// </summary>
        public void AddMainSettings(MemoryStream Settings)
        {
            using (Package pack = System.IO.Packaging.Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {            
                // Create the settings part
                AddMainSettings(pack, Settings);
            }
        }

        /// <summary>
        /// Follows the same pattern as AddMainSettings: PreviewPart is copied from its current
        /// position and the part is linked from the package root; a package that already has this
        /// part makes CreatePart fail.
        /// </summary>
        public void AddPreview(System.IO.MemoryStream PreviewPart)
        {
            using (Package pack = System.IO.Packaging.Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                // Create the preview part
                PackagePart previewPart = pack.CreatePart(new Uri(FILE_PREVIEW_PART_NAME,
                    UriKind.Relative), HTML_MIME, CompressionOption.Normal);

                PreviewPart.CopyTo(previewPart.GetStream());

                pack.CreateRelationship(previewPart.Uri,
                    TargetMode.Internal, PACKAGE_PREVIEW_REL);
            }
        }

        public void AddProperties(System.IO.MemoryStream PropertiesPart)
        {
            using (Package pack = System.IO.Packaging.Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                // Create the properties part
                PackagePart propertiesPart = pack.CreatePart(new Uri(SETTINGS_PROPERTIES_NAME,
                    UriKind.Relative), XML_MIME, CompressionOption.Normal);

                PropertiesPart.CopyTo(propertiesPart.GetStream());

                pack.CreateRelationship(propertiesPart.Uri,
                    TargetMode.Internal, PACKAGE_PROPERTIES_JALRIREX_REL);
            }
        }

        public void AddDataDump(Mem SettingsData)
        {
            using (Package pack = System.IO.Packaging.Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                new DataDumpPart().Create(pack, SettingsData);
            }
        }

        /// <summary>
        /// An empty Mem comes back when OpenExec fails and the action never runs.
        /// </summary>
        public Mem GetDataDump()
        {
            Mem dataDump = new Mem();

            OpenExec((Package pack) =>
            {
                dataDump = new DataDumpPart().ExtractMem(pack);
            });

            return dataDump;
        }

        public bool IsSettingsFile()
        {
            // A null action only checks and opens the package; for a plain ZIP the conversion
            // still happens in the memory copy.
            PackageType packType = OpenExec(null);

             if(packType == PackageType.OPC || packType == PackageType.ZIP)
            {
                return true;
            }

             return false;
        }
        /// <summary>
        /// Only the first package-level settings relationship, the head of the chain, is read. Null
        /// comes back when there is none or the package could not be opened; the return inside the
        /// lambda ends only the lambda.
        /// </summary>
        public Settings GetMainSettings()
        {
            Settings set = null;
            OpenExec((Package pack) =>
            {
                foreach (PackageRelationship r in pack.GetRelationshipsByType(PACKAGE_SETTINGS_REL))
                {
                    PackagePart setPart = pack.GetPart(r.TargetUri);

                    // Settings file is invalid. Exit.
                    if (setPart == null)
                    {
                        return;
                    }

                    SettingsFactory factory = new SettingsFactory();
                    factory.CreateSettingsFromXmlStream(setPart.GetStream(FileMode.Open));
                    set = factory.Settings;
                    break;
                }
            });
            return set;
        }
        /// <summary>
        /// Parses every part of the settings chain in chain order; null when the package has no
        /// settings relationship or OpenExec fails.
        /// </summary>
        public List<Settings> GetAllSettingsOc()
        {
            List<Settings> setList = null;
            OpenExec((Package pack) =>
            {
                setList = GetAllSettings(pack);

            });
            return setList;
        }

        /// <summary>
        /// Null when there is no firmware relationship or OpenExec fails.
        /// </summary>
        public MemoryStream GetFirmware()
        {
            MemoryStream dfuData = null;

            OpenExec((Package pack) =>
            {
                foreach (PackageRelationship r in pack.GetRelationshipsByType(PACKAGE_FIRMWARE_REL))
                {
                    PackagePart firmPart = pack.GetPart(r.TargetUri);

                    if (firmPart == null)
                    {
                        return;
                    }                    

                    dfuData = new MemoryStream();
                    // The part is opened once (a ReadWrite package refuses a second open) and
                    // copied whole; rewound, the returned stream is ready to read.
                    using (Stream s = firmPart.GetStream()) s.CopyTo(dfuData);
                    dfuData.Position = 0;
                    break;
                }
            });

            return dfuData;
        }

        /// <summary>
        /// The relationship Id carries the values: it is split on underscores, fields 1 and 2 are
        /// read as hexadecimal and field 3 as text, so an Id like x_1A_2_b gives 26, 2 and "b". An
        /// Id with fewer than four fields throws. With no firmware relationship, the default info
        /// with _IsValid false is returned.
        /// </summary>
        public PackFirmwareInfo GetFirmwareInfo()
        {
            PackFirmwareInfo pfi = new PackFirmwareInfo();
            pfi._IsValid = false;

            OpenExec((Package pack) =>
            {
                foreach (PackageRelationship r in pack.GetRelationshipsByType(PACKAGE_FIRMWARE_REL))
                {
                    PackagePart firmPart = pack.GetPart(r.TargetUri);

                    if (firmPart == null)
                    {
                        return;
                    }

                    pfi = new PackFirmwareInfo(firmPart.Uri.ToString(), Convert.ToInt32(r.Id.Split('_')[1], 16),
                        Convert.ToInt32(r.Id.Split('_')[2], 16), r.Id.Split('_')[3]);
                    break;
                }
            });

            return pfi;
        }

        /// <summary>
        /// Returns 1 if OpenExec fails before the action runs and 0 once the part and relationship
        /// exist. Earlier firmware is removed first, so afterwards the package holds this one
        /// firmware part. RelationshipId needs the underscore-separated shape that GetFirmwareInfo
        /// parses, and Firmware is copied from its current position.
        /// </summary>
        public int SaveFirmware(string PartName, MemoryStream Firmware, string RelationshipId)
        {
            int returnCode = 1;
            OpenExec((Package pack) =>
            {
                DeleteFirmware_Exec(pack);

                 // The part name has its spaces turned into underscores and gets no extension.
                 Uri firmUri = new Uri(CreateFirmwarePartUrl(PartName), UriKind.Relative);
                PackagePart firmwarePart = pack.CreatePart(firmUri,
                    DFU_MIME, CompressionOption.NotCompressed);

                Firmware.CopyTo(firmwarePart.GetStream());

                pack.CreateRelationship(firmUri,
                    TargetMode.Internal, PACKAGE_FIRMWARE_REL, RelationshipId);

                returnCode = 0;

            });
            return returnCode;
        }

        public void RemoveFirmware()
        {
            OpenExec((Package pack) =>
            {
                DeleteFirmware_Exec(pack);
             });
        }

        public List<SettingsPart> GetAllSettingsPartsInPackOc()
        {
            List<SettingsPart> parts = null;

            OpenExec((Package pack) =>
            {
                parts = GetAllSettingsPartsInPackage(pack);
            });

            return parts;
        }

        /// <summary>
        /// A null or empty list returns without loading or opening anything. Only the parts are
        /// deleted here; links between parts are set by AddSettingRelationshipChainsOc.
        /// </summary>
        public void DeleteSettingsPartsOc(List<SettingsPart> Parts)
        {
            if (Parts == null || Parts.Count == 0)
            {
                return;
            }

            OpenExec((Package pack) =>
            {
                foreach (SettingsPart sp in Parts)
                {
                    PackagePart pp = pack.GetPart(new Uri(sp.PartUrl, UriKind.Relative));

                    // If sp is valid, it will also be deleted
                    pack.DeletePart(new Uri(sp.PartUrl, UriKind.Relative));
                }
            });
        }

        /// <summary>
        /// Stores the data and fills in Part.PartUrl but links the part to nothing; its place in
        /// the chain comes from AddSettingRelationshipChainsOc.
        /// </summary>
        public void AddSettingsPartOc(SettingsPart Part, MemoryStream DataToStore)
        {
            OpenExec((Package pack) =>
            {
                AddSettingsPart(pack, Part, DataToStore);
            });
        }

        public void AddSettingRelationshipChainsOc(List<SettingsPart> SettingsPartChain)
        {
            OpenExec((Package pack) =>
            {
                AddSettingRelationshipChains(pack, SettingsPartChain);
            });
        }

        /// <summary>
        /// Writes only when the instance came from a file. When the file's extension equals the
        /// settings extension, the package goes to a sibling file named FileName plus ".image" in
        /// the same directory and the loaded file is untouched; otherwise the loaded file is
        /// overwritten.
        /// </summary>
        public void SaveToFile()
        {
            if (_Fio != null)
            {
                _MemStream.Seek(0, SeekOrigin.Begin);
                // Basic settings file requires this, since the plugin does not force this. 
                if (_Fio.FileExtension == Settings.GetExtension())
                {
                    FileIO.SaveTo(_MemStream, Path.Combine(_Fio.Directory, _Fio.FileName + ".image"));
                }
                else
                {
                    _Fio.Save(_MemStream);
                }
            }
        }

        #region Utility helper methods

        /// <summary>
        /// Example: "My Set" gives "/Settings/My_Set.xml".
        /// </summary>
        public string CreateSettingsPartUrl(string PartName)
        {
            return "/Settings/" + ConvertToValidName(PartName) + ".xml";
        }

        public string CreateFirmwarePartUrl(string PartName)
        {
            return "/Firmware/" + ConvertToValidName(PartName);
        }

        private List<ZenteVel.Setting.Settings> GetAllSettings(Package Pack)
        {
            List<SettingsPart> parts = GetAllSettingsPartsInPackage(Pack);
            if (parts != null)
            {
                List<Settings> setList = new List<Settings>(parts.Count);
                foreach (SettingsPart sp in parts)
                {
                    PackagePart pp = Pack.GetPart(new Uri(sp.PartUrl, UriKind.Relative));
                    SettingsFactory factory = new SettingsFactory();
                    factory.CreateSettingsFromXmlStream(pp.GetStream(System.IO.FileMode.Open));
                    setList.Add(factory.Settings);
                }
                return setList;
            }
            return null;
        }
        private string ConvertToValidName(string PartName)
        {
            StringBuilder sb = new StringBuilder(PartName.Length);

            foreach (char c in PartName)
            {
                if (c == ' ')
                {
                    sb.Append("_");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Ids and targets are gathered into lists first, and deletion starts only after the
        /// enumeration is finished; every firmware relationship is removed before the parts it
        /// points to.
        /// </summary>
        private void DeleteFirmware_Exec(Package Pack)
        {
            List<string> relIdList = new List<string>();
            List<Uri> uriList = new List<Uri>();
            foreach (PackageRelationship r in Pack.GetRelationshipsByType(PACKAGE_FIRMWARE_REL))
            {
                relIdList.Add(r.Id);
                uriList.Add(r.TargetUri);
            }

            foreach (string s in relIdList)
            {
                Pack.DeleteRelationship(s);
            }

            foreach (Uri u in uriList)
            {
                Pack.DeletePart(u);
            }
        }

        /// <summary>
        /// Makes the list order the chain. Each part loses its old outgoing settings relationships
        /// and gains one to the next part, and the last keeps none; for example, [A, B, C] gives A
        /// to B and B to C. The package-level link to the head is not changed here, and every URL
        /// must already name a part.
        /// </summary>
        private void AddSettingRelationshipChains(Package Pack, List<SettingsPart> SettingsPartChain)
        {
            for (int index = 0; index < SettingsPartChain.Count; index++)
            {
                PackagePart pp = Pack.GetPart(new Uri(SettingsPartChain[index].PartUrl, UriKind.Relative));

                List<string> relIdList = new List<string>();
                foreach (PackageRelationship r in pp.GetRelationshipsByType(PACKAGE_SETTINGS_REL))
                {
                    relIdList.Add(r.Id);
                }

                foreach (string s in relIdList)
                {
                    pp.DeleteRelationship(s);
                }

                if (index == SettingsPartChain.Count - 1)
                {
                    break;
                }
                else
                {
                    pp.CreateRelationship(new Uri(SettingsPartChain[index + 1].PartUrl, UriKind.Relative),
                        System.IO.Packaging.TargetMode.Internal, PACKAGE_SETTINGS_REL);
                }
            }
        }

        /// <summary>
        /// PartUrl is overwritten from PartName, so afterwards the caller's object holds the URL
        /// used; the data is rewound and copied whole.
        /// </summary>
        private void AddSettingsPart(Package Pack, SettingsPart Part, MemoryStream DataToStore)
        {
            Part.PartUrl = CreateSettingsPartUrl(Part.PartName);

            Uri newPart = new Uri(Part.PartUrl, UriKind.Relative);
            PackagePart settingsPart = Pack.CreatePart(
                        newPart,
                        SETTINGS_MIME, System.IO.Packaging.CompressionOption.Normal);

            DataToStore.Position = 0;
            DataToStore.CopyTo(settingsPart.GetStream());
        }

        /// <summary>
        /// Walks from the package relationship, following one outgoing settings relationship per
        /// part until a part has none. Entries carry only the URL, with a null name, and the result
        /// is null when the package has no valid head.
        /// </summary>
        private List<SettingsPart> GetAllSettingsPartsInPackage(Package Pack)
        {
            PackagePart firstPart = GetSettingsPartFromPackRel(Pack);

            if (firstPart != null)
            {
                List<SettingsPart> partList = new List<SettingsPart>();

                partList.Add(new SettingsPart(null, firstPart.Uri.ToString()));

                // Iterate through all the parts and load settings
                for (PackagePart partNext = GetSettingsPartFromPartRel(Pack, firstPart); partNext != null;
                    partNext = GetSettingsPartFromPartRel(Pack, partNext))
                {
                    partList.Add(new SettingsPart(null, partNext.Uri.ToString()));
                }
                return partList;
            }
            return null;
        }
        /// <summary>
        /// Returns null for a null part or one with no outgoing settings relationship; when there
        /// are several, only the first is followed.
        /// </summary>
        private PackagePart GetSettingsPartFromPartRel(Package Pack, PackagePart SettingsPart)
        {
            PackagePart part = null;
            if (SettingsPart != null)
            {
                foreach (PackageRelationship r in SettingsPart.GetRelationshipsByType(PACKAGE_SETTINGS_REL))
                {
                    // Only need to traverse one connection
                    part = Pack.GetPart(r.TargetUri);
                    break;
                }
            }
            return part;
        }
        /// <summary>
        /// Only the first package-level settings relationship is checked; if its target part is
        /// missing, null is returned and later relationships are not tried.
        /// </summary>
        private PackagePart GetSettingsPartFromPackRel(Package Pack)
        {
            PackagePart part = null;
            foreach (PackageRelationship r in Pack.GetRelationshipsByType(PACKAGE_SETTINGS_REL))
            {
                // This shouldn't happen, but
                // check if this relationship is valid.
                if (!Pack.PartExists(r.TargetUri))
                {
                    break;
                }
                else
                {
                    part = Pack.GetPart(r.TargetUri);
                    break;
                }
            }
            return part;
        }
        #endregion

        /// <summary>
        /// The file is loaded on first use only; after that every call works on the same memory
        /// copy. A failed load is logged and reported as OtherError without running the action.
        /// </summary>
        private PackageType OpenExec(Action<Package> Action)
        {
            if (_MemStream == null)
            {
                _MemStream = _Fio.Load();
            }

            if (_MemStream == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>OpenExec. Error loading file into stream");
                return PackageType.OtherError;
            }
            return OpenExecSteam(Action);
        }

        private PackageType OpenExecSteam(Action<Package> Action)
        {
            // IsZipFile restores the position, and the stream is rewound again before the
            // ZipArchive reads it; leaveOpen true keeps the memory copy usable after the archive
            // is disposed.
            _MemStream.Seek(0, SeekOrigin.Begin);
            if (!ZipArchiveHelper.IsZipFile(_MemStream))
            {
                //Not valid package
                Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>OpenExecSteam. Not a valid zip file.");
                return PackageType.InvalidPackageError;
            }

            MemoryStream mainSettings = null;
            _MemStream.Seek(0, SeekOrigin.Begin);
            PackageType packType;
            using (ZipArchive zip = new ZipArchive(_MemStream, ZipArchiveMode.Read, true))
            {
                //Verify Serialized Package
                packType = VerifyPackage(zip);

                // For a plain ZIP the settings entry is extracted now, while the ZipArchive is
                // still open, so it can be added as a package part below; any other type returns
                // before Package.Open.
                switch (packType)
                {
                    case PackageType.ZIP:
                        mainSettings = GetSettingsFromZip(zip);
                        break;
                    case PackageType.OPC:
                        // Fall though
                        break;
                    default:
                        Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>OpenExecSteam. Unknown package. Not Zip or OPC.");
                        return packType;
                }
            }

            _MemStream.Seek(0, SeekOrigin.Begin);
            // Disposing the package at the end of this block writes the conversion and any change
            // made by Action back into the memory copy.
            using (Package pak = Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                if (pak == null)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>OpenExecSteam. Cannot open package.");
                    return PackageType.InvalidPackageError;
                }
                else
                {
                    // After conversion the saved package has a content-types entry, so later calls
                    // see OPC and the conversion runs once per memory copy.
                    if (packType == PackageType.ZIP)
                    {
                        ConvertZip(pak, mainSettings);
                    }

                    if (Action != null)
                    {
                        Action(pak);
                    }
                }
            }
            return packType;
        }

        private void ConvertZip(Package Pack, MemoryStream Settings)
        {
            AddMainSettings(Pack, Settings);
            Pack.Flush();
        }

        /// <summary>
        /// The part name is fixed, so a package that already holds /Settings.xml makes CreatePart
        /// fail. The new part is linked from the package root, which makes it the head of the
        /// settings chain, and Settings is copied from its current position.
        /// </summary>
        public void AddMainSettings(Package Pack, MemoryStream Settings)
        {
            // Create the settings part
            PackagePart settingsPart = Pack.CreatePart(new Uri(MAIN_SETTINGS_PART_NAME,
                UriKind.Relative), XML_MIME, CompressionOption.Normal);

            Settings.CopyTo(settingsPart.GetStream());
            // Add relationships                
            Pack.CreateRelationship(settingsPart.Uri,
                TargetMode.Internal, PACKAGE_SETTINGS_REL);
        }

        /// <summary>
        /// The content-types entry is checked first, so a ZIP that has both it and Settings.xml
        /// counts as OPC, and one with neither is invalid; entry lookup tolerates a leading slash
        /// and differences in case.
        /// </summary>
        private PackageType VerifyPackage(ZipArchive Zip)
        {
            // See if the file type is a zip or an OPC package. 
            if (ZipArchiveHelper.GetEntry(Zip, OPC_TYPES_XML) != null)
            {
                return PackageType.OPC;
            }

            // Check if settings file exists. 
            if (ZipArchiveHelper.GetEntry(Zip, MAIN_SETTINGS_PART_NAME) == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>VerifyPackage. Settings.xml does not exist in package.");
                return PackageType.InvalidPackageError;
            }
            return PackageType.ZIP;
        }

        private MemoryStream GetSettingsFromZip(ZipArchive Zip)
        {
            // Get the settings stream
            ZipArchiveEntry mainSettings = ZipArchiveHelper.GetEntry(Zip, MAIN_SETTINGS_PART_NAME);
            if (mainSettings == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>GetSettingsFromZip. Settings.xml does not exist in package.");
                return null;
            }                
            return ZipArchiveHelper.ExtractEntry(mainSettings);
        }
    }
}
