/*
 * Tests the interpolation under the map's data mappings: a value placed between the
 * measure's smallest and largest values gives the target at the same place between the mapping's
 * minimum and maximum, for numbers through the numeric mapping's own method and for colours as the
 * colour mapping blends them (RGB), and a discrete mapping with no pairs gives the default.
 * The mapping classes themselves are WPF dependency objects and are not made here.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.Media;
using Ixvatro.Vivid.Visualizers.Configuration;
using Ixvatro.Vivid.Visualizers.Configuration.Editors.Numeric;
using Xunit;

namespace IxvatroTests.Vivid.Panes
{
    public class VisualPropertyInterpolatorTests
    {
        [Fact]
        public void ContinuousValuesBlendBetweenTheTargets()
        {
            // The numeric mapping's own method, closed over no instance: the mapping is a WPF
            // dependency object, and the method reads nothing of it.
            var numbers = new VisualPropertyInterpolator<decimal>((InterpolateMethod<decimal>)Delegate.CreateDelegate(
                typeof(InterpolateMethod<decimal>), null, typeof(NumericVisualPropertyMapping).GetMethod("DecimalInterpolateMethod")));
            // As ColorVisualPropertyMapping.ColorInterpolateMethod blends colours.
            var colours = new VisualPropertyInterpolator<RgbColor>(RgbColor.Interpolate);

            Assert.Equal(20m, numbers.ConvertInterpolate(10m, 30m, 15m, 10m, 20m));
            Assert.Equal(10m, numbers.ConvertInterpolate(10m, 30m, 7m, 7m, 7m));
            RgbColor blended = colours.ConvertInterpolate(new RgbColor(0, 0, 0), new RgbColor(200, 100, 40), 75m, 50m, 150m);
            Assert.Equal(new byte[] { 50, 25, 10 }, new[] { blended.R, blended.G, blended.B });

            Assert.Equal(0m, numbers.ConvertDiscrete(15m, 10m, 20m, VisualPropertyMappingSourceType.Percent, new List<PropertyMappingPair>()));
        }
    }
}
