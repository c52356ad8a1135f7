/*
 * Records that one item refers to another through a named property, so the referenced item can
 * list its referrers, and a reference can be pointed at a replacement. Two records are equal when
 * they name the same referring item, property and referenced item.
 */
using System.Collections;
using System.Reflection;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Engine.Binding
{
    public class FrameworkItemReference
    {
        public FrameworkItemReference(IFrameworkItem referencingItem, string propertyName, IReferenceableItem referencedItem)
        {
            ReferencingItem = referencingItem;
            PropertyName = propertyName;
            ReferencedItem = referencedItem;
        }

        /// <summary>
        /// The item whose property holds the reference.
        /// </summary>
        public IFrameworkItem ReferencingItem { get; private set; }

        public string PropertyName { get; private set; }

        public IReferenceableItem ReferencedItem { get; private set; }

        private PropertyInfo Property
        {
            get { return ReferencingItem.GetType().GetProperty(PropertyName); }
        }

        /// <summary>
        /// True when the referring property holds a list of references rather than one.
        /// </summary>
        public bool IsCollection
        {
            get { return typeof(IList).IsAssignableFrom(Property.PropertyType); }
        }

        /// <summary>
        /// Position of the referenced item in the referring list, read now; -1 for a single
        /// reference or an item no longer in the list.
        /// </summary>
        public int CollectionIndex
        {
            get
            {
                var list = IsCollection ? Property.GetValue(ReferencingItem, null) as IList : null;
                return list == null ? -1 : list.IndexOf(ReferencedItem);
            }
        }

        /// <summary>
        /// Makes the referring property point at newItem instead; the property's setter (or the
        /// list's change handling) moves the reference record itself.
        /// </summary>
        public void RedirectReference(IReferenceableItem newItem)
        {
            if (IsCollection)
            {
                int index = CollectionIndex;
                if (index >= 0)
                {
                    ((IList)Property.GetValue(ReferencingItem, null))[index] = newItem;
                }
            }
            else
            {
                Property.SetValue(ReferencingItem, newItem, null);
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as FrameworkItemReference;
            return other != null && ReferenceEquals(ReferencingItem, other.ReferencingItem) && PropertyName == other.PropertyName && ReferenceEquals(ReferencedItem, other.ReferencedItem);
        }

        public override int GetHashCode()
        {
            return (ReferencingItem == null ? 0 : ReferencingItem.GetHashCode()) ^ (PropertyName ?? string.Empty).GetHashCode() ^ (ReferencedItem == null ? 0 : ReferencedItem.GetHashCode());
        }
    }
}
