/*
 * Shows a live text readout of one device's data in a tab and writes it to a text file, either
 * once or as a timed series of samples. A one-second timer refreshes the data on every tick. While
 * a series runs, the timer also counts ticks until the configured gap has passed, appends the next
 * sample, and writes the file once the configured count is reached. The export commands share the
 * sampling fields and are enabled and disabled together, so a series can't be started twice or
 * overlap a one-off export; End puts back the idle state. A subscription to device view updates
 * keeps the device identity and its online, offline and removed flags current until the view is
 * disposed.
 */
using System;
using System.IO;
using PelvaVio.Main;
using PelvaVio.Main.Entity;
using ZenteVel.Devices;

using GuiMng = PelvaVio.GUI.Manager.GuiMng;
using IGuiTab = PelvaVio.GUI.Manager.GuiMng.IGuiTab;
using DispatcherTimer = System.Windows.Threading.DispatcherTimer;

namespace PelvaVio.GUI.Manager
{
    /// <summary>
    /// Used as a manager tab through IGuiTab. The device-view subscription made in the constructor
    /// is released only by Dispose.
    /// </summary>
    public class DataLoggingView : ZenteVel.GUI.ViewBase, IGuiTab, IDisposable
    {
        /// <summary>
        /// Not readonly because DeviceViewUpdate replaces it when a matching device is added again.
        /// The header properties and export names read it afresh each time.
        /// </summary>
        private DeviceIdent _deviceId;

        /// <summary>
        /// Latest device data text, fetched once in the constructor and then on every timer tick.
        /// Exports use this value, so it can be up to one tick old.
        /// </summary>
        private string _data;
        /// <summary>
        /// Ticks once a second from construction until CmdClose stops it. Sampling gaps are counted
        /// in these ticks, so they are measured in seconds.
        /// </summary>
        private readonly DispatcherTimer _timer;

        private readonly ZenteVel.GUI.Command _CClose;
        private readonly ZenteVel.GUI.Command _CExportOnceToTextFile;
        private readonly ZenteVel.GUI.Command _CStartMultipleExportToTextFile;
        private readonly ZenteVel.GUI.Command _CStopMultipleExportToTextFile;
        private readonly ZenteVel.GUI.Command _CChangeExportToTextFilePath;

        /// <summary>
        /// Target of every export. The constructor sets it to a desktop path that did not exist
        /// yet; the save dialog or the FilePath setter can change it later.
        /// </summary>
        private string _TextFilePath;

        /// <summary>
        /// True only while a series runs. End and a failed write clear it, so the timer stops
        /// adding samples.
        /// </summary>
        private bool _StartSampling;
        /// <summary>
        /// Ticks since the last sample; reset to zero when a sample is taken.
        /// </summary>
        private int _SamplingCounter;
        /// <summary>
        /// Samples already in the export text, including the first one taken at start. Compared
        /// with _NumOfSamples after every tick.
        /// </summary>
        private int _SamplesPerformed;

        /// <summary>
        /// Text written to the file: a device header followed by the samples. Null when idle.
        /// </summary>
        private string _SamplesExportString;
        /// <summary>
        /// Default series: 5 samples with 60 seconds between them. The setters keep both fields
        /// within their ranges.
        /// </summary>
        private int _NumOfSamples = 5;
        private int _TimeBetweenSamples = 60;

        private bool _isDeviceOffline;
        private bool _isDeviceRemoved;

        /// <summary>
        /// Builds a view for the device and registers it as a tab through GuiMng before returning
        /// it.
        /// </summary>
        public static DataLoggingView Create(DeviceIdent deviceId)
        {
            DataLoggingView newTabData = new DataLoggingView(deviceId);
            GuiMng.CreateTabView(newTabData, false);
            return newTabData;
        }


