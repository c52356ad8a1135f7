/*
 * Wraps the native registry calls in static methods that return Win32 status codes instead of
 * throwing. Each method opens a subkey under a base handle passed in by the caller, acts on it,
 * and closes only the handle it opened itself, in a finally block. The read methods query twice:
 * first with no buffer to learn the size and type, then again into an allocated buffer.
 * GetStringValue consults Is64BitWindows to decide whether to request the 32-bit registry view.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Text;

namespace Ixvatro.Windows.Controls.Registry
{
    /// <summary>
    /// Registry helper methods
    /// </summary>
    [CLSCompliant(false)]
    public static class RegistryMethods
    {
        #region UIntPtr Top-Level Key Handle Constants

        /// <summary>
        /// Handle for the HKEY_CLASSES_ROOT hive
        /// </summary>
        public static readonly UIntPtr HKCR = new UIntPtr(0x80000000u);

        /// <summary>
        /// Handle for the HKEY_CURRENT_USER hive
        /// </summary>
        public static readonly UIntPtr HKCU = new UIntPtr(0x80000001u);

        /// <summary>
        /// Handle for the HKEY_LOCAL_MACHINE hive
        /// </summary>
        public static readonly UIntPtr HKLM = new UIntPtr(0x80000002u);

        /// <summary>
        /// Handle for the HKEY_USERS hive
        /// </summary>
        public static readonly UIntPtr HKU = new UIntPtr(0x80000003u);

        /// <summary>
        /// Error constant for success
        /// </summary>
        public static readonly int ERROR_SUCCESS = 0;

        #endregion UIntPtr Top-Level Key Handle Constants

        #region 64 bit support helper functions

        /// <summary>
        /// Helper function to check if the current Windows install is 64 bit
        /// NOTE: this is independent of whether or not we are running as 32 bit or 64 bit code
        /// </summary>
        /// <returns>true if 64 bit Windows, otherwise false</returns>
        static private bool Is64BitWindows()
        {
            // If we are running a 64 bit process, then we are on 64 bit Windows, obviously
            if( IntPtr.Size == 8 ) // 64 bit process
                return true;

            bool bRet;
            // Fortunately, most 64 bit Windows architectures contain Wow64 which we can use to detect 64 bit Windows from 32 bit code
            NativeMethods.IsWow64Process(NativeMethods.GetCurrentProcess(), out bRet);
            // Holds whatever the native check wrote. A 32-bit process on 32-bit Windows gets
            // false.
            return bRet;
        }

        #endregion

        #region Creation

        /// <summary>
        /// Registry method to create a key and any missing parent keys.
        /// </summary>
        /// <param name='keyHandle'>A base key handle returned by a call to Open[Local|User]Key.</param>
        /// <param name='keyName'>Name of the key to create.</param>
        /// <returns>
        /// Standard error codes are returned - ERROR_SUCCESS is returned upon success.
        /// </returns>
        public static int CreateKey(UIntPtr keyHandle, string keyName)
        {
            // Receives the created or opened key. It is closed in the finally block, so the caller
            // only ever gets the status code, never the handle.
            UIntPtr keyHandleOut = UIntPtr.Zero;
            // Receives whether the key was newly created or already existed. That outcome is not
            // reported to the caller.
            uint dwDisposition = 0;

            try
            {
                return NativeMethods.RegCreateKeyEx(
                    keyHandle,
                    keyName,
                    0,
                    null,
                    0,
                    KeyAccess.CreateSubkey,
                    IntPtr.Zero,
                    ref keyHandleOut,
                    ref dwDisposition);
            }
            finally
            {
                // The handle stays Zero when the native call fails, so only a handle that was
                // actually obtained is closed.
                if (UIntPtr.Zero != keyHandleOut)
                {
                    NativeMethods.RegCloseKey(keyHandleOut);
                }
            }
        }

        #endregion

        #region Deletion

        /// <summary>
        /// Registry method to delete a key.
        /// </summary>
        /// <param name='keyHandle'>A base key handle returned by either a call to Open[Local|User]Key.</param>
        /// <param name='keyName'>Name of the key to delete.</param>
        /// <returns>
        /// Standard error codes are returned - ERROR_SUCCESS is returned upon success.
        /// </returns>
        public static int DeleteKey(UIntPtr keyHandle, string keyName)
        {
            return NativeMethods.RegDeleteKey(keyHandle, keyName);
        }

        #endregion
        #region Writing

        /// <summary>
        /// Set the value of a named REG_SZ registry value.
        /// </summary>
        /// <remarks>
        /// Note that the contents of String are in Unicode, not ASCII.
        /// </remarks>
        /// <param name="keyHandle">A base key handle returned by either a call to Open[Local|User]Key.</param>
        /// <param name="keyName">A REG_SZ key name.</param>
        /// <param name="valueName">The value name to update</param>
        /// <param name="data">The new string data for the value</param>
        /// <returns>
        /// Standard error codes are returned - ERROR_SUCCESS is returned upon success.
        /// </returns>
        public static int CreateValueString(
            UIntPtr keyHandle,
            string keyName,
            string valueName,
            string data)
        {
            // The key is opened rather than created, with set-value rights only. The key must
            // therefore already exist, for example through an earlier CreateKey call.
            UIntPtr keyHandleOut = UIntPtr.Zero;
            int retInt;

            try
            {
                retInt =
                    NativeMethods.RegOpenKeyEx(keyHandle, keyName, 0, KeyAccess.SetValue, ref keyHandleOut);
                if (ERROR_SUCCESS != retInt)
                {
                    return retInt;
                }

                // Convert the managed string to unmanaged (or rather "unmanaged")
                byte[] utf16 = Encoding.Unicode.GetBytes(data + "\0");

                // A terminator is appended, so the byte count is two per UTF-16 code unit plus two.
                // For example, "ab" is written as 6 bytes.
                return NativeMethods.RegSetValueEx(
                    keyHandleOut,
                    valueName,
                    0,
                    KeyTypes.String,
                    utf16,
                    (uint)utf16.Length);
            }
            finally
            {
                if (UIntPtr.Zero != keyHandleOut)
                {
                    // Assigning retInt here cannot change the result, because the return value was
                    // already fixed before the finally block ran.
                    retInt = NativeMethods.RegCloseKey(keyHandleOut);
                }
            }
        }

        /// <summary>
        /// Set the value of a named DWORD value.
        /// </summary>
        /// <param name="keyHandle">A base key handle returned by a call to Open[Local|User]Key.</param>
        /// <param name="keyName">A key name.</param>
        /// <param name="valueName">The value name to update.</param>
        /// <param name="dwordData">The new DWORD data.</param>
        /// <returns>
        /// Standard error codes are returned - ERROR_SUCCESS is returned upon success.
        /// </returns>
        public static int CreateValueDWORD(UIntPtr keyHandle, string keyName, string valueName, uint dwordData)
        {
            UIntPtr keyHandleOut = UIntPtr.Zero;
            int retInt;

            try
            {
                // Opens the key with set-value rights only, so the key must already exist.
                retInt = NativeMethods.RegOpenKeyEx(keyHandle, keyName, 0, KeyAccess.SetValue, ref keyHandleOut);
                if (ERROR_SUCCESS != retInt)
                {
                    return retInt;
                }

                // Convert UINT to unmanaged UINT
                byte[] unmanagedDword = BitConverter.GetBytes(dwordData);

                // BitConverter uses the machine's byte order. On little-endian Windows, 1 is
                // written as the bytes 01 00 00 00, 4 bytes in all.
                return NativeMethods.RegSetValueEx(
                    keyHandleOut,
                    valueName,
                    0,
                    KeyTypes.Dword,
                    unmanagedDword,
                    (uint)unmanagedDword.Length);
            }
            finally
            {
                if (UIntPtr.Zero != keyHandleOut)
                {
                    retInt = NativeMethods.RegCloseKey(keyHandleOut);
                }
            }
        }

        #endregion

        #region Reading

        /// <summary>
        /// Get the string value of a key. 32/64 bit behavior of this routine will function as follows:
        /// If we are running on 32 bit Windows, this function will always read the 32 bit data
        /// If we are running on 64 bit Windows:
        /// -- If we are running 32 bit code and wish to read the 32 bit data, set alwaysUse32Bit = true
        /// -- If we are running 32 bit code and wish to read the 64 bit data, set alwaysUse32Bit = false
        /// -- If we are running 64 bit code, the value of alwaysUse32Bit is effectively ignored and the 64 bit data always is read
        /// NOTE: In most cases this method should be called with alwaysUse32Bit = false to properly mimic regedit behavior.
        /// </summary>
        /// <param name="keyHandle">A base key handle returned by either a call to Open[Local|User]Key.</param>
        /// <param name="keyName">A key name to open.</param>
        /// <param name="valueName">The value to update</param>
        /// <param name="alwaysUse32Bit">True to request the 32 bit registry view on 64 bit Windows.</param>
        /// <param name="stringResult">[out] Param to receive string value.</param>
        /// <returns>
        /// Standard error codes are returned - ERROR_SUCCESS is returned upon success.
        /// </returns>
        public static int GetStringValue(UIntPtr keyHandle, string keyName, string valueName, ref string stringResult, bool alwaysUse32Bit)
        {
            UIntPtr keyHandleOut = UIntPtr.Zero;
            int retInt;

            try
            {
                // Starts with query rights only and adds the 32-bit view flag only in the case
                // described in the summary.
                KeyAccess ka = KeyAccess.QueryValue;

                // Set the Wow64 sandboxing for 32 bit code iff the machine is running 64 bit Windows and alwaysUse32bit == true
                if (alwaysUse32Bit && Is64BitWindows())
                {
                    ka |= KeyAccess.Wow32Key;
                }

                retInt = NativeMethods.RegOpenKeyEx(
                    keyHandle,
                    keyName,
                    0,
                    ka,
                    ref keyHandleOut);
                // On any failure the method returns before touching stringResult, so the caller's
                // value is left as it was.
                if (ERROR_SUCCESS != retInt)
                {
                    return retInt;
                }

                byte[] data = null;
                UInt32 dataCb = 0;
                KeyTypes pType = KeyTypes.None;

                // Get the size
                // Note lpData is null
                retInt = NativeMethods.RegQueryValueEx(
                    keyHandleOut,
                    valueName,
                    IntPtr.Zero,
                    ref pType,
                    null,
                    ref dataCb);
                if (ERROR_SUCCESS != retInt)
                {
                    return retInt;
                }

                // Get the value
                pType = KeyTypes.None;
                // Sized from the first query, so the second call receives the whole stored value
                // including any terminator.
                data = new byte[dataCb];
                retInt = NativeMethods.RegQueryValueEx(
                    keyHandleOut,
                    valueName,
                    IntPtr.Zero,
                    ref pType,
                    data,
                    ref dataCb);
                if (ERROR_SUCCESS != retInt)
                {
                    return retInt;
                }


                // Convert the output to a managed string.
                // We will assume this API will always return Unicode data.
                // Drop the trailing \0
                int strLen = data.Length;
                if (strLen >= 2 && data[strLen - 2] == 0 && data[strLen - 1] == 0)
                {
                    strLen -= 2;
                }
                stringResult = Encoding.Unicode.GetString(data, 0, strLen);

                // Before returning, the last two bytes were dropped when they held a terminator. For
                // example, a 6-byte buffer holding "ab" plus a terminator yields the 4 bytes that
                // decode to "ab".
                return ERROR_SUCCESS;
            }
            finally
            {
                if (UIntPtr.Zero != keyHandleOut)
                {
                    retInt = NativeMethods.RegCloseKey(keyHandleOut);
                }
            }
        }

        /// <summary>
        /// Get the value of a DWORD registry value.
        /// </summary>
        /// <param name="keyHandle">A base key handle returned by a call to Open[Local|User]Key.</param>
        /// <param name="keyName">A key name</param>
        /// <param name="valueName">The value to update</param>
        /// <param name="dwordResult">[out] Value of the DWORD</param> 
        /// <returns>
        /// Standard error codes are returned - ERROR_SUCCESS is returned upon success.
        /// </returns>
        [EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
        public static int GetDWORDValue(UIntPtr keyHandle, string keyName, string valueName, ref uint dwordResult)
        {
            UIntPtr keyHandleOut = UIntPtr.Zero;
            int retInt;

            try
            {
                // Opens with query rights only and without the 32-bit view flag, unlike
                // GetStringValue.
                retInt = NativeMethods.RegOpenKeyEx(
                    keyHandle,
                    keyName,
                    0,
                    KeyAccess.QueryValue,
                    ref keyHandleOut);
                if (ERROR_SUCCESS != retInt)
                {
                    return retInt;
                }

                byte[] data = null;
                uint cbData = 0;
                KeyTypes pType = KeyTypes.None;

                // Pass null for lpData to determine the size
                retInt = NativeMethods.RegQueryValueEx(
                    keyHandleOut,
                    valueName,
                    IntPtr.Zero,
                    ref pType,
                    null,
                    ref cbData);

                // For DWORDS, we know the size, so temporarily override the size provided by
                // RegQueryValueEx
                data = new byte[Marshal.SizeOf(typeof(UInt32))];
                // The buffer is fixed at 4 bytes whatever size the first query reported, so the
                // second call writes at most 4 bytes.
                cbData = (uint)data.Length;

                pType = KeyTypes.None;
                retInt = NativeMethods.RegQueryValueEx(
                    keyHandleOut,
                    valueName,
                    IntPtr.Zero,
                    ref pType,
                    data,
                    ref cbData);
                if (ERROR_SUCCESS != retInt)
                {
                    return retInt;
                }

                // Reads the 4 bytes in the machine's byte order, the reverse of what
                // CreateValueDWORD writes. On failure, dwordResult is left unchanged.
                dwordResult = BitConverter.ToUInt32(data, 0);

                return ERROR_SUCCESS;
            }
            finally
            {
                if (UIntPtr.Zero != keyHandleOut)
                {
                    retInt = NativeMethods.RegCloseKey(keyHandleOut);
                }
            }
        }
        #endregion

    }
}
