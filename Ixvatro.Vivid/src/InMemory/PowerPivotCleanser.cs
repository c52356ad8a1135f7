/*
 * Rewrites the implicit measure declarations stored in a workbook's custom XML parts, using
 * replacement column, table and summarization values taken from a separate custom XML part.
 * Cleanse saves and closes the live workbook, then reopens the saved file as an Open XML package.
 * ExtractImplicitMeasures builds a dictionary of measure data keyed by pivot table tag.
 * InjectImplicitMeasures then finds each pivot customization part whose tag has entries and passes
 * its embedded settings to MakeMeasureImplicit, which edits matching calculated fields. The
 * rewritten document is then written back into the same part, so the order is always extract
 * first, then inject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using CustomXmlPart = DocumentFormat.OpenXml.Packaging.CustomXmlPart;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid.InMemory
{
    /// <summary>
    /// Removes calculated field declarations for implicit measures from a PowerPivot Excel document, so that they are correctly 
    /// detected as implict measures when the data model is loaded to Analysis Services.  This class can also substitute column,
    /// table and summarization type values in the implicit measure declaration with those provided in the Vivid metadata.
    /// </summary>
    /// <remarks>
    /// WARNING this class is somewhat fragile, as it writes directly into the Excel pivot table XML fields.
    /// </remarks>
    public static class PowerPivotCleanser
    {

        /// <summary>
        /// Returns the saved file path, or null only when saving fails; the caller gets a path to a
        /// closed workbook, not the workbook itself.
        /// </summary>
        public static string Cleanse(Workbook workbook)
        {
            // Here we save the workbook to make sure its synced with whats in the file system.  
            try
            {
                if (!workbook.Saved)
                    workbook.Save();
            }
            catch (Exception)
            {
                // On a failed save the workbook is left open and nothing is cleansed.
                return null;
            }

            // Store the workbook location and close it.  
            string workbookLocation = workbook.FullName;
            // Closing first releases the document so SpreadsheetDocument.Open can take it for
            // editing; the workbook object is not reopened here.
            workbook.Close();

            // Open it again with OpenXML to do the cleansing.
            try
            {
                // Any exception from extraction or injection is caught below, so a malformed part
                // silently leaves the file as saved and the path is still returned.
                using (var excelDoc = SpreadsheetDocument.Open(workbookLocation, true))
                {
                    // First extract all the implicit measures and their definitions
                    var implicitMeasures = ExtractImplicitMeasures(excelDoc);

                    // Then inject definitions "overrides" into the custom xXML parts of the Excel document.
                    // Note: If a PowerPivot pivot table does not have an implicit measure definition overridding it, it should work as normal.
                    InjectImplicitMeasures(excelDoc, implicitMeasures);
                }
            }
            catch (Exception)
            {
            }

            // This path is returned whether or not the cleansing succeeded.
            return workbookLocation;
        }



        /// <summary>
        /// Each custom XML part is decoded as UTF-16, checked for the pivot customization
        /// namespace, and matched by its tag against the dictionary; only parts with at least one
        /// implicit measure for that tag are rewritten in place.
        /// </summary>
        private static void InjectImplicitMeasures(SpreadsheetDocument excelDoc, Dictionary<string, List<ImplicitMeasureData>> implicitMeasures)
        {
            foreach (CustomXmlPart customXmlPart in excelDoc.WorkbookPart.CustomXmlParts)
            {
                Stream stream = customXmlPart.GetStream(); 
                // The whole part is read into one buffer, sized from the stream length, before it
                // is decoded.
                byte[] buffer = new byte[(int)stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
               
                // this may not be unicode encoded, but using this for now. 
                string xmlContent = System.Text.Encoding.Unicode.GetString(buffer); 

                if (!String.IsNullOrEmpty(xmlContent))
                {
                    // This cheap text test skips parts that cannot be pivot customizations before
                    // any regex or XML parsing.
                    if (xmlContent.Contains("http://gemini/pivotcustomization/"))
                    {
                        var regEx = new Regex("http://gemini/pivotcustomization/(?<tag>[a-z|0-9|\\-]+)");
                        var m = regEx.Match(xmlContent);

                        // A non-empty match is required before the named group is read.
                        if (m.Length >= 1)
                        {
                            var tag = m.Result("${tag}");

                            if (!String.IsNullOrEmpty(tag))
                            {
                                List<ImplicitMeasureData> tagMeasures;
                                // A tag with no entry leaves tagMeasures null, and an entry with
                                // no measures has a count of zero; both skip the part.
                                implicitMeasures.TryGetValue(tag, out tagMeasures);

                                if (tagMeasures != null && tagMeasures.Count > 0)
                                {

                                    // convert the implicit measure data to a valid xml doc and find the 
                                    // calcFields node (that needs to be edited)
                                    // then find in each item, the the measure name is equal  
                                    // to intmeasure name and replace value in table/column/calctype nodes
                                    XNamespace ns = "http://gemini/pivotcustomization/" + tag;
                                    // A UTF-16 byte order mark decodes to the same U+FEFF
                                    // character as a UTF-8 one, so it is stripped here before
                                    // parsing.
                                    string customXml = RemoveUtf8ByteOrderMark(xmlContent);
                                    XDocument xmlDoc = XDocument.Parse(customXml);
                                    // CustomContent is looked up in the tag's own namespace; if it
                                    // is absent the part is left unchanged.
                                    XElement customContentNode = xmlDoc.Root.Element(ns + "CustomContent");
                                    if (customContentNode != null)
                                    {
                                        string customContent = customContentNode.Value;
                                        // The node's text is itself an XML document, so it is
                                        // parsed a second time; a null result means there was
                                        // nothing to edit and the part is not rewritten.
                                        string xmlSnip = MakeMeasureImplicit(XDocument.Parse(customContent), tagMeasures);


                                        if (xmlSnip != null
                                            )
                                        {
                                            // Clearing the value first removes the old text so the
                                            // new CDATA section is the node's only content.
                                            customContentNode.Value = string.Empty;
                                            customContentNode.Add(new XCData(xmlSnip));

                                            // The writer encodes as UTF-16 to match the
                                            // declaration written below; XDocument.ToString omits
                                            // the declaration, so it is added by hand.
                                            using (StreamWriter sw = new StreamWriter(((OpenXmlPart)(customXmlPart)).GetStream(FileMode.Create, FileAccess.ReadWrite), System.Text.Encoding.Unicode))
                                            {
                                                // Note: If we use sw.Write(xmlDoc.Declaration + xmlDoc.ToString(SaveOptions.DisableFormatting)) this won't work in the XLL environment.  
                                                // Also note that the declaration always gets dropped so has to be inserted manually.
                                                sw.Write("<?xml version=\"1.0\" encoding=\"UTF-16\"?>" + xmlDoc.ToString(SaveOptions.DisableFormatting));
                                                sw.Flush();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Convert the implicit measures specified in the Vivid metadata into Gemini format.
        private static Dictionary<string, List<ImplicitMeasureData>> ExtractImplicitMeasures(SpreadsheetDocument excelDoc)
        {
            // Keys are pivot table tags, the same values the customization namespaces end with,
            // which lets InjectImplicitMeasures look measures up per part.
            Dictionary<string, List<ImplicitMeasureData>> measuresByTag = new Dictionary<string, List<ImplicitMeasureData>>();

            // Look through all custom XML parts.
            foreach (CustomXmlPart customXmlPart in excelDoc.WorkbookPart.CustomXmlParts)
            {
                Stream stream = customXmlPart.GetStream();
                byte[] buffer = new byte[(int)stream.Length];
                stream.Read(buffer, 0, (int)stream.Length);
                stream.Close();

                // Vivid adds its own XML parts as UTF-8 text.
                string xmlContent = System.Text.Encoding.UTF8.GetString(buffer);

                if (!String.IsNullOrEmpty(xmlContent))
                {
                    // Only parts carrying the add-in's implicit measures marker are parsed; all
                    // others are ignored.
                    if (xmlContent.Contains(VividAddIn.IxvatroImplicitMeasuresNamespaceKey))
                    {
                        var xdoc = XDocument.Parse(RemoveUtf8ByteOrderMark(xmlContent));

                        // Element names are matched without a namespace, so PivotTable and its
                        // children must be unqualified in this part.
                        var pivotTableElements = xdoc.Root.Descendants("PivotTable");

                        foreach (XElement pivotTableElement in pivotTableElements)
                        {
                            // A PivotTable without a tag attribute throws here, which Cleanse
                            // catches, so no part gets rewritten.
                            string pivotTableTag = pivotTableElement.Attribute("tag").Value;

                            var implicitMeasures = pivotTableElement.Descendants("ImplicitMeasure");

                            // A repeated tag makes Add throw, with the same effect as a missing
                            // tag: the whole cleanse stops before injection.
                            measuresByTag.Add(pivotTableTag, new List<ImplicitMeasureData>());

                            foreach (XElement implicitMeasure in implicitMeasures)
                            {

                                // Any of the four values that is missing stays an empty string,
                                // and that empty string is still written into the matching
                                // calculated field.
                                string columnName = string.Empty;
                                string tableName = string.Empty;
                                string summarization = string.Empty;
                                string measureName = string.Empty;

                                var columnNames = implicitMeasure.Descendants("Column");

                                // When several matching descendants exist, only the first one in
                                // document order is used.
                                if (columnNames.Count() > 0)
                                    columnName = columnNames.First<XElement>().Value;

                                var tableNames = implicitMeasure.Descendants("Table");

                                if (tableNames.Count() > 0)
                                    tableName = tableNames.First<XElement>().Value;

                                var summarizationTypes = implicitMeasure.Descendants("Summarization");

                                if (summarizationTypes.Count() > 0)
                                    summarization = summarizationTypes.First<XElement>().Value;

                                var measureNames = implicitMeasure.Descendants("Measure");

                                if (measureNames.Count() > 0)
                                    measureName = measureNames.First<XElement>().Value;

                                measuresByTag[pivotTableTag].Add(new ImplicitMeasureData()
                                { 
                                    MeasureName = measureName,
                                    ColumnName = columnName,
                                    TableName = tableName,
                                    SummarizationType = summarization
                                });
                            }
                        }
                    }
                }
            }

            return measuresByTag;
        }

        /// <summary>
        /// Replaces the standard explicit measure definitions that contain the implicit measure declarations with values specified in the model and/or pivot table. 
        /// </summary>
        /// <param name="xmlDocument">An <see cref="XDocument"/> containing the pivot table XML data from the Excel workbook.</param>
        /// <param name="implicitMeasures">A <see cref="List{T}"/> of <see cref="ImplicitMeasureData"/> that contain the details ofd the implcit definition that can be used to replace it in the Excel workbook XML.</param>
        /// <returns>A string containing the implicit measure definition with definition substitutions.</returns>
        private static string MakeMeasureImplicit(XDocument xmlDocument, List<ImplicitMeasureData> implicitMeasures)
        {
            // Returns null whenever there is nothing to change; otherwise returns the whole
            // document, including fields left untouched.
            if (xmlDocument == null || implicitMeasures == null)
                return null;

            // On an XDocument this only checks the root element, so the root must be named
            // Settings.
            IEnumerable<XElement> xmlSettings = xmlDocument.Elements("Settings");

            if (xmlSettings.Count() == 0)
                return null;

            XElement xmlSettingsElement = xmlSettings.First();
            IEnumerable<XElement> calculatedFieldsElem = xmlSettingsElement.Elements("CalculatedFields");

            if (calculatedFieldsElem.Count() == 0)
                return null;

            XElement calculatedFields = calculatedFieldsElem.First();
            IEnumerable<XElement> calcFields = calculatedFields.Elements("item");

            if (calcFields.Count() == 0)
                return null;

            foreach (XElement calculatedField in calcFields)
            {
                // An item without a key element throws here; the exception reaches Cleanse's
                // catch.
                string fieldName = calculatedField.Element("key").Value;

                foreach (ImplicitMeasureData implicitMeasure in implicitMeasures)
                {
                    // Names are compared exactly and case-sensitively, and only the first matching
                    // measure is applied to each field.
                    if (implicitMeasure.MeasureName == fieldName)
                    {
                        XElement calculatedFieldValue = calculatedField.Element("value");

                        // Each break stops at the first missing element, keeping earlier
                        // substitutions: with Column present but Table absent, Column gets the new
                        // value and CalcType is untouched.
                        if (calculatedFieldValue == null)
                            break;

                        XElement columnElem = calculatedFieldValue.Element("Column");

                        if (columnElem == null)
                            break;

                        columnElem.Value = implicitMeasure.ColumnName;

                        XElement tableElem = calculatedFieldValue.Element("Table");

                        if (tableElem == null)
                            break;

                        tableElem.Value = implicitMeasure.TableName;

                        XElement functionElem = calculatedFieldValue.Element("CalcType");

                        if (functionElem == null)
                            break;

                        functionElem.Value = implicitMeasure.SummarizationType;

                        // Leaves the measure loop after a match, so a later measure with the same
                        // name is never applied to this field.
                        break;
                    }
                }
            }

            // A document without a declaration contributes an empty string here, so only the
            // element markup is returned.
            return xmlDocument.Declaration + xmlDocument.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Removes UTF-8 encoding mark in xml. Sometimes the mark appears in XML and crashes the xml parsing.
        /// </summary>
        /// <param name="xml">The xml which may or may not contain the encoding mark.</param>
        /// <returns>Xml stripped of the UTF-8 encoding mark by-order of the markings existence in original xml path.</returns>
        public static string RemoveUtf8ByteOrderMark(string xml)
        {
            // The UTF-8 preamble bytes decode to the single character U+FEFF, so the check below
            // compares against that one character.
            var utf8ByteOrderMarking = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetPreamble());

            if (xml.StartsWith(utf8ByteOrderMarking, StringComparison.OrdinalIgnoreCase))
                xml = xml.Remove(0, utf8ByteOrderMarking.Length);

            return xml;
        }

    }
}
