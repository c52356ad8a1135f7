/*
 * Stand-in for Excel interop: a workbook of the in-memory Excel. It holds its sheets, names,
 * connections, pivot caches, slicer caches, icon sets, custom XML parts and built-in document
 * properties. Save and SaveAs raise WorkbookBeforeSave and then write the sheets' cells, the names
 * and the custom XML parts to a plain XML file that Open reads back; pivot tables are not saved.
 * Close raises WorkbookBeforeClose and, unless cancelled, removes the workbook.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
    /// <summary>
    /// An in-memory workbook.
    /// </summary>
    public class ExcelWorkbook : Workbook
    {
        private readonly ExcelApplication _application;
        private readonly ExcelSheets _sheets;
        private readonly ExcelNames _names;
        private readonly ExcelConnections _connections = new ExcelConnections();
        private readonly ExcelPivotCaches _pivotCaches;
        private readonly ExcelSlicerCaches _slicerCaches;
        private readonly ExcelIconSets _iconSets = new ExcelIconSets();
        private readonly OfficeCustomXmlParts _customXmlParts;
        private readonly OfficeDocumentProperties _documentProperties = new OfficeDocumentProperties();
        private string _path = "";
        private string _name;

        public ExcelWorkbook(ExcelApplication application, string name)
        {
            _application = application;
            _name = name;
            _sheets = new ExcelSheets(this);
            _names = new ExcelNames(this);
            _pivotCaches = new ExcelPivotCaches(this);
            _slicerCaches = new ExcelSlicerCaches(this);
            _customXmlParts = new OfficeCustomXmlParts(this);
            _documentProperties.Set("Creation Date", DateTime.Now);
            Saved = true;
        }

        public ExcelApplication Application
        {
            get { return _application; }
        }

        /// <summary>
        /// Always "ThisWorkbook" in this stub, whereas Excel returns the code name of the
        /// workbook's VBA project, which can be renamed.
        /// </summary>
        public string CodeName
        {
            get { return "ThisWorkbook"; }
        }

        /// <summary>
        /// The path and name, or the name alone while the workbook has never been saved.
        /// </summary>
        public string FullName
        {
            get { return _path.Length == 0 ? _name : System.IO.Path.Combine(_path, _name); }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Path
        {
            get { return _path; }
        }

        public object ActiveSheet
        {
            get { return _sheets.ActiveSheet; }
        }

        public Connections Connections
        {
            get { return _connections; }
        }

        public Names Names
        {
            get { return _names; }
        }

        public SlicerCaches SlicerCaches
        {
            get { return _slicerCaches; }
        }

        public IconSets IconSets
        {
            get { return _iconSets; }
        }

        public Microsoft.Office.Core.CustomXMLParts CustomXMLParts
        {
            get { return _customXmlParts; }
        }

        public Sheets Worksheets
        {
            get { return _sheets; }
        }

        internal ExcelSheets Sheets
        {
            get { return _sheets; }
        }

        public object BuiltinDocumentProperties
        {
            get { return _documentProperties; }
        }

        public bool Saved { get; set; }

        public bool ShowPivotTableFieldList { get; set; }

        public PivotCaches PivotCaches()
        {
            return _pivotCaches;
        }

        /// <summary>
        /// Makes this the application's active workbook.
        /// </summary>
        public void Activate()
        {
            ((ExcelWorkbooks)_application.Workbooks).Activate(this);
        }

        /// <summary>
        /// This stub ignores FileFormat, the passwords, AccessMode and the other options, and
        /// always writes the plain XML of Write, whereas Excel writes the file format asked for and
        /// applies the passwords.
        /// </summary>
        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            string fileName = Arguments.ToText(Filename) ?? FullName;
            if (_application.OnWorkbookBeforeSave(this, false)) return;

            string fullName = System.IO.Path.GetFullPath(fileName);
            Write(fullName);
            _path = System.IO.Path.GetDirectoryName(fullName);
            _name = System.IO.Path.GetFileName(fullName);
            Saved = true;
        }

        /// <summary>
        /// Saves under the current name; a workbook never saved goes to the working directory, as
        /// if the user accepted the Save As dialog's proposal.
        /// </summary>
        public void Save()
        {
            if (_application.OnWorkbookBeforeSave(this, _path.Length == 0)) return;

            string fullName = System.IO.Path.GetFullPath(FullName);
            Write(fullName);
            _path = System.IO.Path.GetDirectoryName(fullName);
            Saved = true;
        }

        public void SaveCopyAs(object Filename)
        {
            Write(System.IO.Path.GetFullPath(Arguments.ToText(Filename)));
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (_application.OnWorkbookBeforeClose(this)) return;

            if (Arguments.ToBool(SaveChanges, false))
            {
                if (Arguments.IsMissing(Filename)) Save();
                else SaveAs(Filename, null, null, null, null, null, XlSaveAsAccessMode.xlNoChange, null, null, null, null, null);
            }
            ((ExcelWorkbooks)_application.Workbooks).Remove(this);
        }

        /// <summary>
        /// Only sheets (their names, visibility, cell values and formulas), workbook names and
        /// custom XML parts are written, so connections, pivot caches, slicer caches and document
        /// properties are gone when the file is reopened here, unlike an Excel file, which keeps
        /// them.
        /// </summary>
        private void Write(string fullName)
        {
            _documentProperties.Set("Last Save Time", DateTime.Now);
            XElement root = new XElement("Workbook");
            foreach (ExcelWorksheet sheet in _sheets)
            {
                XElement sheetElement = new XElement("Sheet", new XAttribute("Name", sheet.Name), new XAttribute("Visible", (int)sheet.Visible));
                foreach (ExcelCell cell in sheet.Cells)
                {
                    XElement cellElement = new XElement("Cell", new XAttribute("Row", cell.Row), new XAttribute("Column", cell.Column));
                    if (cell.Value != null)
                    {
                        cellElement.Add(new XAttribute("Type", cell.Value is double ? "n" : cell.Value is bool ? "b" : "s"));
                        cellElement.Add(new XAttribute("Value", Convert.ToString(cell.Value, CultureInfo.InvariantCulture)));
                    }
                    if (cell.Formula != null) cellElement.Add(new XAttribute("Formula", cell.Formula));
                    sheetElement.Add(cellElement);
                }
                root.Add(sheetElement);
            }
            foreach (ExcelName name in _names)
                root.Add(new XElement("Name", new XAttribute("Name", name.Name), new XAttribute("RefersTo", name.RefersTo)));
            foreach (OfficeCustomXmlPart part in _customXmlParts)
                root.Add(new XElement("CustomXmlPart", part.XML));
            root.Save(fullName);
        }

        /// <summary>
        /// Reads a file written by Save. Any other file gives a workbook with one empty sheet.
        /// </summary>
        internal void Load(string fullName)
        {
            _path = System.IO.Path.GetDirectoryName(fullName);
            XElement root = null;
            try
            {
                root = XElement.Load(fullName);
            }
            catch (System.Xml.XmlException)
            {
            }
            if (root == null || root.Name != "Workbook")
            {
                _sheets.Add();
                return;
            }

            var hidden = new System.Collections.Generic.Dictionary<ExcelWorksheet, XlSheetVisibility>();
            foreach (XElement sheetElement in root.Elements("Sheet"))
            {
                ExcelWorksheet sheet = _sheets.AddSheet((string)sheetElement.Attribute("Name"));
                foreach (XElement cellElement in sheetElement.Elements("Cell"))
                {
                    ExcelCell cell = sheet.Cell((int)cellElement.Attribute("Row"), (int)cellElement.Attribute("Column"));
                    string type = (string)cellElement.Attribute("Type");
                    string value = (string)cellElement.Attribute("Value");
                    cell.Value = type == "n" ? double.Parse(value, CultureInfo.InvariantCulture) : type == "b" ? (object)bool.Parse(value) : value;
                    cell.Formula = (string)cellElement.Attribute("Formula");
                }
                hidden[sheet] = (XlSheetVisibility)(int)sheetElement.Attribute("Visible");
            }
            foreach (var sheetVisibility in hidden) sheetVisibility.Key.Visible = sheetVisibility.Value;
            foreach (XElement nameElement in root.Elements("Name"))
                _names.Add((string)nameElement.Attribute("Name"), (string)nameElement.Attribute("RefersTo"));
            foreach (XElement partElement in root.Elements("CustomXmlPart"))
                _customXmlParts.Add(partElement.Value, null);
            Saved = true;
        }
    }
}
