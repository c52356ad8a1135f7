/*
 * The representation of a compile job once markup is parsed: the root item of the model, the
 * references still unbound, and the compiler settings handed on to later phases.
 */
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.IR
{
    public class AstIR : IIR
    {
        public AstIR(IRootItem rootItem, UnboundReferences unboundReferences, IDictionary<string, object> compilerSettings)
        {
            RootItem = rootItem;
            UnboundReferences = unboundReferences ?? new UnboundReferences();
            CompilerSettings = compilerSettings == null ? new Dictionary<string, object>() : new Dictionary<string, object>(compilerSettings);
        }

        public string Name
        {
            get { return "AstIR"; }
        }

        public IRootItem RootItem { get; private set; }

        public UnboundReferences UnboundReferences { get; private set; }

        public IDictionary<string, object> CompilerSettings { get; private set; }

        /// <summary>
        /// A copy that shares the model and the unbound references and copies the settings.
        /// </summary>
        public object Clone()
        {
            return new AstIR(RootItem, UnboundReferences, CompilerSettings);
        }
    }
}
