/*
 * Declares local COM interface definitions for the Office menu objects the adapter uses: a command
 * bar, a single control, and the collection that adds and indexes controls. Each interface carries
 * the library interface's GUID, and only the members declared here are reachable through it.
 * The DispId values identify each member to COM dispatch and must stay exactly as given.
 */
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000C0304-0000-0000-C000-000000000046")]
    public interface CommandBar : _IMsoOleAccDispObj, IAccessible
    {
        /// <summary>
        /// Read-only: the bar's controls are obtained here, but the collection itself cannot be
        /// replaced.
        /// </summary>
        global::Microsoft.Office.Core.CommandBarControls Controls
        {
            [global::System.Runtime.InteropServices.DispId(1610874883)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }

    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000C0308-0000-0000-C000-000000000046")]
    public interface CommandBarControl : _IMsoOleAccDispObj, IAccessible
    {
        /// <summary>
        /// BeginGroup, Enabled, Caption and Tag each use one DispId for getter and setter, because
        /// a COM property's get and put share a single dispatch ID.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610874880)]
        bool BeginGroup
        {
            get;
            [param: global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.DispId(1610874880)]
            set;
        }

        [global::System.Runtime.InteropServices.DispId(1610874883)]
        string Caption
        {
            // Strings cross as BSTR in both directions, the standard COM string type, so .NET
            // strings marshal without manual conversion.
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [param: global::System.Runtime.InteropServices.In]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(1610874883)]
            set;
        }

        /// <summary>
        /// Temporary is optional, so callers may omit it. It is marshalled as a VARIANT.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610874887)]
        void Delete(
            [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Temporary);

        [global::System.Runtime.InteropServices.DispId(1610874890)]
        bool Enabled
        {
            get;
            [param: global::System.Runtime.InteropServices.In]
            [global::System.Runtime.InteropServices.DispId(1610874890)]
            set;
        }

        [global::System.Runtime.InteropServices.DispId(1610874915)]
        string Tag
        {
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [param: global::System.Runtime.InteropServices.In]
            [param: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)]
            [global::System.Runtime.InteropServices.DispId(1610874915)]
            set;
        }
    }

    /// <summary>
    /// Implementing IEnumerable lets foreach walk the controls through the COM object's enumerator.
    /// </summary>
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("000C0306-0000-0000-C000-000000000046")]
    public interface CommandBarControls : _IMsoDispObj, global::System.Collections.IEnumerable
    {
        /// <summary>
        /// All five arguments are optional VARIANTs. Omitted ones are passed as missing, which
        /// leaves the defaults to the COM object.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1610809344)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        global::Microsoft.Office.Core.CommandBarControl Add(
            [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Type,
            [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Id,
            [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Parameter,
            [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Before,
            [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.Optional][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Temporary);

        /// <summary>
        /// The index is an untyped VARIANT, so the COM object can accept whatever key types it
        /// supports.
        /// </summary>
        global::Microsoft.Office.Core.CommandBarControl this[
            [global::System.Runtime.InteropServices.In][global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Struct)] object Index
        ]
        {
            // Dispatch ID 0 marks this as the COM default member, which is what lets indexer
            // syntax reach it.
            [global::System.Runtime.InteropServices.DispId(0)]
            [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
}
