/*
 * An item that owns the symbol table in which the referenceable items below it are defined.
 */
using Ixvatro.Flow.FlowFramework.Engine.Binding;

namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface ISymbolTableProvider
    {
        SymbolTable SymbolTable { get; }
    }
}
