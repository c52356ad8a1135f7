/*
 * Wraps one Office document property's value. A missing property reads as null rather than
 * throwing, unlike most wrappers here, and writes to it are ignored.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    public class DocumentProperty : Ixvatro.ReportInterface.DocumentProperty
    {
        // Property DocumentProperty

        private readonly Microsoft.Office.Core.DocumentProperty _documentProperty;

        public DocumentProperty(Microsoft.Office.Core.DocumentProperty documentProperty)
        {
            _documentProperty = documentProperty;
        }

        /// <summary>
        ///     Gets the value of the property.
        /// </summary>
        public override object Value
        {
            get
            {
                if (_documentProperty == null) return null;
                return _documentProperty.Value;
            }
            set
            {
                if (_documentProperty != null) _documentProperty.Value = value;
            }
        }
    }
}
