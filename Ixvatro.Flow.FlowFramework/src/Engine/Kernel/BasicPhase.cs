/*
 * Execution-side base for a workflow phase. Subclasses supply the name, the input type and the
 * single-input Execute. This class stores the workflow name and run context given at construction.
 * Its multi-input Execute merges all predecessor results into one and hands that to the
 * single-input Execute.
 */
using System;
using System.Collections.ObjectModel;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Engine.IR;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    /// <summary>
    /// Base class for workflow phases.
    /// </summary>
    public abstract class BasicPhase : IPhase
    {
		/// <summary>
		/// The unique name of the phase
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Gets the input IR type.
		/// </summary>
		/// <value>The input type.</value>
		public abstract Type InputIRType { get; }

		/// <summary>
		/// Gets or sets the runnable context.
		/// </summary>
		/// <value>The runnable context.</value>
		public RunnableContext RunnableContext { get; protected set; }

		/// <summary>
		/// Gets or sets the workflow unique name.
		/// </summary>
		/// <value>The unique name of the workflow.</value>
		public string WorkflowUniqueName { get; protected set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="BasicPhase"/> class.
		/// </summary>
		/// <param name="workflowUniqueName">The workflow name.</param>
		/// <param name="runnableContext">The runnable context.</param>
		protected BasicPhase(string workflowUniqueName, RunnableContext runnableContext)
		{
			// Both are stored as given with no null check; the protected setters let subclasses
			// replace them later.
			WorkflowUniqueName = workflowUniqueName;
			RunnableContext = runnableContext;
		}

		/// <summary>
		/// Executes the phase.
		/// </summary>
		/// <param name="predecessorIR">The  IR.</param>
		/// <returns>
		/// The resultant IR.
		/// </returns>
		public abstract IIR Execute(IIR predecessorIR);

		/// <summary>
		/// Executes the phase.
		/// </summary>
		/// <param name="predecessorIRs">The  IR list.</param>
		/// <returns>
		/// The resultant IR
		/// </returns>
		public virtual IIR Execute(Collection<IIR> predecessorIRs)
		{
			// The merge uses RunnableContext and Name, so both must be available when this runs;
			// subclasses that must see each input separately override this method.
			return Execute(FlowFramework.Utility.IRUtility.MergeIRList(RunnableContext, Name, predecessorIRs));
		}
    }
}
