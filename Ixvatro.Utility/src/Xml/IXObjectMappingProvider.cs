/*
 * Anything that is bound to an XML object of a markup file: model items and their collections.
 */
namespace Ixvatro.Utility.Xml
{
    /// <summary>
    /// Exposes the XML binding of an item or collection.
    /// </summary>
    public interface IXObjectMappingProvider
    {
        /// <summary>
        /// The XML object bound to this item, with its parent property name.
        /// </summary>
        XObjectMapping BoundXObject { get; set; }
    }
}
