/*
 * Checks one markup definition against an XmlSchemaSet and forwards every problem to a
 * ValidationReporter. A validator is built either from a BimlFile model object or from a name,
 * path and raw text, and Validate picks its path by which of those was supplied. Both paths parse
 * the text with line info kept, so that parse errors and schema events can carry line and
 * position. They then hand the document to ValidateXDocument, which drives the framework's
 * internal node validator by reflection. Schema events come back through ValidationEventHandler,
 * which reports them either against an annotated framework item or against this file's name and
 * path.
 */
#region Namespaces

using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

using Ixvatro.Flow.FlowFramework.Model;

using XSeverityType = System.Xml.Schema.XmlSeverityType;

#endregion

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public class BimlFileValidator
    {
        #region Fields

        /// <summary>
        /// Set only by the BimlFile constructor; when it is non-null it takes precedence over the
        /// name, path and content fields, which only the other constructor fills.
        /// </summary>
        private readonly BimlFile _bimlFile;
        private readonly string _bimlFileContent;
        private readonly ValidationReporter _validationReporter;
        private readonly XmlSchemaSet _schemaSet;
        private readonly string _bimlFileName;
        private readonly string _bimlFilePath;

        #endregion

        #region Properties

        /// <summary>
        /// Falls back to the name passed to the text constructor when no BimlFile was given; used
        /// when reporting schema events that carry no framework item.
        /// </summary>
        private string BimlFileName
        {
            get { return _bimlFile == null ? _bimlFileName : _bimlFile.Name; }
        }

        /// <summary>
        /// Chosen the same way as BimlFileName, so findings name the right file with either
        /// constructor.
        /// </summary>
        private string BimlFilePath
        { 
            get { return _bimlFile == null ? _bimlFilePath : _bimlFile.FilePath; }
        }
        #endregion

        #region Static Entry Points

        public static void Validate(ValidationReporter validationReporter, BimlFile bimlFile, XmlSchemaSet schemaSet)
        {
            var validator = new BimlFileValidator(validationReporter, bimlFile, schemaSet);

            validator.Validate();
        }

        /// <summary>
        /// Returns the parsed document, or null when the text could not be parsed or was null.
        /// </summary>
        public static XDocument Validate(ValidationReporter validationReporter, string bimlFileName, string bimlFilePath, string bimlFileContent, XmlSchemaSet schemaSet)
        {
            var validator = new BimlFileValidator(validationReporter, bimlFileName, bimlFilePath, bimlFileContent, schemaSet);

            return validator.Validate();
        }

        /// <summary>
        /// Uses a private reporter, so the answer reflects only this file's findings and nothing
        /// reaches any caller's reporter.
        /// </summary>
        public static bool HasErrors(BimlFile bimlFile, XmlSchemaSet schemaSet)
        {
            var validationReporter = new ValidationReporter();

            var validator = new BimlFileValidator(validationReporter, bimlFile, schemaSet);

            validator.Validate();

            return validationReporter.HasErrors;
        }

        #endregion

        #region Constructors

        public BimlFileValidator(ValidationReporter validationReporter, string bimlFileName, string bimlFilePath, string bimlFileContent, XmlSchemaSet schemaSet)
        {
            _validationReporter = validationReporter;
            _bimlFileName = bimlFileName;
            _bimlFilePath = bimlFilePath;
            _bimlFileContent = bimlFileContent;
            _schemaSet = schemaSet;
        }

        public BimlFileValidator(ValidationReporter validationReporter, BimlFile bimlFile, XmlSchemaSet schemaSet)
        {
            _bimlFile = bimlFile;
            _validationReporter = validationReporter;
            _schemaSet = schemaSet;
        }

        #endregion

        #region Instance Entry Points

        public XDocument Validate()
        {

            // A BimlFile wins over raw content; when neither was supplied nothing is validated and
            // null is returned.
            if (_bimlFile != null)
            {
                return ValidateBimlFile();
            }

            if (_bimlFileContent != null)
            {
                return ValidateBimlFileContent();
            }

            return null;
        }

        #endregion

        #region Validate BimlFile

        private XDocument ValidateBimlFile()
        {
            // Files with a template are skipped entirely and produce no findings.
            if (!_bimlFile.HasTemplate)
            {
                // When the model cannot supply a loaded XDocument, its Text is parsed here with
                // line info, so positions in parse errors point into that text.
                if (!_bimlFile.IsXDocumentLoadable)
                {
                    try
                    {
                        ValidateXDocument(XDocument.Load(new StringReader(_bimlFile.Text), LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo));
                    }
                    catch (XmlException e)
                    {
                        // XmlException carries the failing line and position; any other exception
                        // is reported with -1, -1, meaning no position.
                        _validationReporter.Report(_bimlFile.Name, _bimlFile.FilePath, e.LineNumber, e.LinePosition, Severity.Error, e, e.Message);
                    }
                    catch (Exception e)
                    {
                        _validationReporter.Report(_bimlFile.Name, _bimlFile.FilePath, -1, -1, Severity.Error, e, e.Message);
                    }
                }
                else
                {
                    try
                    {
                        ValidateXDocument(_bimlFile.XDocument);
                    }
                    catch (Exception e)
                    {
                        _validationReporter.Report(_bimlFile.Name, _bimlFile.FilePath, -1, -1, Severity.Error, e, e.Message);
                    }
                }
            }

            // Always null on this path, even after a successful validation.
            return null;
        }

        #endregion

        #region Validate BimlFileContent

        private XDocument ValidateBimlFileContent()
        {
            // Set only after a successful parse, so a parse error is reported once and schema
            // validation is not attempted.
            var isXmlDataLoaded = false;
            var document = default(XDocument);

            try
            {
                document = XDocument.Load(new StringReader(_bimlFileContent), LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
                isXmlDataLoaded = true;
            }
            catch (XmlException e)
            {
                _validationReporter.Report(_bimlFileName, _bimlFilePath, e.LineNumber, e.LinePosition, Severity.Error, e, e.Message);
            }

            if (isXmlDataLoaded)
            {
                try
                {
                    ValidateXDocument(document);
                }
                catch (Exception e)
                {
                    // Exceptions from validation itself, including reflection failures in
                    // ValidateXDocument, end up here with no position.
                    _validationReporter.Report(_bimlFileName, _bimlFilePath, -1, -1, Severity.Error, e, e.Message);
                }
            }

            // Null when parsing failed; otherwise the parsed document, even if it had schema
            // errors.
            return document;
        }

        #endregion

        #region Validate XDocument

        private void ValidateXDocument(XDocument document)
        {
            // The XNodeValidator class is an internal helper class used by XDocument and XElement.

            var systemXmlAssembly = typeof(XDocument).Assembly;

            // Looked up by full name in the System.Xml.Linq assembly because the type is not
            // public.
            var validatorType = systemXmlAssembly.GetType("System.Xml.Schema.XNodeValidator");

            // Constructed with the schema set and this instance's handler, so every schema error
            // and warning is routed to ValidationEventHandler.
            var validator = Activator.CreateInstance(validatorType, _schemaSet, new ValidationEventHandler(ValidationEventHandler));

            var validateMethod = validator.GetType().GetMethod("Validate", BindingFlags.Instance | BindingFlags.Public);

            if (validateMethod != null)
            {
                // Invoked with the document, then null and false for the remaining two parameters;
                // if no public Validate method is found, nothing is validated and no error is
                // raised.
                validateMethod.Invoke(validator, new object[] { document, null, false });
            }

            // Clear the internal StringBuilder of the inner validator with reflection.
            var validatorInfoField = validator.GetType().GetField("validator", BindingFlags.Instance | BindingFlags.NonPublic);

            // Each reflection step is null-checked; if a field is not found, the clearing is
            // skipped silently and the reported findings are unaffected.
            if (validatorInfoField != null)
            {
                var validatorInfoInstance = validatorInfoField.GetValue(validator);

                if (validatorInfoInstance != null)
                {
                    var stringBuilderFieldInfo = validatorInfoInstance.GetType().GetField("textValue", BindingFlags.Instance | BindingFlags.NonPublic);

                    if (stringBuilderFieldInfo != null)
                    {
                        var stringBuilder = stringBuilderFieldInfo.GetValue(validatorInfoInstance) as StringBuilder;

                        if (stringBuilder != null)
                        {
                            stringBuilder.Clear();
                        }
                    }
                }
            }
        }

        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // Senders are the XObjects being validated; with line info loaded they also implement
            // IXmlLineInfo.
            var xObject = sender as XObject;

            if (xObject != null)
            {
                var frameworkItem = xObject.Annotation<IFrameworkItem>();

                var itemFilePath = xObject.Annotation<string>();

                // Both annotations must be present, the framework item and a string used as its
                // file path; the finding is then reported against that item with a generic code
                // instead of a line position.
                if (frameworkItem != null && itemFilePath != null)
                {
                    // Severities other than Error and Warning are not reported, but the method
                    // still returns here.
                    switch (e.Severity)
                    {
                        case XSeverityType.Error:
                            _validationReporter.Report(frameworkItem, itemFilePath, Severity.Error, ValidationCode.ErrorGeneric, e.Message);
                            break;

                        case XSeverityType.Warning:
                            _validationReporter.Report(frameworkItem, itemFilePath, Severity.Warning, ValidationCode.WarningGeneric, e.Message);
                            break;
                    }

                    return;
                }
            }

            // Fallback for unannotated nodes: the position comes from the node's line info, and
            // stays -1 when the sender has none.
            var xmlLineInfo = sender as IXmlLineInfo;

            var lineNumber = -1;
            var linePosition = -1;

            if (xmlLineInfo != null)
            {
                lineNumber = xmlLineInfo.LineNumber;
                linePosition = xmlLineInfo.LinePosition;
            }

            // Resolved through the properties so that both constructors report under the right
            // name.
            var fileName = BimlFileName;
            var filePath = BimlFilePath;

            switch (e.Severity)
            {
                case XSeverityType.Error:
                    _validationReporter.Report(fileName, filePath, lineNumber, linePosition, Severity.Error, e.Exception, e.Message);
                    break;

                case XSeverityType.Warning:
                    _validationReporter.Report(fileName, filePath, lineNumber, linePosition, Severity.Warning, e.Exception, e.Message);
                    break;
            }
        }

        #endregion
    }
}
