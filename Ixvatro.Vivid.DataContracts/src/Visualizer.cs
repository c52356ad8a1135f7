/*
 * Describes a visualizer that mappings place on pivot tables, with a description and a button
 * image exposed through IButtonImageContainer. Setters notify through NamedEntity. Equals and
 * GetHashCode rest only on VisualizerID.
 */
using System.Runtime.Serialization;

namespace Ixvatro.Vivid.DataContracts
{
    [DataContract]
    public class Visualizer : NamedEntity,
        IButtonImageContainer
    {
        private int _visualizerID;
        private string _description;
        private byte[] _buttonImage;

        #region Public Properties

        [DataMember]
        public int VisualizerID
        {
            get
            {
                return _visualizerID;
            }
            set
            {
                if (_visualizerID != value)
                {
                    _visualizerID = value;
                    OnPropertyChanged("VisualizerID");
                }
            }
        }

        [DataMember]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        [DataMember]
        public byte[] ButtonImage
        {
            get { return _buttonImage; }
            set
            {
                // Reference comparison: reassigning the same array after editing it raises
                // nothing.
                if (_buttonImage != value)
                {
                    _buttonImage = value;
                    OnPropertyChanged("ButtonImage");
                }
            }
        }

        #endregion

        /// <summary>
        /// Unlike Tag, Role and Organization, this assigns no ID, so every new visualizer has
        /// VisualizerID 0 and equals every other new one until an ID is set.
        /// </summary>
        public Visualizer()
        {
        }

        public override bool Equals(object obj)
        {
            Visualizer visualizer = obj as Visualizer;

            if (visualizer != null)
                return Equals(visualizer);
            else
                return false;
        }

        public bool Equals(Visualizer visualizer)
        {
            // The Visualizer setter of ReportVisualizerMapping does not use this; it compares
            // references.
            return VisualizerID == visualizer.VisualizerID;
        }

        public override int GetHashCode()
        {
            return VisualizerID.GetHashCode();
        }

    }
}
