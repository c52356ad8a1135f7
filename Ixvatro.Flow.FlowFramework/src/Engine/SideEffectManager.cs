/*
 * Holds a single process-wide side-effect mode that any code can read or set.
 */
#region Namespaces

using System.Diagnostics.CodeAnalysis;

using Ixvatro.Flow.FlowFramework.Engine.Kernel;
using Ixvatro.Flow.FlowFramework.Model;

#endregion

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public static class SideEffectManager
    {
        public static AstSideEffectMode SideEffectMode { get; set; }
    }
}