        public DataLoggingView(DeviceIdent deviceId)
        {
            // Lots of misc default values starting here.
            this._deviceId = deviceId;

            // Removed again in Dispose. Until then, the manager's event holds a reference to this
            // view.
            GuiMng.Get.DeviceViews.Update += DeviceViewUpdate;

            _timer = new DispatcherTimer();
            _timer.Tick += Timer_Tick;
            _timer.Interval = new TimeSpan(0, 0, 1);
            // The timer runs whether or not a series is active, so Data refreshes on screen every
            // second.
            _timer.Start();

            _CClose = new ZenteVel.GUI.Command(CmdClose);
            _CExportOnceToTextFile = new ZenteVel.GUI.Command(CmdExportOnceToTextFile);
            _CStartMultipleExportToTextFile = new ZenteVel.GUI.Command(CmdStartMultipleExportToTextFile);
            _CStopMultipleExportToTextFile = new ZenteVel.GUI.Command(CmdStopMultipleExportToTextFile, false);
            _CChangeExportToTextFilePath = new ZenteVel.GUI.Command(CmdChangeExportToTextFilePath);

            this._data = DeviceEntity.GetData(deviceId);


            // Base name is the desktop folder plus the device type name and serial, joined by a
            // hyphen and without an extension, e.g. Desktop\TypeName-12345.
            string TextFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + DeviceEntity.GetDeviceTypeUserName(_deviceId.DeviceId) + "-" + DeviceEntity.GetSerial(_deviceId.DeviceId);
            // GenerateNonExistingFilePath checks the name with .txt added but returns it without,
            // so the extension is appended here.
            this._TextFilePath = GenerateNonExistingFilePath(TextFilePath) + ".txt";
            // End the main contructor stuffs here.
        }


        public string DeviceType
        {
            get
            {
                DeviceEntityInformation ent = DeviceEntity.GetDeviceEntityInformation(_deviceId);

                // Null when no entity information is found for the device.
                return ent?.DisplayName;
            }
        }
        public string SerialNumber
        {
            get
            {
                DeviceEntityInformation ent = DeviceEntity.GetDeviceEntityInformation(_deviceId);

                // With no information this returns just " - ", because concatenating a null adds
                // nothing. FirmwareVersion and HardwareVersion likewise return only their labels.
                return " - " + ent?.SerialNumber;
            }
        }
        public string FirmwareVersion
        {
            get
            {
                DeviceEntityInformation ent = DeviceEntity.GetDeviceEntityInformation(_deviceId);

                return "Firmware: " + ent?.FirmwareVersion;
            }
        }
        public string HardwareVersion
        {
            get
            {
                DeviceEntityInformation ent = DeviceEntity.GetDeviceEntityInformation(_deviceId);

                return "Hardware: " + ent?.HardwareVersion;
            }
        }


        public string Data
        {
            get { return _data; }
        }
        public bool IsDeviceRemoved
        {
            get { return _isDeviceRemoved; }
        }
        public bool IsDeviceOffline
        {
            get { return _isDeviceOffline; }
        }
        public ZenteVel.GUI.Command CClose
        {
            get { return _CClose; }
        }
        public ZenteVel.GUI.Command CStartMultipleExportToTextFile
        {
            get { return _CStartMultipleExportToTextFile; }
        }
        public ZenteVel.GUI.Command CStopMultipleExportToTextFile
        {
            get { return _CStopMultipleExportToTextFile; }
        }
        public ZenteVel.GUI.Command CChangeExportToTextFilePath
        {
            get { return _CChangeExportToTextFilePath; }
        }
        public ZenteVel.GUI.Command CExportOnceToTextFile
        {
            get { return _CExportOnceToTextFile; }
        }

        public int NumOfSamples
        {
            get { return _NumOfSamples; }
            set
            {
                // Values outside 1 to 60 are ignored silently and the previous count stays. No
                // change notification is raised.
                if (value > 0 && value <= 60)
                {
                    if (value != _NumOfSamples)
                    {
                        _NumOfSamples = value;
                    }
                }
            }
        }
        public int TimeBetweenSamples
        {
            get { return _TimeBetweenSamples; }
            set
            {
                // Accepts 5 to 3600. The timer ticks once a second, so this is the gap in seconds
                // and 3600 is one hour; other values are ignored.
                if (value >= 5 && value <= 3600)
                {
                    if (value != _TimeBetweenSamples)
                    {
                        _TimeBetweenSamples = value;
                    }
                }
            }
        }
        public string FilePath
        {
            get { return _TextFilePath; }
            set
            {
                // The path is not checked here; the next export uses it as is.
                if (value != _TextFilePath)
                {
                    _TextFilePath = value;
                }
            }
        }


