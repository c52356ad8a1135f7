/*
 * Caches one level of an analysis-server cube hierarchy and keeps an XML model element in step
 * with the level's settings. Constructors fill the level from a schema rowset row or an ADOMD
 * level, and link it to the parent level through Child. PopulateMembers runs an MDX query, walks
 * the XML result, and adds LevelMemberCache items on the add-in's dispatcher thread, linking each
 * to its parent member in the level above. Property setters record which values were explicitly
 * set and raise change notifications. The Emit methods then write only those values, and the
 * collection changes, into the bound XElement, while CopyFrom, MergeFrom and DuplicateInto carry
 * the same values between items.
 */
namespace Ixvatro.Vivid.Model
{
    using System;
    using System.Linq;
    using System.Data;
    using System.Xml;
    using System.Xml.Linq;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using Ixvatro.Vivid.Utility;
    using Ixvatro.ReportInterface;
    using Ixvatro.Flow.FlowFramework.Engine;
	using Ixvatro.Flow.FlowFramework.Markup;
	using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
	using Ixvatro.Flow.FlowFramework.Model;
	using Ixvatro.Flow.FlowFramework.Validation;
	using Ixvatro.Utility.Xml;
	using Ixvatro.Flow.FlowFramework.Engine.Actions;
	using Ixvatro.Utility.Collections;
	using Ixvatro.Utility.ComponentModel;
	using Ixvatro.Flow.FlowFramework.Engine.Binding;
	using Microsoft.AnalysisServices.AdomdClient;

