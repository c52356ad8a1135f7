/*
 * Stand-in for Office interop: the command bars (menus and context menus) of the in-memory Excel.
 * A bar is made the first time its name is asked for; the Standard bar holds Quick Print (id 2521),
 * enabled, as in Excel while no cell is being edited. FindControl searches every bar and popup.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// The command bars, by name.
    /// </summary>
    public class OfficeCommandBars : CommandBars
    {
        private readonly Dictionary<string, OfficeCommandBar> _bars = new Dictionary<string, OfficeCommandBar>(StringComparer.OrdinalIgnoreCase);

        public OfficeCommandBars()
        {
            this["Standard"].Controls.Add(MsoControlType.msoControlButton, 2521, null, null, null);
        }

        public CommandBar this[object Index]
        {
            get
            {
                string name = Arguments.ToText(Index);
                OfficeCommandBar bar;
                if (!_bars.TryGetValue(name, out bar))
                {
                    bar = new OfficeCommandBar(name);
                    _bars.Add(name, bar);
                }
                return bar;
            }
        }

        /// <summary>
        /// The first control, on any bar or popup, that matches every criterion given: control
        /// type, id, tag and visibility; null when none does.
        /// </summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible)
        {
            foreach (OfficeCommandBar bar in _bars.Values)
            {
                OfficeCommandBarControl found = Find((OfficeCommandBarControls)bar.Controls, Type, Id, Tag, Visible);
                if (found != null) return found;
            }
            return null;
        }

        private static OfficeCommandBarControl Find(OfficeCommandBarControls controls, object type, object id, object tag, object visible)
        {
            foreach (OfficeCommandBarControl control in controls)
            {
                if ((Arguments.IsMissing(type) || (int)control.Type == Convert.ToInt32(type))
                    && (Arguments.IsMissing(id) || control.Id == Convert.ToInt32(id))
                    && (Arguments.IsMissing(tag) || control.Tag == Convert.ToString(tag))
                    && (Arguments.IsMissing(visible) || control.Visible == Convert.ToBoolean(visible)))
                    return control;
                OfficeCommandBarPopup popup = control as OfficeCommandBarPopup;
                OfficeCommandBarControl inner = popup == null ? null : Find((OfficeCommandBarControls)popup.Controls, type, id, tag, visible);
                if (inner != null) return inner;
            }
            return null;
        }

        public event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;
    }
}
