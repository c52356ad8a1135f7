/*
 * Implements the measure's bound properties with change tracking, copying, merging, XML emission
 * and duplication. Each setter is ignored on a read-only node unless a global override is on.
 * Otherwise it counts the write; with the change infrastructure disabled it only stores the value,
 * and on a real change it stores it, marks the property as explicitly set, raises the change event
 * and notifies the notification target. The emit methods write an attribute on the bound element
 * only for properties marked as explicitly set, and remove it for null strings and references.
 * CopyFrom, MergeFrom and DuplicateInto all assign through these setters, so they raise the same
 * events and set the same flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Ixvatro.ReportInterface;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Vivid.Model
{
	/// <summary>
	/// Measure object model.
	/// </summary>
	[AstSchemaTypeBindingAttribute("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
	public partial class MeasureCache
	{
		/// <summary>
		/// _Is Visible
		/// </summary>
		private bool _isVisible;
		/// <summary>
		/// Property for _IsVisible
		/// </summary>
		[AstXNameBinding("IsVisible", PropertyRole.Simple, SchemaType.DerivedItem)]
		[DisplayName("Is Visible")]
		[Browsable(true)]
		public bool IsVisible 
		{ 
			get { return _isVisible; }
			set
			{
				// Writes to a read-only node are dropped without an exception unless the global
				// override flag is set, so a caller cannot tell from the setter that a value was
				// ignored.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			// The counter is raised before the disabled-infrastructure check, so it counts every
			// accepted write, including writes of an unchanged value.
			_countSetIsVisible++;
			// With the change infrastructure disabled the value is stored without comparison,
			// without setting the explicitly-set flag and without events. A value stored this way
			// is emitted only if an earlier tracked change already set the flag.
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_isVisible = value;
				return;
			}
			
			// An equal value stops here: no flag, no event and no notification.
			if (_isVisible != value)
			{
				bool oldValue = _isVisible;
				_isVisible = value;
                // Nothing in this class resets this flag, so it stays true after any tracked
                // change, even a change back to the default value.
                _isIsVisibleExplicitlySet = true;

				// The event is raised after the field is updated, so handlers reading IsVisible
				// see the new value, and the old value is passed alongside it.
				VulcanOnPropertyChanged("IsVisible", oldValue, _isVisible);
				// The notification target is optional; when it is null only the change event above
				// is raised.
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
				}
			}
		
				}
			}
		}
		
		/// <summary>
		/// Set only by a tracked change of IsVisible; IsVisible_EmitSingletonXml writes the
		/// attribute only while this is true.
		/// </summary>
		private bool _isIsVisibleExplicitlySet;
		/// <summary>
		/// Counts the writes that passed the read-only check, whether or not the value changed.
		/// </summary>
		private int _countSetIsVisible;
		/// <summary>
		/// End Property for _IsVisible
		/// </summary>

		/// <summary>
		/// _Number Format
		/// </summary>
		private string _numberFormat;
		/// <summary>
		/// Property for _NumberFormat
		/// </summary>
		[DisplayName("Number Format")]
		[AstXNameBinding("NumberFormat", PropertyRole.Simple, SchemaType.DerivedItem)]
		[Browsable(true)]
		public string NumberFormat 
		{ 
			get { return _numberFormat; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetNumberFormat++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_numberFormat = value;
				return;
			}
			
			// Strings compare by value, so assigning "General" again raises nothing. The first
			// "General" from a constructor differs from the initial null and therefore sets the
			// explicit flag, so the attribute is emitted for every constructed measure whose
			// writes were tracked.
			if (_numberFormat != value)
			{
				string oldValue = _numberFormat;
				_numberFormat = value;
                _isNumberFormatExplicitlySet = true;

				VulcanOnPropertyChanged("NumberFormat", oldValue, _numberFormat);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("NumberFormat"));
				}
			}
		
				}
			}
		}
		
		private bool _isNumberFormatExplicitlySet;
		private int _countSetNumberFormat;
		/// <summary>
		/// End Property for _NumberFormat
		/// </summary>

		/// <summary>
		/// _Associated Calculation
		/// </summary>
		private Calculation _associatedCalculation;
		/// <summary>
		/// Property for _AssociatedCalculation
		/// </summary>
		[DisplayName("Associated Calculation")]
		[Browsable(true)]
		[AstXNameBinding("AssociatedCalculationName", PropertyRole.StringReference, SchemaType.DerivedItem)]
		public Calculation AssociatedCalculation 
		{ 
			get { return _associatedCalculation; }
			set
			{
				// This reference property keeps no write counter and no explicitly-set flag; its
				// emission depends only on whether it is null.
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				// On this path the field is replaced without calling Unreference or Reference, so
				// neither calculation's reference bookkeeping changes.
				_associatedCalculation = value;
				return;
			}
			
			if (_associatedCalculation != value)
			{
				// The old calculation is unreferenced before the new one is referenced, so only
				// the current target records this measure. The string names which of this
				// measure's references is tracked.
				if (_associatedCalculation != null)
				{
					_associatedCalculation.Unreference(this, "AssociatedCalculation");
				}
				// The old value is captured before the swap so that the event can carry both the
				// previous and the new calculation.
				Calculation oldValue = _associatedCalculation;
				_associatedCalculation = value;
				if (_associatedCalculation != null)
				{
					_associatedCalculation.Reference(this, "AssociatedCalculation");
				}

				VulcanOnPropertyChanged("AssociatedCalculation", oldValue, _associatedCalculation);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("AssociatedCalculation"));
				}
			}
		
				}
			}
		}
		
		/// <summary>
		/// End Property for _AssociatedCalculation
		/// </summary>

		/// <summary>
		/// _Aliased Kpi
		/// </summary>
		private KpiElementCache _aliasedKpi;
		/// <summary>
		/// Property for _AliasedKpi
		/// </summary>
		[Browsable(true)]
		[DisplayName("Aliased Kpi")]
		[AstXNameBinding("AliasedKpiName", PropertyRole.StringReference, SchemaType.DerivedItem)]
		public KpiElementCache AliasedKpi 
		{ 
			get { return _aliasedKpi; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_aliasedKpi = value;
				return;
			}
			
			// Uses the same reference bookkeeping as AssociatedCalculation, recorded under the
			// name "AliasedKpi".
			if (_aliasedKpi != value)
			{
				if (_aliasedKpi != null)
				{
					_aliasedKpi.Unreference(this, "AliasedKpi");
				}
				KpiElementCache oldValue = _aliasedKpi;
				_aliasedKpi = value;
				if (_aliasedKpi != null)
				{
					_aliasedKpi.Reference(this, "AliasedKpi");
				}

				VulcanOnPropertyChanged("AliasedKpi", oldValue, _aliasedKpi);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("AliasedKpi"));
				}
			}
		
				}
			}
		}
		
		/// <summary>
		/// End Property for _AliasedKpi
		/// </summary>

		/// <summary>
		/// _Expression
		/// </summary>
		private string _expression;
		/// <summary>
		/// Property for _Expression
		/// </summary>
		[DisplayName("Expression")]
		[AstXNameBinding("Expression", PropertyRole.Simple, SchemaType.DerivedItem)]
		[Browsable(true)]
		public string Expression 
		{ 
			get { return _expression; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetExpression++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_expression = value;
				return;
			}
			
			// GetConstituentMeasures reads Expression on every call, so a change is seen there at
			// once. IsServerCalculated is only assigned in the constructors and is not recomputed
			// by this setter.
			if (_expression != value)
			{
				string oldValue = _expression;
				_expression = value;
                _isExpressionExplicitlySet = true;

				VulcanOnPropertyChanged("Expression", oldValue, _expression);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Expression"));
				}
			}
		
				}
			}
		}
		
		private bool _isExpressionExplicitlySet;
		private int _countSetExpression;
		/// <summary>
		/// End Property for _Expression
		/// </summary>

		/// <summary>
		/// _Is Local Calculated
		/// </summary>
		private bool _isLocalCalculated;
		/// <summary>
		/// Property for _IsLocalCalculated
		/// </summary>
		[DisplayName("Is Local Calculated")]
		[AstXNameBinding("IsLocalCalculated", PropertyRole.Simple, SchemaType.DerivedItem)]
		[Browsable(true)]
		public bool IsLocalCalculated 
		{ 
			get { return _isLocalCalculated; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetIsLocalCalculated++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_isLocalCalculated = value;
				return;
			}
			
			// The constructors assign false, which equals the initial false, so for row-based and
			// implicit measures the flag stays unset and no IsLocalCalculated attribute is written
			// unless the value is later changed.
			if (_isLocalCalculated != value)
			{
				bool oldValue = _isLocalCalculated;
				_isLocalCalculated = value;
                _isIsLocalCalculatedExplicitlySet = true;

				VulcanOnPropertyChanged("IsLocalCalculated", oldValue, _isLocalCalculated);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsLocalCalculated"));
				}
			}
		
				}
			}
		}
		
		private bool _isIsLocalCalculatedExplicitlySet;
		private int _countSetIsLocalCalculated;
		/// <summary>
		/// End Property for _IsLocalCalculated
		/// </summary>

		/// <summary>
		/// _Measure Group
		/// </summary>
		private string _measureGroup;
		/// <summary>
		/// Property for _MeasureGroup
		/// </summary>
		[DisplayName("Measure Group")]
		[Browsable(true)]
		[AstXNameBinding("MeasureGroup", PropertyRole.Simple, SchemaType.DerivedItem)]
		public string MeasureGroup 
		{ 
			get { return _measureGroup; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetMeasureGroup++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_measureGroup = value;
				return;
			}
			
			// This holds the group name string from the schema row; the MeasureGroups property
			// instead searches group objects by reference and does not read this value.
			if (_measureGroup != value)
			{
				string oldValue = _measureGroup;
				_measureGroup = value;
                _isMeasureGroupExplicitlySet = true;

				VulcanOnPropertyChanged("MeasureGroup", oldValue, _measureGroup);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("MeasureGroup"));
				}
			}
		
				}
			}
		}
		
		private bool _isMeasureGroupExplicitlySet;
		private int _countSetMeasureGroup;
		/// <summary>
		/// End Property for _MeasureGroup
		/// </summary>

		/// <summary>
		/// _Numeric Precision
		/// </summary>
		private int _numericPrecision;
		/// <summary>
		/// Property for _NumericPrecision
		/// </summary>
		[DisplayName("Numeric Precision")]
		[Browsable(true)]
		[AstXNameBinding("NumericPrecision", PropertyRole.Simple, SchemaType.DerivedItem)]
		public int NumericPrecision 
		{ 
			get { return _numericPrecision; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetNumericPrecision++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_numericPrecision = value;
				return;
			}
			
			// A row whose precision is 0 assigns the default 0, so nothing changes, the flag stays
			// unset and the attribute is omitted; a precision of 15 sets the flag.
			if (_numericPrecision != value)
			{
				int oldValue = _numericPrecision;
				_numericPrecision = value;
                _isNumericPrecisionExplicitlySet = true;

				VulcanOnPropertyChanged("NumericPrecision", oldValue, _numericPrecision);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("NumericPrecision"));
				}
			}
		
				}
			}
		}
		
		private bool _isNumericPrecisionExplicitlySet;
		private int _countSetNumericPrecision;
		/// <summary>
		/// End Property for _NumericPrecision
		/// </summary>

		/// <summary>
		/// _Numeric Scale
		/// </summary>
		private int _numericScale;
		/// <summary>
		/// Property for _NumericScale
		/// </summary>
		[Browsable(true)]
		[DisplayName("Numeric Scale")]
		[AstXNameBinding("NumericScale", PropertyRole.Simple, SchemaType.DerivedItem)]
		public int NumericScale 
		{ 
			get { return _numericScale; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetNumericScale++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_numericScale = value;
				return;
			}
			
			if (_numericScale != value)
			{
				int oldValue = _numericScale;
				_numericScale = value;
                _isNumericScaleExplicitlySet = true;

				VulcanOnPropertyChanged("NumericScale", oldValue, _numericScale);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("NumericScale"));
				}
			}
		
				}
			}
		}
		
		private bool _isNumericScaleExplicitlySet;
		private int _countSetNumericScale;
		/// <summary>
		/// End Property for _NumericScale
		/// </summary>

		/// <summary>
		/// _Pivot Table Layout
		/// </summary>
		private Ixvatro.Vivid.PresentationEngine.PivotTableLayout _pivotTableLayout;
		/// <summary>
		/// Property for _PivotTableLayout
		/// </summary>
		[Browsable(true)]
		[DisplayName("Pivot Table Layout")]
		public Ixvatro.Vivid.PresentationEngine.PivotTableLayout PivotTableLayout 
		{ 
			get { return _pivotTableLayout; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetPivotTableLayout++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_pivotTableLayout = value;
				return;
			}
			
			// This property has no explicitly-set flag and no markup binding. No emit method
			// handles it, so it is never written to XML and only lives in memory and through
			// copying.
			if (_pivotTableLayout != value)
			{
				Ixvatro.Vivid.PresentationEngine.PivotTableLayout oldValue = _pivotTableLayout;
				_pivotTableLayout = value;

				VulcanOnPropertyChanged("PivotTableLayout", oldValue, _pivotTableLayout);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("PivotTableLayout"));
				}
			}
		
				}
			}
		}
		
		private int _countSetPivotTableLayout;
		/// <summary>
		/// End Property for _PivotTableLayout
		/// </summary>

		/// <summary>
		/// _Units
		/// </summary>
		private string _units;
		/// <summary>
		/// Property for _Units
		/// </summary>
		[Browsable(true)]
		[AstXNameBinding("Units", PropertyRole.Simple, SchemaType.DerivedItem)]
		[DisplayName("Units")]
		public string Units 
		{ 
			get { return _units; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetUnits++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_units = value;
				return;
			}
			
			// A row with an empty MEASURE_UNITS assigns "", which differs from the initial null,
			// so the flag is set and an empty Units attribute is emitted.
			if (_units != value)
			{
				string oldValue = _units;
				_units = value;
                _isUnitsExplicitlySet = true;

				VulcanOnPropertyChanged("Units", oldValue, _units);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Units"));
				}
			}
		
				}
			}
		}
		
		private bool _isUnitsExplicitlySet;
		private int _countSetUnits;
		/// <summary>
		/// End Property for _Units
		/// </summary>

		/// <summary>
		/// _Should Be Visible
		/// </summary>
		private System.Windows.Visibility _shouldBeVisible;
		/// <summary>
		/// Property for _ShouldBeVisible
		/// </summary>
		[AstXNameBinding("ShouldBeVisible", PropertyRole.Simple, SchemaType.DerivedItem)]
		[Browsable(true)]
		[DisplayName("Should Be Visible")]
		public System.Windows.Visibility ShouldBeVisible 
		{ 
			get { return _shouldBeVisible; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetShouldBeVisible++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_shouldBeVisible = value;
				return;
			}
			
			// Visibility is a WPF enum whose default member is Visible, so a new measure reads
			// Visible until this setter changes it.
			if (_shouldBeVisible != value)
			{
				System.Windows.Visibility oldValue = _shouldBeVisible;
				_shouldBeVisible = value;
                _isShouldBeVisibleExplicitlySet = true;

				VulcanOnPropertyChanged("ShouldBeVisible", oldValue, _shouldBeVisible);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ShouldBeVisible"));
				}
			}
		
				}
			}
		}
		
		private bool _isShouldBeVisibleExplicitlySet;
		private int _countSetShouldBeVisible;
		/// <summary>
		/// End Property for _ShouldBeVisible
		/// </summary>

		/// <summary>
		/// _Calculation Show As
		/// </summary>
		private Ixvatro.ReportInterface.PivotFieldCalculation _calculationShowAs;
		/// <summary>
		/// Property for _CalculationShowAs
		/// </summary>
		[DisplayName("Calculation Show As")]
		[AstXNameBinding("CalculationShowAs", PropertyRole.Simple, SchemaType.DerivedItem)]
		[Browsable(true)]
		public Ixvatro.ReportInterface.PivotFieldCalculation CalculationShowAs 
		{ 
			get { return _calculationShowAs; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetCalculationShowAs++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_calculationShowAs = value;
				return;
			}
			
			// Enum values compare by value, so assigning the current member again raises nothing.
			if (_calculationShowAs != value)
			{
				Ixvatro.ReportInterface.PivotFieldCalculation oldValue = _calculationShowAs;
				_calculationShowAs = value;
                _isCalculationShowAsExplicitlySet = true;

				VulcanOnPropertyChanged("CalculationShowAs", oldValue, _calculationShowAs);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("CalculationShowAs"));
				}
			}
		
				}
			}
		}
		
		private bool _isCalculationShowAsExplicitlySet;
		private int _countSetCalculationShowAs;
		/// <summary>
		/// End Property for _CalculationShowAs
		/// </summary>

		/// <summary>
		/// _Data Type
		/// </summary>
		private MeasureDataType _dataType;
		/// <summary>
		/// Property for _DataType
		/// </summary>
		[Browsable(true)]
		[DisplayName("Data Type")]
		[AstXNameBinding("DataType", PropertyRole.Simple, SchemaType.DerivedItem)]
		public MeasureDataType DataType 
		{ 
			get { return _dataType; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetDataType++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_dataType = value;
				return;
			}
			
			// MergeCubes assigns DataType through this setter, so a merge that changes the type
			// raises the change event and marks the property for emission.
			if (_dataType != value)
			{
				MeasureDataType oldValue = _dataType;
				_dataType = value;
                _isDataTypeExplicitlySet = true;

				VulcanOnPropertyChanged("DataType", oldValue, _dataType);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DataType"));
				}
			}
		
				}
			}
		}
		
		private bool _isDataTypeExplicitlySet;
		private int _countSetDataType;
		/// <summary>
		/// End Property for _DataType
		/// </summary>

		/// <summary>
		/// _Aggregation
		/// </summary>
		private AggregationType _aggregation;
		/// <summary>
		/// Property for _Aggregation
		/// </summary>
		[DisplayName("Aggregation")]
		[AstXNameBinding("Aggregation", PropertyRole.Simple, SchemaType.DerivedItem)]
		[Browsable(true)]
		public AggregationType Aggregation 
		{ 
			get { return _aggregation; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetAggregation++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_aggregation = value;
				return;
			}
			
			// Code 0 and unlisted codes both map to Unknown; if Unknown is the enum's default,
			// such a row changes nothing here and leaves the flag unset.
			if (_aggregation != value)
			{
				AggregationType oldValue = _aggregation;
				_aggregation = value;
                _isAggregationExplicitlySet = true;

				VulcanOnPropertyChanged("Aggregation", oldValue, _aggregation);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Aggregation"));
				}
			}
		
				}
			}
		}
		
		private bool _isAggregationExplicitlySet;
		private int _countSetAggregation;
		/// <summary>
		/// End Property for _Aggregation
		/// </summary>

		/// <summary>
		/// _Default Number Format
		/// </summary>
		private string _defaultNumberFormat;
		/// <summary>
		/// Property for _DefaultNumberFormat
		/// </summary>
		[Browsable(true)]
		[DisplayName("Default Number Format")]
		[AstXNameBinding("DefaultNumberFormat", PropertyRole.Simple, SchemaType.DerivedItem)]
		public string DefaultNumberFormat 
		{ 
			get { return _defaultNumberFormat; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetDefaultNumberFormat++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_defaultNumberFormat = value;
				return;
			}
			
			// Server refreshes through MergeCubes go through this setter as well, so a changed
			// server default format is emitted on the next emission.
			if (_defaultNumberFormat != value)
			{
				string oldValue = _defaultNumberFormat;
				_defaultNumberFormat = value;
                _isDefaultNumberFormatExplicitlySet = true;

				VulcanOnPropertyChanged("DefaultNumberFormat", oldValue, _defaultNumberFormat);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("DefaultNumberFormat"));
				}
			}
		
				}
			}
		}
		
		private bool _isDefaultNumberFormatExplicitlySet;
		private int _countSetDefaultNumberFormat;
		/// <summary>
		/// End Property for _DefaultNumberFormat
		/// </summary>

		/// <summary>
		/// _Is Implicit
		/// </summary>
		private bool _isImplicit;
		/// <summary>
		/// Property for _IsImplicit
		/// </summary>
		[Browsable(true)]
		[DisplayName("Is Implicit")]
		[AstXNameBinding("IsImplicit", PropertyRole.Simple, SchemaType.DerivedItem)]
		public bool IsImplicit 
		{ 
			get { return _isImplicit; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetIsImplicit++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_isImplicit = value;
				return;
			}
			
			// The implicit-measure constructor sets this to true, which is a tracked change;
			// CopyIsImplicit on another cube also goes through this setter, marking the
			// destination measure for emission.
			if (_isImplicit != value)
			{
				bool oldValue = _isImplicit;
				_isImplicit = value;
                _isIsImplicitExplicitlySet = true;

				VulcanOnPropertyChanged("IsImplicit", oldValue, _isImplicit);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("IsImplicit"));
				}
			}
		
				}
			}
		}
		
		private bool _isIsImplicitExplicitlySet;
		private int _countSetIsImplicit;
		/// <summary>
		/// End Property for _IsImplicit
		/// </summary>

		/// <summary>
		/// _Associated Implicit Dimension Item
		/// </summary>
		private string _associatedImplicitDimensionItem;
		/// <summary>
		/// Property for _AssociatedImplicitDimensionItem
		/// </summary>
		[AstXNameBinding("AssociatedImplicitDimensionItem", PropertyRole.Simple, SchemaType.DerivedItem)]
		[Browsable(true)]
		[DisplayName("Associated Implicit Dimension Item")]
		public string AssociatedImplicitDimensionItem 
		{ 
			get { return _associatedImplicitDimensionItem; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetAssociatedImplicitDimensionItem++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_associatedImplicitDimensionItem = value;
				return;
			}
			
			// GetImplicitMeasureDictionary uses this value as a dictionary key, so it must be
			// non-null for implicit measures; a null key makes Dictionary throw
			// ArgumentNullException.
			if (_associatedImplicitDimensionItem != value)
			{
				string oldValue = _associatedImplicitDimensionItem;
				_associatedImplicitDimensionItem = value;
                _isAssociatedImplicitDimensionItemExplicitlySet = true;

				VulcanOnPropertyChanged("AssociatedImplicitDimensionItem", oldValue, _associatedImplicitDimensionItem);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("AssociatedImplicitDimensionItem"));
				}
			}
		
				}
			}
		}
		
		private bool _isAssociatedImplicitDimensionItemExplicitlySet;
		private int _countSetAssociatedImplicitDimensionItem;
		/// <summary>
		/// End Property for _AssociatedImplicitDimensionItem
		/// </summary>

		/// <summary>
		/// _Implicit Measure Summarization Type
		/// </summary>
		private ImplicitMeasureSummarizationType _implicitMeasureSummarizationType;
		/// <summary>
		/// Property for _ImplicitMeasureSummarizationType
		/// </summary>
		[Browsable(true)]
		[DisplayName("Implicit Measure Summarization Type")]
		[AstXNameBinding("ImplicitMeasureSummarizationType", PropertyRole.Simple, SchemaType.DerivedItem)]
		public ImplicitMeasureSummarizationType ImplicitMeasureSummarizationType 
		{ 
			get { return _implicitMeasureSummarizationType; }
			set
			{
				if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
				{
			_countSetImplicitMeasureSummarizationType++;
			if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) 
			{
				_implicitMeasureSummarizationType = value;
				return;
			}
			
			// The setter stores any enum value, including values outside the named members,
			// because no range check is made.
			if (_implicitMeasureSummarizationType != value)
			{
				ImplicitMeasureSummarizationType oldValue = _implicitMeasureSummarizationType;
				_implicitMeasureSummarizationType = value;
                _isImplicitMeasureSummarizationTypeExplicitlySet = true;

				VulcanOnPropertyChanged("ImplicitMeasureSummarizationType", oldValue, _implicitMeasureSummarizationType);
				if (PropertyChangeNotificationTarget != null) 
				{
					PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ImplicitMeasureSummarizationType"));
				}
			}
		
				}
			}
		}
		
		private bool _isImplicitMeasureSummarizationTypeExplicitlySet;
		private int _countSetImplicitMeasureSummarizationType;
		/// <summary>
		/// End Property for _ImplicitMeasureSummarizationType
		/// </summary>



		/// <summary>
		/// Copies the AstNode properties from the source AstFrameworkItem into this instance.
		/// </summary>
		/// <param name="frameworkItem">The source item.</param>
		/// <param name="unboundReferences">The object mapping of unbound and bound references.</param>
		public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences) 
		{
			// The base copy runs first. When the source is not a MeasureCache the cast gives null
			// and only the base properties are copied.
			base.CopyFrom(frameworkItem, unboundReferences);
			MeasureCache source = frameworkItem as MeasureCache;
			
				// AstNode properties
				if (source != null)
				{
					// Each assignment goes through its setter, so a read-only target ignores it
					// and a changed value raises an event. References are copied as the same
					// objects, unlike DuplicateInto, which remaps them.
					IsVisible = source.IsVisible;
					NumberFormat = source.NumberFormat;
					AssociatedCalculation = source.AssociatedCalculation;
					AliasedKpi = source.AliasedKpi;
					Expression = source.Expression;
					IsLocalCalculated = source.IsLocalCalculated;
					MeasureGroup = source.MeasureGroup;
					NumericPrecision = source.NumericPrecision;
					NumericScale = source.NumericScale;
					PivotTableLayout = source.PivotTableLayout;
					Units = source.Units;
					ShouldBeVisible = source.ShouldBeVisible;
					CalculationShowAs = source.CalculationShowAs;
					DataType = source.DataType;
					Aggregation = source.Aggregation;
					DefaultNumberFormat = source.DefaultNumberFormat;
					IsImplicit = source.IsImplicit;
					AssociatedImplicitDimensionItem = source.AssociatedImplicitDimensionItem;
					ImplicitMeasureSummarizationType = source.ImplicitMeasureSummarizationType;
				}
		}

		/// <summary>
		/// Merges this instance with a mapped instance containing a diff of potential property values to be set on this instance. If an
		/// error occurs when setting a property then the BoundXObject's line info will be logged as an error.
		/// </summary>
		/// <param name="frameworkItem">The source item.</param>
		/// <param name="unboundReferences">The object mapping of unbound and bound references.</param>
		/// <param name="mergeBoundXObjects">A flag indicating whether or not to merge BoundXObjects from the source item to this instance if this
		/// instance has an XObject of the same type.</param>
		public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects) 
		{
			// The source's unresolved bindings are read before the base merge so that the
			// reference properties below can tell a reference that is truly absent from one that
			// is only not yet bound.
			HashSet<BindingItem> unboundReference = unboundReferences[frameworkItem];
			base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
			MeasureCache source = frameworkItem as MeasureCache;
			
				// AstNode properties
				if (source != null)
				{
					// When the bound object is not an element the cast gives null; the annotation
					// steps are then skipped and only the values are merged.
					XElement targetXObject = BoundXObject.XObject as XElement ;
					
				XName isVisiblePropertyName = XName.Get("IsVisible");
				if ( targetXObject != null )
				{
					// The attribute that carries this property on the target element has any
					// IFrameworkItem annotations replaced by this measure, so a lookup from the
					// markup back to the model lands on this item rather than on the merge source.
					var currentBinding = targetXObject.Attribute(isVisiblePropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				// The value is assigned after the annotation is moved; an equal value raises no
				// event.
				IsVisible = source.IsVisible;
					
				XName numberFormatPropertyName = XName.Get("NumberFormat");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(numberFormatPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				NumberFormat = source.NumberFormat;
					
				// A null source reference clears this measure's calculation only when the source
				// has no pending binding named AssociatedCalculation. While the name is still
				// unresolved the current reference is kept rather than wiped. Reference properties
				// get no attribute re-annotation here.
				if (source.AssociatedCalculation == null)
				{
					if (!unboundReference.Any(item => item.BoundProperty.Name == "AssociatedCalculation"))
					{
						AssociatedCalculation = null;
					}
				}
				else
				{
					AssociatedCalculation = source.AssociatedCalculation;
				}
					
				// Same rule as AssociatedCalculation: a null source reference clears AliasedKpi
				// only if no unbound AliasedKpi binding is pending for the source.
				if (source.AliasedKpi == null)
				{
					if (!unboundReference.Any(item => item.BoundProperty.Name == "AliasedKpi"))
					{
						AliasedKpi = null;
					}
				}
				else
				{
					AliasedKpi = source.AliasedKpi;
				}
					
				XName expressionPropertyName = XName.Get("Expression");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(expressionPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				Expression = source.Expression;
					
				XName isLocalCalculatedPropertyName = XName.Get("IsLocalCalculated");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(isLocalCalculatedPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				IsLocalCalculated = source.IsLocalCalculated;
					
				XName measureGroupPropertyName = XName.Get("MeasureGroup");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(measureGroupPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				MeasureGroup = source.MeasureGroup;
					
				XName numericPrecisionPropertyName = XName.Get("NumericPrecision");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(numericPrecisionPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				NumericPrecision = source.NumericPrecision;
					
				XName numericScalePropertyName = XName.Get("NumericScale");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(numericScalePropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				NumericScale = source.NumericScale;
					
				// PivotTableLayout has no markup attribute, so it is copied without any annotation
				// step.
				PivotTableLayout = source.PivotTableLayout;
					
				XName unitsPropertyName = XName.Get("Units");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(unitsPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				Units = source.Units;
					
				XName shouldBeVisiblePropertyName = XName.Get("ShouldBeVisible");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(shouldBeVisiblePropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				ShouldBeVisible = source.ShouldBeVisible;
					
				XName calculationShowAsPropertyName = XName.Get("CalculationShowAs");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(calculationShowAsPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				CalculationShowAs = source.CalculationShowAs;
					
				XName dataTypePropertyName = XName.Get("DataType");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(dataTypePropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				DataType = source.DataType;
					
				XName aggregationPropertyName = XName.Get("Aggregation");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(aggregationPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				Aggregation = source.Aggregation;
					
				XName defaultNumberFormatPropertyName = XName.Get("DefaultNumberFormat");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(defaultNumberFormatPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				DefaultNumberFormat = source.DefaultNumberFormat;
					
				XName isImplicitPropertyName = XName.Get("IsImplicit");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(isImplicitPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				IsImplicit = source.IsImplicit;
					
				XName associatedImplicitDimensionItemPropertyName = XName.Get("AssociatedImplicitDimensionItem");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(associatedImplicitDimensionItemPropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				AssociatedImplicitDimensionItem = source.AssociatedImplicitDimensionItem;
					
				XName implicitMeasureSummarizationTypePropertyName = XName.Get("ImplicitMeasureSummarizationType");
				if ( targetXObject != null )
				{
					var currentBinding = targetXObject.Attribute(implicitMeasureSummarizationTypePropertyName);
					if ( currentBinding != null )
					{
						currentBinding.RemoveAnnotations<IFrameworkItem>();
						currentBinding.AddAnnotation(this);
					}
				}
				
				ImplicitMeasureSummarizationType = source.ImplicitMeasureSummarizationType;
				}
		}

		#region AST XML emit methods

		/// <summary>
		/// Emits the XML for a particular action
		/// </summary>
		/// <param name="action">Action to emit XML for</param>
		/// <param name="bimlFileManager">BIML file manager</param>
		public override void EmitXmlForAction(AstEnginePropertyAction action, BimlFileManager bimlFileManager) 
		{
			// The base emits its own properties first. The name is then tested against every
			// property in turn; a name that matches nothing here, or PivotTableLayout, writes
			// nothing at this level.
			base.EmitXmlForAction(action, bimlFileManager);
			if (action.PropertyName == "IsVisible")
			{
				IsVisible_EmitSingletonXml();
			}
			if (action.PropertyName == "NumberFormat")
			{
				NumberFormat_EmitSingletonXml();
			}
			if (action.PropertyName == "AssociatedCalculation")
			{
				AssociatedCalculation_EmitSingletonXml();
			}
			if (action.PropertyName == "AliasedKpi")
			{
				AliasedKpi_EmitSingletonXml();
			}
			if (action.PropertyName == "Expression")
			{
				Expression_EmitSingletonXml();
			}
			if (action.PropertyName == "IsLocalCalculated")
			{
				IsLocalCalculated_EmitSingletonXml();
			}
			if (action.PropertyName == "MeasureGroup")
			{
				MeasureGroup_EmitSingletonXml();
			}
			if (action.PropertyName == "NumericPrecision")
			{
				NumericPrecision_EmitSingletonXml();
			}
			if (action.PropertyName == "NumericScale")
			{
				NumericScale_EmitSingletonXml();
			}
			if (action.PropertyName == "Units")
			{
				Units_EmitSingletonXml();
			}
			if (action.PropertyName == "ShouldBeVisible")
			{
				ShouldBeVisible_EmitSingletonXml();
			}
			if (action.PropertyName == "CalculationShowAs")
			{
				CalculationShowAs_EmitSingletonXml();
			}
			if (action.PropertyName == "DataType")
			{
				DataType_EmitSingletonXml();
			}
			if (action.PropertyName == "Aggregation")
			{
				Aggregation_EmitSingletonXml();
			}
			if (action.PropertyName == "DefaultNumberFormat")
			{
				DefaultNumberFormat_EmitSingletonXml();
			}
			if (action.PropertyName == "IsImplicit")
			{
				IsImplicit_EmitSingletonXml();
			}
			if (action.PropertyName == "AssociatedImplicitDimensionItem")
			{
				AssociatedImplicitDimensionItem_EmitSingletonXml();
			}
			if (action.PropertyName == "ImplicitMeasureSummarizationType")
			{
				ImplicitMeasureSummarizationType_EmitSingletonXml();
			}
		}

		/// <summary>
		/// Emits the XML for a given property
		/// </summary>
		/// <param name="propertyName">Name of the property</param>
		/// <param name="index">index of element for which this property will be emitted</param>
		public override void EmitXmlForProperty(string propertyName, int index) 
		{
			// The index is passed only to the base; the single-valued properties of this class
			// ignore it.
			base.EmitXmlForProperty(propertyName, index);
			
			if (propertyName == "IsVisible")
			{
				IsVisible_EmitSingletonXml();
			}
			
			if (propertyName == "NumberFormat")
			{
				NumberFormat_EmitSingletonXml();
			}
			
			if (propertyName == "AssociatedCalculation")
			{
				AssociatedCalculation_EmitSingletonXml();
			}
			
			if (propertyName == "AliasedKpi")
			{
				AliasedKpi_EmitSingletonXml();
			}
			
			if (propertyName == "Expression")
			{
				Expression_EmitSingletonXml();
			}
			
			if (propertyName == "IsLocalCalculated")
			{
				IsLocalCalculated_EmitSingletonXml();
			}
			
			if (propertyName == "MeasureGroup")
			{
				MeasureGroup_EmitSingletonXml();
			}
			
			if (propertyName == "NumericPrecision")
			{
				NumericPrecision_EmitSingletonXml();
			}
			
			if (propertyName == "NumericScale")
			{
				NumericScale_EmitSingletonXml();
			}
			
			if (propertyName == "Units")
			{
				Units_EmitSingletonXml();
			}
			
			if (propertyName == "ShouldBeVisible")
			{
				ShouldBeVisible_EmitSingletonXml();
			}
			
			if (propertyName == "CalculationShowAs")
			{
				CalculationShowAs_EmitSingletonXml();
			}
			
			if (propertyName == "DataType")
			{
				DataType_EmitSingletonXml();
			}
			
			if (propertyName == "Aggregation")
			{
				Aggregation_EmitSingletonXml();
			}
			
			if (propertyName == "DefaultNumberFormat")
			{
				DefaultNumberFormat_EmitSingletonXml();
			}
			
			if (propertyName == "IsImplicit")
			{
				IsImplicit_EmitSingletonXml();
			}
			
			if (propertyName == "AssociatedImplicitDimensionItem")
			{
				AssociatedImplicitDimensionItem_EmitSingletonXml();
			}
			
			if (propertyName == "ImplicitMeasureSummarizationType")
			{
				ImplicitMeasureSummarizationType_EmitSingletonXml();
			}
		}

		/// <summary>
		/// Emits XML for all properties in this class
		/// </summary>
		/// <param name="bimlFileManager">BIML file manager</param>
		public override void EmitAllXml(BimlFileManager bimlFileManager)
		{
			// Every attribute write goes through SetAttributeValue, which replaces an existing
			// attribute in place and appends a new one at the end of the element. For attributes
			// that do not exist yet, this call order is therefore their order in the markup.
			base.EmitAllXml(bimlFileManager);
			
			IsVisible_EmitSingletonXml();
			NumberFormat_EmitSingletonXml();
			AssociatedCalculation_EmitSingletonXml();
			AliasedKpi_EmitSingletonXml();
			Expression_EmitSingletonXml();
			IsLocalCalculated_EmitSingletonXml();
			MeasureGroup_EmitSingletonXml();
			NumericPrecision_EmitSingletonXml();
			NumericScale_EmitSingletonXml();
			Units_EmitSingletonXml();
			ShouldBeVisible_EmitSingletonXml();
			CalculationShowAs_EmitSingletonXml();
			DataType_EmitSingletonXml();
			Aggregation_EmitSingletonXml();
			DefaultNumberFormat_EmitSingletonXml();
			IsImplicit_EmitSingletonXml();
			AssociatedImplicitDimensionItem_EmitSingletonXml();
			ImplicitMeasureSummarizationType_EmitSingletonXml();
		}

		/// <summary>
		/// Emits the XML for the property 'IsVisible'
		/// </summary>
		private void IsVisible_EmitSingletonXml()
		{
			// Without a bound element nothing is written. A boolean property never removes its
			// attribute, so when the flag is unset any existing attribute is left untouched.
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("IsVisible");
				
				if (_isIsVisibleExplicitlySet)
				{
					// Boolean ToString gives "True" or "False"; lower-casing writes "true" or
					// "false".
					localXObject.SetAttributeValue(localPropertyName, IsVisible.ToString().ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'NumberFormat'
		/// </summary>
		private void NumberFormat_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				// A null value removes the attribute whether or not the flag is set. A non-null
				// value is written only when it is explicitly set; otherwise any existing
				// attribute keeps its old text.
				if (NumberFormat == null)
				{
					localPropertyName = XName.Get("NumberFormat");
					var nullAttribute = localXObject.Attribute(localPropertyName);
					if (nullAttribute != null)
					{
						nullAttribute.Remove();
					}
				}
				else
				{
				localPropertyName = XName.Get("NumberFormat");
				
				if (_isNumberFormatExplicitlySet)
				{
					localXObject.SetAttributeValue(localPropertyName, NumberFormat == null ? string.Empty : NumberFormat.ToString());
				}
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'AssociatedCalculation'
		/// </summary>
		private void AssociatedCalculation_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				
				// A null reference removes the AssociatedCalculationName attribute. A non-null one
				// is written on every emission, since this property has no explicitly-set flag.
				if (AssociatedCalculation == null)
				{
					localPropertyName = XName.Get("AssociatedCalculationName");
					var nullAttribute = localXObject.Attribute(localPropertyName);
					if (nullAttribute != null)
					{
						nullAttribute.Remove();
					}
				}
				else
				{
				localPropertyName = XName.Get("AssociatedCalculationName");
				// The reference is stored by name, as produced by XmlEmitter.GetLeastQualifiedName
				// for the calculation relative to this measure, so the markup holds a resolvable
				// name rather than the object.
				localXObject.SetAttributeValue(localPropertyName, (AssociatedCalculation == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(AssociatedCalculation, this)));
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'AliasedKpi'
		/// </summary>
		private void AliasedKpi_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				
				// Same pattern as AssociatedCalculation, written to the AliasedKpiName attribute.
				if (AliasedKpi == null)
				{
					localPropertyName = XName.Get("AliasedKpiName");
					var nullAttribute = localXObject.Attribute(localPropertyName);
					if (nullAttribute != null)
					{
						nullAttribute.Remove();
					}
				}
				else
				{
				localPropertyName = XName.Get("AliasedKpiName");
				localXObject.SetAttributeValue(localPropertyName, (AliasedKpi == null ? string.Empty : XmlEmitter.GetLeastQualifiedName(AliasedKpi, this)));
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'Expression'
		/// </summary>
		private void Expression_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				// Setting Expression to null through a tracked change removes the attribute on the
				// next emission; an expression that was only stored with the infrastructure
				// disabled is never written.
				if (Expression == null)
				{
					localPropertyName = XName.Get("Expression");
					var nullAttribute = localXObject.Attribute(localPropertyName);
					if (nullAttribute != null)
					{
						nullAttribute.Remove();
					}
				}
				else
				{
				localPropertyName = XName.Get("Expression");
				
				if (_isExpressionExplicitlySet)
				{
					localXObject.SetAttributeValue(localPropertyName, Expression == null ? string.Empty : Expression.ToString());
				}
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'IsLocalCalculated'
		/// </summary>
		private void IsLocalCalculated_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("IsLocalCalculated");
				
				// A row-based measure never changes IsLocalCalculated from false, so this branch
				// writes nothing for it.
				if (_isIsLocalCalculatedExplicitlySet)
				{
					localXObject.SetAttributeValue(localPropertyName, IsLocalCalculated.ToString().ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'MeasureGroup'
		/// </summary>
		private void MeasureGroup_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				if (MeasureGroup == null)
				{
					localPropertyName = XName.Get("MeasureGroup");
					var nullAttribute = localXObject.Attribute(localPropertyName);
					if (nullAttribute != null)
					{
						nullAttribute.Remove();
					}
				}
				else
				{
				localPropertyName = XName.Get("MeasureGroup");
				
				// For a row with MEASUREGROUP_NAME "Sales", the tracked change from null sets the
				// flag, so MeasureGroup="Sales" is written.
				if (_isMeasureGroupExplicitlySet)
				{
					localXObject.SetAttributeValue(localPropertyName, MeasureGroup == null ? string.Empty : MeasureGroup.ToString());
				}
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'NumericPrecision'
		/// </summary>
		private void NumericPrecision_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("NumericPrecision");
				
				if (_isNumericPrecisionExplicitlySet)
				{
					// The invariant culture makes a precision of 15 write "15" whatever the user's
					// locale.
					localXObject.SetAttributeValue(localPropertyName, NumericPrecision.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'NumericScale'
		/// </summary>
		private void NumericScale_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("NumericScale");
				
				if (_isNumericScaleExplicitlySet)
				{
					// Like NumericPrecision, a scale that never changed from 0 is not written.
					localXObject.SetAttributeValue(localPropertyName, NumericScale.ToString(CultureInfo.InvariantCulture));
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'Units'
		/// </summary>
		private void Units_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				if (Units == null)
				{
					localPropertyName = XName.Get("Units");
					var nullAttribute = localXObject.Attribute(localPropertyName);
					if (nullAttribute != null)
					{
						nullAttribute.Remove();
					}
				}
				else
				{
				localPropertyName = XName.Get("Units");
				
				// A row with an empty MEASURE_UNITS writes Units="", because "" differs from the
				// initial null and sets the flag.
				if (_isUnitsExplicitlySet)
				{
					localXObject.SetAttributeValue(localPropertyName, Units == null ? string.Empty : Units.ToString());
				}
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'ShouldBeVisible'
		/// </summary>
		private void ShouldBeVisible_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("ShouldBeVisible");
				
				if (_isShouldBeVisibleExplicitlySet)
				{
					// Enum ToString writes the member name, for example "Collapsed".
					localXObject.SetAttributeValue(localPropertyName, ShouldBeVisible.ToString());
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'CalculationShowAs'
		/// </summary>
		private void CalculationShowAs_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("CalculationShowAs");
				
				if (_isCalculationShowAsExplicitlySet)
				{
					// The member name is written, so renaming a PivotFieldCalculation member
					// changes the markup text.
					localXObject.SetAttributeValue(localPropertyName, CalculationShowAs.ToString());
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'DataType'
		/// </summary>
		private void DataType_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("DataType");
				
				if (_isDataTypeExplicitlySet)
				{
					// The member name is written: a row with DATA_TYPE 5 maps to Double and writes
					// DataType="Double".
					localXObject.SetAttributeValue(localPropertyName, DataType.ToString());
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'Aggregation'
		/// </summary>
		private void Aggregation_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("Aggregation");
				
				if (_isAggregationExplicitlySet)
				{
					// A row with MEASURE_AGGREGATOR 127 maps to Calculated and writes
					// Aggregation="Calculated".
					localXObject.SetAttributeValue(localPropertyName, Aggregation.ToString());
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'DefaultNumberFormat'
		/// </summary>
		private void DefaultNumberFormat_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				if (DefaultNumberFormat == null)
				{
					localPropertyName = XName.Get("DefaultNumberFormat");
					var nullAttribute = localXObject.Attribute(localPropertyName);
					if (nullAttribute != null)
					{
						nullAttribute.Remove();
					}
				}
				else
				{
				localPropertyName = XName.Get("DefaultNumberFormat");
				
				if (_isDefaultNumberFormatExplicitlySet)
				{
					localXObject.SetAttributeValue(localPropertyName, DefaultNumberFormat == null ? string.Empty : DefaultNumberFormat.ToString());
				}
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'IsImplicit'
		/// </summary>
		private void IsImplicit_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("IsImplicit");
				
				if (_isIsImplicitExplicitlySet)
				{
					// The implicit-measure constructor sets the flag, so such measures write
					// "true"; row-based measures write nothing here unless CopyIsImplicit or a
					// later write marks them.
					localXObject.SetAttributeValue(localPropertyName, IsImplicit.ToString().ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'AssociatedImplicitDimensionItem'
		/// </summary>
		private void AssociatedImplicitDimensionItem_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				// A null dimension item removes the attribute; a non-null item is written only
				// after a tracked change, as set by the implicit-measure constructor.
				if (AssociatedImplicitDimensionItem == null)
				{
					localPropertyName = XName.Get("AssociatedImplicitDimensionItem");
					var nullAttribute = localXObject.Attribute(localPropertyName);
					if (nullAttribute != null)
					{
						nullAttribute.Remove();
					}
				}
				else
				{
				localPropertyName = XName.Get("AssociatedImplicitDimensionItem");
				
				if (_isAssociatedImplicitDimensionItemExplicitlySet)
				{
					localXObject.SetAttributeValue(localPropertyName, AssociatedImplicitDimensionItem == null ? string.Empty : AssociatedImplicitDimensionItem.ToString());
				}
				}
			}
		}

		/// <summary>
		/// Emits the XML for the property 'ImplicitMeasureSummarizationType'
		/// </summary>
		private void ImplicitMeasureSummarizationType_EmitSingletonXml()
		{
			XElement localXObject = BoundXObject.XObject as XElement;
			XName localPropertyName;
			if (localXObject != null)
			{
				localPropertyName = XName.Get("ImplicitMeasureSummarizationType");
				
				if (_isImplicitMeasureSummarizationTypeExplicitlySet)
				{
					// The member name of the summarization type is written, only after a tracked
					// change.
					localXObject.SetAttributeValue(localPropertyName, ImplicitMeasureSummarizationType.ToString());
				}
			}
		}

		#endregion
        
		/// <summary>
		/// Initializes this AST node; called from the constructors.
		/// </summary>
		private void InitializeAstNode() 
		{
		}

		#region AST Validation 

		/// <summary>
		/// Centralized validation code for this class.
		/// </summary>
		/// <param name="validationReporter">Error list and warnings collection</param>
		public override void Validate(ValidationReporter validationReporter) 
		{
			// Only the base rules are checked; no measure-specific validation is added.
			base.Validate(validationReporter);
		}

		#endregion

		#region AST implementation

		/// <summary>
		/// Returns a list of AST nodes defined by this AST node.
		/// </summary>
		public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
		{
			// A new collection is built on each call from the base's nodes, so a caller that
			// changes the result does not change the collection the base returned.
			VulcanCollection<IFrameworkItem> allDefinedAstNodes = new VulcanCollection<IFrameworkItem>();
			allDefinedAstNodes.AddRange(base.DefinedAstNodes());
			return allDefinedAstNodes;
		}


		#endregion

        #region GetXObjectName
        /// <summary>
        /// Gets the XNamespacedName based on this AstNode's state.
        /// </summary>
        public override XName GetXObjectName()
        {
			// Measure
			if (ParentItem is CubeCache && BoundXObject.PropertyName == "Measures" || BoundXObject.PropertyName == null)
			{
				// The first branch is taken when the parent is a cube and the bound property is
				// "Measures", or whenever the bound property name is null, because && binds
				// tighter than ||.
				XName measure = null;
			
				// The element name follows the runtime type and the first matching test wins, so a
				// type that derives from one tested later must stay above it. For example, a
				// KpiCache yields KpiCache and a plain measure yields MeasureCache, both in the
				// cube model namespace.
				if (this is KpiMeasureGroupCache)
				{
					measure = XName.Get("KpiMeasureGroupCache", "http://schemas.ixvatro.com/VividCubeModel.xsd");
				
				}
			
				else if (this is KpiCache)
				{
					measure = XName.Get("KpiCache", "http://schemas.ixvatro.com/VividCubeModel.xsd");
				
				}
			
				else if (this is Calculation)
				{
					measure = XName.Get("Calculation", "http://schemas.ixvatro.com/VividCubeModel.xsd");
				
				}
			
				else if (this is KpiElementCache)
				{
					measure = XName.Get("KpiElementCache", "http://schemas.ixvatro.com/VividCubeModel.xsd");
				
				}
			
				else if (this is MeasureGroupCache)
				{
					measure = XName.Get("MeasureGroupCache", "http://schemas.ixvatro.com/VividCubeModel.xsd");
				
				}
			
				else if (this is DisplayFolderCache)
				{
					measure = XName.Get("DisplayFolderCache", "http://schemas.ixvatro.com/VividCubeModel.xsd");
				
				}
			
				else if (this != null)
				{
					measure = XName.Get("MeasureCache", "http://schemas.ixvatro.com/VividCubeModel.xsd");
				
				}
			
			return measure;
			}
			// AliasedMeasure
			
			else if (ParentItem is KpiElementCache && BoundXObject.PropertyName == "AliasedMeasure")
			{
				// As the aliased measure of a KPI element the item is written as an attribute
				// named AliasedMeasureName, with no namespace.
				XName aliasedMeasure = XName.Get("AliasedMeasureName");
				return aliasedMeasure;
			}
			// ValuesLayout
			else if (ParentItem is TableLayout && BoundXObject.PropertyName == "ValuesLayout" || BoundXObject.PropertyName == null)
			{
				// Under a table layout bound as ValuesLayout, the element is named ValuesLayout in
				// the cube model namespace.
				XName valuesLayout = XName.Get("ValuesLayout", "http://schemas.ixvatro.com/VividCubeModel.xsd");
				return valuesLayout;
			}
			// Any other combination of parent and bound property defers to the base naming.
			return base.GetXObjectName();
        }
        #endregion

        #region IScopeBoundary implementation

        /// <summary>
        /// This method will provide a collection of properties which should be included in
        /// this items scope. These scopes will be used by Biml to resolve names.
        /// </summary>
        /// <returns></returns>
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Only this item's own scope boundary is returned; the base boundaries are not
            // combined with it.
            return new List<IScopeBoundary>() { ScopeBoundary };
        }
        #endregion

        #region IAstNode Members
		/// <summary>
		/// Duplicates this item by making a new copy of itself, including all children,
		/// but with the parent item specified. Symbol table entries will exist for all
		/// items. Any references that point to symbols for items being duplicated will
		/// be correctly bound based on new symbol table entries.
		/// </summary>
		public override IFrameworkItem Duplicate() 
		{
			// Duplicating without a parent places the copy under the current parent.
			return Duplicate(this.ParentItem);
		}
		
		/// <summary>
		/// Duplicates this item by making a new copy of itself. Similar to Duplicate() except
		/// providing a target parent item.
		/// </summary>
		/// <param name="parentItem">The parent of the new item being created.</param>
		/// <returns>An item that is a duplicate of this item with the specified parent item.</returns>
		public override IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) 
		{
			// A fresh mapping starts each top-level duplication, so no mapping from an earlier
			// duplication leaks into this one.
			return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
		}
		
		/// <summary>
		/// Duplicates this item by making a new copy of itself. Similar to Duplicate() except
		/// that instead of providing a target parent, a dictionary containing symbol
		/// mappings is provided. A mapping must exist from the source symbol to a destination
		/// symbol.
		/// </summary>
		/// <param name="duplicateMapping">A dictionary containing source item to destination item
		/// mappings.</param>
		/// <returns>An item that is a duplicate of this item inserted into the symbol table
		/// mapping given.</returns>
		public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) 
		{
			return Duplicate(this.ParentItem, duplicateMapping);
		}
		
		/// <summary>
		/// Duplicates this item by making a new copy of itself, inserting it into
		/// the given target parent, and providing a dictionary containing interim
		/// symbol mappings.
		/// </summary>
		/// <param name="parentItem">The parent of the new item being created.</param>
		/// <param name="duplicateMapping">A partial dictionary of the mapping being used as part
		/// of duplication. These are not generally used unless this is called
		/// recursively.</param>
		/// <returns>An item that is a duplicate of this item based on the specified parent
		/// and symbol mappings.</returns>
		public override IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) 
		{
			// The symbol table first fills the mapping with a new item for this item, so
			// duplicateMapping[this] exists afterwards. DuplicateInto then copies the values and
			// remaps references through the same mapping. If no entry is added for this, the
			// indexer throws KeyNotFoundException.
			SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
			DuplicateInto(duplicateMapping[this], duplicateMapping);
			return duplicateMapping[this];
		}
		
		/// <summary>
		/// Duplicates this item into another existing item. Similar to Duplicate()
		/// except that it does not create any items, and rather copies all
		/// of the information from this item into the target item provided.
		/// </summary>
		/// <param name="targetItem">The parent item for the new item being created.</param>
		/// <param name="duplicateMapping">A dictionary containing interim symbol table mappings
		/// used during duplication calls.</param>
		public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) 
		{
			// The base copy runs before the type check, so the base part has already been written
			// to targetItem when the ArgumentException is thrown.
			base.DuplicateInto(targetItem, duplicateMapping);
			
			// IsAssignableFrom accepts MeasureCache and any type derived from it; null or an
			// unrelated item type throws.
			if (targetItem == null || !typeof(MeasureCache).IsAssignableFrom(targetItem.GetType()))
			{
				throw new ArgumentException("Provided target node is not of the correct type.");
			}
			
			MeasureCache newTarget = (MeasureCache)targetItem;
			newTarget.IsVisible = IsVisible;
			newTarget.NumberFormat = NumberFormat;
			// A reference to an item inside the duplicated set is redirected to that item's copy;
			// one outside it keeps pointing at the original. A measure duplicated together with
			// its calculation therefore links to the copied calculation, while a measure
			// duplicated alone shares the original one.
			if (AssociatedCalculation == null)
			{
				newTarget.AssociatedCalculation = null;
			}				
			else if (duplicateMapping.ContainsKey(AssociatedCalculation))
			{
				newTarget.AssociatedCalculation = (Calculation)duplicateMapping[AssociatedCalculation];
			}
			else
			{
				newTarget.AssociatedCalculation = AssociatedCalculation;
			}
			// AliasedKpi is remapped by the same rule: the copy's KPI element if it was duplicated
			// too, otherwise the original.
			if (AliasedKpi == null)
			{
				newTarget.AliasedKpi = null;
			}				
			else if (duplicateMapping.ContainsKey(AliasedKpi))
			{
				newTarget.AliasedKpi = (KpiElementCache)duplicateMapping[AliasedKpi];
			}
			else
			{
				newTarget.AliasedKpi = AliasedKpi;
			}
			// The remaining values are assigned as they are, each through the target's setter, so
			// a read-only target ignores them and changed values raise events on the copy.
			newTarget.Expression = Expression;
			newTarget.IsLocalCalculated = IsLocalCalculated;
			newTarget.MeasureGroup = MeasureGroup;
			newTarget.NumericPrecision = NumericPrecision;
			newTarget.NumericScale = NumericScale;
			newTarget.PivotTableLayout = PivotTableLayout;
			newTarget.Units = Units;
			newTarget.ShouldBeVisible = ShouldBeVisible;
			newTarget.CalculationShowAs = CalculationShowAs;
			newTarget.DataType = DataType;
			newTarget.Aggregation = Aggregation;
			newTarget.DefaultNumberFormat = DefaultNumberFormat;
			newTarget.IsImplicit = IsImplicit;
			newTarget.AssociatedImplicitDimensionItem = AssociatedImplicitDimensionItem;
			newTarget.ImplicitMeasureSummarizationType = ImplicitMeasureSummarizationType;
		}
		
		/// <summary>
		/// Makes a copy of this node, with just the name, parent and
		/// refactoring bindings defined. No string properties or references
		/// are defined at all. Used only by the refactoring system.
		/// </summary>
		/// <param name="parentItem">Parent item for this item.</param>
		/// <returns>Partially duplicated item with bindings defined.</returns>
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) 
		{
			// The parent-item constructor sets no schema data, name or properties. Only the bound
			// property name is carried over, and GetXObjectName uses it to choose the same element
			// naming branch as the original.
			MeasureCache newItem = new MeasureCache(parentItem);
			newItem.BoundXObject.PropertyName = BoundXObject.PropertyName;
			return newItem;
		}
		
		#endregion
	}
}