	/// <summary>
	/// Cached level of a cube hierarchy.
	/// </summary>
	[AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
	public partial class LevelCache : CubeItemCache, IHasMembers
	{
        /// <summary>
        /// Namespace for the collection wrapper and item elements this class creates, and for the
        /// Level and ConstructedLevelCache element names.
        /// </summary>
        private const string CubeModelNamespace = "http://schemas.ixvatro.com/VividCubeModel.xsd";

        /// <summary>
        /// PopulateMembersIntoCollection sets this after an unlimited load, and PopulateMembers
        /// returns at once while it is true.
        /// </summary>
        public bool LevelMembersLoaded {get; set;}
        /// <summary>
        /// Member names recorded by AddNext, in first-seen order. Only the four data constructors
        /// create this list, so AddNext needs an instance built by one of them.
        /// </summary>
        private List<string> _membersOld;
        /// <summary>
        /// With _firstLeafIndex, the smallest and largest member index passed to AddNext. The data
        /// constructors start the pair at MaxValue and MinValue so the first call sets both.
        /// </summary>
        private int _lastLeafIndex = int.MinValue;
        private int _firstLeafIndex;
        /// <summary>
        /// Lazily filled by GetCubeLevel and kept apart from AdomdLevel.
        /// </summary>
        private Microsoft.AnalysisServices.AdomdClient.Level _cubeLevel;
        private LevelCache _child;
        private bool _isActive;
        private bool _isIsActiveExplicitlySet;
        /// <summary>
        /// Each _countSet field is incremented on every setter call that passes CanSetProperty,
        /// even one that changes nothing. The matching _is...ExplicitlySet flag is raised only by a
        /// real change made while notifications are enabled.
        /// </summary>
        private int _countSetIsActive;
        private VulcanCollection<string> _visibleLevelItems;
        private VulcanCollection<string> _drilledDownMembers;
        private int _levelDepth;
        private bool _isLevelDepthExplicitlySet;
        private int _countSetLevelDepth;
        private string _underlyingAttributeName;
        private bool _isUnderlyingAttributeNameExplicitlySet;
        private int _countSetUnderlyingAttributeName;
        private string _underlyingSqlColumnName;
        private bool _isUnderlyingSqlColumnNameExplicitlySet;
        private int _countSetUnderlyingSqlColumnName;
        private Microsoft.AnalysisServices.AdomdClient.Level _adomdLevel;
        private int _countSetAdomdLevel;
        private LevelType _levelType;
        private bool _isLevelTypeExplicitlySet;
        private int _countSetLevelType;
        private long _estimatedLevelMembersCount;
        private bool _isEstimatedLevelMembersCountExplicitlySet;
        private int _countSetEstimatedLevelMembersCount;
        
        /// <summary>
        /// Loaded members of this level. Unlike the two string collections, it has no XML binding
        /// and is never emitted.
        /// </summary>
        private VulcanCollection<LevelMemberCache> _members = new VulcanCollection<LevelMemberCache>();
        public VulcanCollection<LevelMemberCache> Members
        {
            get { return _members; }
        }

        #region Constructors
        /// <summary>
        /// Every constructor reaches InitializeAstNode, either here or through this(parent), so the
        /// two string collections always exist before any property is set.
        /// </summary>
        public LevelCache(IFrameworkItem parentItem) : base(parentItem)
	    {
	        LevelMembersLoaded = false;
			InitializeAstNode();
	    }

        public LevelCache()
        {
            InitializeAstNode();
        }

        /// <summary>
        ///     Create Level from DataRow
        /// </summary>
        public LevelCache(DataRow row, LevelCache parentLevel)
            : this(parentLevel)
        {
            NonUniqueName = row["LEVEL_NAME"].ToString();
            Caption = row["LEVEL_CAPTION"].ToString();
            Name = row["LEVEL_UNIQUE_NAME"].ToString();
            _membersOld = new List<string>();
            // MaxValue and MinValue make the first AddNext call set both bounds.
            _firstLeafIndex = int.MaxValue;
            _lastLeafIndex = int.MinValue;
            // IsActive is already false and AdomdLevel already null, so these two sets only bump
            // their counters. They leave the explicit flags clear, and so nothing is emitted for
            // them.
            IsActive = false;
            AdomdLevel = null;
            // LEVEL_NUMBER is the zero-based depth that GetLevelOffset and
            // PopulateMembersCollection use as an index into the hierarchy's Levels.
            LevelDepth = Convert.ToInt32(row["LEVEL_NUMBER"], CultureInfo.CurrentCulture);

            // Setting Child on the parent runs its Reference bookkeeping and raises its change
            // notification.
            if (parentLevel != null) { parentLevel.Child = this; }

            UnderlyingAttributeName = row["LEVEL_ATTRIBUTE_HIERARCHY_NAME"].ToString();
            
            UnderlyingSqlColumnName = row["LEVEL_NAME_SQL_COLUMN_NAME"].ToString();             
        }

        /// <summary>
        ///     Create Root Level from DataRow
        /// </summary>
        public LevelCache(DataRow row, HierarchyCache hierarchyCache)
            : this(hierarchyCache)
        {
            NonUniqueName = row["LEVEL_NAME"].ToString();
            Caption = row["LEVEL_CAPTION"].ToString();
            Name = row["LEVEL_UNIQUE_NAME"].ToString();
            _membersOld = new List<string>();
            _firstLeafIndex = int.MaxValue;
            _lastLeafIndex = int.MinValue;
            IsActive = false;
            AdomdLevel = null;
            LevelDepth = Convert.ToInt32(row["LEVEL_NUMBER"], CultureInfo.CurrentCulture);

            UnderlyingAttributeName = row["LEVEL_ATTRIBUTE_HIERARCHY_NAME"].ToString();            

            UnderlyingSqlColumnName = row["LEVEL_NAME_SQL_COLUMN_NAME"].ToString();              
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LevelCache"/> class.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="parentLevel">The parent level.</param>
        public LevelCache(Microsoft.AnalysisServices.AdomdClient.Level level, LevelCache parentLevel)
			: this(parentLevel)
        {
            NonUniqueName = level.Name;
            Caption = level.Caption;
            Name = level.UniqueName;
            _membersOld = new List<string>();
            _firstLeafIndex = int.MaxValue;
            _lastLeafIndex = int.MinValue;
            IsActive = false;
            AdomdLevel = level;
            LevelDepth = level.LevelNumber;
            EstimatedLevelMembersCount = level.MemberCount;

            if (parentLevel != null) { parentLevel.Child = this; }

            LevelType = LevelTypeMapping(level.LevelType);

            // "as string" yields null when the property value is not a string, and a null name
            // leaves the attribute off the XML (see EmitStringAttributeXml).
            UnderlyingAttributeName = level.Properties["LEVEL_ATTRIBUTE_HIERARCHY_NAME"].Value as string;

            UnderlyingSqlColumnName = level.Properties["LEVEL_NAME_SQL_COLUMN_NAME"].Value as string;             
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LevelCache"/> class.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="hierarchyCache">The hierarchy cache.</param>
        public LevelCache(Microsoft.AnalysisServices.AdomdClient.Level level, HierarchyCache hierarchyCache)
			: this(hierarchyCache)
        {
            NonUniqueName = level.Name;
            Caption = level.Caption;
            Name = level.UniqueName;
            _membersOld = new List<string>();
            _firstLeafIndex = int.MaxValue;
            _lastLeafIndex = int.MinValue;
            IsActive = false;
            AdomdLevel = level;
            LevelDepth = level.LevelNumber;
            EstimatedLevelMembersCount = level.MemberCount;

            LevelType = LevelTypeMapping(level.LevelType);

            UnderlyingAttributeName = level.Properties["LEVEL_ATTRIBUTE_HIERARCHY_NAME"].Value as string;

            UnderlyingSqlColumnName = level.Properties["LEVEL_NAME_SQL_COLUMN_NAME"].Value as string;             
        }
        #endregion

        /// <summary>
        /// Refreshes only the two server-derived values from the same-named level in an updated
        /// cube and keeps the level's other settings. If the updated cube has no level under this
        /// Name, nothing changes beyond the base merge.
        /// </summary>
        public override void MergeCubes(CubeCache updatedCube)
        {
            base.MergeCubes(updatedCube);

            LevelCache updatedLevelCache = updatedCube.SymbolTable[typeof(LevelCache), Name] as LevelCache;

            if (updatedLevelCache != null)
            {
                EstimatedLevelMembersCount = updatedLevelCache.EstimatedLevelMembersCount;
                LevelType = updatedLevelCache.LevelType;
            }
        }

        /// <summary>
        /// Maps an ADOMD level type to the model's level type.
        /// </summary>
        /// <param name="levelTypeEnum">The level type enum.</param>
        /// <returns></returns>
        public static LevelType LevelTypeMapping(LevelTypeEnum levelTypeEnum)
        {
            switch (levelTypeEnum)
            {
                case LevelTypeEnum.Regular:
                    return Ixvatro.Vivid.Model.LevelType.Regular;
                case LevelTypeEnum.All:
                    return Ixvatro.Vivid.Model.LevelType.All;
                case LevelTypeEnum.Account:
                    return Ixvatro.Vivid.Model.LevelType.Account;
                case LevelTypeEnum.Calculated:
                    return Ixvatro.Vivid.Model.LevelType.Calculated;
                case LevelTypeEnum.Time:
                    return Ixvatro.Vivid.Model.LevelType.Time;
                case LevelTypeEnum.TimeHalfYears:
                    return Ixvatro.Vivid.Model.LevelType.TimeHalfYears;
                case LevelTypeEnum.TimeHours:
                    return Ixvatro.Vivid.Model.LevelType.TimeHours;
                case LevelTypeEnum.TimeMinutes:
                    return Ixvatro.Vivid.Model.LevelType.TimeMinutes;
                case LevelTypeEnum.TimeDays:
                    return Ixvatro.Vivid.Model.LevelType.TimeDays;
                case LevelTypeEnum.TimeMonths:
                    return Ixvatro.Vivid.Model.LevelType.TimeMonths;
                case LevelTypeEnum.TimeQuarters:
                    return Ixvatro.Vivid.Model.LevelType.TimeQuarters;
                case LevelTypeEnum.TimeWeeks:
                    return Ixvatro.Vivid.Model.LevelType.TimeWeeks;
                case LevelTypeEnum.TimeYears:
                    return Ixvatro.Vivid.Model.LevelType.TimeYears;
                case LevelTypeEnum.TimeUndefined:
                    return Ixvatro.Vivid.Model.LevelType.TimeUndefined;
                case LevelTypeEnum.Channel:
                    return Ixvatro.Vivid.Model.LevelType.Channel;
                case LevelTypeEnum.BomResource:
                    return Ixvatro.Vivid.Model.LevelType.BomResource;
                case LevelTypeEnum.Company:
                    return Ixvatro.Vivid.Model.LevelType.Company;
                case LevelTypeEnum.CurrencyDestination:
                    return Ixvatro.Vivid.Model.LevelType.CurrencyDestination;
                case LevelTypeEnum.CurrencySource:
                    return Ixvatro.Vivid.Model.LevelType.CurrencySource;
                case LevelTypeEnum.Customer:
                    return Ixvatro.Vivid.Model.LevelType.Customer;
                case LevelTypeEnum.CustomerGroup:
                    return Ixvatro.Vivid.Model.LevelType.CustomerGroup;
                case LevelTypeEnum.CustomerHousehold:
                    return Ixvatro.Vivid.Model.LevelType.CustomerHousehold;
                case LevelTypeEnum.GeoCity:
                    return Ixvatro.Vivid.Model.LevelType.GeoCity;
                case LevelTypeEnum.GeoContinent:
                    return Ixvatro.Vivid.Model.LevelType.GeoContinent;
                case LevelTypeEnum.GeoCountry:
                    return Ixvatro.Vivid.Model.LevelType.GeoCountry;
                case LevelTypeEnum.GeoPoint:
                    return Ixvatro.Vivid.Model.LevelType.GeoPoint;
                case LevelTypeEnum.GeoPostalCode:
                    return Ixvatro.Vivid.Model.LevelType.GeoPostalCode;
                case LevelTypeEnum.GeoRegion:
                    return Ixvatro.Vivid.Model.LevelType.GeoRegion;
                case LevelTypeEnum.GeoStateOrProvince:
                    return Ixvatro.Vivid.Model.LevelType.GeoStateOrProvince;
                case LevelTypeEnum.OrgUnit:
                    return Ixvatro.Vivid.Model.LevelType.OrgUnit;
                case LevelTypeEnum.Person:
                    return Ixvatro.Vivid.Model.LevelType.Person;
                case LevelTypeEnum.Product:
                    return Ixvatro.Vivid.Model.LevelType.Product;
                case LevelTypeEnum.ProductGroup:
                    return Ixvatro.Vivid.Model.LevelType.ProductGroup;
                case LevelTypeEnum.Quantitative:
                    return Ixvatro.Vivid.Model.LevelType.Quantitative;
                case LevelTypeEnum.Promotion:
                    return Ixvatro.Vivid.Model.LevelType.Promotion;
                case LevelTypeEnum.Representative:
                    return Ixvatro.Vivid.Model.LevelType.Representative;
                case LevelTypeEnum.Scenario:
                    return Ixvatro.Vivid.Model.LevelType.Scenario;
                case LevelTypeEnum.Utility:
                    return Ixvatro.Vivid.Model.LevelType.Utility;
                case LevelTypeEnum.Reserved1:
                    return Ixvatro.Vivid.Model.LevelType.Reserved1;      
                default:
                    return Ixvatro.Vivid.Model.LevelType.Reserved1;
            }
        }

        /// <summary>
        /// Gets the cube level.
        /// </summary>
        /// <returns></returns>
		public Microsoft.AnalysisServices.AdomdClient.Level GetCubeLevel()
        {
            if (_cubeLevel == null)
            {
                HierarchyCache hierarchy = FirstParent<HierarchyCache>();
                if (hierarchy != null)
                {
                    // The level is looked up by the name that Helper.GetLevelNameOnly takes from
                    // the unique Name.
                    _cubeLevel = hierarchy.GetCubeHierarchy().Levels.Find(Helper.GetLevelNameOnly(Name));
                }
            }                 
            return _cubeLevel;
        }

        /// <summary>
        /// Populates the specific member.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        /// <returns></returns>
        public LevelMemberCache PopulateSpecificMember( string memberName)
        {
            // GetSchemaSet hides any query error as null, so a failed query and an unknown member
            // both come out as null here.
            DataSet schemaSet = GetSchemaSet("MDSCHEMA_MEMBERS", memberName);
            if (schemaSet == null || schemaSet.Tables.Count < 1)
            {
                return null;
            }

            DataTable memberRowSet = schemaSet.Tables[0];
            // The loop body returns, so at most one row becomes a member. Its constructor receives
            // this level as its owner.
            foreach (DataRow memberRow in memberRowSet.Rows)
            {
                LevelMemberCache memberCache = new LevelMemberCache(memberRow, this);
                _members.Add(memberCache);
                return memberCache;
            }
            return null;
        }

        /// <summary>
        /// Gets the member info from cube.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="cube">The cube.</param>
        /// <returns></returns>
        public static LevelMemberCache GetMemberInfoFromCube(string memberName, CubeCache cube)
        {
            DataSet schemaSet = GetSchemaSet("MDSCHEMA_MEMBERS", memberName, cube);
            if (schemaSet == null || schemaSet.Tables.Count < 1)
            {
                return null;
            }

            DataTable memberRowSet = schemaSet.Tables[0];
            foreach (DataRow memberRow in memberRowSet.Rows)
            {
                return new LevelMemberCache(null, memberRow);
            }
         
            return null;
        }

        /// <summary>
        /// Populate members from ADOMD
        /// </summary>
        public static int PopulateMembers(CubeItemCache levelCache)
        {
            return PopulateMembers(levelCache, 0);
        }

        /// <summary>
        /// Populate members from ADOMD
        /// </summary>
        public static int PopulateMembers(CubeItemCache levelCache, int count)
        {
            IHasMembers hasMembers = levelCache as IHasMembers;

            if (hasMembers == null || hasMembers.LevelMembersLoaded)
            {
                return 0;
            }

            // The connection and the XmlReader stay open past this method and are closed by
            // PopulateMembersIntoCollection once parsing ends, or here if anything throws.
            AdomdConnection conn = OpenConnection(levelCache);
            XmlReader xReader = null;
            try
            {
                xReader = CreateAndExecuteMdx(levelCache, conn, count);
                // Read MemberWrapper, Axes, and Axis.
                xReader.Read();
                // These moves place the reader on the first Axis element of the result.
                // PopulateMembersIntoCollection expects to start there.
                xReader.ReadToFollowing("Axes");
                xReader.ReadToDescendant("Axis");

                // A limited Head query (count > 0) may not return every member, so only an unlimited
                // query marks the level as loaded, and a later full load can still run.
                bool markLevelAsLoaded = (count == 0);

                // Dispatcher.Invoke runs the parsing synchronously on the task queue's dispatcher
                // thread, so every change to Members happens on that thread.
                VividGlobals.VividAddIn.TaskQueue.Dispatcher.Invoke(new System.Action(() => PopulateMembersIntoCollection(levelCache, hasMembers, conn, xReader, markLevelAsLoaded)));
            }
            catch
            {
                if (xReader != null)
                {
                    xReader.Close();
                }
                conn.Close();
                throw;
            }
            return 0;
        }

        /// <summary>
        /// Visits each Axis sibling and parses only Axis1, the row axis that holds the members,
        /// since axis 0 is the empty set. It then sets the loaded flag if asked and closes the
        /// reader and connection.
        /// </summary>
        private static void PopulateMembersIntoCollection(CubeItemCache levelCache, IHasMembers hasMembers, AdomdConnection conn, XmlReader xReader, bool markLevelAsLoaded)
        {
            do
            {
                if (xReader.GetAttribute("name") == "Axis1")
                {
                    PopulateMembersCollection(levelCache, xReader);
                }
            }
            while (xReader.ReadToNextSibling("Axis"));

            if (markLevelAsLoaded)
            {
                hasMembers.LevelMembersLoaded = true;
            }
            xReader.Close();
            conn.Close();
        }

        /// <summary>
        ///  Parse results from member reader.
        /// </summary>
        private static void PopulateMembersCollection(CubeItemCache levelAttributeOrLevelMemberCache, XmlReader reader)
        {
            bool startedEmpty = false;
            IHasMembers hasMembers = levelAttributeOrLevelMemberCache as IHasMembers;
            HashSet<LevelMemberCache> currentMembers = null;
            if (hasMembers == null)
            {
                return;
            }
            // An empty collection raises this flag, so every parsed member is added with no
            // duplicate check. Otherwise a HashSet snapshot of the existing members (compared by
            // LevelMemberCache equality) filters the rest.
            if (hasMembers.Members.Count == 0)
            {
                startedEmpty = true;
            }
            else
            {
                currentMembers = new HashSet<LevelMemberCache>(hasMembers.Members);
            }

            HierarchyCache hierarchyCache = levelAttributeOrLevelMemberCache.FirstParent<HierarchyCache>();

            LevelCache levelCache = levelAttributeOrLevelMemberCache as LevelCache;
            LevelMemberCache memberCache = levelAttributeOrLevelMemberCache as LevelMemberCache;
            // When loading a member's children, the level used for parent lookup is that member's
            // own level.
            if (levelCache == null && memberCache != null)
            {
                levelCache = memberCache.Level;
            }
            Dictionary<string, LevelMemberCache> previousLevelMembers = null;
            if (levelCache != null)
            {
                // Levels below depth 0 index the level above by LevelDepth - 1 and key its members
                // by unique Name. For example, a level at depth 2 maps the members of Levels[1].
                // Dictionary.Add throws if two members there share a Name. A top level (depth 0),
                // or an item that is neither a level nor a member, leaves the map null.
                previousLevelMembers = (levelCache.LevelDepth - 1) >= 0 ? new Dictionary<string, LevelMemberCache>() : null;
                if (previousLevelMembers != null)
                {
                    foreach (LevelMemberCache previousLevelMember in hierarchyCache.Levels[levelCache.LevelDepth - 1].Members)
                    {
                        previousLevelMembers.Add(previousLevelMember.Name, previousLevelMember);
                    }
                }
                
            }

            while (reader.ReadToDescendant("Member"))
            {
                // Reads one Member element into a new cache object before deciding whether to keep
                // it.
                LevelMemberCache memberResult = CreateLevelMemberCache(levelAttributeOrLevelMemberCache, reader);
                // The map was filled from the same collection, so the counts match unless that
                // collection changed during parsing. A null map short-circuits before levelCache
                // is used.
                if (previousLevelMembers == null || previousLevelMembers.Count == hierarchyCache.Levels[levelCache.LevelDepth - 1].Members.Count)
                {
                    if (startedEmpty)
                    {
                        hasMembers.Members.Add(memberResult);
                        // memberCache is the member whose children are being loaded, and null for
                        // a level load. The map lets the new member find its parent among the
                        // level above.
                        memberResult.ConnectChildrenParent(memberCache, hierarchyCache, previousLevelMembers);
                    }
                    else if (!currentMembers.Contains(memberResult))
                    {
                        hasMembers.Members.Add(memberResult);
                        memberResult.ConnectChildrenParent(memberCache, hierarchyCache, previousLevelMembers);
                    }
                    //Set reader to beginning of Tuple
                    reader.Read(); // Tuple
                    reader.Read(); // Good Tuple
                    //start from fresh tuple possibly with more children.
                    if (reader.Name == "Tuples") { return; }
                }
            }
        }

        /// <summary>
        /// Parses level member information from the member reader.
        /// </summary>
        private static LevelMemberCache CreateLevelMemberCache(CubeItemCache levelCache, XmlReader reader)
        {
            Dictionary<string, string> memberCols = new Dictionary<string, string>();

            // Read Member
            reader.Read();

            //Read Columns from Member
            while (reader.IsStartElement())
            {
                memberCols[reader.Name] = reader.ReadElementString();
            }

            return new LevelMemberCache(memberCols, levelCache);
        }

        /// <summary>
        /// Creates and executes MDX to get attribute members for showing visible level items.
        /// </summary>
        private static XmlReader CreateAndExecuteMdx(CubeItemCache levelCache, AdomdConnection conn)
        {
            return CreateAndExecuteMdx(levelCache, conn, 0);
        }

        /// <summary>
        /// Creates and executes MDX to get attribute members for showing visible level items.
        /// </summary>
        private static XmlReader CreateAndExecuteMdx(CubeItemCache levelCache, AdomdConnection conn, int count)
        {
            AdomdCommand cmd = conn.CreateCommand();

            // Attributes are queried through their LevelName, and everything else through its
            // unique Name.
            string attributeOrLevelName = levelCache is AttributeCache ? ((AttributeCache)(levelCache)).LevelName : levelCache.Name;

            LevelMemberCache memberCache = levelCache as LevelMemberCache; // Member
            if (count == 0)
            {
                // Doubled braces survive String.Format as a literal {}, the empty set placed on
                // axis 0.
                cmd.CommandText = String.Format(CultureInfo.InvariantCulture, memberCache != null ?
                "SELECT {{}} on 0, {0}.Children " + 
                "DIMENSION PROPERTIES PARENT_UNIQUE_NAME, CHILDREN_CARDINALITY, LEVEL_UNIQUE_NAME " +
                "ON 1 FROM [{1}]": "SELECT {{}} on 0, {0}.AllMembers " + 
                "DIMENSION PROPERTIES PARENT_UNIQUE_NAME, CHILDREN_CARDINALITY, LEVEL_UNIQUE_NAME " +
                "ON 1 FROM [{1}]", attributeOrLevelName, EscapeMdxName(levelCache.Cube.Name));
            }
            else
            {
                cmd.CommandText = String.Format(CultureInfo.InvariantCulture, memberCache != null ?
                "SELECT {{}} on 0, Head({0}.Children, {2}) " +
                "DIMENSION PROPERTIES PARENT_UNIQUE_NAME, CHILDREN_CARDINALITY, LEVEL_UNIQUE_NAME " +
                "ON 1 FROM [{1}]" : "SELECT {{}} on 0, Head({0}.Members, {2}) " + 
                "DIMENSION PROPERTIES PARENT_UNIQUE_NAME, CHILDREN_CARDINALITY, LEVEL_UNIQUE_NAME "+
                "ON 1 FROM [{1}]",  attributeOrLevelName, EscapeMdxName(levelCache.Cube.Name), count);
            }
            
            // Format MDX Query && Execute
            return cmd.ExecuteXmlReader();
        }

        /// <summary>
        /// Doubles each closing bracket so the cube name stays inside the brackets around {1}. For
        /// example, "A]B" becomes "A]]B".
        /// </summary>
        private static string EscapeMdxName(string name)
        {
            return name == null ? null : name.Replace("]", "]]");
        }

        /// <summary>
        /// Returns the item's connection and opens it when it is not already open. The caller owns
        /// closing it.
        /// </summary>
        private static AdomdConnection OpenConnection(CubeItemCache levelCache)
        {
            AdomdConnection conn = levelCache.AdomdConnection();
            // Open Connection if closed
            if (conn.State != ConnectionState.Open) { conn.Open(); }
            return conn;
        }

        private DataSet GetSchemaSet(string schemaSet, string memberUniqueName)
        {
            return GetSchemaSet(schemaSet, memberUniqueName, this.Cube);
        }

        /// <summary>
        /// Queries a schema rowset restricted to this cube and one member unique name, using the
        /// pivot table manager's connection and opening it if needed. Any exception, a null cube
        /// included, ends in null instead of being thrown.
        /// </summary>
        private static DataSet GetSchemaSet(string schemaSet, string memberUniqueName, CubeCache cube)
        {

            // Add Restrictions
            try
            {
				AdomdRestriction arCubeName = new AdomdRestriction("CUBE_NAME", cube.Name);
                AdomdRestriction arMemberUniqueName = new AdomdRestriction("MEMBER_UNIQUE_NAME", memberUniqueName);
                AdomdRestrictionCollection arRestrictions = new AdomdRestrictionCollection();
                arRestrictions.Add(arCubeName);
                arRestrictions.Add(arMemberUniqueName);        

                if (cube.PivotTableManager.PivotTableAdomdConnection.State != ConnectionState.Open)
                {
                    cube.PivotTableManager.PivotTableAdomdConnection.Open();
                }

                return cube.PivotTableManager.PivotTableAdomdConnection.GetSchemaDataSet(schemaSet, arRestrictions);
            }
            catch (Exception)
            {
                return null;
            }
        }

		/// <summary>
		/// Gets the level above.
		/// </summary>
		/// <returns></returns>
		public LevelCache GetLevelAbove()
        {
            return GetLevelOffset(-1);
        }

		/// <summary>
		/// Gets the level below.
		/// </summary>
		/// <returns></returns>
		public LevelCache GetLevelBelow()
        {
            return GetLevelOffset(1);
        }

		/// <summary>
		/// Gets the level offset.
		/// </summary>
		/// <param name="offset">The offset.</param>
		/// <returns></returns>
		public LevelCache GetLevelOffset(int offset)
        {
            if (offset == 0)
            {
                return this;
            }

            HierarchyCache hierarchyCache = FirstParent<HierarchyCache>();

            if (hierarchyCache == null)
            {
                return null;
            }

            int index = LevelDepth + offset;
            if (hierarchyCache.Levels.Count > index && index > -1)
            {
                return hierarchyCache.Levels[LevelDepth + offset];
            }
            return null;
        }

		#region Old MDX Code
		/// <summary>
		/// Populates the level with members.
		/// </summary>
		/// <param name="member">Name of the member.</param>
		/// <param name="memberIndex">Index of the member.</param>
		public void AddNext(string member, int memberIndex)
        {
            if (!_membersOld.Contains(member))
            {
                _membersOld.Add(member);
                if (memberIndex < _firstLeafIndex) { _firstLeafIndex = memberIndex; }
                if (memberIndex > _lastLeafIndex) { _lastLeafIndex = memberIndex; }
            }
        }
		#endregion
		/// <summary>
		/// Gets the pivot field.
		/// </summary>
		/// <returns></returns>
		public override PivotField GetPivotField()
		{
			foreach (PivotField field in Cube.PivotTableManager.PivotTableExcel.GetRowFields)
			{
				if (field != null)
				{
					if (field.Name == Name)
					{
						return field;
					}
				}
			}
			foreach (PivotField field in Cube.PivotTableManager.PivotTableExcel.GetColumnFields)
			{
				if (field != null)
				{
					if (field.Name == Name)
					{
						return field;
					}
				}
			}
			return null;
		}

        #region Model Properties
        /// <summary>
        /// Reference to the next level down, written as the Child attribute holding the child's
        /// least-qualified name.
        /// </summary>
        [DisplayName("Child")]
        [AstXNameBinding("Child", PropertyRole.Reference, SchemaType.Attribute, false)]
        [Browsable(true)]
        public LevelCache Child
        {
            get { return _child; }
            // Every setter here follows one pattern. Read-only nodes ignore the value, a global
            // switch assigns it with no bookkeeping or events, and an equal value returns early.
            // Otherwise the new value is stored and a change is raised.
            set
            {
                if (!CanSetProperty)
                {
                    return;
                }
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _child = value;
                    return;
                }
                if (ReferenceEquals(_child, value))
                {
                    return;
                }
                // Unreference and Reference keep the framework's record of who points at each
                // level, so the old child drops this link before the new one gets it.
                if (_child != null)
                {
                    _child.Unreference(this, "Child");
                }
                LevelCache oldValue = _child;
                _child = value;
                if (_child != null)
                {
                    _child.Reference(this, "Child");
                }
                RaiseSingletonPropertyChanged("Child", oldValue, _child);
            }
        }

        [DisplayName("Is Active")]
        [AstXNameBinding("IsActive", PropertyRole.Default, SchemaType.Attribute, false)]
        [Browsable(true)]
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (!CanSetProperty)
                {
                    return;
                }
                // The counter moves even for rejected-equal values, while the explicit flag below
                // only moves on a real change.
                _countSetIsActive++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _isActive = value;
                    return;
                }
                if (_isActive == value)
                {
                    return;
                }
                bool oldValue = _isActive;
                _isActive = value;
                // Once set, the flag never clears, and IsActive_EmitSingletonXml writes the
                // attribute only after this point.
                _isIsActiveExplicitlySet = true;
                RaiseSingletonPropertyChanged("IsActive", oldValue, _isActive);
            }
        }

