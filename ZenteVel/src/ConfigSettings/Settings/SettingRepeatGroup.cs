using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings.Repeat;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Units;
using RapidCoreDriverLib.Main;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings
{
    /// <summary>TG settings item code for the grouped list of settings that can be added or removed by the user.</summary>
    /// <remarks>TG devices and firmwares use different memory layouts for each item in these grouped lists.</remarks>
    public class SettingRepeatGroup : ConfigUiItem, ISettingInit, ISettingsGetDictionary, ISettingsGetData, ISettingsUpdate, IGetVal, ISetVal, ISetRepeatParent, IActChangeUnitSystem
    {
        /// <summary>One list item for each TG source repeat in the repeat group.</summary>
        private readonly List<SettingRepeatGroupItem> _Items = new List<SettingRepeatGroupItem>();
        /// <summary>Size of each item in bytes of device memory for the grouped settings list.</summary>
        private int _ItemDataSize = -1;
        /// <summary>Maximum number of items in the group.</summary>
        private int _MaxNumOfItems;

        /// <summary>Command to add an item to the group.</summary>
        private readonly Command _CAddGroupedSettingsItem;
        /// <summary>Data format handler to use for adding and removing items.</summary>
        private IRepeatTypeHandler _Handler;
        /// <summary>Data format handler to use for filling unused space in the device memory array.</summary>
        private IRepeatGrpFill _FillHandler;

        /// <summary>Unit system used for user display of the materials using unit system settings.</summary>
        private UnitSystem _UserUnitSystem;
        /// <summary>Unit system used for driver display of the materials using unit system settings.</summary>
        private UnitSystem _InternalUnitSystem;

        /// <summary>Unit system changes are enabled for user units.</summary>
        private bool _UserConvertUnits;
        /// <summary>Unit system changes are enabled for internal units.</summary>
        private bool _InternalConvertUnits;

        /// <summary>Initialize a new instance of this class.</summary>
        public SettingRepeatGroup()
        {
            this._CAddGroupedSettingsItem = new Command(this.CmdAddGroupedSettingsItem, true);
        }

        /// <summary>Gets a copy of the grouped list's current items.</summary>
        /// <remarks>Use the copy list as a change notification flag.</remarks>
        public List<SettingRepeatGroupItem> GroupSettingsItems
        {
            get{return new List<SettingRepeatGroupItem>(this._Items);}
        }

        /// <summary>
        ///     Gets the command to add an item to the group.
        /// </summary>
        public Command CAddGroupedSettingsItem
        {
            get { return this._CAddGroupedSettingsItem; }
        }

        /// <summary>Gets the utilities.</summary>
        private IRepeatGrpUtil Util
        {
            // Hard cast. A data source that does not implement IRepeatGrpUtil throws
            // InvalidCastException on first use.
            get { return (IRepeatGrpUtil)this._SetSrc; }
        }

        /// <summary>FOR ARTIFICIALLY ADDING ITEMS IN TEST. SHOULD NOT BE USED FOR OTHER PURPOSES</summary>
        /// <param name="Item">SettingRepeatGroupItem object containing the host for session settings: typically made for testing</param>
        public void TestAdd(SettingRepeatGroupItem Item)
        {
            // This skips the handler and unit-system setup that NewItemsToAdd performs, but still
            // keeps the add command in step with the maximum.
            this._Items.Add(Item);
            if (this._Items.Count >= this._MaxNumOfItems)
            {
                this._CAddGroupedSettingsItem.CanExecute = false;
            }
        }

        /// <summary>Handles the action to add a new item to the group.</summary>
        private void CmdAddGroupedSettingsItem()
        {
            // Passes the positions already in use so the handler can offer only free ones. The
            // chosen positions come back through NewItemsToAdd.
            this._Handler.OnAddItem(this._Items.Select(p => p.Position).ToList(), this._MaxNumOfItems,
                this._Host.UiCulture, this.NewItemsToAdd);
        }

        /// <summary>Handles the new items to add after using a choose dialog.</summary>
        /// <param name="Positions">One or more positions to add.</param>
        private void NewItemsToAdd(List<int> Positions)
        {
            foreach (int p in Positions)
            {
                // Positions from the handler are one-based, matching the slot layout in
                // GetLowLevelData.
                SettingRepeatGroupItem item = new SettingRepeatGroupItem(this, this.Util.CreateHost(this._Host.GetIFindControl(), p), p);
                this._Items.Add(item);
                // Without this step, an item created after a unit change keeps its default units,
                // because ChangeInternalUnitSystem and ChangeUserUnitSystem only reach items that
                // already exist.
                ChangeInternalUnitsForItem(item, this._InternalUnitSystem, this._InternalConvertUnits);
                ChangeUserUnitsForItem(item, this._UserUnitSystem, this._UserConvertUnits);
            }
            // Disables adding once the maximum is reached. Remove re-enables it.
            if (this._Items.Count >= this._MaxNumOfItems)
            {
                this._CAddGroupedSettingsItem.CanExecute = false;
            }
            this.NotifyPropertyChanged("GroupSettingsItems");
        }

        /// <inheritdoc />
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            // Runs after base.Init, which receives the data source that Util casts. The maximum,
            // the handler and the fill handler all come from it.
            this._MaxNumOfItems = this.Util.MaxNumberOfItems();
            this._Handler = this.Util.GetSubTypeHandler();
            this._FillHandler = this.Util.GetFill(this._Host.GetIFindControl());
        }

        /// <inheritdoc />
        /// <remarks>Always passes because the display control for the Setting group is always visible.</remarks>
        public bool CanWrite(bool SingleWrite)
        {
            return true;
        }

        /// <inheritdoc />
        /// <remarks>Concatenates all data from each item in the grouped settings list.</remarks>
        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            //Calculate total data size - must be consistent across all devices to know how to read back from the device
            if (this._ItemDataSize < 0)
            {
                this._ItemDataSize = this.Util.ItemDataSize();
            }
            // The array is always sized for the maximum item count, not the current count, so
            // every slot keeps a fixed offset. Example: 20 bytes per item and 6 items give 120
            // bytes.
            int reservedDataSize = this._ItemDataSize * this._MaxNumOfItems;
            byte[] data = new byte[reservedDataSize];

            //Prefill with empty flag values
            this._FillHandler.Fill(data);

            // With no items the array holds only fill values, which Update reads back as empty
            // slots.
            if (this._Items.Count != 0)
            {
                foreach (SettingRepeatGroupItem item in this._Items)
                {
                    //Create data array
                    Mem itemMem = item.Host.GetInfoForWrite(null);
                    itemMem.Format(false);
                    byte[] itemData = itemMem.ConvertToByteArray();
                    // Slot offset comes from the one-based position. Example: position 3 with
                    // 20-byte items starts at byte 40.
                    int address = (item.Position - 1) * this._ItemDataSize;
                    // This check only logs. The copy below still runs.
                    if (itemData.Length > this._ItemDataSize)
                    {
                        Log.Logger.LogEvent(LogEventType.Critical, 0, $"SettingRepeatGroup>GetLowLevelData: The item data length {itemData.Length} > _ItemDataSize for {this._Key} at address {address}.");
                    }

                    try
                    {
                        //Combine with other data
                        Array.Copy(itemData, 0, data, address, itemData.Length);
                    }
                    catch (ArgumentException)
                    {
                        Log.Logger.LogEvent(LogEventType.Critical, 0, $"SettingRepeatGroup>GetLowLevelData: Array.Copy argument exception for {this._Key} at address {address}. Source array length is {itemData.Length}. Destination array length is {data.Length}. The item data size is {this._ItemDataSize} and the max number of items is {this._MaxNumOfItems}.");
                        // Rethrows after logging the sizes, so the caller still sees the failure.
                        throw;
                    }
                }
            }
            // No second array is produced for this item.
            return new Tuple<byte[], byte[]>(data, null);
        }

        /// <summary>
        /// Allows settings values to be populated in a structure to be serialized.
        /// </summary>
        /// <param name="Populator">Settings instance to populate with setting values to be ingested later.</param>
        /// <exception cref="System.ArgumentNullException">Populator must have value</exception>
        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            //Add restore-point data
            if (Populator == null) { throw new ArgumentNullException(nameof(Populator)); }

            //Highest-position item will be always the last in this group set
            int totalKids = this._Items.Count == 0 ? 0 : this._Items.Max(x => x.Position);

            //Data organized as follows:
            //Key = GroupRepeatSize205, ItemPositions = 1,3,5, Children = GroupRepeatSize1,GroupRepeatSize2,GroupRepeatSize3, 
            //      ItemCount = 1, 1, 1, Count = 5
            var restore = new Dictionary<string, string>(2) { { "Key", this.Key },
                { "Count", totalKids.ToString(CultureInfo.InvariantCulture) } };
            // Count is the highest position, not the number of items. Example: items at 1, 3 and 5
            // save Count 5, ItemPositions 1,3,5, and five slots of children.
            if (totalKids > 0)
            {
                //Stuff into array to locate each item based on its position
                SettingRepeatGroupItem[] allViews = new SettingRepeatGroupItem[totalKids];
                foreach (SettingRepeatGroupItem item in this._Items)
                {
                    // Converts the one-based position to a zero-based slot. Slots with no item
                    // stay null.
                    allViews[item.Position - 1] = item;
                }

                //For missing positions, create a dummy object
                SettingRepeatGroupItem skeleton = null;
                // A placeholder is built only when there are gaps. Its settings fill the unused
                // slots, so ItemCount and Children have an entry for every slot up to Count.
                if (this._Items.Count < totalKids)
                {
                    skeleton = new SettingRepeatGroupItem(this, this.Util.CreateHost(this._Host.GetIFindControl(), 1), 1);
                }

                string allKids = "";
                string itemCount = "";
                string positions = "";
                // Covers every slot up to Count, gaps included, so GetItemSettings_New can find an
                // item's keys by summing the counts of earlier slots.
                for (int z = 0; z < totalKids; z++)
                {
                    //Get each child item's settings
                    ZenteVel.Setting.Settings kidItems = (allViews[z] != null) ? allViews[z].Host.GetSettings() : skeleton.Host.GetSettings();
                    itemCount = itemCount + kidItems.Data.Count.ToString(CultureInfo.InvariantCulture) + ",";
                    // Only real items are listed in ItemPositions. Gap slots add children and
                    // counts but no position.
                    if (allViews[z] != null)
                    {
                        positions = positions + allViews[z].Position.ToString(CultureInfo.InvariantCulture) + ",";
                    }

                    //Adjust key names to include position/association with parent key
                    foreach (KeyValuePair<string, Dictionary<string, string>> kid in kidItems.Data)
                    {
                        // Appends the one-based slot number to the child key. Example: key Rate in
                        // slot 3 becomes Rate3. GetItemSettings_New strips it again by length.
                        string childSetKey = kid.Value["Key"] + (z + 1).ToString(CultureInfo.InvariantCulture);
                        // Removed first because Dictionary.Add throws on an existing key. This
                        // rewrites the dictionary returned by the item's GetSettings.
                        kid.Value.Remove("Key");
                        kid.Value.Add("Key", childSetKey);
                        Populator.AddSetting(childSetKey, kid.Value);
                        allKids = allKids + childSetKey + ",";
                    }
                }
                //Won't be loading kids by position index, just by their key, so positions used in item order to load
                positions = positions.TrimEnd(',');
                allKids = allKids.TrimEnd(',');
                itemCount = itemCount.TrimEnd(',');
                restore.Add("ItemPositions", positions);
                restore.Add("Children", allKids);
                restore.Add("ItemCount", itemCount);
            }
            Populator.AddSetting(this.Key, restore);
        }

        /// <summary>
        ///     Determines whether this instance can use a device update to set a value.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance this instance can update; otherwise, <c>false</c>.
        /// </returns>
        public bool CanDoDeviceUpdate()
        {
            return true;
        }

        /// <summary>Update the grouped settings list with data from a device.</summary>
        /// <param name="Data">Data array.</param>
        /// <exception cref="System.ArgumentNullException">Data must have value.</exception>
        /// <remarks>Replaces current settings in the list.</remarks>
        public void Update(byte[] Data)
        {
            //Attempt to split data array apart into item data.
            if (Data == null) { throw new ArgumentNullException("Data"); }
            // Item size is read once from Util and cached. GetLowLevelData shares the same cache.
            if (this._ItemDataSize < 0)
            {
                this._ItemDataSize = this.Util.ItemDataSize();
            }

            // Device data replaces the whole list.
            this._Items.Clear();

            List<int> itemPositions = new List<int>();
            List<byte[]> itemData = new List<byte[]>();
            int index = 0;
            // Data is expected to be a whole multiple of the item size. A shorter last chunk makes
            // Array.Copy throw ArgumentException.
            while (index < Data.Length)
            {
                byte[] rawItemData = new byte[this._ItemDataSize];
                Array.Copy(Data, index, rawItemData, 0, this._ItemDataSize);
                // A chunk that matches the fill pattern is an empty slot. Other chunks become
                // items at position byte offset / item size + 1. Example: offset 40 with 20-byte
                // items is position 3.
                if (!this._FillHandler.Check(index + 1, rawItemData))
                {
                    //Have an item we know exists
                    itemPositions.Add((index / this._ItemDataSize) + 1);
                    itemData.Add(rawItemData);
                }
                index = index + this._ItemDataSize;
            }

            //Handler gets this group's current number of items so it can help recognize an item existence pattern
            //of items at the end of the array.  So, that call needs to occur before the items are added though the order
            //of item positions will be changed by the call.
            itemPositions = this._Handler.OnReadFromDevice(itemPositions);

            //Add items - itemPositions is in the same order as items that were read.
            for (int n = 0; n < itemPositions.Count; n++)
            {
                // Pairs itemData[n] with itemPositions[n] by index, so the handler's returned list
                // must not be longer than the list of chunks read. Each item host sees its chunk
                // at offset 0.
                DataSegment segment = new DataSegment(0, this._ItemDataSize, itemData[n]);
                SettingRepeatGroupItem item = new SettingRepeatGroupItem(this, this.Util.CreateHost(this._Host.GetIFindControl(), itemPositions[n]), itemPositions[n]);
                item.Host.Update(new Mem(segment));
                this._Items.Add(item);
                // Applies the current unit systems to the new items, as NewItemsToAdd does.
                ChangeInternalUnitsForItem(item, this._InternalUnitSystem, this._InternalConvertUnits);
                ChangeUserUnitsForItem(item, this._UserUnitSystem, this._UserConvertUnits);
            }
            // Adding stays possible below the maximum, also when the list was full before.
            this._CAddGroupedSettingsItem.CanExecute = this._Items.Count < this._MaxNumOfItems;
            this.NotifyPropertyChanged("GroupSettingsItems");
        }

        /// <summary>Update the grouped settings list with data from an external source.</summary>
        /// <param name="Data">Data for update.</param>
        /// <param name="FullSettingsData">Full settings data dictionary.</param>
        /// <param name="Mode"></param>
        /// <remarks>
        ///     Deletes the old settings in the setting group.
        /// </remarks>
        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData, UpdateMode Mode)
        {
            //Empty the list to start over
            this._Items.Clear();
            int totalKids = 0;
            // With no restore data, a recognized compatibility shim id gives a fixed item count.
            // Any other id leaves the count at 0 and the group empty.
            if (Data.IsEmpty)
            {
                switch(this.Util.GetCompatibilityShimId())
                {
                    case "TgDM1Msg":
                        totalKids = 30;
                        break;
                    case "TgDM1Hide":
                        totalKids = 6;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Count is the highest saved position, as written by GetSettingsDictionary.
                totalKids = Convert.ToInt32(Data["Count"], CultureInfo.InvariantCulture);
            }

            if (totalKids == 0)
            {
                //Exit because this group is empty
                this._CAddGroupedSettingsItem.CanExecute = this._Items.Count < this._MaxNumOfItems;
                this.NotifyPropertyChanged("GroupSettingsItems");
                return;
            }

            //The ItemPositions data item may be present and the Children data item may not.
            List<string> allKids = null;
            List<int> allCounts = new List<int>();
            // When Children is present, ItemCount must be present too, with one count per slot. A
            // missing Children leaves allKids null, which makes GenerateItems read the older
            // per-position key format.
            if (Data["Children"] != null)
            {
                allKids = new List<string>(Data["Children"].Split(','));
                foreach (string kCount in new List<string>(Data["ItemCount"].Split(',')))
                {
                    allCounts.Add(Convert.ToInt32(kCount, CultureInfo.InvariantCulture));
                }
            }

            //If old restore point, convert to new format - all items exist.
            List<int> positions = null;
            // Without ItemPositions, every position from 1 to Count is taken as filled. Example:
            // Count 4 gives 1, 2, 3, 4.
            if (Data["ItemPositions"] != null)
            {
                positions = new List<int>();
                foreach (string pos in new List<string>(Data["ItemPositions"].Split(',')))
                {
                    positions.Add(Convert.ToInt32(pos, CultureInfo.InvariantCulture));
                }
            }
            else
            {
                positions = Enumerable.Range(1, totalKids).ToList();
            }

            //Restore data may hold more items than allowed
            if (positions.Count > this._MaxNumOfItems)
            {
                //Keep the first items up to the maximum
                positions = positions.ToArray().Take(this._MaxNumOfItems).ToList();
            }

            //Make the items
            this.GenerateItems(positions, allKids, allCounts, FullSettingsData);

            //Disable adding more items once maximum is reached, and enable it while below it
            this._CAddGroupedSettingsItem.CanExecute = this._Items.Count < this._MaxNumOfItems;

            this.NotifyPropertyChanged("GroupSettingsItems");
        }

        /// <summary>Generates the items for this grouped settings list.</summary>
        /// <param name="ItemPositions">Item positions.</param>
        /// <param name="ChildrenSettingKeys">Keys for the settings in this item.</param>
        /// <param name="ItemChildrenCounts">The number of children per group item.</param>
        /// <param name="FullSettingsData">Full settings data dictionary.</param>
        private void GenerateItems(List<int> ItemPositions, List<string> ChildrenSettingKeys,
            List<int> ItemChildrenCounts, ZenteVel.Setting.Settings FullSettingsData)
        {
            for (int n = 0; n < ItemPositions.Count; n++)
            {
                // A non-null key list selects the newer format with counted children. Null selects
                // the older keys built from base key plus position.
                ZenteVel.Setting.Settings itemSettings = (null != ChildrenSettingKeys) ?
                    GetItemSettings_New(ItemPositions[n], ChildrenSettingKeys, ItemChildrenCounts, FullSettingsData) :
                    GetItemSettings_Old(ItemPositions[n], this.Util.GetBaseSettingsKeys(), FullSettingsData);
                itemSettings.Add(FullSettingsData.GetInfo);

                SettingRepeatGroupItem item = new SettingRepeatGroupItem(this,
                    this.Util.CreateHost(this._Host.GetIFindControl(), ItemPositions[n]), ItemPositions[n]);
                item.Host.Update(itemSettings);
                this._Items.Add(item);
                ChangeInternalUnitsForItem(item, this._InternalUnitSystem, this._InternalConvertUnits);
                ChangeUserUnitsForItem(item, this._UserUnitSystem, this._UserConvertUnits);
            }
        }

        /// <summary>Create a set of base settings based upon a specific item number.</summary>
        /// <param name="ListPosition">One-based position of this item in the list.</param>
        /// <param name="ChildrenSettingKeys">The keys for the children in this item.</param>
        /// <param name="ItemChildrenCounts">The number of children in each list item.</param>
        /// <param name="FullSettingsData">Full settings data dictionary.</param>
        /// <returns>Instance of settings.</returns>
        private static ZenteVel.Setting.Settings GetItemSettings_New(int ListPosition, List<string> ChildrenSettingKeys,
            List<int> ItemChildrenCounts, ZenteVel.Setting.Settings FullSettingsData)
        {
            int localStartIndex = 0;
            // Start index is the sum of the child counts of all earlier slots. Example: counts 2,
            // 3, 2 and position 3 give start 5 and take 2 keys.
            for (int i = 0; i < (ListPosition - 1); i++)
            {
                localStartIndex = localStartIndex + ItemChildrenCounts[i];
            }
            //Get the range of keys for this item
            List<string> thisPositionChildrenKeys = ChildrenSettingKeys.GetRange(localStartIndex, ItemChildrenCounts[ListPosition - 1]);
            ZenteVel.Setting.Settings itemSettings = new ZenteVel.Setting.Settings();
            foreach (string key in thisPositionChildrenKeys)
            {
                SetInfo info = FullSettingsData[key];
                // Strips as many trailing characters as the position has digits. Example: Rate12
                // at position 12 becomes Rate. Keys must end with their position, as
                // GetSettingsDictionary writes them.
                itemSettings.AddSetting(key.Substring(0, key.Length - ListPosition.ToString(CultureInfo.InvariantCulture).ToCharArray().Length), info.Dict);
            }
            itemSettings.Add(new SettingsXmlInfo());
            return itemSettings;
        }

        /// <summary>Creates item settings from grouped settings stored as repeat205SetInfo1,2,3,...</summary>
        /// <param name="ItemNum">Position in list of this item</param>
        /// <returns>Set of base settings</returns>
        /// <remarks>For compatibility with tgx Files</remarks>
        private static ZenteVel.Setting.Settings GetItemSettings_Old(int ItemNum, List<string> Keys, ZenteVel.Setting.Settings FullSettingsData)
        {
            ZenteVel.Setting.Settings itemSettings = new ZenteVel.Setting.Settings();
            foreach (string key in Keys)
            {
                // Old keys are the base key followed by the position number. Example: Rate plus 3
                // is Rate3.
                SetInfo info = FullSettingsData[key + ItemNum.ToString()];
                // Keys with no stored dictionary for this position are skipped rather than added
                // empty.
                if (null != info.Dict)
                {
                    itemSettings.AddSetting(key, info.Dict);
                }
            }
            itemSettings.Add(new SettingsXmlInfo());
            return itemSettings;
        }

        /// <summary>
        /// Gets the value for the setting as defined by the specified property.
        /// </summary>
        /// <param name="Property">Property ID for the value to get.</param>
        /// <returns></returns>
        public Val GetVal(PropertyId Property)
        {
            if (Property == PropertyId.Standard_Visibility)
            {
                return new VisibilityVal(this._IsVisible ? Visibility.Visible : Visibility.Collapsed);
            }
            return null;
        }

        /// <summary>
        /// Sets the value for the specified property.
        /// </summary>
        /// <param name="Property"></param>
        /// <param name="Value"></param>
        /// <returns>True if the value changed.</returns>
        public bool SetVal(PropertyId Property, Val Value)
        {
            bool changed = false;
            if (Property == PropertyId.Command_Standard_Notify)
            {
                foreach (SettingRepeatGroupItem item in this._Items)
                {
                    //Use return value so if any change occurs later on, it won't get stomped by a false
                    changed |= this.Util.ChangeNotification(item.Host);
                }
            }
            return changed;
        }

        /// <summary>Removes an item from the host.</summary>
        /// <param name="Item">The item to remove from the group.</param>
        public void Remove(SettingRepeatGroupItem Item)
        {
            // Removal is by reference. An item not in the list leaves it unchanged, but the
            // command and positions below still update.
            this._Items.Remove(Item);
            if (this._Items.Count < this._MaxNumOfItems)
            {
                this._CAddGroupedSettingsItem.CanExecute = true;
            }

            //Tell the derived type to make any position corrections because this group can have
            //more than one item per repeat.
            var changePositions = this._Handler.OnRemoveItem(this._Items.Select(p => p.Position).ToList());

            //Send new index back to remaining kids in repeat
            for (int i = 0; i < this._Items.Count; i++)
            {
                // The handler's list is read in the order of the remaining items and must hold at
                // least one entry per item.
                this._Items[i].Position = changePositions[i];
            }

            this.NotifyPropertyChanged("GroupSettingsItems");
        }

        /// <summary>
        /// Change the internal unit system for all unit-system-dependent settings AND their children.
        /// </summary>
        /// <param name="System">Unit system to use for internal units.</param>
        /// <param name="DoConvert">Indicates whether to do value conversions (versus just display).</param>
        /// <returns>True if any unit system change occurs.</returns>
        public bool ChangeInternalUnitSystem(UnitSystem System, bool DoConvert)
        {
            // Stored so that items added later by NewItemsToAdd or Update get the same unit
            // system.
            this._InternalUnitSystem = System;
            this._InternalConvertUnits = DoConvert;
            bool changed = false;
            foreach (SettingRepeatGroupItem item in this._Items)
            {
                changed |= ChangeInternalUnitsForItem(item, System, DoConvert);
            }
            return changed;
        }

        /// <summary>
        ///     Compute metric or US units for each unit group in the hierarchy.
        /// </summary>
        /// <param name="Item">Item with config units that need to be changed internally</param>
        /// <param name="System">Unit system</param>
        /// <param name="DoConvert">Convert units from all sources together</param>
        private static bool ChangeInternalUnitsForItem(SettingRepeatGroupItem Item, UnitSystem System, bool DoConvert)
        {
            bool changed = false;
            SettingsThatSupportUnitSystem collector = new SettingsThatSupportUnitSystem();
            // The visitor collects the unit-system-aware settings under the item's host.
            Item.Host.Visit(collector);
            foreach (IActChangeUnitSystem setting in collector.Settings)
            {
                // Internal units always switch with conversion off, whatever DoConvert is.
                changed |= setting.ChangeInternalUnitSystem(System, false);
            }
            return changed;
        }

        /// <summary>Change the user unit system for all unit-system-dependent settings AND their children.</summary>
        /// <param name="System">Unit system to use for user units.</param>
        /// <param name="DoConvert">Indicates whether to do value conversions (versus just display).</param>
        /// <returns>True if any unit system changes.</returns>
        public bool ChangeUserUnitSystem(UnitSystem System, bool DoConvert)
        {
            // Stored so that items added later get the same unit system.
            this._UserUnitSystem = System;
            this._UserConvertUnits = DoConvert;
            bool changed = false;
            foreach (SettingRepeatGroupItem item in this._Items)
            {
                changed |= ChangeUserUnitsForItem(item, System, DoConvert);
            }
            return changed;
        }

        /// <summary>
        ///     Compute metric or US units for each unit group in the hierarchy.
        /// </summary>
        /// <param name="Item">Item with config units that need to be changed</param>
        /// <param name="System">Unit system</param>
        /// <param name="DoConvert">Convert units from all sources together</param>
        private static bool ChangeUserUnitsForItem(SettingRepeatGroupItem Item, UnitSystem System, bool DoConvert)
        {
            bool changed = false;
            SettingsThatSupportUnitSystem collector = new SettingsThatSupportUnitSystem();
            Item.Host.Visit(collector);
            foreach (IActChangeUnitSystem setting in collector.Settings)
            {
                changed |= setting.ChangeUserUnitSystem(System, DoConvert);
            }
            return changed;
        }
    }
}
