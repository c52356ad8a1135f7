/*
 * Access rights requested when a registry key is opened or created (REGSAM flags), including the
 * flag that selects the 32-bit registry view on 64-bit Windows.
 */
using System;

namespace Ixvatro.Windows.Controls.Registry
{
    /// <summary>
    /// Registry key access rights.
    /// </summary>
    [Flags]
    public enum KeyAccess
    {
        /// <summary>KEY_QUERY_VALUE</summary>
        QueryValue = 0x0001,

        /// <summary>KEY_SET_VALUE</summary>
        SetValue = 0x0002,

        /// <summary>KEY_CREATE_SUB_KEY</summary>
        CreateSubkey = 0x0004,

        /// <summary>KEY_WOW64_32KEY: use the 32-bit registry view.</summary>
        Wow32Key = 0x0200
    }
}