        /// <summary>
        /// Item strings emitted as VisibleLevelItem elements inside a VisibleLevelItems wrapper.
        /// Changes reach the XML through NotifyCollectionPropertyChanged and EmitXmlForAction.
        /// </summary>
        [DisplayName("Visible Level Items")]
        [Browsable(true)]
        [AstXNameBinding("VisibleLevelItem", PropertyRole.Default, SchemaType.Element, true)]
        public VulcanCollection<string> VisibleLevelItems
        {
            get { return _visibleLevelItems; }
        }

        [Browsable(true)]
        [DisplayName("Drilled Down Members")]
        [AstXNameBinding("DrilledDownMember", PropertyRole.Default, SchemaType.Element, true)]
        public VulcanCollection<string> DrilledDownMembers
        {
            get { return _drilledDownMembers; }
        }

        [AstXNameBinding("LevelDepth", PropertyRole.Default, SchemaType.Attribute, false)]
        [Browsable(true)]
        [DisplayName("Level Depth")]
        public int LevelDepth
        {
            get { return _levelDepth; }
            // Same setter pattern. LevelDepth is also the index of this level in the hierarchy's
            // Levels list.
            set
            {
                if (!CanSetProperty)
                {
                    return;
                }
                _countSetLevelDepth++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _levelDepth = value;
                    return;
                }
                if (_levelDepth == value)
                {
                    return;
                }
                int oldValue = _levelDepth;
                _levelDepth = value;
                _isLevelDepthExplicitlySet = true;
                RaiseSingletonPropertyChanged("LevelDepth", oldValue, _levelDepth);
            }
        }

        [Browsable(true)]
        [DisplayName("Underlying Attribute Name")]
        [AstXNameBinding("UnderlyingAttributeName", PropertyRole.Default, SchemaType.Attribute, false)]
        public string UnderlyingAttributeName
        {
            get { return _underlyingAttributeName; }
            set
            {
                if (!CanSetProperty)
                {
                    return;
                }
                _countSetUnderlyingAttributeName++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _underlyingAttributeName = value;
                    return;
                }
                if (_underlyingAttributeName == value)
                {
                    return;
                }
                string oldValue = _underlyingAttributeName;
                _underlyingAttributeName = value;
                _isUnderlyingAttributeNameExplicitlySet = true;
                RaiseSingletonPropertyChanged("UnderlyingAttributeName", oldValue, _underlyingAttributeName);
            }
        }

        [Browsable(true)]
        [AstXNameBinding("UnderlyingSqlColumnName", PropertyRole.Default, SchemaType.Attribute, false)]
        [DisplayName("Underlying Sql Column Name")]
        public string UnderlyingSqlColumnName
        {
            get { return _underlyingSqlColumnName; }
            set
            {
                if (!CanSetProperty)
                {
                    return;
                }
                _countSetUnderlyingSqlColumnName++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _underlyingSqlColumnName = value;
                    return;
                }
                if (_underlyingSqlColumnName == value)
                {
                    return;
                }
                string oldValue = _underlyingSqlColumnName;
                _underlyingSqlColumnName = value;
                _isUnderlyingSqlColumnNameExplicitlySet = true;
                RaiseSingletonPropertyChanged("UnderlyingSqlColumnName", oldValue, _underlyingSqlColumnName);
            }
        }

        [Browsable(true)]
        [AstXNameBinding("AdomdLevel", PropertyRole.Default, SchemaType.None, false)]
        [DisplayName("Adomd Level")]
        public Microsoft.AnalysisServices.AdomdClient.Level AdomdLevel
        {
            get { return _adomdLevel; }
            set
            {
                if (!CanSetProperty)
                {
                    return;
                }
                // AdomdLevel has no explicit flag and no emit method, so it is never written to
                // XML. It is only carried through copy, merge and duplicate.
                _countSetAdomdLevel++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _adomdLevel = value;
                    return;
                }
                if (_adomdLevel == value)
                {
                    return;
                }
                Microsoft.AnalysisServices.AdomdClient.Level oldValue = _adomdLevel;
                _adomdLevel = value;
                RaiseSingletonPropertyChanged("AdomdLevel", oldValue, _adomdLevel);
            }
        }

        [AstXNameBinding("LevelType", PropertyRole.Default, SchemaType.Attribute, false)]
        [Browsable(true)]
        [DisplayName("Level Type")]
        public LevelType LevelType
        {
            get { return _levelType; }
            set
            {
                if (!CanSetProperty)
                {
                    return;
                }
                _countSetLevelType++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _levelType = value;
                    return;
                }
                if (_levelType == value)
                {
                    return;
                }
                LevelType oldValue = _levelType;
                _levelType = value;
                _isLevelTypeExplicitlySet = true;
                RaiseSingletonPropertyChanged("LevelType", oldValue, _levelType);
            }
        }

        [Browsable(true)]
        [AstXNameBinding("EstimatedLevelMembersCount", PropertyRole.Default, SchemaType.Attribute, false)]
        [DisplayName("Estimated Level Members Count")]
        public long EstimatedLevelMembersCount
        {
            get { return _estimatedLevelMembersCount; }
            set
            {
                if (!CanSetProperty)
                {
                    return;
                }
                _countSetEstimatedLevelMembersCount++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _estimatedLevelMembersCount = value;
                    return;
                }
                if (_estimatedLevelMembersCount == value)
                {
                    return;
                }
                long oldValue = _estimatedLevelMembersCount;
                _estimatedLevelMembersCount = value;
                _isEstimatedLevelMembersCountExplicitlySet = true;
                RaiseSingletonPropertyChanged("EstimatedLevelMembersCount", oldValue, _estimatedLevelMembersCount);
            }
        }

        /// <summary>
        /// Read-only nodes reject every property set unless the global override is on.
        /// </summary>
        private bool CanSetProperty
        {
            get { return VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly; }
        }

        /// <summary>
        /// Raises the base change event first, then tells the notification target, which is how the
        /// engine learns which property to re-emit.
        /// </summary>
        private void RaiseSingletonPropertyChanged(string propertyName, object oldValue, object newValue)
        {
            base.VulcanOnPropertyChanged(propertyName, oldValue, newValue);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
        /// of the class may implement them, and without one the calls do nothing.
        /// </summary>
        partial void _visibleLevelItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
        partial void _drilledDownMembers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Matches the PropertyName values given to the two collections in InitializeAstNode and
        /// runs their handlers before the base handling.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "VisibleLevelItems")
            {
                _visibleLevelItems_CollectionChanged(sender, e);
            }
            if (propertyName == "DrilledDownMembers")
            {
                _drilledDownMembers_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        #endregion

        #region Copy and Merge
        /// <summary>
        /// Copies every model value from another LevelCache. The string collections are appended
        /// to, not cleared, so items already in this item remain ahead of the copied ones. A
        /// non-LevelCache source only gets the base copy.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);
            LevelCache source = frameworkItem as LevelCache;
            if (source == null)
            {
                return;
            }

            Child = source.Child;
            IsActive = source.IsActive;
            foreach (string item in source.VisibleLevelItems)
            {
                VisibleLevelItems.Add(item);
            }
            foreach (string item in source.DrilledDownMembers)
            {
                DrilledDownMembers.Add(item);
            }
            LevelDepth = source.LevelDepth;
            UnderlyingAttributeName = source.UnderlyingAttributeName;
            UnderlyingSqlColumnName = source.UnderlyingSqlColumnName;
            AdomdLevel = source.AdomdLevel;
            LevelType = source.LevelType;
            EstimatedLevelMembersCount = source.EstimatedLevelMembersCount;
        }

        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Unresolved references are read before the base merge, which may change what
            // unboundReferences holds for this item.
            HashSet<BindingItem> unboundItems = unboundReferences[frameworkItem];
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            LevelCache source = frameworkItem as LevelCache;
            if (source == null)
            {
                return;
            }

            if (source.Child == null)
            {
                // A null source Child clears this link only when no unresolved Child reference is
                // pending, so a reference still waiting to bind is kept.
                if (!unboundItems.Any(item => item.BoundProperty.Name == "Child"))
                {
                    Child = null;
                }
            }
            else
            {
                Child = source.Child;
            }

            XElement element = BoundXObject.XObject as XElement;

            // Each attribute is re-annotated with this item before its value is merged, so the
            // existing XML attribute maps to the merge target.
            RebindAttributeAnnotation(element, "IsActive");
            IsActive = source.IsActive;

            VisibleLevelItems_MergeCollectionProperty(source.VisibleLevelItems, unboundReferences, mergeBoundXObjects);
            DrilledDownMembers_MergeCollectionProperty(source.DrilledDownMembers, unboundReferences, mergeBoundXObjects);

            RebindAttributeAnnotation(element, "LevelDepth");
            LevelDepth = source.LevelDepth;

            RebindAttributeAnnotation(element, "UnderlyingAttributeName");
            UnderlyingAttributeName = source.UnderlyingAttributeName;

            RebindAttributeAnnotation(element, "UnderlyingSqlColumnName");
            UnderlyingSqlColumnName = source.UnderlyingSqlColumnName;

            AdomdLevel = source.AdomdLevel;

            RebindAttributeAnnotation(element, "LevelType");
            LevelType = source.LevelType;

            RebindAttributeAnnotation(element, "EstimatedLevelMembersCount");
            EstimatedLevelMembersCount = source.EstimatedLevelMembersCount;
        }

        /// <summary>
        /// Moves an attribute's IFrameworkItem annotation to this item. It does nothing when the
        /// element is null or the attribute is absent.
        /// </summary>
        private void RebindAttributeAnnotation(XElement element, string attributeName)
        {
            if (element == null)
            {
                return;
            }
            XAttribute attribute = element.Attribute(XName.Get(attributeName));
            if (attribute != null)
            {
                attribute.RemoveAnnotations(typeof(IFrameworkItem));
                attribute.AddAnnotation(this);
            }
        }

        private void VisibleLevelItems_MergeCollectionProperty(VulcanCollection<string> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            MergeStringCollection(sourceList, VisibleLevelItems, mergeBoundXObjects);
        }

        private void DrilledDownMembers_MergeCollectionProperty(VulcanCollection<string> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            MergeStringCollection(sourceList, DrilledDownMembers, mergeBoundXObjects);
        }

        /// <summary>
        /// Edits targetList in place so it ends equal to sourceList. When the source is longer,
        /// items are inserted at the front positions. When it is shorter, surplus items are removed
        /// before the first overwrite. Every position is then overwritten. For example, source
        /// [a,b,c] and target [x] become [a,x], [a,b,x], [a,b,c]. Source [a] and target [x,y,z]
        /// remove twice at 0, then set [a]. An empty source empties the target in the trailing
        /// loop.
        /// </summary>
        private static void MergeStringCollection(VulcanCollection<string> sourceList, VulcanCollection<string> targetList, bool mergeBoundXObjects)
        {
            if (mergeBoundXObjects)
            {
                Ixvatro.Flow.FlowFramework.Engine.Utility.MergeBoundXObjects(sourceList, targetList);
            }

            int difference = sourceList.Count - targetList.Count;
            int index = 0;
            foreach (string item in sourceList)
            {
                if (difference > 0)
                {
                    targetList.Insert(index, item);
                    difference--;
                }
                else
                {
                    while (difference < 0)
                    {
                        targetList.RemoveAt(index);
                        difference++;
                    }
                }
                targetList[index] = item;
                index++;
            }

            for (; difference < 0; difference++)
            {
                targetList.RemoveAt(index);
            }
        }
        #endregion

        #region Xml Emission
        /// <summary>
        /// Re-emits only the XML of the property named by an engine action. Collection actions are
        /// cast to AstEngineCollectionAction for their indices and items.
        /// </summary>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);
            if (action.PropertyName == "Child")
            {
                Child_EmitSingletonXml();
            }
            if (action.PropertyName == "IsActive")
            {
                IsActive_EmitSingletonXml();
            }
            if (action.PropertyName == "VisibleLevelItems")
            {
                VisibleLevelItems_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            }
            if (action.PropertyName == "DrilledDownMembers")
            {
                DrilledDownMembers_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
            }
            if (action.PropertyName == "LevelDepth")
            {
                LevelDepth_EmitSingletonXml();
            }
            if (action.PropertyName == "UnderlyingAttributeName")
            {
                UnderlyingAttributeName_EmitSingletonXml();
            }
            if (action.PropertyName == "UnderlyingSqlColumnName")
            {
                UnderlyingSqlColumnName_EmitSingletonXml();
            }
            if (action.PropertyName == "LevelType")
            {
                LevelType_EmitSingletonXml();
            }
            if (action.PropertyName == "EstimatedLevelMembersCount")
            {
                EstimatedLevelMembersCount_EmitSingletonXml();
            }
        }

        /// <summary>
        /// Re-emits one property. For the string collections, index picks the single item element
        /// to replace.
        /// </summary>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            if (propertyName == "Child")
            {
                Child_EmitSingletonXml();
            }
            if (propertyName == "IsActive")
            {
                IsActive_EmitSingletonXml();
            }
            if (propertyName == "VisibleLevelItems")
            {
                VisibleLevelItems_EmitCollectionReplaceXml(index);
            }
            if (propertyName == "DrilledDownMembers")
            {
                DrilledDownMembers_EmitCollectionReplaceXml(index);
            }
            if (propertyName == "LevelDepth")
            {
                LevelDepth_EmitSingletonXml();
            }
            if (propertyName == "UnderlyingAttributeName")
            {
                UnderlyingAttributeName_EmitSingletonXml();
            }
            if (propertyName == "UnderlyingSqlColumnName")
            {
                UnderlyingSqlColumnName_EmitSingletonXml();
            }
            if (propertyName == "LevelType")
            {
                LevelType_EmitSingletonXml();
            }
            if (propertyName == "EstimatedLevelMembersCount")
            {
                EstimatedLevelMembersCount_EmitSingletonXml();
            }
        }

        /// <summary>
        /// Writes the whole model after the base item. The collections are emitted with
        /// buildFromScratch set, which empties an existing wrapper before re-adding every item.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);
            Child_EmitSingletonXml();
            IsActive_EmitSingletonXml();
            VisibleLevelItems_EmitCollectionAddWithWrapperXml(0, VisibleLevelItems.Count, bimlFileManager, true);
            DrilledDownMembers_EmitCollectionAddWithWrapperXml(0, DrilledDownMembers.Count, bimlFileManager, true);
            LevelDepth_EmitSingletonXml();
            UnderlyingAttributeName_EmitSingletonXml();
            UnderlyingSqlColumnName_EmitSingletonXml();
            LevelType_EmitSingletonXml();
            EstimatedLevelMembersCount_EmitSingletonXml();
        }

        private void Child_EmitSingletonXml()
        {
            // Nothing is written while the item has no bound element.
            XElement element = BoundXObject.XObject as XElement;
            if (element == null)
            {
                return;
            }
            if (Child == null)
            {
                XAttribute attribute = element.Attribute(XName.Get("Child"));
                if (attribute != null)
                {
                    attribute.Remove();
                }
            }
            else
            {
                // Stores the shortest name that still resolves to the child from this item's
                // scope.
                element.SetAttributeValue(XName.Get("Child"), XmlEmitter.GetLeastQualifiedName(Child, this));
            }
        }

        private void IsActive_EmitSingletonXml()
        {
            XElement element = BoundXObject.XObject as XElement;
            if (element != null && _isIsActiveExplicitlySet)
            {
                // The bool goes out as lowercase true or false, the XML Schema boolean form.
                element.SetAttributeValue(XName.Get("IsActive"), IsActive.ToString().ToLowerInvariant());
            }
        }

        private void LevelDepth_EmitSingletonXml()
        {
            XElement element = BoundXObject.XObject as XElement;
            if (element != null && _isLevelDepthExplicitlySet)
            {
                // Invariant culture keeps the number's digits free of locale formatting.
                element.SetAttributeValue(XName.Get("LevelDepth"), LevelDepth.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void UnderlyingAttributeName_EmitSingletonXml()
        {
            EmitStringAttributeXml("UnderlyingAttributeName", UnderlyingAttributeName, _isUnderlyingAttributeNameExplicitlySet);
        }

        private void UnderlyingSqlColumnName_EmitSingletonXml()
        {
            EmitStringAttributeXml("UnderlyingSqlColumnName", UnderlyingSqlColumnName, _isUnderlyingSqlColumnNameExplicitlySet);
        }

        /// <summary>
        /// A null value always removes the attribute, whether or not it was explicitly set. A
        /// non-null value, including an empty string, is written only after an explicit set.
        /// </summary>
        private void EmitStringAttributeXml(string attributeName, string value, bool isExplicitlySet)
        {
            XElement element = BoundXObject.XObject as XElement;
            if (element == null)
            {
                return;
            }
            if (value == null)
            {
                XAttribute attribute = element.Attribute(XName.Get(attributeName));
                if (attribute != null)
                {
                    attribute.Remove();
                }
            }
            else if (isExplicitlySet)
            {
                element.SetAttributeValue(XName.Get(attributeName), value);
            }
        }

        private void LevelType_EmitSingletonXml()
        {
            XElement element = BoundXObject.XObject as XElement;
            if (element != null && _isLevelTypeExplicitlySet)
            {
                // Written as the enum member name, for example TimeYears.
                element.SetAttributeValue(XName.Get("LevelType"), LevelType.ToString());
            }
        }

        private void EstimatedLevelMembersCount_EmitSingletonXml()
        {
            XElement element = BoundXObject.XObject as XElement;
            if (element != null && _isEstimatedLevelMembersCountExplicitlySet)
            {
                element.SetAttributeValue(XName.Get("EstimatedLevelMembersCount"), EstimatedLevelMembersCount.ToString(CultureInfo.InvariantCulture));
            }
        }

        private void VisibleLevelItems_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            EmitStringCollectionActionXml(VisibleLevelItems, "VisibleLevelItem", "VisibleLevelItems", action);
        }

        private void VisibleLevelItems_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            EmitStringCollectionAddWithWrapperXml(VisibleLevelItems, "VisibleLevelItem", "VisibleLevelItems", startingIndex, count, buildFromScratch);
        }

        private void VisibleLevelItems_EmitCollectionReplaceXml(int index)
        {
            EmitStringCollectionReplaceXml(VisibleLevelItems, "VisibleLevelItem", index);
        }

        private void DrilledDownMembers_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            EmitStringCollectionActionXml(DrilledDownMembers, "DrilledDownMember", "DrilledDownMembers", action);
        }

        private void DrilledDownMembers_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            EmitStringCollectionAddWithWrapperXml(DrilledDownMembers, "DrilledDownMember", "DrilledDownMembers", startingIndex, count, buildFromScratch);
        }

        private void DrilledDownMembers_EmitCollectionReplaceXml(int index)
        {
            EmitStringCollectionReplaceXml(DrilledDownMembers, "DrilledDownMember", index);
        }

        /// <summary>
        /// Turns one collection change into XML edits. An Add inserts the new items and creates the
        /// wrapper if needed. A Remove deletes each old item's element and drops the wrapper once
        /// the collection is empty. A Clear drops the wrapper. A Move relocates one element, and a
        /// Replace swaps one element.
        /// </summary>
        private void EmitStringCollectionActionXml(VulcanCollection<string> collection, string elementName, string wrapperName, AstEngineCollectionAction action)
        {
            if (action.ActionType == ActionType.Add)
            {
                EmitStringCollectionAddWithWrapperXml(collection, elementName, wrapperName, action.NewStartingIndex, action.NewItems.Count, false);
            }
            if (action.ActionType == ActionType.Remove)
            {
                // Item i of the removed block is looked up at OldStartingIndex + i, last item
                // first, so no removal shifts the elements still to be found.
                for (int i = action.OldItems.Count - 1; i >= 0; i--)
                {
                    EmitStringCollectionRemoveXml(collection, i, action);
                }
                if (collection.Count == 0)
                {
                    RemoveCollectionXmlElement(collection);
                }
            }
            if (action.ActionType == ActionType.Clear)
            {
                EmitStringCollectionClearXml(collection);
            }
            if (action.ActionType == ActionType.Move)
            {
                EmitStringCollectionMoveXml(collection, action.OldStartingIndex, action.NewStartingIndex);
            }
            if (action.ActionType == ActionType.Replace)
            {
                EmitStringCollectionReplaceXml(collection, elementName, action.NewStartingIndex);
            }
        }

        /// <summary>
        /// A null item becomes an element with empty content.
        /// </summary>
        private static XElement CreateStringItemElement(VulcanCollection<string> collection, string elementName, int index)
        {
            XElement itemElement = new XElement(XName.Get(elementName, CubeModelNamespace));
            itemElement.Value = collection[index] ?? string.Empty;
            return itemElement;
        }

        /// <summary>
        /// Inserts the element for collection[index] next to the element
        /// GetTargetCollectionXElement returns. Index 0 goes before it, and other indices go after
        /// it with matching indentation or a newline. With no target but a bound wrapper, the item
        /// is appended to the wrapper between whitespace nodes. With neither, nothing is written.
        /// </summary>
        private static void EmitStringCollectionAddXml(VulcanCollection<string> collection, string elementName, int index)
        {
            XElement target = XmlEmitter.GetTargetCollectionXElement(collection, index);
            XElement itemElement = CreateStringItemElement(collection, elementName, index);

            if (target == null && collection.BoundXObject.XObject != null)
            {
                XElement wrapper = (XElement)collection.BoundXObject.XObject;
                bool usesTabs = XmlEmitter.UsesTabSpacing(wrapper);
                // A wrapper that already has nodes gets one extra tab or four spaces; an empty one
                // gets padding one step deeper than the wrapper.
                XText leading = wrapper.Nodes().Any() ? new XText(usesTabs ? "\t" : "    ") : XmlEmitter.GetLeftPadding(wrapper, 1, true, usesTabs);
                XText trailing = XmlEmitter.GetLeftPadding(wrapper, 0, true, usesTabs);
                if (leading != null && trailing != null)
                {
                    wrapper.Add(leading, itemElement, trailing);
                }
                else
                {
                    wrapper.Add(itemElement);
                }
                return;
            }

            if (target == null)
            {
                return;
            }

            if (index == 0)
            {
                target.AddBeforeSelf(itemElement);
                return;
            }

            XText padding = XmlEmitter.GetLeftPadding(target, 0, true);
            target.AddAfterSelf(padding ?? new XText(Environment.NewLine), itemElement);
        }

        /// <summary>
        /// Emits count items from startingIndex. A new wrapper element is created only when the
        /// collection is unbound and these items are the whole, nonempty collection, as on the
        /// first Add or in EmitAllXml. Rebuilding an already bound collection first empties its
        /// wrapper.
        /// </summary>
        private void EmitStringCollectionAddWithWrapperXml(VulcanCollection<string> collection, string elementName, string wrapperName, int startingIndex, int count, bool buildFromScratch)
        {
            XElement wrapper = null;
            bool isUnbound = collection.BoundXObject == null || collection.BoundXObject.XObject == null;
            if (isUnbound && collection.Count == count && count > 0)
            {
                wrapper = XmlEmitter.CreateCollectionXmlElement(collection, wrapperName, CubeModelNamespace);
            }
            else if (buildFromScratch && !isUnbound)
            {
                ((XElement)collection.BoundXObject.XObject).RemoveAll();
            }

            if (wrapper != null)
            {
                XElement parentElement = (XElement)BoundXObject.XObject;
                bool usesTabs = XmlEmitter.UsesTabSpacing(parentElement);
                // Indentation follows the parent's style: a tab or four spaces when it already has
                // content, otherwise padding computed one level deeper.
                XText leading = parentElement.Nodes().Any()
                    ? new XText(usesTabs ? "\t" : "    ")
                    : XmlEmitter.GetLeftPadding(parentElement, 1, true, usesTabs);
                XText trailing = XmlEmitter.GetLeftPadding(parentElement, 0, true, usesTabs);
                if (leading != null && trailing != null)
                {
                    parentElement.Add(leading, wrapper, trailing);
                }
                else
                {
                    parentElement.Add(wrapper);
                }
            }

            for (int offset = 0; offset < count; offset++)
            {
                EmitStringCollectionAddXml(collection, elementName, startingIndex + offset);
            }
        }

        /// <summary>
        /// Deletes the element for one removed item together with the whitespace-only text nodes
        /// just before it, so no blank lines remain. A missing element is skipped.
        /// </summary>
        private static void EmitStringCollectionRemoveXml(VulcanCollection<string> collection, int index, AstEngineCollectionAction action)
        {
            XElement element = XmlEmitter.GetTargetCollectionXElement(collection, action.OldStartingIndex + index, true);
            if (element == null)
            {
                return;
            }
            XText whitespace = element.PreviousNode as XText;
            while (whitespace != null && whitespace.ToString().Trim().Length == 0)
            {
                XText previous = whitespace.PreviousNode as XText;
                whitespace.Remove();
                whitespace = previous;
            }
            element.Remove();
        }

        private static void EmitStringCollectionClearXml(VulcanCollection<string> collection)
        {
            // Removes the wrapper only if it still sits in a tree, and unbinds the collection so
            // the next Add creates a fresh wrapper.
            if (collection.BoundXObject != null && collection.BoundXObject.XObject != null && collection.BoundXObject.XObject.Parent != null)
            {
                ((XElement)collection.BoundXObject.XObject).Remove();
                collection.BoundXObject = null;
            }
        }

        /// <summary>
        /// The collection is already in its new order. The element is detached, then placed before
        /// the element now at newIndex. A move to the last position has no element to go before, so
        /// it goes after the element at newIndex - 1. For example, in [a,b,c] moving index 0 to 2
        /// places the element after the one at index 1.
        /// </summary>
        private static void EmitStringCollectionMoveXml(VulcanCollection<string> collection, int oldIndex, int newIndex)
        {
            if (collection.Count <= 1 || oldIndex == newIndex)
            {
                return;
            }
            XElement movedElement = XmlEmitter.GetTargetCollectionXElement(collection, oldIndex, true);
            movedElement.Remove();
            if (newIndex == collection.Count - 1)
            {
                XmlEmitter.GetTargetCollectionXElement(collection, newIndex - 1, true).AddAfterSelf(movedElement);
            }
            else
            {
                XmlEmitter.GetTargetCollectionXElement(collection, newIndex, true).AddBeforeSelf(movedElement);
            }
        }

        /// <summary>
        /// Replaces the element at index with a new one holding the collection's current value at
        /// that index.
        /// </summary>
        private static void EmitStringCollectionReplaceXml(VulcanCollection<string> collection, string elementName, int index)
        {
            XElement existingElement = XmlEmitter.GetTargetCollectionXElement(collection, index, true);
            XElement replacement = CreateStringItemElement(collection, elementName, index);
            existingElement.ReplaceWith(replacement);
        }

        /// <summary>
        /// Removes a collection's wrapper element and every text node directly before it, then
        /// unbinds it. If the parent element is left with no child elements, its remaining text is
        /// removed too so it collapses to an empty element.
        /// </summary>
        private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
        {
            if (collection.BoundXObject != null)
            {
                XElement element = collection.BoundXObject.XObject as XElement;
                if (element != null)
                {
                    XText whitespace = element.PreviousNode as XText;
                    while (whitespace != null)
                    {
                        XText previous = whitespace.PreviousNode as XText;
                        whitespace.Remove();
                        whitespace = previous;
                    }
                    element.Remove();
                    collection.BoundXObject = null;
                }
            }

            XElement parentElement = BoundXObject.XObject as XElement;
            if (parentElement != null && !parentElement.HasElements)
            {
                parentElement.RemoveNodes();
            }
        }
        #endregion

        #region Framework Item Support
        /// <summary>
        /// Creates the two string collections wired to this item. PropertyName must match the
        /// strings tested in NotifyCollectionPropertyChanged and the Emit dispatchers, or their
        /// changes are not routed.
        /// </summary>
        private void InitializeAstNode()
        {
            _visibleLevelItems = new VulcanCollection<string>
            {
                ParentItem = this,
                PropertyChangeNotificationTarget = this,
                PropertyName = "VisibleLevelItems"
            };
            _drilledDownMembers = new VulcanCollection<string>
            {
                ParentItem = this,
                PropertyChangeNotificationTarget = this,
                PropertyName = "DrilledDownMembers"
            };
        }

        /// <summary>
        /// Adds no checks of its own beyond the base validation.
        /// </summary>
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }

        /// <summary>
        /// Returns a new collection holding only the base item's defined nodes.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> definedNodes = new VulcanCollection<IFrameworkItem>();
            definedNodes.AddRange(base.DefinedAstNodes());
            return definedNodes;
        }

        /// <summary>
        /// Chooses the XML element name from the parent type and the property the level is bound
        /// under. Under a hierarchy's Levels it is Level or ConstructedLevelCache in the model
        /// namespace, and the date-intelligence properties use their own names with no namespace.
        /// It is Child under a level and LevelName under a member. Any other case falls back to the
        /// base.
        /// </summary>
        public override XName GetXObjectName()
        {
            if (ParentItem is HierarchyCache)
            {
                string propertyName = BoundXObject.PropertyName;
                switch (propertyName)
                {
                    case "Levels":
                        return this is ConstructedLevelCache
                            ? XName.Get("ConstructedLevelCache", CubeModelNamespace)
                            : XName.Get("Level", CubeModelNamespace);
                    case "YearDateIntelligence":
                    case "MonthDateIntelligence":
                    case "DayDateIntelligence":
                    case "WeekDateIntelligence":
                    case "QuarterDateIntelligence":
                    case "SemesterDateIntelligence":
                        return XName.Get(propertyName);
                }
            }
            else if (ParentItem is LevelCache)
            {
                if (BoundXObject.PropertyName == "Child")
                {
                    return XName.Get("Child");
                }
            }
            else if (ParentItem is LevelMemberCache)
            {
                if (BoundXObject.PropertyName == "Level")
                {
                    return XName.Get("LevelName");
                }
            }
            return base.GetXObjectName();
        }

        /// <summary>
        /// A level forms its own single binding scope.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        /// <summary>
        /// Every overload ends in the four-argument Duplicate, defaulting the parent to ParentItem
        /// and starting with an empty mapping.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            return Duplicate(ParentItem);
        }

        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Fills duplicateMapping with a new item for this one (and its defined children). The
            // mapped copy is then filled in and returned.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Copies the model values onto a mapped duplicate and throws ArgumentException when the
        /// target is not a LevelCache. Child is redirected to its own duplicate when that child was
        /// duplicated in the same run, and otherwise still points at the original.
        /// </summary>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            LevelCache target = targetItem as LevelCache;
            if (target == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            if (Child == null)
            {
                target.Child = null;
            }
            else if (duplicateMapping.ContainsKey(Child))
            {
                target.Child = (LevelCache)duplicateMapping[Child];
            }
            else
            {
                target.Child = Child;
            }

            target.IsActive = IsActive;
            // The target's collections are appended to, so a husk that starts empty ends up with
            // exactly these items.
            foreach (string item in VisibleLevelItems)
            {
                target.VisibleLevelItems.Add(item);
            }
            foreach (string item in DrilledDownMembers)
            {
                target.DrilledDownMembers.Add(item);
            }
            target.LevelDepth = LevelDepth;
            target.UnderlyingAttributeName = UnderlyingAttributeName;
            target.UnderlyingSqlColumnName = UnderlyingSqlColumnName;
            target.AdomdLevel = AdomdLevel;
            target.LevelType = LevelType;
            target.EstimatedLevelMembersCount = EstimatedLevelMembersCount;
        }

        /// <summary>
        /// Creates an empty level under parentItem bound under the same property name, so
        /// GetXObjectName gives the copy the same element name.
        /// </summary>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new LevelCache(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };
        }
        #endregion
	}

}
