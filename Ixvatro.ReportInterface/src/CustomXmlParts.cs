/*
 * Abstract collection of custom XML parts: Add creates a part from an XML string, and parts are
 * found by id or by string or integer index. SelectByNamespace returns a filtered collection of
 * the same type.
 */
namespace Ixvatro.ReportInterface
{
	/// <summary>
	/// Implements the custom xml parts collection.
	/// </summary>

	public abstract class CustomXmlParts
	{
		#region Public Methods

		public abstract CustomXmlPart Add(string xml);

		public abstract CustomXmlPart SelectById(string id);

		public abstract CustomXmlParts SelectByNamespace(string namespaceUri);

		#endregion

		#region Properties

		public abstract CustomXmlPart this[string index]
		{ get; }

		public abstract CustomXmlPart this[int index]
		{ get; }

		#endregion

		#region Management Properties

		public abstract int Count
		{ get; }

		#endregion
	}
}
