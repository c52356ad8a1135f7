/*
 * Order in which a graph walk visits the items it reaches.
 */
namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Visiting order of a graph walk.
    /// </summary>
    public enum GraphSearchAlgorithm
    {
        /// <summary>
        /// All items one step away, then two steps away, and so on.
        /// </summary>
        BreadthFirst,

        /// <summary>
        /// Each branch to its end before the next one.
        /// </summary>
        DepthFirst
    }
}
