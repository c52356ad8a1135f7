/*
 * The Viewable, Highlighted and Collapsed states, with Viewable as the default value.
 */
namespace Ixvatro.Vivid.Model
{
    public enum FilterState
    {
        Viewable,
        Highlighted,
        Collapsed
    }
}
