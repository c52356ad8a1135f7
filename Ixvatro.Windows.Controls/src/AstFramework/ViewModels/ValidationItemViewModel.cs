/*
 * View model of one validation finding, as listed by a validation item provider after a parse.
 */
using Ixvatro.Flow.FlowFramework.Validation;

namespace Ixvatro.Windows.Controls.AstFramework.ViewModels
{
    /// <summary>
    /// Wraps a validation item for display.
    /// </summary>
    public class ValidationItemViewModel
    {
        /// <summary>
        /// Initializes a new instance of the ValidationItemViewModel class.
        /// </summary>
        public ValidationItemViewModel(ValidationItem validationItem)
        {
            ValidationItem = validationItem;
        }

        /// <summary>
        /// Gets the wrapped validation item.
        /// </summary>
        public ValidationItem ValidationItem { get; private set; }
    }
}
