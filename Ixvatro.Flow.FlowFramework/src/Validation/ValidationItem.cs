/*
 * Describes one problem found in a project file: severity, code, phase, message, recommendation,
 * and where it occurred. Constructors build an item from defaults, from a compiler error, from
 * explicit values, or from a framework item. For a framework item, file and position are read from
 * the bound XML node, and the node's owning file is found by walking up parent items. Equals and
 * GetHashCode compare field by field, so identical reports can be deduplicated. ToString renders a
 * single-line description, optionally without file details.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Extensions;

namespace Ixvatro.Flow.FlowFramework.Validation
{
    public class ValidationItem
	{
        #region Public Properties

        /// <summary>
        /// The setter has side effects: an item with a bound XML node overwrites FileName,
        /// FilePath, Line and Offset. Assigning null, or an item with no bound node, keeps the
        /// values already present.
        /// </summary>
        public IFrameworkItem InvalidItem 
        { 
            get
            {
                return this.invalidItem;
            }
            set
            {
                this.invalidItem = value;

                if (this.invalidItem != null && this.invalidItem.BoundXObject != null) 
                {
                    this.FileName = GetBimlFileName(this.invalidItem);
                    this.FilePath = GetBimlFilePath(this.invalidItem);
                    this.Line = this.invalidItem.BoundXObject.LineNumber;
                    this.Offset = this.invalidItem.BoundXObject.LinePosition;
                }
            }
        }
        public string PropertyName { get; set; }        
        public string Message { get; set; }
        public string Recommendation { get; set; }
        public Severity Severity { get; set; }
        public ValidationCode ValidationCode { get; set; }
        public string PhaseName { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public int Line { get; set; }
        public int Offset { get; set; }
        public Exception Exception { get; set; }
        #endregion

        #region Private Members
        private bool showDebug;
        private IFrameworkItem invalidItem;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Line and Offset default to -1 to mean "no position". ToString and the regex template
        /// only use values above zero.
        /// </summary>
        public ValidationItem()
        {
            Severity = Severity.Error;
            ValidationCode = ValidationCode.ErrorGeneric;
            PhaseName = null;
            FilePath = null;
            FileName = null;
            Line = -1;
            Offset = -1;
            PropertyName = null;
            Message = null;
            Recommendation = null;
            InvalidItem = null;
            Exception = null;
        }

        /// <summary>
        /// CompilerError exposes only a file name, so it fills both FileName and FilePath. Only
        /// Warning or Error can result, and ValidationCode stays ErrorGeneric.
        /// </summary>
        public ValidationItem(CompilerError compilerError)
            : this()
        {
            FileName = compilerError.FileName;
            FilePath = compilerError.FileName;
            Line = compilerError.Line;
            Offset = compilerError.Column;
            Severity = compilerError.IsWarning ? Severity.Warning : Severity.Error;
            Message = compilerError.ErrorText;
        }

        /// <summary>
        /// InvalidItem and ValidationCode are left at their defaults (null and ErrorGeneric), so no
        /// location is derived from an item here.
        /// </summary>
        public ValidationItem(string phaseName, string fileName, string filePath, int line, int offset, Severity severity, Exception exception, string message, string recommendation)
            : this()
        {
            this.PhaseName = phaseName;
            this.FileName = fileName;
            this.FilePath = filePath;
            this.Line = line;
            this.Offset = offset;
            this.Severity = severity;
            this.Exception = exception;
            this.Message = message;
            this.Recommendation = recommendation;
        }

        /// <summary>
        /// InvalidItem is assigned before the checks below, so its setter fills in file and
        /// position first. The later steps then refine those values.
        /// </summary>
        public ValidationItem(string phaseName, IFrameworkItem invalidItem, string propertyName, Severity severity, ValidationCode validationCode, string message, string recommendation)
            : this()
        {
            PhaseName = phaseName;
            InvalidItem = invalidItem;
            PropertyName = propertyName;
            Severity = severity;
            ValidationCode = validationCode;
            Message = message;
            Recommendation = recommendation;

            // Uses the item's own BimlFile, overriding the name and path the setter found by
            // walking parents. When the item has none, the values from its nearest ancestor
            // remain.
            if (invalidItem != null && invalidItem.BimlFile != null)
            {
                FileName = invalidItem.BimlFile.Name;
                FilePath = invalidItem.BimlFile.FilePath;
            }

            if (invalidItem != null && invalidItem.BoundXObject != null)
            {
                // For an element, its position (already set by the setter) is replaced by the
                // attribute's only when an attribute named PropertyName exists and has line info.
                // Otherwise the element's own line and column stay.
                XElement element = invalidItem.BoundXObject.XObject as XElement;
                if (element != null)
                {
                    var attribute = PropertyName.IsNullOrWhiteSpace() ? null : element.Attribute(PropertyName);
                    if (attribute != null && attribute.HasLineInfo())
                    {
                        Line = attribute.LineNumber;
                        Offset = attribute.LinePosition;
                    }
                }
                else
                {
                    // A non-element XObject, such as an attribute or text node, supplies its
                    // position directly.
                    Line = invalidItem.BoundXObject.LineNumber;
                    Offset = invalidItem.BoundXObject.LinePosition;
                }
            }
        }
        #endregion

        #region Public Methods
        public override bool Equals(object obj)
        {
            var objAsValidationItem = obj as ValidationItem;
            // Any non-ValidationItem argument, including null, is unequal.
            return objAsValidationItem != null && Equals(objAsValidationItem);
        }

        public bool Equals(ValidationItem validationItem)
        {            
            // InvalidItem is compared by reference because the operator is applied to an interface
            // type. Exception is not compared, so two reports differing only in their exception
            // are equal.
            return PhaseName == validationItem.PhaseName &&
                PropertyName == validationItem.PropertyName &&
                Severity == validationItem.Severity &&
                ValidationCode == validationItem.ValidationCode &&
                Message == validationItem.Message &&
                Recommendation == validationItem.Recommendation &&
                InvalidItem == validationItem.InvalidItem &&
                FileName == validationItem.FileName &&
                FilePath == validationItem.FilePath &&
                Line == validationItem.Line &&
                Offset == validationItem.Offset;
        }

        public string ToString(bool showFileInformation)
        {            
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}:{1}{2}:{3}{4}{5}{6}{7}{8}{9}{10}",
                Severity,
                ValidationCode == ValidationCode.ErrorGeneric ? string.Empty : ValidationCode + " : ",
                InvalidItem != null ? "Node: " + InvalidItem : string.Empty,
                FilePath.IsNullOrWhiteSpace() || !showFileInformation ? string.Empty : " " + FilePath, 
                Line > 0 && showFileInformation ? " Line:" + Line : string.Empty,
                Offset > 0 && showFileInformation ? " Offset:" + Offset : string.Empty,
                InvalidItem == null ? string.Empty : " " + InvalidItem.GetXObjectName(),
                PropertyName.IsNullOrWhiteSpace() ? string.Empty : " Property:" + PropertyName,
                Message.IsNullOrWhiteSpace() ? string.Empty : " " + Message,
                Recommendation.IsNullOrWhiteSpace() ? string.Empty : " " + Recommendation,
                showDebug && Exception != null ? " " + Exception.GetType() + ":" + Exception.Message : string.Empty);
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Sums the hashes of fields that Equals also compares, so equal items always hash alike.
        /// Addition wraps on overflow instead of throwing in the default unchecked context. Line
        /// and Offset are included only when FileName is non-null.
        /// </summary>
        public override int GetHashCode()
        {
            int hashValue = Severity.GetHashCode() + ValidationCode.GetHashCode();
            if (this.FileName != null)
            {
                hashValue += FileName.GetHashCode() + Line.GetHashCode() + Offset.GetHashCode();    
            }

            if (InvalidItem != null)
            {
                hashValue += InvalidItem.GetHashCode();
            }

            if (PropertyName != null) 
            {
                hashValue += PropertyName.GetHashCode();
            }
            
            if (Message != null)
            {
                hashValue += Message.GetHashCode();
            }
            
            if (Recommendation != null)
            {
                hashValue += Recommendation.GetHashCode();
            }

            return hashValue;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the name of the file that the item appears within.  If the item is contained within
        /// another BimlFile, its parent items will be checked until one is found with BimlFile populated.
        /// </summary>
        /// <returns>Returns the name of the file that the item appears within.</returns>
        private static string GetBimlFileName(IFrameworkItem item)
        {
            // Stays empty when no item in the chain has a BimlFile, so FileName becomes an empty
            // string rather than null. That still counts as non-null in GetHashCode.
            string fileName = string.Empty;

            for (IFrameworkItem tempItem = item; tempItem != null; tempItem = tempItem.ParentItem)
            {
                if (tempItem.BimlFile != null)
                {
                    fileName = tempItem.BimlFile.Name;
                    break;
                }
            }

            return fileName;
        }

        /// <summary>
        /// Returns the path of the file that the item appears within.  If the item is contained within another BimlFile,
        /// its parent items will be checked until one is found with BimlFile populated.
        /// </summary>
        /// <returns>Returns the path of the file that the item appears within.</returns>
        private static string GetBimlFilePath(IFrameworkItem item)
        {
            // Walks the same parent chain as GetBimlFileName and stops at the same item, so the
            // returned path always belongs to the same file as the name.
            string filePath = string.Empty;

            for (IFrameworkItem tempItem = item; tempItem != null; tempItem = tempItem.ParentItem)
            {
                if (tempItem.BimlFile != null)
                {
                    filePath = tempItem.BimlFile.FilePath;
                    break;
                }
            }

            return filePath;
        }
        #endregion
	}
}
