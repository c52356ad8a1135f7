/*
 * Stand-in for Excel interop: a calculated member or set of an in-memory pivot table, holding its
 * MDX formula as text.
 */
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// A calculated member or set.
    /// </summary>
    public class ExcelCalculatedMember : CalculatedMember
    {
        private readonly ExcelCalculatedMembers _owner;

        public ExcelCalculatedMember(ExcelCalculatedMembers owner, string name, string formula, XlCalculatedMemberType type, int solveOrder, ExcelCubeField cubeField)
        {
            _owner = owner;
            Name = name;
            Formula = formula;
            Type = type;
            SolveOrder = solveOrder;
            CubeField = cubeField;
        }

        public string Name { get; private set; }

        public string Formula { get; private set; }

        public XlCalculatedMemberType Type { get; private set; }

        public int SolveOrder { get; private set; }

        /// <summary>
        /// The cube field the member or set shows as, or null.
        /// </summary>
        internal ExcelCubeField CubeField { get; private set; }

        public void Delete()
        {
            _owner.Remove(this);
        }
    }
}
