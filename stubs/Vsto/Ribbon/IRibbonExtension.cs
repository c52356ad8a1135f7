/*
 * Stand-in for the add-in runtime's ribbon marker interface (Microsoft.Office.Tools.Ribbon), not
 * the runtime itself: every ribbon class the runtime loads for an add-in implements it.
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Marks a ribbon that the runtime loads and hands out through a ribbon collection.
    /// </summary>
    public interface IRibbonExtension
    {
    }
}
