/*
 * Tests the interpolation under the map's data mappings (job 50): a value placed between the
 * measure's smallest and largest values gives the target at the same place between the mapping's
 * minimum and maximum, for numbers as the numeric mapping blends them and for colours as the
 * colour mapping blends them (RGB), and a discrete mapping with no pairs gives the default.
 * The mapping classes themselves are WPF dependency objects and do not run here.
 */
using System.Collections.Generic;
using Ixvatro.Utility.Media;
using Ixvatro.Vivid.Visualizers.Configuration;
using Xunit;

namespace IxvatroTests.Vivid.Panes
{
    public class VisualPropertyInterpolatorTests
    {
        [Fact]
        public void ContinuousValuesBlendBetweenTheTargets()
        {
            // As NumericVisualPropertyMapping.DecimalInterpolateMethod and ColorInterpolateMethod do.
            var numbers = new VisualPropertyInterpolator<decimal>((min, max, scaler) => min + (scaler * (max - min)));
            var colours = new VisualPropertyInterpolator<RgbColor>(RgbColor.Interpolate);

            Assert.Equal(20m, numbers.ConvertInterpolate(10m, 30m, 15m, 10m, 20m));
            Assert.Equal(10m, numbers.ConvertInterpolate(10m, 30m, 7m, 7m, 7m));
            RgbColor blended = colours.ConvertInterpolate(new RgbColor(0, 0, 0), new RgbColor(200, 100, 40), 75m, 50m, 150m);
            Assert.Equal(new byte[] { 50, 25, 10 }, new[] { blended.R, blended.G, blended.B });

            Assert.Equal(0m, numbers.ConvertDiscrete(15m, 10m, 20m, VisualPropertyMappingSourceType.Percent, new List<PropertyMappingPair>()));
        }
    }
}
