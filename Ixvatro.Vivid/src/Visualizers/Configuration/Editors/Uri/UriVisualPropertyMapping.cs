/*
 * Maps measure values to Uri link targets for visualizers; it is registered for Uri through its
 * attribute and offers only constant and discrete mapping. Map first takes a discrete result when
 * that mode is selected. Manual source-to-target pairs then override it, and a fixed local host
 * Uri is used when nothing matched. UriInterpolateMethod returns the lower Uri, so interpolation
 * yields a bound rather than a blend.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration.Editors.Uri
{
    using System;

    using Ixvatro.Vivid.Utility;
    using Ixvatro.Vivid.Visualizers.Configuration;

    [VisualPropertyMappingTypeAttribute(typeof(Uri))]
    public class UriVisualPropertyMapping : VisualPropertyMapping
    {
        protected VisualPropertyInterpolator<Uri> UriPropertyInterpolator
        {
            get;
            private set;
        }

        public UriVisualPropertyMapping(VisualizerConfiguration visualizerConfigurationManager)
            : base(visualizerConfigurationManager)
        {
            this.PopulateAvailableVisualPropertyMappingTypes();

            // The interpolator receives UriInterpolateMethod as its blend function.
            this.UriPropertyInterpolator = new VisualPropertyInterpolator<Uri>(UriInterpolateMethod);
        }

        private void PopulateAvailableVisualPropertyMappingTypes()
        {
            this.AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Constant);
            this.AvailableVisualPropertyMappingTypes.Add(VisualPropertyMappingType.Discrete);
        }

        public override object Map(object source, object measureMinimum, object measureMaximum)
        {
            object target = null;

            // Map Discrete Values
            if (this.VisualPropertyMappingType == VisualPropertyMappingType.Discrete)
            {
                // Source, minimum and maximum are converted to decimal with the current culture,
                // so a non-numeric value throws here.
                target = this.UriPropertyInterpolator.ConvertDiscrete(
                    Convert.ToDecimal(source, System.Globalization.CultureInfo.CurrentCulture),
                    Convert.ToDecimal(measureMinimum, System.Globalization.CultureInfo.CurrentCulture),
                    Convert.ToDecimal(measureMaximum, System.Globalization.CultureInfo.CurrentCulture),
                    this.VisualPropertyMappingSourceType,
                    DiscreteMappings);
            }

            // Map Manual Values
            foreach (var mapping in ManualMappings)
            {
                // The operands are compared by value; later matches overwrite earlier ones, and the
                // last equal entry wins over any discrete result.
                if (object.Equals(mapping.Source, source))
                {
                    target = mapping.Target;
                }
            }

            // Constant mode has no branch of its own, so without a manual match it also reaches
            // this fallback.
            if (target == null)
            {
                target = new System.Uri("http://localhost");
            }

            return target;
        }

        /// <summary>
        /// Returns minUri whatever the scaler.
        /// </summary>
        public Uri UriInterpolateMethod(Uri minUri, Uri maxUri, decimal scaler)
        {
            return minUri;
        }

        public override bool IsSourceValid(object source)
        {
            // Sources must pass Helper.IsDouble, which matches the decimal conversion in Map.
            return Helper.IsDouble(source);
        }

        public override bool IsTargetValid(object target)
        {
            return Helper.IsValidUrl(target);
        }

        public override object TargetFromString(string targetValue)
        {
            return Helper.UriFromString(targetValue);
        }
    }
}
