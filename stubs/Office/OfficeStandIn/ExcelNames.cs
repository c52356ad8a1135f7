/*
 * Stand-in for Excel interop: the defined names of an in-memory workbook. Add takes the range a
 * name refers to, or a reference such as "=Sheet1!$A$1:$B$2".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The defined names of a workbook.
    /// </summary>
    public class ExcelNames : Names
    {
        private readonly ExcelWorkbook _workbook;
        private readonly List<ExcelName> _names = new List<ExcelName>();

        public ExcelNames(ExcelWorkbook workbook)
        {
            _workbook = workbook;
        }

        public int Count
        {
            get { return _names.Count; }
        }

        /// <summary>
        /// Defines a name, or points an existing one at the new reference.
        /// </summary>
        public ExcelName Add(string Name, object RefersTo)
        {
            ExcelRange range = RefersTo as ExcelRange;
            if (range == null)
            {
                string reference = Arguments.ToText(RefersTo).TrimStart('=');
                int bang = reference.LastIndexOf('!');
                if (bang < 0) throw Arguments.Error("The reference must name a sheet.");
                ExcelWorksheet sheet = (ExcelWorksheet)_workbook.Sheets[reference.Substring(0, bang).Trim('\'')];
                range = (ExcelRange)sheet.get_Range(reference.Substring(bang + 1), null);
            }
            ExcelName name = _names.Find(n => string.Equals(n.Name, Name, StringComparison.OrdinalIgnoreCase));
            if (name == null)
            {
                name = new ExcelName(Name, range);
                _names.Add(name);
            }
            name.RefersToRange = range;
            return name;
        }

        public IEnumerator GetEnumerator()
        {
            return _names.ToArray().GetEnumerator();
        }
    }
}
