/*
 * The XML namespace root of the add-in's documents. Schema names are appended to it, so the cube
 * model's elements live in AddInNamespace + "VividCubeModel.xsd", that is
 * "http://schemas.ixvatro.com/VividCubeModel.xsd".
 */
namespace Ixvatro.Vivid.DataContracts
{
    /// <summary>
    /// Namespace strings shared by the add-in's serialized documents.
    /// </summary>
    public static class VividNamespace
    {
        /// <summary>
        /// The root that schema file names are appended to.
        /// </summary>
        public const string AddInNamespace = "http://schemas.ixvatro.com/";
    }
}
