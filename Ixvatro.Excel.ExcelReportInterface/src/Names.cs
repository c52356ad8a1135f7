/*
 * Wraps a spreadsheet's collection of defined names so report code can enumerate them as neutral
 * Name wrappers. Each underlying name is wrapped only as the enumeration reaches it.
 */
using System.Collections;
using System.Collections.Generic;
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class Names : Ixvatro.ReportInterface.Names
    {
        private readonly Microsoft.Office.Interop.Excel.Names _names;

        public Names(Microsoft.Office.Interop.Excel.Names names)
        {
            _names = names;
        }

        public override Ixvatro.ReportInterface.Names Initialize(object names)
        {
            throw new System.NotSupportedException();
        }

        public override IEnumerator GetEnumerator()
        {
            if(_names == null)
            {
                yield break;
            }

            foreach(Microsoft.Office.Interop.Excel.Name excelName in _names)
            {
                yield return new Name(excelName);
            }
        }
    }
}
