/*
 * Stand-in for Office interop: the controls of an in-memory command bar or popup. Add makes a
 * button or a popup, at the end or before a 1-based position; a control is found by caption or
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace OfficeStandIn
{
    /// <summary>
    /// The controls of a bar or popup, in menu order.
    /// </summary>
    public class OfficeCommandBarControls : CommandBarControls
    {
        private readonly List<OfficeCommandBarControl> _controls = new List<OfficeCommandBarControl>();

        public int Count
        {
            get { return _controls.Count; }
        }

        /// <summary>
        /// Adds a control of the given type (a button when missing). A custom control has id 1.
        /// </summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            MsoControlType type = (MsoControlType)Arguments.ToInt(Type, (int)MsoControlType.msoControlButton);
            OfficeCommandBarControl control;
            if (type == MsoControlType.msoControlButton) control = new OfficeCommandBarButton(this);
            else if (type == MsoControlType.msoControlPopup) control = new OfficeCommandBarPopup(this);
            else throw Arguments.Error("Unsupported control type " + type + ".");
            control.Id = Arguments.ToInt(Id, 1);
            control.Parameter = Arguments.ToText(Parameter);
            control.Temporary = Arguments.ToBool(Temporary, false);

            int before = Arguments.ToInt(Before, _controls.Count + 1);
            _controls.Insert(Math.Max(0, Math.Min(before - 1, _controls.Count)), control);
            return control;
        }

        public CommandBarControl this[object Index]
        {
            get
            {
                OfficeCommandBarControl control = Index is string ? _controls.Find(c => string.Equals(c.Caption, (string)Index, StringComparison.OrdinalIgnoreCase))
                    : Arguments.ToInt(Index, 0) >= 1 && Arguments.ToInt(Index, 0) <= _controls.Count ? _controls[Arguments.ToInt(Index, 0) - 1] : null;
                if (control == null) throw Arguments.BadIndex(Index);
                return control;
            }
        }

        internal void Remove(OfficeCommandBarControl control)
        {
            _controls.Remove(control);
        }

        public IEnumerator GetEnumerator()
        {
            return _controls.ToArray().GetEnumerator();
        }
    }
}
