/*
 * Tests the part of the cube jobs that runs here. A dimension attribute dropped on the measures
 * area becomes an implicit measure: the add-in names it and writes its formula from the
 * templates, appends the CREATE MEASURE statement to the cube's MDX script through AMO, and the
 * cube then serves the measure. The cube model, the pivot table manager and the add-in's state
 * stop at WPF types under Mono, so the tests start below them.
 */
using System.IO;
using System.Linq;
using Ixvatro.Vivid.InMemory;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.Utility;
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;
using Xunit;

namespace IxvatroTests.Vivid.Cube
{
    public class ImplicitMeasureTests
    {
        [Fact]
        public void AttributeOnMeasuresBecomesOneAmoMeasureTheCubeServes()
        {
            // AMO's Update rewrites the cube file, so the test works on a copy.
            string cubeFile = Path.GetTempFileName();
            File.Copy(VividTestSupport.DataFile("cube.xml"), cubeFile, true);
            string connectionString = "Data Source=" + cubeFile + ";Initial Catalog=Sales DB";
            try
            {
                var server = new Server();
                server.Connect(connectionString);
                var amoCube = server.Databases.FindByName("Sales DB").Cubes.FindByName("Sales");
                string formula = string.Format(AttributeItem.DaxFormulaTemplate(ImplicitMeasureSummarizationType.Count), "Product", "Color");
                string name = string.Format(AttributeItem.DaxNameTemplate(ImplicitMeasureSummarizationType.Count), "Color");

                Assert.Equal(name, Helper.CreateAmoMeasure(amoCube, name, formula, "Product"));
                // Dropped again: the statement is found in the script and not appended twice.
                Assert.Equal(name, Helper.CreateAmoMeasure(amoCube, name, formula, "Product"));

                string script = amoCube.DefaultMdxScript.Commands[0].Text;
                Assert.Equal(1, script.Split(new[] { "CREATE MEASURE [Sales].'Product'[Count of Color]=COUNT('Product'[Color]);" }, System.StringSplitOptions.None).Length - 1);
                using (var connection = new AdomdConnection(connectionString))
                {
                    connection.Open();
                    Assert.Contains("[Measures].[Count of Color]", connection.Cubes.Find("Sales").Measures.Cast<Measure>().Select(m => m.UniqueName));
                }
            }
            finally
            {
                File.Delete(cubeFile);
            }
        }
    }
}
