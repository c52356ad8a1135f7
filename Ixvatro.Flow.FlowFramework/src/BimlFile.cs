/*
 * One markup file of a model: its path, its kind (source, include, template), its text and the
 * XML document parsed from that text. The text is read from disk on first use unless it was given
 * in memory. When the document is cached, model edits go into it and the text follows it; setting
 * the text drops the cached document. A file whose text holds script blocks has a template, and
 * the template directive's tier attribute orders the file among others. A cached document is
 * annotated with its file. Parse state changes are
 * raised as events for the weak event managers and the engine.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.ComponentModel;

namespace Ixvatro.Flow.FlowFramework
{
    public class BimlFile : VulcanNotifyPropertyChanged, IFlowFileChanged
    {
        private static readonly Regex TierPattern = new Regex(@"<#@\s*template\b[^#]*\btier\s*=\s*""(-?\d+)""", RegexOptions.IgnoreCase);

        private XmlIRDocumentType _emitType;
        private string _text;
        private XDocument _xDocument;
        private bool _isXDocumentChanged;
        private bool _isDirty;
        private bool _isParseable = true;
        private bool _isParsePending;
        private bool _hasTemplate;

        /// <summary>
        /// An in-memory file holding an empty Biml root element.
        /// </summary>
        public BimlFile(XmlIRDocumentType emitType)
            : this(emitType, null, true, new XDocument(new XElement("Biml")))
        {
            IsInMemoryOnly = true;
        }

        /// <summary>
        /// A file on disk whose document is cached, so the engine can edit it.
        /// </summary>
        public BimlFile(XmlIRDocumentType emitType, string filePath)
            : this(emitType, filePath, true, false)
        {
        }

        public BimlFile(XmlIRDocumentType emitType, string filePath, bool cacheDocument, XDocument xDocument)
            : this(emitType, filePath, cacheDocument, false)
        {
            _xDocument = xDocument;
            _isXDocumentChanged = xDocument != null;
            Annotate(xDocument);
            _hasTemplate = ComputeHasTemplate();
        }

        public BimlFile(XmlIRDocumentType emitType, string filePath, bool cacheDocument, bool isDirty)
        {
            _emitType = emitType;
            FilePath = filePath;
            CachingDocument = cacheDocument;
            _isDirty = isDirty;
            IsInXmlIR = true;
            TemplateExpansionValidationReporter = new ValidationReporter();
        }

        public event EventHandler<EventArgs> ParseableChanged;

        public event EventHandler<EventArgs> ParsePendingChanged;

        public event EventHandler<EventArgs> FromTemplateChanged;

        public event EventHandler<BimlFileTextChangedEventArgs> TextChanged;

        public string FilePath { get; private set; }

        /// <summary>
        /// File name without folder; null for a file without path.
        /// </summary>
        public string Name
        {
            get { return string.IsNullOrEmpty(FilePath) ? null : Path.GetFileName(FilePath); }
        }

        public XmlIRDocumentType EmitType
        {
            get { return _emitType; }
            set
            {
                if (_emitType != value)
                {
                    var oldValue = _emitType;
                    _emitType = value;
                    VulcanOnPropertyChanged("EmitType", oldValue, value);
                }
            }
        }

        /// <summary>
        /// When true the parsed document is kept, model edits are written into it and Text is
        /// produced from it.
        /// </summary>
        public bool CachingDocument { get; set; }

        public bool IsInMemoryOnly { get; set; }

        public bool IsInXmlIR { get; set; }

        /// <summary>
        /// Text fixed in memory; when set, it is the file's text and the disk is not read.
        /// </summary>
        public string StaticText
        {
            get { return _staticText; }
            set
            {
                _staticText = value;
                IsInMemoryOnly = true;
                Text = value;
            }
        }

        private string _staticText;

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    VulcanOnPropertyChanged("IsDirty", !value, value);
                }
            }
        }

        public bool IsParseable
        {
            get { return _isParseable; }
            set
            {
                if (_isParseable != value)
                {
                    _isParseable = value;
                    Raise(ParseableChanged);
                }
            }
        }

        public bool IsParsePending
        {
            get { return _isParsePending; }
            set
            {
                if (_isParsePending != value)
                {
                    _isParsePending = value;
                    Raise(ParsePendingChanged);
                }
            }
        }

        /// <summary>
        /// True when the text contains script blocks that must be expanded before parsing.
        /// </summary>
        public bool HasTemplate
        {
            get
            {
                ReadTextIfNeeded();
                return _hasTemplate;
            }
        }

        /// <summary>
        /// The tier attribute of the template directive, 0 when there is none.
        /// </summary>
        public int Tier
        {
            get
            {
                Match match = TierPattern.Match(Text ?? string.Empty);
                return match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
            }
        }

        /// <summary>
        /// Collects what expanding this file's template reports.
        /// </summary>
        public ValidationReporter TemplateExpansionValidationReporter { get; private set; }

        public string Text
        {
            get
            {
                if (_isXDocumentChanged && _xDocument != null)
                {
                    _text = _xDocument.ToString(SaveOptions.DisableFormatting);
                    _isXDocumentChanged = false;
                }

                ReadTextIfNeeded();
                return _text;
            }

            set
            {
                if (_text != value || _isXDocumentChanged)
                {
                    _text = value;
                    _xDocument = null;
                    _isXDocumentChanged = false;
                    IsDirty = true;
                    UpdateHasTemplate();
                    OnTextChanged(BimlFileTextChangedSource.RawText);
                }
            }
        }

        /// <summary>
        /// The document parsed from Text with line information and whitespace kept; cached when
        /// CachingDocument is set. Null when the text is not well-formed XML.
        /// </summary>
        public XDocument XDocument
        {
            get
            {
                if (_xDocument != null)
                {
                    return _xDocument;
                }

                XDocument document = TryLoad(Text);
                if (CachingDocument)
                {
                    _xDocument = document;
                    Annotate(document);
                }

                return document;
            }
        }

        public XElement RootXElement
        {
            get
            {
                XDocument document = XDocument;
                return document == null ? null : document.Root;
            }
        }

        public bool IsXDocumentLoadable
        {
            get { return _xDocument != null || TryLoad(Text) != null; }
        }

        /// <summary>
        /// Writes the text to FilePath and marks the file clean.
        /// </summary>
        public void Save()
        {
            if (!IsInMemoryOnly && !string.IsNullOrEmpty(FilePath))
            {
                File.WriteAllText(FilePath, Text);
            }

            IsDirty = false;
        }

        /// <summary>
        /// Called after model edits were written into the cached document, so Text follows it.
        /// </summary>
        public void NotifyXDocumentChanged()
        {
            _isXDocumentChanged = true;
            IsDirty = true;
            OnTextChanged(BimlFileTextChangedSource.XDocument);
        }

        public override string ToString()
        {
            return FilePath ?? string.Empty;
        }

        /// <summary>
        /// Marks a cached document with this file, so edits found through any of its elements can
        /// be reported to the file.
        /// </summary>
        private void Annotate(XDocument document)
        {
            if (document != null)
            {
                document.RemoveAnnotations<BimlFile>();
                document.AddAnnotation(this);
            }
        }

        private void ReadTextIfNeeded()
        {
            if (_text == null && _xDocument == null && !IsInMemoryOnly && !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath))
            {
                _text = File.ReadAllText(FilePath);
                _hasTemplate = ComputeHasTemplate();
            }
        }

        private bool ComputeHasTemplate()
        {
            string text = _xDocument != null && _text == null ? _xDocument.ToString() : _text;
            return text != null && text.Contains("<#");
        }

        private void UpdateHasTemplate()
        {
            bool hasTemplate = ComputeHasTemplate();
            if (hasTemplate != _hasTemplate)
            {
                _hasTemplate = hasTemplate;
                Raise(FromTemplateChanged);
            }
        }

        private void OnTextChanged(BimlFileTextChangedSource source)
        {
            if (TextChanged != null)
            {
                TextChanged(this, new BimlFileTextChangedEventArgs(source));
            }
        }

        private void Raise(EventHandler<EventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static XDocument TryLoad(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            try
            {
                return XDocument.Load(new StringReader(text), LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
