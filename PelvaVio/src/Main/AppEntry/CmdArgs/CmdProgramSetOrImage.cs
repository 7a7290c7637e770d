using System.Linq;
using System.Threading;
using System.Windows;
using customizerDriversLib.Dfu;
using customizerDriversLib.Dfu.Image.Parsers;
using customizerDriversLib.Entry.Metadata;
using PelvaVio.GUI.ViewModels.TaskGroupGui;
using PelvaVio.Library.IO;
using PelvaVio.Main.Tasks;
using PelvaVio.UiCore.ConfigMng;
using ZenteVel;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.Setting;
using ZenteVel.Tasks;

namespace PelvaVio.Main.AppEntry.CmdArgs
{
    /// <summary>
    /// Unattended programming (/program file -auto): waits for the one device the package fits,
    /// writes the package into it as quick programming does, and shuts the program down.
    /// </summary>
    static class CmdProgramSetOrImage
    {
        public static void Start(string Path)
        {
            // No window is open: a dialog of the chain closing must not end the program; every
            // path below shuts it down itself.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            SettingsPackageIo pack = new SettingsPackageIo(Path);
            Settings main = pack.GetMainSettings();
            ConfigUiHost host = main == null ? null : ConfigUiHostFactory.Create(main.GetInfo.Key);
            if (host == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "CmdProgramSetOrImage>Start: no supported settings in {0}.", Path);
                Application.Current.Shutdown();
                return;
            }

            // As quick programming: settings alone go to the devices of their configuration;
            // firmware to its own device type and to the types allowed to convert to it.
            PackFirmwareInfo fw = pack.GetFirmwareInfo();
            DfuImage image = null;
            string fwKey = fw._IsValid ? ConfigManifestMng.Get().GetDevice(fw._Vid, fw._Pid).Key : null;
            DeviceCollectionFilter filter = fw._IsValid ? new DeviceCollectionFilter(fwKey) : new DeviceCollectionFilter(host.ConfigInfo.DeviceKeys);
            if (fw._IsValid)
            {
                foreach (DeviceMng mng in DeviceMng.Managers.Where(m => m.Key != fwKey && m.AllowedToConvertDevice(fwKey)))
                {
                    filter.AddDevice(mng.Key);
                }

                using (DfuFileParser parser = new DfuFileParser(pack.GetFirmware(), DfuImageType.Application))
                {
                    image = parser.Parse() ? null : parser.Image;
                }
            }

            WaitForDevicesToAppearTask wait = new WaitForDevicesToAppearTask(filter, fwKey, !fw._IsValid);
            wait.Update += (s, e) =>
            {
                if (e.Reason != TaskUpdateType.Finished)
                {
                    return;
                }

                if (wait.TaskStatus() == TaskResult.Error)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "CmdProgramSetOrImage>Start: no single device to program, error {0}.", wait.GetError);
                    Application.Current.Shutdown();
                    return;
                }

                TaskGroup group = ConfiguratorTasks.ProgramAndWriteSettings(wait.DeviceToUpgrade, wait.DeviceToUgradeVersion, wait.DeviceAfterUpgrade, image, pack.GetAllSettingsOc(), new RebootDeviceInDfuView());
                group.Finished += (s2, e2) => UiContext.CurrentContext.Post(_ => Application.Current.Shutdown(), null);
                group.Start();
            };
            wait.Start(null, CancellationToken.None);
        }
    }
}
