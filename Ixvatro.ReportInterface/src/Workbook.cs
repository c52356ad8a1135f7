/*
 * Abstract wrapper for one workbook, bound by Initialize, from which reporting code reaches
 * sheets, names, connections, pivot and slicer caches, icon sets, custom XML parts and built-in
 * document properties. Files are handled through SaveAs, Save, SaveCopyAs and Close. Saved can be
 * read and set, and FullName, Path and Name describe the file. PivotCaches is a method while the
 * other collections are properties, so it must be called with parentheses. SaveAs takes twelve
 * optional arguments, several of them nullable so that null is available beside the ordinary
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// A workbook object.
    /// </summary>
    public abstract class Workbook
    {
		/// <summary>
		/// Returns a Workbook rather than void, so constructing a wrapper and binding it to a
		/// native workbook can be written as one expression.
		/// </summary>
		public abstract Workbook Initialize(object workbook);

		/// <summary>
		/// CustomXML parts collection.
		/// </summary>
		/// <value>
		/// The CustomXMLParts object.
		/// </value>
		public abstract CustomXmlParts CustomXmlParts
		{
			// The collection is read-only; new parts are added through CustomXmlParts.Add rather
			// than by replacing the collection.
			get;
		}

        /// <summary>
        /// ActiveSheet is typed Worksheet and has no setter, so callers get a wrapper for the
        /// active sheet but must call Worksheet.Activate to change which sheet is active.
        /// </summary>
        public abstract Worksheet ActiveSheet
        {
            get;
        }

        public abstract String Codename
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the connections collection for the workbook.
        /// </summary>
        /// <value>
        /// The connections.
        /// </value>
        public abstract Connections Connections { get; }

        public abstract String FullName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the object.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        /// <exception cref="System.ArgumentNullException">The value set was null.</exception>
        public abstract string Name
        {
            get;
            set;
        }

		/// <summary>
		/// Gets or sets the Names collection for the workbook.
		/// </summary>
		/// <value>
		/// The names.
		/// </value>
		public abstract Names Names
		{
			get;
			set;
		}

        public abstract String Path
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="SlicerCache"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="SlicerCache"/>.
        /// </value>
        public abstract SlicerCaches SlicerCaches
        {
            get;
        }

		// This method actually uses all twelve optional parameters.
		public abstract void SaveAs(
			[Optional, In] String fileName,
			[Optional, In] String fileFormat,
			[Optional, In] String password,
			[Optional, In] String writeResPassword,
			[Optional, In] Boolean? readOnlyRecommended,
			[Optional, In] Boolean? createBackup,
			[Optional, In] SaveAsAccessMode accessMode,
			[Optional, In] SaveConflictResolution? conflictResolution,
			[Optional, In] Boolean? addToMru,
			[Optional, In] Object textCodePage,
			[Optional, In] Object textVisualLayout,
			[Optional, In] Boolean? local
		);

		/// <summary>
		/// Close takes no arguments, so how unsaved changes are treated is left to the deriving
		/// class; callers that need changes kept can call Save first.
		/// </summary>
		public abstract void Close();

        /// <summary>
        /// Saves the copy as.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public abstract void SaveCopyAs(string fileName);

		/// <summary>
		/// Saves the specific workbook.
		/// </summary>
		public abstract void Save();

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Workbook"/> is saved.
        /// </summary>
        /// <value>
        ///   <c>true</c> if saved; otherwise, <c>false</c>.
        /// </value>
        public abstract bool Saved
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the sheets collection for the workbook.
        /// </summary>
        /// <value>
        /// The sheets.
        /// </value>
        public abstract Sheets Sheets { get; }

        /// <summary>
        /// Gets or sets a value indicating whether [show pivot table field list].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show pivot table field list]; otherwise, <c>false</c>.
        /// </value>
        public abstract bool ShowPivotTableFieldList { get; set; }

        /// <summary>
        /// Gets the worksheets collection for the workbook.
        /// </summary>
        /// <value>
        /// The worksheets.
        /// </value>
        public abstract Sheets Worksheets { get; }

        /// <summary>
        /// Gets the PivotCaches object.
        /// </summary>
        /// <returns></returns>
        public abstract PivotCaches PivotCaches();

        /// <summary>
        /// Gets a collection that contains all of the current conditional 
        /// formatting icon sets in the workbook.
        /// </summary>
        /// <returns></returns>
        public abstract IconSets IconSets { get; }

		/// <summary>
		/// Returns a <see cref="DocumentProperties"/> object that represents the built-in document properties.
		/// </summary>
		/// <value></value>
		public abstract DocumentProperties BuiltinDocumentProperties
		{ get; }
    }

}
