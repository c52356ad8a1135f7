/*
 * Abstract root of the wrapper over the host spreadsheet application. A concrete subclass binds
 * the raw host object in Initialize and supplies the state and commands: screen updating, event
 * enabling, active objects, dialogs and range intersection. The base class owns twelve events, and
 * each event keeps its handler list in a private delegate field. That field is changed only
 * through lock-free compare-and-swap accessors, and the list is read by a matching public On
 * method. Whatever receives the host's notifications calls the On methods, which forward the
 * wrapped arguments to every subscriber in subscription order.
 */
namespace Ixvatro.ReportInterface
{
    public abstract class Application
    {
        /// <summary>
        /// Backing invocation lists for the events below. Null means no subscribers, and each field
        /// is replaced as a whole, never edited in place.
        /// </summary>
        private SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClickEvent;
        private SheetBeforeRightClickEventHandler SheetBeforeRightClickEvent;
        private SheetChangeEventHandler SheetChangeEvent;
        private SheetPivotTableUpdateEventHandler SheetPivotTableUpdateEvent;
        private SheetSelectionChangeEventHandler SheetSelectionChangeEvent;
        private WorkbookPivotTableOpenConnectionEventHandler WorkbookPivotTableOpenConnectionEvent;
        private WorkbookActivateEventHandler WorkbookActivateEvent;
        private WorkbookBeforeCloseEventHandler WorkbookBeforeCloseEvent;
        private WorkbookBeforeSaveEventHandler WorkbookBeforeSaveEvent;
        private WorkbookOpenEventHandler WorkbookOpenEvent;
        private NewWorkbookEventHandler NewWorkbookEventEvent;
        private SheetActivateEventHandler SheetActivateEvent;

