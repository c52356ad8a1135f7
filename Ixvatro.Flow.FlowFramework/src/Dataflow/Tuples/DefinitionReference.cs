/*
 * Pairs one use node with the definition node it resolves to. Equality and hashing are based on
 * the identity of both nodes. Replacing the definition raises PropertyChanged, so that bound views
 * can follow rebinding.
 */
using System.ComponentModel;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    /// <summary>
    /// A reference between a definition and a use. 
    /// This tuple links a definition of some reference to a usage of a reference elsewhere within a program.
    /// </summary>
    public class DefinitionReference : INotifyPropertyChanged
    {
        /// <summary>
        /// The abstract syntax tree node that acts as a usage of a reference.
        /// </summary>
        public Use Use { get; private set; }

        /// <summary>
        /// Backing field, so that the setter can compare the new value with the old one before
        /// raising the change event.
        /// </summary>
        private Definition _definition;

        /// <summary>
        /// The abstract syntax tree node that acts as a definition of a reference.
        /// </summary>
        public Definition Definition
        {
            get { return _definition; }
            private set
            {
                // The check is by identity, so assigning the same definition object again raises
                // no event.
                if (!ReferenceEquals(_definition, value))
                {
                    _definition = value;
                    OnPropertyChanged("Definition");
                }
            }
        }

        /// <summary>
        /// Create a new instance of a DefinitionReference tuple with a valid use and definition.
        /// </summary>
        /// <param name="use">A valid use abstract syntax node that references a definition through some reference</param>
        /// <param name="definition">A valid definition abstract syntax node that acts as the source of </param>
        public DefinitionReference(Use use, Definition definition)
        {
            Use = use;
            // Goes through the setter, but no handler can be attached yet during construction, so
            // no event is seen.
            Definition = definition;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DefinitionReference;

            // The cast returns null for null input and for other types, which returns false before
            // the typed overload is called.
            return other != null && Equals(other);
        }


        /// <summary>
        /// Expects a non-null argument; the object overload filters out null before calling this
        /// one.
        /// </summary>
        public bool Equals(DefinitionReference reference)
        {
            // Identity, not value equality: two distinct nodes with equal content count as
            // different uses.
            var isSameUse = ReferenceEquals(Use, reference.Use);
            var isSameDefinition = ReferenceEquals(Definition,
                                                   reference.Definition);

            return isSameUse && isSameDefinition;
        }

        public override int GetHashCode()
        {
            var useHash = Use.GetHashCode();
            var defHash = Definition.GetHashCode();

            // Equal pairs share the same two objects, so their sums match. The sum is symmetric,
            // so a pair whose use and definition hashes are swapped gets the same value. Overflow
            // wraps in the default unchecked context.
            return useHash + defHash;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local, so that a handler removed between the null check and
            // the call cannot leave a null invocation.
            var handlers = PropertyChanged;

            if (handlers != null)
                handlers(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