        private void Timer_Tick(object sender, EventArgs e)
        {
            this._data = DeviceEntity.GetData(_deviceId);
            NotifyPropertyChanged("Data");

            if (_StartSampling == true)
            {
                _SamplingCounter++;
                // Each tick adds one second. With the defaults of 60 and 5, sample 1 is taken at
                // start and samples 2 to 5 at 60, 120, 180 and 240 seconds, and the file is
                // written on the 240th tick.
                if (_SamplingCounter >= _TimeBetweenSamples)
                {
                    _SamplingCounter = 0;
                    _SamplesPerformed++;
                    _SamplesExportString += "Sample " + _SamplesPerformed + "\n==================================\n" + _data + "\n";
                }
                // Checked on every tick, not only after a new sample. Start already recorded
                // sample 1, so a count of 1 is met on the first tick after start.
                if (_SamplesPerformed >= _NumOfSamples)
                {
                    // On success End clears _StartSampling, so later ticks stop sampling. On
                    // failure the write path clears it itself.
                    EndAndWriteToFile();
                }
            }
        }
        private void CmdClose()
        {
            GuiMng.RemoveTabFromList(this);
            // The device-view subscription stays in place until Dispose is called.
            _timer.Stop();
        }
        private void CmdExportOnceToTextFile()
        {
            // The overwrite prompt defaults to No, and answering No leaves all state unchanged.
            if (File.Exists(_TextFilePath))
            {
                if (System.Windows.MessageBox.Show("The file exists and will be overwritten.  Continue?", "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
            }

            // On success End re-enables Start. A failed write enables Stop instead, so the
            // collected text can be written again or dropped.
            _CStartMultipleExportToTextFile.CanExecute = false;
            _CStopMultipleExportToTextFile.CanExecute = false;

            // One-off export: a header of device type name and serial, a blank line, then the
            // latest data with no sample heading.
            _SamplesExportString = DeviceEntity.GetDeviceTypeUserName(_deviceId.DeviceId) + "-" + DeviceEntity.GetSerial(_deviceId.DeviceId) + "\n\n" + _data;
            EndAndWriteToFile();
        }
        private void CmdStartMultipleExportToTextFile()
        {
            // The file is only checked here; the actual write happens many ticks later, when the
            // series ends.
            if (File.Exists(_TextFilePath))
            {
                if (System.Windows.MessageBox.Show("The file exists and will be overwritten.  Continue?", "Warning", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                {
                    return;
                }
            }

            // From here on, each timer tick counts toward the next sample.
            _StartSampling = true;

            // Sample 1 is taken at once from the latest data, so a series of N samples spans N - 1
            // gaps.
            _SamplesExportString = DeviceEntity.GetDeviceTypeUserName(_deviceId.DeviceId) + "-" + DeviceEntity.GetSerial(_deviceId.DeviceId) + "\n\n" + "Sample 1" + "\n==================================\n" + _data + "\n";
            // Moves the count from 0 to 1. It is 0 here because End resets it, and Start stays
            // disabled until End runs.
            _SamplesPerformed++;

            // We shouldn't be able to start a new one
            _CExportOnceToTextFile.CanExecute = false;
            _CStartMultipleExportToTextFile.CanExecute = false;

            // Stop is the only way to end a series before the count is reached.
            _CStopMultipleExportToTextFile.CanExecute = true;
        }
        private void CmdStopMultipleExportToTextFile()
        {
            // Yes writes the samples taken so far; No discards them. Either way End resets the
            // counters and command states, unless the write fails.
            if (System.Windows.MessageBox.Show("Write data already recorded to file?", "Data to File", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
            {
                // Write out to file.
                EndAndWriteToFile();
            }
            else
            {
                // Discards everything collected and restores the idle command states without
                // touching the file.
                End();
            }
        }
        private void CmdChangeExportToTextFilePath()
        {
            // Open the save file dialog.
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

            // The dialog suggests the plain type-serial name, not the current path, so a numbered
            // suffix chosen in the constructor is not offered.
            dlg.FileName = DeviceEntity.GetDeviceTypeUserName(_deviceId.DeviceId) + "-" + DeviceEntity.GetSerial(_deviceId.DeviceId);// Default file name
            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "Text documents (.txt)|*.txt"; // Filter files by extension

            // Show save file dialog box
            Boolean? result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                this._TextFilePath = dlg.FileName;
                // The FilePath setter raises no notification, so this one is what updates a bound
                // path display.
                NotifyPropertyChanged("FilePath");
            }
        }

        private string GenerateNonExistingFilePath(string startingFilePath)
        {
            // Use startingFilePath if it doesn't exist; otherwise increment a suffix until we find one that doesn't exist.
            string candidate;
            int i = 1;

            candidate = startingFilePath;
            // The check adds .txt because the caller appends it. If Name.txt and Name-1.txt exist,
            // the loop tries Name-1, then Name-2, and returns Name-2.
            while (File.Exists(candidate + ".txt"))
            {
                candidate = startingFilePath + "-" + i;
                i += 1;
            }

            return candidate;
        }

        private void End()
        {
            // Idle state: not sampling, counters at zero, export text cleared, Export and Start
            // enabled, Stop disabled.
            _StartSampling = false;
            _SamplingCounter = 0;
            _SamplesPerformed = 0;
            _SamplesExportString = null;

            _CExportOnceToTextFile.CanExecute = true;
            _CStartMultipleExportToTextFile.CanExecute = true;
            _CStopMultipleExportToTextFile.CanExecute = false;
        }
        /// <summary>
        /// A failed write is shown and stops the sampling, but keeps the collected text; Stop then
        /// writes it again, after the path is changed, or discards it.
        /// </summary>
        private void EndAndWriteToFile()
        {
            try
            {
                // Creates the file, or replaces its whole content, with the collected text.
                File.WriteAllText(this._TextFilePath, _SamplesExportString);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only IO and access errors are handled here. Other exceptions propagate to the
                // timer tick or command that called this.
                _StartSampling = false;
                _CStopMultipleExportToTextFile.CanExecute = true;
                System.Windows.MessageBox.Show("The file could not be written: " + ex.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }
            // Reached only after a successful write.
            End();
        }


        private void DeviceViewUpdate(object sender, DeviceView.DeviceViewUpdateEventArgs e)
        {
            // An Added event may carry a new identity that IsMatch pairs with the current one. The
            // view switches to it before the filter below.
            if (e.Status == DeviceView.DeviceViewStatus.Added)
            {
                // Update device if a matching device is found.
                var deviceIdUpdate = DeviceEntity.GetDeviceId(e.DeviceId);
                if (deviceIdUpdate != null && _deviceId.IsMatch(deviceIdUpdate))
                {
                    _deviceId = deviceIdUpdate;
                }
            }

            // Compared after any switch above, so the Added event for the new identity passes this
            // filter.
            if (e.DeviceId != _deviceId.DeviceId)
            {
                // Not update for this view.
                return;
            }

            // Update device online/offline status.
            if (e.Status == DeviceView.DeviceViewStatus.Added || e.Status == DeviceView.DeviceViewStatus.Online)
            {
                // Statuses not listed below leave both flags as they were, but the notifications
                // at the end still fire.
                _isDeviceOffline = false;
                _isDeviceRemoved = false;
            }
            else if (e.Status == DeviceView.DeviceViewStatus.Removed)
            {
                _isDeviceOffline = false;
                _isDeviceRemoved = true;
            }
            else if (e.Status == DeviceView.DeviceViewStatus.TempOffline || e.Status == DeviceView.DeviceViewStatus.Offline)
            {
                _isDeviceOffline = true;
                _isDeviceRemoved = false;
            }

            // Update properties.
            NotifyPropertyChanged("DeviceType");
            NotifyPropertyChanged("SerialNumber");
            NotifyPropertyChanged("FirmwareVersion");
            NotifyPropertyChanged("HardwareVersion");
            NotifyPropertyChanged("IsDeviceRemoved");
            NotifyPropertyChanged("IsDeviceOffline");
        }


        #region IGuiTab Members
        public string GetTabName()
        {
            // Same title for every data view tab.
            return "Data View";
        }
        #endregion


        #region IDisposable - http://www.codeproject.com/KB/dotnet/idisposable.aspx
        public void Dispose()
        {
            // Dispose(true) releases the subscription. SuppressFinalize tells the GC that no
            // finalization is needed for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        private bool _disposed; // default to false

        protected virtual void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing.
            if (!_disposed)
            {
                // Only this path unsubscribes, and Dispose() always passes true.
                if (disposing)
                {
                    // Dispose managed resources.
                    GuiMng.Get.DeviceViews.Update -= DeviceViewUpdate;
                }

                // Note disposing has been done.
                _disposed = true;
            }
        }
        #endregion
    }
}
