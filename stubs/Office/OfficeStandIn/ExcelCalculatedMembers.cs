/*
 * Stand-in for Excel interop: the calculated members and sets of an in-memory pivot table. A new
 * calculated measure ("[Measures].[...]") or calculated set also becomes a cube field of the
 * table, as in Excel; names are unique.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The calculated members of a pivot table, by name or 1-based position.
    /// </summary>
    public class ExcelCalculatedMembers : CalculatedMembers
    {
        private readonly ExcelPivotTable _table;
        private readonly List<ExcelCalculatedMember> _members = new List<ExcelCalculatedMember>();

        public ExcelCalculatedMembers(ExcelPivotTable table)
        {
            _table = table;
        }

        public int Count
        {
            get { return _members.Count; }
        }

        public Application Application
        {
            get { return _table.Sheet.Application; }
        }

        public CalculatedMember this[object Index]
        {
            get
            {
                ExcelCalculatedMember member = Index is string ? Find((string)Index)
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _members.Count ? _members[Arguments.ToInt(Index, 0) - 1] : null;
                if (member == null) throw Arguments.BadIndex(Index);
                return member;
            }
        }

        private ExcelCalculatedMember Find(string name)
        {
            return _members.Find(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds a calculated member or set. The type may be any enumeration with the values of
        /// XlCalculatedMemberType, or missing for a member.
        /// </summary>
        public CalculatedMember Add(string Name, string Formula, object SolveOrder, object Type)
        {
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Formula)) throw Arguments.Error("A calculated member needs a name and a formula.");
            if (Find(Name) != null) throw Arguments.Error("The calculated member '" + Name + "' already exists.");

            XlCalculatedMemberType type = (XlCalculatedMemberType)Arguments.ToInt(Type, (int)XlCalculatedMemberType.xlCalculatedMember);
            ExcelCubeFields cubeFields = (ExcelCubeFields)_table.CubeFields;
            ExcelCubeField cubeField = null;
            if (type == XlCalculatedMemberType.xlCalculatedSet)
                cubeField = cubeFields.Add(Name, XlCubeFieldType.xlSet, XlCubeFieldSubType.xlCubeSet);
            else if (Name.StartsWith("[Measures].", StringComparison.OrdinalIgnoreCase))
                cubeField = cubeFields.Add(Name, XlCubeFieldType.xlMeasure, XlCubeFieldSubType.xlCubeCalculatedMeasure);

            ExcelCalculatedMember member = new ExcelCalculatedMember(this, Name, Formula, type, Arguments.ToInt(SolveOrder, 0), cubeField);
            _members.Add(member);
            return member;
        }

        internal void Remove(ExcelCalculatedMember member)
        {
            _members.Remove(member);
            if (member.CubeField != null) ((ExcelCubeFields)_table.CubeFields).Remove(member.CubeField);
        }

        public IEnumerator GetEnumerator()
        {
            return _members.ToArray().GetEnumerator();
        }
    }
}
