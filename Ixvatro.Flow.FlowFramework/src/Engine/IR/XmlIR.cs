/*
 * The first representation of a compile job: the markup files to compile, each with its kind, the
 * schema set read from the XSD they are validated against, and the compiler settings handed on to
 * later phases.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Ixvatro.Flow.FlowFramework.Engine.IR
{
    public class XmlIR : IIR
    {
        /// <summary>
        /// Reads the schema at xsdPath; a missing or empty path leaves SchemaSet null.
        /// </summary>
        public XmlIR(string xsdPath)
        {
            XsdPath = xsdPath;
            BimlFiles = new Collection<BimlFile>();
            CompilerSettings = new Dictionary<string, object>();
            CacheDocuments = true;
            if (!string.IsNullOrEmpty(xsdPath) && File.Exists(xsdPath))
            {
                SchemaSet = new XmlSchemaSet();
                using (XmlReader reader = XmlReader.Create(xsdPath))
                {
                    SchemaSet.Add(null, reader);
                }

                SchemaSet.Compile();
            }
        }

        public string Name
        {
            get { return "XmlIR"; }
        }

        public string XsdPath { get; private set; }

        public XmlSchemaSet SchemaSet { get; private set; }

        /// <summary>
        /// Whether the files added keep their parsed documents.
        /// </summary>
        public bool CacheDocuments { get; set; }

        public Collection<BimlFile> BimlFiles { get; private set; }

        public IDictionary<string, object> CompilerSettings { get; private set; }

        public void AddXml(string filePath, XmlIRDocumentType documentType, bool cacheDocument)
        {
            AddXml(new BimlFile(documentType, filePath, cacheDocument, false));
        }

        public void AddXml(BimlFile bimlFile)
        {
            bimlFile.IsInXmlIR = true;
            BimlFiles.Add(bimlFile);
        }

        /// <summary>
        /// A copy holding the same files and schema and a copy of the settings.
        /// </summary>
        public object Clone()
        {
            var clone = (XmlIR)MemberwiseClone();
            clone.BimlFiles = new Collection<BimlFile>(BimlFiles.ToList());
            clone.CompilerSettings = new Dictionary<string, object>(CompilerSettings);
            return clone;
        }
    }
}
