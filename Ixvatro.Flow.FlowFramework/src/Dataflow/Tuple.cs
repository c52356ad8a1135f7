/*
 * One step of a dataflow program in SSA form: the identifiers it defines (left-hand side) and the
 * identifiers it reads (right-hand side), with the operation and the model item it came from.
 * Definitions and uses added to either side are linked back to this tuple, so a sequence can find
 * the tuple that holds them.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    public class Tuple
    {
        public Tuple(Opcode opcode, object originAstNode)
        {
            Opcode = opcode;
            OriginAstNode = originAstNode;
            LeftHandSide = new ObservableCollection<Definition>();
            RightHandSide = new ObservableCollection<Use>();
            LeftHandSide.CollectionChanged += LeftHandSide_CollectionChanged;
            RightHandSide.CollectionChanged += RightHandSide_CollectionChanged;
        }

        public Opcode Opcode { get; private set; }

        /// <summary>
        /// The model item whose behaviour this tuple describes.
        /// </summary>
        public object OriginAstNode { get; private set; }

        public ObservableCollection<Definition> LeftHandSide { get; private set; }

        public ObservableCollection<Use> RightHandSide { get; private set; }

        public override string ToString()
        {
            return string.Join(", ", LeftHandSide.Select(definition => definition.ToString())) + " = " + Opcode + "(" + string.Join(", ", RightHandSide.Select(use => use.ToString())) + ")";
        }

        private void LeftHandSide_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Definition definition in e.NewItems)
                {
                    definition.Tuple = this;
                }
            }
        }

        private void RightHandSide_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Use use in e.NewItems)
                {
                    use.Tuple = this;
                }
            }
        }
    }
}
