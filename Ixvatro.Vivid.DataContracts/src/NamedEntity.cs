/*
 * Base for named contract objects: it holds the serialized Name and raises PropertyChanged through
 * OnPropertyChanged, which subclasses call from their own setters so bound views refresh. Entities
 * are serialized by reference, so the Parent and Children trees of roles and organizations can be sent.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Ixvatro.Vivid.DataContracts
{
    [Serializable()]
    [DataContract(IsReference = true)]
    public class NamedEntity : INotifyPropertyChanged
    {
        private string _name;

        [field: NonSerialized]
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
                // String inequality compares text, so assigning an equal string raises no event.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        public override string ToString()
        {
            // Returns null until Name has been set.
            return Name;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
