/*
 * Declares the COM interface for a custom XML parts collection, bound to its interface GUID so a
 * runtime object can be cast to it. Each member maps to a fixed dispatch ID and marshals its
 * arguments as COM types.
 */
namespace Microsoft.Office.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using DefInterop = Microsoft.Office.Interop.Excel;

    #region DefCore.CustomXMLParts

    /// <summary>
    /// Custom XML parts collection, declared so that its Add method can be reached through a cast.
    /// </summary>
    /// <remarks>
    /// From http://stackoverflow.com/questions/16069378/type-mx-contentpart-must-match-a-primary-interop-assembly
    ///          http://msdn.microsoft.com/en-us/library/office/bb176410(v=office.15).aspx
    /// </remarks>
    [ComImport]
    [Guid("000CDB09-0000-0000-C000-000000000046")]
    public interface _CustomXMLParts : _IMsoDispObj, IEnumerable
    {
        /// <summary>
        /// Dispatch ID 0 is the collection's default member, and the index travels as a VARIANT.
        /// </summary>
        [DispId(0)]
        CustomXMLPart this[[In] [MarshalAs(UnmanagedType.Struct)] object Index] { [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(1610809345)]
        int Count { get; }

        /// <summary>
        /// Both arguments are optional, with XML marshaled as a BSTR and the schema collection as a
        /// VARIANT.
        /// </summary>
        [DispId(1610809347)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomXMLPart Add(
            [In, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] string XML,
            [In, Optional, MarshalAs(UnmanagedType.Struct)] object SchemaCollection);

        [DispId(1610809349)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CustomXMLParts SelectByNamespace([In, MarshalAs(UnmanagedType.BStr)] string NamespaceURI);

        /// <summary>
        /// Dispatch ID -4 is the standard enumerator ID, and the custom marshaler turns the
        /// returned IEnumVARIANT into a .NET IEnumerator.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    #endregion        
}
