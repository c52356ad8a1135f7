/*
 * Native helpers of the controls library. The window and cursor calls are user32 P/Invokes. The
 * registry calls keep the advapi32 Reg* signatures and Win32 status codes but are carried out
 * through Microsoft.Win32.RegistryKey, so they also run where advapi32 is absent (Mono's registry
 * emulation): the predefined hive handles map to base keys, opened keys get handles from a table,
 * and the Wow32Key flag selects the 32-bit registry view. IsWow64Process answers from the
 * process and operating-system bitness.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Ixvatro.Windows.Controls.Registry;

namespace Ixvatro.Windows.Controls
{
    internal static class NativeMethods
    {
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TRANSPARENT = 0x00000020;
        public const int WS_EX_LAYERED = 0x00080000;

        private const int ERROR_SUCCESS = 0;
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_INVALID_HANDLE = 6;
        private const int ERROR_MORE_DATA = 234;

        /// <summary>
        /// Open keys by handle. Handles start above zero and never reach the predefined hive
        /// handles, which have the top bit set.
        /// </summary>
        private static readonly Dictionary<ulong, RegistryKey> OpenKeys = new Dictionary<ulong, RegistryKey>();
        private static ulong _nextHandle;

        [StructLayout(LayoutKind.Sequential)]
        internal struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetCursorPos(ref Win32Point pt);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        internal static extern int GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong32(HandleRef hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        private static extern IntPtr SetWindowLongPtr64(HandleRef hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// Sets a window value; 32-bit user32 has only SetWindowLong.
        /// </summary>
        internal static IntPtr SetWindowLongPtr(HandleRef hWnd, int nIndex, IntPtr dwNewLong)
        {
            return IntPtr.Size == 8 ? SetWindowLongPtr64(hWnd, nIndex, dwNewLong) : new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }

        /// <summary>
        /// The cursor position in the visual's coordinates, or in screen coordinates when the
        /// visual is null or not shown.
        /// </summary>
        internal static Point GetMousePosition(Visual relativeTo)
        {
            var win32Point = default(Win32Point);
            GetCursorPos(ref win32Point);
            var screenPoint = new Point(win32Point.X, win32Point.Y);
            return relativeTo != null && PresentationSource.FromVisual(relativeTo) != null ? relativeTo.PointFromScreen(screenPoint) : screenPoint;
        }

        internal static IntPtr GetCurrentProcess()
        {
            return new IntPtr(-1);
        }

        internal static bool IsWow64Process(IntPtr process, out bool wow64Process)
        {
            wow64Process = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
            return true;
        }

        internal static int RegOpenKeyEx(UIntPtr hKey, string subKey, int options, KeyAccess samDesired, ref UIntPtr phkResult)
        {
            return Run(hKey, samDesired, ref phkResult, key => key.OpenSubKey(subKey, (samDesired & (KeyAccess.SetValue | KeyAccess.CreateSubkey)) != 0) ?? throw new System.IO.FileNotFoundException());
        }

        internal static int RegCreateKeyEx(UIntPtr hKey, string subKey, int reserved, string lpClass, int options, KeyAccess samDesired, IntPtr securityAttributes, ref UIntPtr phkResult, ref uint disposition)
        {
            bool existed = false;
            int result = Run(hKey, samDesired, ref phkResult, key =>
            {
                using (RegistryKey old = key.OpenSubKey(subKey))
                {
                    existed = old != null;
                }
                return key.CreateSubKey(subKey);
            });
            // REG_CREATED_NEW_KEY is 1, REG_OPENED_EXISTING_KEY is 2.
            disposition = existed ? 2u : 1u;
            return result;
        }

        internal static int RegCloseKey(UIntPtr hKey)
        {
            RegistryKey key;
            lock (OpenKeys)
            {
                if (!OpenKeys.TryGetValue(hKey.ToUInt64(), out key))
                    return ERROR_INVALID_HANDLE;
                OpenKeys.Remove(hKey.ToUInt64());
            }
            key.Close();
            return ERROR_SUCCESS;
        }

        internal static int RegDeleteKey(UIntPtr hKey, string subKey)
        {
            UIntPtr unused = UIntPtr.Zero;
            return Run(hKey, 0, ref unused, key =>
            {
                using (RegistryKey old = key.OpenSubKey(subKey))
                {
                    if (old == null)
                        throw new System.IO.FileNotFoundException();
                }
                key.DeleteSubKey(subKey);
                return null;
            });
        }

        internal static int RegSetValueEx(UIntPtr hKey, string valueName, int reserved, KeyTypes type, byte[] data, uint cbData)
        {
            RegistryKey key = GetKey(hKey);
            if (key == null)
                return ERROR_INVALID_HANDLE;
            return Guard(() =>
            {
                if (type == KeyTypes.String)
                    key.SetValue(valueName, Encoding.Unicode.GetString(data, 0, (int)cbData).TrimEnd('\0'), RegistryValueKind.String);
                else if (type == KeyTypes.Dword)
                    key.SetValue(valueName, BitConverter.ToInt32(data, 0), RegistryValueKind.DWord);
                else
                    key.SetValue(valueName, data, RegistryValueKind.Binary);
            });
        }

        /// <summary>
        /// Reports the value's type and size; with a buffer, also copies the data, or answers
        /// ERROR_MORE_DATA when it does not fit. Strings come back in UTF-16 with their terminator.
        /// </summary>
        internal static int RegQueryValueEx(UIntPtr hKey, string valueName, IntPtr reserved, ref KeyTypes type, byte[] data, ref uint cbData)
        {
            RegistryKey key = GetKey(hKey);
            if (key == null)
                return ERROR_INVALID_HANDLE;
            object value = key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            if (value == null)
                return ERROR_FILE_NOT_FOUND;
            byte[] bytes;
            if (value is string)
            {
                type = KeyTypes.String;
                bytes = Encoding.Unicode.GetBytes((string)value + "\0");
            }
            else if (value is int)
            {
                type = KeyTypes.Dword;
                bytes = BitConverter.GetBytes((int)value);
            }
            else
            {
                type = KeyTypes.None;
                bytes = value as byte[] ?? new byte[0];
            }
            uint size = cbData;
            cbData = (uint)bytes.Length;
            if (data == null)
                return ERROR_SUCCESS;
            if (size < bytes.Length || data.Length < bytes.Length)
                return ERROR_MORE_DATA;
            Array.Copy(bytes, data, bytes.Length);
            return ERROR_SUCCESS;
        }

        /// <summary>
        /// Runs an operation on the key behind a handle and, when it yields a key, hands out a new
        /// handle for it.
        /// </summary>
        private static int Run(UIntPtr hKey, KeyAccess samDesired, ref UIntPtr phkResult, Func<RegistryKey, RegistryKey> operation)
        {
            RegistryKey baseKey = GetKey(hKey, samDesired);
            if (baseKey == null)
                return ERROR_INVALID_HANDLE;
            RegistryKey result = null;
            int status = Guard(() => { result = operation(baseKey); });
            if (status == ERROR_SUCCESS && result != null)
            {
                lock (OpenKeys)
                {
                    phkResult = new UIntPtr(++_nextHandle);
                    OpenKeys.Add(phkResult.ToUInt64(), result);
                }
            }
            return status;
        }

        private static int Guard(Action action)
        {
            try
            {
                action();
                return ERROR_SUCCESS;
            }
            catch (System.IO.FileNotFoundException)
            {
                return ERROR_FILE_NOT_FOUND;
            }
            catch (UnauthorizedAccessException)
            {
                return ERROR_ACCESS_DENIED;
            }
            catch (System.Security.SecurityException)
            {
                return ERROR_ACCESS_DENIED;
            }
        }

        private static RegistryKey GetKey(UIntPtr hKey, KeyAccess samDesired = 0)
        {
            ulong handle = hKey.ToUInt64();
            if (handle >= 0x80000000u && handle <= 0x80000003u)
            {
                RegistryView view = (samDesired & KeyAccess.Wow32Key) != 0 ? RegistryView.Registry32 : RegistryView.Default;
                return RegistryKey.OpenBaseKey((RegistryHive)unchecked((int)(uint)handle), view);
            }
            lock (OpenKeys)
            {
                RegistryKey key;
                return OpenKeys.TryGetValue(handle, out key) ? key : null;
            }
        }
    }
}
