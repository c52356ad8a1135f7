/*
 * Places one visualizer on a pivot table of a report, naming the cube field it shows and its
 * position among that pivot table's visualizers. Report.GetVisualizerMappings filters these by
 * PivotTableName and sorts them by DisplayOrder. Most setters notify through NamedEntity.
 * Visibility changes instead travel through the separate VisualizerVisibilityChanged event, which
 * fires only when OnVisualizerVisibilityChanged is called. Identity is ReportVisualizerMappingID
 * alone.
 */
using System;
using System.Runtime.Serialization;

namespace Ixvatro.Vivid.DataContracts
{
    [DataContract]
    public class ReportVisualizerMapping : NamedEntity
    {
        private int _reportVisualizerMappingID;
        private string _pivotTableName;
        private string _cubeFieldName;
        private Visualizer _visualizer;
        private int _displayOrder;

        [DataMember]
        public int ReportVisualizerMappingID
        {
            get
            {
                return _reportVisualizerMappingID;
            }
            set
            {
                if (_reportVisualizerMappingID != value)
                {
                    _reportVisualizerMappingID = value;
                    OnPropertyChanged("ReportVisualizerMappingID");
                }
            }
        }

        /// <summary>
        /// Report matches this with ==, so the comparison is ordinal and case-sensitive.
        /// </summary>
        [DataMember]
        public string PivotTableName
        {
            get { return _pivotTableName; }
            set
            {
                if (_pivotTableName != value)
                {
                    _pivotTableName = value;
                    OnPropertyChanged("PivotTableName");
                }
            }
        }

        [DataMember]
        public string CubeFieldName
        {
            get { return _cubeFieldName; }
            set
            {
                if (_cubeFieldName != value)
                {
                    _cubeFieldName = value;
                    OnPropertyChanged("CubeFieldName");
                }
            }
        }

        [DataMember]
        public Visualizer Visualizer
        {
            get { return _visualizer; }
            set
            {
                // Visualizer has no operator overload, so this is a reference test: a different
                // instance with the same VisualizerID still raises.
                if (_visualizer != value)
                {
                    _visualizer = value;
                    OnPropertyChanged("Visualizer");
                }
            }
        }


        /// <summary>
        /// Lower values come first. Equal values keep their list order, because LINQ OrderBy is
        /// stable.
        /// </summary>
        [DataMember]
        public int DisplayOrder
        {
            get { return _displayOrder; }
            set
            {
                if (_displayOrder != value)
                {
                    _displayOrder = value;
                    OnPropertyChanged("DisplayOrder");
                }
            }
        }

        /// <summary>
        /// Leaves the ID at 0, unlike Tag, Role and Organization, so new mappings all compare equal
        /// until an ID is assigned.
        /// </summary>
        public ReportVisualizerMapping()
        {
        }

        public override bool Equals(object obj)
        {
            ReportVisualizerMapping reportVisualizerMapping = obj as ReportVisualizerMapping;

            if (reportVisualizerMapping != null)
                return Equals(reportVisualizerMapping);
            else
                return false;
        }

        public bool Equals(ReportVisualizerMapping reportVisualizerMapping)
        {
            return ReportVisualizerMappingID == reportVisualizerMapping.ReportVisualizerMappingID;
        }

        public override int GetHashCode()
        {
            return ReportVisualizerMappingID.GetHashCode();
        }

        private bool _isVisualizerVisible;

        public event EventHandler VisualizerVisibilityChanged;

        /// <summary>
        /// The setter raises neither PropertyChanged nor VisualizerVisibilityChanged. Set the flag
        /// first, then call OnVisualizerVisibilityChanged so listeners read the new value.
        /// </summary>
        [DataMember]
        public bool IsVisualizerVisible
        {
            get { return _isVisualizerVisible; }
            set { _isVisualizerVisible = value; }
        }

        /// <summary>
        /// Stored as object, with no change notification.
        /// </summary>
        private object _visualizerTaskPane;

        [DataMember]
        public object VisualizerTaskPane
        {
            get { return _visualizerTaskPane; }
            set { _visualizerTaskPane = value; }
        }

        // Raise the VisualizerVisibilityChanged event.
        public void OnVisualizerVisibilityChanged()
        {
            // Does nothing when no handler is attached.
            if (VisualizerVisibilityChanged != null)
                VisualizerVisibilityChanged(this, new EventArgs());
        }

    }
}
