/*
 * A plain data item for binding to lists. It pairs a display name with a Construct, its own
 * MdxType and a preceding MdxType.
 */
namespace Ixvatro.Vivid.MdxLanguage
{
    /// <summary>
    /// An easy item to bind to various controls that need descriptions, a value, and
    /// an icon representing the MdxType of the item.
    /// </summary>
    internal class MdxLanguageStructureItem
    {
        public string Name { get; set; }
        public Construct Construct { get; set; }
        public MdxType ResultType { get; set; }
        public MdxType PreceedingType { get; set; }


        /// <summary>
        /// The shorter constructor sets PreceedingType to MdxType.Empty.
        /// </summary>
        internal MdxLanguageStructureItem(string name, Construct construct, MdxType resultType)
            : this(name, construct, resultType, MdxType.Empty)
        {
        }

        internal MdxLanguageStructureItem(string name, Construct construct, MdxType resultType, MdxType preceedingType)
        {
            Name = name;
            Construct = construct;
            ResultType = resultType;
            PreceedingType = preceedingType;
        }
    }
}
