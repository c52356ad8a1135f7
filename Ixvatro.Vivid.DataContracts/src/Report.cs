/*
 * Represents one saved report: its identity and revision numbers, title, description, author,
 * timestamps, the workbook bytes in Serialization, and the tags, users, roles, organizations and
 * visualizer mappings attached to it. Scalar and object setters raise PropertyChanged only when
 * the value differs. The five lists are exposed read-only and filled in place.
 * GetVisualizerMappings and GetVisualizerMappingCount answer per-pivot-table queries over
 * VisualizerMappings. Equality and hashing use ReportID alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Ixvatro.Vivid.DataContracts
{
    [DataContract]
    public class Report : INotifyPropertyChanged
    {
        private bool _isLoadedFromServer;
        private int _reportID;
        private int _baseReportID;

        private DateTime _revisionDateTime;

        /// <summary>
        /// ID is a separate member from ReportID and takes no part in Equals or GetHashCode.
        /// </summary>
        private int _id;
        private string _title;
        private string _description;
        private User _author;
        private DateTime _createdDate;
        private DateTime _lastModifiedDate;
        
        /// <summary>
        /// The lists are data members on their fields because their properties have no setters, so
        /// the serializer fills the fields directly.
        /// </summary>
        [DataMember]
        private List<Tag> _tags;
        [DataMember]
        private List<User> _users;
        [DataMember]
        private List<Role> _roles;
        [DataMember]
        private List<Organization> _organizations;
        [DataMember]
        private List<ReportVisualizerMapping> _visualizerMappings;
        
        private ReportSerialization _serialization;
        private bool _isWorksheetOnly;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public int ReportID
        {
            get
            {
                return _reportID;
            }
            set
            {
                if (_reportID != value)
                {
                    _reportID = value;
                    OnPropertyChanged("ReportID");
                }
            }
        }

        [DataMember]
        public int BaseReportID
        {
            get
            {
                return _baseReportID;
            }
            set
            {
                if (_baseReportID != value)
                {
                    _baseReportID = value;
                    OnPropertyChanged("BaseReportID");
                }
            }
        }

        [DataMember]
        public DateTime RevisionDateTime
        {
            get
            {
                return _revisionDateTime;
            }
            set
            {
                if (_revisionDateTime != value)
                {
                    _revisionDateTime = value;
                    OnPropertyChanged("RevisionDateTime");
                }
            }
        }

        [DataMember]
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        [DataMember]
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged("Title");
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
        public User Author
        {
            get { return _author; }
            set
            {
                // User does not overload ==, so this is a reference test: a different User object
                // with the same UserID still raises.
                if (_author != value)
                {
                    _author = value;
                    OnPropertyChanged("Author");
                }
            }
        }

        [DataMember]
        public DateTime CreatedDate
        {
            get
            {
                return _createdDate;
            }
            set
            {
                if (_createdDate != value)
                {
                    _createdDate = value;
                    OnPropertyChanged("CreatedDate");
                }
            }
        }

        [DataMember]
        public DateTime LastModifiedDate
        {
            get
            {
                return _lastModifiedDate;
            }
            set
            {
                if (_lastModifiedDate != value)
                {
                    _lastModifiedDate = value;
                    OnPropertyChanged("LastModifiedDate");
                }
            }
        }

        /// <summary>
        /// Only a getter: callers add and remove items on the returned list, and this raises no
        /// PropertyChanged.
        /// </summary>
        public List<Tag> Tags
        {
            get { return _tags; }
        }

        public List<User> Users
        {
            get { return _users; }
        }

        public List<Role> Roles
        {
            get { return _roles; }
        }
        
        public List<Organization> Organizations
        {
            get { return _organizations; }
        }

        public List<ReportVisualizerMapping> VisualizerMappings
        {
            get { return _visualizerMappings; }
        }

        [DataMember]
        public ReportSerialization Serialization
        {
            get { return _serialization; }
            set
            {
                // Replacing the ReportSerialization object raises here. Changing its WorkbookData
                // raises only on that object.
                if (_serialization != value)
                {
                    _serialization = value;
                    OnPropertyChanged("Serialization");
                }
            }
        }

        [DataMember]
        public bool IsWorksheetOnly
        {
            get { return _isWorksheetOnly; }
            set
            {
                if (_isWorksheetOnly != value)
                {
                    _isWorksheetOnly = value;
                    OnPropertyChanged("IsWorksheetOnly");
                }
            }
        }

        [DataMember]
        public bool IsLoadedFromServer
        {
            get
            {
                return _isLoadedFromServer;
            }
            set
            {
                if (_isLoadedFromServer != value)
                {
                    _isLoadedFromServer = value;
                    OnPropertyChanged("IsLoadedFromServer");
                }
            }
        }

        /// <summary>
        /// All five lists start empty. The null checks below matter only for instances built
        /// without this constructor, such as those the data contract serializer produces when the
        /// data lacks a list.
        /// </summary>
        public Report()
        {
            _tags = new List<Tag>();
            _users = new List<User>();
            _roles = new List<Role>();
            _organizations = new List<Organization>();
            _visualizerMappings = new List<ReportVisualizerMapping>();
            // Local time at construction. A deserialized report keeps the value from the data,
            // because the constructor does not run then.
            _createdDate = DateTime.Now;
        }

        public override bool Equals(object obj)
        {
            Report report = obj as Report;

            if (report != null)
                return Equals(report);
            else
                return false;
        }

        public bool Equals(Report report)
        {
            // Only ReportID counts: two reports with different titles or ID values but the same
            // ReportID are equal.
            return ReportID == report.ReportID;
        }

        public override int GetHashCode()
        {
            return ReportID.GetHashCode();
        }

        public List<ReportVisualizerMapping> GetVisualizerMappings(string pivotTableName)
        {
            if (VisualizerMappings != null)
            {
                // Filters by exact, case-sensitive name, sorts ascending by DisplayOrder and
                // copies the result into a new list. For mappings (P1, 2), (P2, 0), (P1, 1),
                // calling with "P1" returns the order-1 mapping and then the order-2 one. The list
                // is new, but its items are the same objects, so edits to them show in the report.
                return VisualizerMappings.Where(item => item.PivotTableName == pivotTableName).OrderBy(item => item.DisplayOrder).ToList();
            }
            else
            {
                // Returns an empty list instead of null, so callers can iterate without a check.
                return new List<ReportVisualizerMapping>();
            }
        }

        public int GetVisualizerMappingCount(string pivotTableName)
        {
            if (VisualizerMappings == null)
                return 0;

            // Uses the same match as GetVisualizerMappings. The example above gives 2 for "P1", 1
            // for "P2" and 0 for any other name, including null unless some mapping has a null
            // PivotTableName.
            return VisualizerMappings.Count(item => item.PivotTableName == pivotTableName);
        }



        /// <summary>
        /// Every notifying setter calls this with the property name as a string, so renaming a
        /// property needs that string updated too.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
