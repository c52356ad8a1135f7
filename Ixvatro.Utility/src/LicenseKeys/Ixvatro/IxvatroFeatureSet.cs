/*
 * What a product requires of a licence key: the editions it must cover and, where given, the
 * features, components and versions. A null list asks nothing of that kind.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixvatro.Utility.LicenseKeys.Ixvatro
{
    /// <summary>
    /// The editions and features a licence must cover.
    /// </summary>
    public class IxvatroFeatureSet
    {
        /// <summary>
        /// Creates the requirement; any argument may be null.
        /// </summary>
        public IxvatroFeatureSet(IEnumerable<IxvatroEdition> editions, IEnumerable<string> features, IEnumerable<string> components, IEnumerable<string> versions)
        {
            Editions = (editions ?? Enumerable.Empty<IxvatroEdition>()).ToList().AsReadOnly();
            Features = (features ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
            Components = (components ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
            Versions = (versions ?? Enumerable.Empty<string>()).ToList().AsReadOnly();
        }

        /// <summary>
        /// Editions that must be covered.
        /// </summary>
        public IList<IxvatroEdition> Editions { get; private set; }

        /// <summary>
        /// Features that must be covered.
        /// </summary>
        public IList<string> Features { get; private set; }

        /// <summary>
        /// Components that must be covered.
        /// </summary>
        public IList<string> Components { get; private set; }

        /// <summary>
        /// Versions that must be covered.
        /// </summary>
        public IList<string> Versions { get; private set; }
    }
}
