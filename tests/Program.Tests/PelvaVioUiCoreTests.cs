/*
 * Drives the configuration UI core from one inline XML config and configs derived from it.
 * ConfigUiHostFactory builds a setting tree for a config key. Tests change settings through that
 * tree and read the result back in one of three ways: as a memory image from GetInfoForWrite, as a
 * snapshot from GetSettings, or through a second host's Update. Each ConfigSource must stay
 * referenced while its hosts are in use, because the factory finds configs only through a
 * weak-reference buffer. The constructor initialises unit conversion before any host exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using PelvaVio.UiCore;
using PelvaVio.UiCore.ConfigMng;
using PelvaVio.UiCore.Settings.List.Errors;
using PelvaVio.UiCore.Settings.Password;
using RapidCoreDriverLib.Main;
using Xunit;
using ZenteVel.ConfigErrorInfo;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings.Number.Errors;
using ZenteVel.ConfigSettings.Settings.Text;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using ZenteVel.Units;

namespace Program.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the _A and _B sources and the unit setup are
    /// made again for every test.
    /// </summary>
    public class PelvaVioUiCoreTests
    {
        // Temp (0-1), Mode (2) and Extra (3) share a checksum at 4; the password block is 184-219.
        // Selecting Fan in Extra sets Temp to 30; Fan in Mode switches Limit to its hidden display.
        private const string ConfigA = @"
<Config Key='UI_A' Version='1.0' Rank='1' MemMapKey='MM_A' MemMapVersions='1.0' DeviceKeys='DEV_A'>
  <Groups>
    <SettingGroupUiItem Key='Main'>
      <SettingNumber Key='Temp'/>
      <SettingList Key='Mode'/>
      <SettingList Key='Extra'/>
      <SettingNumber Key='Limit'/>
      <IndexIfCond Key='LimitIfFan' Setting='Mode' Property='SettingsListCollectionValue' Op='EqualToAny' Value='Fan' Target='Limit' Index='1'/>
      <SettingGroupUiItem Key='Panel'><SettingNumber Key='PanelCode'/></SettingGroupUiItem>
    </SettingGroupUiItem>
  </Groups>
  <ListTypes><SelectionLists><SelectionList Key='ModeList'/></SelectionLists></ListTypes>
  <SettingMenuHooks><Password Key='Password'/></SettingMenuHooks>
  <Key Key='Temp'>
    <Displays><Display Index='0' CanStore='True' RWType='WRITEABLE' Gain='0.1' Offset='-40' Format='0.0' InternalUnits='C' EnabledDefaultValue='20'><MmiEntry Min='-40' Max='150' Interval='0.5'/></Display></Displays>
    <MemoryMaps><MemoryMap Index='0'><Mem Address='0' NumOfBytes='2'/>
      <Checksum><TgChecksum><Location><Mem Address='4' NumOfBytes='1'/></Location><Data><Mem Address='0' NumOfBytes='4'/></Data></TgChecksum></Checksum>
    </MemoryMap></MemoryMaps>
    <Triggers><TriggerGroup><Trigger Key='Extra' Property='SettingsListCollectionValue' Op='EqualToAny' Value='Fan' Result='[VisibilityCheckboxCheckedCacheValue][=][30]'/></TriggerGroup></Triggers>
  </Key>
  <Key Key='Mode'>
    <Displays><Display Index='0' CanStore='True' RWType='WRITEABLE' SelectionListKey='ModeList' EnabledDefaultSelection='Auto' Type='1' MaxItems='2'/></Displays>
    <MemoryMaps><MemoryMap Index='0'><Mem Address='2' NumOfBytes='1'/></MemoryMap></MemoryMaps>
  </Key>
  <Key Key='Extra'>
    <Displays><Display Index='0' CanStore='True' RWType='WRITEABLE' SelectionListKey='ModeList' EnabledDefaultSelection='Off' Type='1'/></Displays>
    <MemoryMaps><MemoryMap Index='0'><Mem Address='3' NumOfBytes='1'/></MemoryMap></MemoryMaps>
    <Events Register='Temp'/>
  </Key>
  <Key Key='ModeList'><SelectionList Type='Multiple' EmptySelection='Off'><Pairs>
    <Pair Key='Off' Value='00000000' LoneSelection='True'/><Pair Key='Auto' Value='00000001'/>
    <Pair Key='Fan' Value='00000010'/><Pair Key='Heat' Value='00000100' Exclusive='True'/></Pairs></SelectionList></Key>
  <Key Key='Limit'>
    <Displays><Display Index='0' Format='0' EnabledDefaultValue='10'><MmiEntry Min='0' Max='100'/></Display>
      <Display Index='1' Format='0' EnabledDefaultValue='10' Visible='False'><MmiEntry Min='0' Max='100'/></Display></Displays>
  </Key>
  <Key Key='PanelCode'>
    <Displays><Display Index='0' Format='0' EnabledDefaultValue='0'><MmiEntry Min='0' Max='9999'/></Display></Displays>
  </Key>
  <Key Key='Password'>
    <Displays><Display Index='0'><UserPassword><TgFrontPanel Key='PanelCode'/></UserPassword></Display></Displays>
    <MemoryMaps><MemoryMap Index='0'><Mem Address='184' NumOfBytes='36'/></MemoryMap></MemoryMaps>
  </Key>
</Config>";

        // Held so the weak-reference buffer of ConfigSource keeps the configs for GetConfig.
        private readonly ConfigSource _A = new ConfigSource(XElement.Parse(ConfigA));
        /// <summary>
        /// UI_B has the same layout as UI_A, but Temp is kept in Fahrenheit with a maximum of 300
        /// and an interval of 0.1, so restoring UI_A settings into it needs a unit conversion.
        /// </summary>
        private readonly ConfigSource _B = new ConfigSource(XElement.Parse(ConfigA.Replace("'UI_A'", "'UI_B'")
            .Replace("InternalUnits='C'", "InternalUnits='F'").Replace("Max='150' Interval='0.5'", "Max='300' Interval='0.1'")));

        /// <summary>
        /// Units are loaded and handed to UnitConverter first, because the Celsius-to-Fahrenheit
        /// conversion in SettingsRestoreAndConvertToAnotherConfig depends on it.
        /// </summary>
        public PelvaVioUiCoreTests()
        {
            Units units = new Units();
            units.Load();
            UnitConverter.Init(units);
        }

        [Fact]
        public void HostBuildsTheTreeAndFindsItemsByKey()
        {
            // The factory looks up the config by its Key attribute among the live sources, and the
            // root group Main becomes host.Settings.
            ConfigUiHost host = ConfigUiHostFactory.Create("UI_A");

            Assert.Equal("Main", host.Settings.Key);
            Assert.Equal(new List<string> { "DEV_A" }, host.ConfigInfo.DeviceKeys);
            // FindControl also searches nested groups: PanelCode sits inside the Panel group, the
            // Password menu hook comes back as a SettingPassword, and an unknown key gives null.
            Assert.IsType<SettingNumber>(host.FindControl("PanelCode"));
            Assert.IsType<SettingPassword>(host.FindControl("Password"));
            // A fresh Mode list holds its EnabledDefaultSelection, which is Auto.
            Assert.Equal(new List<string> { "Auto" }, ((SettingList)host.FindControl("Mode")).SelectedItems);
            Assert.Null(host.FindControl("Nothing"));

            // The visitor gathers only the number settings, in document order, including PanelCode
            // from the nested group.
            SettingsThatSupportUnitSystem numbers = new SettingsThatSupportUnitSystem();
            host.Visit(numbers);
            Assert.Equal(new[] { "Temp", "Limit", "PanelCode" }, numbers.Settings.Cast<SettingNumber>().Select(n => n.Key));
        }

        [Fact]
        public async Task MemoryImageAndPasswordRoundTrip()
        {
            // Fan is added to Mode's default Auto, giving Auto and Fan, while Extra gets Heat in
            // place of its default Off.
            ConfigUiHost host = ConfigUiHostFactory.Create("UI_A");
            ((SettingList)host.FindControl("Mode")).MakeSelection("Fan", true);
            ((SettingList)host.FindControl("Extra")).MakeSelection("Heat", true);
            SetNumber(host, "Temp", "25.5");
            ((SettingNumber)host.FindControl("PanelCode")).UserValue = "1234";
            // The password block takes its text from PanelCode through TgFrontPanel, so 1234 is
            // the text that gets hashed into it.
            SettingPassword password = (SettingPassword)host.FindControl("Password");
            password.IsPasswordEnabled = true;
            password.NumberOfTries = 5;

            // With a null argument, GetInfoForWrite fills each memory map from the current values
            // and then writes the checksum of bytes 0 to 3 into byte 4.
            Mem image = host.GetInfoForWrite(null);

            // Temp raw (25.5 + 40) / 0.1 = 655, Mode Auto|Fan, Extra Heat, checksum 0x100 - 0x98.
            Assert.Equal(new byte[] { 0x8F, 0x02, 0x03, 0x04, 0x68 }, DataSegment.GetBytes(image.GetSectionData(), 0, 5));
            // In the 36-byte password block at 184, the first 35 bytes hold the hash and byte 219
            // holds the number of tries.
            byte[] hash = DataSegment.GetBytes(image.GetSectionData(), 184, 35);
            // The hash validates only against the PanelCode text it was built from; any other code
            // fails.
            Assert.True(await new PasswordHash().ValidatePasswordAsnc("1234", hash));
            Assert.False(await new PasswordHash().ValidatePasswordAsnc("4321", hash));
            Assert.Equal(5, DataSegment.GetBytes(image.GetSectionData(), 219, 1)[0]);

            // A second host read from the image must recover every value; for Temp, the raw value
            // 655 decodes back to 25.5.
            ConfigUiHost read = ConfigUiHostFactory.Create("UI_A");
            read.Update(image);
            Assert.Equal("25.5", Stored(read, "Temp")["Value"]);
            Assert.Equal(new List<string> { "Auto", "Fan" }, ((SettingList)read.FindControl("Mode")).SelectedItems);
            Assert.Equal(new List<string> { "Heat" }, ((SettingList)read.FindControl("Extra")).SelectedItems);
            // The password's Enabled flag and its tries count both come back from the image.
            Assert.Equal(new[] { "True", "5" }, new[] { Stored(read, "Password")["Enabled"], Stored(read, "Password")["NumOfTries"] });
        }

        [Fact]
        public void SettingsRestoreAndConvertToAnotherConfig()
        {
            ConfigUiHost host = ConfigUiHostFactory.Create("UI_A");
            SetNumber(host, "Temp", "25.5");
            ((SettingList)host.FindControl("Mode")).MakeSelection("Fan", true);
            ((SettingPassword)host.FindControl("Password")).IsPasswordEnabled = true;
            // GetSettings produces one key/value dictionary per setting, plus the config info,
            // whose key names the source config.
            ZenteVel.Setting.Settings saved = host.GetSettings();
            Assert.Equal("UI_A", saved.GetInfo.Key);

            ConfigUiHost restored = ConfigUiHostFactory.Create("UI_A");
            // Updating the same config from the snapshot must give identical dictionaries for
            // every setting, including the list and password settings.
            restored.Update(saved);
            foreach (string key in new[] { "Temp", "Mode", "Extra", "Password" })
            {
                Assert.Equal(saved.Data[key], Stored(restored, key));
            }

            // UI_B keeps Temp in F, so the stored Celsius value is converted.
            ConfigUiHost converted = ConfigUiHostFactory.Create("UI_B");
            // Update here crosses configs: the UI_A values in the snapshot are matched to UI_B's
            // settings by key.
            converted.Update(saved);
            // 25.5 °C × 9/5 + 32 = 77.9 °F, which is within UI_B's maximum of 300 and fits its 0.1
            // interval; the stored unit becomes F.
            Assert.Equal(new[] { "77.9", "F" }, new[] { Stored(converted, "Temp")["Value"], Stored(converted, "Temp")["Unit"] });
            // A list selection is stored as its item keys joined by commas, in selection order.
            Assert.Equal("Auto,Fan", Stored(converted, "Mode")["Value"]);
            // The snapshot of the converted host names UI_B, not the config the data came from.
            Assert.Equal("UI_B", converted.GetSettings().GetInfo.Key);
        }

        [Fact]
        public void OutOfRangeValuesAndListLimitsAreRefused()
        {
            ConfigUiHost host = ConfigUiHostFactory.Create("UI_A");
            SettingNumber temp = (SettingNumber)host.FindControl("Temp");
            // 1000 is above Temp's Max of 150.
            temp.UserValue = "1000";
            Assert.IsType<SetNumOutOfRangeHighError>(temp.Error);
            // -1e300 lies below Min -40 and far outside any raw range, yet it still gives the low
            // range error.
            temp.UserValue = "-1e300";
            Assert.IsType<SetNumOutOfRangeLowError>(temp.Error);
            // Text that does not parse is reported as not a number.
            temp.UserValue = "abc";
            Assert.IsType<SetNumNotANumberError>(temp.Error);
            // None of the three refused values reached storage, so Temp keeps its
            // EnabledDefaultValue of 20.
            Assert.Equal("20", Stored(host, "Temp")["Value"]);

            SettingList mode = (SettingList)host.FindControl("Mode");
            SettingList extra = (SettingList)host.FindControl("Extra");
            // Extra takes Heat, which is Exclusive in ModeList, and Mode then holds Auto and Fan,
            // which is its MaxItems of 2.
            extra.MakeSelection("Heat", true);
            mode.MakeSelection("Fan", true);
            // CheckAndMakeSelection checks adding Heat against a copy of the current selection; a
            // third item breaks MaxItems and fails.
            List<IListSettingError> errors = mode.CheckAndMakeSelection("Heat", true, new List<string>(mode.SelectedItems)).ToList();
            Assert.Contains(errors, e => e is MoreThanMaxItemsSelectedError && e.Err == ErrorType.Failure);
            // Heat is already held by Extra, so that part is only a warning.
            Assert.Contains(errors, e => e is ItemAlreadySelectedWarn && e.Err == ErrorType.Warning);
            // Because the checks fail, MakeSelection leaves the list as it was.
            mode.MakeSelection("Heat", true);
            Assert.Equal(new List<string> { "Auto", "Fan" }, mode.SelectedItems);

            // Within the limit the exclusive item moves over: Extra loses it and falls back to Off.
            mode.MakeSelection("Fan", false);
            // After Fan is dropped there is a free slot, so the failure no longer applies and Heat
            // is taken.
            mode.MakeSelection("Heat", true);
            Assert.Equal(new List<string> { "Auto", "Heat" }, mode.SelectedItems);
            Assert.Equal(new List<string> { "Off" }, extra.SelectedItems);
            // A lone item replaces the others.
            mode.MakeSelection("Off", true);
            Assert.Equal(new List<string> { "Off" }, mode.SelectedItems);
        }

        [Fact]
        public void ListViewOkFollowsTheSelectionItOpensWith()
        {
            SettingList mode = (SettingList)ConfigUiHostFactory.Create("UI_A").FindControl("Mode");
            // NoPrompt lets the view be built without a window; the items come from ModeList,
            // built for the Mode setting.
            ListSelectionView view = new ListSelectionView(mode, new UiCulture(null, new NoPrompt()), mode.SelLst.ConstructListItems(mode));

            // Opening with three items already exceeds Mode's MaxItems of 2, so neither Ok nor
            // Apply can run.
            view.Show(new List<string> { "Auto", "Fan", "Heat" });
            Assert.False(view.CSetListViewOk.CanExecute);
            Assert.False(view.CSetListViewApply.CanExecute);
            // Reopening with a single item makes Ok available again.
            view.Show(new List<string> { "Auto" });
            Assert.True(view.CSetListViewOk.CanExecute);
        }

        [Fact]
        public void PasswordUpdatesNotifyTheView()
        {
            ConfigUiHost host = ConfigUiHostFactory.Create("UI_A");
            SettingPassword password = (SettingPassword)host.FindControl("Password");
            // The enabled password with 5 tries is saved both as a snapshot and as an image, so
            // the two update paths can be compared.
            password.IsPasswordEnabled = true;
            password.NumberOfTries = 5;
            ZenteVel.Setting.Settings saved = host.GetSettings();
            Mem image = host.GetInfoForWrite(null);

            ConfigUiHost read = ConfigUiHostFactory.Create("UI_A");
            // Property names are recorded in the order they are raised.
            List<string> changed = new List<string>();
            ((SettingPassword)read.FindControl("Password")).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Updating a default host from the snapshot changes both properties, and each is
            // raised once.
            read.Update(saved);
            Assert.Equal(new[] { "IsPasswordEnabled", "NumberOfTries" }, changed);
            changed.Clear();
            // The default image first returns the password to its defaults, so the update from the
            // written image changes both properties again; each update raises the pair in the same
            // order.
            read.Update(ConfigUiHostFactory.Create("UI_A").GetInfoForWrite(null));
            read.Update(image);
            Assert.Equal(new[] { "IsPasswordEnabled", "NumberOfTries", "IsPasswordEnabled", "NumberOfTries" }, changed);
        }

        [Fact]
        public void SenderTableIgnoresARepeatedRemove()
        {
            SenderUtilityView view = new SenderUtilityView();
            // The pairs get positions 1 and 2, each with a back reference to the view that removes
            // them.
            view.Pairs.Add(new DataPairView(1, view));
            view.Pairs.Add(new DataPairView(2, view));
            DataPairView first = view.Pairs[0];

            view.RemoveRequest(first);
            // A second remove of the same pair must leave the other pair alone.
            view.RemoveRequest(first);
            // The remaining pair, which was at position 2, is renumbered to 1.
            Assert.Equal(1, Assert.Single(view.Pairs).Position);
        }

        [Fact]
        public void ChangeNotificationAppliesTriggersAndConditions()
        {
            ConfigUiHost host = ConfigUiHostFactory.Create("UI_A");
            SettingNumber limit = (SettingNumber)host.FindControl("Limit");
            // On display 0 Limit is visible; display 1 is the hidden one.
            Assert.True(limit.IsVisible);

            ((SettingList)host.FindControl("Extra")).MakeSelection("Fan", true);
            // Choosing Fan in Extra fires the trigger on Temp, whose Result writes 30 into Temp's
            // cached value.
            Assert.Equal("30", Stored(host, "Temp")["Value"]);

            ((SettingList)host.FindControl("Mode")).MakeSelection("Fan", true);
            // Mode now contains Fan, so the LimitIfFan condition moves Limit to display index 1,
            // which is marked Visible False.
            Assert.Equal("1", limit.DisplayIndex);
            Assert.False(limit.IsVisible);
        }

        [Fact]
        public void CheckedMarkerReadsBackAsChecked()
        {
            // Temp's box writes -1, which its two bytes hold as FF FF.
            ConfigSource source = Derived("UI_C", "<MmiEntry Min='-40' Max='150' Interval='0.5'/>",
                "<MmiEntry Min='-40' Max='150' Interval='0.5'/><Disable Value='-1' Default='Unchecked'/>");
            // In UI_C, Temp has a Disable element, so it carries a checkbox alongside its value.
            ConfigUiHost host = ConfigUiHostFactory.Create("UI_C");
            // The 25.5 set here does not survive: once the box is checked, the read-back finds the
            // marker and the default value instead.
            SetNumber(host, "Temp", "25.5");
            ((SettingNumber)host.FindControl("Temp")).Checked = true;

            ConfigUiHost read = ConfigUiHostFactory.Create("UI_C");
            read.Update(host.GetInfoForWrite(null));
            // The reader recognises FF FF as the Disable value and checks the box.
            Assert.True(((SettingNumber)read.FindControl("Temp")).Checked);
            // While the box is checked the image holds no number, so Temp reads back at its
            // default of 20.
            Assert.Equal("20", Stored(read, "Temp")["Value"]);
            // Keeps the derived source referenced until the hosts are done, because the factory
            // finds it only through a weak reference.
            GC.KeepAlive(source);
        }

        [Fact]
        public void DisplayIndexChangeKeepsAValueWhoseUserUnitsDiffer()
        {
            // Limit's internal units are the ones the user's unit system converts away from.
            string units = PelvaVio.Main.UnitTypeChooser.GetUnitSystem() == UnitSystem.Metric ? "F" : "C";
            // Both Limit displays contain the replaced text, so both get the units; PanelCode's
            // default of 0 does not match it.
            ConfigSource source = Derived("UI_D", "Format='0' EnabledDefaultValue='10'", "Format='0' EnabledDefaultValue='10' InternalUnits='" + units + "'");
            ConfigUiHost host = ConfigUiHostFactory.Create("UI_D");
            // 50 is written in Limit's internal units.
            SetNumber(host, "Limit", "50");

            ((SettingList)host.FindControl("Mode")).MakeSelection("Fan", true);
            // The stored value stays 50 in internal units across the switch of display.
            Assert.Equal("1", ((SettingNumber)host.FindControl("Limit")).DisplayIndex);
            Assert.Equal("50", Stored(host, "Limit")["Value"]);
            GC.KeepAlive(source);
        }

        [Fact]
        public void SourcesReadPastAKeylessKeyAndAMissingDisplay()
        {
            // A Key element with no Key attribute is placed before Temp.
            XElement xml = XElement.Parse(ConfigA.Replace("<Key Key='Temp'>", "<Key/><Key Key='Temp'>"));
            // The info is read from the XML first and passed in, and the source must still index
            // the keys that follow the keyless one.
            ConfigSource source = new ConfigSource(xml, ConfigSource.GetConfigInfo(xml), false);
            Assert.NotNull(source.GetKeyXml("Mode"));

            // A text utility for a key the config lacks still answers, with a length that has no
            // maximum width.
            Assert.IsType<TextCharNoMaxWidth>(TextUtility.Create("Nothing", _A).GetTextLen());
        }

        [Fact]
        public void SchedulerTryParseReadsDatesAsParseDoes()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Runs under German culture, whose date format differs from that of the string.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                SchedulerXmlUtil util = new SchedulerXmlUtil("Nothing", _A);
                // TryParse must succeed and give the same DateTime that Parse gives for the same
                // text.
                Assert.True(util.TryParse("03/04/2020 10:00:00", out DateTime read));
                Assert.Equal(util.Parse("03/04/2020 10:00:00"), read);
            }
            finally
            {
                // Restored even when an assertion fails, so other tests keep the culture they
                // started with.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DefaultTaskWritesDefaultsOverADeviceImage()
        {
            // The eight-byte device image is filled with 0xAA, so every byte the defaults task
            // leaves alone stays recognisable.
            byte[] device = Enumerable.Repeat((byte)0xAA, 8).ToArray();
            // The task takes a config key and works on the data of the task handed to Start.
            ITask task = ConfigUiHost.CreateDefaultTask("UI_A");
            task.Start(new ImageTask(new Mem(new DataSegment(0, 8, device))), CancellationToken.None);

            Assert.Equal(TaskResult.Finished, task.TaskStatus());
            // Temp 20 is raw 600, Mode Auto, Extra Off, checksum, and the rest as read.
            Mem image = ((ITaskData)task).GetOutputDs();
            // The checksum is 0x100 − (0x58 + 0x02 + 0x01 + 0x00) = 0xA5.
            Assert.Equal(new byte[] { 0x58, 0x02, 0x01, 0x00, 0xA5, 0xAA, 0xAA, 0xAA }, DataSegment.GetBytes(image.GetSectionData(), 0, 8));
            Assert.Equal(0xFF, DataSegment.GetBytes(image.GetSectionData(), 219, 1)[0]);

            ITask noImage = ConfigUiHost.CreateDefaultTask("UI_A");
            // Without an image the predecessor reports no data, and the task ends in Error.
            noImage.Start(new ImageTask(null), CancellationToken.None);
            Assert.Equal(TaskResult.Error, noImage.TaskStatus());
        }

        /// <summary>Sets a number in its internal units, whatever units the user sees.</summary>
        private static void SetNumber(ConfigUiHost Host, string Key, string Value)
        {
            ((ISetVal)Host.FindControl(Key)).SetVal(PropertyId.VisibilityCheckboxCheckedCacheValue, new StringVal(Value));
        }

        /// <summary>ConfigA under another key, with one text replaced; the caller holds the source.</summary>
        private static ConfigSource Derived(string Key, string Text, string Replacement)
        {
            // Replace changes every occurrence of Text, which is how both Limit displays get their
            // units in DisplayIndexChangeKeepsAValueWhoseUserUnitsDiffer.
            return new ConfigSource(XElement.Parse(ConfigA.Replace("'UI_A'", "'" + Key + "'").Replace(Text, Replacement)));
        }

        /// <summary>
        /// Takes a fresh snapshot on each call and returns one setting's entries, such as Value,
        /// Unit, Enabled or NumOfTries.
        /// </summary>
        private static Dictionary<string, string> Stored(ConfigUiHost Host, string Key)
        {
            return Host.GetSettings().Data[Key];
        }

        /// <summary>
        /// A prompt that shows nothing, so ListSelectionView can be built in a test without a
        /// window.
        /// </summary>
        private class NoPrompt : IUiPrompt
        {
            public void ShowPrompt(object ViewModel) { }
            public void ClosePrompt() { }
        }

        /// <summary>The device read before the defaults task.</summary>
        private class ImageTask : TaskBase, ITaskData
        {
            /// <summary>
            /// Null when no device image was read.
            /// </summary>
            private readonly Mem _Image;

            public ImageTask(Mem Image)
            {
                _Image = Image;
            }

            /// <summary>
            /// Returning false when there is no image is what makes the defaults task end in Error.
            /// </summary>
            public bool IsDsAvailable() => _Image != null;
            public Mem GetOutputDs() => _Image;
            /// <summary>
            /// No settings snapshot is offered, and GetSettings returns null to match.
            /// </summary>
            public bool IsSettingsAvailable() => false;
            public ZenteVel.Setting.Settings GetSettings() => null;
        }
    }
}
