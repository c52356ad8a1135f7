/*
 * Represents one use of an identifier in dataflow analysis, linked to the Definition it reads.
 * Setting Definition keeps the link two-way by unreferencing the old definition and referencing
 * the new one, then raises PropertyChanged. It also carries read and write barrier flags and its
 * place in a Tuple.
 */
#region Using Directives

using System.ComponentModel;

#endregion

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public class Use : INotifyPropertyChanged
    {
        private Definition _definition;

        public bool IsReadBarrier { get; set; }
        public bool IsWriteBarrier { get; set; }

        public Definition Definition
        {
            get { return _definition; }
            set
            {
                // The reference check means that assigning the same definition again does nothing:
                // it triggers no Unreference/Reference pair and no event.
                if (!ReferenceEquals(_definition, value))
                {
                    if (_definition != null)
                        _definition.Unreference(this);

                    _definition = value;

                    if (_definition != null)
                        _definition.Reference(this);

                    OnPropertyChanged("Definition");
                }
            }
        }

        public Identifier Identifier { get; set; }
        public Tuple Tuple { get; set; }
        /// <summary>
        /// This requires Definition to be set; while it is null, reading UniqueName throws
        /// NullReferenceException.
        /// </summary>
        public string UniqueName => Definition.UniqueName;

        public override string ToString()
        {
            // An unbound use falls back to its identifier's text.
            return Definition != null ? Definition.ToString() : Identifier.ToString();
        }

        public Use(Identifier identifier)
        {
            Identifier = identifier;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
