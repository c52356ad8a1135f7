/*
 * Serializable exception type that carries no message or inner exception.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    [Serializable]
    public class ExcelReportInterfaceException : Exception
    {
        public ExcelReportInterfaceException()
        {
        }
    }
}
