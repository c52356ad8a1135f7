/*
 * Stands in a flattened dataflow graph for the entry of a container whose contents are flattened
 * after it; drop and layout questions are answered by the container.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    public class ContainerPrologueDataflowAstNode : IDataflowItem
    {
        public ContainerPrologueDataflowAstNode(IDataflowItem container)
        {
            Container = container;
        }

        public IDataflowItem Container { get; private set; }

        public bool CanDropItemOfType(Type draggedItemType)
        {
            return Container.CanDropItemOfType(draggedItemType);
        }

        public bool CanAutoLayoutMoveSinkAnchors
        {
            get { return Container.CanAutoLayoutMoveSinkAnchors; }
        }

        public bool CanAutoLayoutMoveSourceAnchors
        {
            get { return Container.CanAutoLayoutMoveSourceAnchors; }
        }

        public override string ToString()
        {
            return "Prologue of " + Container;
        }
    }
}
