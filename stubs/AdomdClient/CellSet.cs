/*
 * Stand-in for ADOMD.NET (Microsoft.AnalysisServices.AdomdClient): the multidimensional answer to
 * a command, built from the axes and cells that the cube file lists for its statement. Members
 * on the axes are looked up in the cube by unique name; a member that drills into the member of
 * the next position is marked DrilledDown.
 */
namespace Microsoft.AnalysisServices.AdomdClient
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The axes and cells answering a statement.
    /// </summary>
    public sealed class CellSet
    {
        /// <summary>
        /// Builds the cell set of a statement element, finding its members through the lookup.
        /// </summary>
        internal CellSet(XElement statement, Func<string, Member> findMember)
        {
            var axes = new List<Axis>();
            foreach (XElement axis in statement.Elements("axis"))
            {
                List<List<Member>> tuples = axis.Elements("p")
                    .Select(position => position.Elements("m").Select(member => findMember(member.Value.Trim()) ?? Unknown(member.Value.Trim())).ToList())
                    .ToList();
                var positions = new List<Position>();
                for (int ordinal = 0; ordinal < tuples.Count; ordinal++)
                {
                    List<Member> next = ordinal + 1 < tuples.Count ? tuples[ordinal + 1] : null;
                    positions.Add(new Position(ordinal, new MemberCollection(tuples[ordinal].Select((member, index) =>
                        member.OnAxis(next != null && index < next.Count && next[index].Parent != null && next[index].Parent.UniqueName == member.UniqueName)).ToList())));
                }

                axes.Add(new Axis("Axis" + axes.Count.ToString(CultureInfo.InvariantCulture), new PositionCollection(positions)));
            }

            Axes = new AxisCollection(axes);
            Cells = statement.Elements("cell").Select(cell => new Cell(CellValue(cell.Value))).ToList();
        }

        /// <summary>
        /// The axes, Axis0 first.
        /// </summary>
        public AxisCollection Axes { get; private set; }

        /// <summary>
        /// The cell at the given position of axis 0 and of axis 1.
        /// </summary>
        public Cell this[int index1, int index2]
        {
            get { return Cells[index1 + (index2 * Axes[0].Positions.Count)]; }
        }

        /// <summary>
        /// The cells in ordinal order.
        /// </summary>
        internal List<Cell> Cells { get; private set; }

        /// <summary>
        /// Reads a cell's text: empty gives null, a number a double, anything else the text.
        /// </summary>
        private static object CellValue(string text)
        {
            double number;
            if (text.Length == 0)
            {
                return null;
            }

            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : text;
        }

        /// <summary>
        /// Makes a member for a unique name that the cube does not hold, named by its last part.
        /// </summary>
        private static Member Unknown(string uniqueName)
        {
            int start = uniqueName.LastIndexOf('[');
            string name = start < 0 ? uniqueName : uniqueName.Substring(start + 1).TrimEnd(']');
            return new Member(name, uniqueName, name, null, null);
        }
    }
}
