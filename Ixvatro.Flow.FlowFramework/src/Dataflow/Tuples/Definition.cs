/*
 * Represents one data-flow definition of an identifier. Each is numbered in creation order to form
 * an SSA-style unique name, and it keeps the set of uses that refer to it.
 */
#region Namespaces

using System;
using System.Globalization;
using System.Linq;

using Ixvatro.Utility.Collections;


#endregion

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public class Definition
    {
        //---------------------------------------------
        // Members
        //---------------------------------------------
        private static int _indexFactory;

        //---------------------------------------------
        // Properties
        //---------------------------------------------
        private static int IndexFactory { get { return _indexFactory++; } }

        public int Index { get; private set; }
        public Guid Guid { get; private set; }

        /// <summary>
        /// Plain settable flags; nothing in this class reads them.
        /// </summary>
        public Boolean IsExternal { get; set; }
        public Boolean IsReadBarrier { get; set; }
        public Boolean IsWriteBarrier { get; set; }

        public Tuple Tuple { get; set; }
        public Identifier Identifier { get; set; }

        public ObservableHashSet<DefinitionReference> DefinitionReferences { get; private set; }

        //---------------------------------------------
        // Code
        //---------------------------------------------
        /// <summary>
        /// Constructor. Initialized and array to hold the references along with a new SSA index and a Guid for none numerical lookup.
        /// </summary>
        /// <param name="identifier"></param>
        public Definition(Identifier identifier)
        {
            // Starts with no references; the Guid gives a key independent of the index.
            DefinitionReferences = new ObservableHashSet<DefinitionReference>();
            Guid = Guid.NewGuid();
            // IndexFactory reads a static counter shared by every Definition and post-increments
            // it, so the first Definition created gets 0, the next 1, and so on; nothing shown
            // resets it.
            Index = IndexFactory;
            this.Identifier = identifier;
        }

        /// <summary>
        /// Create a name from the identifier with an index to provide unique identifier for data flow analysis.
        /// </summary>
        public string UniqueName { get { return string.Format(CultureInfo.InvariantCulture, "___ssa_{0}_{1}", this.Identifier.Name, this.Index); } }
        /// <summary>
        /// Returns UniqueName; for an identifier named x with index 3 that is ___ssa_x_3.
        /// </summary>
        public override string ToString() { return UniqueName; }

        /// <summary>
        /// Binds a definition to a use via the DefinitionReferences set
        /// </summary>
        /// <param name="use"></param>
        public bool Reference(Use use)
        {
            // Wraps the use and this definition in a new DefinitionReference and returns whatever
            // the set's Add reports.
            return DefinitionReferences.Add(new DefinitionReference(use, this));
        }

        /// <summary>
        /// Find and remove the use instance that this definition referenced.
        /// </summary>
        /// <param name="use"></param>
        public Boolean Unreference(Use use)
        {
            // A null use returns false without touching the set; otherwise removal relies on the
            // new DefinitionReference being equal to the stored one.
            return use != null && DefinitionReferences.Remove(new DefinitionReference(use, this));
        }
    }
}
