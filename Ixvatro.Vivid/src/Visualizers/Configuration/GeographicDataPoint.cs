/*
 * Holds a named place with its latitude, longitude and extra parameters, either given directly or
 * looked up by name. The lookup checks a static cache shared by all instances, then asks the
 * context manager's default service connector, caching only non-null answers. When the service
 * returns nothing or throws, it falls back to a built-in table of six country names.
 * CoordinatesSet reports whether both coordinates were actually assigned.
 */
using System.Collections.Generic;

using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Visualizers.Configuration
{
    [System.Serializable]
    public class GeographicDataPoint
    {
        public string GeographyName { get; private set; }

        /// <summary>
        /// The flag flips only when the new value differs from the current one; since the field
        /// starts at 0, assigning 0 to a fresh point leaves it false.
        /// </summary>
        private bool _latitudeSet;
        private double _latitude;
        public double Latitude 
        { 
            get
            {
                return _latitude;
            }
            set
            {
                if (_latitude != value)
                {
                    _latitude = value;
                    _latitudeSet = true;
                }
            }
        }

        private bool _longitudeSet;
        private double _longitude;
        public double Longitude
        {
            get
            {
                return _longitude;
            }
            set
            {
                if (_longitude != value)
                {
                    _longitude = value;
                    _longitudeSet = true;
                }
            }
        }

        /// <summary>
        /// False for names that neither the service nor the table resolves.
        /// </summary>
        public bool CoordinatesSet { get { return _latitudeSet && _longitudeSet; } }
        public Dictionary<string, object> Parameters { get; private set; }

        public GeographicDataPoint(string geographyName, double latitude, double longitude, Dictionary<string, object> parameters)
        {
            GeographyName = geographyName;
            Latitude = latitude;
            Longitude = longitude;
            // Set explicitly because a coordinate of 0, such as a point on the equator, would
            // leave the setter's flag false.
            _latitudeSet = true;
            _longitudeSet = true;
            Parameters = parameters;
        }
        
        public GeographicDataPoint(string geographyName, ContextManager contextManager, Dictionary<string, object> parameters)
        {
            GeographyName = geographyName;
            Parameters = parameters;
            // Coordinates stay at 0 and CoordinatesSet stays false when the name cannot be
            // resolved.
            LookupLatitudeAndLongitude(contextManager, geographyName);
        }

        private void LookupLatitudeAndLongitude(ContextManager contextManager, string geographyName)
        {
            Ixvatro.Vivid.DataContracts.GeographicLocationMapping geocode;
            // A cache hit skips the service call entirely.
            if (!_geocodeCache.TryGetValue(geographyName, out geocode))
            {
                try
                {
                    // Any exception from the service is swallowed, leaving geocode null so the
                    // built-in table is tried.
                    geocode = contextManager.DefaultServiceConnector.GetGeographicLocation(geographyName);
                    
                    // Null answers are not cached, so unresolved names reach the service again on
                    // every lookup.
                    if (geocode != null)
                    {
                        _geocodeCache.Add(geographyName, geocode);
                    }
                }
                catch (System.Exception)
                {
                    /* Squelch */
                }
            }

            if (geocode != null)
            {
                Latitude = geocode.Latitude;
                Longitude = geocode.Longitude;
                _latitudeSet = true;
                _longitudeSet = true;
            }
            else
            {
                // Matching is exact and case-sensitive; any other name leaves both coordinates
                // unchanged.
                switch (geographyName)
                {
                    case "Australia":
                        Latitude = -27;
                        Longitude = 133;
                        break;
                    case "Canada":
                        Latitude = 60;
                        Longitude = -95;
                        break;
                    case "France":
                        Latitude = 48;
                        Longitude = 2;
                        break;
                    case "Germany":
                        Latitude = 51;
                        Longitude = 9;
                        break;
                    case "United Kingdom":
                        Latitude = 54;
                        Longitude = -2;
                        break;
                    case "United States":
                        Latitude = 38;
                        Longitude = -97;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Static, so cached answers are shared by every instance and kept for the life of the
        /// process, keyed by the exact geography name.
        /// </summary>
        private static Dictionary<string, Ixvatro.Vivid.DataContracts.GeographicLocationMapping> _geocodeCache = new Dictionary<string, Ixvatro.Vivid.DataContracts.GeographicLocationMapping>();
    }
}
