/*
 * Finds the key of the front-panel password setting by following the display XML from UserPassword
 * to TgFrontPanel to its Key attribute, and returns null as soon as any step is missing.
 */
using System.Xml.Linq;
using PelvaVio.UiCore.Settings;

namespace PelvaVio.UiCore {
	public class SetPassXmlUtil : SettingsSource {
		public SetPassXmlUtil(string Key, ConfigSource ConfigSrc) : base(Key, ConfigSrc) { }
		

		public string GetFrontPanelPasswordSetting() {
			XElement DspRoot = Source.GetDisplayXml(Key, DisplayIndex);
			if (DspRoot == null) {
				return null;
			}
			XElement UserPasswordNode = DspRoot.Element("UserPassword");
			if (UserPasswordNode == null) {
				return null;
			}
			XElement FrontPanelNode = UserPasswordNode.Element("TgFrontPanel");
			if (FrontPanelNode == null) {
				return null;
			}
			return ConfigSource.GetAttribute(FrontPanelNode, "Key");
		}
	}
}
