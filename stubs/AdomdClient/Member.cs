/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): a member of a hierarchy, or a
 * measure as a member of [Measures], built from the cube file. A member on a cell set's axis is a
 * copy that also knows whether the next position drills into it.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System.Collections.Generic;

    /// <summary>
    /// A member of a hierarchy.
    /// </summary>
    public sealed class Member
    {
        /// <summary>
        /// Creates a member; its parent, if any, counts it as a child.
        /// </summary>
        internal Member(string name, string uniqueName, string caption, Level level, Member parent)
        {
            Name = name;
            UniqueName = uniqueName;
            Caption = caption;
            ParentLevel = level;
            Parent = parent;
            Children = new List<Member>();
            if (parent != null)
            {
                parent.Children.Add(this);
            }
        }

        /// <summary>
        /// The member's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The member's unique name.
        /// </summary>
        public string UniqueName { get; private set; }

        /// <summary>
        /// The member's caption.
        /// </summary>
        public string Caption { get; private set; }

        /// <summary>
        /// The number of the member's level, 0 at the top.
        /// </summary>
        public int LevelDepth
        {
            get { return ParentLevel == null ? 0 : ParentLevel.LevelNumber; }
        }

        /// <summary>
        /// The number of the member's children.
        /// </summary>
        public long ChildCount
        {
            get { return Children.Count; }
        }

        /// <summary>
        /// On a cell set's axis, whether the next position holds a child of this member.
        /// </summary>
        public bool DrilledDown { get; private set; }

        /// <summary>
        /// The member's parent, or null at the top.
        /// </summary>
        public Member Parent { get; private set; }

        /// <summary>
        /// The member's level; null for a name that the cube file does not hold.
        /// </summary>
        internal Level ParentLevel { get; private set; }

        /// <summary>
        /// The member's children, in file order.
        /// </summary>
        internal List<Member> Children { get; private set; }

        /// <summary>
        /// Returns a copy for a cell set's axis with the given drilled-down state.
        /// </summary>
        internal Member OnAxis(bool drilledDown)
        {
            Member copy = (Member)MemberwiseClone();
            copy.DrilledDown = drilledDown;
            return copy;
        }
    }
}
