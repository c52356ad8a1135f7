/*
 * Maps a measure value to a visual property of type TTarget by looking up configured
 * source-to-target points and blending between the two points that bracket the value. SortMappings
 * turns the configured sources into ordered decimal keys. ConvertDiscrete finds the bracketing
 * pair, and ConvertInterpolate computes the fraction that is handed to the supplied
 * InterpolateMethod delegate.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Vivid.Visualizers.Configuration;

namespace Ixvatro.Vivid.Visualizers.Configuration
{
    public class VisualPropertyInterpolator<TTarget>
    {
        public VisualPropertyInterpolator(InterpolateMethod<TTarget> interpolateMethod)
        {
            this.InterpolateMethod = interpolateMethod;
        }

        protected InterpolateMethod<TTarget> InterpolateMethod { get; private set; }

        /// <summary>
        /// Sources ending in % are parsed as numbers and divided by 100, so "25%" becomes 0.25.
        /// Other sources must be IComparable and convertible to decimal under the current culture.
        /// Null sources are skipped, and for duplicate keys the first mapping wins.
        /// </summary>
        public SortedList<Decimal, TTarget> SortMappings(IEnumerable<PropertyMappingPair> mappings)
        {
            SortedList<Decimal, TTarget> mappingsList = new SortedList<decimal, TTarget>();

            foreach (PropertyMappingPair mapping in mappings)
            {
                IComparable comparable = null;
                string sourceString = mapping.Source as string;
                if (!string.IsNullOrEmpty(sourceString) && sourceString.EndsWith("%", StringComparison.OrdinalIgnoreCase))
                {
                    comparable = (IComparable)(Convert.ToDecimal(sourceString.Substring(0, sourceString.Length - 1), System.Globalization.CultureInfo.CurrentCulture) / 100M);
                }
                else
                {
                    comparable = mapping.Source as IComparable;
                }
                if (comparable != null)
                {
                    decimal sourceDecimal = Convert.ToDecimal(comparable, System.Globalization.CultureInfo.CurrentCulture);
                    if (!mappingsList.ContainsKey(sourceDecimal))
                    {
                        mappingsList.Add(sourceDecimal, (TTarget)mapping.Target);
                    }
                }
            }
            return mappingsList;
        }

        /// <summary>
        /// The fraction is the position of source between the two bounds; for example, 15 between
        /// 10 and 20 gives 0.5. Equal bounds return minTarget instead of dividing by zero.
        /// </summary>
        public TTarget ConvertInterpolate(TTarget minTarget, TTarget maxTarget, decimal source, decimal minSource, decimal maxSource)
        {
            decimal numerator = source - minSource;
            decimal denominator = maxSource - minSource;
            if (denominator == 0)
            {
                return minTarget;
            }
            return this.InterpolateMethod(minTarget, maxTarget, numerator / denominator);
        }

        public object ConvertDiscrete(decimal source, decimal measureMinimum, decimal measureMaximum, VisualPropertyMappingSourceType visualPropertyMappingSourceType, IList<PropertyMappingPair> mappings)
        {
            if (mappings.Count > 0)
            {
                SortedList<decimal, TTarget> mappingsList = this.SortMappings(mappings);

                // In Percent mode the source is first rescaled across the measure range; for
                // example, 30 in the range 10 to 50 becomes 0.5, which lines up with percent keys
                // such as "50%".
                if (visualPropertyMappingSourceType == VisualPropertyMappingSourceType.Percent)
                {
                    decimal measureRange = measureMaximum - measureMinimum;
                    source = measureRange == 0 ? 0 : (source - measureMinimum) / measureRange;
                }
                bool needMin = false;
                TTarget minTarget = default(TTarget);
                decimal minSource = 0;
                // Walks the keys in ascending order up to the first key at or above source. Below
                // the first key, both ends equal that key, so its target is returned unchanged.
                // With keys 0 to a and 1 to b, a source of 0.25 blends a toward b by 0.25.
                foreach (KeyValuePair<decimal, TTarget> kvp in mappingsList)
                {
                    if (kvp.Key >= source)
                    {
                        TTarget maxTarget = kvp.Value;
                        decimal maxSource = kvp.Key;
                        minTarget = needMin ? minTarget : maxTarget;
                        minSource = needMin ? minSource : maxSource;
                        return this.ConvertInterpolate(minTarget, maxTarget, source, minSource, maxSource);
                    }
                    minTarget = kvp.Value;
                    minSource = kvp.Key;
                    needMin = true;
                }

                // Above every key, the target of the largest key is used unchanged; with no
                // usable mappings at all, default(TTarget) is returned.
                return mappingsList.Count > 0 ? mappingsList.Values[mappingsList.Count - 1] : default(TTarget);
            }
            return default(TTarget);
        }
    }
}
