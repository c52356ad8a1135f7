/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a dimension of a cube, built
 * from the cube file, or the [Measures] dimension that holds the cube's measures.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A dimension of a cube.
    /// </summary>
    public sealed class Dimension
    {
        /// <summary>
        /// Builds a dimension and its hierarchies from its element.
        /// </summary>
        internal Dimension(XElement element)
        {
            Name = CubeXml.Attr(element, "name", null);
            UniqueName = CubeXml.Bracket(Name);
            Caption = CubeXml.Attr(element, "caption", Name);
            Description = CubeXml.Attr(element, "description", string.Empty);
            DimensionType = (DimensionTypeEnum)Enum.Parse(typeof(DimensionTypeEnum), CubeXml.Attr(element, "type", "Other"), true);
            WriteEnabled = CubeXml.Bool(element, "writeEnabled", false);
            Visible = CubeXml.Bool(element, "visible", true);
            Hierarchies = new HierarchyCollection(element.Elements("hierarchy").Select(hierarchy => new Hierarchy(this, hierarchy)).ToList());
        }

        /// <summary>
        /// Builds the [Measures] dimension.
        /// </summary>
        internal Dimension(IList<Measure> measures)
        {
            Name = "Measures";
            UniqueName = "[Measures]";
            Caption = Name;
            Description = string.Empty;
            DimensionType = DimensionTypeEnum.Measure;
            Visible = true;
            Hierarchies = new HierarchyCollection(new[] { new Hierarchy(this, measures) });
        }

        /// <summary>
        /// The dimension's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The dimension's unique name.
        /// </summary>
        public string UniqueName { get; private set; }

        /// <summary>
        /// The dimension's caption.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// The dimension's description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// The dimension's type.
        /// </summary>
        public DimensionTypeEnum DimensionType { get; private set; }

        /// <summary>
        /// Whether the dimension can be written back to.
        /// </summary>
        public bool WriteEnabled { get; private set; }

        /// <summary>
        /// Every hierarchy of the dimension: user, parent-child and attribute hierarchies.
        /// </summary>
        public HierarchyCollection Hierarchies { get; private set; }

        /// <summary>
        /// The attribute hierarchies of the dimension.
        /// </summary>
        public HierarchyCollection AttributeHierarchies
        {
            get { return new HierarchyCollection(Hierarchies.Where(hierarchy => hierarchy.HierarchyOrigin == HierarchyOrigin.AttributeHierarchy).ToList()); }
        }

        /// <summary>
        /// Whether the dimension is visible.
        /// </summary>
        internal bool Visible { get; private set; }
    }
}
