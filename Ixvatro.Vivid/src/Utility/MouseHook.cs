/*
 * Drives a drag through a process-wide low-level mouse hook. SetMouseHookThumb installs the hook.
 * While WpfHost.DraggedHost is set, each mouse move is forwarded to it, and the first
 * left-button release clears it and removes the hook, so one install serves one drag.
 */
using System;
using System.Diagnostics;
using Ixvatro.Vivid.ViewModel;
using System.Windows;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Utility
{
    internal static class MouseHook
    {
        static IntPtr _hookThumb = IntPtr.Zero;
        /// <summary>
        /// Kept in a static field so the delegate passed to the native hook stays referenced, and
        /// is not collected, while the hook is installed.
        /// </summary>
        private static LowLevelMouseProcThumb _procThumb;

        public static CubeCacheViewModel CubeCacheViewModel { get; set; }

        public static void SetMouseHookThumb()
        {
            _hookThumb = SetHookThumb();
        }

        private static IntPtr SetHookThumb()
        {
            using (var curProcess = Process.GetCurrentProcess())
            using (var curModule = curProcess.MainModule)
            {
                _procThumb = HookCallbackThumb;
                // A thread id of 0 together with the current module's handle installs a global
                // low-level hook.
                IntPtr hook = NativeMethods.SetWindowsHookEx((int)NativeMethods.HookType.WH_MOUSE_LL, _procThumb,
                                                NativeMethods.GetModuleHandle(curModule.ModuleName), 0);
                return hook;
            }
        }

        public static void RemoveHookThumb()
        {
            // Clearing the pressed target first means no further moves are forwarded.
            WpfHost.DraggedHost = null;
            NativeMethods.UnhookWindowsHookEx(_hookThumb);
        }

        internal static IntPtr CallNextHookExThumb(int code, IntPtr param1, IntPtr param2)
        {
            return NativeMethods.CallNextHookEx(IntPtr.Zero, code, param1, param2);
        }   
     
        /// <summary>
        /// Does nothing unless the view model, its overlay and the overlay's view model are all
        /// present.
        /// </summary>
        public static void ChangeFilterSlicerVisibility(Visibility visibility)
        {
            if (CubeCacheViewModel != null && CubeCacheViewModel.PivotTableOverlay != null &&
                CubeCacheViewModel.PivotTableOverlay.ViewModel != null)
            {
                CubeCacheViewModel.PivotTableOverlay.ViewModel.PageFilterVisibility = visibility;
            }
        }

        internal static IntPtr HookCallbackThumb(int code, IntPtr param1, IntPtr param2)
        {
            // Negative codes skip all handling and go straight on to the next hook, as Windows
            // hook rules require.
            if (code >= 0 && (int)NativeMethods.MouseMessage.WM_MOUSEMOVE == (int)param1)
            {
                if (WpfHost.DraggedHost != null)
                {
                    WpfHost.DraggedHost.FollowMouse();
                }
            }

            // A release only ends the drag when a target is set, so releases with no drag in
            // progress leave the hook installed.
            if (code >= 0 && (int)NativeMethods.MouseMessage.WM_LBUTTONUP == (int)param1)
            {
                if (WpfHost.DraggedHost != null)
                {
                    WpfHost.DraggedHost = null;
                    RemoveHookThumb();
                }
            }

            // Every message is passed on, so other hooks and the target windows still receive the
            // mouse input.
            return CallNextHookExThumb(code, param1, param2);
        }               
    }
}
