/*
 * Tells whether a cached entry stands for a whole cube or a single dimension, with Unknown for
 * anything else. Cube is the first member, so it is also the default value of an uninitialized
 * field.
 */
namespace Ixvatro.Vivid.Model
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Ixvatro.ReportInterface;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Vivid.DataContracts;
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Enumeration definition for cube cache type.
    /// </summary>
    public enum CubeCacheType
    {
        Cube,
        Dimension,
        Unknown
    }
}
