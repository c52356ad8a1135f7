/*
 * Maps a place name to a latitude and longitude, with optional diameters along each axis. It does
 * not derive from NamedEntity but follows the same pattern: each setter compares the old and new
 * values and raises PropertyChanged only on a change. Equals is not overridden, so instances
 * compare by reference.
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Ixvatro.Vivid.DataContracts
{
    [DataContract]
    public class GeographicLocationMapping : INotifyPropertyChanged
    {
        private string _name;
        private double _latitude;
        private double _longitude;
        /// <summary>
        /// Null means no diameter is given, which is distinct from a diameter of 0.
        /// </summary>
        private double? _latitudinalDiameter;
        private double? _longitudinalDiameter;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        [DataMember]
        public double Latitude
        {
            get
            {
                return _latitude;
            }
            set
            {
                // Values are stored without range checks. NaN never equals itself, so assigning
                // NaN raises the event on every set.
                if (_latitude != value)
                {
                    _latitude = value;
                    OnPropertyChanged("Latitude");
                }
            }
        }

        [DataMember]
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
                    OnPropertyChanged("Longitude");
                }
            }
        }

        [DataMember]
        public double? LatitudinalDiameter
        {
            get
            {
                return _latitudinalDiameter;
            }
            set
            {
                // This is a nullable comparison: null to null raises nothing, while null to 2.5,
                // or 2.5 to null, raises once.
                if (_latitudinalDiameter != value)
                {
                    _latitudinalDiameter = value;
                    OnPropertyChanged("LatitudinalDiameter");
                }
            }
        }

        [DataMember]
        public double? LongitudinalDiameter
        {
            get
            {
                return _longitudinalDiameter;
            }
            set
            {
                if (_longitudinalDiameter != value)
                {
                    _longitudinalDiameter = value;
                    OnPropertyChanged("LongitudinalDiameter");
                }
            }
        }

        /// <summary>
        /// Only this class's own setters feed this path. Subclasses call it from their setters to
        /// announce their own properties.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
