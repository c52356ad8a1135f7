/*
 * Abstract graph of dataflow items that is itself a dataflow item, so one graph can appear as a
 * node inside another. Drop and auto-layout questions are answered by RootContainer, and each
 * answers false when there is no root container. Disposal clears the root container reference, and
 * subclasses extend Dispose(bool) to release their own state.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
	public abstract class DataflowGraph : Graph<IDataflowItem>, IDataflowItem, IDisposable
	{
        /// <summary>
        /// Gets or sets the primary <see cref="IDataflowItem"/> item.
        /// </summary>
        public IDataflowItem RootContainer { get; protected set; }

	    /// <summary>
	    /// A mapping from root containers to dataflow graphs.
	    /// </summary>
	    public Dictionary<IDataflowItem, DataflowGraph> ContainerGraphMappings { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataflowGraph"/> class.
        /// </summary>
        /// <param name="dataflowGraphManager">The specified manager.</param>
		protected DataflowGraph(IGraphManager<IDataflowItem> dataflowGraphManager)
			: base(dataflowGraphManager)
		{
			// Both flags are set again by FlattenedDataflowGraph for its own graph.
			PermitDuplicateNodeItems = false;
			ErrorOnDuplicateNodeAddAttempt = false;
		    ContainerGraphMappings = new Dictionary<IDataflowItem, DataflowGraph>();
		}

	    /// <summary>
        /// Gets a value indicating whether the type of the dragged item can be dropped into this graph.
        /// </summary>
        /// <param name="draggedItemType">Type of the dragged item.</param>
        /// <returns>
        /// 	<c>true</c> if the type of the dragged item can be dropped into this graph; otherwise, <c>false</c>.
        /// </returns>
	    public bool CanDropItemOfType(Type draggedItemType)
	    {
	        // With no root container nothing can be dropped; otherwise the container decides for
	        // the dragged type.
	        return RootContainer != null && RootContainer.CanDropItemOfType(draggedItemType);
	    }

	    /// <summary>
        /// Gets a value indicating whether this instance can move sink anchors.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can move sink anchors; otherwise, <c>false</c>.
        /// </value>
	    public bool CanAutoLayoutMoveSinkAnchors
		{
			get
			{
				// Same delegation as the drop check: false without a root container, otherwise the
				// container's answer.
				return RootContainer != null && RootContainer.CanAutoLayoutMoveSinkAnchors;
			}
		}

        /// <summary>
        /// Gets a value indicating whether this instance can move source anchors.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can move source anchors; otherwise, <c>false</c>.
        /// </value>
		public bool CanAutoLayoutMoveSourceAnchors
		{
			get
			{
				return RootContainer != null && RootContainer.CanAutoLayoutMoveSourceAnchors;
			}
		}

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
		public void Dispose()
		{
			Dispose(true);
            // Dispose(true) runs first; finalization is then suppressed so cleanup is not
            // repeated.
            System.GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
		protected virtual void Dispose(bool disposing)
		{
		    if (disposing)
		    {
                // Only the managed reference is cleared; a call with disposing set to false does
                // nothing here.
                RootContainer = null;
		    }
		}
	}
}
