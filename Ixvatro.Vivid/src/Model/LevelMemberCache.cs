/*
 * Caches one hierarchy member as a model item and keeps its parent, its child members and its
 * level linked inside the owning hierarchy. Instances are built from an ADOMD Member, a schema
 * DataRow or a string dictionary, and the Connect methods then join them to parents and children
 * already created. Drilling up or down records member names in each level's DrilledDownMembers,
 * loading children on demand through LevelCache.PopulateMembers. The property setters raise change
 * notifications and set explicit-set flags, which the Emit methods read when writing XML
 * attributes. CopyFrom, MergeFrom and the Duplicate overloads carry state between instances,
 * remapping references and the Members collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using EngineUtility = Ixvatro.Flow.FlowFramework.Engine.Utility;
using Ixvatro.Flow.FlowFramework.Markup;
using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Model
{
    [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public partial class LevelMemberCache : CubeItemCache, IHasMembers
    {
        /// <summary>
        /// Backing value for LevelDepth, which the DataRow, Member and dictionary constructors take
        /// from the server's level number.
        /// </summary>
        private int _levelDepth;
        /// <summary>
        /// Set only when LevelDepth changes through the notifying path of its setter; the XML
        /// writer emits the LevelDepth attribute only while this is true.
        /// </summary>
        private bool _isLevelDepthExplicitlySet;
        /// <summary>
        /// Counts every LevelDepth setter call that passes the read-only check, including calls
        /// that set the same value or run with change infrastructure disabled.
        /// </summary>
        private int _countSetLevelDepth;
        /// <summary>
        /// Backing value for ChildCount; stored as a long even though the dictionary constructor
        /// parses it as an int.
        /// </summary>
        private long _childCount;
        /// <summary>
        /// Set only when ChildCount changes through the notifying path, and read by
        /// ChildCount_EmitSingletonXml to decide whether the attribute is written.
        /// </summary>
        private bool _isChildCountExplicitlySet;
        private int _countSetChildCount;
        /// <summary>
        /// Live ADOMD member this cache was built from; the DataRow constructor sets it to null and
        /// the dictionary constructor leaves it unset.
        /// </summary>
        private Member _adomdMember;
        private int _countSetAdomdMember;
        private LevelCache _level;
        private CubeItemCache _parentLevel;
        private LevelMemberCache _parentMember;
        private VulcanCollection<LevelMemberCache> _members;
        /// <summary>
        /// Local half of LevelMembersLoaded; the getter may still report true when this is false,
        /// if the next level down is loaded.
        /// </summary>
        private bool _levelMembersLoaded;

        /// <summary>
        /// Created once with the instance and exposed as the same object through MemberDictionary;
        /// the readonly field means the reference can't be replaced.
        /// </summary>
        private readonly Dictionary<string, LevelMemberCache> _memberDictionary = new Dictionary<string, LevelMemberCache>();
        /// <summary>
        /// Called directly and also as the base of every data-taking constructor, so
        /// InitializeAstNode runs for every instance built from server data.
        /// </summary>
        public LevelMemberCache(IFrameworkItem parentItem) : base(parentItem)
        {
            InitializeAstNode();
        }

        /// <summary>
        /// Parameterless form with no parent; it still creates the Members collection so the
        /// collection is never null.
        /// </summary>
        public LevelMemberCache()
        {
            InitializeAstNode();
        }

        /// <summary>
        /// Builds a member from a string map of server values, then attaches it to a level, either
        /// the given parent level or, for a member parent, the level below that member.
        /// </summary>
        public LevelMemberCache(Dictionary<string, string> member, CubeItemCache parent) : this(parent)
        {
            // UName fills both NonUniqueName and Name; a missing key leaves both null because
            // TryGetValue outputs null for a string value.
            var value = (string)null;
            member.TryGetValue("UName", out value);
            NonUniqueName = value;
            Name = value;
            var caption = (string)null;
            member.TryGetValue("Caption", out caption);
            Caption = caption;
            var levelDepth = (string)null;
            member.TryGetValue("LNum", out levelDepth);
            var returnInt = 0;
            // LNum is parsed as an int; a missing key (null) or non-numeric text fails the parse
            // and LevelDepth keeps its default of 0, so the setter is not called at all.
            if (int.TryParse(levelDepth, out returnInt))
            {
                LevelDepth = returnInt;
            }
            var childrenCardinality = (string)null;
            member.TryGetValue("CHILDREN_CARDINALITY", out childrenCardinality);
            // returnInt is reused from the LNum parse, but ChildCount is assigned only when this
            // parse succeeds, so an earlier value never leaks in. A value above int.MaxValue, such
            // as 3000000000, fails the int parse and leaves ChildCount at 0.
            if (int.TryParse(childrenCardinality, out returnInt))
            {
                ChildCount = returnInt;
            }

            var parentUniqueName = (string)null;

            member.TryGetValue("PARENT_UNIQUE_NAME", out parentUniqueName);
            // Kept as a plain string so ConnectToMyParentIfCreated and ConnectMyChildrenIfCreated
            // can match members by name before any parent object exists.
            ParentMemberUniqueName = parentUniqueName;

            // The hierarchy is looked up through the parent chain set by the chained constructor;
            // only the member-parent branch below uses it.
            var myHierarchy = FirstParent<HierarchyCache>();
            Level = parent as LevelCache;
            
            var parentMember = parent as LevelMemberCache;
            // With a LevelCache parent, Level is set directly; with a LevelMemberCache parent,
            // Level stays null here and is resolved from the hierarchy. Any other parent type
            // returns early with Level null.
            if (Level == null)
            {
                if (parentMember == null)
                {
                    return;
                }

                // The child's level is the one just below the parent member's depth: a parent
                // member at LevelDepth 0 yields Level = myHierarchy.Levels[1].
                Level = myHierarchy.Levels[parentMember.LevelDepth + 1];
            }
        }
        
        /// <summary>
        /// Links this member into trees built in any order: when levelMember is null it first looks
        /// for its parent in parentSet, then it always adopts matching members already present on
        /// the next level down.
        /// </summary>
        public void ConnectChildrenParent(LevelMemberCache levelMember, HierarchyCache hierarchy, Dictionary<string, LevelMemberCache> parentSet)
        {
            if (levelMember == null)
            {
                ConnectToMyParentIfCreated(parentSet);
            }

            ConnectMyChildrenIfCreated(Level, hierarchy);
        }

        /// <summary>
        /// Scans the level below the given level for members whose ParentMemberUniqueName equals
        /// this member's Name, adds them to Members and points their ParentMember back here.
        /// </summary>
        private void ConnectMyChildrenIfCreated(LevelCache level, HierarchyCache hierarchy)
        {
            if (hierarchy == null || level == null)
            {
                return;
            }

            // Stops at the deepest level: with 3 levels and this level at depth 2, Count 3 is not
            // greater than 3, so no child level is read.
            if (hierarchy.Levels.Count > level.LevelDepth + 1)
            {
                foreach (var child in hierarchy.Levels[level.LevelDepth + 1].Members)
                {
                    if(child.ParentMemberUniqueName != Name)
                    {
                        continue;
                    }

                    // Remove-then-add keeps each child in Members exactly once when the method
                    // runs again for the same member; a reconnected child moves to the end of the
                    // collection.
                    if (Members.Contains(child))
                    {
                        Members.Remove(child);
                    }
                    Members.Add(child);
                    child.ParentMember = this;
                }
            }

        }

        /// <summary>
        /// Looks up this member's parent by ParentMemberUniqueName in parentSet, the map of already
        /// created members keyed by unique name, and joins it when present. A null parentSet skips
        /// the join.
        /// </summary>
        private void ConnectToMyParentIfCreated(Dictionary<string, LevelMemberCache> parentSet)
        {
            if (parentSet == null)
            {
                return;
            }

            LevelMemberCache parent;
            if (ParentMemberUniqueName != null && parentSet.TryGetValue(ParentMemberUniqueName, out parent))
            {
                // Removing first means a repeated call leaves one entry in the parent's Members
                // instead of a duplicate.
                parent.Members.Remove(this);
                parent.Members.Add(this);
                ParentMember = parent;
            }
        }

        /// <summary>
        /// Level is set only when the parent is a LevelCache; for any other parent type the cast
        /// yields null and Level is cleared.
        /// </summary>
        public LevelMemberCache(Member member, CubeItemCache parent) : this(parent, member)
        {
            Level = parent as LevelCache;
        }

        /// <summary>
        /// Used when the parent is a member: the level is passed in explicitly and ParentMember is
        /// wired here, after the chained constructor has copied the ADOMD values.
        /// </summary>
        public LevelMemberCache(Member member, LevelMemberCache parent, LevelCache level) : this(parent, member)
        {
            Level = level;
            ParentMember = parent;
        }

        /// <summary>
        /// Copies identity and counts from the live ADOMD member: the member's Name goes to
        /// NonUniqueName while its UniqueName becomes this item's Name, which is the key the
        /// Connect methods match against.
        /// </summary>
        public LevelMemberCache(CubeItemCache parent, Member member) : this(parent)
        {
            NonUniqueName = member.Name;
            Name = member.UniqueName;
            Caption = member.Caption;
            LevelDepth = member.LevelDepth;
            ChildCount = member.ChildCount;
            AdomdMember = member;
        }

        /// <summary>
        /// DataRow counterpart of the Member-and-level constructor; the chained constructor reads
        /// the schema columns and this one sets Level.
        /// </summary>
        public LevelMemberCache(DataRow row, LevelCache parent) : this(parent, row)
        {
            Level = parent;
        }

        public LevelMemberCache(DataRow row, LevelMemberCache parent, LevelCache level) : this(parent, row)
        {
            Level = level;
            ParentMember = parent;
        }

        /// <summary>
        /// Reads member schema columns by name; a null row leaves every field at its default and
        /// also leaves AdomdMember untouched.
        /// </summary>
        public LevelMemberCache(CubeItemCache parent, DataRow row) : this(parent)
        {
            if (row != null)
            {
                Caption = row["MEMBER_CAPTION"].ToString();
                NonUniqueName = row["MEMBER_NAME"].ToString();
                Name = row["MEMBER_UNIQUE_NAME"].ToString();
                // LEVEL_NUMBER and CHILDREN_CARDINALITY are converted with the current culture,
                // and ChildCount gets the int result widened to long.
                LevelDepth = Convert.ToInt32(row["LEVEL_NUMBER"], CultureInfo.CurrentCulture);
                ChildCount = Convert.ToInt32(row["CHILDREN_CARDINALITY"], CultureInfo.CurrentCulture);
                // A row-built member has no live ADOMD object, so AdomdMember is cleared rather
                // than left from an earlier value.
                AdomdMember = null;
            }
        }

        public Dictionary<string, LevelMemberCache> MemberDictionary
        {
            get
            {
                return _memberDictionary;
            }
        }

        public string ParentMemberUniqueName { get; set; }

        /// <summary>
        /// Reports true if this member's own loaded flag is set or, when a deeper level exists, if
        /// that next level reports its members as loaded.
        /// </summary>
        public bool LevelMembersLoaded
        {
            get
            {
                var hierarchy = FirstParent<HierarchyCache>();
                // The bounds check skips the next-level lookup for a member on the deepest level;
                // with 4 levels and Level at depth 3, Count 4 is not greater than 4, so only
                // _levelMembersLoaded is returned.
                if (hierarchy != null && hierarchy.Levels.Count > Level.LevelDepth + 1)
                {
                    var nextLevel = hierarchy.Levels[Level.LevelDepth + 1];
                    return _levelMembersLoaded || nextLevel.LevelMembersLoaded;
                }

                return _levelMembersLoaded; 
            }

            // Sets only the local flag; the next level's state is unaffected and can still make
            // the getter return true.
            set
            {
                _levelMembersLoaded = value;
            }
        }

        public long EstimatedLevelMembersCount { get; set; }

        /// <summary>
        /// Loads this member's children at most once: while LevelMembersLoaded is false it returns
        /// LevelCache.PopulateMembers' result and sets the flag, otherwise it returns 0 without
        /// calling the loader. A loaded next level also counts as loaded here.
        /// </summary>
        public int PopulateMembers()
        {
            if (!LevelMembersLoaded)
            {
                var ret = LevelCache.PopulateMembers(this);
                LevelMembersLoaded = true;
                return ret;
            }
            return 0;
        }

        private DataSet GetSchemaSet(string schemaSet, string levelUniqueName)
        {
            try
            {
                var cubeRestriction = new AdomdRestriction("CUBE_NAME", Cube.Name);
                var levelRestriction = new AdomdRestriction("MEMBER_UNIQUE_NAME", levelUniqueName);
                var descendantsRestriction = new AdomdRestriction("TREE_OP", 1);
                var restrictions = new AdomdRestrictionCollection { cubeRestriction, levelRestriction, descendantsRestriction };
                return Cube.PivotTableManager.PivotTableAdomdConnection.GetSchemaDataSet(schemaSet, restrictions);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses the direction from depths: a member at depth 1 with finalLevel at depth 3 drills
        /// down, while equal or shallower targets, such as depth 3 to depth 1, undrill.
        /// </summary>
        public void SelectDescendantsCore(LevelCache finalLevel)
        {

            if (this.IsLowerLevel(finalLevel))
            {
                DrillDownToLevel(finalLevel);
            }
            else
            {
                UndrillUpToLevel(finalLevel);
            }
        }

        /// <summary>
        /// Removes this member's name from its level's drilled-down set, then climbs the levels,
        /// removing each ancestor's name and repopulating each level passed, until the level above
        /// destinationLevel is reached.
        /// </summary>
        public void UndrillUpToLevel(LevelCache destinationLevel)
        {
            // Null Level, a null DrilledDownMembers set or a null Name returns before anything
            // changes.
            if (Level == null || Level.DrilledDownMembers == null || Name == null)
            {
                return;
            }
            Level.DrilledDownMembers.Remove(Name);
            LevelCache levelAbove = Level.GetLevelAbove();
            LevelCache.PopulateMembers(levelAbove);
            LevelMemberCache parentToRemove = ParentMember;

            // The loop stops at the level above the destination, so the destination level's
            // ancestor entry is also removed. For a member at depth 3 and destination depth 1,
            // names are removed at depths 3, 2 and 1, and the loop ends when levelAbove reaches
            // depth 0.
            LevelCache levelTwoAbove = destinationLevel.GetLevelAbove();

            while (levelAbove != null && (levelAbove != levelTwoAbove))
            {
                if (levelAbove.DrilledDownMembers != null)
                {
                    levelAbove.DrilledDownMembers.Remove(parentToRemove.Name);
                }
                levelAbove = levelAbove.GetLevelAbove();
                LevelCache.PopulateMembers(levelAbove);
                // Steps the member chain in lockstep with the level chain, so on each pass
                // parentToRemove belongs to levelAbove.
                parentToRemove = parentToRemove.ParentMember;
            }
        }

        /// <summary>
        /// Marks this member as drilled on its level and, unless the next level is already the
        /// destination, loads children and recurses into each. For a member at depth 1 and a
        /// destination at depth 3, members at depths 1 and 2 are recorded, and the recursion stops
        /// when Level.Child equals the destination.
        /// </summary>
        public void DrillDownToLevel(LevelCache destinationLevel)
        {
            Level.DrilledDownMembers.Add(Name);

            if (Level.Child != destinationLevel)
            {
                // Children must be loaded before the loop, since Members holds only members
                // already fetched.
                PopulateMembers();
                foreach (LevelMemberCache child in Members)
                {
                    child.DrillDownToLevel(destinationLevel);
                }
            }
        }

        /// <summary>
        /// Compares LevelDepth values only; equal depths return false, so SelectDescendantsCore
        /// undrills in that case.
        /// </summary>
        public bool IsLowerLevel(LevelCache finalLevel)
        {
            if (LevelDepth < finalLevel.LevelDepth)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first search of the loaded subtree: each child's Name is passed through
        /// Helper.GetValueFromMdxCell before it is compared with memberName, then the child's own
        /// Members are searched. Members not yet loaded are never matched.
        /// </summary>
        public bool IsChild(string memberName)
        {
            foreach (LevelMemberCache child in Members)
            {
                var name = Helper.GetValueFromMdxCell(child.Name);
                if (memberName == name)
                {
                    return true;
                }
                else if (child.IsChild(memberName))
                {
                    return true;
                }
            }
            return false;
        }

        #region Properties

        [AstXNameBinding("LevelDepth", PropertyRole.Default, SchemaType.Default, false)]
        [Browsable(true)]
        [DisplayName("Level Depth")]
        public int LevelDepth
        {
            get
            {
                return _levelDepth;
            }
            set
            {
                // Writes are ignored on read-only nodes unless the global override is on; this
                // check comes before the set counter, so ignored writes are not counted.
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }

                _countSetLevelDepth++;
                // With change infrastructure disabled, the value is stored without notifications
                // and without setting the explicit flag, so such a write is never emitted to XML.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _levelDepth = value;
                    return;
                }

                // Only a real change sets the explicit flag: setting LevelDepth to 0 on a new
                // instance changes nothing, leaves the flag false and keeps the attribute out of
                // the XML.
                if (_levelDepth != value)
                {
                    var oldValue = _levelDepth;
                    _levelDepth = value;
                    _isLevelDepthExplicitlySet = true;
                    // The base notification runs before the singleton target is told, and it
                    // receives the old value for any change tracking.
                    base.VulcanOnPropertyChanged("LevelDepth", oldValue, _levelDepth);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("LevelDepth"));
                    }
                }
            }
        }

        [AstXNameBinding("ChildCount", PropertyRole.Default, SchemaType.Default, false)]
        [Browsable(true)]
        [DisplayName("Child Count")]
        public long ChildCount
        {
            get
            {
                return _childCount;
            }
            set
            {
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }

                _countSetChildCount++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _childCount = value;
                    return;
                }

                // Same rules as LevelDepth: a change to the current value is skipped, so only a
                // different value marks ChildCount for emission.
                if (_childCount != value)
                {
                    var oldValue = _childCount;
                    _childCount = value;
                    _isChildCountExplicitlySet = true;
                    base.VulcanOnPropertyChanged("ChildCount", oldValue, _childCount);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ChildCount"));
                    }
                }
            }
        }

        /// <summary>
        /// Carries no XML binding attribute and has no explicit-set flag, so it is never written to
        /// markup.
        /// </summary>
        [Browsable(true)]
        [DisplayName("Adomd Member")]
        public Member AdomdMember
        {
            get
            {
                return _adomdMember;
            }
            set
            {
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }

                _countSetAdomdMember++;
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _adomdMember = value;
                    return;
                }

                // Compared by reference, so a different Member object for the same server member
                // still counts as a change.
                if (_adomdMember != value)
                {
                    var oldValue = _adomdMember;
                    _adomdMember = value;
                    base.VulcanOnPropertyChanged("AdomdMember", oldValue, _adomdMember);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("AdomdMember"));
                    }
                }
            }
        }

        [DisplayName("Level")]
        [AstXNameBinding("LevelName", PropertyRole.Reference, SchemaType.Default, false)]
        [Browsable(true)]
        public LevelCache Level
        {
            get
            {
                return _level;
            }
            set
            {
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }

                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _level = value;
                    return;
                }

                // The old level is unreferenced before the new one is referenced, so the reference
                // bookkeeping on both levels matches _level after the swap.
                if (_level != value)
                {
                    if (_level != null)
                    {
                        _level.Unreference(this, "Level");
                    }
                    var oldValue = _level;
                    _level = value;
                    if (_level != null)
                    {
                        _level.Reference(this, "Level");
                    }
                    base.VulcanOnPropertyChanged("Level", oldValue, _level);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Level"));
                    }
                }
            }
        }

        [Browsable(true)]
        [AstXNameBinding("ParentLevelName", PropertyRole.Reference, SchemaType.Default, false)]
        [DisplayName("Parent Level")]
        public CubeItemCache ParentLevel
        {
            get
            {
                return _parentLevel;
            }
            set
            {
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }

                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _parentLevel = value;
                    return;
                }

                // Same reference swap as Level: drop the old ParentLevel's back-reference, store
                // the new one, then register with it.
                if (_parentLevel != value)
                {
                    if (_parentLevel != null)
                    {
                        _parentLevel.Unreference(this, "ParentLevel");
                    }
                    var oldValue = _parentLevel;
                    _parentLevel = value;
                    if (_parentLevel != null)
                    {
                        _parentLevel.Reference(this, "ParentLevel");
                    }
                    base.VulcanOnPropertyChanged("ParentLevel", oldValue, _parentLevel);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ParentLevel"));
                    }
                }
            }
        }

        [AstXNameBinding("ParentMemberName", PropertyRole.Reference, SchemaType.Default, false)]
        [DisplayName("Parent Member")]
        [Browsable(true)]
        public LevelMemberCache ParentMember
        {
            get
            {
                return _parentMember;
            }
            set
            {
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }

                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _parentMember = value;
                    return;
                }

                // Keeps the parent member's reference list in step with this field; Connect
                // methods and constructors that set ParentMember rely on this to register the
                // child with its parent.
                if (_parentMember != value)
                {
                    if (_parentMember != null)
                    {
                        _parentMember.Unreference(this, "ParentMember");
                    }
                    var oldValue = _parentMember;
                    _parentMember = value;
                    if (_parentMember != null)
                    {
                        _parentMember.Reference(this, "ParentMember");
                    }
                    base.VulcanOnPropertyChanged("ParentMember", oldValue, _parentMember);
                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ParentMember"));
                    }
                }
            }
        }

        [DisplayName("Members")]
        [Browsable(true)]
        public VulcanCollection<LevelMemberCache> Members
        {
            get
            {
                return _members;
            }
        }

        /// <summary>
        /// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
        /// of the class may implement them, and without one the calls do nothing.
        /// </summary>
        partial void _members_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

        /// <summary>
        /// Changes raised by the Members collection carry the name given it in InitializeAstNode,
        /// so they reach _members_CollectionChanged here before the base handling.
        /// </summary>
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            if (propertyName == "Members")
            {
                _members_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        #endregion Properties

        #region CopyAndMerge

        /// <summary>
        /// Copies scalars and references from another LevelMemberCache, then takes over its child
        /// members. The children are the same instances, not copies, and each is reparented to this
        /// item.
        /// </summary>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);
            var source = frameworkItem as LevelMemberCache;
            // A source of another type gets only the base copy; the fields specific to this class
            // stay as they were.
            if (source == null)
            {
                return;
            }

            LevelDepth = source.LevelDepth;
            ChildCount = source.ChildCount;
            AdomdMember = source.AdomdMember;
            Level = source.Level;
            ParentLevel = source.ParentLevel;
            ParentMember = source.ParentMember;
            foreach (LevelMemberCache member in source.Members)
            {
                member.ParentItem = this;
                Members.Add(member);
            }
        }

        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Unbound references for the source are read before the base merge, and they decide
            // below whether a null source reference may clear this item's reference.
            var unboundItems = unboundReferences[frameworkItem];
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var source = frameworkItem as LevelMemberCache;
            if (source == null)
            {
                return;
            }

            // Before each attribute-backed value is overwritten, the matching XML attribute is
            // re-annotated so that it maps to this item instead of the source.
            var element = BoundXObject.XObject as XElement;
            var attributeName = XName.Get("LevelDepth");
            ReannotateAttribute(element, attributeName);
            LevelDepth = source.LevelDepth;

            attributeName = XName.Get("ChildCount");
            ReannotateAttribute(element, attributeName);
            ChildCount = source.ChildCount;

            AdomdMember = source.AdomdMember;

            // A null source reference clears this one only if no unbound reference for that
            // property is waiting; otherwise the current value is kept until binding resolves it.
            if (source.Level != null)
            {
                Level = source.Level;
            }
            else if (!unboundItems.Any(item => item.BoundProperty.Name == "Level"))
            {
                Level = null;
            }

            if (source.ParentLevel != null)
            {
                ParentLevel = source.ParentLevel;
            }
            else if (!unboundItems.Any(item => item.BoundProperty.Name == "ParentLevel"))
            {
                ParentLevel = null;
            }

            if (source.ParentMember != null)
            {
                ParentMember = source.ParentMember;
            }
            else if (!unboundItems.Any(item => item.BoundProperty.Name == "ParentMember"))
            {
                ParentMember = null;
            }

            Members_MergeCollectionProperty(source.Members, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Swaps the attribute's IFrameworkItem annotation for this instance; a missing element or
        /// attribute leaves everything unchanged.
        /// </summary>
        private void ReannotateAttribute(XElement element, XName attributeName)
        {
            if (element == null)
            {
                return;
            }

            var attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                attribute.RemoveAnnotations(typeof(IFrameworkItem));
                attribute.AddAnnotation(this);
            }
        }

        /// <summary>
        /// Aligns Members with sourceList by position and Name, inserting or removing items while
        /// countDifference is non-zero, then merges each pair. For source [A,B,C] against target
        /// [A,C], countDifference is 1: index 1 sees C against B, inserts a new item, merges B into
        /// it and then C matches at index 2.
        /// </summary>
        private void Members_MergeCollectionProperty(VulcanCollection<LevelMemberCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            if (mergeBoundXObjects)
            {
                EngineUtility.MergeBoundXObjects(sourceList, Members);
            }

            BimlFile bimlFile = null;
            var countDifference = sourceList.Count - Members.Count;
            var index = 0;
            foreach (LevelMemberCache sourceMember in sourceList)
            {
                // Adjustment stops once the counts match; after that, a name mismatch is resolved
                // by the type check and merge below, not by insertion.
                if (countDifference != 0 && (index >= Members.Count || Members[index].Name != sourceMember.Name))
                {
                    if (countDifference > 0)
                    {
                        Members.Insert(index, (LevelMemberCache)EngineUtility.CreateFrameworkItemInstance(this, bimlFile, sourceMember.GetType(), ForceDisableIncrementalChangeTracking));
                        countDifference--;
                    }
                    else
                    {
                        // Removes target items at this position until a name matches or the
                        // surplus is gone. Source [A,C] against target [A,B,C] removes B at index
                        // 1, and countDifference returns to 0.
                        while (countDifference < 0 && (index >= Members.Count || Members[index].Name != sourceMember.Name))
                        {
                            Members.RemoveAt(index);
                            countDifference++;
                        }
                    }
                }

                // Items of the same runtime type merge in place, so existing objects and
                // references to them are kept.
                if (Members[index].GetType() == sourceMember.GetType())
                {
                    Members[index].MergeFrom(sourceMember, unboundReferences, mergeBoundXObjects);
                }
                else
                {
                    // On a type mismatch the item is replaced by a fresh instance of the source's
                    // type and then merged. When the old name matches, every reference to the old
                    // item, taken before its removal, is redirected to the new item.
                    var oldMember = Members[index];
                    var references = new List<FrameworkItemReference>(oldMember.References);
                    Members.RemoveAt(index);
                    Members.Insert(index, (LevelMemberCache)EngineUtility.CreateFrameworkItemInstance(this, bimlFile, sourceMember.GetType(), ForceDisableIncrementalChangeTracking));
                    Members[index].MergeFrom(sourceMember, unboundReferences, mergeBoundXObjects);
                    if (oldMember.Name == sourceMember.Name)
                    {
                        foreach (var reference in references)
                        {
                            reference.RedirectReference(Members[index]);
                        }
                    }
                }
                index++;
            }

            // Drops target items left after the last source item: source [A] against target
            // [A,B,C] leaves index at 1 and removes that position twice.
            while (countDifference < 0)
            {
                Members.RemoveAt(index);
                countDifference++;
            }
        }

        #endregion CopyAndMerge

        #region XmlManipulation

        #region EmitXml
        /// <summary>
        /// Here we emit the xml for the generated Xml (from code) that has not been purely generated from deserialization.
        /// Instead, we must take our newly generated Xml that we have inserted into the model and actually turn it into textual Xml
        /// that can be emitted and viewed in Visual Studio.
        /// </summary>
        /// <param name="action">This parameter gives you the name of the property and whether it is in an action (Add/Remove/Update).</param>
        /// <param name="bimlFileManager">This gives you the BimlFileManager. The relevant XDocument object 
        /// will be retrived from the BimlFileManager.</param>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
        {
            // The base handles inherited properties first; each matching name here writes one
            // attribute, and names not listed only reach the base.
            base.EmitXmlForAction(action, bimlFileManager);

            if (action.PropertyName == "LevelDepth")
            {
                LevelDepth_EmitSingletonXml();
            }
            if (action.PropertyName == "ChildCount")
            {
                ChildCount_EmitSingletonXml();
            }
            if (action.PropertyName == "Level")
            {
                Level_EmitSingletonXml();
            }
            if (action.PropertyName == "ParentLevel")
            {
                ParentLevel_EmitSingletonXml();
            }
            if (action.PropertyName == "ParentMember")
            {
                ParentMember_EmitSingletonXml();
            }

        }
        /// <summary>
        /// This code can be used to update the downstream Xml approximately as soon as the code is run.
        /// However, it does not interact with the Actions. If you perform edits in the model, that will also
        /// cause the Xml to change - though with a delay.
        /// 
        /// In addition, this function is useful for code that has a lot of work to do, and does not 
        /// want to wait until the function call is complete to force an Xml update.
        /// </summary>
        /// <param name="propertyName">The name of the property whose Xml is emitted.</param>
        /// <param name="index">If the property is a collection this parameter gives the index</param>

        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Same dispatch as EmitXmlForAction, keyed by a plain property name; index is only
            // passed to the base.
            base.EmitXmlForProperty(propertyName, index);

            if (propertyName == "LevelDepth")
            {
                LevelDepth_EmitSingletonXml();
            }
            if (propertyName == "ChildCount")
            {
                ChildCount_EmitSingletonXml();
            }
            if (propertyName == "Level")
            {
                Level_EmitSingletonXml();
            }
            if (propertyName == "ParentLevel")
            {
                ParentLevel_EmitSingletonXml();
            }
            if (propertyName == "ParentMember")
            {
                ParentMember_EmitSingletonXml();
            }

        }
  
        /// <summary>
        /// Writes all five attribute-backed properties after the base output; LevelDepth and
        /// ChildCount still appear only if their explicit flags are set.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager)
        {
            base.EmitAllXml(bimlFileManager);
            
            LevelDepth_EmitSingletonXml();
            ChildCount_EmitSingletonXml();
            Level_EmitSingletonXml();
            ParentLevel_EmitSingletonXml();
            ParentMember_EmitSingletonXml();

        }
  
        /// <summary>
        /// This function emits the Xml for the LevelDepth property according to the pattern
        /// specified in VividCubeModel.xsd. 
        /// </summary>
        private void LevelDepth_EmitSingletonXml()
        {
            // Nothing is written when the item has no bound element.
            var element = BoundXObject.XObject as XElement;
            if (element != null)
            {
                var pnXmlName = XName.Get("LevelDepth");
                // The attribute is written only after a notifying change set the flag; when the
                // flag is false an existing attribute is left as it is. Invariant culture keeps
                // the text free of culture-specific formatting.
                if (_isLevelDepthExplicitlySet)
                {
                    element.SetAttributeValue(pnXmlName, LevelDepth.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// This function emits the Xml for the ChildCount property according to the pattern
        /// specified in VividCubeModel.xsd. 
        /// </summary>
        private void ChildCount_EmitSingletonXml()
        {
            var element = BoundXObject.XObject as XElement;
            if (element != null)
            {
                var pnXmlName = XName.Get("ChildCount");
                // Same rule as LevelDepth: no explicit change, no write, and any existing
                // attribute is left untouched.
                if (_isChildCountExplicitlySet)
                {
                    element.SetAttributeValue(pnXmlName, ChildCount.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        private void Level_EmitSingletonXml()
        {
            var element = BoundXObject.XObject as XElement;
            if (element != null)
            {
                // A null Level removes any LevelName attribute, so the markup drops the reference
                // instead of keeping a stale name.
                if (Level == null)
                {
                    var xattribute = element.Attribute(XName.Get("LevelName"));
                    if (xattribute != null)
                    {
                        xattribute.Remove();
                    }
                    return;
                }
                var pnXNameLevel = XName.Get("LevelName");
                // The reference is written as the shortest name that identifies Level as seen from
                // this item.
                element.SetAttributeValue(pnXNameLevel, (Level == null) ? string.Empty : XmlEmitter.GetLeastQualifiedName(Level, this));
            }
        }
        private void ParentLevel_EmitSingletonXml()
        {
            var element = BoundXObject.XObject as XElement;
            if (element != null)
            {
                // Clearing ParentLevel removes its attribute, the same way Level is handled.
                if (ParentLevel == null)
                {
                    var xattribute = element.Attribute(XName.Get("ParentLevelName"));
                    if (xattribute != null)
                    {
                        xattribute.Remove();
                    }
                    return;
                }
                var pnXNameParentLevel = XName.Get("ParentLevelName");
                element.SetAttributeValue(pnXNameParentLevel, (ParentLevel == null) ? string.Empty : XmlEmitter.GetLeastQualifiedName(ParentLevel, this));
            }
        }
        private void ParentMember_EmitSingletonXml()
        {
            var element = BoundXObject.XObject as XElement;
            if (element != null)
            {
                // A null ParentMember removes ParentMemberName; otherwise the least qualified name
                // of the parent member is written.
                if (ParentMember == null)
                {
                    var xattribute = element.Attribute(XName.Get("ParentMemberName"));
                    if (xattribute != null)
                    {
                        xattribute.Remove();
                    }
                    return;
                }
                var pnXNameParentMember = XName.Get("ParentMemberName");
                element.SetAttributeValue(pnXNameParentMember, (ParentMember == null) ? string.Empty : XmlEmitter.GetLeastQualifiedName(ParentMember, this));
            }
        }

        /// <summary>
        /// This function will remove the associated XElement for the given collection from its parent,
        /// breaking the association between the BimlCollection and the Xml.
        /// </summary>
        /// <param name="collection"></param>
        private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
        {

            #region Remove Child Members

            XElement xelement;

            if (collection.BoundXObject != null)
            {
                xelement = collection.BoundXObject.XObject as XElement;
                if (xelement != null)
                {

                    XText xtext = xelement.PreviousNode as XText;
                    while (xtext != null)
                    {
                        var xtextTemp = xtext.PreviousNode as XText;
                        xtext.Remove();
                        xtext = xtextTemp;
                    }

                    xelement.Remove();
                    collection.BoundXObject = null;
                }
            }

            XElement xParentElement = ((IXObjectMappingProvider)ParentItem).BoundXObject.XObject as XElement;

            if (xParentElement != null && !xParentElement.HasElements)
            {
                xParentElement.RemoveNodes();
            }
            #endregion Remove Child Members
        }

        #endregion EmitXml


        #endregion XmlManipulation

        #region Construction

        /// <summary>
        /// This function initializes all collections for the current instance.
        /// </summary>
        private void InitializeAstNode()
        {
            // The collection reports back to this item under the name "Members", which
            // NotifyCollectionPropertyChanged checks to route change events.
            _members = new VulcanCollection<LevelMemberCache>
            {
                ParentItem = this,
                PropertyChangeNotificationTarget = this,
                PropertyName = "Members"
            };

        }

        /// <summary>
        /// This validation method checks if the current instance is compliant in respect to all
        /// constraint checks defined. If the validation finds an inconsistency, the inconsistency
        /// can be reported through the validationReporter argument.
        /// </summary>
        /// <param name="validationReporter"></param>
        public override void Validate(ValidationReporter validationReporter)
        {
            // Adds no checks of its own; only the inherited validation runs.
            base.Validate(validationReporter);
        }

        /// <summary>
        /// This function returns all model item children nodes in the meta model.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Collects base nodes plus the direct child members; grandchildren are not added here.
            var definedAstNodes = new VulcanCollection<IFrameworkItem>();
            definedAstNodes.AddRange(base.DefinedAstNodes());

            if (_members != null)
            {
                foreach (LevelMemberCache levelMemberCacheItem in _members)
                {
                    definedAstNodes.Add(levelMemberCacheItem);
                }
            }
            return definedAstNodes;
        }

        public override XName GetXObjectName()
        {
            // As a nested member bound through ParentMember the element name is ParentMemberName;
            // bound through Members it gets a null name; every other case uses the base name.
            if (ParentItem is LevelMemberCache && BoundXObject.PropertyName == "ParentMember")
            {
                var returnName = XName.Get("ParentMemberName");
                return returnName;
            }

            if (ParentItem is LevelMemberCache && BoundXObject.PropertyName == "Members")
            {
                XName returnName = null;
                return returnName;
            }

            return base.GetXObjectName();
        }
        #endregion

        #region Scoping
        
        #pragma warning disable
        /// <summary>
        /// This function is used during binding to determine the scope boundaries.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Binding sees a single scope boundary, this item's own ScopeBoundary.
            return new List<IScopeBoundary>() {ScopeBoundary};
        }


        #region Duplication
        /// <summary>
        /// Creates a recursive clone of the current instance.
        /// </summary>
        /// <returns>Recursively cloned instance.</returns>
        public override IFrameworkItem Duplicate()
        {
            // The parameterless form clones under the current parent with a fresh mapping, going
            // through the overloads below.
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// Creates a recursive clone of the current instance.
        /// </summary>
        /// <param name="duplicateMapping">A data structure mapping from duplication source to the duplication target.</param>
        /// <returns>Recursively cloned instance.</returns>
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Creates a recursive clone of the current instance.
        /// </summary>
        /// <param name="parentItem">The parent for the recursively cloned node.</param>
        /// <returns>Recursively cloned instance.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Creates a recursive clone of the current instance.
        /// </summary>
        /// <param name="parentItem">The parent for the recurisively cloned node.</param>
        /// <param name="duplicateMapping">A data structure mapping from duplication source to the duplication target.</param>
        /// <returns>Recursively cloned instance.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // SymbolTable fills duplicateMapping with a target for this item and its descendants
            // first; DuplicateInto relies on those entries being present.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Recursively clones the context of the current instance into the provided targetItem.
        /// </summary>
        /// <param name="targetItem">The target instance into which the context is recursively cloned.</param>
        /// <param name="duplicateMapping">A data structure mapping from duplication source to the duplication target.</param>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy runs before the type check, so a target of the wrong type may already
            // hold base values when the exception is thrown.
            if (targetItem == null || !typeof (LevelMemberCache).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            LevelMemberCache target = ((LevelMemberCache) targetItem);
            target.LevelDepth = LevelDepth;
            target.ChildCount = ChildCount;
            target.AdomdMember = AdomdMember;
            // A reference inside the duplicated set points to its duplicate; one outside it stays
            // shared with the original. A Level that belongs to the cloned subtree is remapped,
            // while an outside Level is reused as is.
            if (Level == null)
            {
                target.Level = null;
            }
            else if (duplicateMapping.ContainsKey(Level))
            {
                target.Level = (LevelCache)duplicateMapping[Level];
            }
            else
            {
                target.Level = Level;
            }
            if (ParentLevel == null)
            {
                target.ParentLevel = null;
            }
            else if (duplicateMapping.ContainsKey(ParentLevel))
            {
                target.ParentLevel = (CubeItemCache)duplicateMapping[ParentLevel];
            }
            else
            {
                target.ParentLevel = ParentLevel;
            }
            if (ParentMember == null)
            {
                target.ParentMember = null;
            }
            else if (duplicateMapping.ContainsKey(ParentMember))
            {
                target.ParentMember = (LevelMemberCache)duplicateMapping[ParentMember];
            }
            else
            {
                target.ParentMember = ParentMember;
            }
            // Each child's duplicate is taken from the prefilled mapping, added to the target and
            // then filled recursively, so the target keeps the source's child order.
            foreach (LevelMemberCache member in Members)
            {
                var duplicateMember = duplicateMapping[member];
                target.Members.Add((LevelMemberCache) duplicateMember);
                member.DuplicateInto(duplicateMember, duplicateMapping);
            }

        }
        #endregion
        /// <summary>
        /// Returns an empty instance under the given parent that keeps only the bound XObject's
        /// property name; no values or children are copied.
        /// </summary>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new LevelMemberCache(parentItem)
            {
                BoundXObject = {PropertyName = BoundXObject.PropertyName}
            };
        }
        #endregion
    }
}
