using System;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// Represents a latitude/longitude location.
    /// </summary>
    public class GeolocationVal : Val, IEquatable<GeolocationVal>
    {
        readonly double _latitude;
        readonly double _longitude;

        public GeolocationVal(double latitude, double longitude)
        {
            _latitude = latitude;
            _longitude = longitude;
        }

        /// <summary>
        /// Check to see if this instance is a valid geolocation value.
        /// </summary>
        public override bool IsValid
        {
            // Bounds are strict: a latitude of exactly 90 or a longitude of exactly -180 is
            // invalid. NaN fails every comparison, so it is invalid too.
            get { return (_latitude > -90 && _latitude < 90 && _longitude > -180 && _longitude < 180); }
        }

        /// <summary>
        /// Gets the Geolocation value type.
        /// </summary>
        public override ValType ValueType
        {
            get { return ValType.Geolocation; }
        }

        public override object ValueObj
        {
            get { return this; }
        }
        /// <summary>
        /// Get a degrees value of the latitude.
        /// </summary>
        public double Latitude
        {
            get { return _latitude; }
        }
        /// <summary>
        /// Get a degrees value of the longitude.
        /// </summary>
        public double Longitude
        {
            get { return _longitude; }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is GeolocationVal))
                return base.Equals(obj);
            return Equals(obj as GeolocationVal);
        }
        public override int GetHashCode()
        {
            return HashCode.Combine(_latitude, _longitude);
        }

        public override string ToString()
        {
            // string.Format uses the current culture, so a decimal-comma culture prints e.g.
            // "<Geolocation 45,5,-122,6>".
            return string.Format("<Geolocation {0},{1}>", _latitude, _longitude);
        }

        public bool Equals(GeolocationVal other)
        {
            // Equality ignores IsValid, so two identical out-of-range points are still equal.
            return !(other is null) &&
                   _latitude == other._latitude &&
                   _longitude == other._longitude;
        }
    }
}
