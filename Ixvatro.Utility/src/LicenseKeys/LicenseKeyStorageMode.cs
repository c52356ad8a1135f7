/*
 * Where a licence key is kept on this machine.
 */
namespace Ixvatro.Utility.LicenseKeys
{
    /// <summary>
    /// Storage of a licence key.
    /// </summary>
    public enum LicenseKeyStorageMode
    {
        /// <summary>
        /// A registry value, named as HIVE\key\path\@valueName.
        /// </summary>
        Registry,

        /// <summary>
        /// A text file holding the key.
        /// </summary>
        File
    }
}
