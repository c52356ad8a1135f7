/*
 * Wraps a popup menu control so report code can read and change its caption, tag, grouping and
 * enabled state, reach its child controls, or delete it. Every member first checks for a missing
 * popup. In that case getters return null or false, and setters and Delete do nothing, so a
 * wrapper built around null acts as an inert control.
 */
using Ixvatro.ReportInterface;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class CommandBarPopup : Ixvatro.ReportInterface.CommandBarPopup
    {
        private readonly Microsoft.Office.Core.CommandBarPopup _commandBarPopup;

        public CommandBarPopup(Microsoft.Office.Core.CommandBarPopup commandBarPopup)
        {
            _commandBarPopup = commandBarPopup;
        }

        public override Ixvatro.ReportInterface.CommandBarControls Controls
        {
            get 
            { 
                if (_commandBarPopup == null) return null;
                // A fresh CommandBarControls wrapper is built on each read, so two reads give
                // distinct wrapper objects over the same controls.
                return new CommandBarControls(_commandBarPopup.Controls);
            }            
        }

        public override void Delete()
        {
            // Deleting through an empty wrapper is a silent no-op, and this wrapper is not cleared
            // after a real delete either.
            if (_commandBarPopup == null) return;
            _commandBarPopup.Delete();            
        }

        public override string Tag
        {
            get 
            {
                if (_commandBarPopup == null) return null;
                return _commandBarPopup.Tag;    
            }
            set
            {
                if (_commandBarPopup == null) return;
                _commandBarPopup.Tag = value;   
            }
        }

        public override string Caption
        {
            get 
            {
                if (_commandBarPopup == null) return null;
                return _commandBarPopup.Caption;
            }
            set
            {
                if (_commandBarPopup == null) return;
                _commandBarPopup.Caption = value;
            }
        }

        public override bool BeginGroup
        {
            get
            {
                // A false result cannot tell a missing popup from one with no group separator. The
                // same holds for Enabled.
                if (_commandBarPopup == null) return false;
                return _commandBarPopup.BeginGroup;
            }
            set
            {
                if (_commandBarPopup == null) return;
                _commandBarPopup.BeginGroup = value;
            }
        }

        public override bool Enabled
        {
            get
            {
                if (_commandBarPopup == null) return false;
                return _commandBarPopup.Enabled;
            }
            set
            {
                if (_commandBarPopup == null) return;
                _commandBarPopup.Enabled = value;
            }
        }
    }
}
