/*
 * Wraps a spreadsheet application's interop Workbooks collection behind the report interface's
 * Workbooks type, so callers can open and enumerate workbooks without handling interop types. The
 * wrapped collection is set by the constructor or replaced by Initialize. Every member checks it
 * for null first and returns null or an empty sequence rather than throwing. Both Open overloads
 * forward to the interop Open call and wrap the returned workbook in a new Workbook, and
 * enumeration wraps each open workbook the same way.
 */
namespace Ixvatro.Excel.ExcelReportInterface
{
   using System;
   using System.Collections;
   using System.Reflection;
   using System.Runtime.InteropServices;

   /// <summary>
   /// Type Library : Microsoft Excel 11.0 Object Library
   /// </summary>
   public class Workbooks : Ixvatro.ReportInterface.Workbooks
   {

      #region Member Variables

      /// <summary>
      /// The wrapped interop collection; it is null when the constructor got null or when
      /// Initialize was given an object of another type.
      /// </summary>
      private global::Microsoft.Office.Interop.Excel.Workbooks _workbooks;
      #endregion

      /// <summary>
      /// Initializes a new instance of the <see cref="Workbooks"/> class.
      /// </summary>
      public Workbooks(global::Microsoft.Office.Interop.Excel.Workbooks workbooks)
      {
          _workbooks = workbooks;
      }

      /// <summary>
      /// Initializes the specified workbooks.
      /// </summary>
      /// <param name="workbooks">The workbooks.</param>
      public sealed override global::Ixvatro.ReportInterface.Workbooks Initialize(object workbooks)
      {
          // The as cast yields null for any object that is not an interop Workbooks, which leaves
          // this instance in the empty state instead of throwing; afterwards Open returns null and
          // enumeration yields nothing.
          _workbooks = workbooks as global::Microsoft.Office.Interop.Excel.Workbooks;
          // Returns this same instance rather than a new one, so the previously wrapped collection
          // is replaced for every holder of this object.
          return this;
      }

      /// <summary>
      /// Opens the specified file name.
      /// </summary>
      /// <param name="fileName">Required. String that specifies the filename for the workbook to be opened.</param>
      /// <param name="updateLinks">Optional. Specifies the way external references (such as OLE link information) in the file are updated. If this argument is omitted, the user is prompted to specify how links are updated. If a Microsoft Excel Binary spreadsheet is being opened using Automation, and this argument is omitted, no links are updated and no prompt is displayed. Use 0 to prevent links from being updated (no prompt is displayed). Use 2 to update all links.</param>
      /// <param name="readOnly">Optional. True to open the workbook in read-only mode.</param>
      /// <param name="format">Optional. This is used when Excel opens a text file to specify how the file should be parsed. 1, Tabs, Text delimited by tab characters. 2, Comma, Text delimited by comma characters. 3, Space, Text delimited by space characters. 4, Semicolon, Text delimited by semi-colon characters. 5, nothing, Text delimited by characters as specified by delimiter argument. 6, nothing, Parse file into columns based on column width of first parsed row</param>
      /// <param name="password">Optional. String that specifies the protection password for a protected workbook. If this argument is omitted and the workbook requires a password, the user is prompted for the password.</param>
      /// <param name="writeResPassword">Optional. String that specifies the write-access password for a write-reserved workbook. If this argument is omitted and the workbook requires a password, the user is prompted for the password.</param>
      /// <param name="ignoreReadOnlyRecommended">Optional. True to have the Read only recommended message box suppressed (if the workbook has this option set).</param>
      /// <param name="origin">Optional. If the data file contains text, this argument specifies where the file came from so that the proper code page can be chosen. xlMacintosh - Created on Macintosh, xlWindows - Created on Windows, xlMSDOS - Created on MS-DOS</param>
      /// <param name="delimiter">Optional. If true and the format argument is 6, Microsoft Excel checks the file to determine the delimiter.</param>
      /// <param name="alwaysFalse">Optional. Ignored property</param>
      /// <param name="notify">Optional. The file to be notified if this file is unavailable on read only basis.</param>
      /// <param name="converter">Optional. Index of a file converter compatible with fileName. If fileName is already in a Microsoft Excel native format, this argument is not used. If fileName is not in a Microsoft Excel native format, but there are file converters installed that create files that are in a Microsoft Excel native format, use an index from the FileConverters array to select one of the converters. If this argument is omitted, Microsoft Excel searches for a compatible converter, and prompts the user to make a choice if more than one is found.</param>
      /// <param name="addToMru">Optional Specifies whether to add this workbook to the list of recently-used files.</param>
      /// <param name="local">Optional Specifies whether to save the file in terms of the language of Excel or in terms of the language of VBA.</param>
      /// <param name="corruptLoad">Optional Specifies how to open the file when it is corrupted.</param>
      public override global::Ixvatro.ReportInterface.Workbook Open(string fileName, object updateLinks, bool readOnly, object format, string password, string writeResPassword, bool ignoreReadOnlyRecommended, object origin, object delimiter, bool alwaysFalse, bool notify, int? converter, bool addToMru, bool local, bool corruptLoad)
      {
          // With no wrapped collection there is nothing to open, so null is returned instead of a
          // Workbook.
          if (_workbooks == null) return null;
          // Null passwords and a null converter are turned into Type.Missing so the interop call
          // treats them as omitted and the application applies its own default. The bool arguments
          // are always passed as given and so can never fall back to a default. The object-typed
          // arguments are forwarded unchanged, so a caller can pass Type.Missing in them directly.
          return new Workbook(_workbooks.Open(fileName, updateLinks, readOnly, format, password == null ? Type.Missing : (object)password, writeResPassword == null ? Type.Missing : (object)writeResPassword, ignoreReadOnlyRecommended, origin, delimiter, alwaysFalse, notify, converter ?? Type.Missing, addToMru, local, corruptLoad));
      }

      /// <summary>
      /// Opens the specified file name.
      /// </summary>
      /// <param name="fileName">Required. String that specifies the filename for the workbook to be opened.</param>
      public override global::Ixvatro.ReportInterface.Workbook Open(string fileName)
      {
          if (_workbooks == null) return null;
          // Every optional argument is Missing.Value, the same object as Type.Missing, so each one
          // takes the application's default; unlike the full overload, readOnly and the other
          // flags are left unspecified here.
          return new Workbook(_workbooks.Open(fileName, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value));
      }

      /// <summary>
      /// Returns an enumerator that iterates through the collection.
      /// </summary>
      /// <returns>
      /// A <see cref="T:System.Collections.IEnumerator"></see> that can be used to iterate through the collection.
      /// </returns>
      public override IEnumerator GetEnumerator()
      {
          // As an iterator this runs only on the first MoveNext, and a null collection then gives
          // an empty sequence.
          if (_workbooks == null) yield break;
          // Each item is cast to the interop Workbook type, and every pass builds new wrappers, so
          // two enumerations give different wrapper objects for the same workbook.
          foreach (global::Microsoft.Office.Interop.Excel.Workbook o in _workbooks)
          {
             yield return new Workbook(o);
          }
      }
   }
}
