/*
 * Stand-in for the commercial Actipro text API: a placement of one keyed provider relative to
 * another. The project's providers return no orderings, so the type carries no members.
 */
namespace ActiproSoftware.Text.Utility
{
    /// <summary>
    /// Orders a keyed provider relative to another.
    /// </summary>
    public class Ordering
    {
    }
}
