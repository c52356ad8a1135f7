/*
 * Tracks uses like its base class but never binds or unbinds their definitions, leaving those
 * links to be set elsewhere.
 */
namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public class PhiTupleSequence : TupleSequence
    {
        protected override void OnAddTupleUse(Tuple tuple, Use use, int indexOfTuple)
        {
            NoUpdateOnAddTupleUse(tuple, use, indexOfTuple);
        }

        protected override void OnRemoveTupleUse(Tuple tuple, Use use)
        {
            NoUpdateOnRemoveTupleUse(tuple, use);
        }
    }
}
