/*
 * Thin adapters for Excel icon sets, Office document properties, custom XML parts and toolbar
 * controls. Each one keeps a single object given to its constructor and forwards to it, wrapping
 * results in this assembly's types. Missing-object handling differs by class: IconSets returns -1
 * or null, DocumentProperties throws, CustomXmlPart has no guard, and CommandBarControl returns
 * null or false and ignores writes.
 */
using System;
using M = Microsoft.Office.Core;
using R = Ixvatro.ReportInterface;
using X = Microsoft.Office.Interop.Excel;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class IconSets : R.IconSets
    {
        public IconSets(X.IconSets iconSets)
        {
            _iconSets = iconSets;
        }

        /// <summary>
        /// Reports -1 rather than 0 when no collection is wrapped.
        /// </summary>
        public override int Count
        {
            get
            {
                if (_iconSets == null)
                    return -1;

                return _iconSets.Count;
            }
        }

        public override R.IconSet this[int index]
        {
            get
            {
                if (_iconSets == null)
                    return null;

                // The "as" cast gives null when the item is not an IconSet, and the wrapper then
                // holds null.
                return new IconSet(_iconSets[index] as X.IconSet);
            }
        }

        /// <summary>
        /// The report-level enum is mapped to Excel's icon-set value through EnumMapper before the
        /// lookup.
        /// </summary>
        public override R.IconSet this[R.IconSetImages index]
        {
            get
            {
                if (_iconSets == null)
                    return null;

                return new IconSet(_iconSets[EnumMapper.IconSetImagesToXlIconSet(index)] as X.IconSet);
            }
        }

        private readonly X.IconSets _iconSets;
    }

    public class DocumentProperties : R.DocumentProperties
    {
        public DocumentProperties(M.DocumentProperties documentProperties)
        {
            _documentProperties = documentProperties;
        }

        /// <summary>
        /// Throws ArgumentException when nothing is wrapped; otherwise Office resolves the property
        /// by name.
        /// </summary>
        public override R.DocumentProperty this [string index]
        {
            get
            {
                if (_documentProperties == null)
                    throw new ArgumentException("DocumentProperties");

                return new DocumentProperty(_documentProperties[index]);
            }
        }

        private readonly M.DocumentProperties _documentProperties;
    }

    public class CustomXmlPart : R.CustomXmlPart
    {
        public CustomXmlPart(M.CustomXMLPart customXmlPart)
        {
            _customXmlPart = customXmlPart;
        }

        /// <summary>
        /// Has no null guard, and builds a new node wrapper on every read.
        /// </summary>
        public override R.CustomXmlNode DocumentElement
        {
            get
            {
                return new CustomXmlNode(_customXmlPart.DocumentElement);
            }
        }

        private M.CustomXMLPart _customXmlPart;
    }

    public class CommandBarControl : R.CommandBarControl
    {
        public CommandBarControl(M.CommandBarControl commandBarControl)
        {
            this._commandBarControl = commandBarControl;
        }

        /// <summary>
        /// Does nothing when no control is wrapped.
        /// </summary>
        public override void Delete()
        {
            if (_commandBarControl == null)
                return;

            _commandBarControl.Delete();
        }

        public override string Tag
        {
            get
            {
                if (_commandBarControl == null)
                    return null;

                return _commandBarControl.Tag;
            }
            set
            {
                if (_commandBarControl == null)
                    return;

                _commandBarControl.Tag = value;
            }
        }

        /// <summary>
        /// Reads as false when no control is wrapped; BeginGroup below behaves the same way.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                if (_commandBarControl == null)
                    return false;

                return _commandBarControl.Enabled;
            }
            set
            {
                if (_commandBarControl == null)
                    return;

                _commandBarControl.Enabled = value;
            }
        }

        public override string Caption
        {
            get
            {
                if (_commandBarControl == null)
                    return null;

                return _commandBarControl.Caption;
            }
            set
            {
                if (_commandBarControl == null)
                    return;

                _commandBarControl.Caption = value;
            }
        }

        public override bool BeginGroup
        {
            get
            {
                if (_commandBarControl == null)
                    return false;

                return _commandBarControl.BeginGroup;
            }
            set
            {
                if (_commandBarControl == null)
                    return;

                _commandBarControl.BeginGroup = value;
            }
        }

        private readonly M.CommandBarControl _commandBarControl;
    }
}
