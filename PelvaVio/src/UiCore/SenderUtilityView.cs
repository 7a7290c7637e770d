/*
 * Runs a modal dialog where the user edits a sender table as a list of X/Y data pairs, picks units
 * and, for circuit inputs, enters a 4-20mA resistor value. Open stores the supported input types
 * and Y-value specs, builds the window with this object as its data context, fills the unit lists
 * and blocks in ShowDialog. The OK and Apply toggles share one routine: it compares the edits with
 * the last accepted table, validates them, builds a new table and raises Update with it. Each
 * DataPairView calls back through IDataPairHolder to range-check its values and to ask for its own
 * removal. Closing the window by any route raises Close.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using ZenteVel.GUI;
using ZenteVel.Logging;
using SenderTypes = ZenteVel.Sender.InputType;
using RcSender = ZenteVel.Sender.Table;
using RcYValSpec = ZenteVel.Sender.YvalSpec;
using RcUnits = ZenteVel.Units;
using Mng = PelvaVio.GUI.Manager;

namespace PelvaVio.UiCore
{
    internal class SenderUtilityView : ViewBase, IDataPairHolder
    {
        private Window _Win;
        /// <summary>
        /// The last table accepted or passed to Open; IsChanged compares against it, and null makes
        /// every OK or Apply count as a change.
        /// </summary>
        private RcSender.SenderTable _OriginalSender;
        /// <summary>
        /// Y-value quantity name such as "Temperature"; it selects the Y unit list and, together
        /// with the selected unit, the spec used by CheckYValue.
        /// </summary>
        private string _YvalUnitType;
        /// <summary>
        /// Only element 0 is read: it sets the X unit, the sender type of a new table, and whether
        /// the resistor field applies. Open must set a non-empty list before any of these run.
        /// </summary>
        private List<SenderTypes.AnalogInputType> _SupportedTypes;
        private RcYValSpec.SenderYValSpecs _YvalSpecs;
        private ObservableCollection<DataPairView> _Pairs = new ObservableCollection<DataPairView>();
        /// <summary>
        /// Upper bound on pairs added through CAddNewDataPair; the command is disabled once the
        /// count reaches it.
        /// </summary>
        private const int MAX_TABLE_SIZE = 15;

        private readonly Command _CAddNewDataPair;


        //Sender X axis
        private List<string> _XaxisUnitsList;
        private string _XaxisUnitsSelectedItem;
        /// <summary>
        /// Resistor text shown when the loaded table has no positive resistor value; it stays text
        /// and is parsed only during validation and table creation.
        /// </summary>
        private string _CurrentRes = "240";

        //Sender Y axis
        private List<string> _YaxisUnitsList;
        private string _YaxisUnitsSelectedItem;
        private bool _ApplyIsChecked;
        private bool _OkIsChecked;
        private bool _CancelIsChecked;
        private string _MsgText;

        private const string NO_ERROR_MSG = "";
        /// <summary>
        /// Generic message shown for a pair with an unparsable number and for any validation error
        /// that ErrMsg does not map.
        /// </summary>
        private const string ERROR_MSG = "The sender table is invalid.";

        internal  SenderUtilityView()
        {
            _CAddNewDataPair = new Command(CmdAddNewDataPair, true);
        }

        internal event EventHandler Update;
        
        /// <summary>
        /// Raises Update with the new table as the sender argument and empty event args, so
        /// listeners must cast sender to read the table.
        /// </summary>
        private void OnUpdate(RcSender.SenderTable Table)
        {
            EventArgs e = new EventArgs();

            if (Update != null)
            {
                Update(Table, e);
            }
        }
        
        internal event EventHandler Close;
        
        /// <summary>
        /// Raised from the window's Closed handler with a null sender, whether the window closed
        /// through OK, Cancel or its own close button.
        /// </summary>
        private void OnClose()
        {
            EventArgs e = new EventArgs();

            if (Close != null)
            {
                Close(null, e);
            }
        }

        /// <summary>
        /// Gets the Data Pairs.
        /// </summary>
        public ObservableCollection<DataPairView> Pairs
        {
            get { return _Pairs; }
        }
        
        public bool Is4to20mAResistorVisible
        {
            get
            {
                // Only the first supported type decides: it must be Circuit and also a
                // CircuitAnalogType instance. This result also gates the resistor check in
                // IsChanged, the resistor validation in OkApplyAction and the resistor insert in
                // CreateUserTable.
                SenderTypes.AnalogInputType First = _SupportedTypes[0];
                if (First.InputType == SenderTypes.SenderType.Circuit)
                {
                    if(First is SenderTypes.CircuitAnalogType)
                        return true;
                }

                return false;
            }
        }

        public string CurrentRes
        {
            get
            {
                return _CurrentRes;
            }
            set
            {
                _CurrentRes = value;

                NotifyPropertyChanged("CurrentRes");
            }
        }

        /// <summary>
        /// Gets and sets X-axis units list.
        /// </summary>
        public List<string> XaxisUnitsList
        {
            get
            {
                return _XaxisUnitsList;
            }

            private set
            {
                _XaxisUnitsList = value;

                NotifyPropertyChanged("XaxisUnitsList");
            }
        }

        public string XaxisUnitsSelectedItem
        {
            get
            {
                return _XaxisUnitsSelectedItem;
            }

            set
            {
                _XaxisUnitsSelectedItem = value;

                NotifyPropertyChanged("XaxisUnitsSelectedItem");
                // Also raises a change for CurrentResVisibility, so a binding on that name
                // re-reads when the X unit changes.
                NotifyPropertyChanged("CurrentResVisibility");
            }
        }

        /// <summary>
        /// Derives the available units for a sender.
        /// </summary>
        public List<string> YaxisUnitsList
        {
            get
            {
                return _YaxisUnitsList;
            }
            private set
            {
                // Notifies only when a different list reference is assigned; UpdateYaxisUnits
                // always passes a new list, so each refill notifies.
                if (_YaxisUnitsList != value)
                {
                    _YaxisUnitsList = value;

                    NotifyPropertyChanged("YaxisUnitsList");
                }
            }
        }

        /// <summary>
        /// Gets or sets selected Y axis units item.
        /// </summary>
        public string YaxisUnitsSelectedItem
        {
            get
            {
                return _YaxisUnitsSelectedItem;
            }
            set
            {
                if (_YaxisUnitsSelectedItem != value)
                {
                    // Runs before the field changes, so ConvertUnitsPopup receives the old unit as
                    // source and the new one as target. Code that sets the unit without asking the
                    // user writes _YaxisUnitsSelectedItem directly, as LoadUserState and
                    // UpdateYaxisUnits do.
                    this.ConvertUnitsPopup(_YaxisUnitsSelectedItem, value);

                    _YaxisUnitsSelectedItem = value;

                    NotifyPropertyChanged("YaxisUnitsSelectedItem");
                }
            }
        }

        public bool ApplyIsChecked
        {
            get
            {
                return _ApplyIsChecked;
            }
            set
            {
                if (_ApplyIsChecked != value)
                {
                    _ApplyIsChecked = value;

                    NotifyPropertyChanged("ApplyIsChecked");

                    // Acts like a push button: after the action runs, the setter resets itself to
                    // false whatever the result, which re-enters this setter and raises a second
                    // change.
                    if (value)
                    {
                        OkApplyAction();
                        ApplyIsChecked = false;
                    }
                }
            }
        }

        public bool OkIsChecked
        {
            get
            {
                return _OkIsChecked;
            }
            set
            {
                if (_OkIsChecked != value)
                {
                    _OkIsChecked = value;

                    NotifyPropertyChanged("OkIsChecked");

                    // OkApplyAction returns true when an error message must stay visible; then the
                    // toggle is reset and the window stays open. On false (no change, or a valid
                    // table sent through Update) the window closes.
                    if (value)
                    {
                        if (OkApplyAction())
                        {
                            OkIsChecked = false;
                        }
                        else
                        {
                            _Win.Close();
                        }
                    }
                }
            }
        }

        public bool CancelIsChecked
        {
            get
            {
                return _CancelIsChecked;
            }
            set
            {
                if (_CancelIsChecked != value)
                {
                    _CancelIsChecked = value;

                    NotifyPropertyChanged("CancelIsChecked");

                    if (value)
                    {
                        // Closes without running OkApplyAction; the Closed handler then raises
                        // Close.
                        _Win.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the Message Text.
        /// </summary>
        public string MsgText
        {
            get
            {
                return _MsgText;
            }

            set
            {
                _MsgText = value;

                NotifyPropertyChanged("MsgText");
            }
        }

        public Command CAddNewDataPair
        {
            get { return _CAddNewDataPair; }
        }

        internal void Open(RcSender.SenderTable Table, RcYValSpec.SenderYValSpecs Specs)
        {
            // Stored first so that later IsChanged calls compare against the table being edited.
            _OriginalSender = Table;

            // Fills the pairs and selections first; the private Open then rebuilds the unit lists
            // and keeps Table.YUnit only if it appears in the list for Table.YUnitType.
            LoadUserState(Table);

            Open(Table.YUnitType, Table.AvailableInputTypes, Specs, Table.XUnit, Table.YUnit);
        }

        internal void Open(string YvalUnitType, List<SenderTypes.AnalogInputType> SupportedTypes, RcYValSpec.SenderYValSpecs Specs)
        {
            // Used for a new table: with no original sender and no preselected unit, the first
            // unit of each list is chosen and any OK or Apply counts as a change.
            Open(YvalUnitType, SupportedTypes, Specs, null, null);
        }

        private void Open(string YvalUnitType, List<SenderTypes.AnalogInputType> SupportedTypes, RcYValSpec.SenderYValSpecs Specs, string XUnit, string YUnit)
        {
            _YvalUnitType = YvalUnitType;
            _SupportedTypes = SupportedTypes;
            _YvalSpecs = Specs;

            // A new window is made on every call; _Win always refers to the latest one.
            _Win = new Window();
            _Win.Closed += _Win_Closed;

            _Win.DataContext = this;
            _Win.Style = (Style)Application.Current.TryFindResource("EditSenderWindow");
            // The window's content is this object and its look comes from the EditSenderWindow
            // style resource; if TryFindResource finds nothing, the style is null and the window
            // keeps its default style.
            _Win.Content = _Win.DataContext;
            _Win.Owner = Mng.GuiMng.GetMainWindow();
            _Win.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Replaces the X unit list and selects its first unit, which overrides the X unit set
            // by LoadUserState.
            UpdateXaxisUnits(_SupportedTypes[0].InputType);

            UpdateYaxisUnits(YvalUnitType, YUnit);

            // Blocks until the window closes; OK, Apply and Cancel all run inside this call.
            _Win.ShowDialog();
        }


        /// <summary>
        /// Reports a change when there is no original table, the Y unit differs, the pair count
        /// differs, any pair is invalid, any X or Y value differs at the same position, or (for
        /// circuit inputs) the resistor text fails to parse or differs. Example: an original with 3
        /// pairs against 4 pairs now returns true at the count check, before any values are
        /// compared.
        /// </summary>
        private bool IsChanged()
        {
            if (_OriginalSender == null)
            {
                return true;
            }

            if (_OriginalSender.YUnit != _YaxisUnitsSelectedItem)
            {
                return true;
            }

            if (_OriginalSender.NumOfEntries != _Pairs.Count)
            {
                return true;
            }

            for (int i = 0; i < _OriginalSender.NumOfEntries; i++)
            {
                // An invalid pair counts as a change so that OkApplyAction goes on to validation
                // instead of treating the table as unchanged.
                if (!_Pairs[i].IsValid)
                {
                    return true;
                }

                if (_OriginalSender.XValues[i] != _Pairs[i].XValue)
                {
                    return true;
                }

                if (_OriginalSender.YValues[i] != _Pairs[i].YValue)
                {
                    return true;
                }
            }

            if (Is4to20mAResistorVisible)
            {
                int resOhms;
                // Unparsable resistor text also counts as a change, so validation runs and reports
                // it.
                if (!int.TryParse(_CurrentRes, out resOhms) || _OriginalSender.CurrentResistorOhms != resOhms)
                {
                    return true;
                }
            }

            return false;
        }

        private void LoadUserState(RcSender.SenderTable Table)
        {
            if (Table == null)
            {
                return;
            }

            for (int i = 0; i < Table.NumOfEntries; i++)
            {
                // Positions are numbered from 1, e.g. the third entry gets position 3.
                _Pairs.Add(new DataPairView(Table.XValues[i], Table.YValues[i], i + 1, this));
            }

            // Disables adding when the loaded table is full, using the table's own size limit
            // rather than this class's constant.
            if (Table.NumOfEntries == Table.MAX_TABLE_SIZE)
            {
                _CAddNewDataPair.CanExecute = false;
            }

            XaxisUnitsSelectedItem = Table.XUnit;
            // Written to the field rather than the property so that loading does not pop up the
            // unit conversion question; the change notification is then raised by hand.
            _YaxisUnitsSelectedItem = Table.YUnit;
      
            NotifyPropertyChanged("YaxisUnitsSelectedItem");

            // Zero or negative values leave the "240" default in place.
            if (Table.CurrentResistorOhms > 0)
            {
                CurrentRes = Convert.ToString(Table.CurrentResistorOhms);
            }

            MsgText = NO_ERROR_MSG;
        }

        private void _Win_Closed(object sender, EventArgs e)
        {
            this.OnClose();
        }

        /// <summary>
        /// Maps the sender type to its single X unit and selects it; for any other type the list is
        /// emptied and the previous selection is left as it was.
        /// </summary>
        private void UpdateXaxisUnits(SenderTypes.SenderType SensorType)
        {
            List<string> Units = new List<string>();

            switch (SensorType)
            {
                case SenderTypes.SenderType.Resistive:
                    Units.Add("Ohms");
                    break;
                case SenderTypes.SenderType.Voltage:
                    Units.Add("V");
                    break;
                case SenderTypes.SenderType.Circuit:
                    Units.Add("mA");
                    break;
                default:
                    break;
            }

            XaxisUnitsList = Units;

            if (Units.Count > 0)
            {
                XaxisUnitsSelectedItem = Units[0];
            }
        }

        private void UpdateYaxisUnits(string YaxisUnitTypeSelectedItem, string SelectedUnit)
        {
            List<string> Units = new List<string>();

            switch (YaxisUnitTypeSelectedItem)
            {
                case "Temperature":
                    Units.Add("F");
                    Units.Add("C");
                    break;
                case "Pressure":
                    Units.Add("PSI");
                    Units.Add("kPa");
                    break;
                case "Level":
                    Units.Add("%");
                    break;
                case "Voltage":
                    Units.Add("V");
                    break;
                case "Current":
                    Units.Add("A");
                    break;
                case "Length":
                    Units.Add("ft");
                    Units.Add("m");
                    break;
                case "Speed":
                    Units.Add("RPM");
                    break;
                default:
                    break;
            }

            // The selection below is written to the field directly so switching lists never
            // triggers the conversion popup; when the list is empty the selection is left
            // unchanged.
            YaxisUnitsList = Units;

            if (Units.Count > 0)
            {
                // Keeps the requested unit only when it is in the new list, otherwise the first
                // entry wins: "kPa" under "Pressure" stays "kPa", while "C" under "Pressure"
                // becomes "PSI".
                if ((SelectedUnit != null) && (Units.IndexOf(SelectedUnit) > -1))
                {
                    _YaxisUnitsSelectedItem = SelectedUnit;
                }
                else
                {
                    _YaxisUnitsSelectedItem = Units[0];
                }

                NotifyPropertyChanged("YaxisUnitsSelectedItem");
            }
        }

        /// <summary>
        /// Return true if yes... want the error/warning msg window to stay up.
        /// </summary>
        private bool OkApplyAction()
        {
            // With no change there is nothing to apply: the message is cleared and false lets OK
            // close the window.
            if (IsChanged() == false)
            {
                MsgText = NO_ERROR_MSG;
                return false;
            }

            // Checks run in order and stop at the first failure: pair numbers, then the resistor
            // text, then the built table's own validation.
            foreach (DataPairView dp in _Pairs)
            {
                if (dp.IsValidNumber == false)
                {
                    MsgText = ERROR_MSG;
                    return true;
                }
            }

            if( Is4to20mAResistorVisible )
            {
                int resOhms = 0;
                // A resistor error is turned into text by ErrMsg, e.g. ResistorTooLarge gives the
                // 1 to 1000 Ohms message.
                RcSender.ValidationError errResV = RcSender.SenderTable.CurResistorValidate(_CurrentRes, out resOhms);
                if (errResV != RcSender.ValidationError.NoError)
                {
                    MsgText = ErrMsg(errResV);
                    return true;
                }
            }

            RcSender.SenderTable newTable = CreateUserTable();
            if (newTable.IsValid)
            {
                MsgText = NO_ERROR_MSG;
                // Listeners get the table before it becomes the new baseline; afterwards a second
                // Apply with no edits finds no change.
                this.OnUpdate(newTable);
                _OriginalSender = newTable;
                return false;
            }

            // Any table error that ErrMsg does not map falls back to the generic message.
            MsgText = ErrMsg(newTable.Error);

            return true;
        }

        /// <summary>
        /// The error message... certain ones may be reused if retested unnecessarly.
        /// </summary>
        private string ErrMsg(RcSender.ValidationError vErr)
        {
            switch (vErr)
            {
                case RcSender.ValidationError.EmptyTable:
                    return "The table is empty.";
                case RcSender.ValidationError.OnlyOneDatumPair:
                    return "The table only has one data pair. " + "Need to enter two or more pairs to create a valid table.";
                case RcSender.ValidationError.InputNotGreaterThanZero:
                    return "One or more values on input side of table are negative.";
                case RcSender.ValidationError.InputNotUnique:
                    return "There are two input values that are the same.  " + "Each input value must be unique.";
                case RcSender.ValidationError.ResistorNotNumber:
                    return "Entered invalid number for the 4-20mA resister resistance.";
                case RcSender.ValidationError.ResistorTooSmall:
                case RcSender.ValidationError.ResistorTooLarge:
                    // ResistorTooSmall and ResistorTooLarge share one range message.
                    return "4-20mA resister value must be between 1 and 1000 Ohms.";
                case RcSender.ValidationError.NotEnoughInputToFitIn:
                    return "At least two input values need to be within the " + "range of what the sender input can measure.";
                case RcSender.ValidationError.OutputTooSmall:
                    return "One or more values on the output side of the table are " + "below the minimum allowed value.";
                case RcSender.ValidationError.OutputTooLarge:
                    return "One or more values on the output side of the table are " + "above the maximum allowed value.";
                default:
                    return ERROR_MSG;
            }
        }

        private void ConvertUnitsPopup(string OldUnit, string NewUnit)
        {
            // Asks on every Y unit change; answering No keeps the entered numbers as they are and
            // only changes the unit they are read in.
            MessageBoxResult Result = MessageBox.Show("Do you wish to convert the outputs to this unit?",
                                                        "Unit Conversion",
                                                        MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (Result == MessageBoxResult.Yes)
            {
                ConvertUnits(OldUnit, NewUnit);
            }
        }

        private void ConvertUnits(string OldUnit, string NewUnit)
        {
            for (int i = 0; i < _Pairs.Count; i++)
            {
                // Pairs whose Y value is not valid are left as typed.
                if (_Pairs[i].YValueIsValid)
                {
                    double Val;
                    RcUnits.UnitConverter.ConvertUnits(_Pairs[i].YValue, OldUnit,NewUnit, out Val);
                    
                    // The converted value is written back as text cut to 7 characters, e.g.
                    // 37.77777777 becomes "37.7777".
                    _Pairs[i].YInput = CreateStr(Val.ToString(), 7);
                }
            }
        }

        /// <summary>
        /// Creates a sender table from the entered data pairs.
        /// </summary>
        private RcSender.SenderTable CreateUserTable()
        {
            // Copies the pair values in display order into parallel arrays; the entry count passed
            // to the table equals the number of pairs.
            int numOfPairs = _Pairs.Count;
            double[] XValAsDouble = new double[numOfPairs];
            double[] YValAsDouble = new double[numOfPairs];

            for (int i = 0; i < numOfPairs; ++i)
            {
                XValAsDouble[i] = _Pairs[i].XValue;
                YValAsDouble[i] = _Pairs[i].YValue;
            }

            RcSender.SenderTable table = new RcSender.SenderTable(_SupportedTypes[0].InputType, _YvalUnitType,
                                XaxisUnitsSelectedItem, YaxisUnitsSelectedItem,
                                XValAsDouble, YValAsDouble,
                                XValAsDouble.Length, _SupportedTypes);

            // The resistor text is parsed with Convert.ToInt32 here; OkApplyAction runs
            // CurResistorValidate on it before building the table.
            if (Is4to20mAResistorVisible)
            {
                table.InsertResistorValue(Convert.ToInt32(_CurrentRes));
            }

            // Process takes the Y-value specs; callers then read IsValid and Error on the returned
            // table.
            table.Process(_YvalSpecs);

            return table;
        }

        private void CmdAddNewDataPair()
        {
            // A new pair gets the next position, e.g. a fourth pair gets 4.
            _Pairs.Add(new DataPairView(_Pairs.Count + 1, this));

            // Once 15 pairs exist the command is disabled; RemoveRequest enables it again.
            if (_Pairs.Count >= MAX_TABLE_SIZE)
            {
                _CAddNewDataPair.CanExecute = false;
            }
        }

        private string CreateStr(string NumStr, int MaxLength)
        {
            if (NumStr == null)
            {
                return null;
            }
            // Truncates to at most MaxLength characters; shorter strings are returned whole, and
            // null stays null.
            return NumStr.Substring(0, Math.Min(NumStr.Length, MaxLength));
        }

        /// <summary>
        /// Called by a pair asking to be removed; a pair not in the list is logged and ignored.
        /// </summary>
        public void RemoveRequest(DataPairView DataPairToRemove)
        {
            int index = _Pairs.IndexOf(DataPairToRemove);
            if (index < 0)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "SenderUtilityView>RemoveRequest: pair not found.");
                return;
            }

            _Pairs.Remove(DataPairToRemove);

            // Renumbers only the pairs after the removed one, e.g. removing position 2 of 4 turns
            // old positions 3 and 4 into 2 and 3.
            for (int i = index; i < _Pairs.Count; i++)
            {
                if (_Pairs[i] == null)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "SenderUtilityView>RemoveRequest: pair at {0} is null.", i);
                }

                _Pairs[i].Position = i + 1;
            }

            if (_Pairs.Count < MAX_TABLE_SIZE)
            {
                _CAddNewDataPair.CanExecute = true;
            }
        }

        public bool CheckXValue(DataPairView DataPair, double XValue)
        {
            // Only negative X values are rejected; zero is accepted.
            if (XValue < 0)
            {
                return false;
            }

            return true;
        }

        public bool CheckYValue(DataPairView DataPair, double YValue)
        {
            // The spec is chosen by the Y quantity and the selected unit, and its bounds may be
            // expressed in a different unit.
            RcYValSpec.RoYValSpec spec = _YvalSpecs.GetYValueSpec(_YvalUnitType, _YaxisUnitsSelectedItem);

            double Val = YValue;
            // Converts into the spec's unit before the range test, e.g. an entry in F is compared
            // in C when the spec is in C; both bounds are inclusive.
            if (_YaxisUnitsSelectedItem != spec.Unit)
            {
                RcUnits.UnitConverter.ConvertUnits(YValue, _YaxisUnitsSelectedItem, spec.Unit, out Val);
            }

            if (Val < spec.Min)
            {
                return false;
            }

            if (Val > spec.Max)
            {
                return false;
            }

            return true;
        }
    }
}
