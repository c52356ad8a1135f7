/*
 * Holds one hierarchy of an analysis cube as a list of LevelCache objects. It answers member
 * counts, visibility and lazy member loading for the pivot table built on that hierarchy. Levels
 * come either from ADOMD.NET Hierarchy objects or from MDSCHEMA_LEVELS schema rows, and each level
 * after the first is chained to the level before it. The date intelligence properties name which
 * levels act as year, semester, quarter, month, week and day, and
 * GenerateDateIntelligenceRelativeFormula nests MDX ParallelPeriod calls over them to build
 * relative named sets. Property setters track references and raise change notifications, and the
 * merge, copy, duplicate and emit methods keep this object and its bound XML element in step.
 */
namespace Ixvatro.Vivid.Model
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Collections.Generic;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using System.Collections.Specialized;
    using Ixvatro.Utility.Xml;
    using System.Collections;  
    using System.Reflection; 
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Markup; 
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;  
    using Ixvatro.Utility; 
    using Ixvatro.Utility.ComponentModel; 
    using Ixvatro.Utility.Collections;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using Microsoft.CSharp;
    using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
    
    [AstSchemaTypeBindingAttribute("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public  partial class HierarchyCache : Ixvatro.Vivid.Model.AttributeCache  
    {
        /// <summary>
        /// Last value written through OriginalName; the setter compares against it so the workbook
        /// mapping is rewritten only on a real change.
        /// </summary>
        private String _originalName;
        /// <summary>
        /// Replaced in InitializeAstNode by a collection wired back to this item; every constructor
        /// calls that method, so this initial instance never survives construction.
        /// </summary>
        private global::Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Vivid.Model.LevelCache> _levels = new global::Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Vivid.Model.LevelCache>();
        /// <summary>
        /// Backing fields for the date level references. Their setters register and unregister this
        /// item on the referenced LevelCache, so assign through the properties, not the fields, or
        /// reference tracking falls out of step.
        /// </summary>
        private Ixvatro.Vivid.Model.LevelCache _yearDateIntelligence;
        private Ixvatro.Vivid.Model.LevelCache _monthDateIntelligence;
        private Ixvatro.Vivid.Model.LevelCache _dayDateIntelligence;
        /// <summary>
        /// Each simple property keeps three fields: its value, a flag set only when the setter
        /// actually changes the value with notifications enabled, and a count of permitted set
        /// calls, changed or not. The flag decides whether the emit methods write the XML
        /// attribute.
        /// </summary>
        private bool _isDateIntelligenceInitialized;
        private bool _isIsDateIntelligenceInitializedExplicitlySet;
        private int _countSetIsDateIntelligenceInitialized = 0;
        private String _dayRegex;
        private bool _isDayRegexExplicitlySet;
        private int _countSetDayRegex = 0;
        private String _dayPattern;
        private bool _isDayPatternExplicitlySet;
        private int _countSetDayPattern = 0;
        /// <summary>
        /// Subtracted from the current time to give the reference date that relative formulas count
        /// from; a zero delta means today.
        /// </summary>
        private System.TimeSpan _referenceDateDelta;
        private bool _isReferenceDateDeltaExplicitlySet;
        private int _countSetReferenceDateDelta = 0;
        /// <summary>
        /// Week, quarter and semester levels use the same reference tracking as the other date
        /// level fields.
        /// </summary>
        private Ixvatro.Vivid.Model.LevelCache _weekDateIntelligence;
        private Ixvatro.Vivid.Model.LevelCache _quarterDateIntelligence;
        private Ixvatro.Vivid.Model.LevelCache _semesterDateIntelligence;

        /// <summary>
        /// Builds an empty hierarchy under a given parent item; DuplicateHusk uses it, so a
        /// duplicate starts with a wired but empty Levels collection.
        /// </summary>
        public HierarchyCache(IFrameworkItem parentItem) : base(parentItem)
        {
            this.InitializeAstNode();
        }
        #region "Constructors"
        /// <summary>
        /// Parameterless form, leaving Levels as an empty wired collection.
        /// </summary>
        public HierarchyCache()  
        {
            this.InitializeAstNode();
        }
        public HierarchyCache(Microsoft.AnalysisServices.AdomdClient.Hierarchy hierarchy) : this(hierarchy, null)
        {
        }
        /// <summary>
        /// InitializeAstNode has to run before loadLevelsCache, because it swaps in a fresh Levels
        /// collection; in the other order the levels just loaded would be discarded.
        /// </summary>
        public HierarchyCache(Microsoft.AnalysisServices.AdomdClient.Hierarchy hierarchy, Ixvatro.Vivid.Model.DimensionCache dimension) : base(hierarchy, dimension)
        {
            this.InitializeAstNode();
             ParentItem = dimension;
             loadLevelsCache(hierarchy);
        }
        /// <summary>
        /// Loads levels from MDSCHEMA_LEVELS for the hierarchy named in the row, then takes the
        /// last level's name as LevelName. If the schema query fails or returns no table, Levels
        /// stays empty and LevelName is left as the base set it.
        /// </summary>
        public HierarchyCache(DataRow row, Ixvatro.Vivid.Model.DimensionCache dimension, Microsoft.AnalysisServices.AdomdClient.CubeDef cubeDef, bool isObscured) : base(row, dimension)
        {
            this.InitializeAstNode();
             ParentItem = dimension;
             loadLevelsCache(row, cubeDef, isObscured);
            if (Levels != null && this.Levels.Count > 0)
            {
                LevelName = this.Levels[this.Levels.Count - 1].Name;  //last level consist level information
            }

        }

         #endregion

        #region "Hierarchy Methods"
         /// <summary>
         /// When multiple page items are disabled and a page is selected, the field shows exactly
         /// one item, so 1 is returned whatever the level state. Otherwise the result is the sum of
         /// VisibleLevelItems over all levels, skipping levels whose list is null; levels with 2
         /// entries, null and 5 entries give 7.
         /// </summary>
         public override int NumberOfVisibleItems
        {
            get
            {            
                if (!EnableMultiplePageItems && !string.IsNullOrEmpty(this.CurrentPageName))
                {
                    return 1;
                }
                else
                {
                    int count = 0;
                    foreach (LevelCache l in Levels)
                    {
                        if (l.VisibleLevelItems != null)
                        {
                            count += l.VisibleLevelItems.Count;
                        } 
                    }

                    return count;
                }
            }
        }

         /// <summary>
         /// True only when every level reports LevelMembersLoaded; a hierarchy with no levels
         /// returns true.
         /// </summary>
         public bool AllMembersLoaded
         {
             get
             {
                 foreach (LevelCache l in this.Levels)
                 {
                     if (!l.LevelMembersLoaded)
                         return false;
                 }

                 return true;
             }
         }

        /// <summary>
        /// Compares the estimate, not a loaded count, with the LargeHierarchy setting, so the
        /// answer can change as levels load and their estimates are replaced by real counts.
        /// </summary>
        public override bool IsLargeHierarchy
        { get { return EstimatedTotalMembersCount > Properties.Settings.Default.LargeHierarchy; } }

         // Estimated due to caching not fully populated
        public long EstimatedTotalMembersCount
        {
            // Uses the real member count for loaded levels and the level's own estimate otherwise;
            // a loaded level of 10 members plus an unloaded level estimated at 3650 gives 3660.
            get
            {
                long members = 0;

                foreach (LevelCache l in this.Levels)
                {
                    if (l.LevelMembersLoaded)
                    {
                        members += l.Members.Count;
                    }
                    else
                    {
                        members += l.EstimatedLevelMembersCount;
                    }
                }
                return members;
            }
        }

        public String OriginalName
        {
            get
            {
                return _originalName;
            }

            // Runs only on a real change and rewrites this field's entry in the workbook's
            // hidden-item mapping. The key joins the worksheet name, the pivot table name and Name
            // with ':?:' separators, for example 'Sheet1:?:PivotTable1:?:' followed by Name.
            // _originalName is assigned before this work, so if Cube or its pivot table objects
            // throw, the new value stays stored without a PropertyChanged event.
            set
            {
                if (_originalName != value)
                {
                    this._originalName = value;
                    string isHiddenValue;
                    string pivotTableWorksheetName = Cube.PivotTableManager.Worksheet.Name;
                    string pivotTableName = Cube.PivotTableManager.PivotTableExcel.Name;
                    string key = string.Format(CultureInfo.CurrentCulture, "{0}:?:{1}:?:{2}", pivotTableWorksheetName, pivotTableName, Name);
                    // Any existing entry for the key is removed first, so the Add below never
                    // meets the same key twice; the value stored is NonUniqueName.
                    if (VividAddIn.WorkbookContextIsHiddenMapping[Cube.Workbook].TryGetValue(key, out isHiddenValue))  //if this property is set before the fields is created
                    {
                        VividAddIn.WorkbookContextIsHiddenMapping[Cube.Workbook].Remove(key);
                    }

                    VividAddIn.WorkbookContextIsHiddenMapping[Cube.Workbook].Add(key, this.NonUniqueName);

                    OnPropertyChanged("OriginalName");
                }
            }
        }

        public bool AllItemsInHierarchyVisible
        {
            get
            {
                int numberNotVisible = 0;
                foreach (LevelCache l in Levels)
                {
                    numberNotVisible += l.VisibleLevelItems.Count;
                }

                return numberNotVisible == 0;
            }
        }

        public override bool AllItemsVisible
        { get { return AllItemsInHierarchyVisible; } }

        /// <summary>
        /// The hierarchy's own member list is the top level's members. It is null, not an empty
        /// collection, when there are no levels, so callers must check.
        /// </summary>
        public override VulcanCollection<LevelMemberCache> Members
        {
            get
            {
                if (this.Levels.Count > 0)
                {
                    return this.Levels[0].Members;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Merges the base state first, then lets each level merge against the updated cube in
        /// level order.
        /// </summary>
        public override void MergeCubes(CubeCache updatedCube)
        {
            base.MergeCubes(updatedCube);
            foreach (LevelCache lvl in Levels)
            {
                lvl.MergeCubes(updatedCube);
            }
        }        

        /// <summary>
        /// Each tuple is a set name and a relative expression such as 'year-1'. Tuples whose
        /// formula cannot be built are skipped without error, and the rest are added or updated one
        /// at a time in list order.
        /// </summary>
        public void GenerateDateIntelligenceNamedSets(IList<Tuple<string, string>> namedSets)
        {
            foreach (Tuple<string, string> namedSetTuple in namedSets)
            {
                GenerateDateIntelligenceNamedSet(namedSetTuple);
            }
        }

        /// <summary>
        /// Item1 is passed as both the first and the third NamedDimensionSet argument, and the raw
        /// expression in Item2 is kept as DateIntelligenceValue beside the built formula. A null
        /// formula means a required date level is unassigned, and the method then returns without
        /// touching the pivot table. The set is registered under the name of the nearest
        /// DimensionCache ancestor.
        /// </summary>
        public void GenerateDateIntelligenceNamedSet(Tuple<string, string> namedSetTuple)
        {
            var parentDimension = this.FirstParent<DimensionCache>();
            
            string actualFormula = GenerateDateIntelligenceRelativeFormula(namedSetTuple.Item2);

            if (actualFormula == null)
            {
                return;
            }

            NamedDimensionSet namedSet = new NamedDimensionSet(namedSetTuple.Item1, actualFormula, namedSetTuple.Item1);
            namedSet.DateIntelligenceHierarchy = this;
            namedSet.DateIntelligenceInitializedThisSession = true;
            namedSet.DateIntelligenceValue = namedSetTuple.Item2;
            namedSet.AddOrUpdateNamedSet(Cube.PivotTableManager, parentDimension.Name);
        }

        /// <summary>
        /// Starts from the day member for the reference date and wraps it in one ParallelPeriod per
        /// unit keyword found: year innermost, then semester, quarter, month, week, and day
        /// outermost. Each offset is negated because ParallelPeriod counts backwards, so
        /// 'year-1,month+2' gives ParallelPeriod(Month, -2, ParallelPeriod(Year, 1, dayMember)),
        /// one year back and then two months forward. Keywords are found by ordinal, case-sensitive
        /// substring search, so 'Year' is not recognised. The method returns null when a named unit
        /// other than day has no assigned level.
        /// </summary>
        public string GenerateDateIntelligenceRelativeFormula(string originalFormula)
        {
            int posYear = originalFormula.IndexOf("year", StringComparison.Ordinal);
            int posMonth = originalFormula.IndexOf("month", StringComparison.Ordinal);
            int posDay = originalFormula.IndexOf("day", StringComparison.Ordinal);
            int posWeek = originalFormula.IndexOf("week", StringComparison.Ordinal);
            int posQuarter = originalFormula.IndexOf("quarter", StringComparison.Ordinal);
            int posSemester = originalFormula.IndexOf("semester", StringComparison.Ordinal);

            // With a ReferenceDateDelta of one day, every formula becomes relative to yesterday
            // instead of today.
            DateTime referenceDate = DateTime.Now - this.ReferenceDateDelta;
            string memberName = Vivid.Utility.DateParsing.GenerateMemberStringFromDate(referenceDate, DayPattern);
            // The starting member is the day level's name followed by the date text that the
            // parsing helper formats with DayPattern.
            memberName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", DayDateIntelligence.Name, memberName);

            if (posYear != -1)
            {
                if (YearDateIntelligence == null)
                {
                    return null;
                }

                // With no sign before this term's comma, the offset is 0 and the result is
                // ParallelPeriod(level, 0, member), the same period as the member.
                int yearOffset = GetExpressionValue(originalFormula, posYear);
                memberName = string.Format(CultureInfo.InvariantCulture, "ParallelPeriod({0}, {1}, {2})", YearDateIntelligence.Name, yearOffset * -1, memberName);
            }  // END OF YEAR

            if (posSemester != -1)
            {
                if (SemesterDateIntelligence == null)
                {
                    return null;
                }

                int semesterOffset = GetExpressionValue(originalFormula, posSemester);
                memberName = string.Format(CultureInfo.InvariantCulture, "ParallelPeriod({0}, {1}, {2})", SemesterDateIntelligence.Name, semesterOffset * -1, memberName);
            }  // END OF SEMESTER

            if (posQuarter != -1)
            {
                if (QuarterDateIntelligence == null)
                {
                    return null;
                }

                int quarterOffset = GetExpressionValue(originalFormula, posQuarter);
                memberName = string.Format(CultureInfo.InvariantCulture, "ParallelPeriod({0}, {1}, {2})", QuarterDateIntelligence.Name, quarterOffset * -1, memberName);
            }  // END OF QUARTER

            if (posMonth != -1)
            {
                if (MonthDateIntelligence == null)
                {
                    return null;
                }

                int monthOffset = GetExpressionValue(originalFormula, posMonth);
                memberName = string.Format(CultureInfo.InvariantCulture, "ParallelPeriod({0}, {1}, {2})", MonthDateIntelligence.Name, monthOffset * -1, memberName);
            }  // END OF MONTH

            if (posWeek != -1)
            {
                if (WeekDateIntelligence == null)
                {
                    return null;
                }

                int weekOffset = GetExpressionValue(originalFormula, posWeek);
                memberName = string.Format(CultureInfo.InvariantCulture, "ParallelPeriod({0}, {1}, {2})", WeekDateIntelligence.Name, weekOffset * -1, memberName);
            }  // END OF WEEK

            // The day term wraps last, so a day offset is applied to the member after all larger
            // units have shifted it.
            if (posDay != -1)
            {
                int dayOffset = GetExpressionValue(originalFormula, posDay);
                memberName = string.Format(CultureInfo.InvariantCulture, "ParallelPeriod({0}, {1}, {2})", DayDateIntelligence.Name, dayOffset * -1, memberName);
            }// END OF DAY

            return memberName;
        }

        private string GenerateDateIntelligenceFormula(string originalFormula)
        {
            int posYear = originalFormula.IndexOf("year", StringComparison.Ordinal);
            int posMonth = originalFormula.IndexOf("month", StringComparison.Ordinal);
            int posDay = originalFormula.IndexOf("day", StringComparison.Ordinal);

            DateTime memberDateTime = DateTime.Now; 

            if (posYear != -1)
            {
                int yearOffset = GetExpressionValue(originalFormula, posYear);
                memberDateTime = memberDateTime.AddYears(yearOffset);
            }

            if (posMonth != -1)
            {
                int monthOffset = GetExpressionValue(originalFormula, posMonth);
                memberDateTime = memberDateTime.AddMonths(monthOffset);
            }

            if (posDay != -1)
            {
                int dayOffset = GetExpressionValue(originalFormula, posDay);
                memberDateTime = memberDateTime.AddDays(dayOffset);
            }
            
            string memberName = Vivid.Utility.DateParsing.GenerateMemberStringFromDate(memberDateTime, DayPattern);
            return memberName;
        }

        /// <summary>
        /// Reads the signed number that follows a unit keyword. It searches from dateIndex for the
        /// first '+' or '-' and for the next ',' (or the end of the string), then parses the text
        /// between them. For 'year-1,month+2' with dateIndex at 'month' it finds '+' at 12 and no
        /// comma, so it parses '2' and returns 2; at 'year' it finds '-' before the comma and
        /// returns -1. Empty or non-numeric text, as in 'year-', makes int.Parse throw.
        /// </summary>
        public static int GetExpressionValue(string originalFormula, int dateIndex)
        {
            char[] expressionDelimeters = new char[] { '+', '-' };

            int posArithmetic = originalFormula.IndexOfAny(expressionDelimeters, dateIndex);
            int posLimit = originalFormula.IndexOf(',', dateIndex);
            if (posLimit == -1)
            {
                posLimit = originalFormula.Length;
            }

            // A sign that lies past this term's comma belongs to the next term, so the keyword
            // carries no offset.
            if (posArithmetic > posLimit || posArithmetic == -1)
            {
                return 0;
            }

            char arithmeticSign = originalFormula[posArithmetic];

            if (posLimit - posArithmetic - 1 < 0)
            {
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentCulture, "In GetExpressionValue {0} {1} {2}", originalFormula, dateIndex, posLimit - posArithmetic - 1));
            }

            string delta = originalFormula.Substring(posArithmetic+1, posLimit - posArithmetic - 1);
            int valuesDelta = int.Parse(delta, CultureInfo.InvariantCulture);

            // IndexOfAny matches only '+' or '-', so the default branch cannot be reached.
            switch (arithmeticSign)
            {
                case '+':
                    return valuesDelta;
                case '-':
                    return -valuesDelta;
                default:
                    return valuesDelta;
            }           
        }

        /// <summary>
        /// Decides whether only the top level is loaded up front. The LoadOnDemandAlways setting
        /// forces it, and so does a MembersRetrievedPerQuery of zero, which also keeps the next
        /// division from dividing by zero. Otherwise loading is on demand when the estimate needs
        /// more than 20 queries, for example 25,000 members at 1,000 per query gives 25.
        /// </summary>
        public bool ShouldLoadOnDemand()
        {
            if (Properties.Settings.Default.LoadOnDemandAlways) 
            {
                return true;
            }

            if (Properties.Settings.Default.MembersRetrievedPerQuery == 0) 
            {
                return true;
            }

             if (EstimatedTotalMembersCount / Properties.Settings.Default.MembersRetrievedPerQuery > 20)
                return true;

             // curCount is the member count of the most recent loaded level and starts at 1, so an
             // unloaded top level is judged on its raw estimate. A loaded level of 10 members
             // followed by an unloaded level estimated at 600 gives 60, which is over 50 and
             // returns true. Unloaded levels leave curCount unchanged.
             long curCount = 1;
             foreach (LevelCache l in Levels)
             {
                 if (l.LevelMembersLoaded)
                 {
                     curCount = Math.Max(1, l.Members.Count);
                 }
                 else if (l.EstimatedLevelMembersCount / curCount > 50)
                 {
                     return true;
                 }
             }

             return false;
        }

        /// <summary>
        /// Queries a schema rowset restricted to one cube and one hierarchy unique name; the
        /// obscured case adds a LEVEL_VISIBILITY restriction. Any exception, whether from building
        /// restrictions or from the server call, is swallowed and reported as null, which the level
        /// loader treats as no levels.
        /// </summary>
        static private DataSet GetSchemaSet(Microsoft.AnalysisServices.AdomdClient.CubeDef cube, string schemaSet, string hierarchyUniqueName, bool isObscured)
        {
            try
            {
                // Set up restrictions
                Microsoft.AnalysisServices.AdomdClient.AdomdRestriction restrictionCube = new Microsoft.AnalysisServices.AdomdClient.AdomdRestriction(@"CUBE_NAME", cube.Name);
                Microsoft.AnalysisServices.AdomdClient.AdomdRestriction restrictionHier = new Microsoft.AnalysisServices.AdomdClient.AdomdRestriction(@"HIERARCHY_UNIQUE_NAME", hierarchyUniqueName);
                Microsoft.AnalysisServices.AdomdClient.AdomdRestrictionCollection restrictions = new Microsoft.AnalysisServices.AdomdClient.AdomdRestrictionCollection();

                if (isObscured) //OLAP Server only set LEVEL_VISIBILITY for user hierarchy
                {
                    Microsoft.AnalysisServices.AdomdClient.AdomdRestriction restrictionObscured = new Microsoft.AnalysisServices.AdomdClient.AdomdRestriction(@"LEVEL_VISIBILITY", 3);
                    restrictions.Add(restrictionObscured);
                }
                restrictions.Add(restrictionCube);
                restrictions.Add(restrictionHier);

                // Retrieve levels from MDSCHEMA_LEVELS
                return cube.ParentConnection.GetSchemaDataSet(schemaSet, restrictions);
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Builds one LevelCache per MDSCHEMA_LEVELS row, in row order. The first level is created
        /// with this hierarchy as its parent and each later one with the previous level, so the
        /// levels form a chain from top to bottom while all of them are also added to Levels.
        /// </summary>
        private void loadLevelsCache(DataRow hierarchyRow, Microsoft.AnalysisServices.AdomdClient.CubeDef cubeDef, bool isObscured)
        {
            string hierarchyName = hierarchyRow["HIERARCHY_UNIQUE_NAME"].ToString();
            DataSet set = GetSchemaSet(cubeDef, @"MDSCHEMA_LEVELS", hierarchyName, isObscured);

            // A failed query or a dataset with no table leaves Levels empty, and no exception
            // reaches the constructor.
            if (set == null || set.Tables.Count < 1)
                return;

            DataTable dtLevel = set.Tables[0];
            LevelCache lastLevel = null;

            foreach (DataRow levelRow in dtLevel.Rows)
            {
                if (lastLevel == null)
                {
                    lastLevel = new LevelCache(levelRow, this);
                }
                else
                {
                    lastLevel = new LevelCache(levelRow, lastLevel);
                }

                Levels.Add(lastLevel);
            }
        }

        /// <summary>
        /// Uses the same chaining as the schema-row overload, but over the ADOMD.NET
        /// Hierarchy.Levels collection, so level order follows that collection.
        /// </summary>
        private void loadLevelsCache(Microsoft.AnalysisServices.AdomdClient.Hierarchy hierarchy)
        {
            LevelCache lastLevel = null;
            foreach (Microsoft.AnalysisServices.AdomdClient.Level l in hierarchy.Levels)
            {
                if (lastLevel == null)
		        {
                    lastLevel = new LevelCache(l, this);
		        }
                else
                {
                    lastLevel = new LevelCache(l, lastLevel);
                }

                Levels.Add(lastLevel);
            }
        }

        /// <summary>
        /// Copies view state onto target. The hierarchy-wide visible items are appended to the
        /// target's list without clearing it first. For a HierarchyCache target, each level's
        /// visible items and drilled-down members replace those of the target level with the same
        /// name, so every level name here must exist in the target, or GetLevelCache returns null
        /// and the Clear call throws. The page settings are copied only for HierarchyCache targets,
        /// because any other target returns early.
        /// </summary>
        public override void CopyMyVisibleItems(ref DimensionItemCache target)
        {
            foreach (String visibleItem in this.VisibleItems)
            {
                target.VisibleItems.Add(visibleItem);
            }

            HierarchyCache hier = target as HierarchyCache;

            if (hier == null)
                return;

            foreach (LevelCache lCache in this.Levels)
            {
                LevelCache targetLevel = hier.GetLevelCache(lCache.Name);
                targetLevel.VisibleLevelItems.Clear();
                targetLevel.DrilledDownMembers.Clear();
                foreach (String visibleItem in lCache.VisibleLevelItems)
                {
                    targetLevel.VisibleLevelItems.Add(visibleItem);
                }

                foreach (String drilledDownMember in lCache.DrilledDownMembers)
                {
                    targetLevel.DrilledDownMembers.Add(drilledDownMember);
                }
            }

            target.EnableMultiplePageItems = this.EnableMultiplePageItems;
            target.CurrentPageName = this.CurrentPageName;
        }

        /// <summary>
        /// Clears every level's visible items; the hierarchy's own VisibleItems list is left as it
        /// is.
        /// </summary>
        public void ClearVisibleLevelItems()
        {
            foreach (LevelCache lCache in this.Levels)
            {
                lCache.VisibleLevelItems.Clear();
            }
        }

        /// <summary>
        /// Clears the drill-down state of every level; visible items are unaffected.
        /// </summary>
        public void ClearDrilledDownMembers()
        {
            foreach (LevelCache lCache in this.Levels)
            {
                lCache.DrilledDownMembers.Clear();
            }
        }

        /// <summary>
        /// Linear search by exact, case-sensitive ordinal name. It returns the first match, or null
        /// for a null or unknown name.
        /// </summary>
        public LevelCache GetLevelCache(String levelCacheName)
        {
            if (levelCacheName == null)
            {
                return null;
            }

            foreach (LevelCache l in this.Levels)
            {
                if (levelCacheName.Equals(l.Name))
                {
                    return l;
                }
            }

            return null;
        }

        public LevelMemberCache GetLevelMemberCache(String levelMemberName)
        {
            return GetLevelMemberCache(levelMemberName, null);
        }

        /// <summary>
        /// Resolves a full member name to a cached member. When no level is given, a helper derives
        /// the level name from the member name, and another helper supplies piece 0 as the bare
        /// member name. The level's members are populated before the lookup, so the search never
        /// runs against an unloaded level. Any exception, including a level that cannot be found,
        /// yields null, and only the first member with that exact Name is returned.
        /// </summary>
        public LevelMemberCache GetLevelMemberCache(String levelMemberName, LevelCache level)
        {

            try
            {
                if (level == null)
                    level = GetLevelCache(Vivid.Utility.Helper.GetLevelWithHierarchyName(levelMemberName));

                string memberName = Vivid.Utility.Helper.GetMemberNFromHierarchyName(levelMemberName, 0);

                LevelCache.PopulateMembers(level);
                return level.Members.FirstOrDefault(member => member.Name == memberName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public int PopulateMembers(int start, int count, int level)
        {
            Microsoft.AnalysisServices.AdomdClient.Hierarchy hierarchy = this.GetCubeHierarchy();

            if (hierarchy == null)
                return -1;

            int levelCount = this.Levels.Count;

            return -1;
        }

        /// <summary>
        /// Returns the number of members loaded by this call. When ShouldLoadOnDemand says so, only
        /// the top level is populated and deeper levels wait; otherwise every level is populated in
        /// order and the counts are summed.
        /// </summary>
        public override int PopulateMembers()
        {
            int memberCount = 0;

            bool loadOnDemand = ShouldLoadOnDemand();

            if (loadOnDemand)
            {
                memberCount = LevelCache.PopulateMembers(this.Levels[0]);
            }
            else
            {
                foreach (LevelCache l in this.Levels)
                {
                    memberCount += LevelCache.PopulateMembers(l);
                }
            }

            return memberCount;
        }

        #endregion
        #region "Variables"
        /// <summary>
        /// Stored as child elements named ConstructedLevelCache or Level, depending on each item's
        /// subtype. The getter returns the live collection, so callers change it in place rather
        /// than replacing it.
        /// </summary>
        [AstXNameBindingAttribute("ConstructedLevelCache", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(Ixvatro.Vivid.Model.ConstructedLevelCache))]
        [AstXNameBindingAttribute("Level", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(Ixvatro.Vivid.Model.LevelCache))]
        [Browsable( false )]
        [DisplayName("Levels")]
        public  global::Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Vivid.Model.LevelCache> Levels
        { 
	        get
            {
                return this._levels; 
            } 
        }
        [AstXNameBinding("YearDateIntelligence", PropertyRole.Reference, SchemaType.Attribute, false)]
        [Browsable( true )]
        [DisplayName("Year Date Intelligence")]
        public  Ixvatro.Vivid.Model.LevelCache YearDateIntelligence
        { 
	        get
            {
                 return this._yearDateIntelligence; 
            } 
	        // All reference setters here follow one pattern. Nothing happens when the node is
	        // read-only, unless OverrideReadOnlyFrameworkItems is on. With
	        // DisableAllChangedEventInfrastructure the field is written directly, skipping
	        // reference tracking and notifications. Otherwise, and only on a real change, the old
	        // level is unreferenced, the new one referenced, and the change is raised with old and
	        // new values before the notification target is told.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._yearDateIntelligence= value;
                    }
                    else
                    {
                        if ((this._yearDateIntelligence != value))
                        {
                            if ((this._yearDateIntelligence != null))
                            {
                                 this._yearDateIntelligence.Unreference(this, "YearDateIntelligence");
                            }
                             Ixvatro.Vivid.Model.LevelCache oldValue = this._yearDateIntelligence;
                             this._yearDateIntelligence = value;
                            if ((this._yearDateIntelligence != null))
                            {
                                 this._yearDateIntelligence.Reference(this, "YearDateIntelligence");
                            }
                             base.VulcanOnPropertyChanged("YearDateIntelligence", oldValue, this._yearDateIntelligence);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("YearDateIntelligence"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("MonthDateIntelligence", PropertyRole.Reference, SchemaType.Attribute, false)]
        [Browsable( true )]
        [DisplayName("Month Date Intelligence")]
        public  Ixvatro.Vivid.Model.LevelCache MonthDateIntelligence
        { 
	        get
            {
                return this._monthDateIntelligence; 
            } 
	        // Same reference-tracking setter as YearDateIntelligence, for the month level.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._monthDateIntelligence= value;
                    }
                    else
                    {
                        if ((this._monthDateIntelligence != value))
                        {
                            if ((this._monthDateIntelligence != null))
                            {
                                 this._monthDateIntelligence.Unreference(this, "MonthDateIntelligence");
                            }
                             Ixvatro.Vivid.Model.LevelCache oldValue = this._monthDateIntelligence;
                             this._monthDateIntelligence = value;
                            if ((this._monthDateIntelligence != null))
                            {
                                 this._monthDateIntelligence.Reference(this, "MonthDateIntelligence");
                            }
                             base.VulcanOnPropertyChanged("MonthDateIntelligence", oldValue, this._monthDateIntelligence);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("MonthDateIntelligence"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("DayDateIntelligence", PropertyRole.Reference, SchemaType.Attribute, false)]
        [Browsable( true )]
        [DisplayName("Day Date Intelligence")]
        public  Ixvatro.Vivid.Model.LevelCache DayDateIntelligence
        { 
	        get
            {
                return this._dayDateIntelligence; 
            } 
	        // GenerateDateIntelligenceRelativeFormula always reads this level's Name to build the
	        // starting member, so it must be assigned before any formula is generated.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._dayDateIntelligence= value;
                    }
                    else
                    {
                        if ((this._dayDateIntelligence != value))
                        {
                            if ((this._dayDateIntelligence != null))
                            {
                                 this._dayDateIntelligence.Unreference(this, "DayDateIntelligence");
                            }
                             Ixvatro.Vivid.Model.LevelCache oldValue = this._dayDateIntelligence;
                             this._dayDateIntelligence = value;
                            if ((this._dayDateIntelligence != null))
                            {
                                 this._dayDateIntelligence.Reference(this, "DayDateIntelligence");
                            }
                             base.VulcanOnPropertyChanged("DayDateIntelligence", oldValue, this._dayDateIntelligence);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DayDateIntelligence"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("IsDateIntelligenceInitialized", PropertyRole.Default, SchemaType.Attribute, false)]
        [Browsable( true )]
        [DisplayName("Is Date Intelligence Initialized")]
        public  bool IsDateIntelligenceInitialized
        { 
	        get
            {
                return this._isDateIntelligenceInitialized; 
            } 
	        // Counts every permitted set even when the value is unchanged, but sets the explicit
	        // flag only when the value changes with notifications enabled. The attribute is
	        // emitted only once that flag is set, so setting false on a fresh object writes
	        // nothing.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    this._countSetIsDateIntelligenceInitialized = (this._countSetIsDateIntelligenceInitialized + 1);
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._isDateIntelligenceInitialized= value;
                    }
                    else
                    {
                        if ((this._isDateIntelligenceInitialized != value))
                        {
                             bool oldValue = this._isDateIntelligenceInitialized;
                             this._isDateIntelligenceInitialized = value;
                             this._isIsDateIntelligenceInitializedExplicitlySet = true;
                             base.VulcanOnPropertyChanged("IsDateIntelligenceInitialized", oldValue, this._isDateIntelligenceInitialized);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsDateIntelligenceInitialized"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("DayRegex", PropertyRole.Default, SchemaType.Attribute, false)]
        [Browsable( true )]
        [DisplayName("Day Regex")]
        public  string DayRegex
        { 
	        get
            {
                return this._dayRegex; 
            } 
	        // Follows the same counting and explicit flag rules as IsDateIntelligenceInitialized.
	        // Setting null clears the value, and the emitter then removes the attribute.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    this._countSetDayRegex = (this._countSetDayRegex + 1);
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._dayRegex= value;
                    }
                    else
                    {
                        if ((this._dayRegex != value))
                        {
                             string oldValue = this._dayRegex;
                             this._dayRegex = value;
                             this._isDayRegexExplicitlySet = true;
                             base.VulcanOnPropertyChanged("DayRegex", oldValue, this._dayRegex);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DayRegex"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("DayPattern", PropertyRole.Default, SchemaType.Attribute, false)]
        [Browsable( true )]
        [DisplayName("Day Pattern")]
        public  string DayPattern
        { 
	        get
            {
                return this._dayPattern; 
            } 
	        // Format that the date parsing helper uses to turn the reference date into a member
	        // name; the same explicit flag rules apply.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    this._countSetDayPattern = (this._countSetDayPattern + 1);
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._dayPattern= value;
                    }
                    else
                    {
                        if ((this._dayPattern != value))
                        {
                             string oldValue = this._dayPattern;
                             this._dayPattern = value;
                             this._isDayPatternExplicitlySet = true;
                             base.VulcanOnPropertyChanged("DayPattern", oldValue, this._dayPattern);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("DayPattern"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("ReferenceDateDelta", PropertyRole.Default, SchemaType.Attribute, false)]
        [Browsable( true )]
        [DisplayName("Reference Date Delta")]
        public  System.TimeSpan ReferenceDateDelta
        { 
	        get
            {
                return this._referenceDateDelta; 
            } 
	        // TimeSpan values are compared by ticks, so only a different duration counts as a
	        // change and marks the value for emission.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    this._countSetReferenceDateDelta = (this._countSetReferenceDateDelta + 1);
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._referenceDateDelta= value;
                    }
                    else
                    {
                        if ((this._referenceDateDelta != value))
                        {
                 System.TimeSpan oldValue = this._referenceDateDelta;
                             this._referenceDateDelta = value;
                             this._isReferenceDateDeltaExplicitlySet = true;
                             base.VulcanOnPropertyChanged("ReferenceDateDelta", oldValue, this._referenceDateDelta);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ReferenceDateDelta"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("WeekDateIntelligence", PropertyRole.Reference, SchemaType.Attribute, false)]
        [Browsable( true )]
        [DisplayName("Week Date Intelligence")]
        public  Ixvatro.Vivid.Model.LevelCache WeekDateIntelligence
        { 
	        get
            {
                return this._weekDateIntelligence; 
            } 
	        // Same reference-tracking setter pattern, for the week level.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._weekDateIntelligence= value;
                    }
                    else
                    {
                        if ((this._weekDateIntelligence != value))
                        {
                            if ((this._weekDateIntelligence != null))
                            {
                                 this._weekDateIntelligence.Unreference(this, "WeekDateIntelligence");
                            }
                             Ixvatro.Vivid.Model.LevelCache oldValue = this._weekDateIntelligence;
                             this._weekDateIntelligence = value;
                            if ((this._weekDateIntelligence != null))
                            {
                                 this._weekDateIntelligence.Reference(this, "WeekDateIntelligence");
                            }
                             base.VulcanOnPropertyChanged("WeekDateIntelligence", oldValue, this._weekDateIntelligence);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("WeekDateIntelligence"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("QuarterDateIntelligence", PropertyRole.Reference, SchemaType.Attribute, false)]
        [Browsable( false )]
        [DisplayName("Quarter Date Intelligence")]
        public  Ixvatro.Vivid.Model.LevelCache QuarterDateIntelligence
        { 
	        get
            {
                return this._quarterDateIntelligence; 
            } 
	        // Hidden from the property grid by Browsable(false), but otherwise the same
	        // reference-tracking setter.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._quarterDateIntelligence= value;
                    }
                    else
                    {
                        if ((this._quarterDateIntelligence != value))
                        {
                            if ((this._quarterDateIntelligence != null))
                            {
                                 this._quarterDateIntelligence.Unreference(this, "QuarterDateIntelligence");
                            }
                             Ixvatro.Vivid.Model.LevelCache oldValue = this._quarterDateIntelligence;
                             this._quarterDateIntelligence = value;
                            if ((this._quarterDateIntelligence != null))
                            {
                                 this._quarterDateIntelligence.Reference(this, "QuarterDateIntelligence");
                            }
                             base.VulcanOnPropertyChanged("QuarterDateIntelligence", oldValue, this._quarterDateIntelligence);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("QuarterDateIntelligence"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        [AstXNameBinding("SemesterDateIntelligence", PropertyRole.Reference, SchemaType.Attribute, false)]
        [Browsable( false )]
        [DisplayName("Semester Date Intelligence")]
        public  Ixvatro.Vivid.Model.LevelCache SemesterDateIntelligence
        { 
	        get
            {
                return this._semesterDateIntelligence; 
            } 
	        // Semester level, also hidden from the property grid; the relative formula wraps it
	        // between year and quarter.
	        set 
            {
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (!this.IsAstNodeReadOnly)))
                {
                    if ((VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure))
                    {
                        this._semesterDateIntelligence= value;
                    }
                    else
                    {
                        if ((this._semesterDateIntelligence != value))
                        {
                            if ((this._semesterDateIntelligence != null))
                            {
                                 this._semesterDateIntelligence.Unreference(this, "SemesterDateIntelligence");
                            }
                             Ixvatro.Vivid.Model.LevelCache oldValue = this._semesterDateIntelligence;
                             this._semesterDateIntelligence = value;
                            if ((this._semesterDateIntelligence != null))
                            {
                                 this._semesterDateIntelligence.Reference(this, "SemesterDateIntelligence");
                            }
                             base.VulcanOnPropertyChanged("SemesterDateIntelligence", oldValue, this._semesterDateIntelligence);
                            if ((this.PropertyChangeNotificationTarget != null))
                            {
                                 this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SemesterDateIntelligence"));
                            } 
                        } 
                    }
                }
                return;
            } 
        }
        #endregion
        #region "Property Change Methods"
        /// <summary>
        /// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
        /// of the class may implement them, and without one the calls do nothing.
        /// </summary>
        partial void _levels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Change notifications for Levels go to _levels_CollectionChanged first; every property,
        /// Levels included, then still reaches the base handler.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if ((propertyName == "Levels"))
            {
                this._levels_CollectionChanged(sender, e);
            } 
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        #endregion
        #region "Merge Methods"
        /// <summary>
        /// After the base copy, the source's LevelCache objects themselves are reparented to this
        /// item and added, not cloned. Date level references are copied as they are and still point
        /// at whatever levels the source referenced. The simple properties go through their
        /// setters, so they count and flag as explicit sets.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);
            HierarchyCache sourceT = (frameworkItem as HierarchyCache);
            if ((sourceT != null))
            {
                foreach (Ixvatro.Vivid.Model.LevelCache commonItem in sourceT.Levels)
                {
                    commonItem.ParentItem = this;
                    this.Levels.Add(commonItem);
                } 
                this.YearDateIntelligence =  sourceT.YearDateIntelligence;
                this.MonthDateIntelligence =  sourceT.MonthDateIntelligence;
                this.DayDateIntelligence =  sourceT.DayDateIntelligence;
                this.IsDateIntelligenceInitialized =  sourceT.IsDateIntelligenceInitialized;
                this.DayRegex =  sourceT.DayRegex;
                this.DayPattern =  sourceT.DayPattern;
                this.ReferenceDateDelta =  sourceT.ReferenceDateDelta;
                this.WeekDateIntelligence =  sourceT.WeekDateIntelligence;
                this.QuarterDateIntelligence =  sourceT.QuarterDateIntelligence;
                this.SemesterDateIntelligence =  sourceT.SemesterDateIntelligence;
            } 
        }
        /// <summary>
        /// pendingBindings holds the source's bindings that are still waiting to be resolved, and it is read
        /// before the base merge. A null reference on the source clears the matching property here
        /// only when no pending binding names that property, so an unresolved reference is not
        /// wiped out by the merge. Non-null references are taken from the source, and simple
        /// properties always take the source value.
        /// </summary>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            HashSet<BindingItem> pendingBindings = unboundReferences[frameworkItem];
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

                HierarchyCache source = (frameworkItem as HierarchyCache);
                if ((source != null))
                {
                    // Levels are aligned and merged before any date reference is assigned.
                    this.Levels_MergeCollectionProperty(source.Levels, unboundReferences, mergeBoundXObjects);
                     
                    if ((source.YearDateIntelligence == null))
                    {
                        if (!pendingBindings.Any(item => item.BoundProperty.Name == "YearDateIntelligence"))
                        {
                            this.YearDateIntelligence = null;
                        }
                    }
                    else
                    {
                        this.YearDateIntelligence =  source.YearDateIntelligence;
                    }

                   
                    if ((source.MonthDateIntelligence == null))
                    {
                        if (!pendingBindings.Any(item => item.BoundProperty.Name == "MonthDateIntelligence"))
                        {
                            this.MonthDateIntelligence = null;
                        }
                    }
                    else
                    {
                        this.MonthDateIntelligence =  source.MonthDateIntelligence;
                    }

                   
                    if ((source.DayDateIntelligence == null))
                    {
                        if (!pendingBindings.Any(item => item.BoundProperty.Name == "DayDateIntelligence"))
                        {
                            this.DayDateIntelligence = null;
                        }
                    }
                    else
                    {
                        this.DayDateIntelligence =  source.DayDateIntelligence;
                    }

                    // Before each simple value is copied, its attribute on this item's bound
                    // element has its IFrameworkItem annotation replaced with this item, so
                    // lookups from the attribute land on the merged node. With no bound element
                    // the annotation step is skipped.
                    var boundXElement = BoundXObject.XObject as XElement;
                    XName attributeName;

                    attributeName = XName.Get("IsDateIntelligenceInitialized");
                    if (boundXElement != null)
                    {
                        var attribute = boundXElement.Attribute(attributeName);
                        if (attribute != null)
                        {
                            attribute.RemoveAnnotations(typeof(IFrameworkItem));
                            attribute.AddAnnotation(this);
                        }
                    }

                    this.IsDateIntelligenceInitialized =  source.IsDateIntelligenceInitialized;

                    attributeName = XName.Get("DayRegex");
                    if (boundXElement != null)
                    {
                        var attribute = boundXElement.Attribute(attributeName);
                        if (attribute != null)
                        {
                            attribute.RemoveAnnotations(typeof(IFrameworkItem));
                            attribute.AddAnnotation(this);
                        }
                    }

                    this.DayRegex =  source.DayRegex;

                    attributeName = XName.Get("DayPattern");
                    if (boundXElement != null)
                    {
                        var attribute = boundXElement.Attribute(attributeName);
                        if (attribute != null)
                        {
                            attribute.RemoveAnnotations(typeof(IFrameworkItem));
                            attribute.AddAnnotation(this);
                        }
                    }

                    this.DayPattern =  source.DayPattern;

                    attributeName = XName.Get("ReferenceDateDelta");
                    if (boundXElement != null)
                    {
                        var attribute = boundXElement.Attribute(attributeName);
                        if (attribute != null)
                        {
                            attribute.RemoveAnnotations(typeof(IFrameworkItem));
                            attribute.AddAnnotation(this);
                        }
                    }
                   
                    this.ReferenceDateDelta =  source.ReferenceDateDelta;
                    if ((source.WeekDateIntelligence == null))
                    {
                        if (!pendingBindings.Any(item => item.BoundProperty.Name == "WeekDateIntelligence"))
                        {
                            this.WeekDateIntelligence = null;
                        }
                    }
                    else
                    {
                        this.WeekDateIntelligence =  source.WeekDateIntelligence;
                    }

                   
                    if ((source.QuarterDateIntelligence == null))
                    {
                        if (!pendingBindings.Any(item => item.BoundProperty.Name == "QuarterDateIntelligence"))
                        {
                            this.QuarterDateIntelligence = null;
                        }
                    }
                    else
                    {
                        this.QuarterDateIntelligence =  source.QuarterDateIntelligence;
                    } 

                   
                    if ((source.SemesterDateIntelligence == null))
                    {
                        if (!pendingBindings.Any(item => item.BoundProperty.Name == "SemesterDateIntelligence"))
                        {
                            this.SemesterDateIntelligence = null;
                        }
                    }
                    else
                    {
                        this.SemesterDateIntelligence =  source.SemesterDateIntelligence;
                    } 
                }
        } 

        /// <summary>
        /// Aligns Levels with sourceList by name and position. difference is the count still to add
        /// (positive) or remove (negative). While it is non-zero and the name at the current index
        /// differs, a new item of the source's type is inserted, or mismatched items are removed
        /// until the names meet; the item at that index then merges the source item. Target [A,C]
        /// with source [A,B,C] inserts a fresh B at 1; target [A,B,C] with source [A,C] removes B.
        /// </summary>
        private void Levels_MergeCollectionProperty(VulcanCollection<LevelCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            if (mergeBoundXObjects)
            {
                // Bound XML objects are merged across the two lists before any alignment, and only
                // when the caller asks for it.
                Utility.MergeBoundXObjects(sourceList, this.Levels);
            } 
            int newItemsCount = sourceList.Count;
            Ixvatro.Flow.FlowFramework.BimlFile bimlFile = null;
            int difference = (newItemsCount - this.Levels.Count);
            int collectionIndex = 0;
            foreach (LevelCache commonItem in sourceList)
            {
                if ((difference != 0))
                {
                    if (((collectionIndex >= this.Levels.Count) || (this.Levels[collectionIndex].Name != commonItem.Name)))
                    {
                        if ((difference > 0))
                        {
                            // The inserted item is an empty instance of the source item's runtime
                            // type, and the merge below fills it.
                            this.Levels.Insert(collectionIndex, ((LevelCache)(Utility.CreateFrameworkItemInstance(this, bimlFile, commonItem.GetType(), this.ForceDisableIncrementalChangeTracking))));
                            difference = (difference - 1);
                        }
                        else
                        {
                            while (((difference < 0) && ((collectionIndex >= this.Levels.Count) || (this.Levels[collectionIndex].Name != commonItem.Name))))
                            {
                                this.Levels.RemoveAt(collectionIndex);
                                difference = (difference + 1);
                            }  
                        }  
                    }  
                }  
                // A type change cannot be merged in place, so the old level is replaced by a fresh
                // instance of the source's type and merged. When the names match, every reference
                // to the old level, taken before its removal, is redirected to the new level.
                if ((this.Levels[collectionIndex].GetType() == commonItem.GetType()))
                {
                    this.Levels[collectionIndex].MergeFrom(commonItem, unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    LevelCache oldLevel = this.Levels[collectionIndex];
                    List<FrameworkItemReference> localReferences = new List<FrameworkItemReference>(oldLevel.References);
                    this.Levels.RemoveAt(collectionIndex);
                    this.Levels.Insert(collectionIndex, ((LevelCache)(Utility.CreateFrameworkItemInstance(this, bimlFile, commonItem.GetType(), this.ForceDisableIncrementalChangeTracking))));
                    this.Levels[collectionIndex].MergeFrom(commonItem, unboundReferences, mergeBoundXObjects);
                    if ((oldLevel.Name == commonItem.Name))
                    {
                        foreach (FrameworkItemReference reference in localReferences)
                        {
                            reference.RedirectReference(this.Levels[collectionIndex]);
                        } 
                    } 
                } 
                collectionIndex = (collectionIndex + 1);
            }

            // A difference still negative after the loop means trailing target levels beyond the
            // source's count, and they are removed from collectionIndex onwards.
            while ((difference < 0))
            {
                this.Levels.RemoveAt(collectionIndex);
                difference = (difference + 1);
            }
        }
        #endregion

        #region "Emit Xml Methods"
        /// <summary>
        /// Writes only the XML piece that one engine action affects, dispatching on its property
        /// name. A Levels action must be an AstEngineCollectionAction, because it is cast without a
        /// check.
        /// </summary>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            base.EmitXmlForAction(action, bimlFileManager);
            if ((action.PropertyName == "Levels"))
            {
                this.Levels_EmitCollectionXml(((AstEngineCollectionAction)(action)), bimlFileManager);
            } 
            if ((action.PropertyName == "YearDateIntelligence"))
            {
                this.YearDateIntelligence_EmitSingletonXml();
            } 
            if ((action.PropertyName == "MonthDateIntelligence"))
            {
                this.MonthDateIntelligence_EmitSingletonXml();
            } 
            if ((action.PropertyName == "DayDateIntelligence"))
            {
                this.DayDateIntelligence_EmitSingletonXml();
            } 
            if ((action.PropertyName == "IsDateIntelligenceInitialized"))
            {
                this.IsDateIntelligenceInitialized_EmitSingletonXml();
            } 
            if ((action.PropertyName == "DayRegex"))
            {
                this.DayRegex_EmitSingletonXml();
            } 
            if ((action.PropertyName == "DayPattern"))
            {
                this.DayPattern_EmitSingletonXml();
            } 
            if ((action.PropertyName == "ReferenceDateDelta"))
            {
                this.ReferenceDateDelta_EmitSingletonXml();
            } 
            if ((action.PropertyName == "WeekDateIntelligence"))
            {
                this.WeekDateIntelligence_EmitSingletonXml();
            } 
            if ((action.PropertyName == "QuarterDateIntelligence"))
            {
                this.QuarterDateIntelligence_EmitSingletonXml();
            } 
            if ((action.PropertyName == "SemesterDateIntelligence"))
            {
                this.SemesterDateIntelligence_EmitSingletonXml();
            }
        }

        /// <summary>
        /// Refreshes one property's XML; for Levels the element at index is replaced in place
        /// rather than added again.
        /// </summary>
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            if ((propertyName == "Levels"))
            {
                this.Levels_EmitCollectionReplaceXml(index);
            } 
            if ((propertyName == "YearDateIntelligence"))
            {
                this.YearDateIntelligence_EmitSingletonXml();
            } 
            if ((propertyName == "MonthDateIntelligence"))
            {
                this.MonthDateIntelligence_EmitSingletonXml();
            } 
            if ((propertyName == "DayDateIntelligence"))
            {
                this.DayDateIntelligence_EmitSingletonXml();
            } 
            if ((propertyName == "IsDateIntelligenceInitialized"))
            {
                this.IsDateIntelligenceInitialized_EmitSingletonXml();
            } 
            if ((propertyName == "DayRegex"))
            {
                this.DayRegex_EmitSingletonXml();
            } 
            if ((propertyName == "DayPattern"))
            {
                this.DayPattern_EmitSingletonXml();
            } 
            if ((propertyName == "ReferenceDateDelta"))
            {
                this.ReferenceDateDelta_EmitSingletonXml();
            } 
            if ((propertyName == "WeekDateIntelligence"))
            {
                this.WeekDateIntelligence_EmitSingletonXml();
            } 
            if ((propertyName == "QuarterDateIntelligence"))
            {
                this.QuarterDateIntelligence_EmitSingletonXml();
            } 
            if ((propertyName == "SemesterDateIntelligence"))
            {
                this.SemesterDateIntelligence_EmitSingletonXml();
            }
        }

        /// <summary>
        /// Rebuilds everything: the Levels wrapper and all level elements are emitted from scratch,
        /// each level then emits its own content, and every singleton attribute is written or
        /// removed.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);
            this.Levels_EmitCollectionAddWithWrapperXml(0, this.Levels.Count, bimlFileManager, true);
            foreach (LevelCache commonItem in Levels)
            {
                commonItem.EmitAllXml(bimlFileManager);
            }
            this.YearDateIntelligence_EmitSingletonXml();
            this.MonthDateIntelligence_EmitSingletonXml();
            this.DayDateIntelligence_EmitSingletonXml();
            this.IsDateIntelligenceInitialized_EmitSingletonXml();
            this.DayRegex_EmitSingletonXml();
            this.DayPattern_EmitSingletonXml();
            this.ReferenceDateDelta_EmitSingletonXml();
            this.WeekDateIntelligence_EmitSingletonXml();
            this.QuarterDateIntelligence_EmitSingletonXml();
            this.SemesterDateIntelligence_EmitSingletonXml();
        }

        /// <summary>
        /// Maps a collection action to the matching XML edit. A removal deletes one element per old
        /// item, each located by OldStartingIndex plus its offset, and drops the wrapper once
        /// Levels is empty.
        /// </summary>
        private void Levels_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
        {
            if ((action.ActionType == ActionType.Insert))
            {
                this.Levels_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
            } 
            if ((action.ActionType == ActionType.Remove))
            {
                for (int i = (action.OldItems.Count - 1); (i >= 0); i--)
                {
                    this.Levels_EmitCollectionRemoveXml(i, action);
                }

                 
                if ((this.Levels.Count == 0))
                {
                    this.RemoveCollectionXmlElement(this.Levels);
                } 
            } 
            if ((action.ActionType == ActionType.Clear))
            {
                this.Levels_EmitCollectionClearXml();
            } 
            if ((action.ActionType == ActionType.Move))
            {
                this.Levels_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
            } 
            if ((action.ActionType == ActionType.Replace))
            {
                this.Levels_EmitCollectionReplaceXml(action.NewStartingIndex);
            }
        }

        /// <summary>
        /// Places the XML for the level at index. The element name follows the level's type,
        /// ConstructedLevelCache or Level. An existing bound element is renamed and reused;
        /// otherwise a new one is made. With no element reported for the index but a bound wrapper,
        /// the element is appended inside the wrapper between padding text. With an element, index
        /// 0 goes before it and later indexes go after it, preceded by padding or a newline.
        /// </summary>
        private void Levels_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
        {
            XElement collectionElement = XmlEmitter.GetTargetCollectionXElement(this.Levels, index);
            LevelCache frameworkItem = this.Levels[index];
            XName typeXName = null;
            if ((frameworkItem is ConstructedLevelCache))
            {
                typeXName = XName.Get("ConstructedLevelCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else
            {
                if ((frameworkItem != null))
                {
                    typeXName = XName.Get("Level", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                } 
            }  
            frameworkItem.ParentItem = this;

            XObject xObject = null; 
            if ((frameworkItem.BoundXObject.XObject != null))
            {
                xObject = XmlEmitter.ChangeXObjectName(frameworkItem.BoundXObject.XObject, typeXName); 
   
                // While the file manager is changing a node type, the renamed element is detached
                // from its old parent so it can be inserted again below.
                if (((bimlFileManager != null)
                 && (bimlFileManager.IsInChangeNodeType && (xObject.Parent != null))))
                {
                    ((XElement)(xObject)).Remove();
                }
            }
            else
            {
                xObject = new XElement(frameworkItem.GetXObjectName());
            }  

            frameworkItem.BoundXObject = new XObjectMapping(xObject, "Levels"); 
            if (((collectionElement == null) && (this.Levels.BoundXObject.XObject != null)))
            {
                XElement myXElement = ((XElement)(this.Levels.BoundXObject.XObject));
                bool tabIndentation = XmlEmitter.UsesTabSpacing(myXElement);
                // A wrapper that already has content needs only a tab or four spaces before the new
                // child; an empty one gets indentation computed one level deeper than the wrapper.
                XText leftPaddingObject = ((myXElement.Nodes().Count() > 0) ? (tabIndentation ? new XText("\t") : new XText("    ")) : XmlEmitter.GetLeftPadding(myXElement, 1, true, tabIndentation)); 
  
                XText rightPaddingObject = XmlEmitter.GetLeftPadding(myXElement, 0, true, tabIndentation); 
                if (((leftPaddingObject != null) && (rightPaddingObject != null)))
                {
                    myXElement.Add(leftPaddingObject, xObject, rightPaddingObject);
                }
                else
                {
                    myXElement.Add(xObject);
                }
            }
            else
            {
                if ((collectionElement != null))
                {
                    if ((index == 0))
                    {
                        collectionElement.AddBeforeSelf(xObject);
                    }
                    else
                    {
                        XText leftPaddingObject = XmlEmitter.GetLeftPadding(collectionElement, 0, true); 
                        if ((leftPaddingObject != null))
                        {
                            collectionElement.AddAfterSelf(leftPaddingObject, xObject);
                        }
                        else
                        {
                            collectionElement.AddAfterSelf(new XText(Environment.NewLine), xObject);
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Creates the Levels wrapper element only when none is bound and the call covers the whole
        /// non-empty collection, as in EmitAllXml or a first insert into an empty list. A full
        /// rebuild with an existing wrapper empties it instead, so the loop below does not
        /// duplicate children. Each level in the range from startingIndex up to startingIndex plus
        /// count is then added in order.
        /// </summary>
        private void Levels_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
        {
            XElement myCollectionElement = null;
            if (((this.Levels.BoundXObject == null) || (this.Levels.BoundXObject.XObject == null)))
            {
                if (((this.Levels.Count == count) && (count > 0)))
                {
                    myCollectionElement = XmlEmitter.CreateCollectionXmlElement(this.Levels, "Levels", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }

            }

        if (((myCollectionElement == null)
                    && (buildFromScratch)
                    && ((this.Levels.BoundXObject != null)
                    && (this.Levels.BoundXObject.XObject != null))))
            {
                ((XElement)(this.Levels.BoundXObject.XObject)).RemoveAll();
            }
 
            if ((myCollectionElement != null))
            {
                XElement myXElement = ((XElement)(this.BoundXObject.XObject));
                bool tabIndentation = XmlEmitter.UsesTabSpacing(myXElement);
                XText leftPaddingObject = null;
                if ((myXElement.Nodes().Count() > 0))
                {
                    // Indentation follows the element's existing style: a tab or four spaces when
                    // it already has content, otherwise padding computed one level deep.
                    leftPaddingObject = (tabIndentation ? new XText("\t") : new XText("    "));
                }
                else
                {
                    leftPaddingObject = XmlEmitter.GetLeftPadding(myXElement, 1, true, tabIndentation);
                } 
  
                XText rightPaddingObject = XmlEmitter.GetLeftPadding(myXElement, 0, true, tabIndentation); 
                if (((leftPaddingObject != null) && (rightPaddingObject != null)))
                {
                    myXElement.Add(leftPaddingObject, myCollectionElement, rightPaddingObject);
                }
                else
                {
                    myXElement.Add(myCollectionElement);
                }
            }

            for (int i = 0; (i < count); i++)
            {
                this.Levels_EmitCollectionAddXml((startingIndex + i), bimlFileManager);
            }
        }

        /// <summary>
        /// Removes the level's element together with every whitespace-only text node directly
        /// before it, so no blank lines are left behind.
        /// </summary>
        private void Levels_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
        {
            XElement collectionElement = XmlEmitter.GetTargetCollectionXElement(this.Levels, (action.OldStartingIndex + index), true);
            if ((collectionElement != null))
            {
                XText leftWhiteSpace = (collectionElement.PreviousNode as XText);
                while (((leftWhiteSpace != null)
                            && (leftWhiteSpace.ToString().Trim().Length == 0)))
                {
                    XText previousWhiteSpace = (leftWhiteSpace.PreviousNode as XText);
                    leftWhiteSpace.Remove(); 
                    leftWhiteSpace = previousWhiteSpace;
                }

                 
                collectionElement.Remove();
            }
        }

        /// <summary>
        /// Drops the whole wrapper element and unbinds the collection, so a later add can build a
        /// new wrapper.
        /// </summary>
        private void Levels_EmitCollectionClearXml()
        {
            if (((this.Levels.BoundXObject != null) && (this.Levels.BoundXObject.XObject != null) && (this.Levels.BoundXObject.XObject.Parent != null)))
            {
                ((XElement)(this.Levels.BoundXObject.XObject)).Remove();
                this.Levels.BoundXObject = null;
            }
        }

        /// <summary>
        /// Moves an element only when there are at least two levels and the index changes. The old
        /// element is detached first. A move to the last index goes after the element now at
        /// newIndex - 1, and any other move goes before the element at newIndex.
        /// </summary>
        private void Levels_EmitCollectionMoveXml(int oldIndex, int newIndex)
        {
            if (((this.Levels.Count > 1) && (oldIndex != newIndex)))
            {
                XElement oldElement = XmlEmitter.GetTargetCollectionXElement(this.Levels, oldIndex, true);
                oldElement.Remove(); 
                if ((newIndex == (this.Levels.Count - 1)))
                {
                    XElement newElement = XmlEmitter.GetTargetCollectionXElement(this.Levels, (newIndex - 1), true);
                    newElement.AddAfterSelf(oldElement);
                }
                else
                {
                    XElement newElement = XmlEmitter.GetTargetCollectionXElement(this.Levels, newIndex, true);
                    newElement.AddBeforeSelf(oldElement);
                }
            }
        }

        /// <summary>
        /// Renames the level's bound element to match its type, rebinds it under Levels and swaps
        /// it in for the element at index.
        /// </summary>
        private void Levels_EmitCollectionReplaceXml(int index)
        {
            XElement collectionElement = XmlEmitter.GetTargetCollectionXElement(this.Levels, index, true);
            LevelCache frameworkItem = this.Levels[index];
            XName typeXName = null;
            if ((frameworkItem is ConstructedLevelCache))
            {
                typeXName = XName.Get("ConstructedLevelCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else
            {
                if ((frameworkItem != null))
                {
                    typeXName = XName.Get("Level", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                } 
            }  
            frameworkItem.ParentItem = this;
            XObject xObject = XmlEmitter.ChangeXObjectName(frameworkItem.BoundXObject.XObject, typeXName); 
            frameworkItem.BoundXObject = new XObjectMapping(xObject, "Levels");
            collectionElement.ReplaceWith(xObject); 
        }

        /// <summary>
        /// Reference attributes store the level's least qualified name as seen from this item. A
        /// null reference removes the attribute instead of writing an empty one, and nothing is
        /// written while this item has no bound element.
        /// </summary>
        private void YearDateIntelligence_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                if ((this.YearDateIntelligence == null))
                {
                    XAttribute attribute = element.Attribute(XName.Get("YearDateIntelligence"));
                    if ((attribute != null))
                    {
                        attribute.Remove();
                    } 
                }
                else
                {
                    XName name = XName.Get("YearDateIntelligence");
                    element.SetAttributeValue(name, (this.YearDateIntelligence == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.YearDateIntelligence, this)));
                }
            } 
        }

        /// <summary>
        /// Month attribute, with the same rules as the year attribute.
        /// </summary>
        private void MonthDateIntelligence_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                if ((this.MonthDateIntelligence == null))
                {
                    XAttribute attribute = element.Attribute(XName.Get("MonthDateIntelligence"));
                    if ((attribute != null))
                    {
                        attribute.Remove();
                    } 
                }
                else
                {
                    XName name = XName.Get("MonthDateIntelligence");
                    element.SetAttributeValue(name, (this.MonthDateIntelligence == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.MonthDateIntelligence, this)));
                }
            } 
        }

        /// <summary>
        /// Day attribute, with the same rules; removing it leaves relative formulas without a
        /// starting level once the model is reloaded.
        /// </summary>
        private void DayDateIntelligence_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                if ((this.DayDateIntelligence == null))
                {
                    XAttribute attribute = element.Attribute(XName.Get("DayDateIntelligence"));
                    if ((attribute != null))
                    {
                        attribute.Remove();
                    } 
                }
                else
                {
                    XName name = XName.Get("DayDateIntelligence");
                    element.SetAttributeValue(name, (this.DayDateIntelligence == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.DayDateIntelligence, this)));
                }
            } 
        }

        /// <summary>
        /// Written as lowercase 'true' or 'false', and only after an explicit change; otherwise an
        /// existing attribute is left as it is.
        /// </summary>
        private void IsDateIntelligenceInitialized_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                XName name = XName.Get("IsDateIntelligenceInitialized");
                if ((_isIsDateIntelligenceInitializedExplicitlySet))
                {
                    element.SetAttributeValue(name, this.IsDateIntelligenceInitialized.ToString().ToLowerInvariant());
                } 
            } 
        }

        /// <summary>
        /// A null value removes the attribute. A non-null value is written only after an explicit
        /// set, so a value assigned while change events were disabled is not emitted.
        /// </summary>
        private void DayRegex_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                if ((this.DayRegex == null))
                {
                    XAttribute attribute = element.Attribute(XName.Get("DayRegex"));
                    if ((attribute != null))
                    {
                        attribute.Remove();
                    } 
                }
                else
                {
                    XName name = XName.Get("DayRegex");
                    if ((_isDayRegexExplicitlySet))
                    {
                        element.SetAttributeValue(name, (this.DayRegex == null ? string.Empty : this.DayRegex.ToString()));
                    } 
                }
            } 
        }

        /// <summary>
        /// Same null-removes and explicit-set rules as DayRegex.
        /// </summary>
        private void DayPattern_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                if ((this.DayPattern == null))
                {
                    XAttribute attribute = element.Attribute(XName.Get("DayPattern"));
                    if ((attribute != null))
                    {
                        attribute.Remove();
                    } 
                }
                else
                {
                    XName name = XName.Get("DayPattern");
                    if ((_isDayPatternExplicitlySet))
                    {
                        element.SetAttributeValue(name, (this.DayPattern == null ? string.Empty : this.DayPattern.ToString()));
                    } 
                }
            } 
        }

        /// <summary>
        /// XmlConvert writes the TimeSpan as an XML Schema duration, for example 'P1DT2H' for one
        /// day and two hours. There is no removal branch, so once the value has been explicitly set
        /// even a zero delta is written.
        /// </summary>
        private void ReferenceDateDelta_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                XName name = XName.Get("ReferenceDateDelta");
                if ((_isReferenceDateDeltaExplicitlySet))
                {
                    element.SetAttributeValue(name, System.Xml.XmlConvert.ToString(this.ReferenceDateDelta));
                } 
            } 
        }

        /// <summary>
        /// Week, quarter and semester attributes follow the same write-or-remove rule as the year
        /// attribute.
        /// </summary>
        private void WeekDateIntelligence_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                if ((this.WeekDateIntelligence == null))
                {
                    XAttribute attribute = element.Attribute(XName.Get("WeekDateIntelligence"));
                    if ((attribute != null))
                    {
                        attribute.Remove();
                    } 
                }
                else
                {
                    XName name = XName.Get("WeekDateIntelligence");
                    element.SetAttributeValue(name, (this.WeekDateIntelligence == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.WeekDateIntelligence, this)));
                }
            } 
        }

        private void QuarterDateIntelligence_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                if ((this.QuarterDateIntelligence == null))
                {
                    XAttribute attribute = element.Attribute(XName.Get("QuarterDateIntelligence"));
                    if ((attribute != null))
                    {
                        attribute.Remove();
                    } 
                }
                else
                {
                    XName name = XName.Get("QuarterDateIntelligence");
                    element.SetAttributeValue(name, (this.QuarterDateIntelligence == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.QuarterDateIntelligence, this)));
                }
            } 
        }

        private void SemesterDateIntelligence_EmitSingletonXml()
        {
            XElement element = (this.BoundXObject.XObject as XElement);
            if ((element != null))
            {
                if ((this.SemesterDateIntelligence == null))
                {
                    XAttribute attribute = element.Attribute(XName.Get("SemesterDateIntelligence"));
                    if ((attribute != null))
                    {
                        attribute.Remove();
                    } 
                }
                else
                {
                    XName name = XName.Get("SemesterDateIntelligence");
                    element.SetAttributeValue(name, (this.SemesterDateIntelligence == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(this.SemesterDateIntelligence, this)));
                }
            } 
        }

        /// <summary>
        /// Detaches a collection's wrapper element. Every text node directly before it is removed,
        /// then the element itself, and the collection is unbound. If this hierarchy's own element
        /// then has no child elements, its remaining nodes are cleared so no stray whitespace stays
        /// behind.
        /// </summary>
        private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
        {
            XElement myXElement = null;
            if ((collection.BoundXObject != null))
            {
                myXElement = (collection.BoundXObject.XObject as XElement);
                if ((myXElement != null))
                {
                    XText leftText = (myXElement.PreviousNode as XText);
                    while ((leftText != null))
                    {
                        XText previousLeftText = (leftText.PreviousNode as XText); 
                        leftText.Remove();
                        leftText = previousLeftText;
                    }

                     
                    myXElement.Remove();
                    collection.BoundXObject = null;
                } 
            } 
            XElement parentElement = (this.BoundXObject.XObject as XElement);
            if (((parentElement != null) && (!parentElement.HasElements)))
            {
                parentElement.RemoveNodes();
            } 
        }
        #endregion

        #region "Init Methods"
        /// <summary>
        /// Replaces the levels collection with one whose ParentItem, notification target and
        /// PropertyName point back here. Its change notifications therefore reach this item under
        /// the name 'Levels', which is the name NotifyCollectionPropertyChanged checks for.
        /// </summary>
        private void InitializeAstNode()
        {
            this._levels = new VulcanCollection<LevelCache>() {ParentItem=this, PropertyChangeNotificationTarget=this, PropertyName="Levels"};
            
        }
        #endregion

        #region "Other Methods"
        #region "Validation Methods"
        /// <summary>
        /// Adds no checks of its own beyond the base validation.
        /// </summary>
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
        }
        #endregion

        #region "Framework Item Methods"
        /*LLBLGenPro-ProtectedRegionStart:FrameworkItemMethods*/
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Lists the base nodes followed by every level, giving callers a flat view of the
            // children this item defines.
            var nodes = new VulcanCollection<IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes());
            
            if (this._levels != null)
            foreach (var node in _levels)
            {
                nodes.Add(node);
            }
            
            return nodes;
        }

        public override XName GetXObjectName()
        {
            if (ParentItem is NamedDimensionSet && BoundXObject.PropertyName == "DateIntelligenceHierarchy")
            {
                // Resolves issue with emitting a duplicate XName when a HierarchyCache is a child item of
                // a NamedDimensionSet object. Currently a NamedDimensionSet contains the HierarchyCache
                // object as opposed to creating a reference.
                return XName.Get("DateIntelligenceHierarchy"); 
            }

            return base.GetXObjectName();
        }

        /*LLBLGenPro-ProtectedRegionEnd*/
        #endregion

        #region "Scoping Methods"
        /*LLBLGenPro-ProtectedRegionStart:ScopingMethods*/
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // The scope boundary list holds only this item's own ScopeBoundary.
            return new List<IScopeBoundary> { ScopeBoundary };
        }
        /*LLBLGenPro-ProtectedRegionEnd*/
        #endregion

        #region "Duplicate Methods"
        /*LLBLGenPro-ProtectedRegionStart:DuplicateMethods*/
        public override IFrameworkItem Duplicate()
        {
            // Every Duplicate overload ends in Duplicate(parent, mapping). The parent defaults to
            // the current ParentItem and the mapping to a new empty dictionary.
            return Duplicate(ParentItem);
        }

        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            var duplicateMapping = new Dictionary<IFrameworkItem, IFrameworkItem>();
            return Duplicate(parentItem, duplicateMapping);
        }

        /// <summary>
        /// The symbol table first fills duplicateMapping with a target for this item and its
        /// defined nodes. DuplicateInto then copies state into that target, which is returned.
        /// Afterwards the mapping must contain this item and every level, or the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            
            return duplicateMapping[this];
        }

        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Verify that the supplied node type matches the supported duplicate types
            if(targetItem == null || !(typeof(HierarchyCache).IsAssignableFrom(targetItem.GetType())))
                throw new ArgumentException("Provided target node is not of the correct type.");

            var item = (HierarchyCache)targetItem;
            IFrameworkItem newValue;
            
            // Each level's duplicate is added in the original order before its own state is copied
            // into it.
            foreach (var value in this.Levels)
            {
                newValue = duplicateMapping[value];
                item.Levels.Add((LevelCache) newValue);

                value.DuplicateInto(newValue, duplicateMapping); 
            }

             
          
            // A reference to a level that was itself duplicated is redirected to that duplicate,
            // so YearDateIntelligence set to this hierarchy's first level maps to the copy's first
            // level. A reference outside the mapping keeps pointing at the original level.
            if (this.YearDateIntelligence == null)
                item.YearDateIntelligence = null;
            else if (duplicateMapping.ContainsKey(YearDateIntelligence))
            {
                item.YearDateIntelligence = (LevelCache) duplicateMapping[YearDateIntelligence];
            }
            else
                item.YearDateIntelligence = YearDateIntelligence;
            
            if (this.MonthDateIntelligence == null)
                item.MonthDateIntelligence = null;
            else if (duplicateMapping.ContainsKey(MonthDateIntelligence))
            {
                item.MonthDateIntelligence = (LevelCache) duplicateMapping[MonthDateIntelligence];
            }
            else
                item.MonthDateIntelligence = MonthDateIntelligence;
            
            if (this.DayDateIntelligence == null)
                item.DayDateIntelligence = null;
            else if (duplicateMapping.ContainsKey(DayDateIntelligence))
            {
                item.DayDateIntelligence = (LevelCache) duplicateMapping[DayDateIntelligence];
            }
            else
                item.DayDateIntelligence = DayDateIntelligence;

             
          
            // Simple values are copied through the setters, so on the duplicate they count as
            // explicit sets only where they differ from its defaults.
            item.IsDateIntelligenceInitialized = IsDateIntelligenceInitialized;

             
          
            item.DayRegex = DayRegex;

             
          
            item.DayPattern = DayPattern;

             
          
            item.ReferenceDateDelta = ReferenceDateDelta;
            if (this.WeekDateIntelligence == null)
                item.WeekDateIntelligence = null;
            else if (duplicateMapping.ContainsKey(WeekDateIntelligence))
            {
                item.WeekDateIntelligence = (LevelCache) duplicateMapping[WeekDateIntelligence];
            }
            else
                item.WeekDateIntelligence = WeekDateIntelligence;
            
            if (this.QuarterDateIntelligence == null)
                item.QuarterDateIntelligence = null;
            else if (duplicateMapping.ContainsKey(QuarterDateIntelligence))
            {
                item.QuarterDateIntelligence = (LevelCache) duplicateMapping[QuarterDateIntelligence];
            }
            else
                item.QuarterDateIntelligence = QuarterDateIntelligence;
            
            if (this.SemesterDateIntelligence == null)
                item.SemesterDateIntelligence = null;
            else if (duplicateMapping.ContainsKey(SemesterDateIntelligence))
            {
                item.SemesterDateIntelligence = (LevelCache) duplicateMapping[SemesterDateIntelligence];
            }
            else
                item.SemesterDateIntelligence = SemesterDateIntelligence;

        }

        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // A husk is an empty hierarchy under parentItem that keeps the bound property name, so
            // the BoundXObject.PropertyName check in GetXObjectName behaves as it does for the
            // original.
            return new HierarchyCache(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };
        }
        /*LLBLGenPro-ProtectedRegionEnd*/
        #endregion

        
          #endregion
    }

}
