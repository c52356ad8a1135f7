/*
 * Arguments of a single-valued property change that carry the value before and after the change
 * as well as the property name, so listeners such as the undo engine can replay or reverse it.
 */
using System.ComponentModel;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// Property change arguments with the old and new value of the property.
    /// </summary>
    public class VulcanPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// Creates the arguments for one change of the named property.
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        /// <param name="oldValue">Value before the change</param>
        /// <param name="newValue">Value after the change</param>
        public VulcanPropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Value of the property before the change.
        /// </summary>
        public object OldValue { get; private set; }

        /// <summary>
        /// Value of the property after the change.
        /// </summary>
        public object NewValue { get; private set; }
    }
}
