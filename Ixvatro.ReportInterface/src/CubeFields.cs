/*
 * Abstract, enumerable collection of cube fields bound by Initialize, with Count and lookup by
 * integer or string index.
 */
using System.Collections;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// 
    /// </summary>
    public abstract class CubeFields : IEnumerable
    {
        /// <summary>
        /// Initializes the specified cube fields.
        /// </summary>
        /// <param name="cubeFields">The cube fields.</param>
        /// <returns></returns>
        public abstract CubeFields Initialize(object cubeFields);

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <value>
        /// The  index.
        /// </value>
        public abstract CubeField this[int index]
        {
            get;
        }
	    public abstract CubeField this[string index]
        {
            get;
        }
        
        /// <summary>
        /// AddSet creates a cube field from a name and caption and returns it, so the new field can
        /// be used at once without a second lookup.
        /// </summary>
        public abstract CubeField AddSet(string name, string caption);
        public abstract int Count { get; }

        public abstract IEnumerator GetEnumerator();
    }
}
