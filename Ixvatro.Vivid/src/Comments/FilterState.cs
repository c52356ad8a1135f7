/*
 * Viewable, Highlighted and Collapsed states, declared apart from the same-named Model enum.
 */
using System.Windows;

namespace Ixvatro.Vivid.Comments
{
    public enum FilterState
    {
        Viewable,
        Highlighted,
        Collapsed
    }
}
