/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a hierarchy of a dimension,
 * built from the cube file with its levels and members. A hierarchy starts with the (All) level
 * and its All member, like the server's; the [Measures] hierarchy has one level of measures.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// A hierarchy of a dimension.
    /// </summary>
    public sealed class Hierarchy
    {
        /// <summary>
        /// Builds a hierarchy from its element: with level elements a user hierarchy, without them
        /// an attribute hierarchy whose one level bears its name.
        /// </summary>
        internal Hierarchy(Dimension dimension, XElement element)
        {
            ParentDimension = dimension;
            Name = CubeXml.Attr(element, "name", null);
            UniqueName = dimension.UniqueName + "." + CubeXml.Bracket(Name);
            Caption = CubeXml.Attr(element, "caption", Name);
            DisplayFolder = CubeXml.Attr(element, "folder", string.Empty);
            Description = CubeXml.Attr(element, "description", string.Empty);
            Visible = CubeXml.Bool(element, "visible", true);

            List<XElement> levelElements = element.Elements("level").ToList();
            switch (CubeXml.Attr(element, "origin", levelElements.Count > 0 ? "user" : "attribute").ToLowerInvariant())
            {
                case "user":
                    HierarchyOrigin = HierarchyOrigin.UserHierarchy;
                    break;
                case "parentchild":
                    HierarchyOrigin = HierarchyOrigin.ParentChildHierarchy;
                    break;
                default:
                    HierarchyOrigin = HierarchyOrigin.AttributeHierarchy;
                    break;
            }

            var levels = new List<Level> { new Level(this, "(All)", "(All)", 0, LevelTypeEnum.All, null, true) };
            if (levelElements.Count == 0)
            {
                levels.Add(new Level(this, Name, Caption, 1, LevelTypeEnum.Regular, Name, true));
            }

            foreach (XElement levelElement in levelElements)
            {
                string levelName = CubeXml.Attr(levelElement, "name", null);
                levels.Add(new Level(this, levelName, CubeXml.Attr(levelElement, "caption", levelName), levels.Count,
                    (LevelTypeEnum)Enum.Parse(typeof(LevelTypeEnum), CubeXml.Attr(levelElement, "type", "Regular"), true),
                    CubeXml.Attr(levelElement, "attribute", levelName), CubeXml.Bool(levelElement, "visible", true)));
            }

            Levels = new LevelCollection(levels);
            AllMember = new Member("All", UniqueName + ".[All]", CubeXml.Attr(element, "all", "All"), levels[0], null);
            levels[0].Members.Add(AllMember);
            AddMembers(element, AllMember, 1);
            DefaultMember = CubeXml.Attr(element, "default", AllMember.UniqueName);
        }

        /// <summary>
        /// Builds the [Measures] hierarchy, whose one level holds the measures as members.
        /// </summary>
        internal Hierarchy(Dimension measuresDimension, IList<Measure> measures)
        {
            ParentDimension = measuresDimension;
            Name = "Measures";
            UniqueName = "[Measures]";
            Caption = Name;
            DisplayFolder = string.Empty;
            Description = string.Empty;
            Visible = true;
            HierarchyOrigin = HierarchyOrigin.AttributeHierarchy;

            var level = new Level(this, "MeasuresLevel", "MeasuresLevel", 0, LevelTypeEnum.Regular, null, true);
            foreach (Measure measure in measures)
            {
                level.Members.Add(new Member(measure.Name, measure.UniqueName, measure.Caption, level, null));
            }

            Levels = new LevelCollection(new[] { level });
            DefaultMember = level.Members.Count > 0 ? level.Members[0].UniqueName : null;
        }

        /// <summary>
        /// The hierarchy's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The hierarchy's unique name.
        /// </summary>
        public string UniqueName { get; private set; }

        /// <summary>
        /// The hierarchy's caption.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// The display folder, empty when there is none.
        /// </summary>
        public string DisplayFolder { get; private set; }

        /// <summary>
        /// The hierarchy's description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// The unique name of the default member.
        /// </summary>
        public string DefaultMember { get; private set; }

        /// <summary>
        /// Whether the hierarchy is a user, attribute or parent-child hierarchy.
        /// </summary>
        public HierarchyOrigin HierarchyOrigin { get; private set; }

        /// <summary>
        /// The levels, from the top.
        /// </summary>
        public LevelCollection Levels { get; private set; }

        /// <summary>
        /// The dimension holding the hierarchy.
        /// </summary>
        internal Dimension ParentDimension { get; private set; }


        /// <summary>
        /// Whether the hierarchy is visible.
        /// </summary>
        internal bool Visible { get; private set; }

        /// <summary>
        /// The All member; null for [Measures].
        /// </summary>
        internal Member AllMember { get; private set; }

        /// <summary>
        /// Every member of every level, from the top.
        /// </summary>
        internal IEnumerable<Member> AllMembers
        {
            get { return Levels.SelectMany(level => level.Members); }
        }

        /// <summary>
        /// Adds the member elements under an element as children of the given member, on the
        /// level of the given depth, and their own member elements one level down.
        /// </summary>
        private void AddMembers(XElement element, Member parent, int depth)
        {
            foreach (XElement memberElement in element.Elements("member"))
            {
                if (depth >= Levels.Count)
                {
                    throw new FormatException("The members of " + UniqueName + " nest deeper than its levels.");
                }

                Level level = Levels[depth];
                string name = CubeXml.Attr(memberElement, "name", null);
                string key = CubeXml.Bracket(CubeXml.Attr(memberElement, "key", name));
                string uniqueName = (HierarchyOrigin == HierarchyOrigin.AttributeHierarchy ? UniqueName : level.UniqueName) + ".&" + key;
                var member = new Member(name, uniqueName, CubeXml.Attr(memberElement, "caption", name), level, parent);
                level.Members.Add(member);
                AddMembers(memberElement, member, depth + 1);
            }
        }
    }
}
