/*
 * An item that carries a name.
 */
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface INamedItem
    {
        string Name { get; }
    }
}
