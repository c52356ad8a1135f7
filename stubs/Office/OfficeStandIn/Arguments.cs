/*
 * Stand-in for Excel and Office interop: reads the optional VARIANT arguments that the callers
 * pass (a value, null or Type.Missing) and makes the COM errors that Excel raises.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace OfficeStandIn
{
    /// <summary>
    /// Helpers shared by the in-memory Excel for optional arguments and errors.
    /// </summary>
    internal static class Arguments
    {
        /// <summary>
        /// True when the argument was left out: null or Type.Missing.
        /// </summary>
        public static bool IsMissing(object value)
        {
            return value == null || value is Missing;
        }

        public static int ToInt(object value, int fallback)
        {
            return IsMissing(value) ? fallback : Convert.ToInt32(value);
        }

        public static bool ToBool(object value, bool fallback)
        {
            return IsMissing(value) ? fallback : Convert.ToBoolean(value);
        }

        public static string ToText(object value)
        {
            return IsMissing(value) ? null : Convert.ToString(value);
        }

        /// <summary>
        /// The exception Excel gives for a bad index or a refused call (DISP_E_BADINDEX when an
        /// index is not found).
        /// </summary>
        public static COMException Error(string message)
        {
            return new COMException(message, unchecked((int)0x800A03EC));
        }

        public static COMException BadIndex(object index)
        {
            return new COMException("Invalid index: " + index, unchecked((int)0x8002000B));
        }
    }
}