        /// <summary>
        /// Receives the untyped host application object and returns an Application wrapper; the
        /// other members rely on that binding.
        /// </summary>
        public abstract Application Initialize(object application);
        public abstract bool ScreenUpdating { get; set; }
        public abstract bool EnableEvents { get; set; }
        public abstract Chart ActiveChart { get; }
        public abstract Range RangeSelection { get; }
        public abstract Range ActiveCell { get; }
        public abstract Worksheet ActiveSheet { get; }
        public abstract Workbook ActiveWorkbook { get; }
        public abstract LanguageSettings LanguageSettings { get; }
        public abstract Workbooks Workbooks { get; }
        /// <summary>
        /// Returns object rather than string, so callers must test the result's type before
        /// treating it as a file name.
        /// </summary>
        public abstract object GetSaveAsFileName([System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional] string initialFileName, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional] string fileFilter, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional] int? filterIndex, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional] string title, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.Optional] string buttonText);
        public abstract CommandBars CommandBars { get; }
        /// <summary>
        /// left and top are nullable so a position can be omitted. returnType is a plain int that
        /// no enum here constrains.
        /// </summary>
        public abstract Range InputBox(string prompt, string title, Range defaultRange, int? left, int? top, string helpFile, string helpContextId, int returnType);
        /// <summary>
        /// The two overloads cover two or three ranges; more ranges need chained calls that feed
        /// one result into the next.
        /// </summary>
        public abstract Range Intersect(Range range1, Range range2);
        public abstract Range Intersect(Range range1, Range range2, Range range3);
        public abstract string Version { get; }
        public abstract void GotoLocation(Range range, bool scroll);

        /// <summary>
        /// Custom accessors are used instead of a field-like event so that subscribing and
        /// unsubscribing stay atomic without taking a lock.
        /// </summary>
        public event SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick
        {
            add
            {
                SheetBeforeDoubleClickEventHandler handler;
                // Snapshot of the current list. Delegates are immutable, so Combine builds a new
                // list and never changes this one.
                SheetBeforeDoubleClickEventHandler handler2 = this.SheetBeforeDoubleClickEvent;
                do
                {
                    handler = handler2;
                    SheetBeforeDoubleClickEventHandler value2 = (SheetBeforeDoubleClickEventHandler)System.Delegate.Combine(handler, value);
                    // CompareExchange stores the new list only if the field still holds the
                    // snapshot, and it returns whatever it found there. Example: thread A reads
                    // list L and thread B swaps in L+b. A's exchange then returns L+b instead of
                    // L, so the loop repeats and combines onto L+b, and b is not lost.
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetBeforeDoubleClickEventHandler>(ref this.SheetBeforeDoubleClickEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                SheetBeforeDoubleClickEventHandler handler;
                SheetBeforeDoubleClickEventHandler handler2 = this.SheetBeforeDoubleClickEvent;
                do
                {
                    handler = handler2;
                    // Delegate.Remove drops the last occurrence of value from the list. If value
                    // was never added, the list is unchanged; removing the only handler leaves
                    // null.
                    SheetBeforeDoubleClickEventHandler value2 = (SheetBeforeDoubleClickEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetBeforeDoubleClickEventHandler>(ref this.SheetBeforeDoubleClickEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// The null test keeps an unsubscribed event from throwing. Otherwise every handler runs in
        /// subscription order, and an exception in one handler skips the rest and reaches the
        /// caller. cancel travels by ref, so the caller reads the final value; with no subscribers
        /// it comes back as passed.
        /// </summary>
        public void OnSheetBeforeDoubleClick(Worksheet worksheet, Range target, ref bool cancel)
        {
            if (this.SheetBeforeDoubleClickEvent != null)
            {
                this.SheetBeforeDoubleClickEvent(worksheet, target, ref cancel);
            }
        }

        public event SheetBeforeRightClickEventHandler SheetBeforeRightClick
        {
            add
            {
                SheetBeforeRightClickEventHandler handler;
                SheetBeforeRightClickEventHandler handler2 = this.SheetBeforeRightClickEvent;
                do
                {
                    handler = handler2;
                    SheetBeforeRightClickEventHandler value2 = (SheetBeforeRightClickEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetBeforeRightClickEventHandler>(ref this.SheetBeforeRightClickEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                SheetBeforeRightClickEventHandler handler;
                SheetBeforeRightClickEventHandler handler2 = this.SheetBeforeRightClickEvent;
                do
                {
                    handler = handler2;
                    SheetBeforeRightClickEventHandler value2 = (SheetBeforeRightClickEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetBeforeRightClickEventHandler>(ref this.SheetBeforeRightClickEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// cancel passes through each handler in turn, so a later handler can reset a true value
        /// that an earlier one set.
        /// </summary>
        public void OnSheetBeforeRightClick(Worksheet worksheet, Range target, ref bool cancel)
        {
            if (this.SheetBeforeRightClickEvent != null)
            {
                this.SheetBeforeRightClickEvent(worksheet, target, ref cancel);
            }
        }

        /// <summary>
        /// This event and every one below repeat the same compare-and-swap accessors, so a change
        /// to the subscription scheme has to be made in all twelve copies.
        /// </summary>
        public event SheetChangeEventHandler SheetChange
        {
            add
            {
                SheetChangeEventHandler handler;
                SheetChangeEventHandler handler2 = this.SheetChangeEvent;
                do
                {
                    handler = handler2;
                    SheetChangeEventHandler value2 = (SheetChangeEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetChangeEventHandler>(ref this.SheetChangeEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                SheetChangeEventHandler handler;
                SheetChangeEventHandler handler2 = this.SheetChangeEvent;
                do
                {
                    handler = handler2;
                    SheetChangeEventHandler value2 = (SheetChangeEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetChangeEventHandler>(ref this.SheetChangeEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Carries no cancel flag, so handlers can only observe the changed range. With no
        /// subscribers the call returns without using its arguments.
        /// </summary>
        public void OnSheetChange(Worksheet worksheet, Range target)
        {
            if (this.SheetChangeEvent != null)
            {
                this.SheetChangeEvent(worksheet, target);
            }
        }

        /// <summary>
        /// Subscribers receive the updated pivot table itself rather than a range.
        /// </summary>
        public event SheetPivotTableUpdateEventHandler SheetPivotTableUpdate
        {
            add
            {
                SheetPivotTableUpdateEventHandler handler;
                SheetPivotTableUpdateEventHandler handler2 = this.SheetPivotTableUpdateEvent;
                do
                {
                    handler = handler2;
                    SheetPivotTableUpdateEventHandler value2 = (SheetPivotTableUpdateEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetPivotTableUpdateEventHandler>(ref this.SheetPivotTableUpdateEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                SheetPivotTableUpdateEventHandler handler;
                SheetPivotTableUpdateEventHandler handler2 = this.SheetPivotTableUpdateEvent;
                do
                {
                    handler = handler2;
                    SheetPivotTableUpdateEventHandler value2 = (SheetPivotTableUpdateEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetPivotTableUpdateEventHandler>(ref this.SheetPivotTableUpdateEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Forwards the sheet and the wrapped pivot table; a null handler list makes this a no-op.
        /// </summary>
        public void OnSheetPivotTableUpdate(Worksheet worksheet, PivotTable target)
        {
            if (this.SheetPivotTableUpdateEvent != null)
            {
                this.SheetPivotTableUpdateEvent(worksheet, target);
            }
        }

        /// <summary>
        /// Same accessor pattern, keyed to the SheetSelectionChangeEvent field.
        /// </summary>
        public event SheetSelectionChangeEventHandler SheetSelectionChange
        {
            add
            {
                SheetSelectionChangeEventHandler handler;
                SheetSelectionChangeEventHandler handler2 = this.SheetSelectionChangeEvent;
                do
                {
                    handler = handler2;
                    SheetSelectionChangeEventHandler value2 = (SheetSelectionChangeEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetSelectionChangeEventHandler>(ref this.SheetSelectionChangeEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                SheetSelectionChangeEventHandler handler;
                SheetSelectionChangeEventHandler handler2 = this.SheetSelectionChangeEvent;
                do
                {
                    handler = handler2;
                    SheetSelectionChangeEventHandler value2 = (SheetSelectionChangeEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetSelectionChangeEventHandler>(ref this.SheetSelectionChangeEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Takes the same sheet and range pair as OnSheetChange. Handlers are told apart only by
        /// which event they subscribed to.
        /// </summary>
        public void OnSheetSelectionChange(Worksheet worksheet, Range target)
        {
            if (this.SheetSelectionChangeEvent != null)
            {
                this.SheetSelectionChangeEvent(worksheet, target);
            }
        }

        /// <summary>
        /// Subscribers receive the owning workbook together with the pivot table.
        /// </summary>
        public event WorkbookPivotTableOpenConnectionEventHandler WorkbookPivotTableOpenConnection
        {
            add
            {
                WorkbookPivotTableOpenConnectionEventHandler handler;
                WorkbookPivotTableOpenConnectionEventHandler handler2 = this.WorkbookPivotTableOpenConnectionEvent;
                do
                {
                    handler = handler2;
                    WorkbookPivotTableOpenConnectionEventHandler value2 = (WorkbookPivotTableOpenConnectionEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookPivotTableOpenConnectionEventHandler>(ref this.WorkbookPivotTableOpenConnectionEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                WorkbookPivotTableOpenConnectionEventHandler handler;
                WorkbookPivotTableOpenConnectionEventHandler handler2 = this.WorkbookPivotTableOpenConnectionEvent;
                do
                {
                    handler = handler2;
                    WorkbookPivotTableOpenConnectionEventHandler value2 = (WorkbookPivotTableOpenConnectionEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookPivotTableOpenConnectionEventHandler>(ref this.WorkbookPivotTableOpenConnectionEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Pairs the workbook with the pivot table; when nobody has subscribed, nothing is invoked.
        /// </summary>
        public void OnWorkbookPivotTableOpenConnection(Workbook workbook, PivotTable target)
        {
            if (this.WorkbookPivotTableOpenConnectionEvent != null)
            {
                this.WorkbookPivotTableOpenConnectionEvent(workbook, target);
            }
        }

        /// <summary>
        /// Same accessor pattern, keyed to the WorkbookActivateEvent field.
        /// </summary>
        public event WorkbookActivateEventHandler WorkbookActivate
        {
            add
            {
                WorkbookActivateEventHandler handler;
                WorkbookActivateEventHandler handler2 = this.WorkbookActivateEvent;
                do
                {
                    handler = handler2;
                    WorkbookActivateEventHandler value2 = (WorkbookActivateEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookActivateEventHandler>(ref this.WorkbookActivateEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                WorkbookActivateEventHandler handler;
                WorkbookActivateEventHandler handler2 = this.WorkbookActivateEvent;
                do
                {
                    handler = handler2;
                    WorkbookActivateEventHandler value2 = (WorkbookActivateEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookActivateEventHandler>(ref this.WorkbookActivateEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Passes only the workbook. A handler that needs the active sheet has to read ActiveSheet
        /// itself.
        /// </summary>
        public void OnWorkbookActivate(Workbook workbook)
        {
            if (this.WorkbookActivateEvent != null)
            {
                this.WorkbookActivateEvent(workbook);
            }
        }

        /// <summary>
        /// Same accessor pattern, keyed to the WorkbookBeforeCloseEvent field.
        /// </summary>
        public event WorkbookBeforeCloseEventHandler WorkbookBeforeClose
        {
            add
            {
                WorkbookBeforeCloseEventHandler handler;
                WorkbookBeforeCloseEventHandler handler2 = this.WorkbookBeforeCloseEvent;
                do
                {
                    handler = handler2;
                    WorkbookBeforeCloseEventHandler value2 = (WorkbookBeforeCloseEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookBeforeCloseEventHandler>(ref this.WorkbookBeforeCloseEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                WorkbookBeforeCloseEventHandler handler;
                WorkbookBeforeCloseEventHandler handler2 = this.WorkbookBeforeCloseEvent;
                do
                {
                    handler = handler2;
                    WorkbookBeforeCloseEventHandler value2 = (WorkbookBeforeCloseEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookBeforeCloseEventHandler>(ref this.WorkbookBeforeCloseEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Forwards the workbook and the cancel flag to each subscriber in order; cancel travels by
        /// ref, so the caller reads the final value. With no subscribers nothing is called.
        /// </summary>
        public void OnWorkbookBeforeClose(Workbook workbook, ref bool cancel)
        {
            if (this.WorkbookBeforeCloseEvent != null)
            {
                this.WorkbookBeforeCloseEvent(workbook, ref cancel);
            }
        }

        /// <summary>
        /// Same accessor pattern, keyed to the WorkbookBeforeSaveEvent field.
        /// </summary>
        public event WorkbookBeforeSaveEventHandler WorkbookBeforeSave
        {
            add
            {
                WorkbookBeforeSaveEventHandler handler;
                WorkbookBeforeSaveEventHandler handler2 = this.WorkbookBeforeSaveEvent;
                do
                {
                    handler = handler2;
                    WorkbookBeforeSaveEventHandler value2 = (WorkbookBeforeSaveEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookBeforeSaveEventHandler>(ref this.WorkbookBeforeSaveEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                WorkbookBeforeSaveEventHandler handler;
                WorkbookBeforeSaveEventHandler handler2 = this.WorkbookBeforeSaveEvent;
                do
                {
                    handler = handler2;
                    WorkbookBeforeSaveEventHandler value2 = (WorkbookBeforeSaveEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookBeforeSaveEventHandler>(ref this.WorkbookBeforeSaveEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// saveAsUI goes to every handler with the workbook and the cancel flag; cancel travels by
        /// ref, so the caller reads the final value. With no subscribers nothing is called.
        /// </summary>
        public void OnWorkbookBeforeSave(Workbook workbook, bool saveAsUI, ref bool cancel)
        {
            if (this.WorkbookBeforeSaveEvent != null)
            {
                this.WorkbookBeforeSaveEvent(workbook, saveAsUI, ref cancel);
            }
        }

        /// <summary>
        /// Same accessor pattern, keyed to the WorkbookOpenEvent field.
        /// </summary>
        public event WorkbookOpenEventHandler WorkbookOpen
        {
            add
            {
                WorkbookOpenEventHandler handler;
                WorkbookOpenEventHandler handler2 = this.WorkbookOpenEvent;
                do
                {
                    handler = handler2;
                    WorkbookOpenEventHandler value2 = (WorkbookOpenEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookOpenEventHandler>(ref this.WorkbookOpenEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                WorkbookOpenEventHandler handler;
                WorkbookOpenEventHandler handler2 = this.WorkbookOpenEvent;
                do
                {
                    handler = handler2;
                    WorkbookOpenEventHandler value2 = (WorkbookOpenEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<WorkbookOpenEventHandler>(ref this.WorkbookOpenEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Hands the opened workbook to each subscriber in order.
        /// </summary>
        public void OnWorkbookOpen(Workbook workbook)
        {
            if (this.WorkbookOpenEvent != null)
            {
                this.WorkbookOpenEvent(workbook);
            }
        }

        /// <summary>
        /// The public event is named NewWorkbookEvent and its backing field NewWorkbookEventEvent;
        /// both accessors and the raiser use the field.
        /// </summary>
        public event NewWorkbookEventHandler NewWorkbookEvent
        {
            add
            {
                NewWorkbookEventHandler handler;
                NewWorkbookEventHandler handler2 = this.NewWorkbookEventEvent;
                do
                {
                    handler = handler2;
                    NewWorkbookEventHandler value2 = (NewWorkbookEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<NewWorkbookEventHandler>(ref this.NewWorkbookEventEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                NewWorkbookEventHandler handler;
                NewWorkbookEventHandler handler2 = this.NewWorkbookEventEvent;
                do
                {
                    handler = handler2;
                    NewWorkbookEventHandler value2 = (NewWorkbookEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<NewWorkbookEventHandler>(ref this.NewWorkbookEventEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Hands the new workbook to each subscriber; a null list makes the call a no-op.
        /// </summary>
        public void OnNewWorkbookEvent(Workbook workbook)
        {
            if (this.NewWorkbookEventEvent != null)
            {
                this.NewWorkbookEventEvent(workbook);
            }
        }

        /// <summary>
        /// Same accessor pattern, keyed to the SheetActivateEvent field.
        /// </summary>
        public event SheetActivateEventHandler SheetActivate
        {
            add
            {
                SheetActivateEventHandler handler;
                SheetActivateEventHandler handler2 = this.SheetActivateEvent;
                do
                {
                    handler = handler2;
                    SheetActivateEventHandler value2 = (SheetActivateEventHandler)System.Delegate.Combine(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetActivateEventHandler>(ref this.SheetActivateEvent, value2, handler);
                }
                while (handler2 != handler);
            }
            remove
            {
                SheetActivateEventHandler handler;
                SheetActivateEventHandler handler2 = this.SheetActivateEvent;
                do
                {
                    handler = handler2;
                    SheetActivateEventHandler value2 = (SheetActivateEventHandler)System.Delegate.Remove(handler, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<SheetActivateEventHandler>(ref this.SheetActivateEvent, value2, handler);
                }
                while (handler2 != handler);
            }
        }

        /// <summary>
        /// Forwards only the worksheet, matching the one-argument SheetActivateEventHandler.
        /// </summary>
        public void OnSheetActivate(Worksheet worksheet)
        {
            if (this.SheetActivateEvent != null)
            {
                this.SheetActivateEvent(worksheet);
            }
        }
    }
}
