/*
 * Builds a lookup of in-memory model tables and their attributes from metadata XML embedded in a
 * workbook. GetInMemoryTable is the entry point. It first decides whether the pivot table's cube
 * is in-memory and saves that flag on the cube cache. If it is, it finds the workbook's custom XML
 * part by namespace and hands the part's text to Read. Read turns each engine Dimension element
 * into a Table keyed by name, and each Attribute inside it into an AttributeItem keyed by name.
 * Malformed single entries are skipped instead of aborting the whole read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Ixvatro.Vivid.Utility;
using Ixvatro.ReportInterface;
using Microsoft.AnalysisServices.AdomdClient;

namespace Ixvatro.Vivid.InMemory
{
    /// <summary>
    /// One dimension of the embedded model, holding its name, its ID and its attributes keyed by
    /// attribute name.
    /// </summary>
    public class Table
    {
        public string Id { get; set; }        
        public string Name { get; set; }
        public Dictionary<string, AttributeItem> Attributes { get { return _attributes; } }
        /// <summary>
        /// The dictionary reference never changes, but its contents are filled by
        /// InMemoryMetadata.Read.
        /// </summary>
        readonly Dictionary<string, AttributeItem> _attributes = new Dictionary<string, AttributeItem>();

        public Table(string name, string id)
        {
            Id = id;
            Name = name;
        }
    }

    public class InMemoryMetadata
    {
        public Dictionary<string, Table> Tables { get { return _tables; } }
        /// <summary>
        /// Tables keyed by dimension Name, not by ID.
        /// </summary>
        readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>();
        /// <summary>
        /// Every element lookup in Read uses this namespace, so elements outside it are never
        /// matched.
        /// </summary>
        static readonly XNamespace _xmlns = "http://schemas.microsoft.com/analysisservices/2003/engine";
        
        public InMemoryMetadata() { }

        /// <summary>
        /// Populates the class with InMemory metadata Table's Attributes 
        /// </summary>
        /// <param name="xml">The Excel workbook's embedded xml, used as the datasource of the class</param>
        public bool Read(string xml)
        {            
            // Returns false only for null or empty input. Otherwise the method returns true, even
            // if every dimension was skipped.
            if (string.IsNullOrEmpty(xml))
            {                
                return false;
            }
            
            // XDocument.Parse throws on malformed XML, and this call sits outside the try blocks,
            // so that exception reaches the caller.
            XDocument xDocument = XDocument.Parse(xml);
            XElement rootElement = xDocument.Root;
            // First() throws when no Dimensions element exists, which also ends the method with an
            // exception. Only the first Dimensions element is read.
            XElement dimensions = rootElement.Descendants(_xmlns + "Dimensions").First();
            IEnumerable<XElement> dimensionList = dimensions.Descendants(_xmlns + "Dimension").Select(dimensionElement => dimensionElement);

            // A failure anywhere in one dimension, including a duplicate table name rejected by
            // Dictionary.Add, skips the rest of that dimension but keeps the loop going.
            foreach (XElement n in dimensionList)
            {
                try
                {                    
                    var table = new Table(n.Element(_xmlns + "Name").Value, n.Element(_xmlns + "ID").Value);
                    // The table is added before its attributes are read, so a later failure in
                    // this dimension leaves the table in Tables with only the attributes read so
                    // far.
                    Tables.Add(table.Name, table);
                    
                    XElement attributes = n.Descendants(_xmlns + "Attributes").First();
                    IEnumerable<XElement> attributeList = attributes.Descendants(_xmlns + "Attribute").Select(attributeElement => attributeElement);

                    foreach (XElement x in attributeList)
                    {
                        try
                        {
                            // The data type comes from the first DataType under the first
                            // KeyColumns. If any of these elements is missing, or the attribute
                            // name is a duplicate, only this attribute is dropped.
                            var attrItem = new AttributeItem(x.Element(_xmlns + "Name").Value, x.Element(_xmlns + "ID").Value, 
                                x.Descendants(_xmlns + "KeyColumns").First().Descendants(_xmlns + "DataType").First().Value);
                            
                            table.Attributes.Add(attrItem.Name, attrItem);
                        }
                        catch (Exception) { }  
                    }
                }
                catch (Exception) { }                             
            }
            return true;
        }

        /// <summary>
        /// Searches for an embedded power pivot in an open Excel file
        /// </summary>
        /// <param name="workbook">The workbook for which we will search for the embedded data source (workbook parameter must be set)</param>
        /// <param name="pivotTableManager">PivotTable manager that hold the workbook's connection. When the connection vertiphag is True we know there is embedded data source</param>
        public static InMemoryMetadata GetInMemoryTable(Workbook workbook, PivotTableManager pivotTableManager)
        {
            // Returns null when there is no manager or no cube cache to inspect.
            if (pivotTableManager == null || pivotTableManager.CubeCache == null) return null;

            // The connection string is checked only while the flag is still false. Once a check
            // sets it to true, later calls skip straight to reading the XML.
            if (!pivotTableManager.CubeCache.IsVertipaq)
            {
                CubeDef cubeDef = pivotTableManager.CubeDef;

                if (cubeDef != null && cubeDef.ParentConnection != null && cubeDef.ParentConnection.ConnectionString != null)
                {
                    pivotTableManager.CubeCache.CubeCache.IsVertipaq = Utility.Helper.IsEmbeddedDataSource(pivotTableManager.CubeDef.ParentConnection.ConnectionString);
                } 
            }

            if (pivotTableManager.CubeCache.IsVertipaq)
            {
                CustomXmlPart customXmlPowerPivot = GetCustomXMLPartsPowerPivot(workbook);

                // Returns null when the workbook has no matching part or the part has no root
                // element.
                if (customXmlPowerPivot == null || customXmlPowerPivot.DocumentElement == null) return null;

                var embededDataStore = new InMemoryMetadata();
                // The boolean result of Read is not checked here, so an empty document still
                // yields an empty InMemoryMetadata rather than null.
                embededDataStore.Read(customXmlPowerPivot.DocumentElement.Text);

                return embededDataStore;
            }

            return null;
        }

        /// <summary>
        /// A workaround to specifically look for the PowerPivot metadata within an Excel workbook by namespace
        /// </summary>
        /// <param name="localWorkbook">The workbook package path of the open Excel file</param>
        static CustomXmlPart GetCustomXMLPartsPowerPivot(Workbook localWorkbook)
        {           
            string ns = "http://gemini/workbookcustomization/MetadataRecoveryInformation";
            CustomXmlParts parts = localWorkbook.CustomXmlParts.SelectByNamespace(ns);

            if (parts != null && parts.Count > 0)
            {
                // Office collections are indexed from 1, so this returns the first part with the
                // namespace.
                return parts[1];
            }

            return null;
        }
    }
}
