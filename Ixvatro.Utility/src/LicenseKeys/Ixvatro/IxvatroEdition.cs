/*
 * Products (editions) a licence key can cover.
 */
namespace Ixvatro.Utility.LicenseKeys.Ixvatro
{
    /// <summary>
    /// A licensable product.
    /// </summary>
    public enum IxvatroEdition
    {
        /// <summary>
        /// The Vivid add-in.
        /// </summary>
        Vivid
    }
}
