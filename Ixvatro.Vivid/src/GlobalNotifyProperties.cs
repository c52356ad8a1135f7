/*
 * Holds an application-wide loading flag and a version string, and raises change notices for the
 * flag.
 */
namespace Ixvatro.Vivid
{
    using System.ComponentModel;

    public class GlobalNotifyProperties : INotifyPropertyChanged
    {
        bool _loadingMetadata = false;
        public bool LoadingMetadata
        {
            get { return _loadingMetadata; }
            // Raises the event only on an actual change, so repeated assignments of the same value
            // stay silent.
            set { if (_loadingMetadata != value) { _loadingMetadata = value; OnPropertyChanged("LoadingMetadata"); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public string ApplicationVersion { get; set; }
    }
}
