/*
 * Holds one location value for a configuration item and hands it to evaluation. Each assignment
 * raises a property-change notice and tells the host, if one is set, about the change.
 */
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;

namespace ZenteVel.ConfigSettings.Settings.Geolocation
{
    /// <summary>
    /// A location, held as a GeolocationVal.
    /// </summary>
    public class SettingLocation : ConfigUiItem, ISettingInit, IGetVal
    {
        private GeolocationVal _Location;

        public GeolocationVal Location
        {
            get { return _Location; }
            set
            {
                _Location = value;
                NotifyPropertyChanged(nameof(Location));
                _Host?.ChangeNotification(this);
            }
        }

        /// <summary>
        /// Only Standard_Value yields the location; every other property gives null.
        /// </summary>
        public Val GetVal(PropertyId Property)
        {
            return Property == PropertyId.Standard_Value ? _Location : null;
        }
    }
}
