/*
 * Adapts an Office command bar button to the reporting interface's button type, so report code can
 * read and change its caption, tag, tooltip, grouping, enabled and visible state, and can run it.
 * Initialize stores the Office object using an as cast, and every member reads or writes through
 * that one field. Until Initialize receives a real Office button, getters return null or false,
 * and setters and Execute do nothing. A click handler forwards Office's cancel flag to the base
 * class's OnClicked.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
    /// <summary>
    /// Represents a button on a command bar in a 2007 Excel.xlsm.
    /// </summary>
    public class CommandBarButton : Ixvatro.ReportInterface.CommandBarButton
    {
        /// <summary>
        /// Holds the wrapped Office button. It is null before Initialize runs and also after
        /// Initialize is given an object of another type, so every member checks it before use.
        /// </summary>
        private Microsoft.Office.Core.CommandBarButton _commandBarButton;

        /// <summary>
        /// Wraps the Office button and forwards its clicks to OnClicked.
        /// </summary>
        public CommandBarButton(Microsoft.Office.Core.CommandBarButton commandBarButton)
        {
            Initialize(commandBarButton);
            if (_commandBarButton != null)
            {
                _commandBarButton.Click += CommandBarButtonClick;
            }
        }

        /// <summary>
        /// Deletes the control.
        /// </summary>
        public override void Delete()
        {
            if (_commandBarButton != null)
            {
                _commandBarButton.Delete();
            }
        }

        /// <summary>
        /// Deletes the control; a temporary delete lasts until the application closes.
        /// </summary>
        public override void Delete(bool temporary)
        {
            if (_commandBarButton != null)
            {
                _commandBarButton.Delete(temporary);
            }
        }

        /// <summary>
        ///  Initializes a new instance of the CommandBarButton class with the specified emulated command bar button item.
        /// </summary>
        /// <param name="commandBarButton">An emulated command bar button item used to create a new instance.</param>
        /// <returns>A command bar button.</returns>
        public sealed override Ixvatro.ReportInterface.CommandBarButton Initialize(object commandBarButton)
        {
            // The as cast yields null instead of throwing when the argument is not an Office
            // CommandBarButton, so a wrong object leaves the wrapper inert rather than failing
            // here.
            _commandBarButton = commandBarButton as Microsoft.Office.Core.CommandBarButton;
            // Returning this lets the call be chained onto the wrapper that receives it.
            return this;
        }

        /// <summary>
        /// The signature matches the Office button's click event: the control plus a by-ref cancel
        /// flag. The flag is passed on to OnClicked by ref, so a handler that sets it cancels
        /// Office's default action.
        /// </summary>
        private void CommandBarButtonClick(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancelDefault)
        {
            OnClicked(ref cancelDefault);
        }

        /// <summary>
        /// Gets or sets a tag value.
        /// </summary>
        /// <value>
        /// The tag value.
        /// </value>
        public override string Tag
        {
            get
            {
                // Null here signals that no Office button is wrapped; the other string properties
                // follow the same rule.
                return _commandBarButton == null ? null : _commandBarButton.Tag;
            }
            set
            {
                if (_commandBarButton != null)
                {
                    _commandBarButton.Tag = value;
                }
            }
        }

        /// <summary>
        /// Executes the control.
        /// </summary>
        public override void Execute()
        {
            // With no wrapped button, Execute does nothing, matching the setters, which also skip
            // the write in that case.
            if (_commandBarButton != null)
            {
                _commandBarButton.Execute();
            }
        }

        /// <summary>
        /// Gets or sets the caption of the control.
        /// </summary>
        /// <value>
        /// The caption of the control.
        /// </value>
        public override string Caption
        {
            get
            {
                return _commandBarButton == null ? null : _commandBarButton.Caption;
            }
            set
            {
                if (_commandBarButton != null)
                {
                    _commandBarButton.Caption = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies whether the control is grouped with the previous control.
        /// </summary>
        /// <value>
        /// True to group the control with the previous control.
        /// </value>
        public override bool BeginGroup
        {
            get
            {
                // The && short-circuit reports false without touching the Office object when
                // nothing is wrapped; Enabled and Visible use the same pattern.
                return _commandBarButton != null && _commandBarButton.BeginGroup;
            }
            set
            {
                if (_commandBarButton != null)
                {
                    _commandBarButton.BeginGroup = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies if the control can execute its function.
        /// </summary>
        /// <value>
        /// True to indicate that the control can execute its function.
        /// </value>
        public override bool Enabled
        {
            get
            {
                return _commandBarButton != null && _commandBarButton.Enabled;
            }
            set
            {
                if (_commandBarButton != null)
                {
                    _commandBarButton.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies whether the control is visible.
        /// </summary>
        /// <value>
        /// True to indicate that the control is visible.
        /// </value>
        public override bool Visible
        {
            get
            {
                return _commandBarButton != null && _commandBarButton.Visible;
            }
            set
            {
                if (_commandBarButton != null)
                {
                    _commandBarButton.Visible = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets text that will appear as the tool tip.
        /// </summary>
        /// <value>
        /// The text that will appear as the tool tip.
        /// </value>
        public override string TooltipText
        {
            get
            {
                return _commandBarButton == null ? null : _commandBarButton.TooltipText;
            }
            set
            {
                if (_commandBarButton != null)
                {
                    _commandBarButton.TooltipText = value;
                }
            }
        }
    }
}
