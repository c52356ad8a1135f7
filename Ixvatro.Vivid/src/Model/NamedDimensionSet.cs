/*
 * Represents a named MDX set as a cube model item. It can be built from a pivot table calculated
 * member, a stored calculation, bare strings or a server set schema row, and each path derives its
 * bracketed name, formula and dimension in its own way. AddOrUpdateNamedSet is the main write
 * path: it clears any same-named set, settles a name and FullPath, creates the set through
 * PivotTableManager and then inserts it into the dimension view models, so FullPath must be set
 * before the dimension lists are touched. The bound properties share one setter pattern, and their
 * explicit-set flags decide which values the Emit methods write to the item's XML element.
 * CopyFrom, MergeFrom and the Duplicate methods move those same properties between items.
 */
namespace Ixvatro.Vivid.Model {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Data;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using SchemaType = Ixvatro.Flow.FlowFramework.Markup.SchemaType;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Collections;
using Ixvatro.Vivid.Utility;
using Ixvatro.ReportInterface;
using MDXParser;
using Ixvatro.Flow.FlowFramework.Validation;
using System.Globalization;
using Ixvatro.Vivid.ViewModel;
    
    /// <summary>
    /// Ties the class to the cube model schema namespace for XML binding, with an empty first
    /// argument; the class extends DimensionItemCache and treats two sets as equal when their
    /// NonUniqueName values match.
    /// </summary>
    [AstSchemaTypeBindingAttribute(@"", @"http://schemas.ixvatro.com/VividCubeModel.xsd")]
    public class NamedDimensionSet : DimensionItemCache {
        #region Properties

        /// <summary>
        /// Written only by the FullyQualifiedName setter; every constructor leaves it null, so a
        /// freshly built item reports its fully qualified name in the single-bracket form.
        /// </summary>
        private string _firstDimensionName;

        /// <summary>
        /// Builds the bracketed MDX name from the first dimension name and NonUniqueName; for
        /// NonUniqueName "Top10" it returns "[Product].[Top10]" when the dimension is "Product",
        /// and "[Top10]" when no dimension has been set.
        /// </summary>
        public string FullyQualifiedName {
            get {
                // An empty or null NonUniqueName yields an empty string rather than "[]", so
                // callers can test for an unnamed set.
                if (string.IsNullOrEmpty(NonUniqueName)) return string.Empty;
                
                if (string.IsNullOrEmpty(_firstDimensionName)) {
                    return string.Format(CultureInfo.CurrentCulture, "[{0}]", NonUniqueName);
                }
                
                return string.Format(CultureInfo.CurrentCulture, "[{0}].[{1}]", _firstDimensionName, NonUniqueName);
            }
            set {
                // The setter keeps the dimension part for the getter and stores the rest as
                // NonUniqueName.
                _firstDimensionName = Helper.GetFirstDimensionNameFromMdx(value);
                // Four characters are skipped past the dimension name to cover its two brackets,
                // the separating period and the set's opening bracket, and one more is dropped at
                // the end; if that leaves a negative length, the method throws with the input, the
                // dimension and the computed length in the message.
                if (value.Length - (_firstDimensionName.Length + 4) - 1 < 0) {
                    throw new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentCulture, "In NamedDimensionSet:FullyQualifiedName: {0} {1} {2}", value, _firstDimensionName, value.Length - (_firstDimensionName.Length + 4) - 1));
                }

