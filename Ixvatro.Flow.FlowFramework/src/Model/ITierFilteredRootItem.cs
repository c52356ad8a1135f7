/*
 * A view of a root item that shows only what files below a given tier define.
 */
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface ITierFilteredRootItem
    {
        int Tier { get; set; }
    }
}
