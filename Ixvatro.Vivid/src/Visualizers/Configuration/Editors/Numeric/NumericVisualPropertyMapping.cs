/*
 * Maps a numeric measure value to a numeric visual property, supporting constant, direct,
 * continuous and discrete modes. The constructor registers those modes and wires
 * DecimalInterpolateMethod into a decimal interpolator. Map converts the source and the measure
 * range to decimal and uses that interpolator for the continuous and discrete modes. Manual
 * source-to-target pairs are applied last and override the mode's result. Validation and string
 * parsing of values go through Helper.
 */
using System;
using System.Globalization;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.Visualizers.Configuration;
using Ixvatro.Vivid.Visualizers.Configuration.Editors;
using Ixvatro.Vivid.Visualizers.Configuration.Editors.Numeric;

namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Numeric
{
    [VisualPropertyMappingTypeAttribute(typeof(Int64))]
    [VisualPropertyMappingTypeAttribute(typeof(double))]
    [VisualPropertyMappingTypeAttribute(typeof(decimal))]
    [VisualPropertyMappingTypeAttribute(typeof(int))]
    [VisualPropertyMappingTypeAttribute(typeof(Int16))]
    [VisualPropertyMappingTypeAttribute(typeof(float))]
    public class NumericVisualPropertyMapping : VisualPropertyMapping
    {
        protected VisualPropertyInterpolator<decimal> DecimalPropertyInterpolator { get; private set; }

        public NumericVisualPropertyMapping(VisualizerConfiguration visualizerConfigurationManager)
            : base(visualizerConfigurationManager)
        {
            PopulateAvailableVisualPropertyMappingTypes();

            // The interpolator calls back into DecimalInterpolateMethod, so that method defines
            // how a scaled position becomes a value.
            DecimalPropertyInterpolator = new VisualPropertyInterpolator<decimal>(DecimalInterpolateMethod);
        }

        private void PopulateAvailableVisualPropertyMappingTypes()
        {
            AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Constant);
            AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Direct);
            AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Continuous);
            AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Discrete);
        }

        public override object Map(object source, object measureMinimum, object measureMaximum)
        {
            object target = null;
            // All three values are converted up front in every mode, so a non-numeric source,
            // minimum or maximum throws here even for Direct; a null converts to 0.
            decimal measureSource = Convert.ToDecimal(source, CultureInfo.CurrentCulture);
            decimal measureMin = Convert.ToDecimal(measureMinimum, CultureInfo.CurrentCulture);
            decimal measureMax = Convert.ToDecimal(measureMaximum, CultureInfo.CurrentCulture);

            // Constant has no branch, so it leaves target null and ends as 0 unless a manual pair
            // matches.
            if (VisualPropertyMappingType == VisualPropertyMappingType.Continuous)
            {
                target = DecimalPropertyInterpolator.ConvertInterpolate(Convert.ToDecimal(ContinuousMinimum, CultureInfo.CurrentCulture), Convert.ToDecimal(ContinuousMaximum, CultureInfo.CurrentCulture), measureSource, measureMin, measureMax);
            }

            else if (VisualPropertyMappingType == VisualPropertyMappingType.Direct)
            {
                target = measureSource;
            }

            else if (VisualPropertyMappingType == VisualPropertyMappingType.Discrete)
            {
                target = DecimalPropertyInterpolator.ConvertDiscrete(measureSource, measureMin, measureMax, VisualPropertyMappingSourceType, DiscreteMappings);
            }

            // Every pair is checked, so when several match the last one wins over the mode's
            // result.
            foreach (PropertyMappingPair pair in ManualMappings)
            {
                if (Equals(pair.Source, source))
                {
                    target = pair.Target;
                }
            }

            // When nothing was set, a boxed int 0 is returned rather than a decimal.
            if (target == null) target = 0;

            return target;
        }

        /// <summary>
        /// Linear interpolation where scaler 0 gives the minimum and 1 the maximum; for example
        /// minimum 10, maximum 30 and scaler 0.25 give 10 + 0.25 × 20 = 15.
        /// </summary>
        public decimal DecimalInterpolateMethod(decimal minDecimal, decimal maxDecimal, decimal scaler)
        {
            return minDecimal + (scaler * (maxDecimal - minDecimal));
        }

        public override bool IsSourceValid(object source)
        {
            return Helper.IsDouble(source);
        }

        public override bool IsTargetValid(object target)
        {
            return Helper.IsDouble(target);
        }

        public override object TargetFromString(string targetValue)
        {
            return Helper.DoubleFromString(targetValue);
        }
    }
}