                NonUniqueName = value.Substring(_firstDimensionName.Length + 4, value.Length - (_firstDimensionName.Length + 4) - 1);
            }
        }

        /// <summary>
        /// A plain session flag with no XML binding, so it is never written to the model file and
        /// starts false on every load.
        /// </summary>
        public bool DateIntelligenceInitializedThisSession { get; set; }

        #endregion

        #region Equals and GetHashcode

        /// <summary>
        /// Any object that is not a NamedDimensionSet, including null, compares unequal; a set is
        /// routed to the typed overload below.
        /// </summary>
        public override bool Equals(Object obj) {
            var namedSet = obj as NamedDimensionSet;
            if (namedSet != null) return Equals(namedSet);
            return false;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares only NonUniqueName, so two sets with different formulas or dimensions but the
        /// same short name count as equal. Calls that come through Equals(object) never reach this
        /// with null, because the as-cast filters it out.
        /// </summary>
        public bool Equals(NamedDimensionSet calculation) {
            return NonUniqueName == calculation.NonUniqueName;
        }
        #endregion

        /// <summary>
        /// The root constructor that the cube-based overloads chain to; it attaches the item to its
        /// parent through the base class. InitializeAstNode is an empty hook, so calling it again
        /// in each chained constructor has no effect.
        /// </summary>
        public NamedDimensionSet(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : base(parentItem) {
            InitializeAstNode();
        }
        
        /// <summary>
        /// The cast selects the CubeCache overload, so even a parameterless instance gets
        /// MemberType NamedDimensionSet and an empty name and formula.
        /// </summary>
        public NamedDimensionSet() : this((CubeCache)null) {
            InitializeAstNode();
        }
        
        public NamedDimensionSet(CubeCache cube) : this(cube as IFrameworkItem) {
            InitializeAstNode();
            MemberType = CalculatedMemberType.CalculatedSet;
            // Any exception while blanking the name and formula is swallowed, so construction
            // still succeeds with MemberType already set.
            try {
                NonUniqueName = string.Empty;
                Formula = string.Empty;
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// Builds the item from a calculated member already in the pivot table; the member's Name
        /// is expected in bracketed form, and its brackets are stripped for NonUniqueName.
        /// </summary>
        public NamedDimensionSet(CalculatedMember calculatedMember, CubeCache cube) : this(cube as IFrameworkItem) {
            InitializeAstNode();
            MemberType = CalculatedMemberType.CalculatedSet;
            NonUniqueName = Helper.StripBrackets(calculatedMember.Name);
            Formula = calculatedMember.Formula;
            // Writes the backing field directly, which skips the notifying setter and leaves the
            // explicit-set flag false, so DimensionName_EmitSingletonXml will not write this value
            // until DimensionName is assigned through the property.
            _dimensionName = Helper.GetFirstDimensionNameFromMdx(Formula);

            Caption = calculatedMember.Name;
            // _firstDimensionName is still null at this point, so Name becomes the single-bracket
            // form, for example "[Top10]".
            Name = FullyQualifiedName;
            // Prefixes the guessed dimension; for formula "[Product].[Category].Members" and
            // NonUniqueName "Top10" this gives "[Product].[Top10]". A formula with no period makes
            // the guess null, and the concatenation then yields ".[Top10]".
            FullPath = GuessDimensionFromFormula(calculatedMember.Formula) + '.' + FullyQualifiedName;
        }

        /// <summary>
        /// Copies a stored calculation's name, formula, caption and associated item; FullPath is left
        /// unset here, so FindItem cannot match this item by path until FullPath is assigned.
        /// </summary>
        public NamedDimensionSet(Calculation calculation, CubeCache cube) : this(cube as IFrameworkItem) {
            InitializeAstNode();
            MemberType = CalculatedMemberType.CalculatedSet;
            NonUniqueName = calculation.NonUniqueName;
            Formula = calculation.Formula;
            _dimensionName = Helper.GetFirstDimensionNameFromMdx(Formula);
            Caption = calculation.Caption;
            AssociatedCubeItemCache = calculation.AssociatedCubeItemCache;
            // Name takes the calculation's own fully qualified form rather than this item's
            // FullyQualifiedName, which would lack the dimension part.
            Name = calculation.FullyQualifiedName;
        }

        /// <summary>
        /// Does not chain to another constructor, so the item has no parent and no cube; Name is
        /// the bare name passed in, without brackets.
        /// </summary>
        public NamedDimensionSet(string name, string formula, string caption) {
            InitializeAstNode();
            MemberType = CalculatedMemberType.CalculatedSet;
            NonUniqueName = name;
            Formula = formula;
            _dimensionName = Helper.GetFirstDimensionNameFromMdx(Formula);
            Caption = caption;
            Name = name;
        }

        /// <summary>
        /// Reads one row of the server's set schema rowset; a DBNull column becomes an empty string
        /// through ToString.
        /// </summary>
        public NamedDimensionSet(DataRow row, CubeCache cube) : this(cube as IFrameworkItem) {
            if (row != null) {
                Description = row["DESCRIPTION"].ToString();
                Caption = row["SET_CAPTION"].ToString();
                DisplayFolder = row["SET_DISPLAY_FOLDER"].ToString();
                Formula = row["EXPRESSION"].ToString();
                NonUniqueName = row["SET_NAME"].ToString();
                // The helper's result is wrapped in brackets, so DimensionName holds a form like
                // "[Product]".
                DimensionName = '[' + Helper.GetDimensionNameFromExpression(Formula) + ']';
                // With no first dimension recorded, Name and NameInCube both become "[SET_NAME]".
                Name = FullyQualifiedName;
                NameInCube = Name;
                MemberType = CalculatedMemberType.CalculatedSet;
            }

            // Set even when the row is null; it marks the set as defined on the server, so the
            // parameterless AddToUnderlyingPivotTable override will not add it to the pivot table
            // again.
            IsServerCalculated = true;
        }

        /// <summary>
        /// Returns the text from the first opening bracket up to the first period;
        /// "[Product].[Category].Members" gives "[Product]". It returns null for a null or empty
        /// formula, or one with no period.
        /// </summary>
        private static string GuessDimensionFromFormula(string formula) {
            if (string.IsNullOrEmpty(formula)) return null;

            // Despite the variable name, IndexOf finds the first period, not the last.
            int lastPeriod = formula.IndexOf('.');
            if (lastPeriod == -1) return null;
            
            int openBracket = -1;

            // Scanning down to index zero leaves openBracket at the lowest-indexed '[' before the
            // period. If there is none it stays -1, and the Substring call below then throws
            // ArgumentOutOfRangeException.
            for (var i = lastPeriod; i >= 0; i--) {
                if (formula[i] == '[') openBracket = i;
            }

            if (lastPeriod - openBracket < 0)
            {
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.CurrentCulture,
                    "In GuessDimensionFromFormula: {0}", formula));
            }


            return formula.Substring(openBracket, lastPeriod - openBracket);
        }

        /// <summary>
        /// After the base merge, it looks up a set with the same Name in the updated cube's symbol
        /// table and adopts its MemberType; if there is no such set, or the entry is not a
        /// NamedDimensionSet, the type is left unchanged.
        /// </summary>
        public override void MergeCubes(CubeCache updatedCube) {
            base.MergeCubes(updatedCube);
            var namedSet = updatedCube.SymbolTable[typeof(NamedDimensionSet), Name] as NamedDimensionSet;
            
            if (namedSet != null) {
                MemberType = namedSet.MemberType;
            }
        }

        /// <summary>
        /// Returns false when the pivot table refuses the set. By then NonUniqueName, Name and
        /// FullPath have already been changed and the old set of the same name has been deleted.
        /// </summary>
        internal bool AddOrUpdateNamedSet(PivotTableManager pivotTableManager, string location) {
            CalculatedMember calc = pivotTableManager.GetCalculatedMember(FullyQualifiedName);
            // An existing set of the same name is deleted first, so that re-adding it updates the
            // set instead of colliding with it.
            if (calc != null)
                DeleteNamedSet(pivotTableManager);
            // If some other member still holds the name, a single underscore is appended to both
            // names ("Top10" becomes "Top10_"); the check is not repeated for the new name.
            if (pivotTableManager.IsThereMemberWithThisName(FullyQualifiedName)) {
                NonUniqueName += "_";
                Name += "_";
            }
            // FullPath is built before the add because AddNamedSetToDimensionLists reads it;
            // location "[Product]" gives "[Product].[Top10]".
            FullPath = string.Format(CultureInfo.CurrentCulture, "{0}.[{1}]", location, NonUniqueName);
            string nameWithBraces;
            CalculatedMember cal = AddToUnderlyingPivotTable(pivotTableManager, out nameWithBraces);
            if (cal == null) {
                return false;
            }
            NameInCube = nameWithBraces;
            // NameInCube and Name both take the bracketed form actually used in the pivot table,
            // for example "[Top10_]".
            Name = NameInCube;
            AddNamedSetToDimensionLists(pivotTableManager);
            // The associated item is hidden in favour of the named set.
            if (AssociatedCubeItemCache != null)
                AssociatedCubeItemCache.Hidden = true;
            return true;
        }

        /// <summary>
        /// Only sets not defined on the server, and not already in the pivot table under this name,
        /// are created here; the base version always runs afterwards.
        /// </summary>
        public override void AddToUnderlyingPivotTable() {
            if (!IsServerCalculated) {
                if (!Cube.PivotTableManager.IsThereMemberWithThisName(FullyQualifiedName)) {
                    string nameWithBraces;
                    AddToUnderlyingPivotTable(Cube.PivotTableManager, out nameWithBraces);
                }
            }
            base.AddToUnderlyingPivotTable();
        }

        /// <summary>
        /// nameWithBraces is assigned before the try block, so callers get "[NonUniqueName]" even
        /// if the add throws.
        /// </summary>
        private CalculatedMember AddToUnderlyingPivotTable(PivotTableManager pivotTableManager, out string nameWithBraces) {
            nameWithBraces = string.Format(CultureInfo.CurrentCulture, "[{0}]", NonUniqueName);
            try {
                // The flag is raised only for the duration of the add, and the finally block
                // clears it even when the call throws, so it is never left set.
                pivotTableManager.ChangingUnderlyingPivotTable = true;
                return pivotTableManager.AddCalculatedMemberToUnderlyingPivotTable(nameWithBraces, Formula, MemberType, NonUniqueName);
            }
            finally {
                pivotTableManager.ChangingUnderlyingPivotTable = false;
            }
        }

        /// <summary>
        /// Uses the manager's cube view model, or falls back to the cube of the current context's
        /// pivot table. FullPath must already name a dimension present in that model, because First
        /// throws InvalidOperationException when no dimension name matches.
        /// </summary>
        public void AddNamedSetToDimensionLists(PivotTableManager pivotTableManager) {
            CubeCacheViewModel cv = pivotTableManager.CubeCache ?? VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeCache;

            var s = Helper.GetDimensionString(FullPath);
            DimensionCacheViewModel v = cv.Dimensions.First(dimensionCacheViewModel => dimensionCacheViewModel.Name == s);
            AddCalculationNamedSetToFullPath(v.DimensionCache, FullPath);
            // Raises the dimensions change notification after the insert so bound lists show the
            // new set.
            cv.ChangeNotifyDimensions();
        }

        public void DeleteNamedSet(PivotTableManager pivotTableManager) {
            // Deletes by the same "[NonUniqueName]" form that AddToUnderlyingPivotTable uses when
            // adding, so the two calls address the same pivot table entry.
            pivotTableManager.DeleteCalculationOrNamedSet("[" + NonUniqueName + "]");
        }

        /// <summary>
        /// The base search runs first; this item matches only when uniqueName equals FullPath
        /// exactly, using case-sensitive ordinal string equality.
        /// </summary>
        public override CubeItemCache FindItem(string uniqueName) {
            CubeItemCache v = base.FindItem(uniqueName);
            if (v != null)
                return v;
            return ((uniqueName == FullPath) ? this : null);
        }

        #region Update From Bound Properties
#pragma warning disable 677
        #region Field for DimensionName
        /// <summary>
        /// Each scalar bound property has a backing field, a flag that is set when the value
        /// changes through the notifying setter path, and a count of permitted writes; the flag
        /// alone decides whether the Emit method writes the attribute.
        /// </summary>
        private string _dimensionName;
        private bool _isDimensionNameExplicitlySet;
        private int _countSetDimensionName;
        #endregion
        #region Field for FullPath
        private string _fullPath;
        private bool _isFullPathExplicitlySet;
        private int _countSetFullPath;
        #endregion
        #region Field for Formula
        private string _formula;
        private bool _isFormulaExplicitlySet;
        private int _countSetFormula;
        #endregion
        #region Field for DateIntelligenceValue
        private string _dateIntelligenceValue;
        private bool _isDateIntelligenceValueExplicitlySet;
        private int _countSetDateIntelligenceValue;
        #endregion
        #region Field for DateIntelligenceHierarchy
        /// <summary>
        /// Reference properties have no explicit-set flag; their attribute is written whenever the
        /// reference is non-null.
        /// </summary>
        private HierarchyCache _dateIntelligenceHierarchy;
        #endregion
        #region Field for MemberType
        private CalculatedMemberType _memberType;
        private bool _isMemberTypeExplicitlySet;
        private int _countSetMemberType;
        #endregion
        #region Field for AssociatedCubeItemCache
        private CubeItemCache _associatedCubeItemCache;
        #endregion
#pragma warning restore 677
        #endregion
        #region Update from Bound Properties
        /// <summary>
        /// Shadow property for _dimensionName.
        /// </summary>
        [AstXNameBinding(@"DimensionName", PropertyRole.Property, SchemaType.Attribute, false)]
        [DisplayName(@"Dimension Name")]
        [Browsable(true)]
        public string DimensionName {
            get {
                return _dimensionName;
            }
            set {
                // Writes are ignored silently when the node is read-only, unless the global
                // override is on. With change events disabled, the value is stored without raising
                // events and without setting the explicit flag, so that write is not emitted to
                // XML.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly) {
                    _countSetDimensionName++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        _dimensionName = value;
                        return;
                    }
                    else if (_dimensionName != value) {
                        var oldValue = _dimensionName;
                        _dimensionName = value;
                        _isDimensionNameExplicitlySet = true;
                        VulcanOnPropertyChanged(@"DimensionName", oldValue, _dimensionName);
                        if (PropertyChangeNotificationTarget != null) {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"DimensionName"));
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Shadow property for _fullPath.
        /// </summary>
        [DisplayName(@"Full Path")]
        [AstXNameBinding(@"FullPath", PropertyRole.Property, SchemaType.Attribute, false)]
        [Browsable(true)]
        public string FullPath {
            get {
                return _fullPath;
            }
            set {
                // Follows the same rules as DimensionName: writes are blocked on a read-only node,
                // and the flag that governs XML output is set only on a real change with events
                // enabled.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly) {
                    _countSetFullPath++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        _fullPath = value;
                        return;
                    }
                    else if (_fullPath != value) {
                        var oldValue = _fullPath;
                        _fullPath = value;
                        _isFullPathExplicitlySet = true;
                        VulcanOnPropertyChanged(@"FullPath", oldValue, _fullPath);
                        if (PropertyChangeNotificationTarget != null) {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"FullPath"));
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Shadow property for _formula.
        /// </summary>
        [AstXNameBinding(@"Formula", PropertyRole.Property, SchemaType.Attribute, false)]
        [Browsable(true)]
        [DisplayName(@"Formula")]
        public string Formula {
            get {
                return _formula;
            }
            set {
                // Follows the same guarded pattern; changes raise both the item's property event
                // and, when a notification target exists, its singleton notification.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly) {
                    _countSetFormula++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        _formula = value;
                        return;
                    }
                    else if (_formula != value) {
                        var oldValue = _formula;
                        _formula = value;
                        _isFormulaExplicitlySet = true;
                        VulcanOnPropertyChanged(@"Formula", oldValue, _formula);
                        if (PropertyChangeNotificationTarget != null) {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"Formula"));
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Shadow property for _dateIntelligenceValue.
        /// </summary>
        [DisplayName(@"Date Intelligence Value")]
        [AstXNameBinding(@"DateIntelligenceValue", PropertyRole.Property, SchemaType.Attribute, false)]
        [Browsable(true)]
        public string DateIntelligenceValue {
            get {
                return _dateIntelligenceValue;
            }
            set {
                // Follows the same guarded pattern as the other scalar properties, with its own
                // explicit flag feeding DateIntelligenceValue_EmitSingletonXml.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly) {
                    _countSetDateIntelligenceValue++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        _dateIntelligenceValue = value;
                        return;
                    }
                    else if (_dateIntelligenceValue != value) {
                        var oldValue = _dateIntelligenceValue;
                        _dateIntelligenceValue = value;
                        _isDateIntelligenceValueExplicitlySet = true;
                        VulcanOnPropertyChanged(@"DateIntelligenceValue", oldValue, _dateIntelligenceValue);
                        if (PropertyChangeNotificationTarget != null) {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"DateIntelligenceValue"));
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Shadow property for _dateIntelligenceHierarchy.
        /// </summary>
        [AstXNameBinding(@"DateIntelligenceHierarchy", PropertyRole.Reference, SchemaType.Attribute, false)]
        [DisplayName(@"Date Intelligence Hierarchy")]
        [Browsable(true)]
        public HierarchyCache DateIntelligenceHierarchy {
            get {
                return _dateIntelligenceHierarchy;
            }
            set {
                // This reference setter keeps no explicit flag or write count; with events
                // disabled, the field is swapped without updating reference tracking.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly) {
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        _dateIntelligenceHierarchy = value;
                        return;
                    }
                    else if (_dateIntelligenceHierarchy != value) {
                        // The old target is unreferenced before the new one is referenced, so the
                        // tracked reference always points at the current hierarchy.
                        if (_dateIntelligenceHierarchy != null) {
                            _dateIntelligenceHierarchy.Unreference(this, "DateIntelligenceHierarchy");
                        }
                        var oldValue = _dateIntelligenceHierarchy;
                        _dateIntelligenceHierarchy = value;
                        if (_dateIntelligenceHierarchy != null) {
                            _dateIntelligenceHierarchy.Reference(this, "DateIntelligenceHierarchy");
                        }
                        VulcanOnPropertyChanged(@"DateIntelligenceHierarchy", oldValue, _dateIntelligenceHierarchy);
                        if (PropertyChangeNotificationTarget != null) {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"DateIntelligenceHierarchy"));
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Shadow property for _memberType.
        /// </summary>
        [AstXNameBinding(@"MemberType", PropertyRole.Property, SchemaType.Attribute, false)]
        [Browsable(true)]
        [DisplayName(@"Member Type")]
        public CalculatedMemberType MemberType {
            get {
                return _memberType;
            }
            set {
                // MemberType is an enum, so its XML output depends only on the explicit flag,
                // never on a null check.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly) {
                    _countSetMemberType++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        _memberType = value;
                        return;
                    }
                    else if (_memberType != value) {
                        var oldValue = _memberType;
                        _memberType = value;
                        _isMemberTypeExplicitlySet = true;
                        VulcanOnPropertyChanged(@"MemberType", oldValue, _memberType);
                        if (PropertyChangeNotificationTarget != null) {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"MemberType"));
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Shadow property for _associatedCubeItemCache.
        /// </summary>
        [DisplayName(@"Associated Cube Item Cache")]
        [Browsable(true)]
        [AstXNameBinding(@"AssociatedCubeItemCache", PropertyRole.Reference, SchemaType.Attribute, false)]
        public CubeItemCache AssociatedCubeItemCache {
            get {
                return _associatedCubeItemCache;
            }
            set {
                // Follows the same reference pattern as DateIntelligenceHierarchy: unreference the
                // old item, store the new one, reference it, then notify.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly) {
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        _associatedCubeItemCache = value;
                        return;
                    }
                    else if (_associatedCubeItemCache != value) {
                        if (_associatedCubeItemCache != null) {
                            _associatedCubeItemCache.Unreference(this, "AssociatedCubeItemCache");
                        }
                        var oldValue = _associatedCubeItemCache;
                        _associatedCubeItemCache = value;
                        if (_associatedCubeItemCache != null) {
                            _associatedCubeItemCache.Reference(this, "AssociatedCubeItemCache");
                        }
                        VulcanOnPropertyChanged(@"AssociatedCubeItemCache", oldValue, _associatedCubeItemCache);
                        if (PropertyChangeNotificationTarget != null) {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(@"AssociatedCubeItemCache"));
                        }
                        
                    }
                }
            }
        }
        #endregion
        #region VulcanMergeableItem Methods
        /// <summary>
        /// Performs a deep copy from the specified frameworkItem if possible.
        /// </summary>
        /// <param name="frameworkItem">IFrameworkItem to copy from.</param>
        /// <param name="unboundReferences">The update context that is maintained across a depth first recursion of merges</param>
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) {
            // After the base copy, each property is assigned through its setter, so read-only
            // checks, events and explicit flags all apply. The two references are shared with the
            // source, not duplicated.
            base.CopyFrom(frameworkItem, unboundReferences);
            var sourceNamedDimensionSet = frameworkItem as NamedDimensionSet;
            if (sourceNamedDimensionSet != null) {
                //BoundProperty
                DimensionName = sourceNamedDimensionSet.DimensionName;
                //BoundProperty
                FullPath = sourceNamedDimensionSet.FullPath;
                //BoundProperty
                Formula = sourceNamedDimensionSet.Formula;
                //BoundProperty
                DateIntelligenceValue = sourceNamedDimensionSet.DateIntelligenceValue;
                //BoundProperty
                DateIntelligenceHierarchy = sourceNamedDimensionSet.DateIntelligenceHierarchy;
                //BoundProperty
                MemberType = sourceNamedDimensionSet.MemberType;
                //BoundProperty
                AssociatedCubeItemCache = sourceNamedDimensionSet.AssociatedCubeItemCache;
            }
        }
        /// <summary>
        /// Performs a recursive right preferred merge on two FrameworkItems.
        /// </summary>
        /// <param name="frameworkItem">The IFrameworkItem to merge with.</param>
        /// <param name="unboundReferences">The update context that is maintained across a depth first recursion of merges</param>
        /// <param name="mergeBoundXObjects">Indicates if bound XObjects should be merged with the right-preferring bool</param>
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) {
            // The source's pending unbound bindings are read before the base merge runs; they
            // decide below whether a null reference in the source may clear ours.
            HashSet<BindingItem> singletonMatches = unboundReferences[frameworkItem];       
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var sourceNamedDimensionSet = frameworkItem as NamedDimensionSet;
            if (sourceNamedDimensionSet != null) {
            
                // Before each scalar value is taken over, any existing XML attribute for it is
                // re-annotated to point at this item instead of its previous owner.
                if (BoundXObject.XObject as XElement != null) {
                    XName dimensionName = XName.Get("DimensionName");
                    if (BoundXObject.XObject as XElement != null) {
                        var attr = (BoundXObject.XObject as XElement).Attribute(dimensionName);
                        if (attr != null) {
                            attr.RemoveAnnotations(typeof(IFrameworkItem));
                            attr.AddAnnotation(this);
                        }
                    }
                }
                DimensionName = sourceNamedDimensionSet.DimensionName;
                
                if (BoundXObject.XObject as XElement != null) {
                    XName fullPath = XName.Get("FullPath");
                    if (BoundXObject.XObject as XElement != null) {
                        var attr = (BoundXObject.XObject as XElement).Attribute(fullPath);
                        if (attr != null) {
                            attr.RemoveAnnotations(typeof(IFrameworkItem));
                            attr.AddAnnotation(this);
                        }
                    }
                }
                FullPath = sourceNamedDimensionSet.FullPath;
                
                if (BoundXObject.XObject as XElement != null) {
                    XName formula = XName.Get("Formula");
                    if (BoundXObject.XObject as XElement != null) {
                        var attr = (BoundXObject.XObject as XElement).Attribute(formula);
                        if (attr != null) {
                            attr.RemoveAnnotations(typeof(IFrameworkItem));
                            attr.AddAnnotation(this);
                        }
                    }
                }
                Formula = sourceNamedDimensionSet.Formula;
                
                if (BoundXObject.XObject as XElement != null) {
                    XName dateIntelligenceValue = XName.Get("DateIntelligenceValue");
                    if (BoundXObject.XObject as XElement != null) {
                        var attr = (BoundXObject.XObject as XElement).Attribute(dateIntelligenceValue);
                        if (attr != null) {
                            attr.RemoveAnnotations(typeof(IFrameworkItem));
                            attr.AddAnnotation(this);
                        }
                    }
                }
                DateIntelligenceValue = sourceNamedDimensionSet.DateIntelligenceValue;
                
                // A null source reference clears ours only when no unbound binding for that
                // property is pending; a pending unresolved reference keeps the current value.
                if (sourceNamedDimensionSet.DateIntelligenceHierarchy == null) {
                    if (!singletonMatches.Any(item => item.BoundProperty.Name == "DateIntelligenceHierarchy")) DateIntelligenceHierarchy = null;
                }
                else DateIntelligenceHierarchy = sourceNamedDimensionSet.DateIntelligenceHierarchy;
                
                if (BoundXObject.XObject as XElement != null) {
                    XName memberType = XName.Get("MemberType");
                    if (BoundXObject.XObject as XElement != null) {
                        var attr = (BoundXObject.XObject as XElement).Attribute(memberType);
                        if (attr != null) {
                            attr.RemoveAnnotations(typeof(IFrameworkItem));
                            attr.AddAnnotation(this);
                        }
                    }
                }
                MemberType = sourceNamedDimensionSet.MemberType;
                
                // Applies the same rule as DateIntelligenceHierarchy: a null source value does not
                // wipe a reference that is still waiting to be bound.
                if (sourceNamedDimensionSet.AssociatedCubeItemCache == null) {
                    if (!singletonMatches.Any(item => item.BoundProperty.Name == "AssociatedCubeItemCache")) AssociatedCubeItemCache = null;
                }
                else AssociatedCubeItemCache = sourceNamedDimensionSet.AssociatedCubeItemCache;
            }
        }
        #endregion
        #region AST to XML Transform
        
        /// <summary>
        /// After the base handling, it writes only the attribute named by the action, using the
        /// same per-property emitters as EmitAllXml.
        /// </summary>
        public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager) {
            base.EmitXmlForAction(action, bimlFileManager);
        
            if (action.PropertyName == "DimensionName") {
                DimensionName_EmitSingletonXml();
            }
            if (action.PropertyName == "FullPath") {
                FullPath_EmitSingletonXml();
            }
            if (action.PropertyName == "Formula") {
                Formula_EmitSingletonXml();
            }
            if (action.PropertyName == "DateIntelligenceValue") {
                DateIntelligenceValue_EmitSingletonXml();
            }
            if (action.PropertyName == "DateIntelligenceHierarchy") {
                DateIntelligenceHierarchy_EmitSingletonXml();
            }
            if (action.PropertyName == "MemberType") {
                MemberType_EmitSingletonXml();
            }
            if (action.PropertyName == "AssociatedCubeItemCache") {
                AssociatedCubeItemCache_EmitSingletonXml();
            }
        }
        
        /// <summary>
        /// The index is passed only to the base method, since every property here is a single
        /// attribute, not a collection.
        /// </summary>
        public override void EmitXmlForProperty(string propertyName, int index) {
            base.EmitXmlForProperty(propertyName, index);
        
            if (propertyName == "DimensionName") {
                DimensionName_EmitSingletonXml();
            }
            if (propertyName == "FullPath") {
                FullPath_EmitSingletonXml();
            }
            if (propertyName == "Formula") {
                Formula_EmitSingletonXml();
            }
            if (propertyName == "DateIntelligenceValue") {
                DateIntelligenceValue_EmitSingletonXml();
            }
            if (propertyName == "DateIntelligenceHierarchy") {
                DateIntelligenceHierarchy_EmitSingletonXml();
            }
            if (propertyName == "MemberType") {
                MemberType_EmitSingletonXml();
            }
            if (propertyName == "AssociatedCubeItemCache") {
                AssociatedCubeItemCache_EmitSingletonXml();
            }
        }
        
        /// <summary>
        /// Rewrites all seven attributes after the base output; each emitter decides for itself
        /// whether to write, remove or leave its attribute.
        /// </summary>
        public override void EmitAllXml(BimlFileManager bimlFileManager) {
            base.EmitAllXml(bimlFileManager);
        
            DimensionName_EmitSingletonXml();
            FullPath_EmitSingletonXml();
            Formula_EmitSingletonXml();
            DateIntelligenceValue_EmitSingletonXml();
            DateIntelligenceHierarchy_EmitSingletonXml();
            MemberType_EmitSingletonXml();
            AssociatedCubeItemCache_EmitSingletonXml();
        }
        /// <summary>
        /// A null value removes the attribute. A non-null value is written only if it was set
        /// explicitly, so a value stored directly into the field, as some constructors do, leaves
        /// any existing attribute untouched.
        /// </summary>
        private void DimensionName_EmitSingletonXml() {
            XElement xobject = BoundXObject.XObject as XElement;
            if (xobject != null) {
                if (DimensionName == null) {
                    XAttribute eliminator = xobject.Attribute(XName.Get("DimensionName"));
                    if (eliminator != null) {
                        eliminator.Remove();
                    }
        
                    return;
                }
                XName name = XName.Get("DimensionName");
                if (_isDimensionNameExplicitlySet) {
                    xobject.SetAttributeValue(name, DimensionName == null ? string.Empty : DimensionName);
        
                    return;
                }
            }
        }
        /// <summary>
        /// Follows the same rules as DimensionName: null removes the attribute, and a value is
        /// written only after an explicit change.
        /// </summary>
        private void FullPath_EmitSingletonXml() {
            XElement xobject = BoundXObject.XObject as XElement;
            if (xobject != null) {
                if (FullPath == null) {
                    XAttribute eliminator = xobject.Attribute(XName.Get("FullPath"));
                    if (eliminator != null) {
                        eliminator.Remove();
                    }
        
                    return;
                }
                XName name = XName.Get("FullPath");
                if (_isFullPathExplicitlySet) {
                    xobject.SetAttributeValue(name, FullPath == null ? string.Empty : FullPath);
        
                    return;
                }
            }
        }
        /// <summary>
        /// Follows the same rules: null removes the attribute, and a value is written only after an
        /// explicit change.
        /// </summary>
        private void Formula_EmitSingletonXml() {
            XElement xobject = BoundXObject.XObject as XElement;
            if (xobject != null) {
                if (Formula == null) {
                    XAttribute eliminator = xobject.Attribute(XName.Get("Formula"));
                    if (eliminator != null) {
                        eliminator.Remove();
                    }
        
                    return;
                }
                XName name = XName.Get("Formula");
                if (_isFormulaExplicitlySet) {
                    xobject.SetAttributeValue(name, Formula == null ? string.Empty : Formula);
        
                    return;
                }
            }
        }
        /// <summary>
        /// Follows the same rules: null removes the attribute, and a value is written only after an
        /// explicit change.
        /// </summary>
        private void DateIntelligenceValue_EmitSingletonXml() {
            XElement xobject = BoundXObject.XObject as XElement;
            if (xobject != null) {
                if (DateIntelligenceValue == null) {
                    XAttribute eliminator = xobject.Attribute(XName.Get("DateIntelligenceValue"));
                    if (eliminator != null) {
                        eliminator.Remove();
                    }
        
                    return;
                }
                XName name = XName.Get("DateIntelligenceValue");
                if (_isDateIntelligenceValueExplicitlySet) {
                    xobject.SetAttributeValue(name, DateIntelligenceValue == null ? string.Empty : DateIntelligenceValue);
        
                    return;
                }
            }
        }
        /// <summary>
        /// A non-null reference is always written, as the least qualified name of the hierarchy
        /// relative to this item.
        /// </summary>
        private void DateIntelligenceHierarchy_EmitSingletonXml() {
            XElement xobject = BoundXObject.XObject as XElement;
            if (xobject != null) {
                if (DateIntelligenceHierarchy == null) {
                    XAttribute eliminator = xobject.Attribute(XName.Get("DateIntelligenceHierarchy"));
                    if (eliminator != null) {
                        eliminator.Remove();
                    }
        
                    return;
                }
                XName name = XName.Get("DateIntelligenceHierarchy");
                xobject.SetAttributeValue(name, DateIntelligenceHierarchy == null ? string.Empty : Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeastQualifiedName(DateIntelligenceHierarchy, this));
            }
        }
        /// <summary>
        /// MemberType is written as the enum member name, for example "NamedDimensionSet", and only
        /// after an explicit change; without one, no attribute is added or removed.
        /// </summary>
        private void MemberType_EmitSingletonXml() {
            XElement xobject = BoundXObject.XObject as XElement;
            if (xobject != null) {
                XName name = XName.Get("MemberType");
                if (_isMemberTypeExplicitlySet) {
                    xobject.SetAttributeValue(name, MemberType.ToString());
        
                    return;
                }
            }
        }
        /// <summary>
        /// Follows the same reference rule as DateIntelligenceHierarchy: null removes the
        /// attribute, and otherwise the least qualified name is written.
        /// </summary>
        private void AssociatedCubeItemCache_EmitSingletonXml() {
            XElement xobject = BoundXObject.XObject as XElement;
            if (xobject != null) {
                if (AssociatedCubeItemCache == null) {
                    XAttribute eliminator = xobject.Attribute(XName.Get("AssociatedCubeItemCache"));
                    if (eliminator != null) {
                        eliminator.Remove();
                    }
        
                    return;
                }
                XName name = XName.Get("AssociatedCubeItemCache");
                xobject.SetAttributeValue(name, AssociatedCubeItemCache == null ? string.Empty : Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeastQualifiedName(AssociatedCubeItemCache, this));
            }
        }
        #endregion
        #region Additional Validation
        
        /// <summary>
        /// An empty hook; every constructor calls it, so it is the place for per-instance setup.
        /// </summary>
        private void InitializeAstNode() {
        }
        
        /// <summary>
        /// Adds no checks of its own beyond those of the base class.
        /// </summary>
        public override void Validate(ValidationReporter validationReporter) {
            base.Validate(validationReporter);
        }
        #endregion
        #region DefinedAstNodes
        /// <summary>
        /// Returns all IFrameworkItems that are provided as output outside of the scope/stream of an IFrameworkItem. This is all children and the ReferencedItem.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes() {
            // The base nodes are copied into a fresh collection; this class defines no child nodes
            // of its own.
            VulcanCollection<IFrameworkItem> list = new VulcanCollection<IFrameworkItem>();
            list.AddRange(base.DefinedAstNodes());
            return list;
        }
        #endregion
        #region XName
        /// <summary>
        /// Pass on the base's XName argument. We are unable to determine the override at compile time 
        /// so this at least make this method accessible to other code.
        /// </summary>
        public override System.Xml.Linq.XName GetXObjectName() {
            return base.GetXObjectName();
        }
        #endregion
        #region Scope Boundaries
        /// <summary>
        /// Returns a list of all scope boundaries that are standing for this item.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries() {
            // The item has exactly one binding scope boundary, its own.
            return new List<IScopeBoundary>() { ScopeBoundary };
        }
        #endregion
        #region Duplicate Methods
        /// <summary>
        /// Public Duplicate method.
        /// </summary>
        /// <returns>A deep copy of this IFrameworkItem.</returns>
        public override IFrameworkItem Duplicate() {
            // Keeps the current parent; each overload funnels into the two-argument version with a
            // fresh mapping where none is given.
            return Duplicate(ParentItem);
        }
        /// <summary>
        /// Public Duplicate method with a source to destination mapping.
        /// </summary>
        /// <param name="duplicateMapping">Dictionary mapping all source to destination objects.</param>
        /// <returns>A deep copy of this IFrameworkItem.</returns>
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            return Duplicate(ParentItem, duplicateMapping);
        }
        /// <summary>
        /// Public Duplicate method.
        /// </summary>
        /// <param name="parentItem">The intended parent of the resulting duplicate.</param>
        /// <returns>A deep copy of this IFrameworkItem.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem) {
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        /// <summary>
        /// Public Duplicate method with a source to destination mapping.
        /// </summary>
        /// <param name="parentItem">The intended parent of the resulting duplicate.</param>
        /// <param name="duplicateMapping">Dictionary mapping all source to destination objects.</param>
        /// <returns>A deep copy of this IFrameworkItem.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The symbol table fills the mapping with a target for this item and its definitions;
            // the indexer below relies on that entry and throws KeyNotFoundException without it.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        /// <summary>
        /// Performs a deep copy from the current IFrameworkItem into the provided targetItem.
        /// </summary>
        /// <param name="targetItem">The target IFrameworkItem to recieve the deep copy duplicate values.</param>
        /// <param name="duplicateMapping">Dictionary mapping all source to destination objects.</param>
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The base copy runs before the type check, so a wrong target has already received the
            // base values when ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            if (targetItem == null || !typeof(NamedDimensionSet).IsAssignableFrom(targetItem.GetType())) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
            NamedDimensionSet cast = (NamedDimensionSet)targetItem;
            cast.DimensionName = DimensionName;
            cast.FullPath = FullPath;
            cast.Formula = Formula;
            cast.DateIntelligenceValue = DateIntelligenceValue;
            // A reference is remapped to its duplicate when the mapping holds one, kept as null
            // when null, and otherwise shared with the original.
            if (DateIntelligenceHierarchy == null) {
                cast.DateIntelligenceHierarchy = null;
            }
            else if (duplicateMapping.ContainsKey(DateIntelligenceHierarchy)) {
                cast.DateIntelligenceHierarchy = (HierarchyCache)duplicateMapping[DateIntelligenceHierarchy];
            }
            else {
                cast.DateIntelligenceHierarchy = DateIntelligenceHierarchy;
            }
            cast.MemberType = MemberType;
            if (AssociatedCubeItemCache == null) {
                cast.AssociatedCubeItemCache = null;
            }
            else if (duplicateMapping.ContainsKey(AssociatedCubeItemCache)) {
                cast.AssociatedCubeItemCache = (CubeItemCache)duplicateMapping[AssociatedCubeItemCache];
            }
            else {
                cast.AssociatedCubeItemCache = AssociatedCubeItemCache;
            }
        }
        /// <summary>
        /// Duplicates this item and sets the parent item.
        /// </summary>
        /// <param name="parentItem">The parent of the returned husk.</param>
        /// <returns>A husk with it's parent item as the one provided.</returns>
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // Creates an empty item under the given parent that carries over only the bound
            // property name; all other values are left for DuplicateInto to fill.
            return new NamedDimensionSet(parentItem) { BoundXObject = { PropertyName = BoundXObject.PropertyName } };
        }
        #endregion
    }
}
