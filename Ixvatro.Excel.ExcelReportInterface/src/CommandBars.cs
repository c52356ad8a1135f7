/*
 * Adapts the Office command bar collection to the report interface, looking up bars by name and
 * finding controls by id. A found control is returned either as a generic control wrapper or as a
 * button wrapper. Initialize is unsupported.
 */
using System;

namespace Ixvatro.Excel.ExcelReportInterface
{
    public class CommandBars : Ixvatro.ReportInterface.CommandBars
    {
        private readonly Microsoft.Office.Core.CommandBars _commandBars;

        public CommandBars(Microsoft.Office.Core.CommandBars commandBars)
        {
            _commandBars = commandBars;
        }

        /// <summary>
        /// Gives outside code a public way to raise the inherited OnUpdate.
        /// </summary>
        public void CommandBarsOnUpdate()
        {
            OnUpdate();
        }

        public override Ixvatro.ReportInterface.CommandBars Initialize(object commandBars)
        {
            throw new NotSupportedException();
        }

        // CommandBar _CommandBars
        public override Ixvatro.ReportInterface.CommandBar this[string index]
        {
            // Unlike FindControl, there is no null check here, and a new CommandBar wrapper is
            // built on each access.
            get { return new CommandBar(_commandBars[index]); }
        }

        // FindControl _CommandBars
        public override Ixvatro.ReportInterface.CommandBarControl FindControl(object type, int id, object tag, bool? visible)
        {
            // Each null argument becomes Type.Missing, so COM treats that optional parameter as
            // omitted rather than receiving a null. The id is always passed as given.
            return _commandBars == null
                ? null
                : new CommandBarControl(_commandBars.FindControl(type ?? Type.Missing, id, tag ?? Type.Missing,
                    visible ?? Type.Missing));
        }

        /// <summary>
        ///     Returns <see cref="CommandBarButton" /> class. This method wraps the call to
        ///     <see cref="CommandBars.FindControl" /> and returns back a <see cref="CommandBarButton" /> instead of a
        ///     <see cref="CommandBarControl" />.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="tag"></param>
        /// <param name="visible"></param>
        /// <returns></returns>
        public override Ixvatro.ReportInterface.CommandBarButton FindControlButton(object type, int id, object tag, bool? visible)
        {
            // The as-cast yields null when the found control is not a button, or when nothing was
            // found. That null is still wrapped in a new CommandBarButton rather than returned as
            // null.
            return _commandBars == null
                ? null
                : new CommandBarButton(_commandBars.FindControl(type ?? Type.Missing, id, tag ?? Type.Missing, visible ?? Type.Missing)
                    as Microsoft.Office.Core.CommandBarButton);
        }
    }
}
