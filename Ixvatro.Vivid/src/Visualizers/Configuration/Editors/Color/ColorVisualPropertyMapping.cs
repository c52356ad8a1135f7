/*
 * Maps a numeric data value to a WPF colour: continuous mappings blend between the two bound
 * colours, discrete mappings pass the discrete pairs to the interpolator, and manual pairs
 * override either result. The interpolator is built in the constructor around
 * ColorInterpolateMethod, which blends in RGB space. Anything left unmapped becomes Transparent.
 */
using System;
using System.Drawing.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Ixvatro.Utility.Media;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Color
{
    [VisualPropertyMappingTypeAttribute(typeof(System.Windows.Media.Color))]
    public class ColorVisualPropertyMapping : VisualPropertyMapping
    {
        protected VisualPropertyInterpolator<System.Windows.Media.Color> ColorPropertyInterpolator { get; private set; }

        public ColorVisualPropertyMapping(VisualizerConfiguration visualizerConfigurationManager)
            : base(visualizerConfigurationManager)
        {
            // Only these three types are offered for colour targets.
            PopulateAvailableVisualPropertyMappingTypes();
            ColorPropertyInterpolator = new VisualPropertyInterpolator<System.Windows.Media.Color>(ColorInterpolateMethod);
        }

        private void PopulateAvailableVisualPropertyMappingTypes()
        {
            this.AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Constant);
            this.AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Continuous);
            this.AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Discrete);
        }

        public override object Map(object source, object measureMinimum, object measureMaximum)
        {
            object target = null;

            switch (this.VisualPropertyMappingType)
            {
                case VisualPropertyMappingType.Continuous:
                    // The source and measure bounds are converted with Convert.ToDecimal under the
                    // current culture, so string sources parse with that culture's separators, and
                    // a null converts to 0.
                    target = ColorPropertyInterpolator.ConvertInterpolate((System.Windows.Media.Color)this.ContinuousMinimum, (System.Windows.Media.Color)this.ContinuousMaximum, Convert.ToDecimal(source, CultureInfo.CurrentCulture), Convert.ToDecimal(measureMinimum, CultureInfo.CurrentCulture), Convert.ToDecimal(measureMaximum, CultureInfo.CurrentCulture));
                    break;
                case VisualPropertyMappingType.Discrete:
                    target = ColorPropertyInterpolator.ConvertDiscrete(Convert.ToDecimal(source, CultureInfo.CurrentCulture), Convert.ToDecimal(measureMinimum, CultureInfo.CurrentCulture), Convert.ToDecimal(measureMaximum, CultureInfo.CurrentCulture), this.VisualPropertyMappingSourceType, this.DiscreteMappings);
                    break;
                default:
                    break;
            }

            // The loop does not stop at a match, so the last pair whose Source equals source wins
            // and replaces the computed colour.
            foreach (PropertyMappingPair propertyMappingPair in this.ManualMappings)
            {
                if (object.Equals(propertyMappingPair.Source, source))
                {
                    target = propertyMappingPair.Target;
                }
            }

            // Callers always receive a colour, never null.
            if (target == null)
            {
                target = System.Windows.Media.Colors.Transparent;
            }

            return target;
        }

        /// <summary>
        /// Alpha is ignored on both inputs and FromRgb returns an opaque colour, so translucent
        /// bounds produce opaque results.
        /// </summary>
        public System.Windows.Media.Color ColorInterpolateMethod(System.Windows.Media.Color minColor, System.Windows.Media.Color maxColor, decimal scaler)
        {
            RgbColor minColorRgb = new RgbColor(minColor.R, minColor.G, minColor.B);
            RgbColor maxColorRgb = new RgbColor(maxColor.R, maxColor.G, maxColor.B);

            RgbColor interpolatedColorRgb = RgbColor.Interpolate(minColorRgb, maxColorRgb, scaler);

            return System.Windows.Media.Color.FromRgb(interpolatedColorRgb.R, interpolatedColorRgb.G, interpolatedColorRgb.B);
        }

        public override bool IsSourceValid(object source)
        {
            // Manual and discrete pair sources must be numbers accepted by Helper.IsDouble.
            return Helper.IsDouble(source);
        }

        public override bool IsTargetValid(object target)
        {
            // Every target passes, so the base class validity flags are always true for colour
            // mappings.
            return true;
        }

        public override object TargetFromString(string targetValue)
        {
            return Helper.ColorFromValue(targetValue);
        }
    }
}
