/*
 * Abstract wrapper for one native worksheet, bound by Initialize, through which reporting code
 * reaches the sheet's charts, ranges, pivot tables, list objects and controls. It also sets
 * protection, visibility and a background picture, and saves or deletes the sheet. ChartObjects is
 * overloaded: the parameterless form returns the whole collection and the indexed form returns one
 * chart, while PivotTable takes either a position or a string. Events follow two paths:
 * Add...EventHandler methods whose handling is left to the deriving class, and three public events
 * (activate, before double click, pivot table update) that fire only when the matching On...
 * method is called. Change, selection change and before right click can be attached only through
 * the Add methods, and nothing in this class calls the On... methods itself.
 */
using System;
using System.Runtime.InteropServices;

// Warning CS0618 on this file means that a class member is obsolete.
#pragma warning disable 0618

// Warning CS0067 on this file means that an event is never called.
#pragma warning disable 0067

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// A worksheet object.
    /// </summary>
    public abstract class Worksheet
    {
        /// <summary>
        /// Initializes the specified band using a native object.
        /// </summary>
		/// <param name="worksheet">The native <see cref="object"/> corresponding to this worksheet.</param>
		/// <returns></returns>
		public abstract Worksheet Initialize(object worksheet);

        /// <summary>
        /// Activates the worksheet.
        /// </summary>
        public abstract void Activate();

        /// <summary>
        /// Gets a chart set that holds a collection of charts.
        /// </summary>
        /// <value>
        /// The chart set.
        /// </value>
        public abstract ChartObjects ChartObjects();

        /// <summary>
        /// Gets a chart set that holds a collection of charts.
        /// </summary>
        /// <value>
        /// The chart set.
        /// </value>
        public abstract ChartObject ChartObjects([In, Optional] Int32 index);

        /// <summary>
        /// Deletes the worksheet.
        /// </summary>
        public abstract void Delete();

        /// <summary>
        /// Gets a range object.
        /// </summary>
        /// <value>
        /// The range.
        /// </value>
        public abstract Range GetRange([In] object cell1, [In, Optional] object cell2);

        /// <summary>
        /// Gets the v STO object.
        /// </summary>
        /// <returns></returns>
        public abstract Worksheet GetVstoObject(object factory);

        /// <summary>
        /// Gets a pivot table set that holds a collection of pivot tables.
        /// </summary>
        /// <value>
        /// The pivot table set.
        /// </value>
        public abstract ListObjects ListObjects { get; }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        /// <exception cref="System.ArgumentNullException">The value set was null.</exception>
        public abstract string Name { get; set; }

        /// <summary>
        /// Gets the worksheet's parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public abstract object Parent { get; }

        /// <summary>
        /// Gets a pivot table set that holds a collection of pivot tables.
        /// </summary>
        /// <value>
        /// The pivot table set.
        /// </value>
        public abstract PivotTables PivotTables { get; }

        /// <summary>
        /// Gets a pivot table set that holds a collection of pivot tables.
        /// </summary>
        /// <value>
        /// The pivot table set.
        /// </value>
		public abstract PivotTable PivotTable(Int32 index);

        /// <summary>
        /// Gets a pivot table set that holds a collection of pivot tables.
        /// </summary>
        /// <value>
        /// The pivot table set.
        /// </value>
		public abstract PivotTable PivotTable(string index);

		/// <summary>
		/// Protects the specified password.
		/// </summary>
		/// <param name="password">The password.</param>
		/// <param name="drawingObjects">The drawing objects.</param>
		/// <param name="contents">The contents.</param>
		/// <param name="scenarios">The scenarios.</param>
		/// <param name="userInterfaceOnly">The user interface only.</param>
		/// <param name="allowFormattingCells">The allow formatting cells.</param>
		/// <param name="allowFormattingColumns">The allow formatting columns.</param>
		/// <param name="allowFormattingRows">The allow formatting rows.</param>
		/// <param name="allowInsertingColumns">The allow inserting columns.</param>
		/// <param name="allowInsertingRows">The allow inserting rows.</param>
		/// <param name="allowInsertingHyperlinks">The allow inserting hyperlinks.</param>
		/// <param name="allowDeletingColumns">The allow deleting columns.</param>
		/// <param name="allowDeletingRows">The allow deleting rows.</param>
		/// <param name="allowSorting">The allow sorting.</param>
		/// <param name="allowFiltering">The allow filtering.</param>
		/// <param name="allowUsingPivotTables">The allow using pivot tables.</param>
		public abstract void Protect
		(
            [In, Optional] String password,
            [In, Optional] Boolean? drawingObjects,
            [In, Optional] Boolean? contents,
            [In, Optional] Boolean? scenarios,
            [In, Optional] Boolean? userInterfaceOnly,
            [In, Optional] Boolean? allowFormattingCells,
            [In, Optional] Boolean? allowFormattingColumns,
            [In, Optional] Boolean? allowFormattingRows,
            [In, Optional] Boolean? allowInsertingColumns,
            [In, Optional] Boolean? allowInsertingRows,
            [In, Optional] Boolean? allowInsertingHyperlinks,
            [In, Optional] Boolean? allowDeletingColumns,
            [In, Optional] Boolean? allowDeletingRows,
            [In, Optional] Boolean? allowSorting,
            [In, Optional] Boolean? allowFiltering,
            [In, Optional] Boolean? allowUsingPivotTables
        );


		/// <summary>
		/// fileName is the only parameter without [Optional], so it must always be supplied.
		/// fileFormat and the flag parameters are nullable, which gives each of them null as a
		/// further value beside its ordinary ones; how null reaches the native call is left to the
		/// deriving class. textCodePage, textVisualLayout and local are typed object and so accept
		/// any value. Unlike Workbook.SaveAs, this method has no access-mode or conflict-resolution
		/// parameters, takes fileFormat as the FileFormat enumeration rather than a string, and
		/// types local as object rather than a nullable flag.
		/// </summary>
		public abstract void SaveAs
		(
            [In] String fileName,
            [In, Optional] FileFormat? fileFormat,
            [In, Optional] String password,
            [In, Optional] String writeResPassword,
            [In, Optional] Boolean? readOnlyRecommended,
            [In, Optional] Boolean? createBackup,
            [In, Optional] Boolean? addToMru,
            [In, Optional] Object textCodePage,
            [In, Optional] Object textVisualLayout,
            [In, Optional] Object local
        );

		/// <summary>
		/// Sets the background picture.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public abstract void SetBackgroundPicture(string fileName);

        /// <summary>
        /// Gets or sets a value that represents whether the worksheet is visible or has been marked as hidden or very hidden.
        /// </summary>
        /// <value>
        /// The visible.
        /// </value>
        public abstract SheetVisibility Visible { get; set; }

        /// <summary>
        /// Gets the VSTO controls collection on the worksheet.
        /// </summary>
        /// <value>
        /// The controls.
        /// </value>
        public abstract ControlCollection Controls { get; }

        /// <summary>
        /// Unprotects the specified password.
        /// </summary>
        /// <param name="password">The password.</param>
        public abstract void Unprotect(string password);

        #region Events

		/// <summary>
		/// Adds the before double click event handler.
		/// </summary>
		/// <param name="handler">The handler.</param>
		public abstract void AddBeforeDoubleClickEventHandler(SheetBeforeDoubleClickEventHandler handler);

		/// <summary>
		/// Adds the before right click event handler.
		/// </summary>
		/// <param name="handler">The handler.</param>
		public abstract void AddBeforeRightClickEventHandler(SheetBeforeRightClickEventHandler handler);

		/// <summary>
		/// Adds the activate event handler.
		/// </summary>
		/// <param name="handler">The handler.</param>
		public abstract void AddActivateEventHandler(SheetActivateEventHandler handler);

		/// <summary>
		/// Adds the change event handler.
		/// </summary>
		/// <param name="handler">The handler.</param>
		public abstract void AddChangeEventHandler(SheetChangeEventHandler handler);

		/// <summary>
		/// Adds the pivot table update event handler.
		/// </summary>
		/// <param name="handler">The handler.</param>
		public abstract void AddPivotTableUpdateEventHandler(SheetPivotTableUpdateEventHandler handler);

		/// <summary>
		/// Adds the selection change event handler.
		/// </summary>
		/// <param name="handler">The handler.</param>
		public abstract void AddSelectionChangeEventHandler(SheetSelectionChangeEventHandler handler);

        /// <summary>
        /// Occurs when the object gains focus.
        /// </summary>
        public event ActivateEventHandler ActivateEvent;

        /// <summary>
        /// Calls the event of the same name if it is not null.
        /// </summary>
        public void OnActivate()
        {
            // Raising an event with no subscribers would throw a NullReferenceException, so the
            // event is invoked only when at least one handler is attached. ActivateEventHandler is
            // called with no arguments, so a handler learns which sheet was activated only if it
            // captured that sheet when it subscribed.
            if (this.ActivateEvent != null)
                this.ActivateEvent();
        }

        /// <summary>
        /// Occurs when the double clicking.
        /// </summary>
        public event SheetBeforeDoubleClickEventHandler BeforeDoubleClick;

        /// <summary>
        /// Calls the event of the same name if it is not null.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="cancel">if set to <c>true</c> [cancel].</param>
        public void OnBeforeDoubleClick(Range range, ref bool cancel)
        {
            // Passes this worksheet as the sender, together with the clicked range. Handlers run
            // in subscription order and share the same cancel variable by reference, so a later
            // handler sees, and may overwrite, an earlier handler's choice; the caller reads the
            // final value after the call. For example, if cancel is false on entry, one handler
            // sets it to true and no later handler resets it, the caller gets true back.
            if (this.BeforeDoubleClick != null)
                this.BeforeDoubleClick(this, range, ref cancel);
        }

        /// <summary>
        /// Occurs during the refreshing of a PivotTable report.
        /// </summary>
        public event SheetPivotTableUpdateEventHandler PivotTableUpdate;

        /// <summary>
        /// Calls the event of the same name if it is not null.
        /// </summary>
        /// <param name="target">The target.</param>
        public void OnPivotTableUpdate(PivotTable target)
        {
            // Passes this worksheet as the sender and the updated pivot table as target, after the
            // same null check that keeps a call with no subscribers from throwing. Unlike
            // OnBeforeDoubleClick there is no cancel argument, so handlers can only react to the
            // update and cannot veto it.
            if (this.PivotTableUpdate != null)
                this.PivotTableUpdate(this, target);
        }

        #endregion
    }
}
