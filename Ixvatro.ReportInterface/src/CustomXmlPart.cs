namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// Implements the custom xml part
	/// </summary>

	public abstract class CustomXmlPart
	{
		/// <summary>
		/// Gets a type that represents the document element of the SmartDocument.
		/// </summary>
		/// <value></value>
		public abstract CustomXmlNode DocumentElement
		{ get; }
	}
}
