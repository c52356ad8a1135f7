/*
 * Observable list of model items (or plain values) that knows where it sits in the model: the item
 * that owns it, the name of the owner's property that holds it, and the XML element it is emitted
 * to. Every change is raised as CollectionChanged and then handed to the notification target under
 * the property name, so the owner can bind new items and pass the change up the tree. Clearing
 * raises a Reset that still lists the removed items. Items can also be looked up by their Name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Utility.Collections
{
    /// <summary>
    /// Observable collection bound to its owning item, property and XML element.
    /// </summary>
    /// <typeparam name="T">Type of the items</typeparam>
    public class VulcanCollection<T> : ObservableCollection<T>, IXObjectMappingProvider
    {
        /// <summary>
        /// Creates an empty collection bound to no XML element yet.
        /// </summary>
        public VulcanCollection()
        {
            BoundXObject = new XObjectMapping(null);
        }

        /// <summary>
        /// The item that owns this collection.
        /// </summary>
        public IXObjectMappingProvider ParentItem { get; set; }

        /// <summary>
        /// Name of the owner's property that holds this collection.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Receives every change of this collection under PropertyName.
        /// </summary>
        public IPropertyChangeNotificationTarget PropertyChangeNotificationTarget { get; set; }

        /// <summary>
        /// The XML element that wraps the emitted items, or a mapping to nothing.
        /// </summary>
        public XObjectMapping BoundXObject { get; set; }

        /// <summary>
        /// The first item whose Name property, or else whose own value, equals the given text;
        /// default when there is none.
        /// </summary>
        public T this[string propertyValue]
        {
            get { return this.FirstOrDefault(item => Matches(item, propertyValue)); }
        }

        /// <summary>
        /// True when an item equals the value or has a Name equal to it.
        /// </summary>
        public bool HasItem(object propertyValue)
        {
            return this.Any(item => Matches(item, propertyValue));
        }

        /// <summary>
        /// Adds the items one by one, each raising its own change.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
            {
                Add(item);
            }
        }

        /// <summary>
        /// Raises the change, then hands it to the notification target.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, PropertyName, e);
            }
        }

        /// <summary>
        /// Empties the collection with one Reset change that keeps the removed items.
        /// </summary>
        protected override void ClearItems()
        {
            CheckReentrancy();
            var clearedItems = this.ToList();
            Items.Clear();
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new ClearedCollectionChangedEventArgs(clearedItems));
        }

        /// <summary>
        /// Compares an item with a looked-up value, by its Name property when it has one.
        /// </summary>
        private static bool Matches(T item, object propertyValue)
        {
            if (item == null)
            {
                return propertyValue == null;
            }

            if (Equals(item, propertyValue))
            {
                return true;
            }

            PropertyInfo nameProperty = item.GetType().GetProperty("Name", typeof(string));
            return nameProperty != null && Equals(nameProperty.GetValue(item, null), propertyValue);
        }
    }
}
