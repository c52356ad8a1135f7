/*
 * Receiver of the change notices of a child: the owner of a collection property or of a child
 * item is told about single-valued and collection changes so it can pass them up the tree.
 */
using System.Collections.Specialized;
using System.ComponentModel;

namespace Ixvatro.Utility.ComponentModel
{
    /// <summary>
    /// Takes change notices from the collections and items it owns.
    /// </summary>
    public interface IPropertyChangeNotificationTarget
    {
        /// <summary>
        /// Called when a single-valued property of sender changed.
        /// </summary>
        void NotifySingletonPropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// Called when the collection held in the named property changed.
        /// </summary>
        void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e);
    }
}
