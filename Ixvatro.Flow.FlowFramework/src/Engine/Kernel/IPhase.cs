/*
 * Contract for a compilation phase bound to a runnable context. It reports its name, its
 * workflow's unique name and the IR type it expects, and turns one or several predecessor IRs into
 * a new IIR.
 */
using System;
using System.Collections.ObjectModel;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.IR;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    public interface IPhase
    {
        RunnableContext RunnableContext { get; }

        /// <summary>
        /// Gets the uniquely-addressed name of the phase. When two Workflows are loaded into memory but not yet linked together, their phase will collide - 
        /// this property makes them unique by basing them on the name of their containing Workflow.
        /// </summary>
        string Name { get; }

        string WorkflowUniqueName { get; }
        Type InputIRType { get; }

        IIR Execute(Collection<IIR> predecessorIRs);

        IIR Execute(IIR predecessorIR);
    }
}
