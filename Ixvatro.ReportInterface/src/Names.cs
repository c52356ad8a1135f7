using System.Collections;

namespace Ixvatro.ReportInterface
{
	/// <summary>
    /// Implements the collection of names.
    /// </summary>
    public abstract class Names : IEnumerable
    {
        #region Initialization

        /// <summary>
        /// Initializes the specified band using a native object.
        /// </summary>
        /// <param name="names">The native object.</param>
        /// <returns></returns>
        public abstract Names Initialize(object names);

        #endregion

        #region Public properties

        /// <summary>
        /// Gets an enumerator that can iterate through the names.
        /// </summary>
        /// <returns>An enumerator that iterates through a collection.
        /// </returns>
        public abstract IEnumerator GetEnumerator();

        #endregion
    }
}
