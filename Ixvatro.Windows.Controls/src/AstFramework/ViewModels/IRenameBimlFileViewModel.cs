/*
 * A tree item whose markup file can be renamed to follow the asset's new name.
 */
namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    /// <summary>
    /// An item that can rename its file to match the asset.
    /// </summary>
    public interface IRenameBimlFileViewModel
    {
        /// <summary>
        /// Returns whether the file, named after the asset's old name, can be renamed.
        /// </summary>
        bool CanRenameBimlFileToMatchAsset(string oldName);

        /// <summary>
        /// Renames the file to match the asset's current name.
        /// </summary>
        void RenameBimlFileToMatchAsset();
    }
}
