/*
 * Types of registry values (REG_* constants) as passed to and returned by the value calls.
 */
namespace Ixvatro.Windows.Controls.Registry
{
    /// <summary>
    /// Registry value types.
    /// </summary>
    public enum KeyTypes
    {
        /// <summary>REG_NONE</summary>
        None = 0,

        /// <summary>REG_SZ</summary>
        String = 1,

        /// <summary>REG_DWORD</summary>
        Dword = 4
    }
}
