/*
 * Holds the settings that decide how a data measure drives one visual property, stored as WPF
 * dependency properties, and keeps an IsSatisfied flag that says whether those settings are
 * complete for the chosen mapping type. Property-changed callbacks, the two pair collections and
 * each pair's own change event all lead into OnAnyMappingParameterChanged, which recomputes
 * IsSatisfied and raises AnyMappingParameterChanged. Changing TargetTypeName clears stored
 * constant and range values of another runtime type, then refills empty slots through SetDefaults.
 * Subclasses supply the mapping arithmetic and the source and target validation these checks
 * depend on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Visualizers.Configuration
{
    /// <summary>
    /// Each instance maps one visual property; derived classes implement Map, the validators and
    /// string parsing, and fill AvailableVisualPropertyMappingTypes.
    /// </summary>
    public abstract class VisualPropertyMapping : DependencyObject
    {

        #region Dependency Properties

        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(string), typeof(VisualPropertyMapping));

        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// A new measure goes through OnMeasureCacheChanged, which re-derives BoundMeasureCache and
        /// notifies listeners.
        /// </summary>
        public static readonly DependencyProperty MeasureCacheProperty =
            DependencyProperty.Register("MeasureCache", typeof(MeasureCache), typeof(VisualPropertyMapping), new FrameworkPropertyMetadata(OnMeasureCacheChanged));

        public MeasureCache MeasureCache
        {
            get { return (MeasureCache)GetValue(MeasureCacheProperty); }
            set { SetValue(MeasureCacheProperty, value); }
        }

        /// <summary>
        /// Mirrors MeasureCache only while IsMeasureBoundVisualPropertyMapping holds, and is null
        /// otherwise, for example under Constant. It is written only by the measure and
        /// mapping-type callbacks, so it has no callback of its own.
        /// </summary>
        public static readonly DependencyProperty BoundMeasureCacheProperty =
            DependencyProperty.Register("BoundMeasureCache", typeof(MeasureCache), typeof(VisualPropertyMapping));

        public MeasureCache BoundMeasureCache
        {
            get { return (MeasureCache)GetValue(BoundMeasureCacheProperty); }
            set { SetValue(BoundMeasureCacheProperty, value); }
        }

        /// <summary>
        /// Shares OnRegularPropertyChanged, so a change re-validates the three value slots and
        /// notifies listeners.
        /// </summary>
        public static readonly DependencyProperty VisualPropertyMappingSourceTypeProperty =
            DependencyProperty.Register("VisualPropertyMappingSourceType", typeof(VisualPropertyMappingSourceType), typeof(VisualPropertyMapping), new FrameworkPropertyMetadata(OnRegularPropertyChanged));

        public VisualPropertyMappingSourceType VisualPropertyMappingSourceType
        {
            get { return (VisualPropertyMappingSourceType)GetValue(VisualPropertyMappingSourceTypeProperty); }
            set { SetValue(VisualPropertyMappingSourceTypeProperty, value); }
        }
		
        /// <summary>
        /// Has no change callback: it only stores the result of ComputeIsSatisfied, and assigning
        /// it directly raises no mapping event.
        /// </summary>
        public static readonly DependencyProperty IsSatisfiedProperty =
            DependencyProperty.Register("IsSatisfied", typeof(bool), typeof(VisualPropertyMapping));

        public bool IsSatisfied
        {
            get { return (bool)GetValue(IsSatisfiedProperty); }
            set { SetValue(IsSatisfiedProperty, value); }
        }

        /// <summary>
        /// A change only notifies listeners; ComputeIsSatisfied never reads SourceType.
        /// </summary>
        public static readonly DependencyProperty SourceTypeProperty =
            DependencyProperty.Register("SourceType", typeof(Type), typeof(VisualPropertyMapping), new FrameworkPropertyMetadata(OnSourceTypeChanged));

        public Type SourceType
        {
            get { return (Type)GetValue(SourceTypeProperty); }
            set { SetValue(SourceTypeProperty, value); }
        }

        /// <summary>
        /// Compared against runtime full type names such as "System.Double", both in
        /// ComputeIsSatisfied and when clearing mismatched values.
        /// </summary>
        public static readonly DependencyProperty TargetTypeNameProperty =
            DependencyProperty.Register("TargetTypeName", typeof(string), typeof(VisualPropertyMapping), new FrameworkPropertyMetadata(OnTargetTypeNameChanged));

        public string TargetTypeName
        {
            get { return (string)GetValue(TargetTypeNameProperty); }
            set { SetValue(TargetTypeNameProperty, value); }
        }

        public static readonly DependencyProperty VisualPropertyMappingTypeProperty =
            DependencyProperty.Register("VisualPropertyMappingType", typeof(VisualPropertyMappingType), typeof(VisualPropertyMapping), new FrameworkPropertyMetadata(OnVisualPropertyMappingTypeChanged));

        public VisualPropertyMappingType VisualPropertyMappingType
        {
            get { return (VisualPropertyMappingType)GetValue(VisualPropertyMappingTypeProperty); }
            set { SetValue(VisualPropertyMappingTypeProperty, value); }
        }

        /// <summary>
        /// Typed as object so one slot can hold a Color, a Size or any other target type; every
        /// regular change re-checks it with IsTargetValid.
        /// </summary>
        public static readonly DependencyProperty ConstantProperty =
            DependencyProperty.Register("Constant", typeof(object), typeof(VisualPropertyMapping), new FrameworkPropertyMetadata(OnRegularPropertyChanged));

        public object Constant
        {
            get { return GetValue(ConstantProperty); }
            set { SetValue(ConstantProperty, value); }
        }

        /// <summary>
        /// The minimum and maximum are the two target values that Continuous mappings blend
        /// between, with the measure range supplied separately to Map.
        /// </summary>
        public static readonly DependencyProperty ContinuousMinimumProperty =
            DependencyProperty.Register("ContinuousMinimum", typeof(object), typeof(VisualPropertyMapping), new FrameworkPropertyMetadata(OnRegularPropertyChanged));

        public object ContinuousMinimum
        {
            get { return GetValue(ContinuousMinimumProperty); }
            set { SetValue(ContinuousMinimumProperty, value); }
        }

        public static readonly DependencyProperty ContinuousMaximumProperty =
            DependencyProperty.Register("ContinuousMaximum", typeof(object), typeof(VisualPropertyMapping), new FrameworkPropertyMetadata(OnRegularPropertyChanged));

        public object ContinuousMaximum
        {
            get { return GetValue(ContinuousMaximumProperty); }
            set { SetValue(ContinuousMaximumProperty, value); }
        }

        /// <summary>
        /// Has no callback, so toggling it neither recomputes IsSatisfied nor raises
        /// AnyMappingParameterChanged.
        /// </summary>
        public static readonly DependencyProperty IsSmoothBetweenDiscreteSetPointsProperty =
            DependencyProperty.Register("IsSmoothBetweenDiscreteSetPoints", typeof(bool), typeof(VisualPropertyMapping));

        public bool IsSmoothBetweenDiscreteSetPoints
        {
            get { return (bool)GetValue(IsSmoothBetweenDiscreteSetPointsProperty); }
            set { SetValue(IsSmoothBetweenDiscreteSetPointsProperty, value); }
        }

        /// <summary>
        /// Both pair collections are assigned once in the constructor, so the CollectionChanged
        /// handlers attached there stay on the live collections.
        /// </summary>
        public ObservableCollection<PropertyMappingPair> DiscreteMappings { get; private set; }
        public ObservableCollection<PropertyMappingPair> ManualMappings { get; private set; }

        public VisualizerConfiguration VisualizerConfigurationManager { get; private set; }

        /// <summary>
        /// ComputeIsSatisfied does not check the current mapping type against this list.
        /// </summary>
        public ObservableCollection<VisualPropertyMappingType> AvailableVisualPropertyMappingTypes { get; private set; }

        /// <summary>
        /// These three flags cache IsTargetValid results for Constant, ContinuousMinimum and
        /// ContinuousMaximum; ComputeIsSatisfied reads the cache instead of re-validating.
        /// </summary>
        public static readonly DependencyProperty IsConstantValidProperty =
            DependencyProperty.Register("IsConstantValid", typeof(bool), typeof(VisualPropertyMapping));

        public bool IsConstantValid
        {
            get { return (bool)GetValue(IsConstantValidProperty); }
            set { SetValue(IsConstantValidProperty, value); }
        }

        public static readonly DependencyProperty IsContinuousMinimumValidProperty =
            DependencyProperty.Register("IsContinuousMinimumValid", typeof(bool), typeof(VisualPropertyMapping));

        public bool IsContinuousMinimumValid
        {
            get { return (bool)GetValue(IsContinuousMinimumValidProperty); }
            set { SetValue(IsContinuousMinimumValidProperty, value); }
        }

        public static readonly DependencyProperty IsContinuousMaximumValidProperty =
            DependencyProperty.Register("IsContinuousMaximumValid", typeof(bool), typeof(VisualPropertyMapping));

        public bool IsContinuousMaximumValid
        {
            get { return (bool)GetValue(IsContinuousMaximumValidProperty); }
            set { SetValue(IsContinuousMaximumValidProperty, value); }
        }

        /// <summary>
        /// One callback serves several properties, so it re-validates all three value slots rather
        /// than just the one that changed, then notifies.
        /// </summary>
        private static void OnRegularPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VisualPropertyMapping visualPropertyMapping = o as VisualPropertyMapping;
            if (visualPropertyMapping != null)
            {
                visualPropertyMapping.IsConstantValid = visualPropertyMapping.IsTargetValid(visualPropertyMapping.Constant);
                visualPropertyMapping.IsContinuousMinimumValid = visualPropertyMapping.IsTargetValid(visualPropertyMapping.ContinuousMinimum);
                visualPropertyMapping.IsContinuousMaximumValid = visualPropertyMapping.IsTargetValid(visualPropertyMapping.ContinuousMaximum);
                
                visualPropertyMapping.OnAnyMappingParameterChanged();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The collections must exist before the handlers are attached, and subclasses add their
        /// own setup after this body runs.
        /// </summary>
        protected VisualPropertyMapping(VisualizerConfiguration visualizerConfigurationManager)
        {
            VisualizerConfigurationManager = visualizerConfigurationManager;
            AvailableVisualPropertyMappingTypes = new ObservableCollection<VisualPropertyMappingType>();
            DiscreteMappings = new ObservableCollection<PropertyMappingPair>();
            ManualMappings = new ObservableCollection<PropertyMappingPair>();
            this.VisualPropertyMappingSourceType = VisualPropertyMappingSourceType.Actual;

            // Routing both collections through one handler lets added or removed pairs be wired
            // to, or unwired from, their own change events.
            this.DiscreteMappings.CollectionChanged += this.AnyMappings_CollectionChanged;
            this.ManualMappings.CollectionChanged += this.AnyMappings_CollectionChanged;
        }
        #endregion

        #region Any mapping parameter changed

        /// <summary>
        /// Unhooks removed pairs so they stop notifying this mapping, and hooks added pairs so an
        /// edit inside a pair also triggers re-evaluation.
        /// </summary>
        private void AnyMappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (PropertyMappingPair propertyMappingPair in e.OldItems)
                {
                    propertyMappingPair.PropertyMappingChanged -= this.newPropertyMappingPair_PropertyMappingChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (PropertyMappingPair propertyMappingPair in e.NewItems)
                {
                    propertyMappingPair.PropertyMappingChanged += this.newPropertyMappingPair_PropertyMappingChanged;
                }
            }

            // Runs for every collection change, including moves that alter no pair.
            this.OnAnyMappingParameterChanged();
        }

        private void newPropertyMappingPair_PropertyMappingChanged(object sender, EventArgs e)
        {
            this.OnAnyMappingParameterChanged();
        }

        public event EventHandler AnyMappingParameterChanged;

        /// <summary>
        /// IsSatisfied is recomputed here only while at least one handler is attached; the
        /// TargetTypeName and mapping-type callbacks also assign it themselves, so those changes
        /// update it either way.
        /// </summary>
        protected void OnAnyMappingParameterChanged()
        {
            if (AnyMappingParameterChanged != null)
            {
                IsSatisfied = this.ComputeIsSatisfied();
                AnyMappingParameterChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Compute if the mapping is satisfied or not, based on the constants, source columns and target columns
        /// </summary>
        private static bool ComputeMappingsIsSatisfied(IEnumerable<PropertyMappingPair> mappings)
        {
            // Sources are keyed by ToString, so values of different types with the same text
            // collide; for example int 5 and string "5" count as duplicates.
            HashSet<string> sources = new HashSet<string>();

            foreach (PropertyMappingPair mapping in mappings)
            {
                // Stops at the first invalid, null-source or repeated-source pair; an empty
                // sequence passes.
                if (!mapping.IsSourceValid || !mapping.IsTargetValid || mapping.Source == null || sources.Contains(mapping.Source.ToString()))
                {
                    return false;
                }

                sources.Add(mapping.Source.ToString());
            }

            return true;
        }

        /// <summary>
        /// Each mapping type lists what must hold before the mapping is usable; every
        /// measure-driven type also needs a MeasureCache.
        /// </summary>
        private bool ComputeIsSatisfied()
        {
            switch (this.VisualPropertyMappingType)
            {
                case VisualPropertyMappingType.Constant:
                    return this.IsConstantValid;
                case VisualPropertyMappingType.Direct:
                    // Direct passes the measure straight through, so only numeric target type
                    // names qualify; with TargetTypeName "System.Windows.Media.Color" this returns
                    // false even when a measure is set.
                    return MeasureCache != null && (this.TargetTypeName == "System.Double" || this.TargetTypeName == "System.Int32" || this.TargetTypeName == "System.Int64" || this.TargetTypeName == "System.Decimal");
                case VisualPropertyMappingType.Continuous:
                    // Manual pairs act as overrides here, and an empty manual list passes.
                    return MeasureCache != null && ComputeMappingsIsSatisfied(ManualMappings) && IsContinuousMinimumValid && IsContinuousMaximumValid;
                case VisualPropertyMappingType.Discrete:
                    // Discrete needs at least one discrete pair, while the manual overrides may be
                    // empty.
                    return MeasureCache != null && DiscreteMappings.Count > 0 && ComputeMappingsIsSatisfied(DiscreteMappings) && ComputeMappingsIsSatisfied(ManualMappings);
                case VisualPropertyMappingType.Manual:
                    return MeasureCache != null && ComputeMappingsIsSatisfied(ManualMappings);
                default:
                    // Any mapping type not listed above is never satisfied.
                    return false;
            }
        }

        #endregion

        #region Changed event handlers

        private static void OnSourceTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VisualPropertyMapping visualPropertyMapping = o as VisualPropertyMapping;
            if (visualPropertyMapping != null)
            {
                visualPropertyMapping.OnAnyMappingParameterChanged();
            }
        }

        /// <summary>
        /// Changing the target type invalidates values built for the old type, then restores
        /// defaults and re-evaluates.
        /// </summary>
        private static void OnTargetTypeNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VisualPropertyMapping visualPropertyMapping = o as VisualPropertyMapping;
            string newValue = e.NewValue as string;

            if (visualPropertyMapping != null)
            {
                // A value is dropped when its runtime type name differs from the new name; a null
                // new name drops every non-null value. For example, Constant Colors.Navy with new
                // name "System.Windows.Size" becomes null. Each assignment re-enters
                // OnRegularPropertyChanged.
                if (visualPropertyMapping.Constant != null && visualPropertyMapping.Constant.GetType().FullName != newValue)
                {
                    visualPropertyMapping.Constant = null;
                }

                if (visualPropertyMapping.ContinuousMinimum != null && visualPropertyMapping.ContinuousMinimum.GetType().FullName != newValue)
                {
                    visualPropertyMapping.ContinuousMinimum = null;
                }

                if (visualPropertyMapping.ContinuousMaximum != null && visualPropertyMapping.ContinuousMaximum.GetType().FullName != newValue)
                {
                    visualPropertyMapping.ContinuousMaximum = null;
                }

                // Runs after the clearing, so the slots just emptied get values of the new type.
                visualPropertyMapping.SetDefaults();
                
                // Assigned directly because OnAnyMappingParameterChanged recomputes it only when
                // someone is subscribed.
                visualPropertyMapping.IsSatisfied = visualPropertyMapping.ComputeIsSatisfied();
                visualPropertyMapping.OnAnyMappingParameterChanged();
            }
        }

        /// <summary>
        /// Fills only null slots; the continuous pair is set only when both bounds are null, so a
        /// single remaining bound is never overwritten. Target types other than Color and Size are
        /// left unchanged.
        /// </summary>
        protected virtual void SetDefaults()
        {
            if (this.TargetTypeName == typeof(Color).FullName)
            {
                if (this.ContinuousMinimum == null && this.ContinuousMaximum == null)
                {
                    this.ContinuousMinimum = Colors.Azure;
                    this.ContinuousMaximum = Colors.Navy;
                }

                if (this.Constant == null)
                {
                    this.Constant = Colors.Navy;
                }
            }
            else if (this.TargetTypeName == typeof(Size).FullName)
            {
                if (this.ContinuousMinimum == null && this.ContinuousMaximum == null)
                {
                    this.ContinuousMinimum = new Size(10, 10);
                    this.ContinuousMaximum = new Size(30, 30);
                }

                if (this.Constant == null)
                {
                    this.Constant = new Size(20, 20);
                }
            }
        }

        private static void OnVisualPropertyMappingTypeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VisualPropertyMapping visualPropertyMapping = o as VisualPropertyMapping;
            
            // Update the IsSatisfied property and fire off that the anyParametersChanged method was fired
            if (visualPropertyMapping != null)
            {
                // Switching to a measure-bound type exposes the current measure, and switching
                // away hides it.
                visualPropertyMapping.BoundMeasureCache = visualPropertyMapping.IsMeasureBoundVisualPropertyMapping ? visualPropertyMapping.MeasureCache : null;
                visualPropertyMapping.IsSatisfied = visualPropertyMapping.ComputeIsSatisfied();
                visualPropertyMapping.OnAnyMappingParameterChanged();
            }
        }

        private static void OnMeasureCacheChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VisualPropertyMapping visualPropertyMapping = o as VisualPropertyMapping;

            // Update the IsSatisfied property and fire off that the anyParametersChanged method was fired
            if (visualPropertyMapping != null)
            {
                visualPropertyMapping.BoundMeasureCache = visualPropertyMapping.IsMeasureBoundVisualPropertyMapping ? visualPropertyMapping.MeasureCache : null;
                // Unlike the type callback, this relies on OnAnyMappingParameterChanged to refresh
                // IsSatisfied.
                visualPropertyMapping.OnAnyMappingParameterChanged();
            }
        }

        /// <summary>
        /// Constant and any type not listed here use no measure.
        /// </summary>
        private bool IsMeasureBoundVisualPropertyMapping
        {
            get
            {
                return this.VisualPropertyMappingType == VisualPropertyMappingType.Direct
                    || this.VisualPropertyMappingType == VisualPropertyMappingType.Continuous
                    || this.VisualPropertyMappingType == VisualPropertyMappingType.Discrete
                    || this.VisualPropertyMappingType == VisualPropertyMappingType.Manual;
            }
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Derives the target for one source value; measureMinimum and measureMaximum give the
        /// range the source is scaled against.
        /// </summary>
        public abstract object Map(object source, object measureMinimum, object measureMaximum);

        public abstract bool IsSourceValid(object source);

        /// <summary>
        /// Called from OnRegularPropertyChanged with possibly null values, such as slots cleared by
        /// a target type change.
        /// </summary>
        public abstract bool IsTargetValid(object target);

        /// <summary>
        /// Converts the string representation of an object to its concrete target type.
        /// </summary>
        /// <param name="targetValue">The string representation of the object.</param>
        public abstract object TargetFromString(string targetValue);

        #endregion
    }
}
