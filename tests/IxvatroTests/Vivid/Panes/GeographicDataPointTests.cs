/*
 * Tests the map's data points where they run here: a point given coordinates counts as
 * placed even on the equator, and a point looked up by name falls back to the built-in table of
 * countries when the report service cannot be asked, leaving unknown places unplaced.
 */
using System.Collections.Generic;
using Ixvatro.Vivid.Visualizers.Configuration;
using Xunit;

namespace IxvatroTests.Vivid.Panes
{
    public class GeographicDataPointTests
    {
        [Fact]
        public void PlacesComeFromTheGivenCoordinatesOrTheBuiltInTable()
        {
            var values = new Dictionary<string, object> { { "Size", 20.0 } };

            var given = new GeographicDataPoint("Quito", 0, -78.5, values);
            Assert.True(given.CoordinatesSet);

            // Without a context manager the service call fails, which the lookup treats as no answer.
            var france = new GeographicDataPoint("France", null, values);
            Assert.True(france.CoordinatesSet);
            Assert.Equal(new[] { 48.0, 2.0 }, new[] { france.Latitude, france.Longitude });

            var unknown = new GeographicDataPoint("Atlantis", null, values);
            Assert.False(unknown.CoordinatesSet);
            Assert.Equal("Atlantis", unknown.GeographyName);
        }
    }
}
