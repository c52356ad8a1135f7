/*
 * Two delegates with the Win32 hook-procedure shape, taking nCode, wParam and lParam and returning
 * IntPtr. One serves the thumb and one the filter slicer.
 */
namespace Ixvatro.Vivid
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;

    internal delegate IntPtr LowLevelMouseProcThumb(
        int nCode,
        IntPtr wParam,
        IntPtr
        lParam);

    internal delegate IntPtr LowLevelMouseProcFilterSlicer(
        int nCode,
        IntPtr wParam,
        IntPtr
        lParam);
}
