/*
 * Wraps the workbook bytes saved with a Report so they travel as one data member and notify bound
 * views when replaced.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ixvatro.Vivid.DataContracts
{
    /// <summary>
    /// Represents the binary serialization information for a <see cref="Report"/>.
    /// </summary>
    [DataContract]
    public class ReportSerialization : INotifyPropertyChanged
    {
        private byte[] workbookData;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public byte[] WorkbookData
        {
            get { return workbookData; }
            set
            {
                // Comparison is by array reference: a new array with the same bytes still raises,
                // while changing bytes inside the held array raises nothing.
                if (workbookData != value)
                {
                    workbookData = value;
                    OnPropertyChanged("WorkbookData");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
