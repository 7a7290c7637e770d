/*
 * Exposes a command that loads factory defaults on the device linked to an entity view, and the
 * command is enabled only while the view reports the link as available.
 */
using PelvaVio.GUI.Manager;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigMng;
using PelvaVio.Main;
using ZenteVel.GUI;

namespace PelvaVio.UiCore {
	public class LoadFactoryDefaults : ConfigUiItem {
		EntityView _EntityView;
		Command _CStoreFactoryDefaults;

		public LoadFactoryDefaults(EntityView View, ConfigUiItem Parent) {
			_EntityView = View;
			// The command starts with the view's current availability, and the LinkAvailability
			// subscription below keeps it in step afterwards; through that handler the view holds
			// a reference to this item.
			_CStoreFactoryDefaults = new Command(CmdStoreFactoryDefaults, _EntityView.IsDeviceAvailable);
			Init(View.Host, Parent, null);
			View.LinkAvailability += LinkAvailabilityHandler;
		}

		public Command CStoreFactoryDefaults { get { return _CStoreFactoryDefaults; } }

		void CmdStoreFactoryDefaults() {
			ConfiguratorTasks.LoadFactoryDefaults(_EntityView.Host.ConfigInfo, _EntityView.LinkedDeviceId);
		}

		void LinkAvailabilityHandler(object sender, EntityView.LinkAvailabilityEventArgs e) {
			_CStoreFactoryDefaults.CanExecute = e.IsLinkAvailable;
		}


	}
}
