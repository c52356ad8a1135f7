/*
 * Wraps a host defined name and gives the range it refers to and its name text. The name is set
 * only by the constructor, because Initialize always throws.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    using Excel = Microsoft.Office.Interop.Excel;

    public class Name : Ixvatro.ReportInterface.Name
    {
        private readonly Excel.Name _name;

        public Name(Excel.Name name)
        {
            _name = name;
        }

        public override ReportInterface.Name Initialize(object name)
        {
            throw new NotSupportedException();
        }

        public override ReportInterface.Range RefersToRange
        {
            get
            {
                if (_name == null) { throw new ArgumentException("Name"); }
                // Reading from an unloaded adapter throws ArgumentException rather than returning
                // an adapter around null.
                return new ExcelReportInterface.Range(_name.RefersToRange);
            }
        }

        public override String NameValue
        {
            get
            {
                if (_name == null) { throw new ArgumentException("Name"); }
                return _name.Name;
            }
            set
            {
                if (_name != null)
                {
                    // Assigning NameValue renames the host name, and an unloaded adapter ignores
                    // the write.
                    _name.Name = value;
                }
            }
        }
    }
}
