/*
 * A tree item that stands for an asset; root assets are filtered on their plain name.
 */
namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    /// <summary>
    /// An asset in the tree.
    /// </summary>
    public interface IAssetViewModel
    {
        /// <summary>
        /// Gets whether the asset is a root node of its file.
        /// </summary>
        bool IsRootAsset { get; }
    }
}
