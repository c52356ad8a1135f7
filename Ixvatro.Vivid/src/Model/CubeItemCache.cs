/*
 * Keeps one node of a cached cube item tree: properties that raise change notices, a Children
 * collection of subtypes, and two references (HiddenBy, Hiding) that record themselves in the
 * target's References. Each setter raises property-changed events. The engine later turns these
 * into EmitXmlForAction calls, which rewrite the matching attribute or child element of the node's
 * bound XML element. EmitAllXml writes everything at once. MergeFrom, CopyFrom and DuplicateInto
 * carry values over from another node and reconcile Children. The Name setter pushes scoped-name
 * changes to the symbol table and to descendants. The Cube Code region walks Children recursively
 * to find, hide, move and file items.
 */
using System.ComponentModel;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections;
using System.Xml.Schema;
using System.Xml;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Xml;
using System.Xml.Linq;
using Bids = Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Model{
    [AstSchemaTypeBindingAttribute(@"",@"http://schemas.ixvatro.com/VividCubeModel.xsd")]
	public partial class CubeItemCache
        : AstNode, IReferenceableItem
	{
		#region Class Member Variables
        /// <summary>
        /// Backing value of IsInOverlay. Like each plain property below, it is paired with two
        /// fields. One is an explicitly-set flag that the emit method checks before writing the
        /// attribute. The other is a counter raised on each setter call that passes the read-only
        /// check.
        /// </summary>
        private bool _isInOverlay;
        /// <summary>
        /// Turns true only when the setter really changes the value while change infrastructure is
        /// on. A load done under DisableAllChangedEventInfrastructure leaves it false, so
        /// IsInOverlay_EmitSingletonXml does not write the attribute for that value.
        /// </summary>
        private bool _isIsInOverlayExplicitlySet;
        /// <summary>
        /// Incremented on every setter call past the read-only check, including assignments of the
        /// value already held.
        /// </summary>
        private int _countSetIsInOverlay;
        private string _displayFolder;
        private bool _isDisplayFolderExplicitlySet;
        private int _countSetDisplayFolder;
        private FilterState _filterState;
        private bool _isFilterStateExplicitlySet;
        private int _countSetFilterState;
        private string _caption;
        private bool _isCaptionExplicitlySet;
        private int _countSetCaption;
        private string _name;
        private bool _isNameExplicitlySet;
        private int _countSetName;
        private string _nameInCube;
        private bool _isNameInCubeExplicitlySet;
        private int _countSetNameInCube;
        private int _positionInOverlay;
        private bool _isPositionInOverlayExplicitlySet;
        private int _countSetPositionInOverlay;
        /// <summary>
        /// These are referenced items, not children. Assigning them through the property records
        /// this node in the target's References. A later rename of the target then re-emits this
        /// node's HiddenByName or HidingName attribute.
        /// </summary>
        private CubeItemCache _hiddenBy;
        private CubeItemCache _hiding;
        /// <summary>
        /// Created in InitializeAstNode with this node as parent and as change target. Adds,
        /// removes and moves therefore come back through NotifyCollectionPropertyChanged under the
        /// property name Children.
        /// </summary>
        private Ixvatro.Utility.Collections.VulcanCollection<CubeItemCache> _children;
        private bool _isServerCalculated;
        private bool _isIsServerCalculatedExplicitlySet;
        private int _countSetIsServerCalculated;
        private bool _hidden;
        private bool _isHiddenExplicitlySet;
        private int _countSetHidden;
        private string _nonUniqueName;
        private bool _isNonUniqueNameExplicitlySet;
        private int _countSetNonUniqueName;
        private string _description;
        private bool _isDescriptionExplicitlySet;
        private int _countSetDescription;
        /// <summary>
        /// Mirror of References.Count, kept in step by Reference and both Unreference overloads.
        /// </summary>
        private int _referenceCount;
        /// <summary>
        /// Read and written by ScopedNamePrefix. Its setter builds a path from this value before
        /// and after a change to decide whether descendants are notified.
        /// </summary>
        protected System.String ScopedNamePrefixBackingStore;
		#endregion

		#region Class Event Variables
        /// <summary>
        /// Listeners created by AddScopedNameChangedEventListener, kept so that
        /// RemoveScopedNameChangedEventListener can find the exact instance to detach. It stays
        /// null until the first registration.
        /// </summary>
        private System.Collections.Generic.List<Ixvatro.Utility.EventListener.WeakEventListener<IReferenceableItem,Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs>> _scopedNameChangedListeners;
        /// <summary>
        /// Delegate storage behind the explicit ScopedNameChanged, NameChanging and NameChanged
        /// accessors. Each raiser checks it for null before invoking.
        /// </summary>
        private System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> _scopedNameChanged;
        private System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> _nameChanging;
        private System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> _nameChanged;
		#endregion

		#region Class Properties
		[DisplayNameAttribute("Is In Overlay")]
		[BrowsableAttribute(true)]
		[AstXNameBindingAttribute("IsInOverlay", PropertyRole.Singleton, SchemaType.Attribute)]
		public bool IsInOverlay
        {
			get
            {
                return _isInOverlay;
            }
			
			// Pattern shared by the plain setters. A read-only node ignores the assignment unless
			// OverrideReadOnlyFrameworkItems is on. With DisableAllChangedEventInfrastructure the
			// field is stored silently. Otherwise only a real change stores the value, marks it
			// explicit, raises VulcanOnPropertyChanged and then tells
			// PropertyChangeNotificationTarget. Assigning the current value neither notifies nor
			// marks the property explicit.
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetIsInOverlay++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _isInOverlay = value;
                    return;
                }
                // Example: setting true when the field is already true bumps the counter but skips
                // this block. If the property was never set explicitly, the attribute stays
                // unwritten.
                if (_isInOverlay != value)
                {
                    bool oldValue = _isInOverlay;
                    // Assign property before triggering other functions in case any of them reference the property
                    _isInOverlay = value;

                    // Mark as explicitly set
                    _isIsInOverlayExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("IsInOverlay", oldValue, _isInOverlay);

                    // Null when nothing has registered as the target; then only local listeners
                    // hear of the change.
                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsInOverlay"));
                    }
                }
            }
        }
		
		/// <summary>
		/// May hold several folder paths separated by ';', each a backslash-separated path;
		/// AddItemToDisplayFolders splits it that way. A null value removes the attribute when
		/// emitted.
		/// </summary>
		[AstXNameBindingAttribute("DisplayFolder", PropertyRole.Singleton, SchemaType.Attribute)]
		[BrowsableAttribute(true)]
		[DisplayNameAttribute("Display Folder")]
		public string DisplayFolder
        {
			get
            {
                return _displayFolder;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetDisplayFolder++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _displayFolder = value;
                    return;
                }
                // String != compares by value, so assigning an equal string raises nothing and
                // leaves the explicit flag as it was.
                if (_displayFolder != value)
                {
                    string oldValue = _displayFolder;
                    // Assign property before triggering other functions in case any of them reference the property
                    _displayFolder = value;

                    // Mark as explicitly set
                    _isDisplayFolderExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("DisplayFolder", oldValue, _displayFolder);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DisplayFolder"));
                    }
                }
            }
        }
		
		/// <summary>
		/// Written as the enum member's name by FilterState_EmitSingletonXml. Only the
		/// parameterless constructor assigns Viewable.
		/// </summary>
		[AstXNameBindingAttribute("FilterState", PropertyRole.Singleton, SchemaType.Attribute)]
		[BrowsableAttribute(true)]
		[DisplayNameAttribute("Filter State")]
		public Bids.FilterState FilterState
        {
			get
            {
                return _filterState;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetFilterState++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _filterState = value;
                    return;
                }
                if (_filterState != value)
                {
                    Bids.FilterState oldValue = _filterState;
                    // Assign property before triggering other functions in case any of them reference the property
                    _filterState = value;

                    // Mark as explicitly set
                    _isFilterStateExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("FilterState", oldValue, _filterState);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("FilterState"));
                    }
                }
            }
        }
		
		/// <summary>
		/// ToString returns this when it has text, so it is the label shown wherever the node is
		/// turned into a string.
		/// </summary>
		[DisplayNameAttribute("Caption")]
		[BrowsableAttribute(true)]
		[AstXNameBindingAttribute("Caption", PropertyRole.Singleton, SchemaType.Attribute)]
		public string Caption
        {
			get
            {
                return _caption;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetCaption++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _caption = value;
                    return;
                }
                if (_caption != value)
                {
                    string oldValue = _caption;
                    // Assign property before triggering other functions in case any of them reference the property
                    _caption = value;

                    // Mark as explicitly set
                    _isCaptionExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("Caption", oldValue, _caption);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Caption"));
                    }
                }
            }
        }
		
		/// <summary>
		/// Name is also ScopedName. It is the identity used by Equals, FindItem, the
		/// constructed-hierarchy dictionary and the hidden-item lists, so renaming changes how the
		/// node is matched across trees.
		/// </summary>
		[BrowsableAttribute(true)]
		[AstXNameBindingAttribute("Name", PropertyRole.Singleton, SchemaType.Attribute)]
		[DisplayNameAttribute("Name")]
		public string Name
        {
			get
            {
                return _name;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetName++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _name = value;
                    return;
                }
                // The rename path differs from the other setters. The old scoped name is captured
                // and NameChanging fires before the field changes. ScopedNameChanged, notification
                // of descendants and NameChanged follow, in that order.
                if (_name != value)
                {
                    string oldValue = _name;
                    // Assign property before triggering other functions in case any of them reference the property
                    string scopedName = this.ScopedName;
                    // NameChanging handlers still read the old Name on this node; the new one
                    // arrives only in the event arguments.
                    OnNameChanging(oldValue, value);

                    _name = value;

                    // Mark as explicitly set
                    _isNameExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("Name", oldValue, _name);
                    // ScopedName returns Name, so the old and new scoped names here are simply the
                    // old and new names.
                    OnScopedNameChanged(scopedName, this.ScopedName);
                    // Only a node that is itself a scope boundary pushes the rename down; each
                    // referenceable descendant appends its own Name. Example: renaming boundary
                    // Sales to Revenue makes a descendant named Amount report Sales.Amount
                    // changing to Revenue.Amount.
                    if (this is IScopeBoundary)
                    {
                        foreach (IFrameworkItem item in this.AllDefinedSuccessors())
                        {
                            IReferenceableItem refItem = item as IReferenceableItem;
                            if (refItem != null)
                            {
                                refItem.NotifyScopeBoundaryScopedNameChanged(scopedName, 
                                    this.ScopedName);
                            }
                        }
                    }
                    // Fires after scoped-name handling, so NameChanged handlers find the symbol
                    // table already told of the rename.
                    OnNameChanged(oldValue, _name);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Name"));
                    }
                }
            }
        }
		
		/// <summary>
		/// Stored and emitted on its own. Nothing in this class derives it from Name or the other
		/// way round.
		/// </summary>
		[AstXNameBindingAttribute("NameInCube", PropertyRole.Singleton, SchemaType.Attribute)]
		[DisplayNameAttribute("Name In Cube")]
		[BrowsableAttribute(true)]
		public string NameInCube
        {
			get
            {
                return _nameInCube;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetNameInCube++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _nameInCube = value;
                    return;
                }
                if (_nameInCube != value)
                {
                    string oldValue = _nameInCube;
                    // Assign property before triggering other functions in case any of them reference the property
                    _nameInCube = value;

                    // Mark as explicitly set
                    _isNameInCubeExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("NameInCube", oldValue, _nameInCube);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("NameInCube"));
                    }
                }
            }
        }
		
		/// <summary>
		/// Emitted with the invariant culture, so the attribute text does not depend on the
		/// machine's number format.
		/// </summary>
		[BrowsableAttribute(true)]
		[DisplayNameAttribute("Position In Overlay")]
		[AstXNameBindingAttribute("PositionInOverlay", PropertyRole.Singleton, SchemaType.Attribute)]
		public int PositionInOverlay
        {
			get
            {
                return _positionInOverlay;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetPositionInOverlay++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _positionInOverlay = value;
                    return;
                }
                if (_positionInOverlay != value)
                {
                    int oldValue = _positionInOverlay;
                    // Assign property before triggering other functions in case any of them reference the property
                    _positionInOverlay = value;

                    // Mark as explicitly set
                    _isPositionInOverlayExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("PositionInOverlay", oldValue, _positionInOverlay);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("PositionInOverlay"));
                    }
                }
            }
        }
		
		/// <summary>
		/// Reference property, emitted as the attribute HiddenByName holding the least qualified
		/// name of the target. It has no explicit flag or set counter, so a non-null value is
		/// written on every emit.
		/// </summary>
		[BrowsableAttribute(true)]
		[DisplayNameAttribute("Hidden By")]
		[AstXNameBindingAttribute("HiddenByName", PropertyRole.Reference, SchemaType.Attribute)]
		public CubeItemCache HiddenBy
        {
			get
            {
                return _hiddenBy;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                // Silent path: the field changes, but neither the old nor the new target's
                // References is updated. Their ReferenceCount and rename re-emission therefore do
                // not see this link.
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _hiddenBy = value;
                    return;
                }
                if (_hiddenBy != value)
                {
                    // The old target is told first, keyed on this node and the property name
                    // HiddenBy. The new target then records the same pair, so each target's
                    // References lists exactly the current referrers.
                    if (_hiddenBy != null)
                    {
                        _hiddenBy.Unreference(this, "HiddenBy");
                    }

                    CubeItemCache oldValue = _hiddenBy;
                    // Assign property before triggering other functions in case any of them reference the property
                    _hiddenBy = value;

                    if (_hiddenBy != null)
                    {
                        _hiddenBy.Reference(this, "HiddenBy");
                    }

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("HiddenBy", oldValue, _hiddenBy);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("HiddenBy"));
                    }
                }
            }
        }
		/// <summary>
		/// Same pattern as HiddenBy. It is emitted as HidingName and recorded under the property
		/// name Hiding in the target's References.
		/// </summary>
		[BrowsableAttribute(true)]
		[AstXNameBindingAttribute("HidingName", PropertyRole.Reference, SchemaType.Attribute)]
		[DisplayNameAttribute("Hiding")]
		public CubeItemCache Hiding
        {
			get
            {
                return _hiding;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _hiding = value;
                    return;
                }
                if (_hiding != value)
                {
                    if (_hiding != null)
                    {
                        _hiding.Unreference(this, "Hiding");
                    }

                    CubeItemCache oldValue = _hiding;
                    // Assign property before triggering other functions in case any of them reference the property
                    _hiding = value;

                    if (_hiding != null)
                    {
                        _hiding.Reference(this, "Hiding");
                    }

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("Hiding", oldValue, _hiding);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Hiding"));
                    }
                }
            }
        }
		
		/// <summary>
		/// Each child is written as an element named for its runtime type, inside a Children
		/// wrapper element in the cube model namespace (see Children_EmitCollectionAddXml and
		/// GetXObjectName). There is no setter: the collection instance lives as long as the node
		/// and is changed only by Add, Insert and RemoveAt.
		/// </summary>
		[AstXNameBindingAttribute("MeasureGroupCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.MeasureGroupCache))]
		[AstXNameBindingAttribute("KpiMeasureGroupCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.KpiMeasureGroupCache))]
		[AstXNameBindingAttribute("DisplayFolderCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.DisplayFolderCache))]
		[AstXNameBindingAttribute("KpiCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.KpiCache))]
		[AstXNameBindingAttribute("Calculation", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.Calculation))]
		[AstXNameBindingAttribute("ConstructedHierarchyCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.ConstructedHierarchyCache))]
		[AstXNameBindingAttribute("VirtualDimensionCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.VirtualDimensionCache))]
		[AstXNameBindingAttribute("KpiElementCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.KpiElementCache))]
		[BrowsableAttribute(true)]
		[DisplayNameAttribute("Children")]
		[AstXNameBindingAttribute("CubeItemCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.CubeItemCache))]
		[AstXNameBindingAttribute("DimensionItemCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.DimensionItemCache))]
		[AstXNameBindingAttribute("DimensionCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.DimensionCache))]
		[AstXNameBindingAttribute("AttributeCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.AttributeCache))]
		[AstXNameBindingAttribute("HierarchyCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.HierarchyCache))]
		[AstXNameBindingAttribute("SigmaCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.SigmaCache))]
		[AstXNameBindingAttribute("NamedDimensionSet", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.NamedDimensionSet))]
		[AstXNameBindingAttribute("LevelCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.LevelCache))]
		[AstXNameBindingAttribute("LevelMemberCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.LevelMemberCache))]
		[AstXNameBindingAttribute("MeasureCache", PropertyRole.Singleton, SchemaType.Element, true, SubtypeOverride=typeof(Bids.MeasureCache))]
		public Ixvatro.Utility.Collections.VulcanCollection<CubeItemCache > Children
        {
			get
            {
                return _children;
            }
        }
		
		/// <summary>
		/// Booleans are emitted in lower case, as true or false.
		/// </summary>
		[AstXNameBindingAttribute("IsServerCalculated", PropertyRole.Singleton, SchemaType.Attribute)]
		[BrowsableAttribute(true)]
		[DisplayNameAttribute("Is Server Calculated")]
		public bool IsServerCalculated
        {
			get
            {
                return _isServerCalculated;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetIsServerCalculated++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _isServerCalculated = value;
                    return;
                }
                if (_isServerCalculated != value)
                {
                    bool oldValue = _isServerCalculated;
                    // Assign property before triggering other functions in case any of them reference the property
                    _isServerCalculated = value;

                    // Mark as explicitly set
                    _isIsServerCalculatedExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("IsServerCalculated", oldValue, _isServerCalculated);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsServerCalculated"));
                    }
                }
            }
        }
		
		/// <summary>
		/// Collected by GetHiddenItems and reapplied by MakeItemsHidden, matched on Name and exact
		/// type.
		/// </summary>
		[DisplayNameAttribute("Hidden")]
		[AstXNameBindingAttribute("Hidden", PropertyRole.Singleton, SchemaType.Attribute)]
		[BrowsableAttribute(true)]
		public bool Hidden
        {
			get
            {
                return _hidden;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetHidden++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _hidden = value;
                    return;
                }
                if (_hidden != value)
                {
                    bool oldValue = _hidden;
                    // Assign property before triggering other functions in case any of them reference the property
                    _hidden = value;

                    // Mark as explicitly set
                    _isHiddenExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("Hidden", oldValue, _hidden);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Hidden"));
                    }
                }
            }
        }
		
		/// <summary>
		/// AddCalculationNamedSetToFullPath matches path segments against this value on children,
		/// not against Name.
		/// </summary>
		[BrowsableAttribute(true)]
		[DisplayNameAttribute("Non Unique Name")]
		[AstXNameBindingAttribute("NonUniqueName", PropertyRole.Singleton, SchemaType.Attribute)]
		public string NonUniqueName
        {
			get
            {
                return _nonUniqueName;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetNonUniqueName++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _nonUniqueName = value;
                    return;
                }
                if (_nonUniqueName != value)
                {
                    string oldValue = _nonUniqueName;
                    // Assign property before triggering other functions in case any of them reference the property
                    _nonUniqueName = value;

                    // Mark as explicitly set
                    _isNonUniqueNameExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("NonUniqueName", oldValue, _nonUniqueName);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("NonUniqueName"));
                    }
                }
            }
        }
		
		[DisplayNameAttribute("Description")]
		[BrowsableAttribute(true)]
		[AstXNameBindingAttribute("Description", PropertyRole.Singleton, SchemaType.Attribute)]
		public string Description
        {
			get
            {
                return _description;
            }
			
			set
            {
                if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }
                this._countSetDescription++;
                if (Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    _description = value;
                    return;
                }
                if (_description != value)
                {
                    string oldValue = _description;
                    // Assign property before triggering other functions in case any of them reference the property
                    _description = value;

                    // Mark as explicitly set
                    _isDescriptionExplicitlySet = true;

                    // Invoke property changed functions
                    VulcanOnPropertyChanged("Description", oldValue, _description);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        // Invoke property changed functions on the notification target
                        PropertyChangeNotificationTarget
                            .NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Description"));
                    }
                }
            }
        }
		#endregion

		#region Collection CollectionChanged Handlers
		/// <summary>
		/// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
		/// of the class may implement them, and without one the calls do nothing.
		/// </summary>
		partial void _children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

		/// <summary>
		/// Sends change notices from the Children collection to _children_CollectionChanged. The
		/// base class then handles the notice for every property name, Children included.
		/// </summary>
		public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			switch (propertyName)
			{
				case "Children":
					_children_CollectionChanged(sender, e);
                    break;
				default:
					break;
			}
			base.NotifyCollectionPropertyChanged(sender, propertyName, e);
		}
		#endregion

		#region Class Methods
		/// <summary>
		/// Copies base state, then assigns each property through its setter. Change notices,
		/// explicit flags and reference recording therefore run as they would for a user edit. When
		/// the source is not a CubeItemCache, only the base copy happens.
		/// </summary>
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
		{
			base.CopyFrom(frameworkItem, unboundReferences);
			Bids.CubeItemCache source = frameworkItem as Bids.CubeItemCache;
			if (source != null)
			{
				IsInOverlay = source.IsInOverlay;
				DisplayFolder = source.DisplayFolder;
				this.FilterState = source.FilterState;
				Caption = source.Caption;
				Name = source.Name;
				NameInCube = source.NameInCube;
				PositionInOverlay = source.PositionInOverlay;
				HiddenBy = source.HiddenBy;
				Hiding = source.Hiding;
				// The source's own child instances are re-parented and added; no copies are made,
				// so the same objects now sit in this node's Children.
				foreach (CubeItemCache item in source.Children)
				{
					item.ParentItem = this;
					Children.Add(item);
				}
				IsServerCalculated = source.IsServerCalculated;
				Hidden = source.Hidden;
				NonUniqueName = source.NonUniqueName;
				Description = source.Description;
			}
		}
		
		/// <summary>
		/// Brings this node in line with frameworkItem while keeping this instance and its bound
		/// XML. Before each attribute-backed property is assigned, the existing attribute is
		/// re-annotated with this node so it maps back to its current owner. The assignment then
		/// goes through the setter, which notifies only on a real change.
		/// </summary>
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// Binding items still pending for the source, read before base.MergeFrom. Below, they
			// tell an unresolved reference apart from one that is truly empty. The indexer must
			// yield a set for this source, because Any is called on it whenever HiddenBy or Hiding
			// is null.
			System.Collections.Generic.HashSet<BindingItem> boundItems = unboundReferences[frameworkItem];
			
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			Bids.CubeItemCache source = frameworkItem as Bids.CubeItemCache;
			if (source != null)
			{
				// Null when the node has no bound element. Then the annotation steps are skipped
				// and only the property values are merged.
				System.Xml.Linq.XElement element = BoundXObject.XObject as System.Xml.Linq.XElement;
				System.Xml.Linq.XName attributeName = System.Xml.Linq.XName.Get("IsInOverlay");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						// One IFrameworkItem annotation is kept per attribute: the previous
						// owner's is removed before this node is added.
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				IsInOverlay = source.IsInOverlay;
				attributeName = System.Xml.Linq.XName.Get("DisplayFolder");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				DisplayFolder = source.DisplayFolder;
				attributeName = System.Xml.Linq.XName.Get("FilterState");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				this.FilterState = source.FilterState;
				attributeName = System.Xml.Linq.XName.Get("Caption");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				Caption = source.Caption;
				attributeName = System.Xml.Linq.XName.Get("Name");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				Name = source.Name;
				attributeName = System.Xml.Linq.XName.Get("NameInCube");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				NameInCube = source.NameInCube;
				attributeName = System.Xml.Linq.XName.Get("PositionInOverlay");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				PositionInOverlay = source.PositionInOverlay;

                // A null source reference is copied only when no pending binding names HiddenBy.
                // Example: markup gives HiddenByName but its target is not yet resolved, so the
                // source holds null while boundItems holds a HiddenBy entry. The current value is
                // then left alone.
                if (source.HiddenBy == null)
                    {
                        bool hiddenByPopulated = boundItems.Any(item => item.BoundProperty.Name == "HiddenBy");
                        // If not all translated in binding and not bound, set it.  Keeps optional properties from being set to null.
                        if (!hiddenByPopulated)
                        {
                            HiddenBy = null;
					}
                    }
				else
					{
                    HiddenBy = source.HiddenBy;

				}

                // Same rule as HiddenBy: null is copied only when no pending binding names Hiding.
                if (source.Hiding == null)
                    {
                        bool hidingPopulated = boundItems.Any(item => item.BoundProperty.Name == "Hiding");
                        // If not all translated in binding and not bound, set it.  Keeps optional properties from being set to null.
                        if (!hidingPopulated)
                        {
                            Hiding = null;
					}
                    }
				else
					{
                    Hiding = source.Hiding;

				}
				
				// Children are reconciled at their declared position among the properties, before
				// IsServerCalculated and the remaining attributes.
				Children_MergeCollectionProperty(source.Children, unboundReferences, mergeBoundXObjects);
				attributeName = System.Xml.Linq.XName.Get("IsServerCalculated");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				IsServerCalculated = source.IsServerCalculated;
				attributeName = System.Xml.Linq.XName.Get("Hidden");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				Hidden = source.Hidden;
				attributeName = System.Xml.Linq.XName.Get("NonUniqueName");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				NonUniqueName = source.NonUniqueName;
				attributeName = System.Xml.Linq.XName.Get("Description");
				
				// Force update of Xml Attribute with IFrameworkItem Annotation
				if (element != null)
				{
	                System.Xml.Linq.XAttribute xAttr = element.Attribute(attributeName);
					if (xAttr != null)
					{
						xAttr.RemoveAnnotations(typeof(IFrameworkItem));
						xAttr.AddAnnotation(this);
					}
	            }

				Description = source.Description;
			}
		}
		
		/// <summary>
		/// Aligns Children with sourceList by position, using name mismatches to decide where to
		/// insert or delete. diff counts items still to insert (positive) or remove (negative).
		/// Once diff is zero, the remaining items merge purely by position. Example: source A,B,C
		/// against children A,C gives diff 1. At i=1, B and C differ, so a new instance of B's type
		/// is inserted and merged, diff drops to 0, and C merges at i=2.
		/// </summary>
		private void Children_MergeCollectionProperty(Ixvatro.Utility.Collections.VulcanCollection<CubeItemCache > sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
		{
			// When asked, the engine first pairs up the bound XML objects of the two collections.
			if (mergeBoundXObjects)
			{
				Ixvatro.Flow.FlowFramework.Engine.Utility.MergeBoundXObjects(sourceList, Children);
			}
			
			int sourceCount = sourceList.Count;
			// Always null here, so new children are created without a file of their own.
			Ixvatro.Flow.FlowFramework.BimlFile bimlFile = null;
			int diff = sourceCount - Children.Count;
			int i = 0;
			foreach (CubeItemCache item in sourceList)
			{
				if (diff != 0)
				{
					if (i >= Children.Count || Children[i].Name != item.Name)
					{
						if (diff > 0)
						{
							Children.Insert(i, (CubeItemCache) Ixvatro.Flow.FlowFramework.Engine.Utility.CreateFrameworkItemInstance(this, bimlFile, item.GetType(), ForceDisableIncrementalChangeTracking));
							diff--;
						}
						else 
						{
							// Deletes entries at i until the name matches or the surplus runs out.
							// Example: source A,C against children A,B,C gives diff -1. At i=1, B
							// is removed and C moves into place.
							while (diff < 0 && (i >= Children.Count || Children[i].Name != item.Name))
							{
								Children.RemoveAt(i);
								diff++;
							}
						}
					}
				}
				// A child of the same type is merged in place and keeps its identity and XML
				// binding.
				if (Children[i].GetType() == item.GetType())
				{
					Children[i].MergeFrom(item, unboundReferences, mergeBoundXObjects);
				}
				else
				{
					// A type change swaps in a fresh instance of the source's type, since merging
					// cannot change an object's type. The old child's references are taken first.
					var oldChild = Children[i];
					var refs = new System.Collections.Generic.List<FrameworkItemReference>(oldChild.References);
					Children.RemoveAt(i);
					Children.Insert(i, (CubeItemCache) Ixvatro.Flow.FlowFramework.Engine.Utility.CreateFrameworkItemInstance(this, bimlFile, item.GetType(), ForceDisableIncrementalChangeTracking));
					Children[i].MergeFrom(item, unboundReferences, mergeBoundXObjects);
					// When the name is unchanged, the references of the old child are redirected
					// to the new child.
					if (oldChild.Name == item.Name)
					{
						foreach (FrameworkItemReference reference in refs)
						{
							reference.RedirectReference(Children[i]);
						}
					}
				}
				i++;
			}
			// Trailing surplus. Example: source A against children A,B leaves diff -1 with i at 1,
			// so B is removed here.
			while (diff < 0)
			{
				Children.RemoveAt(i);
				diff++;
			}
		}

		#endregion

		#region Class Emitter Methods
		/// <summary>
		/// Runs the base handler, then the emitter for the property named in the recorded action.
		/// </summary>
		public override void EmitXmlForAction(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action, Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager)
		{
			base.EmitXmlForAction(action, bimlFileManager);
			// A scoped-name change makes every item that references this node re-emit its
			// referencing property. Attributes such as another node's HiddenByName thus pick up
			// the new name.
			if (action.PropertyName == "ScopedName" && References != null)
			{
				foreach (var reference in References)
				{
					reference.ReferencingItem.EmitXmlForProperty(reference.PropertyName, reference.CollectionIndex);
				}
			}
			if (action.PropertyName == "IsInOverlay")
			{
				IsInOverlay_EmitSingletonXml();
			}
			if (action.PropertyName == "DisplayFolder")
			{
				DisplayFolder_EmitSingletonXml();
			}
			if (action.PropertyName == "FilterState")
			{
				FilterState_EmitSingletonXml();
			}
			if (action.PropertyName == "Caption")
			{
				Caption_EmitSingletonXml();
			}
			if (action.PropertyName == "Name")
			{
				Name_EmitSingletonXml();
			}
			if (action.PropertyName == "NameInCube")
			{
				NameInCube_EmitSingletonXml();
			}
			if (action.PropertyName == "PositionInOverlay")
			{
				PositionInOverlay_EmitSingletonXml();
			}
			if (action.PropertyName == "HiddenBy")
			{
				HiddenBy_EmitSingletonXml();
			}
			if (action.PropertyName == "Hiding")
			{
				Hiding_EmitSingletonXml();
			}
			if (action.PropertyName == "Children")
			{
				// Only Children actions carry collection details, so the cast to
				// AstEngineCollectionAction happens for this property alone.
				Children_EmitCollectionXml((Ixvatro.Flow.FlowFramework.Engine.Actions.AstEngineCollectionAction)action, bimlFileManager);
			}
			if (action.PropertyName == "IsServerCalculated")
			{
				IsServerCalculated_EmitSingletonXml();
			}
			if (action.PropertyName == "Hidden")
			{
				Hidden_EmitSingletonXml();
			}
			if (action.PropertyName == "NonUniqueName")
			{
				NonUniqueName_EmitSingletonXml();
			}
			if (action.PropertyName == "Description")
			{
				Description_EmitSingletonXml();
			}
		}
		
		/// <summary>
		/// Re-emits one property on request, for example when a referenced item is renamed. For
		/// Children, index selects the single child element to rebuild through the replace path.
		/// </summary>
		public override void EmitXmlForProperty(string propertyName, int index)
		{
			base.EmitXmlForProperty(propertyName, index);
			if (propertyName == "IsInOverlay")
			{
				IsInOverlay_EmitSingletonXml();
			}
			if (propertyName == "DisplayFolder")
			{
				DisplayFolder_EmitSingletonXml();
			}
			if (propertyName == "FilterState")
			{
				FilterState_EmitSingletonXml();
			}
			if (propertyName == "Caption")
			{
				Caption_EmitSingletonXml();
			}
			if (propertyName == "Name")
			{
				Name_EmitSingletonXml();
			}
			if (propertyName == "NameInCube")
			{
				NameInCube_EmitSingletonXml();
			}
			if (propertyName == "PositionInOverlay")
			{
				PositionInOverlay_EmitSingletonXml();
			}
			if (propertyName == "HiddenBy")
			{
				HiddenBy_EmitSingletonXml();
			}
			if (propertyName == "Hiding")
			{
				Hiding_EmitSingletonXml();
			}
			if (propertyName == "Children")
			{
				Children_EmitCollectionReplaceXml(index);
			}
			if (propertyName == "IsServerCalculated")
			{
				IsServerCalculated_EmitSingletonXml();
			}
			if (propertyName == "Hidden")
			{
				Hidden_EmitSingletonXml();
			}
			if (propertyName == "NonUniqueName")
			{
				NonUniqueName_EmitSingletonXml();
			}
			if (propertyName == "Description")
			{
				Description_EmitSingletonXml();
			}
		}

		/// <summary>
		/// Writes the whole state of this node and its subtree. First come the attributes up to
		/// Hiding, then the Children wrapper rebuilt from scratch with every child element. Each
		/// child then writes its own content, and the remaining attributes come last.
		/// </summary>
		public override void EmitAllXml(Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager)
		{
			base.EmitAllXml(bimlFileManager);
			IsInOverlay_EmitSingletonXml();
			DisplayFolder_EmitSingletonXml();
			FilterState_EmitSingletonXml();
			Caption_EmitSingletonXml();
			Name_EmitSingletonXml();
			NameInCube_EmitSingletonXml();
			PositionInOverlay_EmitSingletonXml();
			HiddenBy_EmitSingletonXml();
			Hiding_EmitSingletonXml();
			// buildFromScratch empties an existing wrapper before the children are added back, so
			// repeated calls do not duplicate elements.
			Children_EmitCollectionAddWithWrapperXml(0, Children.Count, bimlFileManager, buildFromScratch: true);
			foreach ( var child in Children)
			{
				child.EmitAllXml(bimlFileManager);
			}
			IsServerCalculated_EmitSingletonXml();
			Hidden_EmitSingletonXml();
			NonUniqueName_EmitSingletonXml();
			Description_EmitSingletonXml();
		}

		/// <summary>
		/// Every singleton emitter acts only when the node is bound to an element. An unbound node,
		/// or one bound to a non-element XObject, is left as it is.
		/// </summary>
		private void IsInOverlay_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
                XName attributeName = XName.Get("IsInOverlay");
                // A value never changed through the setter leaves the markup as it is: the
                // attribute keeps its text or stays absent.
                if (_isIsInOverlayExplicitlySet)
                {
			// Example: bool.ToString gives True, which is lowered so the attribute reads true.
			xElement.SetAttributeValue(attributeName, IsInOverlay.ToString().ToLowerInvariant());
		}
            }
		}
		
		private void DisplayFolder_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
				// Null removes the attribute even when the property was set explicitly. A non-null
				// value is written only when it is explicit.
				if (DisplayFolder == null)
				{
	                System.Xml.Linq.XAttribute xAttr = xElement.Attribute(XName.Get("DisplayFolder"));
					if (xAttr != null)
					{
						xAttr.Remove();
	            }
			}
				else
				{
                XName attributeName = XName.Get("DisplayFolder");
                if (_isDisplayFolderExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, (DisplayFolder == null ? String.Empty : DisplayFolder.ToString()));
		}
            }
		}
            }
		
		private void FilterState_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
                XName attributeName = XName.Get("FilterState");
                if (_isFilterStateExplicitlySet)
                {
			// The enum is written by member name.
			xElement.SetAttributeValue(attributeName, (FilterState).ToString());
		}
            }
		}
		
		private void Caption_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
				if (Caption == null)
				{
	                System.Xml.Linq.XAttribute xAttr = xElement.Attribute(XName.Get("Caption"));
					if (xAttr != null)
					{
						xAttr.Remove();
	            }
			}
				else
				{
                XName attributeName = XName.Get("Caption");
                if (_isCaptionExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, (Caption == null ? String.Empty : Caption.ToString()));
		}
            }
		}
            }
		
		private void Name_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
				if (Name == null)
				{
	                System.Xml.Linq.XAttribute xAttr = xElement.Attribute(XName.Get("Name"));
					if (xAttr != null)
					{
						xAttr.Remove();
	            }
			}
				else
				{
                XName attributeName = XName.Get("Name");
                if (_isNameExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, (Name == null ? String.Empty : Name.ToString()));
		}
            }
		}
            }
		
		private void NameInCube_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
				if (NameInCube == null)
				{
	                System.Xml.Linq.XAttribute xAttr = xElement.Attribute(XName.Get("NameInCube"));
					if (xAttr != null)
					{
						xAttr.Remove();
	            }
			}
				else
				{
                XName attributeName = XName.Get("NameInCube");
                if (_isNameInCubeExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, (NameInCube == null ? String.Empty : NameInCube.ToString()));
		}
            }
		}
            }
		
		private void PositionInOverlay_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
                XName attributeName = XName.Get("PositionInOverlay");
                if (_isPositionInOverlayExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, PositionInOverlay.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
            }
		}
		
		private void HiddenBy_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
				// A null reference deletes HiddenByName. A non-null one is written every time,
				// using the shortest name that XmlEmitter finds for the target as seen from this
				// node.
				if (HiddenBy == null)
				{
	                System.Xml.Linq.XAttribute xAttr = xElement.Attribute(XName.Get("HiddenByName"));
					if (xAttr != null)
					{
						xAttr.Remove();
	            }
			}
				else
				{
                XName attributeName = XName.Get("HiddenByName");
			xElement.SetAttributeValue(attributeName, (HiddenBy == null ? String.Empty : XmlEmitter.GetLeastQualifiedName(HiddenBy, this)));
		}
            }
            }
		
		private void Hiding_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
				if (Hiding == null)
				{
	                System.Xml.Linq.XAttribute xAttr = xElement.Attribute(XName.Get("HidingName"));
					if (xAttr != null)
					{
						xAttr.Remove();
	            }
			}
				else
				{
                XName attributeName = XName.Get("HidingName");
			xElement.SetAttributeValue(attributeName, (Hiding == null ? String.Empty : XmlEmitter.GetLeastQualifiedName(Hiding, this)));
		}
            }
            }
		
		/// <summary>
		/// Turns one collection action into XML edits. Add inserts elements and creates the wrapper
		/// if needed. Remove deletes elements and drops the wrapper once the collection is empty.
		/// Clear drops the wrapper, move relocates one element, and replace splices one in.
		/// </summary>
		private void Children_EmitCollectionXml(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEngineCollectionAction action, Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager)
		{
			if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.Add)
			{
				Children_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, buildFromScratch: false);
			}
			if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.Remove)
			{
				// Each removed item is addressed as OldStartingIndex plus its offset within
				// OldItems, last item first so no removal shifts the ones still to come.
				for (int i = action.OldItems.Count - 1; i >= 0; i--)
				{
					Children_EmitCollectionRemoveXml(i, action);
				}
				if (Children.Count == 0)
				{
					RemoveCollectionXmlElement(Children);
				}
			}
			if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.Clear)
			{
				Children_EmitCollectionClearXml();
			}
			if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.Move)
			{
				Children_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
			}
			if (action.ActionType == Ixvatro.Flow.FlowFramework.Engine.Actions.ActionType.Replace)
			{
				Children_EmitCollectionReplaceXml(action.NewStartingIndex);
			}
		}


		/// <summary>
		/// Inserts the element for Children[index] next to its sibling element or into the wrapper.
		/// The element name comes from a chain of type tests checked in fixed order. The first
		/// match wins, and CubeItemCache catches any child that passed no earlier test.
		/// </summary>
		private void Children_EmitCollectionAddXml(int index, Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager)
		{
			var xParent = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(Children, index);
            var collectionItem = Children[index];
            System.Xml.Linq.XName memberName = null;
            if (collectionItem is Bids.SigmaCache)
            {
                memberName = XName.Get("SigmaCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.NamedDimensionSet)
            {
                memberName = XName.Get("NamedDimensionSet", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.LevelMemberCache)
            {
                memberName = XName.Get("LevelMemberCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.KpiMeasureGroupCache)
            {
                memberName = XName.Get("KpiMeasureGroupCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.KpiCache)
            {
                memberName = XName.Get("KpiCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.Calculation)
            {
                memberName = XName.Get("Calculation", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.KpiElementCache)
            {
                memberName = XName.Get("KpiElementCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.ConstructedHierarchyCache)
            {
                memberName = XName.Get("ConstructedHierarchyCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.VirtualDimensionCache)
            {
                memberName = XName.Get("VirtualDimensionCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.MeasureGroupCache)
            {
                memberName = XName.Get("MeasureGroupCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.HierarchyCache)
            {
                memberName = XName.Get("HierarchyCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.DisplayFolderCache)
            {
                memberName = XName.Get("DisplayFolderCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.AttributeCache)
            {
                memberName = XName.Get("AttributeCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.DimensionCache)
            {
                memberName = XName.Get("DimensionCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.MeasureCache)
            {
                memberName = XName.Get("MeasureCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.DimensionItemCache)
            {
                memberName = XName.Get("DimensionItemCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.LevelCache)
            {
                memberName = XName.Get("LevelCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.CubeItemCache)
            {
                memberName = XName.Get("CubeItemCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            // The parent link is set before the element is bound under the property name Children;
            // GetXObjectName reads both to name the element.
            Children[index].ParentItem = this;
            System.Xml.Linq.XObject newObject = null;
            // A child that is already bound keeps its XML content and is only renamed. An unbound
            // one gets an empty element named by its own GetXObjectName.
            if (collectionItem.BoundXObject.XObject != null)
            {
                // During a node-type change the renamed element may still sit at its old place. It
                // is detached so the insertion below does not place it twice.
                newObject = XmlEmitter.ChangeXObjectName(collectionItem.BoundXObject.XObject, memberName);

                // Remove the notification when an Element wrapper is changed to non-nullable
                if (bimlFileManager != null && bimlFileManager.IsInChangeNodeType && newObject.Parent != null)
                {
                    ((System.Xml.Linq.XElement) newObject).Remove();
                }
            }
            else
            {
                newObject = new System.Xml.Linq.XElement(collectionItem.GetXObjectName());
            }

            collectionItem.BoundXObject = new Ixvatro.Utility.Xml.XObjectMapping(newObject, "Children");
            // No sibling element was found but the wrapper exists, so the child is appended to the
            // wrapper. It is indented with a tab or four spaces when the wrapper already has
            // content and with computed padding otherwise. Trailing padding brings the closing tag
            // back to the wrapper's level.
            if (xParent == null && Children.BoundXObject.XObject != null)
            {
            	System.Xml.Linq.XElement xTargetElement = (System.Xml.Linq.XElement) Children.BoundXObject.XObject;

				bool usesTabSpacing = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.UsesTabSpacing(xTargetElement);
            	System.Xml.Linq.XText whitespaceInIndent = xTargetElement.Nodes().Count() > 0 ? (usesTabSpacing ? new System.Xml.Linq.XText("\t") : new System.Xml.Linq.XText("    ")) : Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeftPadding(xTargetElement, 1, insertingElement: true, usesTabSpacing: usesTabSpacing);
            	System.Xml.Linq.XText whitespaceToUnindent = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeftPadding(xTargetElement, 0, insertingElement: true, usesTabSpacing: usesTabSpacing);

            	if (whitespaceInIndent != null && whitespaceToUnindent != null)
            	{
            		xTargetElement.Add(whitespaceInIndent, newObject, whitespaceToUnindent);
            	}
            	else
            	{
            		xTargetElement.Add(newObject);
            	}
                
                return;
            }
            // xParent is treated as the following sibling for index 0 and as the preceding sibling
            // otherwise. When no padding can be computed, a newline separates the new element from
            // it.
            if (xParent != null)
            {
                if (index == 0)
                {
                    xParent.AddBeforeSelf(newObject);
                }
                else
                {
                    System.Xml.Linq.XText leftPadding = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeftPadding(xParent, 0, insertingElement: true);
                    if (leftPadding != null)
                    {
                        xParent.AddAfterSelf(leftPadding, newObject);
                    }
                    else
                    {
                        xParent.AddAfterSelf(new System.Xml.Linq.XText(Environment.NewLine), newObject);
                    }
                }
            }
		}
		
		/// <summary>
		/// Creates the Children wrapper only on a first add, that is when none is bound and the
		/// added range covers the whole non-empty collection. Example: adding 1 item to an empty
		/// collection gives Count 1 and count 1, so the wrapper is made; later adds find it bound.
		/// The wrapper goes into this node's element with indentation, then each new child is
		/// inserted one by one.
		/// </summary>
		private void Children_EmitCollectionAddWithWrapperXml(int startingIndex, int count, Ixvatro.Flow.FlowFramework.Engine.BimlFileManager bimlFileManager, bool buildFromScratch)
		{
			System.Xml.Linq.XElement xCollection = null;
			if (Children.BoundXObject == null || Children.BoundXObject.XObject == null)
			{
			    if (Children.Count == count && count > 0)
			    {
					xCollection = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.CreateCollectionXmlElement(Children, "Children", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
			    }
			}
			else if (buildFromScratch)
			{
			    ((System.Xml.Linq.XElement) Children.BoundXObject.XObject).RemoveAll();
			}
			if (xCollection != null)
			{
				System.Xml.Linq.XElement xTargetElement = (System.Xml.Linq.XElement)BoundXObject.XObject;
				bool usesTabSpacing = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.UsesTabSpacing(xTargetElement);
				System.Xml.Linq.XText whitespaceInIndent = null;
				if (xTargetElement.Nodes().Count() > 0)
				{
					// When the element already has content, the indent is one level of the spacing
					// style found in it: a tab or four spaces.
					whitespaceInIndent = usesTabSpacing ? new System.Xml.Linq.XText("\t") : new System.Xml.Linq.XText("    ");
				}
				else
				{
					whitespaceInIndent = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeftPadding(xTargetElement, 1, insertingElement: true, usesTabSpacing: usesTabSpacing);
				}
				System.Xml.Linq.XText whitespaceToUnindent = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetLeftPadding(xTargetElement, 0, insertingElement: true, usesTabSpacing: usesTabSpacing);
				if (whitespaceInIndent != null && whitespaceToUnindent != null)
				{
					xTargetElement.Add(whitespaceInIndent, xCollection, whitespaceToUnindent);
				}
				else 
				{
					xTargetElement.Add(xCollection);
				}
			}
			for (int i = 0; i < count; i++)
			{
				Children_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
			}
		}

		/// <summary>
		/// Whitespace-only text nodes in front of the element are removed with it, so no blank
		/// lines are left behind.
		/// </summary>
		private void Children_EmitCollectionRemoveXml(int index, Ixvatro.Flow.FlowFramework.Engine.Actions.AstEngineCollectionAction action)
		{
			var xRemovalTarget = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(Children, action.OldStartingIndex + index, true);
			if (xRemovalTarget != null)
			{
                System.Xml.Linq.XText text = xRemovalTarget.PreviousNode as System.Xml.Linq.XText;
                while (text != null && text.ToString().Trim().Length == 0)
                {
                    System.Xml.Linq.XText previousText = text.PreviousNode as System.Xml.Linq.XText;
                    text.Remove();
                    text = previousText;
                }
				xRemovalTarget.Remove();
            }
		}

		/// <summary>
		/// Drops the wrapper and all its child elements at once and unbinds the collection, so the
		/// next add recreates the wrapper.
		/// </summary>
		private void Children_EmitCollectionClearXml()
		{
			if (Children.BoundXObject != null && Children.BoundXObject.XObject != null && Children.BoundXObject.XObject.Parent != null)
			{
                ((System.Xml.Linq.XElement)Children.BoundXObject.XObject).Remove();
				Children.BoundXObject = null;
			}
		}

		/// <summary>
		/// Reorders one element; with one item or an unchanged index there is nothing to do. The
		/// element at oldIndex is lifted out. It goes after the element at newIndex - 1 when moving
		/// to the last slot, and before the element at newIndex otherwise.
		/// </summary>
		private void Children_EmitCollectionMoveXml(int oldIndex, int newIndex)
		{
			if (Children.Count <= 1  || oldIndex == newIndex ) 
			{
				return;
			}
			var xTargetElement = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(Children, oldIndex, true);
			xTargetElement.Remove();
			if (newIndex == Children.Count - 1)
			{
				var predecessor = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(Children, newIndex - 1, true);
				predecessor.AddAfterSelf(xTargetElement);
			}
			else
			{
				var successor = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(Children, newIndex, true);
				successor.AddBeforeSelf(xTargetElement);
			}
		}

		/// <summary>
		/// Serves replace actions and EmitXmlForProperty for Children. It renames the new child's
		/// bound element to its type's name, binds it under Children and swaps it in for the
		/// element at index. The child must already have a bound XObject, since its name is changed
		/// rather than created.
		/// </summary>
		private void Children_EmitCollectionReplaceXml(int index)
		{
			var xNodeToSplice = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.GetTargetCollectionXElement(Children, index, true);
            var collectionItem = Children[index];
            System.Xml.Linq.XName memberName = null;
            if (collectionItem is Bids.SigmaCache)
            {
                memberName = XName.Get("SigmaCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.NamedDimensionSet)
            {
                memberName = XName.Get("NamedDimensionSet", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.LevelMemberCache)
            {
                memberName = XName.Get("LevelMemberCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.KpiMeasureGroupCache)
            {
                memberName = XName.Get("KpiMeasureGroupCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.KpiCache)
            {
                memberName = XName.Get("KpiCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.Calculation)
            {
                memberName = XName.Get("Calculation", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.KpiElementCache)
            {
                memberName = XName.Get("KpiElementCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.ConstructedHierarchyCache)
            {
                memberName = XName.Get("ConstructedHierarchyCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.VirtualDimensionCache)
            {
                memberName = XName.Get("VirtualDimensionCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.MeasureGroupCache)
            {
                memberName = XName.Get("MeasureGroupCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.HierarchyCache)
            {
                memberName = XName.Get("HierarchyCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.DisplayFolderCache)
            {
                memberName = XName.Get("DisplayFolderCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.AttributeCache)
            {
                memberName = XName.Get("AttributeCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.DimensionCache)
            {
                memberName = XName.Get("DimensionCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.MeasureCache)
            {
                memberName = XName.Get("MeasureCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.DimensionItemCache)
            {
                memberName = XName.Get("DimensionItemCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.LevelCache)
            {
                memberName = XName.Get("LevelCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            else if (collectionItem is Bids.CubeItemCache)
            {
                memberName = XName.Get("CubeItemCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
            }
            Children[index].ParentItem = this;
            var newObject = Ixvatro.Flow.FlowFramework.Engine.XmlEmitter.ChangeXObjectName(collectionItem.BoundXObject.XObject, memberName);
            collectionItem.BoundXObject = new Ixvatro.Utility.Xml.XObjectMapping(newObject, "Children");
            xNodeToSplice.ReplaceWith(newObject);
		}

		private void IsServerCalculated_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
                XName attributeName = XName.Get("IsServerCalculated");
                if (_isIsServerCalculatedExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, IsServerCalculated.ToString().ToLowerInvariant());
		}
            }
		}
		
		private void Hidden_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
                XName attributeName = XName.Get("Hidden");
                if (_isHiddenExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, Hidden.ToString().ToLowerInvariant());
		}
            }
		}
		
		private void NonUniqueName_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
				if (NonUniqueName == null)
				{
	                System.Xml.Linq.XAttribute xAttr = xElement.Attribute(XName.Get("NonUniqueName"));
					if (xAttr != null)
					{
						xAttr.Remove();
	            }
			}
				else
				{
                XName attributeName = XName.Get("NonUniqueName");
                if (_isNonUniqueNameExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, (NonUniqueName == null ? String.Empty : NonUniqueName.ToString()));
		}
            }
		}
            }
		
		private void Description_EmitSingletonXml()
		{
			var xElement = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xElement != null)
			{
				if (Description == null)
				{
	                System.Xml.Linq.XAttribute xAttr = xElement.Attribute(XName.Get("Description"));
					if (xAttr != null)
					{
						xAttr.Remove();
	            }
			}
				else
				{
                XName attributeName = XName.Get("Description");
                if (_isDescriptionExplicitlySet)
                {
			xElement.SetAttributeValue(attributeName, (Description == null ? String.Empty : Description.ToString()));
		}
            }
		}
            }
		#endregion

		#region Class Helper Methods
		/// <summary>
		/// Removes a collection's wrapper element along with the whitespace text nodes before it,
		/// then unbinds the collection.
		/// </summary>
		private void RemoveCollectionXmlElement(Ixvatro.Utility.Xml.IXObjectMappingProvider collection)
		{
			if (collection.BoundXObject != null)
			{
				var xCollection = collection.BoundXObject.XObject as System.Xml.Linq.XElement;
				if (xCollection != null)
				{   
					System.Xml.Linq.XText previousPadding;
					for (System.Xml.Linq.XText xNodePadding = xCollection.PreviousNode as System.Xml.Linq.XText; xNodePadding != null; xNodePadding = previousPadding)
					{
						previousPadding = xNodePadding.PreviousNode as System.Xml.Linq.XText;
						xNodePadding.Remove();
					}
					xCollection.Remove();
					collection.BoundXObject = null;
				}
			}
			
			// If this node's own element has no child elements left, its leftover nodes are
			// cleared.
			var xParentElementToCleanup = BoundXObject.XObject as System.Xml.Linq.XElement;
			if (xParentElementToCleanup != null && !xParentElementToCleanup.HasElements)
			{
				xParentElementToCleanup.RemoveNodes();
			}
		}
		#endregion

		#region Class Constructor, Destructors, Initializers, and Overridden Methods
		/// <summary>
		/// Runs in both constructors before any setter. Setters on other nodes call Reference on
		/// this node, which needs References, and Children must exist before anything is added to
		/// it.
		/// </summary>
		private void InitializeAstNode()
		{
			References = new System.Collections.Generic.HashSet<FrameworkItemReference>();
			_children = new Ixvatro.Utility.Collections.VulcanCollection<CubeItemCache>() { ParentItem = this, PropertyChangeNotificationTarget = this, PropertyName = "Children" };
		}

		public override void Validate(Ixvatro.Flow.FlowFramework.Validation.ValidationReporter validationReporter)
		{
			base.Validate(validationReporter);
		}
		
		/// <summary>
		/// Lists the nodes this node defines: whatever the base reports plus direct children only.
		/// Deeper nodes come from each child's own call.
		/// </summary>
		public override Ixvatro.Utility.Collections.VulcanCollection<IFrameworkItem > DefinedAstNodes()
		{
			var definedNodes = new Ixvatro.Utility.Collections.VulcanCollection<IFrameworkItem >();
			definedNodes.AddRange(base.DefinedAstNodes());
			if (_children != null)
			{
				foreach (var child in _children)
				{
					definedNodes.Add(child);
				}
			}
			return definedNodes;
		}
		
		/// <summary>
		/// Chooses this node's XML name from the parent's type and the property it is bound under.
		/// Reference roles give names without a namespace, such as HiddenByName. The Children role
		/// picks the subtype's element name in the cube model namespace, using the same ordered
		/// type tests as Children_EmitCollectionAddXml.
		/// </summary>
		public override System.Xml.Linq.XName GetXObjectName()
		{
            if (ParentItem is Bids.VirtualDimensionCache && BoundXObject.PropertyName == "VirtualChildren")
            {
                XName elementName = XName.Get("VirtualChildren", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                return elementName;
            }
            if (ParentItem is Bids.NamedDimensionSet && BoundXObject.PropertyName == "AssociatedCubeItemCache")
            {
                XName elementName = XName.Get("AssociatedCubeItemCache");
                return elementName;
            }
            if (ParentItem is Bids.LevelMemberCache && BoundXObject.PropertyName == "ParentLevel")
            {
                XName elementName = XName.Get("ParentLevelName");
                return elementName;
            }
            if (ParentItem is Bids.MeasureGroupCache && BoundXObject.PropertyName == "DrillthroughColumnList")
            {
                XName elementName = XName.Get("DrillthroughColumnList", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                return elementName;
            }
            if (ParentItem is Bids.Calculation && BoundXObject.PropertyName == "AssociatedCubeItemCache")
            {
                XName elementName = XName.Get("AssociatedCubeItemCacheName");
                return elementName;
            }
            if (ParentItem is Bids.CubeItemCache && BoundXObject.PropertyName == "HiddenBy")
            {
                XName elementName = XName.Get("HiddenByName");
                return elementName;
            }
            if (ParentItem is Bids.CubeItemCache && BoundXObject.PropertyName == "Hiding")
            {
                XName elementName = XName.Get("HidingName");
                return elementName;
            }
            if (ParentItem is Bids.CubeItemCache && BoundXObject.PropertyName == "Children")
            {
                XName elementName = XName.Get("CubeItemCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                if (this is Bids.SigmaCache)
                {
                    elementName = XName.Get("SigmaCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.NamedDimensionSet)
                {
                    elementName = XName.Get("NamedDimensionSet", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.LevelMemberCache)
                {
                    elementName = XName.Get("LevelMemberCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.KpiMeasureGroupCache)
                {
                    elementName = XName.Get("KpiMeasureGroupCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.KpiCache)
                {
                    elementName = XName.Get("KpiCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.Calculation)
                {
                    elementName = XName.Get("Calculation", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.KpiElementCache)
                {
                    elementName = XName.Get("KpiElementCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.ConstructedHierarchyCache)
                {
                    elementName = XName.Get("ConstructedHierarchyCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.VirtualDimensionCache)
                {
                    elementName = XName.Get("VirtualDimensionCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.MeasureGroupCache)
                {
                    elementName = XName.Get("MeasureGroupCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.HierarchyCache)
                {
                    elementName = XName.Get("HierarchyCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.DisplayFolderCache)
                {
                    elementName = XName.Get("DisplayFolderCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.AttributeCache)
                {
                    elementName = XName.Get("AttributeCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.DimensionCache)
                {
                    elementName = XName.Get("DimensionCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.MeasureCache)
                {
                    elementName = XName.Get("MeasureCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.DimensionItemCache)
                {
                    elementName = XName.Get("DimensionItemCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.LevelCache)
                {
                    elementName = XName.Get("LevelCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                else if (this is Bids.CubeItemCache)
                {
                    elementName = XName.Get("CubeItemCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
                }
                return elementName;
            }
            // && binds tighter than ||. A null PropertyName therefore gives a null name under any
            // parent, while AllFields gives null only under a TableLayout.
            if (ParentItem is TableLayout && BoundXObject.PropertyName == "AllFields" || BoundXObject.PropertyName == null)
            {
                XName elementName = null;
                return elementName;
            }
			return base.GetXObjectName();
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// The binding scope is this node's own ScopeBoundary alone.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
		{
				return new System.Collections.Generic.List<IScopeBoundary>{ScopeBoundary};
		}

		#region Duplicating Methods

		/// <summary>
		/// All overloads lead to the two-argument form; the defaults are the current parent and a
		/// fresh mapping.
		/// </summary>
		public override IFrameworkItem Duplicate()
		{
			return Duplicate(ParentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
		}

		public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			return Duplicate(ParentItem, duplicateMapping);
		}

		public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
		{
			return Duplicate(parentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
		}

		/// <summary>
		/// The symbol table first fills duplicateMapping with targets for this node and what it
		/// defines. DuplicateInto then copies values into those targets. The lookups throw
		/// KeyNotFoundException if no target was mapped for this node.
		/// </summary>
		public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}

		public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
		{
			base.DuplicateInto(targetItem, duplicateMapping);
			// The base copy runs before the type check, so base state is written into targetItem
			// even when it is then rejected. Any subtype of CubeItemCache passes.
			if (targetItem == null || !(typeof(Bids.CubeItemCache).IsAssignableFrom(targetItem.GetType())))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}
			var castItem = (CubeItemCache) targetItem;	
			castItem.IsInOverlay = IsInOverlay;
			castItem.DisplayFolder = DisplayFolder;
			castItem.FilterState = FilterState;
			castItem.Caption = Caption;
			castItem.Name = Name;
			castItem.NameInCube = NameInCube;
			castItem.PositionInOverlay = PositionInOverlay;

				// A reference to a node copied in the same operation points to that copy; one
				// outside the copied set keeps pointing to the original. Example: if a node's
				// HiddenBy is a sibling copied alongside it, the copy's HiddenBy is the sibling's
				// copy.
				if (this.HiddenBy == null)
				{
               	castItem.HiddenBy = null;
				}
                else if (duplicateMapping.ContainsKey(this.HiddenBy))
            	{
               	castItem.HiddenBy = (CubeItemCache) duplicateMapping[this.HiddenBy];
            	}
            	else
            	{
               	castItem.HiddenBy = this.HiddenBy;

            	}
				
				if (this.Hiding == null)
				{
               	castItem.Hiding = null;
				}
                else if (duplicateMapping.ContainsKey(this.Hiding))
            	{
               	castItem.Hiding = (CubeItemCache) duplicateMapping[this.Hiding];
            	}
            	else
            	{
               	castItem.Hiding = this.Hiding;

            	}
				
            // Every child must already have a mapped target, or the lookup throws. Each target
            // joins the copy's Children before its values are filled, so its setters run with its
            // parent in place.
            foreach (CubeItemCache item in this.Children)
            {
				IFrameworkItem targetChild = duplicateMapping[item];
                castItem.Children.Add((CubeItemCache)targetChild);
                item.DuplicateInto(targetChild, duplicateMapping);
            }
            castItem.IsServerCalculated = IsServerCalculated;
            castItem.Hidden = Hidden;
            castItem.NonUniqueName = NonUniqueName;
            castItem.Description = Description;
		}

		/// <summary>
		/// Creates an empty node of this class under parentItem, bound under the same property
		/// name, for the duplication process to fill. It copies no values.
		/// </summary>
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			return new Bids.CubeItemCache(parentItem)
			{
				BoundXObject = 
				{
					PropertyName = BoundXObject.PropertyName
				}
			};
		}
		#endregion
		#endregion

		#region Class Methods
        #region Events

        /// <summary>
        /// Called when <see cref="ScopedName"/> is changed.
        /// </summary>
        public event System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> ScopedNameChanged
        {
            add { this._scopedNameChanged += value; }
            remove { this._scopedNameChanged -= value; }
        }

        /// <summary>
        /// Called before <see cref="Name"/> is changed.
        /// </summary>
        public event System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> NameChanging
        {
            add { this._nameChanging += value; }
            remove { this._nameChanging -= value; }
        }

        /// <summary>
        /// Called when <see cref="Name"/> is changed.
        /// </summary>
        public event System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> NameChanged
        {
            add { this._nameChanged += value; }
            remove { this._nameChanged -= value; }
        }
        #endregion

        #region Class Properties

        /// <summary>
        /// Setting a different boundary makes every referenceable descendant re-raise its
        /// scoped-name change when the dotted path Boundary.Name differs.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override Ixvatro.Flow.FlowFramework.Model.IScopeBoundary ScopeBoundary
        {
            get { return base.ScopeBoundary; }

            protected set
            {
                var oldScopeBoundary = base.ScopeBoundary;
                if (oldScopeBoundary != value)
                {
                    base.ScopeBoundary = value;
                    
                    // Example: moving a node named Amount from boundary Sales to boundary Revenue
                    // gives oldPath Sales.Amount and newPath Revenue.Amount. With no boundary the
                    // path is just Amount.
                    string oldPath = oldScopeBoundary == null ?
                        Name
                        : ((IReferenceableItem)oldScopeBoundary).ScopedName + '.' + Name;
                    string newPath = value == null ?
                        Name
                        : ((IReferenceableItem)value).ScopedName + '.' + Name;

                    if (oldPath != newPath)
{
                        foreach (var item in AllDefinedSuccessors())
                        {
                            var refItem = item as IReferenceableItem;
                            if (refItem != null)
                            {
                                refItem.NotifyScopeBoundaryScopedNameChanged(oldPath, newPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like ScopeBoundary, changing the prefix notifies all referenceable descendants when the
        /// computed path differs.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.String ScopedNamePrefix
        {
            get { return ScopedNamePrefixBackingStore; }

            protected set
            {
                if (this.ScopedNamePrefixBackingStore != value)
                {
                    var oldPath = this.ScopedNamePrefixBackingStore == null ?
                        this.Name
                        : this.ScopedNamePrefixBackingStore ?? string.Empty + '.' + this.Name;
                        
                    this.ScopedNamePrefixBackingStore = value;

                    var newPath = value == null ?
                        this.Name
                        : this.ScopedNamePrefixBackingStore ?? string.Empty + '.' + this.Name;

                    if (oldPath != newPath)
                    {
                        foreach (var item in this.AllDefinedSuccessors())
                        {
                            var refItem = item as IReferenceableItem;
                            if (null != refItem)
                            {
                                refItem.NotifyScopeBoundaryScopedNameChanged(oldPath, newPath);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Raises a ReferenceCount property change only when the count actually changes.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public int ReferenceCount
        {
            get { return this._referenceCount; }

            set
            {
                if (this._referenceCount != value)
                {
                    int oldValue = _referenceCount;

                    // Set value before invoking OnPropertyChanged as called functions may reference property
                    this._referenceCount = value;

                    // Invoke other functions
                    this.VulcanOnPropertyChanged("ReferenceCount", oldValue, _referenceCount);
                }
            }
        }

        /// <summary>
        /// Entries naming which item refers to this node and through which property. It is created
        /// in InitializeAstNode and read by EmitXmlForAction and Undefine.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Collections.Generic.HashSet<Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference> References { get; private set; }
        #endregion

        #region Public Class Methods

        /// <summary>
        /// Notifies this framework item that the scoping of a parent has changed
        /// </summary>
        /// <param name="oldScopedName">ScopedName(including this.Name) prior to update</param>
        /// <param name="newScopedName">ScopedName(including this.Name) after to update</param>
        public void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName)
        {
            // Appends '.' and this node's Name to both arguments before raising the scoped-name
            // change.
            string suffix = '.' + this.Name;
            OnScopedNameChanged(oldScopedName + suffix, newScopedName + suffix);
        }

        /// <summary>
        /// Records that frameworkItem refers to this node through propertyName. An equal entry
        /// already present is not added again, and the result is true either way.
        /// </summary>
        public bool Reference(IFrameworkItem frameworkItem, string propertyName)
        {
            var reference = new Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference(frameworkItem, propertyName, this);
            if (!References.Contains(reference))
            {
                References.Add(reference);
                ReferenceCount = References.Count;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Removes one exact referrer/property pair and returns whether it was present; null
        /// arguments change nothing and return false.
        /// </summary>
        public bool Unreference(IFrameworkItem frameworkItem, string propertyName)
        {
            if (frameworkItem != null && propertyName != null)
            {
                var reference = new Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference(frameworkItem, propertyName, this);
				bool ret = References.Remove(reference);
                ReferenceCount = References.Count;
                return ret;
            }
            return false;
        }

        /// <summary>
        /// Removes every entry whose referencing item is frameworkItem, whatever the property. The
        /// set is copied because it cannot change while being enumerated. Remove sits left of ||,
        /// so it runs for every match.
        /// </summary>
        public bool Unreference(IFrameworkItem frameworkItem)
        {
		if (frameworkItem != null)
		{
		    var toRemove = false;
		    var referencesCopy = new System.Collections.Generic.List<Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference>(References);
		    foreach (Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference reference in referencesCopy)
		    {
		    	if (reference.ReferencingItem == frameworkItem && reference.ReferencedItem == this)
                {
					toRemove = References.Remove(reference) || toRemove;
                }
            }
                ReferenceCount = References.Count;
                return toRemove;
            }
            return false;
        }

        /// <summary>
        /// Adds this node to the symbol table when a provider with a table exists; otherwise it
        /// returns false and changes nothing.
        /// </summary>
        public bool DefineSymbol()
        {
            if (this.SymbolTableProvider != null && this.SymbolTableProvider.SymbolTable != null)
            {
                SymbolTableProvider.SymbolTable.Add(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Undefines this <see cref="IReferenceableItem" />.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if undefine is successful, otherwise <c>false</c>.
        /// </returns>
        public bool Undefine()
        {
            // Assign properties to null that are bound to this instance
            var references = new System.Collections.Generic.List<Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference>(References);
            // Clearing each referring property through reflection runs that property's setter,
            // which calls Unreference on this node and shrinks References. Looping over the copy
            // keeps the iteration valid. If the property name is not found on the referencing
            // type, GetProperty returns null and SetValue throws.
            foreach (Ixvatro.Flow.FlowFramework.Engine.Binding.FrameworkItemReference reference in references)
            {
                var property = reference.ReferencingItem.GetType().GetProperty(reference.PropertyName);
                property.SetValue(reference.ReferencingItem, null, null);
            }

            // Returns false when there is no symbol table, after the referrers have already been
            // cleared.
            return this.SymbolTableProvider != null 
                && this.SymbolTableProvider.SymbolTable != null
                && this.SymbolTableProvider.SymbolTable.Remove(this);
        }
        #endregion

        #region Protected Class Methods
        #region Event Handlers

        /// <summary>
        /// The symbol table updates this node first, then property-change listeners run, then
        /// ScopedNameChanged subscribers. Handlers therefore find the table already updated.
        /// </summary>
        protected void OnScopedNameChanged(string oldValue, string newValue)
        {
            var symbolTableProvider = SymbolTableProvider;
            if (null != symbolTableProvider && symbolTableProvider.SymbolTable != null)
            {
                symbolTableProvider.SymbolTable.NotifyScopedNameChanged(this);
            }
            this.VulcanOnPropertyChanged("ScopedName", oldValue, newValue);
            
            if (this._scopedNameChanged != null)
            {
                this._scopedNameChanged.Invoke(this, new Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs("ScopedName", oldValue, newValue));
            }
        }

        protected void OnNameChanging(string oldValue, string newValue)
        {
            if (this._nameChanging != null)
            {
                this._nameChanging.Invoke(this, new Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
            }
        }

        protected void OnNameChanged(string oldValue, string newValue)
        {
            if (this._nameChanged != null)
            {
                this._nameChanged.Invoke(this, new Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
            }
}
        #endregion

        #region Class Methods

        /// <summary>
        /// Adds to the list of change listeners a listener 
        /// for the ScopedNameChanged event on the source boject
        /// </summary>
        /// <param name="source">IReferenceableItem from which to listen for ScopedName change notifications</param>
        /// <param name="handler">System.EventHandler for processing ScopedNameChanged events</param>
        protected void AddScopedNameChangedEventListener(Ixvatro.Flow.FlowFramework.Model.IReferenceableItem source, System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> handler)
        {
            // Does nothing while change infrastructure is disabled, so handlers added then are
            // never registered. Each call adds a new listener, even for a handler already
            // listening to the same source.
            if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
			{
            	if (_scopedNameChangedListeners == null)
            	{
                	_scopedNameChangedListeners = new System.Collections.Generic.List<Ixvatro.Utility.EventListener.WeakEventListener<Ixvatro.Flow.FlowFramework.Model.IReferenceableItem,Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs>>();
            	}
			
            	var listener =
                	new Ixvatro.Utility.EventListener.WeakEventListener<Ixvatro.Flow.FlowFramework.Model.IReferenceableItem, Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs>(source, handler);
			
            	_scopedNameChangedListeners.Add(listener);
			
            	Ixvatro.Flow.FlowFramework.EventManager.ScopedNameChangedEventManager.AddListener(source, listener);
        	}
        }

        /// <summary>
        /// Removes from the list of change listeners the listener 
        /// for the ScopedNameChanged event recorded under the source object
        /// </summary>
        /// <param name="source">IReferenceableItem from which to listen for ScopedName change notifications</param>
        /// <param name="handler">System.EventHandler for processing ScopedNameChanged events</param>
        protected void RemoveScopedNameChangedEventListener(Ixvatro.Flow.FlowFramework.Model.IReferenceableItem source, System.EventHandler<Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> handler)
        {
            if (!Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure && this._scopedNameChangedListeners != null)
            {
                   // Picks the most recently added listener for this source and handler, so a
                   // handler registered twice needs two removals.
                   Ixvatro.Utility.EventListener.WeakEventListener<Ixvatro.Flow.FlowFramework.Model.IReferenceableItem, Ixvatro.Utility.ComponentModel.VulcanPropertyChangedEventArgs> removeThis = this._scopedNameChangedListeners .LastOrDefault(l => l.Source == source && l.Handler == handler);

                    if (removeThis != null)
                {
                    this._scopedNameChangedListeners .Remove(removeThis);
                   Ixvatro.Flow.FlowFramework.EventManager.ScopedNameChangedEventManager.RemoveListener(source, removeThis);
                    }
                }
            }
        #endregion
        #endregion
        #region Class Constructors, Destructors, and Initializers

        /// <summary>
        /// Only this constructor applies defaults; the one taking a parent leaves the type
        /// defaults. Hidden and IsServerCalculated already hold false, so those assignments mark
        /// nothing explicit. FilterState becomes explicit only if Viewable differs from the enum's
        /// default member.
        /// </summary>
        public CubeItemCache()
        {
            InitializeAstNode();

            this.Hidden = false;

            this.FilterState = Bids.FilterState.Viewable;

            this.IsServerCalculated = false;
        }

        public CubeItemCache(IFrameworkItem parentItem)
            : base(parentItem)
        {
            InitializeAstNode();
        }


        /// <summary>
        /// Reading and writing go through Name, so writing runs the full rename notification.
        /// </summary>
        public string ScopedName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }

		/// <summary>
		/// Visits the subtree in post-order, every descendant before this node. Example: root R
		/// with child C and grandchild G calls the visitor for G, then C, then R.
		/// </summary>
		public virtual void ChildrenWalker(Action<CubeItemCache> visitorFunction)
		{
			if (null != Children)
			{
				foreach (var child in Children)
				{
					child.ChildrenWalker(visitorFunction);
				}
			}

			visitorFunction(this);
		}
        #endregion
        #endregion

        #region Cube Code

        /// <summary>
        /// Found through FirstThisOrParent&lt;CubeCache&gt;; AdomdConnection treats a null result
        /// as having no cube.
        /// </summary>
        public CubeCache Cube
        {
            get
            {
                return this.FirstThisOrParent<CubeCache>();
            }
        }

		/// <summary>
		/// Moves constructed hierarchies gathered by GetConstructedHierarchies into this tree. For
		/// each item whose Name is a key, a new ConstructedHierarchyCache is built from the stored
		/// one and this Cube, added to its Children, and the key is removed. Recursion stops once
		/// the dictionary is empty. Example: key Customer finds the item named Customer, adds the
		/// copy and drops the key.
		/// </summary>
		public void CopyConstructedHierarchy(
			System.Collections.Generic.Dictionary<string, ConstructedHierarchyCache> constructedHierarchyDictionary)
        {
            if (constructedHierarchyDictionary.Count == 0)
                return;
            ConstructedHierarchyCache constructedHierarchy;
            if (constructedHierarchyDictionary.TryGetValue(Name, out constructedHierarchy))
            {
                ConstructedHierarchyCache newHierarchy = new ConstructedHierarchyCache(constructedHierarchy, Cube);
                Children.Add(newHierarchy);
                constructedHierarchyDictionary.Remove(Name);
                if (constructedHierarchyDictionary.Count == 0)
                    return;
            }
            // A hierarchy just added is visited by this loop too, with the keys that remain.
            foreach (CubeItemCache cubeItem in Children)
            {
                cubeItem.CopyConstructedHierarchy(constructedHierarchyDictionary);
            }
        }

        /// <summary>
        /// Records each ConstructedHierarchyCache in the subtree under its parent's Name; the root
        /// uses parentName. Dictionary.Add throws ArgumentException when two constructed
        /// hierarchies share a parent name.
        /// </summary>
        public void GetConstructedHierarchies(System.Collections.Generic.Dictionary<string, ConstructedHierarchyCache> constructedHierarchyList, string parentName)
        {
            ConstructedHierarchyCache constructedHierarchyCache = this as ConstructedHierarchyCache;
            if (null != constructedHierarchyCache)
            {
                constructedHierarchyList.Add(parentName, constructedHierarchyCache);
            }
            foreach (CubeItemCache item in this.Children)
            {
                item.GetConstructedHierarchies(constructedHierarchyList, this.Name);
            }
        }

        /// <summary>
        /// The version here only passes the call down the tree.
        /// </summary>
        public virtual void MergeCubes(CubeCache updatedCube)
        {
            foreach (CubeItemCache item in this.Children)
            {
                item.MergeCubes(updatedCube);
            }
        }

        #region Field Template Code

        /// <summary>
        /// Used when we want to trigger an OnPropertyChanged event and bubble it up through a hierarchy
        /// </summary>
        public void InvokePropertyChanged(String property)
        {
            // Raises the change on this node, then on every descendant in pre-order, so it travels
            // down the tree rather than up.
            OnPropertyChanged(property);
            foreach (CubeItemCache item in this.Children)
            {
                item.InvokePropertyChanged(property);
            }
        }

        #endregion

        /// <summary>
        /// The version here only passes the call to every child.
        /// </summary>
        public virtual void AddToUnderlyingPivotTable()
        {
            foreach (CubeItemCache item in this.Children)
            {
                item.AddToUnderlyingPivotTable();
            }
        }

        /// <summary>
        /// Null when there is no cube, the cube has no PivotTableManager, or the manager has no
        /// CubeDef.
        /// </summary>
        public Microsoft.AnalysisServices.AdomdClient.AdomdConnection AdomdConnection()
        {
            if (Cube != null && Cube.PivotTableManager != null && Cube.PivotTableManager.CubeDef != null)
            {
                return Cube.PivotTableManager.CubeDef.ParentConnection;
            }
            return null;
        }

        /// <summary>
        /// Copies every item of this node's pivot field into a new list. The list is empty when
        /// GetPivotField returns null, as the version defined here does.
        /// </summary>
        public System.Collections.Generic.IList<Ixvatro.ReportInterface.PivotItem> AllVisiblePivotItems()
        {
            var selectedItems = new System.Collections.Generic.List<Ixvatro.ReportInterface.PivotItem>();
            Ixvatro.ReportInterface.PivotField pivotField = this.GetPivotField();

            if (pivotField == null)
            {
                return selectedItems;
            }

            foreach (Ixvatro.ReportInterface.PivotItem pi in pivotField.PivotItems())
            {
                selectedItems.Add(pi);
            }
            return selectedItems;
        }

        public virtual Ixvatro.ReportInterface.PivotField GetPivotField()
        {
            return null;
        }

        /// <summary>
        /// Records each hidden node's type under its Name, appending so that same-named nodes of
        /// different types are all kept. Example: a hidden AttributeCache and a hidden
        /// HierarchyCache both named Date give Date mapped to both types. MakeItemsHidden reapplies
        /// the result to a rebuilt tree.
        /// </summary>
        public void GetHiddenItems(System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<System.Type>> hiddenItemList)
        {
            if (Hidden)
            {
				System.Collections.Generic.IList<System.Type> availableTypes;
				if (hiddenItemList.TryGetValue(Name, out availableTypes))
                {
                    availableTypes.Add(this.GetType());
                }
                else
                {
                    availableTypes = new System.Collections.Generic.List<System.Type> { this.GetType() };
                    hiddenItemList.Add(Name, availableTypes);
                }
            }
            foreach (CubeItemCache item in this.Children)
            {
                item.GetHiddenItems(hiddenItemList);
            }
        }

        /// <summary>
        /// Sets Hidden only where both Name and exact runtime type match an entry, and never clears
        /// it. With the Date example, a MeasureCache named Date stays visible.
        /// </summary>
        public void MakeItemsHidden(System.Collections.Generic.IDictionary<string, System.Collections.Generic.IList<System.Type>> hiddenItemList)
        {
            System.Collections.Generic.IList<System.Type> availableTypes;
            if (hiddenItemList.TryGetValue(Name, out availableTypes) && availableTypes.Contains(this.GetType()))
            {
                Hidden = true;
            }
            foreach (CubeItemCache item in this.Children)
            {
                item.MakeItemsHidden(hiddenItemList);
            }
        }

        /// <summary>
        /// Collects matches depth-first in pre-order. The as-cast counts subclasses of T as well,
        /// unlike GetAllChildrenOfType. The node itself is never included.
        /// </summary>
        public Ixvatro.Utility.Collections.VulcanCollection<T> GetChildrenOfTypeT<T>() where T : CubeItemCache
        {
            Ixvatro.Utility.Collections.VulcanCollection<T> collection = new Ixvatro.Utility.Collections.VulcanCollection<T>();
            foreach (CubeItemCache child in Children)
            {
                T tChild = child as T;
                if (tChild != null)
                {
                    collection.Add(tChild);
                }
                collection.AddRange(child.GetChildrenOfTypeT<T>());
            }
            return collection;
        }

        /// <summary>
        /// Places the item under each folder path in its DisplayFolder, split on ';'. Example:
        /// Sales\Q1;Totals puts it under Sales then Q1, and under Totals. The same instance is
        /// added once per path, and its ParentItem ends up as the last folder. Returns false for a
        /// null item or an empty DisplayFolder.
        /// </summary>
        public bool AddItemToDisplayFolders(CubeItemCache cubeItemCache)
        {
            if (cubeItemCache == null || string.IsNullOrEmpty(cubeItemCache.DisplayFolder))
            {
                return false;
            }

            // Handle multiple folders
            string[] folders = cubeItemCache.DisplayFolder.Split(';');
            foreach (string df in folders)
            {
                this.AddItemToDisplayFolder(cubeItemCache, df, this);
            }
            return true;
        }

        /// <summary>
        /// Walks a backslash path below locationInTree, one segment per call. The first segment is
        /// matched by exact, case-sensitive DisplayFolderName against existing DisplayFolderCache
        /// children, or created and appended. The rest recurses until it is empty, and there the
        /// item is attached. Example: A\B gives root A with rest B, then root B with rest null.
        /// </summary>
        public bool AddItemToDisplayFolder(CubeItemCache itemCache, string displayFolder, CubeItemCache locationInTree)
        {
            if (itemCache == null)
            {
                return false;
            }

            // End of the path: the item is re-parented and appended. A trailing backslash leaves
            // an empty rest and lands here as well, so A\ behaves like A.
            if (string.IsNullOrEmpty(displayFolder))
            {
                itemCache.ParentItem = locationInTree;
                locationInTree.Children.Add(itemCache);
                return true;
            }

            // Check for children display folders and otherwise if this is the last item, create a new DisplayFolder and add this item to the DisplayFolder.  Otherwise recurse. 
            string subFolder;
            string rootFolder;
            int indexOfSlash = displayFolder.IndexOf('\\');
            if (indexOfSlash == -1)
            {
                rootFolder = displayFolder;
                subFolder = null;
            }
            else
            {
                rootFolder = displayFolder.Substring(0, indexOfSlash);
                subFolder = displayFolder.Substring(indexOfSlash + 1);
            }

            foreach (CubeItemCache item in locationInTree.Children)
            {
                DisplayFolderCache display = item as DisplayFolderCache;
                if (display != null && display.DisplayFolderName.Equals(rootFolder))
                {
                    return this.AddItemToDisplayFolder(itemCache, subFolder, item);
                }
            }

            DisplayFolderCache newDisplayFolder = new Ixvatro.Vivid.Model.DisplayFolderCache(rootFolder, locationInTree);
            locationInTree.Children.Add(newDisplayFolder);
            return AddItemToDisplayFolder(itemCache, subFolder, newDisplayFolder);
        }

        /// <summary>
        /// Places this item at a dotted path below item, skipping the first and last segments.
        /// Example: [Cube].[Sales].[Top10] has three segments, so only Sales is resolved. A child
        /// whose NonUniqueName equals the segment after StripBrackets is followed; otherwise a
        /// DisplayFolderCache for it is created and entered. Every child compared on the way needs
        /// a NonUniqueName, since Equals is called on it.
        /// </summary>
        internal void AddCalculationNamedSetToFullPath(CubeItemCache item, string fullPath)
        {
            var splitPath = fullPath.Split('.');
            for (int i = 1; i < splitPath.Length - 1; i++)
            {
                var s = Ixvatro.Vivid.Utility.Helper.StripBrackets(splitPath[i]);
                bool found = false;
                foreach (var m in item.Children)
                {
                    if (m.NonUniqueName.Equals(s))
                    {
                        item = m;
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    var displayFolder = new Bids.DisplayFolderCache(s, item);
                    item.Children.Add(displayFolder);
                    item = displayFolder;
                }
            }

            // When IndexOf finds an entry for this node, it is kept. Only its Formula is
            // refreshed, and only when both are named sets; otherwise nothing changes.
            var index = item.Children.IndexOf(this);
            if (index == -1)
            {

                ParentItem = item;
                item.Children.Add(this);
            }
            else
            {
                var thisSet = this as Bids.NamedDimensionSet;
                var otherSet = item.Children[index] as Bids.NamedDimensionSet;

                if (otherSet != null && thisSet != null)
                {
                    otherSet.Formula = thisSet.Formula;
                }
            }
        }

        /// <summary>
        /// Depth-first pre-order search by Name; the first match wins, this node included.
        /// </summary>
        public virtual CubeItemCache FindItem(string uniqueName)
        {
            if (this.Name == uniqueName)
                return this;
            if (this.Children == null)
                return null;
            foreach (CubeItemCache item in this.Children)
            {
                CubeItemCache fItem = item.FindItem(uniqueName);
                if (fItem != null)
                    return fItem;
            }
            return null;

        }

        /// <summary>
        /// Unlike GetChildrenOfTypeT, this requires the exact runtime type T. Subclasses are
        /// skipped, though their descendants are still searched.
        /// </summary>
        public System.Collections.Generic.IList<T> GetAllChildrenOfType<T>() where T : CubeItemCache
        {
            System.Collections.Generic.List<T> childrenList = new System.Collections.Generic.List<T>();

            foreach (CubeItemCache child in this.Children)
            {
                Type type = child.GetType();
                if (type.Equals(typeof(T)))
                {
                    childrenList.Add(child as T);
                }
                childrenList.AddRange(child.GetAllChildrenOfType<T>());
            }
            return childrenList;
        }

        /// <summary>
        /// Equality is by Name alone, ordinal and case-sensitive, with type ignored. A null or
        /// empty Name on this node, or a null Name on the other, compares unequal to everything,
        /// this node included.
        /// </summary>
        public override bool Equals(Object obj)
        {
            CubeItemCache other = obj as CubeItemCache;

            if (other == null || other.Name == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }

            return this.Name.Equals(other.Name);
        }

        /// <summary>
        /// The hash is the runtime type's hash, so all nodes of one class share it.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return this.GetType().GetHashCode();
        }

        /// <summary>
        /// Shows the Caption when it has text, and the base text otherwise.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Caption) ? base.ToString() : Caption;
        }
#endregion
	}
}
