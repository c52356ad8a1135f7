/*
 * Tests the ribbon's cube search below the ribbon's worker: CubeSearcher over the test
 * cube, in the field list scope and in the dimension data scope limited to one hierarchy, as
 * bw_DoWork chooses them from the scope box. The worker itself reads the current pivot table's
 * manager through VividGlobals.VividAddIn, which Mono can't load (its pane fields are WPF
 * controls), so the search starts here from the cube definition the manager would hand it.
 */
using System.Linq;
using Ixvatro.Vivid;
using Microsoft.AnalysisServices.AdomdClient;
using Xunit;

namespace IxvatroTests.Vivid.Analysis
{
    public class CubeSearchTests
    {
        private static CubeDef SalesCube()
        {
            var connection = new AdomdConnection("Data Source=" + VividTestSupport.DataFile("cube.xml") + ";Initial Catalog=Sales DB");
            connection.Open();
            return connection.Cubes["Sales"];
        }

        [Fact]
        public void SearchFindsFieldsByCaptionAndMembersWithinTheChosenHierarchy()
        {
            var cube = SalesCube();

            var fields = new CubeSearcher(cube, CubeSearchScope.FieldList, "product", false, false, null).Search();
            Assert.Equal(
                new[] { "Dimension [Product]", "Hierarchy [Product].[Product Categories]", "Level [Product].[Product Categories].[Product]", "Named Set [Top Products]" },
                fields.Select(m => m.SearchMatchType + " " + m.UniqueName));

            var exact = new CubeSearcher(cube, CubeSearchScope.FieldList, "sales amount", true, false, null).Search();
            Assert.Equal("[Measures].[Sales Amount]", exact.Single().UniqueName);

            // The scope box holds the pivot table's hierarchy names; one of them limits the search.
            var members = new CubeSearcher(cube, CubeSearchScope.DimensionData, "2023", false, false, "[Date].[Calendar]").Search();
            Assert.Equal(new[] { "2023", "Q1 2023", "January 2023", "February 2023" }, members.Select(m => m.Name));
            Assert.All(members, m => Assert.Equal("Calendar", m.Folder));
            Assert.Equal("[Date].[Calendar].[Month].&[2023-01]", members[2].UniqueName);

        }
    }
}
