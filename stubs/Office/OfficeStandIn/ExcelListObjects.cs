/*
 * Stand-in for Excel interop: the tables (list objects) of an in-memory worksheet.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// The tables of a sheet.
    /// </summary>
    public class ExcelListObjects : ListObjects
    {
        private readonly List<ExcelListObject> _listObjects = new List<ExcelListObject>();

        public int Count
        {
            get { return _listObjects.Count; }
        }

        public ListObject Add(XlListObjectSourceType SourceType, object Source, object LinkSource, XlYesNoGuess XlListObjectHasHeaders, object Destination)
        {
            ExcelListObject listObject = new ExcelListObject(SourceType, Source, Destination as ExcelRange);
            _listObjects.Add(listObject);
            return listObject;
        }
    }
}
