/*
 * Maps a numeric measure value to a WPF Size, with constant, direct, continuous and discrete modes
 * registered in the constructor. Continuous and discrete modes go through a Size interpolator
 * driven by SizeInterpolateMethod. Direct mode turns the number into a square. Manual
 * source-to-target pairs override any mode's result, and a result that is still unset falls back
 * to a 20 by 20 size.
 */
using System;
using System.Windows;
using System.Globalization;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.Visualizers;
using Ixvatro.Vivid.Visualizers.Configuration;
using Ixvatro.Vivid.Visualizers.Configuration.Editors;
using Ixvatro.Vivid.Visualizers.Configuration.Editors.Size;

namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Size
{
    using Size = System.Windows.Size;

    [VisualPropertyMappingTypeAttribute(typeof(Size))]
    public class SizeVisualPropertyMapping : VisualPropertyMapping
    {
        protected VisualPropertyInterpolator<Size> SizePropertyInterpolator { get; private set; }

        public SizeVisualPropertyMapping(VisualizerConfiguration visualizerConfigurationManager)
            : base(visualizerConfigurationManager)
        {
            PopulateAvailableVisualPropertyMappingTypes();

            SizePropertyInterpolator = new VisualPropertyInterpolator<Size>(SizeInterpolateMethod);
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

            if (VisualPropertyMappingType == VisualPropertyMappingType.Continuous)
            {
                // ContinuousMinimum and ContinuousMaximum are cast straight to Size, so they must
                // already hold Size values or this throws InvalidCastException.
                target = SizePropertyInterpolator.ConvertInterpolate((Size)ContinuousMinimum, (Size)ContinuousMaximum, Convert.ToDecimal(source, CultureInfo.CurrentCulture), Convert.ToDecimal(measureMinimum, CultureInfo.CurrentCulture), Convert.ToDecimal(measureMaximum, CultureInfo.CurrentCulture));
            }

            else if (VisualPropertyMappingType == VisualPropertyMappingType.Direct)
            {
                // The number becomes both width and height, so 12 yields a 12 by 12 size.
                double size = Convert.ToDouble(source, CultureInfo.CurrentCulture);
                target = new Size(size, size);
            }

            else if (VisualPropertyMappingType == VisualPropertyMappingType.Discrete)
            {
                target = SizePropertyInterpolator.ConvertDiscrete(Convert.ToDecimal(source, CultureInfo.CurrentCulture), Convert.ToDecimal(measureMinimum, CultureInfo.CurrentCulture), Convert.ToDecimal(measureMaximum, CultureInfo.CurrentCulture), VisualPropertyMappingSourceType, DiscreteMappings);
            }

            // Every pair is checked, and the last matching one wins over the mode's result.
            foreach (PropertyMappingPair pair in ManualMappings)
            {
                if (Equals(pair.Source, source))
                {
                    target = pair.Target;
                }
            }

            // Constant mode has no branch above, so it reaches this default unless a manual pair
            // matches.
            if (target == null) target = new Size(20.0, 20.0);

            return target;
        }

        /// <summary>
        /// Width and height are interpolated independently; minimum 10×20, maximum 30×60 and scaler
        /// 0.5 give width 20 and height 40.
        /// </summary>
        public Size SizeInterpolateMethod(Size minSize, Size maxSize, decimal scaler)
        {
            // The decimal scaler is converted to double because Size uses double dimensions.
            var s = Convert.ToDouble(scaler);
            var newHeight = minSize.Height + (s * (maxSize.Height - minSize.Height));
            var newWidth = minSize.Width + (s * (maxSize.Width - minSize.Width));

            return new Size(newWidth, newHeight);
        }

        public override bool IsSourceValid(object source)
        {
            return Helper.IsDouble(source);
        }

        public override bool IsTargetValid(object target)
        {
            return Helper.IsSize(target);
        }

        public override object TargetFromString(string targetValue)
        {
            return Helper.SizeFromString(targetValue);
        }
    }
}
