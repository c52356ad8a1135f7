/*
 * Receives the validation findings of a parse; the parser manager refills ValidationItems after
 * each run.
 */
using System.Collections.ObjectModel;
using Ixvatro.Windows.Controls.AstFramework.ViewModels;

namespace Ixvatro.Windows.Controls.AstFramework.Providers
{
    /// <summary>
    /// Holds the validation items shown for a document.
    /// </summary>
    public interface IValidationItemProvider
    {
        /// <summary>
        /// Gets the validation items.
        /// </summary>
        ObservableCollection<ValidationItemViewModel> ValidationItems { get; }
    }
}
