/*
 * Supplies the plumbing this cube model needs to live in the framework's item tree. Each
 * serialized setter honours the read-only and event switches, records whether the value was set
 * explicitly, and raises change notifications. Copy, merge and duplicate move values and child
 * items between CubeCache instances. XML emission keeps a bound XElement in step with each
 * property and collection change. A merge pairs child items by position within one source file,
 * inserting or removing to make the counts meet. The reference, scoped-name and root-item members
 * let a symbol table find, rename and undefine the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.ReportInterface;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.EventListener;
using Ixvatro.Utility.Xml;

using EngineUtility = Ixvatro.Flow.FlowFramework.Engine.Utility;

namespace Ixvatro.Vivid.Model
{
   public partial class CubeCache
   {
      /// <summary>
      /// The namespace used for every element this class emits. It matches the schema named on the
      /// class's binding attribute.
      /// </summary>
      private const string CubeModelNamespace = "http://schemas.ixvatro.com/VividCubeModel.xsd";

      /// <summary>
      /// Each serialized scalar has three fields: the value, a flag marking that a change was
      /// applied, and a count of setter calls that passed the read-only check. Only the flag
      /// affects XML: a value whose flag is still false is never written as an attribute.
      /// </summary>
      private string _caption;
      private bool _isCaptionExplicitlySet;
      private int _countSetCaption;
      private string _description;
      private bool _isDescriptionExplicitlySet;
      private int _countSetDescription;
      private DateTime _lastProcessed;
      private bool _isLastProcessedExplicitlySet;
      private int _countSetLastProcessed;
      private DateTime _lastUpdated;
      private bool _isLastUpdatedExplicitlySet;
      private int _countSetLastUpdated;
      private string _name;
      private bool _isNameExplicitlySet;
      private int _countSetName;
      private CubeCacheType _cubeCacheType;
      private bool _isCubeCacheTypeExplicitlySet;
      private int _countSetCubeCacheType;
      /// <summary>
      /// Created once in InitializeAstNode and never replaced. No setters exist, so callers always
      /// share these instances.
      /// </summary>
      private VulcanCollection<MeasureCache> _measures;
      private VulcanCollection<DimensionCache> _dimensions;
      /// <summary>
      /// Workbook, Worksheet and PivotTableManager carry no explicit-set flag, because they are
      /// live objects that are never written to XML.
      /// </summary>
      private Workbook _workbook;
      private int _countSetWorkbook;
      private Worksheet _worksheet;
      private int _countSetWorksheet;
      private PivotTableManager _pivotTableManager;
      private int _countSetPivotTableManager;
      private int _majorVersion;
      private bool _isMajorVersionExplicitlySet;
      private int _countSetMajorVersion;
      private int _minorVersion;
      private bool _isMinorVersionExplicitlySet;
      private int _countSetMinorVersion;
      private int _cubeFieldsCount;
      private bool _isCubeFieldsCountExplicitlySet;
      private int _countSetCubeFieldsCount;
      private bool _isVertipaq;
      private bool _isIsVertipaqExplicitlySet;
      private int _countSetIsVertipaq;
      private int _cubeDefMeasuresCount;
      private bool _isCubeDefMeasuresCountExplicitlySet;
      private int _countSetCubeDefMeasuresCount;
      private int _cubeDefDimensionsCount;
      private bool _isCubeDefDimensionsCountExplicitlySet;
      private int _countSetCubeDefDimensionsCount;
      private int _cubeDefNamedSetCount;
      private bool _isCubeDefNamedSetCountExplicitlySet;
      private int _countSetCubeDefNamedSetCount;
      private int _cubeDefKpiCount;
      private bool _isCubeDefKpiCountExplicitlySet;
      private int _countSetCubeDefKpiCount;
      /// <summary>
      /// Created on the first listener registration. It is kept so that a later removal can find
      /// the same weak listener object.
      /// </summary>
      private List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>> _scopedNameChangedListeners;
      private int _referenceCount;
      /// <summary>
      /// When this is null, ScopedNamePrefix comparisons fall back to Name.
      /// </summary>
      protected string ScopedNamePrefixBackingStore;

      public event EventHandler<VulcanPropertyChangedEventArgs> ScopedNameChanged;

      public event EventHandler<VulcanPropertyChangedEventArgs> NameChanging;

      public event EventHandler<VulcanPropertyChangedEventArgs> NameChanged;

      #region Properties

      /// <summary>
      /// Every serialized scalar setter follows this pattern. A read-only node ignores the call
      /// unless the global override is on. With change infrastructure disabled, the value is stored
      /// silently and the explicit flag stays untouched. Otherwise, only a real change stores the
      /// value, sets the flag and raises notifications. Assigning the value a property already
      /// holds therefore leaves its flag false, and the attribute stays unwritten.
      /// </summary>
      [AstXNameBinding("Caption", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Caption")]
      public string Caption
      {
         get { return this._caption; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            // Counts every call that passes the read-only check, including ones that change
            // nothing.
            this._countSetCaption++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._caption = value;
               return;
            }

            if (this._caption != value)
            {
               string oldValue = this._caption;
               this._caption = value;
               this._isCaptionExplicitlySet = true;
               base.VulcanOnPropertyChanged("Caption", oldValue, this._caption);
               this.NotifySingletonPropertyChangeTarget("Caption");
            }
         }
      }

      [AstXNameBinding("Description", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Description")]
      public string Description
      {
         get { return this._description; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetDescription++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._description = value;
               return;
            }

            if (this._description != value)
            {
               string oldValue = this._description;
               this._description = value;
               this._isDescriptionExplicitlySet = true;
               base.VulcanOnPropertyChanged("Description", oldValue, this._description);
               this.NotifySingletonPropertyChangeTarget("Description");
            }
         }
      }

      /// <summary>
      /// Written to XML in the invariant sortable "s" format. LastUpdated is written the same way.
      /// </summary>
      [AstXNameBinding("LastProcessed", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Last Processed")]
      public DateTime LastProcessed
      {
         get { return this._lastProcessed; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetLastProcessed++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._lastProcessed = value;
               return;
            }

            if (this._lastProcessed != value)
            {
               DateTime oldValue = this._lastProcessed;
               this._lastProcessed = value;
               this._isLastProcessedExplicitlySet = true;
               base.VulcanOnPropertyChanged("LastProcessed", oldValue, this._lastProcessed);
               this.NotifySingletonPropertyChangeTarget("LastProcessed");
            }
         }
      }

      [AstXNameBinding("LastUpdated", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Last Updated")]
      public DateTime LastUpdated
      {
         get { return this._lastUpdated; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetLastUpdated++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._lastUpdated = value;
               return;
            }

            if (this._lastUpdated != value)
            {
               DateTime oldValue = this._lastUpdated;
               this._lastUpdated = value;
               this._isLastUpdatedExplicitlySet = true;
               base.VulcanOnPropertyChanged("LastUpdated", oldValue, this._lastUpdated);
               this.NotifySingletonPropertyChangeTarget("LastUpdated");
            }
         }
      }

      /// <summary>
      /// Unlike the other scalars, a change here also drives scoped-name and rename events, in a
      /// fixed order.
      /// </summary>
      [AstXNameBinding("Name", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Name")]
      public string Name
      {
         get { return this._name; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetName++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._name = value;
               return;
            }

            if (this._name != value)
            {
               string oldValue = this._name;
               // Captured before the store so that listeners receive the scoped name as it was
               // before the rename.
               string oldScopedName = this.ScopedName;
               // NameChanging handlers run while Name still holds the old value.
               this.OnNameChanging(oldValue, value);
               this._name = value;
               this._isNameExplicitlySet = true;
               base.VulcanOnPropertyChanged("Name", oldValue, this._name);
               this.OnScopedNameChanged(oldScopedName, this.ScopedName);
               // When the cache is itself a scope boundary, every defined successor is told the
               // old and new scoped names so it can rebuild its own.
               if (this is IScopeBoundary)
               {
                  foreach (IFrameworkItem successor in this.AllDefinedSuccessors())
                  {
                     var referenceableItem = successor as IReferenceableItem;
                     if (referenceableItem != null)
                     {
                        referenceableItem.NotifyScopeBoundaryScopedNameChanged(oldScopedName, this.ScopedName);
                     }
                  }
               }

               this.OnNameChanged(oldValue, this._name);
               this.NotifySingletonPropertyChangeTarget("Name");
            }
         }
      }

      /// <summary>
      /// Written to XML as the enum member's name from ToString.
      /// </summary>
      [AstXNameBinding("CubeCacheType", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Cube Cache Type")]
      public CubeCacheType CubeCacheType
      {
         get { return this._cubeCacheType; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetCubeCacheType++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._cubeCacheType = value;
               return;
            }

            if (this._cubeCacheType != value)
            {
               CubeCacheType oldValue = this._cubeCacheType;
               this._cubeCacheType = value;
               this._isCubeCacheTypeExplicitlySet = true;
               base.VulcanOnPropertyChanged("CubeCacheType", oldValue, this._cubeCacheType);
               this.NotifySingletonPropertyChangeTarget("CubeCacheType");
            }
         }
      }

      /// <summary>
      /// These bindings map each element name read from XML to the concrete measure-side type. They
      /// must agree with the names GetMeasureElementName produces on output.
      /// </summary>
      [AstXNameBinding("Calculation", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(Calculation))]
      [AstXNameBinding("KpiCache", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(KpiCache))]
      [AstXNameBinding("DisplayFolderCache", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(DisplayFolderCache))]
      [AstXNameBinding("KpiElementCache", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(KpiElementCache))]
      [AstXNameBinding("MeasureCache", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(MeasureCache))]
      [AstXNameBinding("MeasureGroupCache", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(MeasureGroupCache))]
      [AstXNameBinding("KpiMeasureGroupCache", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(KpiMeasureGroupCache))]
      [Browsable(true)]
      [DisplayName("Measures")]
      public VulcanCollection<MeasureCache> Measures
      {
         get { return this._measures; }
      }

      /// <summary>
      /// A "VirtualDimensionCache" element reads as that subtype, and "Dimension" reads as the base
      /// DimensionCache.
      /// </summary>
      [AstXNameBinding("VirtualDimensionCache", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(VirtualDimensionCache))]
      [AstXNameBinding("Dimension", PropertyRole.Default, SchemaType.Element, true, SubtypeOverride = typeof(DimensionCache))]
      [Browsable(true)]
      [DisplayName("Dimensions")]
      public VulcanCollection<DimensionCache> Dimensions
      {
         get { return this._dimensions; }
      }

      /// <summary>
      /// Unserialized. Change detection uses reference equality, so a different wrapper for the
      /// same workbook still counts as a change.
      /// </summary>
      [AstXNameBinding("Workbook", PropertyRole.Default, SchemaType.Unserialized, false)]
      [Browsable(true)]
      [DisplayName("Workbook")]
      public Workbook Workbook
      {
         get { return this._workbook; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetWorkbook++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._workbook = value;
               return;
            }

            if (!ReferenceEquals(this._workbook, value))
            {
               Workbook oldValue = this._workbook;
               this._workbook = value;
               base.VulcanOnPropertyChanged("Workbook", oldValue, this._workbook);
               this.NotifySingletonPropertyChangeTarget("Workbook");
            }
         }
      }

      [AstXNameBinding("Worksheet", PropertyRole.Default, SchemaType.Unserialized, false)]
      [Browsable(true)]
      [DisplayName("Worksheet")]
      public Worksheet Worksheet
      {
         get { return this._worksheet; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetWorksheet++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._worksheet = value;
               return;
            }

            if (!ReferenceEquals(this._worksheet, value))
            {
               Worksheet oldValue = this._worksheet;
               this._worksheet = value;
               base.VulcanOnPropertyChanged("Worksheet", oldValue, this._worksheet);
               this.NotifySingletonPropertyChangeTarget("Worksheet");
            }
         }
      }

      /// <summary>
      /// Has no XName binding, so it takes no part in XML reading or writing at all.
      /// </summary>
      [Browsable(true)]
      [DisplayName("Pivot Table Manager")]
      public PivotTableManager PivotTableManager
      {
         get { return this._pivotTableManager; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetPivotTableManager++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._pivotTableManager = value;
               return;
            }

            if (!ReferenceEquals(this._pivotTableManager, value))
            {
               PivotTableManager oldValue = this._pivotTableManager;
               this._pivotTableManager = value;
               base.VulcanOnPropertyChanged("PivotTableManager", oldValue, this._pivotTableManager);
               this.NotifySingletonPropertyChangeTarget("PivotTableManager");
            }
         }
      }

      [AstXNameBinding("MajorVersion", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Major Version")]
      public int MajorVersion
      {
         get { return this._majorVersion; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetMajorVersion++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._majorVersion = value;
               return;
            }

            if (this._majorVersion != value)
            {
               int oldValue = this._majorVersion;
               this._majorVersion = value;
               this._isMajorVersionExplicitlySet = true;
               base.VulcanOnPropertyChanged("MajorVersion", oldValue, this._majorVersion);
               this.NotifySingletonPropertyChangeTarget("MajorVersion");
            }
         }
      }

      [AstXNameBinding("MinorVersion", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Minor Version")]
      public int MinorVersion
      {
         get { return this._minorVersion; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetMinorVersion++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._minorVersion = value;
               return;
            }

            if (this._minorVersion != value)
            {
               int oldValue = this._minorVersion;
               this._minorVersion = value;
               this._isMinorVersionExplicitlySet = true;
               base.VulcanOnPropertyChanged("MinorVersion", oldValue, this._minorVersion);
               this.NotifySingletonPropertyChangeTarget("MinorVersion");
            }
         }
      }

      [AstXNameBinding("CubeFieldsCount", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Cube Fields Count")]
      public int CubeFieldsCount
      {
         get { return this._cubeFieldsCount; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetCubeFieldsCount++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._cubeFieldsCount = value;
               return;
            }

            if (this._cubeFieldsCount != value)
            {
               int oldValue = this._cubeFieldsCount;
               this._cubeFieldsCount = value;
               this._isCubeFieldsCountExplicitlySet = true;
               base.VulcanOnPropertyChanged("CubeFieldsCount", oldValue, this._cubeFieldsCount);
               this.NotifySingletonPropertyChangeTarget("CubeFieldsCount");
            }
         }
      }

      /// <summary>
      /// Written to XML as lowercase "true" or "false".
      /// </summary>
      [AstXNameBinding("IsVertipaq", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Is Vertipaq")]
      public bool IsVertipaq
      {
         get { return this._isVertipaq; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetIsVertipaq++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._isVertipaq = value;
               return;
            }

            if (this._isVertipaq != value)
            {
               bool oldValue = this._isVertipaq;
               this._isVertipaq = value;
               this._isIsVertipaqExplicitlySet = true;
               base.VulcanOnPropertyChanged("IsVertipaq", oldValue, this._isVertipaq);
               this.NotifySingletonPropertyChangeTarget("IsVertipaq");
            }
         }
      }

      /// <summary>
      /// This count and the three after it are what CheckAndUpdateCubeDefCounts compares against a
      /// fresh CubeDef.
      /// </summary>
      [AstXNameBinding("CubeDefMeasuresCount", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Cube Def Measures Count")]
      public int CubeDefMeasuresCount
      {
         get { return this._cubeDefMeasuresCount; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetCubeDefMeasuresCount++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._cubeDefMeasuresCount = value;
               return;
            }

            if (this._cubeDefMeasuresCount != value)
            {
               int oldValue = this._cubeDefMeasuresCount;
               this._cubeDefMeasuresCount = value;
               this._isCubeDefMeasuresCountExplicitlySet = true;
               base.VulcanOnPropertyChanged("CubeDefMeasuresCount", oldValue, this._cubeDefMeasuresCount);
               this.NotifySingletonPropertyChangeTarget("CubeDefMeasuresCount");
            }
         }
      }

      [AstXNameBinding("CubeDefDimensionsCount", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Cube Def Dimensions Count")]
      public int CubeDefDimensionsCount
      {
         get { return this._cubeDefDimensionsCount; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetCubeDefDimensionsCount++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._cubeDefDimensionsCount = value;
               return;
            }

            if (this._cubeDefDimensionsCount != value)
            {
               int oldValue = this._cubeDefDimensionsCount;
               this._cubeDefDimensionsCount = value;
               this._isCubeDefDimensionsCountExplicitlySet = true;
               base.VulcanOnPropertyChanged("CubeDefDimensionsCount", oldValue, this._cubeDefDimensionsCount);
               this.NotifySingletonPropertyChangeTarget("CubeDefDimensionsCount");
            }
         }
      }

      [AstXNameBinding("CubeDefNamedSetCount", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Cube Def Named Set Count")]
      public int CubeDefNamedSetCount
      {
         get { return this._cubeDefNamedSetCount; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetCubeDefNamedSetCount++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._cubeDefNamedSetCount = value;
               return;
            }

            if (this._cubeDefNamedSetCount != value)
            {
               int oldValue = this._cubeDefNamedSetCount;
               this._cubeDefNamedSetCount = value;
               this._isCubeDefNamedSetCountExplicitlySet = true;
               base.VulcanOnPropertyChanged("CubeDefNamedSetCount", oldValue, this._cubeDefNamedSetCount);
               this.NotifySingletonPropertyChangeTarget("CubeDefNamedSetCount");
            }
         }
      }

      [AstXNameBinding("CubeDefKpiCount", PropertyRole.Default, SchemaType.Attribute, false)]
      [Browsable(true)]
      [DisplayName("Cube Def Kpi Count")]
      public int CubeDefKpiCount
      {
         get { return this._cubeDefKpiCount; }
         set
         {
            if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && this.IsAstNodeReadOnly)
            {
               return;
            }

            this._countSetCubeDefKpiCount++;
            if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
            {
               this._cubeDefKpiCount = value;
               return;
            }

            if (this._cubeDefKpiCount != value)
            {
               int oldValue = this._cubeDefKpiCount;
               this._cubeDefKpiCount = value;
               this._isCubeDefKpiCountExplicitlySet = true;
               base.VulcanOnPropertyChanged("CubeDefKpiCount", oldValue, this._cubeDefKpiCount);
               this.NotifySingletonPropertyChangeTarget("CubeDefKpiCount");
            }
         }
      }

      /// <summary>
      /// Forwards a singleton property change to the collection or owner that registered as
      /// notification target, if one is set.
      /// </summary>
      private void NotifySingletonPropertyChangeTarget(string propertyName)
      {
         if (this.PropertyChangeNotificationTarget != null)
         {
            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      #endregion

      /// <summary>
      /// Hooks that NotifyCollectionPropertyChanged calls for its collection properties; a part
      /// of the class may implement them, and without one the calls do nothing.
      /// </summary>
      partial void _measures_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);
      partial void _dimensions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e);

      /// <summary>
      /// Routes changes to the two root collections by the PropertyName given to them in
      /// InitializeAstNode, then always lets the base class see the change too.
      /// </summary>
      public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
      {
         if (propertyName == "Measures")
         {
            this._measures_CollectionChanged(sender, e);
         }

         if (propertyName == "Dimensions")
         {
            this._dimensions_CollectionChanged(sender, e);
         }

         base.NotifyCollectionPropertyChanged(sender, propertyName, e);
      }

      #region Copy and Merge

      /// <summary>
      /// Copies scalar values through the setters, so read-only and explicit-flag rules apply. A
      /// source that is not a CubeCache gets only the base copy.
      /// </summary>
      public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
      {
         base.CopyFrom(frameworkItem, unboundReferences);
         var source = frameworkItem as CubeCache;
         if (source == null)
         {
            return;
         }

         this.Caption = source.Caption;
         this.Description = source.Description;
         this.LastProcessed = source.LastProcessed;
         this.LastUpdated = source.LastUpdated;
         this.Name = source.Name;
         this.CubeCacheType = source.CubeCacheType;
         // The source's own measure and dimension instances are re-parented to this cache and
         // added. They are shared, not cloned, and the source's collections still list them.
         foreach (MeasureCache measure in source.Measures)
         {
            measure.ParentItem = this;
            this.Measures.Add(measure);
         }

         foreach (DimensionCache dimension in source.Dimensions)
         {
            dimension.ParentItem = this;
            this.Dimensions.Add(dimension);
         }

         this.Workbook = source.Workbook;
         this.Worksheet = source.Worksheet;
         this.PivotTableManager = source.PivotTableManager;
         this.MajorVersion = source.MajorVersion;
         this.MinorVersion = source.MinorVersion;
         this.CubeFieldsCount = source.CubeFieldsCount;
         this.IsVertipaq = source.IsVertipaq;
         this.CubeDefMeasuresCount = source.CubeDefMeasuresCount;
         this.CubeDefDimensionsCount = source.CubeDefDimensionsCount;
         this.CubeDefNamedSetCount = source.CubeDefNamedSetCount;
         this.CubeDefKpiCount = source.CubeDefKpiCount;
      }

      /// <summary>
      /// Merges another cache's values into this one while keeping the existing XML attributes
      /// bound to this item.
      /// </summary>
      public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
      {
         base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
         var source = frameworkItem as CubeCache;
         if (source == null)
         {
            return;
         }

         var element = this.BoundXObject.XObject as XElement;
         // Moves the framework-item annotation on an existing attribute to this cache before the
         // value is assigned. Without it, a later emission could resolve the attribute to the
         // source object. When the bound object is not an element, nothing is rebound.
         Action<string> rebindAttribute = attributeName =>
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
            };

         rebindAttribute("Caption");
         this.Caption = source.Caption;
         rebindAttribute("Description");
         this.Description = source.Description;
         rebindAttribute("LastProcessed");
         this.LastProcessed = source.LastProcessed;
         rebindAttribute("LastUpdated");
         this.LastUpdated = source.LastUpdated;
         rebindAttribute("Name");
         this.Name = source.Name;
         rebindAttribute("CubeCacheType");
         this.CubeCacheType = source.CubeCacheType;
         // Collections are merged item by item rather than replaced, so existing child objects and
         // their XML survive where they line up with the source.
         this.Measures_MergeCollectionProperty(source.BimlFile, source.Measures, unboundReferences, mergeBoundXObjects);
         this.Dimensions_MergeCollectionProperty(source.BimlFile, source.Dimensions, unboundReferences, mergeBoundXObjects);
         // The unserialized properties have no attribute to rebind and are simply assigned.
         this.Workbook = source.Workbook;
         this.Worksheet = source.Worksheet;
         this.PivotTableManager = source.PivotTableManager;
         rebindAttribute("MajorVersion");
         this.MajorVersion = source.MajorVersion;
         rebindAttribute("MinorVersion");
         this.MinorVersion = source.MinorVersion;
         rebindAttribute("CubeFieldsCount");
         this.CubeFieldsCount = source.CubeFieldsCount;
         rebindAttribute("IsVertipaq");
         this.IsVertipaq = source.IsVertipaq;
         rebindAttribute("CubeDefMeasuresCount");
         this.CubeDefMeasuresCount = source.CubeDefMeasuresCount;
         rebindAttribute("CubeDefDimensionsCount");
         this.CubeDefDimensionsCount = source.CubeDefDimensionsCount;
         rebindAttribute("CubeDefNamedSetCount");
         this.CubeDefNamedSetCount = source.CubeDefNamedSetCount;
         rebindAttribute("CubeDefKpiCount");
         this.CubeDefKpiCount = source.CubeDefKpiCount;
      }

      /// <summary>
      /// Makes this cache's measures that belong to bimlFile match sourceList in order and type.
      /// Items from other files are stepped over and kept.
      /// </summary>
      private void Measures_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<MeasureCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
      {
         if (mergeBoundXObjects)
         {
            EngineUtility.MergeBoundXObjects(sourceList, this.Measures);
         }

         // A positive value means source items still need inserting, and a negative value means
         // surplus local items still need removing. It is zero once the counts agree.
         int countDifference = sourceList.Count - this.Measures.Count(item => item.BimlFile == bimlFile);
         int index = 0;
         foreach (MeasureCache sourceItem in sourceList)
         {
            // Advances past items owned by other files, so positions are compared only among items
            // of this file.
            while (index < this.Measures.Count && this.Measures[index].BimlFile != bimlFile)
            {
               index++;
            }

            // A mismatch is resolved only while the counts still differ. Example: with local [A,
            // B, C] and source [A, C], the difference is -1. A merges at position 0. For C,
            // position 1 holds B, so B is removed, the difference becomes 0, and C merges into the
            // item now at position 1.
            if (countDifference != 0 && (index >= this.Measures.Count || this.Measures[index].Name != sourceItem.Name))
            {
               if (countDifference > 0)
               {
                  // An empty instance of the source item's type is inserted and then filled by the
                  // MergeFrom below. Example: with local [A] and source [A, B], B is inserted at
                  // position 1.
                  this.Measures.Insert(index, (MeasureCache)EngineUtility.CreateFrameworkItemInstance(this, bimlFile, sourceItem.GetType(), this.ForceDisableIncrementalChangeTracking));
                  countDifference--;
               }
               else
               {
                  // Removes local items until one with the source item's name reaches this
                  // position or the surplus is used up. After each removal, the position is moved
                  // past items from other files again.
                  while (countDifference < 0 && (index >= this.Measures.Count || this.Measures[index].Name != sourceItem.Name))
                  {
                     this.Measures.RemoveAt(index);
                     countDifference++;
                     while (index < this.Measures.Count && this.Measures[index].BimlFile != bimlFile)
                     {
                        index++;
                     }
                  }
               }
            }

            // Items of the same type are merged in place, so existing object identity and
            // references survive.
            if (this.Measures[index].GetType() == sourceItem.GetType())
            {
               this.Measures[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
            }
            else
            {
               // A type change replaces the object at that position with a new instance of the
               // source type, then merges into it. When the name is unchanged, what referred to
               // the old item is pointed at the new one; its references are taken before removal.
               MeasureCache oldItem = this.Measures[index];
               var references = new List<FrameworkItemReference>(oldItem.References);
               this.Measures.RemoveAt(index);
               this.Measures.Insert(index, (MeasureCache)EngineUtility.CreateFrameworkItemInstance(this, bimlFile, sourceItem.GetType(), this.ForceDisableIncrementalChangeTracking));
               this.Measures[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
               if (oldItem.Name == sourceItem.Name)
               {
                  foreach (FrameworkItemReference reference in references)
                  {
                     reference.RedirectReference(this.Measures[index]);
                  }
               }
            }

            index++;
         }

         // Source items are exhausted, so any remaining surplus local items from this file are
         // removed one by one.
         while (countDifference < 0)
         {
            while (index < this.Measures.Count && this.Measures[index].BimlFile != bimlFile)
            {
               index++;
            }

            this.Measures.RemoveAt(index);
            countDifference++;
         }
      }

      /// <summary>
      /// The same positional merge as for Measures, applied to dimensions.
      /// </summary>
      private void Dimensions_MergeCollectionProperty(BimlFile bimlFile, VulcanCollection<DimensionCache> sourceList, UnboundReferences unboundReferences, bool mergeBoundXObjects)
      {
         if (mergeBoundXObjects)
         {
            EngineUtility.MergeBoundXObjects(sourceList, this.Dimensions);
         }

         int countDifference = sourceList.Count - this.Dimensions.Count(item => item.BimlFile == bimlFile);
         int index = 0;
         foreach (DimensionCache sourceItem in sourceList)
         {
            while (index < this.Dimensions.Count && this.Dimensions[index].BimlFile != bimlFile)
            {
               index++;
            }

            if (countDifference != 0 && (index >= this.Dimensions.Count || this.Dimensions[index].Name != sourceItem.Name))
            {
               if (countDifference > 0)
               {
                  this.Dimensions.Insert(index, (DimensionCache)EngineUtility.CreateFrameworkItemInstance(this, bimlFile, sourceItem.GetType(), this.ForceDisableIncrementalChangeTracking));
                  countDifference--;
               }
               else
               {
                  while (countDifference < 0 && (index >= this.Dimensions.Count || this.Dimensions[index].Name != sourceItem.Name))
                  {
                     this.Dimensions.RemoveAt(index);
                     countDifference++;
                     while (index < this.Dimensions.Count && this.Dimensions[index].BimlFile != bimlFile)
                     {
                        index++;
                     }
                  }
               }
            }

            if (this.Dimensions[index].GetType() == sourceItem.GetType())
            {
               this.Dimensions[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
            }
            else
            {
               // The old item's references are taken before it is removed.
               DimensionCache oldItem = this.Dimensions[index];
               var references = new List<FrameworkItemReference>(oldItem.References);
               this.Dimensions.RemoveAt(index);
               this.Dimensions.Insert(index, (DimensionCache)EngineUtility.CreateFrameworkItemInstance(this, bimlFile, sourceItem.GetType(), this.ForceDisableIncrementalChangeTracking));
               this.Dimensions[index].MergeFrom(sourceItem, unboundReferences, mergeBoundXObjects);
               if (oldItem.Name == sourceItem.Name)
               {
                  foreach (FrameworkItemReference reference in references)
                  {
                     reference.RedirectReference(this.Dimensions[index]);
                  }
               }
            }

            index++;
         }

         while (countDifference < 0)
         {
            while (index < this.Dimensions.Count && this.Dimensions[index].BimlFile != bimlFile)
            {
               index++;
            }

            this.Dimensions.RemoveAt(index);
            countDifference++;
         }
      }

      #endregion

      #region Xml Emission

      /// <summary>
      /// Emits XML for one recorded property or collection action. A ScopedName action first makes
      /// every referencing item re-emit the property that points here, so their XML shows the new
      /// name.
      /// </summary>
      public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager)
      {
         base.EmitXmlForAction(action, bimlFileManager);
         if (action.PropertyName == "ScopedName" && this.References != null)
         {
            foreach (FrameworkItemReference reference in this.References)
            {
               reference.ReferencingItem.EmitXmlForProperty(reference.PropertyName, reference.CollectionIndex);
            }
         }

         // Collection actions go to the collection emitters. Every other property name goes to the
         // scalar emitters.
         switch (action.PropertyName)
         {
            case "Measures":
               this.Measures_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
               break;
            case "Dimensions":
               this.Dimensions_EmitCollectionXml((AstEngineCollectionAction)action, bimlFileManager);
               break;
            default:
               this.EmitSingletonXml(action.PropertyName);
               break;
         }
      }

      /// <summary>
      /// Re-emits one property. For a collection, the item at index has its element replaced in
      /// place.
      /// </summary>
      public override void EmitXmlForProperty(string propertyName, int index)
      {
         base.EmitXmlForProperty(propertyName, index);
         switch (propertyName)
         {
            case "Measures":
               this.Measures_EmitCollectionReplaceXml(index);
               break;
            case "Dimensions":
               this.Dimensions_EmitCollectionReplaceXml(index);
               break;
            default:
               this.EmitSingletonXml(propertyName);
               break;
         }
      }

      /// <summary>
      /// Names with no case here, such as Workbook, Worksheet or PivotTableManager, emit nothing.
      /// </summary>
      private void EmitSingletonXml(string propertyName)
      {
         switch (propertyName)
         {
            case "Caption":
               this.Caption_EmitSingletonXml();
               break;
            case "Description":
               this.Description_EmitSingletonXml();
               break;
            case "LastProcessed":
               this.LastProcessed_EmitSingletonXml();
               break;
            case "LastUpdated":
               this.LastUpdated_EmitSingletonXml();
               break;
            case "Name":
               this.Name_EmitSingletonXml();
               break;
            case "CubeCacheType":
               this.CubeCacheType_EmitSingletonXml();
               break;
            case "MajorVersion":
               this.MajorVersion_EmitSingletonXml();
               break;
            case "MinorVersion":
               this.MinorVersion_EmitSingletonXml();
               break;
            case "CubeFieldsCount":
               this.CubeFieldsCount_EmitSingletonXml();
               break;
            case "IsVertipaq":
               this.IsVertipaq_EmitSingletonXml();
               break;
            case "CubeDefMeasuresCount":
               this.CubeDefMeasuresCount_EmitSingletonXml();
               break;
            case "CubeDefDimensionsCount":
               this.CubeDefDimensionsCount_EmitSingletonXml();
               break;
            case "CubeDefNamedSetCount":
               this.CubeDefNamedSetCount_EmitSingletonXml();
               break;
            case "CubeDefKpiCount":
               this.CubeDefKpiCount_EmitSingletonXml();
               break;
         }
      }

      /// <summary>
      /// Builds this cache's XML from scratch. The order of calls fixes the order in which new
      /// attributes and child elements appear.
      /// </summary>
      public override void EmitAllXml(BimlFileManager bimlFileManager)
      {
         base.EmitAllXml(bimlFileManager);
         // A RootItemXsdName already written in expanded "{namespace}local" form is used as is.
         // Otherwise it is placed in the cube model namespace.
         XName rootName = this.RootItemXsdName.StartsWith("{", StringComparison.Ordinal)
                             ? XName.Get(this.RootItemXsdName)
                             : XName.Get(this.RootItemXsdName, CubeModelNamespace);
         this.BoundXObject.XObject = XmlEmitter.ChangeXObjectName(this.BoundXObject.XObject, rootName);

         this.Caption_EmitSingletonXml();
         this.Description_EmitSingletonXml();
         this.LastProcessed_EmitSingletonXml();
         this.LastUpdated_EmitSingletonXml();
         this.Name_EmitSingletonXml();
         this.CubeCacheType_EmitSingletonXml();

         // The flag true clears any existing wrapper before re-adding all items. Each child then
         // emits its own full XML.
         this.Measures_EmitCollectionAddWithWrapperXml(0, this.Measures.Count, bimlFileManager, true);
         foreach (MeasureCache measure in this.Measures)
         {
            measure.EmitAllXml(bimlFileManager);
         }

         this.Dimensions_EmitCollectionAddWithWrapperXml(0, this.Dimensions.Count, bimlFileManager, true);
         foreach (DimensionCache dimension in this.Dimensions)
         {
            dimension.EmitAllXml(bimlFileManager);
         }

         this.MajorVersion_EmitSingletonXml();
         this.MinorVersion_EmitSingletonXml();
         this.CubeFieldsCount_EmitSingletonXml();
         this.IsVertipaq_EmitSingletonXml();
         this.CubeDefMeasuresCount_EmitSingletonXml();
         this.CubeDefDimensionsCount_EmitSingletonXml();
         this.CubeDefNamedSetCount_EmitSingletonXml();
         this.CubeDefKpiCount_EmitSingletonXml();
      }

      /// <summary>
      /// A null value removes the attribute whatever the flag. A non-null value is written only
      /// when its explicit-set flag is true, so values loaded with notifications disabled are never
      /// written.
      /// </summary>
      private void EmitStringAttributeXml(string attributeName, string value, bool isExplicitlySet)
      {
         var element = this.BoundXObject.XObject as XElement;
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

      /// <summary>
      /// Value types are never null, so this variant never removes an attribute. It writes only
      /// when the explicit-set flag is true.
      /// </summary>
      private void EmitValueAttributeXml(string attributeName, string value, bool isExplicitlySet)
      {
         var element = this.BoundXObject.XObject as XElement;
         if (element != null && isExplicitlySet)
         {
            element.SetAttributeValue(XName.Get(attributeName), value);
         }
      }

      private void Caption_EmitSingletonXml()
      {
         this.EmitStringAttributeXml("Caption", this.Caption, this._isCaptionExplicitlySet);
      }

      private void Description_EmitSingletonXml()
      {
         this.EmitStringAttributeXml("Description", this.Description, this._isDescriptionExplicitlySet);
      }

      private void LastProcessed_EmitSingletonXml()
      {
         // The "s" format with invariant culture gives the same text on any machine locale, so the
         // file reads back the same everywhere.
         this.EmitValueAttributeXml("LastProcessed", this.LastProcessed.ToString("s", CultureInfo.InvariantCulture), this._isLastProcessedExplicitlySet);
      }

      private void LastUpdated_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("LastUpdated", this.LastUpdated.ToString("s", CultureInfo.InvariantCulture), this._isLastUpdatedExplicitlySet);
      }

      private void Name_EmitSingletonXml()
      {
         this.EmitStringAttributeXml("Name", this.Name, this._isNameExplicitlySet);
      }

      private void CubeCacheType_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("CubeCacheType", this.CubeCacheType.ToString(), this._isCubeCacheTypeExplicitlySet);
      }

      private void MajorVersion_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("MajorVersion", this.MajorVersion.ToString(CultureInfo.InvariantCulture), this._isMajorVersionExplicitlySet);
      }

      private void MinorVersion_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("MinorVersion", this.MinorVersion.ToString(CultureInfo.InvariantCulture), this._isMinorVersionExplicitlySet);
      }

      private void CubeFieldsCount_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("CubeFieldsCount", this.CubeFieldsCount.ToString(CultureInfo.InvariantCulture), this._isCubeFieldsCountExplicitlySet);
      }

      private void IsVertipaq_EmitSingletonXml()
      {
         // Lowercased because Boolean.ToString yields "True" and "False", while XML Schema
         // booleans are lowercase.
         this.EmitValueAttributeXml("IsVertipaq", this.IsVertipaq.ToString().ToLowerInvariant(), this._isIsVertipaqExplicitlySet);
      }

      private void CubeDefMeasuresCount_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("CubeDefMeasuresCount", this.CubeDefMeasuresCount.ToString(CultureInfo.InvariantCulture), this._isCubeDefMeasuresCountExplicitlySet);
      }

      private void CubeDefDimensionsCount_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("CubeDefDimensionsCount", this.CubeDefDimensionsCount.ToString(CultureInfo.InvariantCulture), this._isCubeDefDimensionsCountExplicitlySet);
      }

      private void CubeDefNamedSetCount_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("CubeDefNamedSetCount", this.CubeDefNamedSetCount.ToString(CultureInfo.InvariantCulture), this._isCubeDefNamedSetCountExplicitlySet);
      }

      private void CubeDefKpiCount_EmitSingletonXml()
      {
         this.EmitValueAttributeXml("CubeDefKpiCount", this.CubeDefKpiCount.ToString(CultureInfo.InvariantCulture), this._isCubeDefKpiCountExplicitlySet);
      }

      /// <summary>
      /// Chooses the element name for a measure-side item, checking the more specific types first.
      /// KpiMeasureGroupCache is tested before MeasureGroupCache because LoadKpis stores it in a
      /// MeasureGroupCache variable. If the general check ran first, KPI groups would be written as
      /// plain measure groups. A null item gives null.
      /// </summary>
      private static XName GetMeasureElementName(MeasureCache item)
      {
         if (item is KpiMeasureGroupCache)
         {
            return XName.Get("KpiMeasureGroupCache", CubeModelNamespace);
         }

         if (item is KpiCache)
         {
            return XName.Get("KpiCache", CubeModelNamespace);
         }

         if (item is Calculation)
         {
            return XName.Get("Calculation", CubeModelNamespace);
         }

         if (item is KpiElementCache)
         {
            return XName.Get("KpiElementCache", CubeModelNamespace);
         }

         if (item is MeasureGroupCache)
         {
            return XName.Get("MeasureGroupCache", CubeModelNamespace);
         }

         if (item is DisplayFolderCache)
         {
            return XName.Get("DisplayFolderCache", CubeModelNamespace);
         }

         return item != null ? XName.Get("MeasureCache", CubeModelNamespace) : null;
      }

      /// <summary>
      /// Any DimensionCache that is not virtual is written as "Dimension", the name the Dimensions
      /// binding reads back.
      /// </summary>
      private static XName GetDimensionElementName(DimensionCache item)
      {
         if (item is VirtualDimensionCache)
         {
            return XName.Get("VirtualDimensionCache", CubeModelNamespace);
         }

         return item != null ? XName.Get("Dimension", CubeModelNamespace) : null;
      }

      /// <summary>
      /// Appends a collection wrapper to this cache's element with indentation around it. The
      /// leading text is one indent step when the element already has children, or left padding
      /// otherwise. If either padding cannot be computed, the wrapper is added bare.
      /// </summary>
      private void AddCollectionWrapperXml(XElement wrapperElement)
      {
         var element = (XElement)this.BoundXObject.XObject;
         bool usesTabs = XmlEmitter.UsesTabSpacing(element);
         XText leadingText;
         if (element.Nodes().Any())
         {
            leadingText = usesTabs ? new XText("\t") : new XText("    ");
         }
         else
         {
            leadingText = XmlEmitter.GetLeftPadding(element, 1, true, usesTabs);
         }

         XText trailingText = XmlEmitter.GetLeftPadding(element, 0, true, usesTabs);
         if (leadingText != null && trailingText != null)
         {
            element.Add(leadingText, wrapperElement, trailingText);
         }
         else
         {
            element.Add(wrapperElement);
         }
      }

      /// <summary>
      /// Places an item's XML. With no target element but an existing collection element, the item
      /// is appended at the end with padding. With no target and no collection element, nothing is
      /// placed. Index 0 goes before the target. Any other index goes after the target, preceded by
      /// its padding or else a newline.
      /// </summary>
      private static void InsertCollectionItemXml(IXObjectMappingProvider collection, XElement targetElement, XObject itemXObject, int index)
      {
         if (targetElement == null && collection.BoundXObject.XObject != null)
         {
            var collectionElement = (XElement)collection.BoundXObject.XObject;
            bool usesTabs = XmlEmitter.UsesTabSpacing(collectionElement);
            XText leadingText = collectionElement.Nodes().Any()
                                   ? (usesTabs ? new XText("\t") : new XText("    "))
                                   : XmlEmitter.GetLeftPadding(collectionElement, 1, true, usesTabs);
            XText trailingText = XmlEmitter.GetLeftPadding(collectionElement, 0, true, usesTabs);
            if (leadingText != null && trailingText != null)
            {
               collectionElement.Add(leadingText, itemXObject, trailingText);
            }
            else
            {
               collectionElement.Add(itemXObject);
            }

            return;
         }

         if (targetElement == null)
         {
            return;
         }

         if (index == 0)
         {
            targetElement.AddBeforeSelf(itemXObject);
            return;
         }

         XText padding = XmlEmitter.GetLeftPadding(targetElement, 0, true);
         if (padding != null)
         {
            targetElement.AddAfterSelf(padding, itemXObject);
         }
         else
         {
            targetElement.AddAfterSelf(new XText(Environment.NewLine), itemXObject);
         }
      }

      /// <summary>
      /// Removes the item's element together with the whitespace-only text nodes just before it, so
      /// no blank line is left behind. Non-whitespace text stops the cleanup.
      /// </summary>
      private static void RemoveCollectionItemXml(IXObjectMappingProvider collection, int index)
      {
         XElement element = XmlEmitter.GetTargetCollectionXElement(collection, index, true);
         if (element == null)
         {
            return;
         }

         var text = element.PreviousNode as XText;
         while (text != null && text.ToString().Trim().Length == 0)
         {
            var previousText = text.PreviousNode as XText;
            text.Remove();
            text = previousText;
         }

         element.Remove();
      }

      /// <summary>
      /// Turns one collection change into XML edits. A removal that empties the collection also
      /// removes its wrapper element. A move emits nothing.
      /// </summary>
      private void Measures_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
      {
         if (action.ActionType == ActionType.Add)
         {
            this.Measures_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
         }

         if (action.ActionType == ActionType.Remove)
         {
            for (int i = action.OldItems.Count - 1; i >= 0; i--)
            {
               this.Measures_EmitCollectionRemoveXml(i, action);
            }

            if (this.Measures.Count == 0)
            {
               this.RemoveCollectionXmlElement(this.Measures);
            }
         }

         if (action.ActionType == ActionType.Clear)
         {
            this.Measures_EmitCollectionClearXml();
         }

         if (action.ActionType == ActionType.Move)
         {
            this.Measures_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
         }

         if (action.ActionType == ActionType.Replace)
         {
            this.Measures_EmitCollectionReplaceXml(action.NewStartingIndex);
         }
      }

      /// <summary>
      /// Reuses the item's bound XObject when it has one, renamed to the name for its type.
      /// Otherwise a new element is made. The item is then rebound under "Measures" and inserted,
      /// unless it is handed to its own file.
      /// </summary>
      private void Measures_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
      {
         XElement targetElement = XmlEmitter.GetTargetCollectionXElement(this.Measures, index);
         MeasureCache item = this.Measures[index];
         XName elementName = GetMeasureElementName(item);
         item.ParentItem = this;

         XObject itemXObject;
         if (item.BoundXObject.XObject != null)
         {
            itemXObject = XmlEmitter.ChangeXObjectName(item.BoundXObject.XObject, elementName);
            // During a node type change the reused element may still sit under its old parent. It
            // is detached first so that it can be inserted again.
            if (bimlFileManager != null && bimlFileManager.IsInChangeNodeType && itemXObject.Parent != null)
            {
               ((XElement)itemXObject).Remove();
            }
         }
         else
         {
            itemXObject = new XElement(item.GetXObjectName());
         }

         item.BoundXObject = new XObjectMapping(itemXObject, "Measures");
         // When the file manager writes several files, an item with no BimlFile becomes a root
         // node of a separate file instead of being inserted here.
         if (bimlFileManager != null && !bimlFileManager.EmitSingleFile && item.BimlFile == null)
         {
            bimlFileManager.AddRootNodeBimlFile(item);
            return;
         }

         InsertCollectionItemXml(this.Measures, targetElement, itemXObject, index);
      }

      /// <summary>
      /// A wrapper is created only when none is bound and the add covers the whole collection. For
      /// example, adding 3 items to a 3-item collection with no wrapper creates one, then adds
      /// indices 0 to 2.
      /// </summary>
      private void Measures_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
      {
         XElement wrapperElement = null;
         if ((this.Measures.BoundXObject == null || this.Measures.BoundXObject.XObject == null) && this.Measures.Count == count && count > 0)
         {
            wrapperElement = XmlEmitter.CreateCollectionXmlElement(this.Measures, "Measures", CubeModelNamespace);
         }
         else if (buildFromScratch && this.Measures.BoundXObject != null && this.Measures.BoundXObject.XObject != null)
         {
            ((XElement)this.Measures.BoundXObject.XObject).RemoveAll();
         }

         if (wrapperElement != null)
         {
            this.AddCollectionWrapperXml(wrapperElement);
         }

         for (int i = 0; i < count; i++)
         {
            this.Measures_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
         }
      }

      private void Measures_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
      {
         RemoveCollectionItemXml(this.Measures, action.OldStartingIndex + index);
      }

      /// <summary>
      /// Removes the whole wrapper and unbinds it. The next add then builds a fresh wrapper.
      /// </summary>
      private void Measures_EmitCollectionClearXml()
      {
         if (this.Measures.BoundXObject != null && this.Measures.BoundXObject.XObject != null && this.Measures.BoundXObject.XObject.Parent != null)
         {
            ((XElement)this.Measures.BoundXObject.XObject).Remove();
            this.Measures.BoundXObject = null;
         }
      }

      private void Measures_EmitCollectionMoveXml(int oldIndex, int newIndex)
      {
      }

      /// <summary>
      /// Expects the item already to have a bound XObject. That object is renamed to suit the
      /// item's type and swapped into the old element's place.
      /// </summary>
      private void Measures_EmitCollectionReplaceXml(int index)
      {
         XElement targetElement = XmlEmitter.GetTargetCollectionXElement(this.Measures, index, true);
         MeasureCache item = this.Measures[index];
         XName elementName = GetMeasureElementName(item);
         item.ParentItem = this;
         XObject itemXObject = XmlEmitter.ChangeXObjectName(item.BoundXObject.XObject, elementName);
         item.BoundXObject = new XObjectMapping(itemXObject, "Measures");
         targetElement.ReplaceWith(itemXObject);
      }

      /// <summary>
      /// The same handling as for Measures, applied to Dimensions.
      /// </summary>
      private void Dimensions_EmitCollectionXml(AstEngineCollectionAction action, BimlFileManager bimlFileManager)
      {
         if (action.ActionType == ActionType.Add)
         {
            this.Dimensions_EmitCollectionAddWithWrapperXml(action.NewStartingIndex, action.NewItems.Count, bimlFileManager, false);
         }

         if (action.ActionType == ActionType.Remove)
         {
            for (int i = action.OldItems.Count - 1; i >= 0; i--)
            {
               this.Dimensions_EmitCollectionRemoveXml(i, action);
            }

            if (this.Dimensions.Count == 0)
            {
               this.RemoveCollectionXmlElement(this.Dimensions);
            }
         }

         if (action.ActionType == ActionType.Clear)
         {
            this.Dimensions_EmitCollectionClearXml();
         }

         if (action.ActionType == ActionType.Move)
         {
            this.Dimensions_EmitCollectionMoveXml(action.OldStartingIndex, action.NewStartingIndex);
         }

         if (action.ActionType == ActionType.Replace)
         {
            this.Dimensions_EmitCollectionReplaceXml(action.NewStartingIndex);
         }
      }

      private void Dimensions_EmitCollectionAddXml(int index, BimlFileManager bimlFileManager)
      {
         XElement targetElement = XmlEmitter.GetTargetCollectionXElement(this.Dimensions, index);
         DimensionCache item = this.Dimensions[index];
         XName elementName = GetDimensionElementName(item);
         item.ParentItem = this;

         XObject itemXObject;
         if (item.BoundXObject.XObject != null)
         {
            itemXObject = XmlEmitter.ChangeXObjectName(item.BoundXObject.XObject, elementName);
            if (bimlFileManager != null && bimlFileManager.IsInChangeNodeType && itemXObject.Parent != null)
            {
               ((XElement)itemXObject).Remove();
            }
         }
         else
         {
            itemXObject = new XElement(item.GetXObjectName());
         }

         item.BoundXObject = new XObjectMapping(itemXObject, "Dimensions");
         if (bimlFileManager != null && !bimlFileManager.EmitSingleFile && item.BimlFile == null)
         {
            bimlFileManager.AddRootNodeBimlFile(item);
            return;
         }

         InsertCollectionItemXml(this.Dimensions, targetElement, itemXObject, index);
      }

      private void Dimensions_EmitCollectionAddWithWrapperXml(int startingIndex, int count, BimlFileManager bimlFileManager, bool buildFromScratch)
      {
         XElement wrapperElement = null;
         if ((this.Dimensions.BoundXObject == null || this.Dimensions.BoundXObject.XObject == null) && this.Dimensions.Count == count && count > 0)
         {
            wrapperElement = XmlEmitter.CreateCollectionXmlElement(this.Dimensions, "Dimensions", CubeModelNamespace);
         }
         else if (buildFromScratch && this.Dimensions.BoundXObject != null && this.Dimensions.BoundXObject.XObject != null)
         {
            ((XElement)this.Dimensions.BoundXObject.XObject).RemoveAll();
         }

         if (wrapperElement != null)
         {
            this.AddCollectionWrapperXml(wrapperElement);
         }

         for (int i = 0; i < count; i++)
         {
            this.Dimensions_EmitCollectionAddXml(startingIndex + i, bimlFileManager);
         }
      }

      private void Dimensions_EmitCollectionRemoveXml(int index, AstEngineCollectionAction action)
      {
         RemoveCollectionItemXml(this.Dimensions, action.OldStartingIndex + index);
      }

      private void Dimensions_EmitCollectionClearXml()
      {
         if (this.Dimensions.BoundXObject != null && this.Dimensions.BoundXObject.XObject != null && this.Dimensions.BoundXObject.XObject.Parent != null)
         {
            ((XElement)this.Dimensions.BoundXObject.XObject).Remove();
            this.Dimensions.BoundXObject = null;
         }
      }

      private void Dimensions_EmitCollectionMoveXml(int oldIndex, int newIndex)
      {
      }

      private void Dimensions_EmitCollectionReplaceXml(int index)
      {
         XElement targetElement = XmlEmitter.GetTargetCollectionXElement(this.Dimensions, index, true);
         DimensionCache item = this.Dimensions[index];
         XName elementName = GetDimensionElementName(item);
         item.ParentItem = this;
         XObject itemXObject = XmlEmitter.ChangeXObjectName(item.BoundXObject.XObject, elementName);
         item.BoundXObject = new XObjectMapping(itemXObject, "Dimensions");
         targetElement.ReplaceWith(itemXObject);
      }

      /// <summary>
      /// Removes a collection's wrapper along with every text node directly before it, then unbinds
      /// the collection. It returns without effect when no element is bound.
      /// </summary>
      private void RemoveCollectionXmlElement(IXObjectMappingProvider collection)
      {
         if (collection.BoundXObject == null)
         {
            return;
         }

         var element = collection.BoundXObject.XObject as XElement;
         if (element == null)
         {
            return;
         }

         var text = element.PreviousNode as XText;
         while (text != null)
         {
            var previousText = text.PreviousNode as XText;
            text.Remove();
            text = previousText;
         }

         element.Remove();
         collection.BoundXObject = null;
      }

      #endregion

      #region Ast Node

      public override void Validate(ValidationReporter validationReporter)
      {
         base.Validate(validationReporter);
      }

      /// <summary>
      /// Lists the base class's nodes, then the top-level measures, then the dimensions. Nested
      /// children are not listed here.
      /// </summary>
      public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
      {
         var definedNodes = new VulcanCollection<IFrameworkItem>();
         definedNodes.AddRange(base.DefinedAstNodes());
         if (this._measures != null)
         {
            foreach (MeasureCache measure in this._measures)
            {
               definedNodes.Add(measure);
            }
         }

         if (this._dimensions != null)
         {
            foreach (DimensionCache dimension in this._dimensions)
            {
               definedNodes.Add(dimension);
            }
         }

         return definedNodes;
      }

      /// <summary>
      /// A cache with no parent, or not bound under a property, is written as the root element.
      /// That name matches RootItemXsdName.
      /// </summary>
      public override XName GetXObjectName()
      {
         if (this.ParentItem == null || this.BoundXObject.PropertyName == null)
         {
            return XName.Get("VividCubeCacheXsd", CubeModelNamespace);
         }

         return base.GetXObjectName();
      }

      public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
      {
         return new List<IScopeBoundary> { this.ScopeBoundary };
      }

      public override IFrameworkItem Duplicate()
      {
         return this.Duplicate(this.ParentItem);
      }

      public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
      {
         return this.Duplicate(this.ParentItem, duplicateMapping);
      }

      public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
      {
         return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
      }

      /// <summary>
      /// All Duplicate overloads end here. GetSourceToDuplicateDefinitionMappings must leave an
      /// entry for this cache and for each top-level child in the mapping, or the indexers below
      /// throw.
      /// </summary>
      public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
      {
         SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
         this.DuplicateInto(duplicateMapping[this], duplicateMapping);
         return duplicateMapping[this];
      }

      public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
      {
         base.DuplicateInto(targetItem, duplicateMapping);
         // Throws when the target is null or not a CubeCache.
         if (targetItem == null || !typeof(CubeCache).IsAssignableFrom(targetItem.GetType()))
         {
            throw new ArgumentException("Provided target node is not of the correct type.");
         }

         var target = (CubeCache)targetItem;
         target.Caption = this.Caption;
         target.Description = this.Description;
         target.LastProcessed = this.LastProcessed;
         target.LastUpdated = this.LastUpdated;
         target.Name = this.Name;
         target.CubeCacheType = this.CubeCacheType;
         foreach (MeasureCache measure in this.Measures)
         {
            // Each child's duplicate must already be in the mapping. It is added to the target
            // before being filled by that child's DuplicateInto.
            IFrameworkItem duplicate = duplicateMapping[measure];
            target.Measures.Add((MeasureCache)duplicate);
            measure.DuplicateInto(duplicate, duplicateMapping);
         }

         foreach (DimensionCache dimension in this.Dimensions)
         {
            IFrameworkItem duplicate = duplicateMapping[dimension];
            target.Dimensions.Add((DimensionCache)duplicate);
            dimension.DuplicateInto(duplicate, duplicateMapping);
         }

         target.Workbook = this.Workbook;
         target.Worksheet = this.Worksheet;
         target.PivotTableManager = this.PivotTableManager;
         target.MajorVersion = this.MajorVersion;
         target.MinorVersion = this.MinorVersion;
         target.CubeFieldsCount = this.CubeFieldsCount;
         target.IsVertipaq = this.IsVertipaq;
         target.CubeDefMeasuresCount = this.CubeDefMeasuresCount;
         target.CubeDefDimensionsCount = this.CubeDefDimensionsCount;
         target.CubeDefNamedSetCount = this.CubeDefNamedSetCount;
         target.CubeDefKpiCount = this.CubeDefKpiCount;
      }

      /// <summary>
      /// An empty CubeCache under the given parent. It keeps only the bound property name, so its
      /// XML element name resolves the same way.
      /// </summary>
      public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
      {
         var husk = new CubeCache(parentItem);
         husk.BoundXObject.PropertyName = this.BoundXObject.PropertyName;
         return husk;
      }

      #endregion

      #region Referenceable Item

      [Browsable(false)]
      public override IScopeBoundary ScopeBoundary
      {
         get { return base.ScopeBoundary; }
         // Notifies successors only when the computed scoped name really changes. Example: moving
         // from boundary "Root" to "Model" for a cache named "Sales" changes "Root.Sales" to
         // "Model.Sales". With no boundary, the scoped name is just Name.
         protected set
         {
            IScopeBoundary oldBoundary = base.ScopeBoundary;
            if (ReferenceEquals(oldBoundary, value))
            {
               return;
            }

            base.ScopeBoundary = value;
            string oldScopedName = oldBoundary == null ? this.Name : ((IReferenceableItem)oldBoundary).ScopedName + "." + this.Name;
            string newScopedName = value == null ? this.Name : ((IReferenceableItem)value).ScopedName + "." + this.Name;
            if (oldScopedName != newScopedName)
            {
               this.NotifySuccessorsOfScopedNameChange(oldScopedName, newScopedName);
            }
         }
      }

      [Browsable(false)]
      public string ScopedNamePrefix
      {
         get { return this.ScopedNamePrefixBackingStore; }
         // A null prefix on either side is compared as Name, so clearing a prefix equal to Name
         // raises nothing.
         protected set
         {
            if (this.ScopedNamePrefixBackingStore == value)
            {
               return;
            }

            string oldScopedName = this.ScopedNamePrefixBackingStore ?? this.Name;
            this.ScopedNamePrefixBackingStore = value;
            string newScopedName = this.ScopedNamePrefixBackingStore ?? this.Name;
            if (oldScopedName != newScopedName)
            {
               this.NotifySuccessorsOfScopedNameChange(oldScopedName, newScopedName);
            }
         }
      }

      private void NotifySuccessorsOfScopedNameChange(string oldScopedName, string newScopedName)
      {
         foreach (IFrameworkItem successor in this.AllDefinedSuccessors())
         {
            var referenceableItem = successor as IReferenceableItem;
            if (referenceableItem != null)
            {
               referenceableItem.NotifyScopeBoundaryScopedNameChanged(oldScopedName, newScopedName);
            }
         }
      }

      [Browsable(false)]
      public int ReferenceCount
      {
         get { return this._referenceCount; }
         // Kept equal to References.Count by the reference methods, and raises a change only when
         // the count moves.
         set
         {
            if (this._referenceCount != value)
            {
               int oldValue = this._referenceCount;
               this._referenceCount = value;
               base.VulcanOnPropertyChanged("ReferenceCount", oldValue, this._referenceCount);
            }
         }
      }

      [Browsable(false)]
      public HashSet<FrameworkItemReference> References { get; private set; }

      /// <summary>
      /// Adds at most one reference per referencing item and property, relying on
      /// FrameworkItemReference equality in the HashSet. It returns true whether or not anything
      /// was added.
      /// </summary>
      public bool Reference(IFrameworkItem frameworkItem, string propertyName)
      {
         var reference = new FrameworkItemReference(frameworkItem, propertyName, this);
         if (!this.References.Contains(reference))
         {
            this.References.Add(reference);
            this.ReferenceCount = this.References.Count;
         }

         return true;
      }

      /// <summary>
      /// Null arguments return false without touching the set. Otherwise the count is refreshed
      /// even when nothing was removed.
      /// </summary>
      public bool Unreference(IFrameworkItem frameworkItem, string propertyName)
      {
         if (frameworkItem == null || propertyName == null)
         {
            return false;
         }

         var reference = new FrameworkItemReference(frameworkItem, propertyName, this);
         bool removed = this.References.Remove(reference);
         this.ReferenceCount = this.References.Count;
         return removed;
      }

      public bool Unreference(IFrameworkItem frameworkItem)
      {
         if (frameworkItem == null)
         {
            return false;
         }

         bool removed = false;
         // Walks a copy so the set can be modified during the loop.
         foreach (FrameworkItemReference reference in new List<FrameworkItemReference>(this.References))
         {
            if (reference.ReferencingItem == frameworkItem && reference.ReferencedItem == this)
            {
               // Remove is evaluated first, so every matching reference is removed even after an
               // earlier match has set removed to true.
               removed = this.References.Remove(reference) || removed;
            }
         }

         this.ReferenceCount = this.References.Count;
         return removed;
      }

      /// <summary>
      /// Returns false when no symbol table can be reached, so the cache stays undefined.
      /// </summary>
      public bool DefineSymbol()
      {
         if (this.SymbolTableProvider != null && this.SymbolTableProvider.SymbolTable != null)
         {
            this.SymbolTableProvider.SymbolTable.Add(this);
            return true;
         }

         return false;
      }

      /// <summary>
      /// Clears each referencing property to null by reflection, then removes this cache from its
      /// symbol table. The copy protects the loop if clearing a property changes References.
      /// </summary>
      public bool Undefine()
      {
         foreach (FrameworkItemReference reference in new List<FrameworkItemReference>(this.References))
         {
            PropertyInfo property = reference.ReferencingItem.GetType().GetProperty(reference.PropertyName);
            property.SetValue(reference.ReferencingItem, null, null);
         }

         return this.SymbolTableProvider != null
                && this.SymbolTableProvider.SymbolTable != null
                && this.SymbolTableProvider.SymbolTable.Remove(this);
      }

      /// <summary>
      /// Appends this cache's own name to the boundary's names. For example, boundary "Old" renamed
      /// to "New" reports "Old.Sales" becoming "New.Sales".
      /// </summary>
      public void NotifyScopeBoundaryScopedNameChanged(string oldScopedName, string newScopedName)
      {
         string suffix = "." + this.Name;
         this.OnScopedNameChanged(oldScopedName + suffix, newScopedName + suffix);
      }

      /// <summary>
      /// The symbol table is updated before any listener runs, so handlers that look the cache up
      /// by its new scoped name find it.
      /// </summary>
      protected void OnScopedNameChanged(string oldValue, string newValue)
      {
         ISymbolTableProvider symbolTableProvider = this.SymbolTableProvider;
         if (symbolTableProvider != null && symbolTableProvider.SymbolTable != null)
         {
            symbolTableProvider.SymbolTable.NotifyScopedNameChanged(this);
         }

         base.VulcanOnPropertyChanged("ScopedName", oldValue, newValue);
         EventHandler<VulcanPropertyChangedEventArgs> handler = this.ScopedNameChanged;
         if (handler != null)
         {
            handler(this, new VulcanPropertyChangedEventArgs("ScopedName", oldValue, newValue));
         }
      }

      protected void OnNameChanging(string oldValue, string newValue)
      {
         EventHandler<VulcanPropertyChangedEventArgs> handler = this.NameChanging;
         if (handler != null)
         {
            handler(this, new VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
         }
      }

      protected void OnNameChanged(string oldValue, string newValue)
      {
         EventHandler<VulcanPropertyChangedEventArgs> handler = this.NameChanged;
         if (handler != null)
         {
            handler(this, new VulcanPropertyChangedEventArgs("Name", oldValue, newValue));
         }
      }

      /// <summary>
      /// Does nothing while change infrastructure is disabled. The weak listener is also stored
      /// locally so that the matching removal can find it again.
      /// </summary>
      protected void AddScopedNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
      {
         if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
         {
            return;
         }

         if (this._scopedNameChangedListeners == null)
         {
            this._scopedNameChangedListeners = new List<WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>>();
         }

         var listener = new WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs>(source, handler);
         this._scopedNameChangedListeners.Add(listener);
         ScopedNameChangedEventManager.AddListener(source, listener);
      }

      protected void RemoveScopedNameChangedEventListener(IReferenceableItem source, EventHandler<VulcanPropertyChangedEventArgs> handler)
      {
         if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure || this._scopedNameChangedListeners == null)
         {
            return;
         }

         // When the same handler was added more than once for a source, the most recently added
         // listener is removed first.
         WeakEventListener<IReferenceableItem, VulcanPropertyChangedEventArgs> listener =
            this._scopedNameChangedListeners.LastOrDefault(l => l.Source == source && l.Handler == handler);
         if (listener != null)
         {
            this._scopedNameChangedListeners.Remove(listener);
            ScopedNameChangedEventManager.RemoveListener(source, listener);
         }
      }

      #endregion

      #region Root Item

      public Type TierFilteredRootItemType
      {
         get { return typeof(TierFilteredCubeCache); }
      }

      /// <summary>
      /// Routes an item into Measures or Dimensions by type. Items of any other type are ignored.
      /// </summary>
      public void AddRootNode(IFrameworkItem frameworkItem)
      {
         var measure = frameworkItem as MeasureCache;
         var dimension = frameworkItem as DimensionCache;
         if (measure != null)
         {
            this.Measures.Add(measure);
            return;
         }

         if (dimension != null)
         {
            this.Dimensions.Add(dimension);
         }
      }

      public bool RemoveRootNode(IFrameworkItem frameworkItem)
      {
         var measure = frameworkItem as MeasureCache;
         if (measure != null)
         {
            return this.Measures.Remove(measure);
         }

         var dimension = frameworkItem as DimensionCache;
         return dimension != null && this.Dimensions.Remove(dimension);
      }

      /// <summary>
      /// Identity test, so only these two exact collection instances count as root collections.
      /// </summary>
      public bool IsRootCollection(object collection)
      {
         return ReferenceEquals(collection, this.Measures) || ReferenceEquals(collection, this.Dimensions);
      }

      public bool IsRootCollectionObjectType(Type type)
      {
         return typeof(MeasureCache).IsAssignableFrom(type) || typeof(DimensionCache).IsAssignableFrom(type);
      }

      public bool IsRootCollectionObject(IFrameworkItem frameworkItem)
      {
         return this.GetRootCollectionName(frameworkItem) != null;
      }

      /// <summary>
      /// The returned names equal the PropertyName values set on the collections in
      /// InitializeAstNode.
      /// </summary>
      public string GetRootCollectionName(IFrameworkItem frameworkItem)
      {
         if (frameworkItem is MeasureCache)
         {
            return "Measures";
         }

         if (frameworkItem is DimensionCache)
         {
            return "Dimensions";
         }

         return null;
      }

      public string RootItemXsdName
      {
         get { return "VividCubeCacheXsd"; }
      }

      /// <summary>
      /// Created in InitializeAstNode. The loaders, hidden-item restore and drill-through code all
      /// look cube items up through it.
      /// </summary>
      public SymbolTable SymbolTable { get; private set; }

      #endregion
   }
}
