/*
 * Base of the plugins that describe a dataflow item as tuples; a provider is registered for an
 * item type with TupleProviderMapping and built through a constructor taking that item. It keeps
 * its tuples in InlineTupleSequence.
 */
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
    public abstract class TupleProvider
    {
        protected TupleProvider(TupleSequence inlineTupleSequence)
        {
            InlineTupleSequence = inlineTupleSequence;
        }

        /// <summary>
        /// The tuples that stand for the item, in execution order.
        /// </summary>
        public TupleSequence InlineTupleSequence { get; private set; }
    }
}
