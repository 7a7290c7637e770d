/*
 * Unit tests for the ZenteVel configuration library. They build values, sender records, saved
 * settings files, checksums and repeat groups, run them through the library's converters,
 * factories and UI items, and check the results. The constructor loads the unit tables into the
 * static UnitConverter, which the unit, quantity and sender tests all depend on. The private stubs
 * at the end (FactoryConfig, TextUtil, Source, Host) stand in for the host application: they
 * return fixed input types, unit keys, text limits and checksum sources, so each test controls
 * every input the library asks for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using customizerLib;
using Xunit;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Checksum;
using ZenteVel.ConfigSettings.Settings.Repeat;
using ZenteVel.ConfigSettings.Settings.Text;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Memory.Setting;
using ZenteVel.Sender.Factory;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.Table;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Setting;
using ZenteVel.Units;

namespace Program.Tests
{
    public class ZenteVelSettingsTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one. It resets the
        /// shared static converter with a freshly loaded Units.
        /// </summary>
        public ZenteVelSettingsTests()
        {
            Units units = new Units();
            units.Load();
            UnitConverter.Init(units);
        }

        [Fact]
        public void ValuesConvertAndCompare()
        {
            Assert.Equal(5d, new IntVal(5).ToDouble());
            Assert.Equal(new byte[] { 3, 0, 0, 0 }, new DoubleVal(2.6).ToByteArray());
            Assert.Equal(0x1234, ValConvert.ToInt(new ByteArrayVal(new byte[] { 0x34, 0x12 })));
            Assert.Throws<InvalidOperationException>(() => new StringVal("x").ToDouble());
            Assert.Throws<InvalidCastException>(() => ValConvert.ToActions(new StringVal("x")));
            Assert.Equal(new List<string> { "[Value][=][1]" }, ValConvert.ToActions(new ActionsVal("[Value][=][1]")));

            Assert.True(new BoolVal(false) == (Val)new BoolVal(false));
            // Equality depends on the value's type as well as its number, so a DoubleVal 5 and an
            // IntVal 5 differ.
            Assert.False(new DoubleVal(5) == (Val)new IntVal(5));
            Assert.Equal(100, new QuantityVal(212, "F").GetValueAs("C"), 9);

            // Lists of the same keys or codes in another order are one set entry; equality is symmetric.
            Assert.Single(new HashSet<object> { new KeyVal(new List<string> { "A", "B" }), new KeyVal(new List<string> { "B", "A" }) });
            // These checks also need hash codes that ignore order. Otherwise the HashSet would
            // keep both entries.
            Assert.Single(new HashSet<object> { new PermissionCodesVal(new[] { 1, 2 }), new PermissionCodesVal(new[] { 2, 1 }) });
            KeyVal ab = new KeyVal(new List<string> { "A", "B" });
            // Whichever way a single key and a key list compare, they must compare the same way
            // when the order is reversed.
            Assert.Equal(new KeyVal("A").Equals(ab), ab.Equals(new KeyVal("A")));

            // Bytes follow the J1939 DTC layout. SPN is 0x1234 plus the top three bits of 0xA5 (5)
            // shifted by 16, giving 4660 + 327680 = 332340. FMI is the low five bits of 0xA5,
            // which is 5. OC is 0x83 without its top bit, which is 3.
            J1939DtcVal dtc = new J1939DtcVal(new byte[] { 0x34, 0x12, 0xA5, 0x83 });
            Assert.Equal(new[] { 332340, 5, 3 }, new[] { dtc.Spn, dtc.Fmi, dtc.Oc });
            // A DTC needs four bytes, so a three-byte array must report IsValid false instead of
            // throwing.
            Assert.False(new J1939DtcVal(new byte[] { 1, 2, 3 }).IsValid);

            // Entries are split by commas. Each entry carries its modifiers in parentheses,
            // separated by semicolons, followed by the key.
            List<ModifyListItem> mods = new ModifySetListVal("M(Hide;Check)Key1,X(UnCheck)Key2").ToList();
            Assert.Equal(new[] { "Key1", "Key2" }, mods.Select(m => m.Key));
            Assert.Equal(new[] { "Hide", "Check" }, mods[0].Modifiers());
        }

        [Fact]
        public void UnitsConvertWithinAQuantityOnly()
        {
            double r;
            Assert.True(UnitConverter.ConvertUnits(212, "F", "C", out r));
            Assert.Equal(100, r, 9);
            Assert.True(UnitConverter.ConvertUnits(100, "kPa", "PSI", out r));
            Assert.Equal(14.5038, r, 4);
            Assert.True(UnitConverter.ConvertUnits(500, "mA", "A", out r));
            Assert.Equal(0.5, r, 9);
            Assert.False(UnitConverter.ConvertUnits(7, "F", "PSI", out r));
            Assert.Equal(7, r);

            Assert.Equal("m", UnitConverter.GetEquivalent(UnitSystem.Metric, "ft"));
            Assert.Equal("%", UnitConverter.GetEquivalent(UnitSystem.US, "%"));
            // A unit with no known equivalent yields the caller's fallback argument instead of an
            // error.
            Assert.Equal("base", UnitConverter.GetEquivalent(UnitSystem.US, "furlong", "base"));
        }

        [Fact]
        public void MemMapVersionCompatibility()
        {
            // Two supported memory map versions, 1.0 and 2.0, are the basis for every check below.
            ConfigXmlInfo info = new ConfigXmlInfo { MemMapVersions = new List<CVersion> { new CVersion("1.0"), new CVersion("2.0") } };

            Assert.True(info.SupportsMemMapVersion(new CVersion("2.0")));
            Assert.False(info.SupportsMemMapVersion(new CVersion("3.0")));
            // A list counts as supported when any one of its versions is supported, here 1.0.
            Assert.True(info.SupportsMemMapVersion(new List<CVersion> { new CVersion("3.0"), new CVersion("1.0") }));
            Assert.True(info.DoesNotSupportAnyOfTheseMemMapVersions(new List<CVersion> { new CVersion("3.0") }));
            Assert.False(info.MemMapVersionsGreaterThanThis(new CVersion("1.0")));
            Assert.True(info.MemMapVersionsGreaterThanOrEqualToThis(new CVersion("1.0")));
            Assert.True(info.MemMapVersionsLessThanThese(new List<CVersion> { new CVersion("2.1") }));
            // A ConfigXmlInfo with no versions set answers false, so an empty version list never
            // satisfies the comparison.
            Assert.False(new ConfigXmlInfo().MemMapVersionsLessThanOrEqualToThis(new CVersion("1.0")));
        }

        [Fact]
        public void TgCircuitSenderRecordRoundTrips()
        {
            // Layout written below fills the 80 bytes as follows: bytes 0 and 1, the name checksum
            // at 2, the name at 3..15, fifteen words at 16..45, fifteen words at 46..75, then
            // bytes 76..78. Byte 79 stays zero.
            byte[] record = new byte[80];
            record[0] = 3;
            record[1] = 1;
            WriteName(record, 3, 2);
            WriteWords(record, 16, 0, 250, 500, 1000);
            WriteWords(record, 46, 1000, 2000, 3500, 5000);
            record[76] = 7;
            record[77] = 250;
            // 2 | (1 << 4) is 18, which packs two small numbers into one byte.
            record[78] = 2 | (1 << 4);

            TgSenderFactory factory = new TgSenderFactory(Specs(), UnitSystem.US, new FactoryConfig());

            // CreateTable returns false on success. The refused record in
            // SenderRecordWithWrongChecksumIsRefused returns true.
            Assert.False(factory.CreateTable(record));
            Assert.Equal("kPa", factory.Table.YUnit);
            Assert.Equal(new double[] { 4, 8, 14, 20 }, factory.Table.XValues);
            Assert.Equal(250, factory.Table.CurrentResistorOhms);
            // The second stored Y word, 250, is expected to come back converted to kPa as 172.369.
            Assert.Equal(172.369, factory.Table.YValues[1], 3);
            Assert.False(factory.CreateData(factory.SenderName, record[2]));
            // Round trip: the bytes built back from the table must match the source record
            // exactly, byte 79 included.
            Assert.Equal(record, factory.SenderData);

            // A spec for the user's unit as well: the stored values still use the stored unit's.
            SenderYValSpecs specs = new SenderYValSpecs(new Dictionary<string, List<RoYValSpec>>
            {
                { "Pressure", new List<RoYValSpec> { new RoYValSpec("PSI", 0.1, 0, 0, 200), new RoYValSpec("kPa", 1, 0, 0, 1379) } }
            });
            TgSenderFactory withKpa = new TgSenderFactory(specs, UnitSystem.US, new FactoryConfig());
            Assert.False(withKpa.CreateTable(record));
            Assert.False(withKpa.CreateData(withKpa.SenderName, record[2]));
            // Adding a kPa spec must not change the stored bytes. Encoding still goes through the
            // unit the record was stored in.
            Assert.Equal(record, withKpa.SenderData);
        }

        [Fact]
        public void TgProSenderRecordRoundTripsWithYOffset()
        {
            // Layout: bytes 0..1, the text "F" at 2, the name checksum at 6, the name at 7..19, a
            // single word 20 at 20..21, fifteen words at 22..51, fifteen at 52..81, then bytes 82
            // and 83.
            byte[] record = new byte[84];
            record[0] = 9;
            record[1] = 4;
            Encoding.ASCII.GetBytes("F").CopyTo(record, 2);
            WriteName(record, 7, 6);
            WriteWords(record, 20, 20);
            WriteWords(record, 22, 0, 70, 140, 270);
            WriteWords(record, 52, 50, 100, 200, 400);
            record[82] = 1;
            record[83] = 5;

            // The trailing 4 matches record[1].
            TgProSenderFactory factory = new TgProSenderFactory(Specs(), UnitSystem.US, new FactoryConfig(), 4);

            Assert.False(factory.CreateTable(record));
            // Expected Y values are the stored words 0, 70, 140 and 270 each less 20, the single
            // word at byte 20, so 0 becomes -20.
            Assert.Equal(new double[] { -20, 50, 120, 250 }, factory.Table.YValues);
            // Expected X values are the words 50..400 scaled by 0.01.
            Assert.Equal(new double[] { 0.5, 1, 2, 4 }, factory.Table.XValues);
            Assert.False(factory.CreateData(factory.SenderName, record[6]));
            Assert.Equal(record, factory.SenderData);
        }

        [Fact]
        public void SenderRecordWithWrongChecksumIsRefused()
        {
            byte[] record = new byte[80];
            WriteName(record, 3, 2);
            WriteWords(record, 46, 1000, 2000);
            record[77] = 250;
            record[78] = 2;
            // Incrementing the stored name checksum makes it disagree with the name, so the
            // factory must refuse the record and build no table.
            record[2]++;

            TgSenderFactory factory = new TgSenderFactory(Specs(), UnitSystem.US, new FactoryConfig());

            Assert.True(factory.CreateTable(record));
            Assert.Null(factory.Table);
        }

        [Fact]
        public void SenderTableValidationRules()
        {
            // Key 5 gives the voltage input type from FactoryConfig. The table validates its X
            // values against it.
            List<AnalogInputType> inputs = new List<AnalogInputType> { new FactoryConfig().GetInputTypeForSender(5) };
            // Builds a table from matched X and Y arrays, processes it against the shared specs
            // and returns the first validation error found.
            Func<double[], double[], ValidationError> check = (x, y) =>
            {
                SenderTable table = new SenderTable(SenderType.Voltage, "Pressure", "V", "kPa", x, y, x.Length, inputs);
                table.Process(Specs());
                return table.Error;
            };

            Assert.Equal(ValidationError.NoError, check(new double[] { 1, 2 }, new double[] { 0, 1378 }));
            Assert.Equal(ValidationError.EmptyTable, check(new double[0], new double[0]));
            Assert.Equal(ValidationError.OnlyOneDatumPair, check(new double[] { 1 }, new double[] { 0 }));
            Assert.Equal(ValidationError.InputNotGreaterThanZero, check(new double[] { -1, 2 }, new double[] { 0, 1 }));
            Assert.Equal(ValidationError.InputNotUnique, check(new double[] { 2, 2 }, new double[] { 0, 1 }));
            // Both values are unique and positive, so only the 6 can cause this error, which lands
            // above the input type's range.
            Assert.Equal(ValidationError.NotEnoughInputToFitIn, check(new double[] { 1, 6 }, new double[] { 0, 1 }));
            Assert.Equal(ValidationError.OutputTooLarge, check(new double[] { 1, 2 }, new double[] { 0, 1380 }));
            Assert.Equal(ValidationError.OutputTooSmall, check(new double[] { 1, 2 }, new double[] { -1, 0 }));

            int ohms;
            // Accepted resistor values sit above 0 and below 1001. Text that does not parse is
            // rejected first.
            Assert.Equal(ValidationError.ResistorNotNumber, SenderTable.CurResistorValidate("ten", out ohms));
            Assert.Equal(ValidationError.ResistorTooSmall, SenderTable.CurResistorValidate("0", out ohms));
            Assert.Equal(ValidationError.ResistorTooLarge, SenderTable.CurResistorValidate("1001", out ohms));
        }

        [Fact]
        public void SettingsSavedToFileRestoreEqual()
        {
            SettingText saved = new SettingText { Key = "UnitName" };
            // Init with null host and parent is enough for a text setting; TextUtil supplies its
            // limits.
            saved.Init(null, null, new TextUtil());
            saved.UserText = "PUMP 1";
            Settings settings = new Settings();
            settings.Add(new SettingsXmlInfo
            {
                Key = "CFG_A",
                Version = new CVersion("1.2"),
                Rank = 10,
                MemoryMap = "MM_A",
                MemMapVersions = new List<CVersion> { new CVersion("1.0"), new CVersion("2.0") },
                DeviceKeys = new List<string> { "DEV1", "DEV2" }
            });
            // Writes this setting's entry into settings, so the saved file carries the UnitName
            // value.
            saved.GetSettingsDictionary(settings);
            settings.AddSetting("Empty", null);

            // The temp file is deleted in the finally block, even when an assertion fails.
            string path = Path.GetTempFileName();
            try
            {
                using (FileStream file = File.Create(path))
                {
                    settings.Save(file);
                }
                SettingsFactory factory = new SettingsFactory();
                using (FileStream file = File.OpenRead(path))
                {
                    factory.CreateSettingsFromXmlStream(file);
                }
                Settings restored = factory.Settings;

                SettingText target = new SettingText { Key = "UnitName" };
                target.Init(null, null, new TextUtil());
                List<string> changed = new List<string>();
                target.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                target.Update(restored["UnitName"], restored, new UpdateMode(true));
                Assert.Equal("PUMP 1", target.DisplayValueString);
                target.MaxLength = 12;
                target.Update(Encoding.ASCII.GetBytes("TANK"));
                Assert.Equal(2, changed.Count(p => p == "DisplayValueString"));
                Assert.Equal(settings.Data["UnitName"], restored.Data["UnitName"]);
                Assert.True(restored["Empty"].IsEmpty);
                // Looking up a key that was never saved must not throw. It returns an entry whose
                // Dict is null.
                Assert.Null(restored["Missing"].Dict);
                SettingsXmlInfo info = restored.GetInfo;
                // The header fields must survive the round trip. Device keys are joined so the
                // list compares as one string.
                Assert.Equal(new object[] { "CFG_A", new CVersion("1.2"), 10, "MM_A", "DEV1,DEV2" },
                    new object[] { info.Key, info.Version, info.Rank, info.MemoryMap, string.Join(",", info.DeviceKeys) });
                Assert.True(info.SupportsMemMapVersion(new CVersion("2.0")));
            }
            finally
            {
                File.Delete(path);
            }

            // Empty lists in the header come back empty.
            Settings emptyLists = new Settings();
            emptyLists.Add(new SettingsXmlInfo { Key = "CFG_B", MemMapVersions = new List<CVersion>(), DeviceKeys = new List<string>() });
            MemoryStream emptyListsFile = new MemoryStream();
            emptyLists.Save(emptyListsFile);
            SettingsFactory reopened = new SettingsFactory();
            // Reads from a copy of the saved bytes, so the stream is positioned at the start.
            reopened.CreateSettingsFromXmlStream(new MemoryStream(emptyListsFile.ToArray()));
            Assert.Empty(reopened.Settings.GetInfo.MemMapVersions);
            Assert.Empty(reopened.Settings.GetInfo.DeviceKeys);

            SettingsFactory invalid = new SettingsFactory();
            invalid.CreateSettingsFromXmlStream(new MemoryStream(Encoding.ASCII.GetBytes("not xml")));
            // Unparsable input leaves Settings null instead of throwing.
            Assert.Null(invalid.Settings);
        }

        [Fact]
        public void VerifyChecksumReadsAFourByteStoredChecksum()
        {
            // The stored checksum occupies four bytes at address 0 of the buffer passed to Update.
            List<sMem> location = new List<sMem> { new sMem { Address = 0, NumOfBytes = 4 } };
            byte[] data = { 1, 0, 0, 0 };
            Host host = new Host();
            ChecksumGenerator generator = new ChecksumGenerator();
            generator.Init(host, null, new Source { Checksum = new TgChecksum(4, 0, location, null) });
            // Host.FindControl returns this generator for any key, so the verifier locates it
            // through the host.
            host.Found = generator;
            VerifyChecksum verify = new VerifyChecksum();
            verify.Init(host, null, new Source());

            // The buffer is the four-byte checksum of data, in BitConverter's platform byte order,
            // followed by data itself.
            verify.Update(BitConverter.GetBytes((uint)generator.SetSrc.GetChecksumInfo().CalculateChecksum(data)).Concat(data).ToArray());

            Assert.True(verify.IsChecksumOk);
        }

        [Fact]
        public void RepeatGroupAddsAgainAfterAReadOrRestoreWithFewerItems()
        {
            SettingRepeatGroup group = new SettingRepeatGroup();
            group.Init(new Host(), null, new Source());
            group.TestAdd(new SettingRepeatGroupItem(group, null, 1));
            // Source allows one item, and this one-byte image fills the only slot. Adding must
            // still be possible afterwards, which the next assertion checks.
            group.Update(new byte[1]);
            Assert.True(group.CAddGroupedSettingsItem.CanExecute);

            group.TestAdd(new SettingRepeatGroupItem(group, null, 1));
            List<string> changed = new List<string>();
            group.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Settings restore = new Settings();
            restore.AddSetting("Group", new Dictionary<string, string> { { "Key", "Group" }, { "Count", "0" } });
            // Restoring a Count of 0 must raise exactly one GroupSettingsItems change and leave
            // adding enabled.
            group.Update(restore["Group"], restore, new UpdateMode(true));
            Assert.True(group.CAddGroupedSettingsItem.CanExecute);
            Assert.Equal(new[] { "GroupSettingsItems" }, changed);
        }

        /// <summary>
        /// Pressure specs are in PSI and temperature specs in F. Both sender record tests and the
        /// validation test share them.
        /// </summary>
        private static SenderYValSpecs Specs()
        {
            return new SenderYValSpecs(new Dictionary<string, List<RoYValSpec>>
            {
                { "Pressure", new List<RoYValSpec> { new RoYValSpec("PSI", 0.1, 0, 0, 200) } },
                { "Temperature", new List<RoYValSpec> { new RoYValSpec("F", 1, 0, -40, 300) } }
            });
        }

        /// <summary>Writes "SENDER" padded to 13 bytes at NameAt and its checksum at SumAt.</summary>
        private static void WriteName(byte[] Record, int NameAt, int SumAt)
        {
            byte[] name = Encoding.ASCII.GetBytes("SENDER".PadRight(13));
            name.CopyTo(Record, NameAt);
            // A one-byte TgChecksum over the 13 padded name bytes, matching what the sender
            // factories verify.
            Record[SumAt] = (byte)new TgChecksum(1, 0, null, null).CalculateChecksum(name);
        }

        /// <summary>Little-endian words from At, the last one repeated up to 15.</summary>
        private static void WriteWords(byte[] Record, int At, params int[] Words)
        {
            // A single word is written once. Otherwise fifteen words are written, 30 bytes from
            // At. For example, four words give words 0..3 followed by the last word repeated at
            // positions 4..14.
            int count = Words.Length == 1 ? 1 : 15;
            for (int i = 0; i < count; i++)
            {
                int word = Words[Math.Min(i, Words.Length - 1)];
                Record[At + 2 * i] = (byte)word;
                Record[At + 2 * i + 1] = (byte)(word >> 8);
            }
        }

        private class FactoryConfig : ISenderFactoryConfig
        {
            private readonly string[] _UnitTypes = { "None", "Pressure", "Temperature" };

            /// <summary>
            /// Key 2 returns the circuit input type used by the TG record, key 5 the voltage type,
            /// and any other key null.
            /// </summary>
            public AnalogInputType GetInputTypeForSender(byte Key)
            {
                switch (Key)
                {
                    case 2:
                        return new CircuitAnalogType(3, 2, 0.001, 4, 20);
                    case 5:
                        return new AnalogInputType(SenderType.Voltage, 9, 5, 0.01, 0, 5);
                    default:
                        return null;
                }
            }

            public string GetYaxisUnitTypeAsKey(byte Code)
            {
                // Codes 0..2 map to the three names. Higher codes throw instead of reading past
                // the array.
                if (Code >= _UnitTypes.Length)
                {
                    throw new ArgumentException("Unknown unit type code.");
                }
                return _UnitTypes[Code];
            }

            public int GetYaxisUnitTypeAsInt(string UnitType)
            {
                // Array.IndexOf returns -1 for a unit type that is not in the list.
                return Array.IndexOf(_UnitTypes, UnitType);
            }
        }

        private class TextUtil : ISettingTextUtil
        {
            /// <summary>
            /// Fixed limits for every text setting in these tests. A maximum length of 12 is enough
            /// for "PUMP 1" and "TANK".
            /// </summary>
            public int GetMaxLength() { return 12; }
            public ITextCharMaxWidth GetTextLen() { return new TextCharNoMaxWidth(); }
            public string GetDefaultEnabledSel() { return ""; }
            public void UpdateDisplayIndex(string Index) { }
            public IDataHandler GetDataHandler() { return null; }
            public bool GetCanStore() { return true; }
            public bool GetVisibility() { return true; }
            public RWType GetRwType() { return RWType.WRITEABLE; }
        }

        /// <summary>Source of a checksum, its check and a one-slot repeat group whose slots read empty.</summary>
        private class Source : TextUtil, IChecksumGeneratorUtil, IVerifyChecksumUtil, IRepeatGrpUtil, IRepeatGrpFill, IRepeatTypeHandler
        {
            /// <summary>
            /// Set per test. VerifyChecksumReadsAFourByteStoredChecksum gives it a four-byte
            /// TgChecksum, and every other use leaves it null.
            /// </summary>
            public IMemChecksum Checksum;
            public IMemChecksum GetChecksumInfo() { return Checksum; }
            public string GetChecksumGeneratorKey() { return "Sum"; }
            public ICfgUiHostCons CreateHost(IFindControl Parent, int Position) { return null; }
            public bool ChangeNotification(ICfgUiHostCons Child) { return false; }
            /// <summary>
            /// One item of one byte is all the repeat group test needs. Each sub-type and fill
            /// request returns this same object.
            /// </summary>
            public int MaxNumberOfItems() { return 1; }
            public int ItemDataSize() { return 1; }
            public string GetCompatibilityShimId() { return null; }
            public List<string> GetBaseSettingsKeys() { return null; }
            public IRepeatTypeHandler GetSubTypeHandler() { return this; }
            public IRepeatGrpFill GetFill(IFindControl Parent) { return this; }
            public void Fill(byte[] Image) { }
            /// <summary>
            /// Every slot passes the check, and the add, remove and read hooks return their input
            /// unchanged.
            /// </summary>
            public bool Check(int Index, byte[] Slot) { return true; }
            public void OnAddItem(List<int> Used, int Max, UiCulture Ui, Action<List<int>> NewPositions) { }
            public List<int> OnRemoveItem(List<int> Remaining) { return Remaining; }
            public List<int> OnReadFromDevice(List<int> Found) { return Found; }
        }

        private class Host : IConfigUiHost, IFindControl
        {
            /// <summary>
            /// Returned by FindControl whatever key is asked for. It stays null unless a test sets
            /// it.
            /// </summary>
            public ConfigUiItem Found;
            public UiCulture UiCulture { get { return null; } }
            public bool IsAdvancedModeActive { get { return false; } }
            public ICollection<int> ActivePermissionCodes { get { return null; } }
            public string ThemeId { get { return null; } }
            public IFindControl GetIFindControl() { return this; }
            public bool ChangeNotification(ConfigUiItem Item) { return false; }
            public ConfigUiItem FindControl(string Key) { return Found; }
        }
    }
}
