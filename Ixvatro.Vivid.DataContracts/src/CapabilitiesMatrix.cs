/*
 * Collects the denied CapabilitiesAsset entries. The list starts empty and only the class itself
 * can replace it, so callers add to it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixvatro.Vivid.DataContracts
{
    [DataContract]
    public class CapabilitiesMatrix
    {
        [DataMember]
        public IList<CapabilitiesAsset> DeniedAssets { get; private set; }
        public CapabilitiesMatrix()
        {
            DeniedAssets = new List<CapabilitiesAsset>();
        }

    }
}
