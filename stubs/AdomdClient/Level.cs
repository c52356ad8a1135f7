/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a level of a hierarchy, built
 * from the cube file, with its members and the two level properties the add-in reads.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A level of a hierarchy.
    /// </summary>
    public sealed class Level
    {
        /// <summary>
        /// Creates an empty level; the hierarchy adds its members.
        /// </summary>
        internal Level(Hierarchy hierarchy, string name, string caption, int number, LevelTypeEnum levelType, string attributeName, bool visible)
        {
            ParentHierarchy = hierarchy;
            Name = name;
            UniqueName = hierarchy.UniqueName + "." + CubeXml.Bracket(name);
            Caption = caption;
            LevelNumber = number;
            LevelType = levelType;
            Visible = visible;
            Members = new List<Member>();

            // The attribute and its SQL column are those of the dimension's attribute the level is
            // built on; the All level has none.
            string sqlColumn = attributeName == null ? null :
                "NAME( " + CubeXml.Bracket("$" + hierarchy.ParentDimension.Name) + "." + CubeXml.Bracket(attributeName) + " )";
            Properties = new PropertyCollection(new[]
            {
                new Property("LEVEL_ATTRIBUTE_HIERARCHY_NAME", attributeName),
                new Property("LEVEL_NAME_SQL_COLUMN_NAME", sqlColumn)
            });
        }

        /// <summary>
        /// The level's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The level's unique name.
        /// </summary>
        public string UniqueName { get; private set; }

        /// <summary>
        /// The level's caption.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// The distance from the top of the hierarchy, 0 for the top level.
        /// </summary>
        public int LevelNumber { get; private set; }

        /// <summary>
        /// The level's type.
        /// </summary>
        public LevelTypeEnum LevelType { get; private set; }

        /// <summary>
        /// The number of members on the level.
        /// </summary>
        public long MemberCount
        {
            get { return Members.Count; }
        }

        /// <summary>
        /// The level's properties, by name.
        /// </summary>
        public PropertyCollection Properties { get; private set; }

        /// <summary>
        /// The hierarchy holding the level.
        /// </summary>
        internal Hierarchy ParentHierarchy { get; private set; }

        /// <summary>
        /// Whether the level is visible.
        /// </summary>
        internal bool Visible { get; private set; }

        /// <summary>
        /// The level's members, in file order.
        /// </summary>
        internal List<Member> Members { get; private set; }

        /// <summary>
        /// Returns up to count members of the level, starting at the zero-based start.
        /// </summary>
        public MemberCollection GetMembers(long start, long count)
        {
            if (start < 0 || count < 0)
            {
                throw new ArgumentOutOfRangeException(start < 0 ? "start" : "count");
            }

            return new MemberCollection(Members.Skip((int)Math.Min(start, int.MaxValue)).Take((int)Math.Min(count, int.MaxValue)).ToList());
        }
    }
}
