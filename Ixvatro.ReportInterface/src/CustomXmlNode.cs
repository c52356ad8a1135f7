namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// Implements the custom xml node
	/// </summary>

	public abstract class CustomXmlNode
	{
		/// <summary>
		/// Gets a string that represents the text content of the XML node.
		/// </summary>
		/// <value>
		/// A string of type xsd:normalizedString that represents the text content of the XML node.
		/// </value>
		public abstract string Text
		{ get; }

		/// <summary>
		/// Gets a CustomXMLNodes object that represents the child nodes in an XML document or node in an Office Open XML file format.
		/// </summary>
		/// <value></value>
		public abstract CustomXmlNodes ChildNodes
		{ get; }
	}
}
