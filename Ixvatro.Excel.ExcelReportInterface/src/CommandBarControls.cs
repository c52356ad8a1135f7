/*
 * Adds controls, buttons and popups to an Office command bar and retrieves controls by name,
 * always handing back this layer's wrapper types. Each add maps the reporting ControlType to
 * Office's control type through EnumMapper, then calls the Office Add with only the type and the
 * last argument set. The collection is fixed at construction. When it is missing, the indexer
 * throws, while the Add methods return null.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    /// <summary>
    /// Represents a collection of 2007 Excel commandBarControls.
    /// </summary>
    public class CommandBarControls : Ixvatro.ReportInterface.CommandBarControls
    {
        private readonly Microsoft.Office.Core.CommandBarControls _commandBarControls;

        /// <summary>
        /// Initializes a new instance of the CommandBarControls class.
        /// </summary>
        /// <param name="commandBarControls">A Microsoft.Office.Core.CommandBarControls object used to create a new instance.</param>
        public CommandBarControls(Microsoft.Office.Core.CommandBarControls commandBarControls)
        {
            _commandBarControls = commandBarControls;
        }

        /// <summary>
        /// Gets the name of the command bar to afford index name access.
        /// </summary>
        /// <value>
        /// The name of the command bar.
        /// </value>
        /// <returns>A command bar.</returns>
        public override Ixvatro.ReportInterface.CommandBarControl this[string index]
        {
            get
            {
                if (_commandBarControls == null)
                {
                    throw new ArgumentException("CommandBarControls");
                }
                // The string key is passed unchanged to the Office indexer, which resolves it, and
                // a new wrapper is made on every read.
                return new CommandBarControl(_commandBarControls[index]);
            }
        }

        /// <summary>
        /// Adds a new control to the command bar.
        /// </summary>
        /// <param name="type">A ControlType value specifying the type of control to add.</param>
        /// <returns>The new control (either a CommandBarControl or CommandBarButton).</returns>
        public override Ixvatro.ReportInterface.CommandBarControl Add(Ixvatro.ReportInterface.ControlType type)
        {
            if (_commandBarControls == null)
            {
                return null;
            }

            // Type.Missing leaves id, parameter and position to Office. The last argument,
            // Office's Temporary flag, is true, so the control is not kept once the application
            // closes.
            return new CommandBarControl(_commandBarControls.Add(EnumMapper.ControlTypeToMsoControlType(type), Type.Missing, Type.Missing, Type.Missing, true));
        }

        /// <summary>
        /// Adds a new button to the command bar.
        /// </summary>
        /// <param name="type">A ControlType value specifying the type of control to add.</param>
        /// <returns>The new button.</returns>
        public override Ixvatro.ReportInterface.CommandBarButton AddButton(Ixvatro.ReportInterface.ControlType type)
        {
            if (_commandBarControls == null)
            {
                return null;
            }

            // The as cast gives null when the created Office control is not a button, for example
            // when the mapped type makes a popup, and that null is then passed to the
            // CommandBarButton wrapper.
            return new CommandBarButton(_commandBarControls.Add(EnumMapper.ControlTypeToMsoControlType(type), Type.Missing, Type.Missing, Type.Missing, true) as Microsoft.Office.Core.CommandBarButton);
        }

        /// <summary>
        /// Adds a new popup to the command bar.
        /// </summary>
        /// <param name="type">A ControlType value specifying the type of control to add.</param>
        /// <returns>The new popup.</returns>
        public override Ixvatro.ReportInterface.CommandBarPopup AddPopup(Ixvatro.ReportInterface.ControlType type)
        {
            if (_commandBarControls == null)
            {
                return null;
            }
            // Follows the same pattern as AddButton: the new control is cast to an Office popup,
            // which gives null when the type created something else.
            return
                new CommandBarPopup(
                    _commandBarControls.Add(EnumMapper.ControlTypeToMsoControlType(type), Type.Missing, Type.Missing,
                                            Type.Missing, true) as Microsoft.Office.Core.CommandBarPopup);
        }
    }
}
