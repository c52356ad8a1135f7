/*
 * Stands for the pivot table's values field (the Sigma, or "Values", field that holds the
 * measures) among the dimension items of a layout region. It is an attribute item with no members
 * of its own: it is built with just a name under a cube, and the layout regions test for it to
 * place, move or drop the values field.
 */
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Vivid.Model
{
	/// <summary>
	/// The values field of a pivot table, shown as a dimension item in the row or column region.
	/// </summary>
	[AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
	public class SigmaCache : AttributeCache
	{
		public SigmaCache(IFrameworkItem parentItem)
			: base(parentItem)
		{
		}

		public SigmaCache()
		{
		}

		/// <summary>
		/// Builds the values item under the given cube; the name is also its caption and its
		/// non-unique name, e.g. "Values".
		/// </summary>
		/// <param name="name">The name of the values field.</param>
		/// <param name="cube">The cube the pivot table shows.</param>
		public SigmaCache(string name, CubeCache cube)
			: this((IFrameworkItem)cube)
		{
			Name = name;
			Caption = name;
			NonUniqueName = name;
		}

		/// <summary>
		/// Gets the XName of the current node for serialization purposes.
		/// </summary>
		public override XName GetXObjectName()
		{
			return XName.Get("SigmaCache", @"http://schemas.ixvatro.com/VividCubeModel.xsd");
		}

		/// <summary>
		/// An empty shell that keeps the bound property name, so it is emitted as a SigmaCache too.
		/// </summary>
		public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
		{
			return new SigmaCache(parentItem) { BoundXObject = { PropertyName = this.BoundXObject.PropertyName } };
		}
	}
}
