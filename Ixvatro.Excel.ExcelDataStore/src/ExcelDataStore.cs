/*
 * Stores .NET objects in an Excel workbook as custom XML parts keyed by a namespace string, and
 * reads them back. Saving serializes each object with BinaryFormatter into its own memory stream
 * and turns each stream into Base64 text. It then deletes every part already under that namespace
 * and adds one part per object, each a root element holding one child element with the text.
 * Loading runs the same path backwards: select parts by namespace, read the child element's text,
 * decode the Base64, and deserialize through a binder that limits which types may be built.
 * Overloads that take a report-interface workbook unwrap it to the Excel workbook and delegate.
 */
namespace Ixvatro.Excel.ExcelDataStore 
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml;

    using Microsoft.Office.Core;
    using DefCore = Microsoft.Office.Core;
    using DefInterop = Microsoft.Office.Interop.Excel;
    using ReportInterface = Ixvatro.ReportInterface;
    using ExcelReportInterface = Ixvatro.Excel.ExcelReportInterface;

    public static class ExcelDataStore
    {
        /// <summary>
        /// Both names are created in the caller's namespace when saving, but loading only looks for
        /// the element name, at any depth.
        /// </summary>
        private const string RootNodeName = "Ixvatro.Vivid.RootNodeName";
        private const string ElementNodeName = "Ixvatro.Vivid.ElementNodeName";

        /// <summary>
        /// Lists the namespace of every custom XML part in the workbook, not only parts written
        /// here; the set drops duplicates, and its order is not defined.
        /// </summary>
        public static IEnumerable<string> ListNamespaces(DefInterop.Workbook workbook)
        {
            HashSet<string> namespaces = new HashSet<string>();

            foreach (CustomXMLPart part in workbook.CustomXMLParts)
            {
                namespaces.Add(part.NamespaceURI);
            }

            return namespaces;
        }

        /// <summary>
        /// Returns null when the workbook is not an Excel report workbook, as do the other load
        /// wrappers below.
        /// </summary>
        public static object LoadFirstObjectFromExcelWorkbook(ReportInterface.Workbook workbook, string namespaceKey)
        {
            ExcelReportInterface.Workbook reportWorkbook = workbook as ExcelReportInterface.Workbook;
            if (reportWorkbook == null)
            {
                return null;
            }

            return LoadFirstObjectFromExcelWorkbook(reportWorkbook.ExcelWorkbook, namespaceKey);
        }

        /// <summary>
        /// Returns null both when no part exists and when nothing could be deserialized; with
        /// several parts, only the first in collection order is returned.
        /// </summary>
        public static object LoadFirstObjectFromExcelWorkbook(DefInterop.Workbook workbook, string namespaceKey)
        {
            List<object> deserializedObjects = LoadObjectsFromExcelWorkbook(workbook, namespaceKey);
            if (deserializedObjects.Count > 0)
            {
                return deserializedObjects[0];
            }

            return null;
        }

        public static List<object> LoadObjectsFromExcelWorkbook(ReportInterface.Workbook workbook, string namespaceKey)
        {
            ExcelReportInterface.Workbook reportWorkbook = workbook as ExcelReportInterface.Workbook;
            if (reportWorkbook == null)
            {
                return null;
            }

            return LoadObjectsFromExcelWorkbook(reportWorkbook.ExcelWorkbook, namespaceKey);
        }

        /// <summary>
        /// The binder is set on each formatter before deserializing, so every stored type name
        /// passes through its check.
        /// </summary>
        public static List<object> LoadObjectsFromExcelWorkbook(DefInterop.Workbook workbook, string namespaceKey)
        {
            List<object> deserializedObjects = new List<object>();

            try
            {
                foreach (MemoryStream memoryStream in LoadStreamsFromExcelWorkbook(workbook, namespaceKey))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Binder = new StoredTypeBinder();
                    // A rejected type or corrupt stream throws out of the whole loop, so the list
                    // keeps only the objects decoded before the failure and the remaining streams
                    // are skipped.
                    deserializedObjects.Add(binaryFormatter.Deserialize(memoryStream));
                }
            }
            catch (ArgumentNullException)
            {
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
            }

            return deserializedObjects;
        }

        /// <summary>
        /// Materializes every stream up front; an ArgumentNullException stops the loop and returns
        /// the streams built so far.
        /// </summary>
        private static IEnumerable<MemoryStream> LoadStreamsFromExcelWorkbook(DefInterop.Workbook workbook, string namespaceKey)
        {
            List<MemoryStream> memoryStreams = new List<MemoryStream>();

            try
            {
                List<string> serializedObjects = LoadStringsFromExcelWorkbook(workbook, namespaceKey);
                foreach (string serializedObject in serializedObjects)
                {
                    memoryStreams.Add(new MemoryStream(Convert.FromBase64String(serializedObject)));
                }
            }
            catch (ArgumentNullException)
            {
            }

            return memoryStreams;
        }

        public static List<string> LoadStringsFromExcelWorkbook(ReportInterface.Workbook workbook, string namespaceKey)
        {
            ExcelReportInterface.Workbook reportWorkbook = workbook as ExcelReportInterface.Workbook;
            if (reportWorkbook == null)
            {
                return null;
            }

            return LoadStringsFromExcelWorkbook(reportWorkbook.ExcelWorkbook, namespaceKey);
        }

        public static List<string> LoadStringsFromExcelWorkbook(DefInterop.Workbook workbook, string namespaceKey)
        {
            // SelectByNamespace matches on the part's namespace URI, so only parts written under
            // this key are visited.
            DefCore.CustomXMLParts customXmlParts = workbook.CustomXMLParts.SelectByNamespace(namespaceKey);
            List<string> serializedObjects = new List<string>();

            if (customXmlParts != null)
            {
                foreach (DefCore.CustomXMLPart xmlPart in customXmlParts)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // With no resolver, loading the part's XML fetches no external DTDs or
                    // entities.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(xmlPart.XML);

                    XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                    // Binding the prefix to the key makes the XPath below match only elements in
                    // that namespace; a part without such an element adds nothing.
                    xmlNamespaceManager.AddNamespace("sc", namespaceKey);

                    XmlElement element = xmlDocument.SelectSingleNode(string.Format(CultureInfo.CurrentUICulture, "//sc:{0}", ElementNodeName), xmlNamespaceManager) as XmlElement;
                    if (element != null)
                    {
                        // Base64 text holds no markup characters, so InnerXml gives back exactly
                        // the string that was stored.
                        serializedObjects.Add(element.InnerXml);
                    }
                }
            }

            return serializedObjects;
        }

        /// <summary>
        /// Unlike the load wrappers, the save wrappers throw when the workbook is not an Excel
        /// report workbook.
        /// </summary>
        public static void SaveObjectToExcelWorkbook(object objectToSave, string namespaceKey, ReportInterface.Workbook workbook)
        {
            ExcelReportInterface.Workbook reportWorkbook = workbook as ExcelReportInterface.Workbook;
            if (reportWorkbook == null)
            {
                throw new ArgumentException("ExcelDataStore null exception");
            }

            SaveObjectToExcelWorkbook(objectToSave, namespaceKey, reportWorkbook.ExcelWorkbook);
        }

        public static void SaveObjectToExcelWorkbook(object objectToSave, string namespaceKey, DefInterop.Workbook workbook)
        {
            SaveObjectsToExcelWorkbook(new object[] { objectToSave }, namespaceKey, workbook);
        }

        /// <summary>
        /// Every object is serialized before the workbook is touched, so a type that cannot be
        /// serialized throws here and leaves the existing parts in place.
        /// </summary>
        public static void SaveObjectsToExcelWorkbook(IEnumerable<object> objects, string namespaceKey, DefInterop.Workbook workbook)
        {
            List<MemoryStream> memoryStreams = new List<MemoryStream>();

            foreach (object objectToSave in objects)
            {
                MemoryStream memoryStream = new MemoryStream();
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, objectToSave);

                memoryStreams.Add(memoryStream);
            }

            SaveStreamsToExcelWorkbook(memoryStreams, namespaceKey, workbook);
        }

        private static void SaveStreamsToExcelWorkbook(IEnumerable<MemoryStream> memoryStreams, string namespaceKey, DefInterop.Workbook workbook)
        {
            List<string> serializedObjects = new List<string>();

            foreach (MemoryStream memoryStream in memoryStreams)
            {
                // GetBuffer can return a buffer larger than the data written; encoding only Length
                // bytes keeps trailing unused bytes out, e.g. 300 written bytes in a 512-byte
                // buffer encode just 300.
                serializedObjects.Add(Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length));
            }

            SaveStringsToExcelWorkbook(serializedObjects, namespaceKey, workbook);
        }

        /// <summary>
        /// Replaces the whole set under the namespace: saving two strings leaves exactly two parts,
        /// and an empty sequence leaves none.
        /// </summary>
        public static void SaveStringsToExcelWorkbook(IEnumerable<string> serializedObjects, string namespaceKey, DefInterop.Workbook workbook)
        {
            // Delete any existing customXMLParts that match this namespace
            for (int i = workbook.CustomXMLParts.Count; i > 0; i--)
            {
                // Office collections are indexed from 1; walking down from Count means a deletion
                // never shifts the index of a part still to be checked.
                CustomXMLPart customXmlPart = workbook.CustomXMLParts[i];
                if (customXmlPart.NamespaceURI == namespaceKey)
                {
                    workbook.CustomXMLParts[i].Delete();
                }
            }

            foreach (string serializedObject in serializedObjects)
            {
                XmlDocument customXmlPartDoc = new XmlDocument();

                XmlElement root = customXmlPartDoc.CreateElement(RootNodeName, namespaceKey);
                customXmlPartDoc.AppendChild(root);

                // Each string gets its own part; the cast exposes Add, and Type.Missing leaves its
                // optional schema argument unset.
                XmlElement element = customXmlPartDoc.CreateElement(ElementNodeName, namespaceKey);
                element.InnerXml = serializedObject;
                root.AppendChild(element);

                ((DefCore._CustomXMLParts)workbook.CustomXMLParts).Add(customXmlPartDoc.InnerXml, Type.Missing);
            }
        }

        /// <summary>
        /// Stores a single string, so after the call the namespace holds just this one part.
        /// </summary>
        public static void SaveStringToExcelWorkbook(string serializedObject, string namespaceKey, ReportInterface.Workbook workbook)
        {
            ExcelReportInterface.Workbook reportWorkbook = workbook as ExcelReportInterface.Workbook;
            if (reportWorkbook == null)
            {
                throw new ArgumentException("ExcelDataStore null exception");
            }

            List<string> serializedObjects = new List<string>();
            serializedObjects.Add(serializedObject);

            SaveStringsToExcelWorkbook(serializedObjects, namespaceKey, reportWorkbook.ExcelWorkbook);
        }

        /// <summary>
        /// Lets a stored part name only the product's own types and the plain framework types that
        /// its saved objects hold, so a tampered part can't have any other type built.
        /// </summary>
        private sealed class StoredTypeBinder : SerializationBinder
        {
            /// <summary>
            /// Matched against FullName, so generic definitions appear with their backtick arity
            /// and nested types with a plus sign; type arguments are checked separately.
            /// </summary>
            private static readonly HashSet<string> FrameworkTypeNames = new HashSet<string>
            {
                "System.String", "System.Decimal", "System.DateTime", "System.TimeSpan", "System.Guid",
                "System.UnitySerializationHolder", "System.IO.MemoryStream", "System.Drawing.Bitmap", "System.Windows.Rect",
                "System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2", "System.Collections.Generic.HashSet`1",
                "System.Collections.Generic.KeyValuePair`2", "System.Collections.Generic.GenericEqualityComparer`1",
                "System.Collections.Generic.ObjectEqualityComparer`1", "System.Collections.Generic.EnumEqualityComparer`1",
                "System.Collections.ObjectModel.ObservableCollection`1", "System.Collections.ObjectModel.ObservableCollection`1+SimpleMonitor"
            };

            /// <summary>
            /// Resolves the name the stream carries; an unresolvable or disallowed type throws a
            /// SerializationException, which the load method catches, ending the load.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !IsStoredType(type))
                {
                    throw new SerializationException("The stored type " + typeName + " is not allowed.");
                }

                return type;
            }

            /// <summary>
            /// Recurses through arrays and constructed generics. For example, Dictionary&lt;string,
            /// X[]&gt; with X under Ixvatro passes: the definition Dictionary`2 is listed, string
            /// is listed, and X[] reduces to X.
            /// </summary>
            private static bool IsStoredType(Type type)
            {
                if (type.HasElementType)
                {
                    return IsStoredType(type.GetElementType());
                }

                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    return IsStoredType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsStoredType);
                }

                // Primitives and enums pass whatever assembly they come from, as does any type
                // whose full name starts with the product prefix.
                return type.IsPrimitive || type.IsEnum || type.FullName.StartsWith("Ixvatro.", StringComparison.Ordinal) || FrameworkTypeNames.Contains(type.FullName);
            }
        }
    }
}
