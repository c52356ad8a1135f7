/*
 * Turns a worksheet or workbook into a byte array wrapped in ReportSerialization, and turns such
 * bytes back into an open workbook, so a report can cross an AppDomain boundary as plain data.
 * Both directions go through a temporary file. Serialize saves to it, reads its bytes and deletes
 * it, while Deserialize writes the bytes to it and opens it through the add-in's application
 * interface. The listed file, security and memory exceptions end in a null result; any other
 * exception reaches the caller.
 */
using System;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.DataContracts;
using System.IO;

namespace Ixvatro.Vivid
{
    /// <summary>
    /// Offers serialization and deserialization to support passing a worksheet across AppDomains
    /// </summary>
    public static class SerialCube
    {
        /// <summary>
        /// Serializes a worksheet to a workbook binary so it can be passed to another AppDomain
        /// </summary>
        /// <param name="worksheet">Excel worksheet to be serialized</param>
        /// <returns>Workbook serialization</returns>
        /// <seealso cref="SerialCube.Deserialize"/>
        public static ReportSerialization Serialize(Worksheet worksheet)
        {
            // A null worksheet gives null rather than an exception, the same result a caught
            // failure gives below.
            if (worksheet == null)
            {
                return null;
            }

            // GetTempFileName creates an empty, uniquely named file on disk, so the path is
            // reserved before any save writes to it.
            string tempFile = Path.GetTempFileName();
            try
            {
                // The workbook's full name is read before the temp save so it is still at hand for
                // the second SaveAs that follows.
                string filename = ((Workbook)worksheet.Parent).FullName;
                worksheet.SaveAs(tempFile);
                worksheet.SaveAs(filename); // return to original position
                // A missing temp file at this point ends in null without reading anything.
                if (!File.Exists(tempFile))
                {
                    return null;
                }

                // The whole file is read into memory at once; a file too large for memory raises
                // OutOfMemoryException, which is one of the exceptions turned into null below.
                ReportSerialization worksheetSerialization = new ReportSerialization { WorkbookData = File.ReadAllBytes(tempFile) };
                // The temp file is deleted here on success, and by the finally block on failure; by
                // now the bytes are held in the returned object.
                File.Delete(tempFile);
                return worksheetSerialization;
            }
            catch (ArgumentException) {/* do nothing */}
            catch (IOException) {/* do nothing */}
            catch (UnauthorizedAccessException) {/* do nothing */}
            catch (NotSupportedException) {/* do nothing */}
            catch (System.Security.SecurityException) {/* do nothing */}
            catch (OutOfMemoryException) {/* do nothing */}
            finally
            {
                try { File.Delete(tempFile); }
                catch (IOException) {/* do nothing */}
                catch (UnauthorizedAccessException) {/* do nothing */}
            }

            return null;
        }

        /// <summary>
        /// Serializes a workbook to a workbook binary so it can be passed to another AppDomain, optionally serializing
        /// only the active worksheet
        /// </summary>
        /// <param name="workbook">Excel workbook to be serialized</param>
        /// <param name="activeSheetOnly">Determines whether to serialize only the active worksheet, or a copy of the original workbook</param>
        /// <returns>Workbook serialization</returns>
        /// <seealso cref="SerialCube.Deserialize"/>
        public static ReportSerialization Serialize(Workbook workbook, bool activeSheetOnly)
        {
            if (workbook == null)
            {
                return null;
            }

            string tempFile = Path.GetTempFileName();
            try
            {
                // With activeSheetOnly the active sheet is saved to the temp path and then saved
                // again under the workbook's FullName; otherwise the whole workbook goes through
                // SaveCopyAs.
                if (activeSheetOnly)
                {
                    string filename = workbook.FullName;
                    Worksheet worksheet = workbook.ActiveSheet;
                    worksheet.SaveAs(tempFile);
                    worksheet.SaveAs(filename);
                }
                else
                {
                    workbook.SaveCopyAs(tempFile);
                }

                if (!File.Exists(tempFile))
                {
                    return null;
                }

                ReportSerialization workbookSerialization = new ReportSerialization { WorkbookData = File.ReadAllBytes(tempFile) };
                File.Delete(tempFile);
                return workbookSerialization;
            }
            catch (ArgumentException) {/* do nothing */}
            catch (IOException) {/* do nothing */}
            catch (UnauthorizedAccessException) {/* do nothing */}
            catch (NotSupportedException) {/* do nothing */}
            catch (System.Security.SecurityException) {/* do nothing */}
            catch (OutOfMemoryException) {/* do nothing */}
            finally
            {
                try { File.Delete(tempFile); }
                catch (IOException) {/* do nothing */}
                catch (UnauthorizedAccessException) {/* do nothing */}
            }

            return null;
        }
        
        /// <summary>
        /// Deserializes a workbook binary into an Excel workbook so it can be manipulated directly
        /// </summary>
        /// <param name="serialization">Binary data of a workbook</param>
        /// <returns>Excel workbook</returns>
        /// <seealso cref="SerialCube.Serialize(Worksheet)"/>
        public static Workbook Deserialize(ReportSerialization serialization)
        {
            // A fresh temp path receives the bytes and is not deleted here, because the returned
            // workbook is opened from that file.
            string tempFile = Path.GetTempFileName();
            try
            {
                // serialization must not be null: its WorkbookData is read here, and
                // NullReferenceException is not among the caught types.
                File.WriteAllBytes(tempFile, serialization.WorkbookData);
                return VividGlobals.VividAddIn.ApplicationInterface.Workbooks.Open(tempFile, 0, false, 5, null, null, false, System.Type.Missing, System.Type.Missing, true, false, null, false, false, false);
            }
            catch (ArgumentException) {/* do nothing */}
            catch (IOException) {/* do nothing */}
            catch (UnauthorizedAccessException) {/* do nothing */}
            catch (NotSupportedException) {/* do nothing */}
            catch (System.Security.SecurityException) {/* do nothing */}
            catch (OutOfMemoryException) {/* do nothing */}

            // Reached only when one of the caught exceptions occurs; the temp file may already
            // hold the bytes, but no workbook is returned.
            return null;
        }
    }
}
