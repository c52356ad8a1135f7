/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the kind of a cube.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    /// <summary>
    /// The kind of a cube; the stand-in serves cubes only.
    /// </summary>
    public enum CubeType
    {
        Cube
    }
}
