/*
 * Stand-in for Excel interop: the cube fields of an in-memory pivot table. The cube fields are
 * given to the table with Add (hierarchies, measures and sets of the cube) or AddSet; each starts
 * hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The cube fields of a pivot table, by name or 1-based position.
    /// </summary>
    public class ExcelCubeFields : CubeFields
    {
        private readonly ExcelPivotTable _table;
        private readonly List<ExcelCubeField> _cubeFields = new List<ExcelCubeField>();

        public ExcelCubeFields(ExcelPivotTable table)
        {
            _table = table;
        }

        internal List<ExcelCubeField> All
        {
            get { return _cubeFields; }
        }

        public int Count
        {
            get { return _cubeFields.Count; }
        }

        public CubeField this[object Index]
        {
            get
            {
                ExcelCubeField cubeField = Index is string ? Find((string)Index)
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _cubeFields.Count ? _cubeFields[Arguments.ToInt(Index, 0) - 1] : null;
                if (cubeField == null) throw Arguments.BadIndex(Index);
                return cubeField;
            }
        }

        internal ExcelCubeField Find(string name)
        {
            return _cubeFields.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gives the table a cube field, such as "[Date].[Calendar]" (a hierarchy) or
        /// "[Measures].[Sales]" (a measure). The subtype follows the type unless given.
        /// </summary>
        public ExcelCubeField Add(string name, XlCubeFieldType type, XlCubeFieldSubType? subType = null, string caption = null)
        {
            if (Find(name) != null) throw Arguments.Error("The cube field '" + name + "' already exists.");
            XlCubeFieldSubType sub = subType ?? (type == XlCubeFieldType.xlMeasure ? XlCubeFieldSubType.xlCubeMeasure
                : type == XlCubeFieldType.xlSet ? XlCubeFieldSubType.xlCubeSet : XlCubeFieldSubType.xlCubeHierarchy);
            ExcelCubeField cubeField = new ExcelCubeField(_table, name, type, sub, caption);
            _cubeFields.Add(cubeField);
            _table.Register(cubeField);
            return cubeField;
        }

        /// <summary>
        /// Shows a set as a cube field. A calculated set is one already (CalculatedMembers.Add made
        /// it), so, as in Excel, adding the set after the calculated set gives it the caption.
        /// </summary>
        public CubeField AddSet(string Name, string Caption)
        {
            ExcelCubeField cubeField = Find(Name);
            if (cubeField == null || cubeField.CubeFieldType != XlCubeFieldType.xlSet)
                return Add(Name, XlCubeFieldType.xlSet, XlCubeFieldSubType.xlCubeSet, Caption);
            cubeField.Caption = Caption;
            return cubeField;
        }

        internal void Remove(ExcelCubeField cubeField)
        {
            _cubeFields.Remove(cubeField);
            _table.Unregister(cubeField);
        }

        public IEnumerator GetEnumerator()
        {
            return _cubeFields.ToArray().GetEnumerator();
        }
    }
}
