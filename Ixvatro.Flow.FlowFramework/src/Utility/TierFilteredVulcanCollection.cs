/*
 * Wraps a project item collection so that enumeration yields only items whose file belongs to a
 * tier below the Tier property. Count, lookup, index and binding members pass straight to the
 * wrapped collection without that filter. The filter is rebuilt on every enumeration, so setting
 * Tier between loops changes what the next loop sees.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Xml;

namespace Ixvatro.Flow.FlowFramework.Utility
{
    public class TierFilteredVulcanCollection<T> : IEnumerable<T> where T : IFrameworkItem
    {
        //----------------------------------------------------------------------------
        private readonly VulcanCollection<T> _vulcanCollection;
        /// <summary>
        /// Exclusive upper bound: with Tier set to 2, items from tiers 0 and 1 are yielded and tier
        /// 2 items are not; left at its default of 0, only negative tiers pass.
        /// </summary>
        public int Tier { get; set; }
        //----------------------------------------------------------------------------
        public TierFilteredVulcanCollection(VulcanCollection<T> vulcanCollection)
        {
            _vulcanCollection = vulcanCollection;
        }
        //----------------------------------------------------------------------------
        public IEnumerator<T> GetEnumerator()
        {
            // Items with no file are always skipped; the query is deferred, so Tier is read as
            // each item is examined, not when this method is called.
            var collection = _vulcanCollection.Where(item => item.BimlFile != null && item.BimlFile.Tier < this.Tier);

            return collection.GetEnumerator();
        }
        //----------------------------------------------------------------------------
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        //----------------------------------------------------------------------------
        public int IndexOf(T item)
        {
            // Positions come from the full collection, so they match the indexers rather than the
            // order of enumeration.
            return _vulcanCollection.IndexOf(item);
        }
        //----------------------------------------------------------------------------
        public bool Contains(T item)
        {
            return _vulcanCollection.Contains(item);
        }
        //----------------------------------------------------------------------------
        public int Count { get { return _vulcanCollection.Count; } }
        //----------------------------------------------------------------------------
        public T this[int index]
        {
            get { return _vulcanCollection[index]; }
            set { _vulcanCollection[index] = value; }
        }
        //----------------------------------------------------------------------------
        public T this[string propertyValue]
        {
            get { return _vulcanCollection[propertyValue]; }
        }
        //----------------------------------------------------------------------------
        public bool HasItem(object propertyValue)
        {
            return _vulcanCollection.HasItem(propertyValue);
        }
        //----------------------------------------------------------------------------
        public XObjectMapping BoundXObject
        {
            get { return _vulcanCollection.BoundXObject; }
        }
        //----------------------------------------------------------------------------
    }
}
