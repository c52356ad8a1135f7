/*
 * Keeps a text box's text from before an edit in the InitialText attached property, read and
 * written through the GetInitialText and SetInitialText extension methods.
 */
namespace Ixvatro.Windows.Controls.ControlExtensions
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Adds the InitialText attached property to the TextBox.
    /// </summary>
    public static class TextBoxExtension
    {
        /// <summary>
        /// The text the box held before the current edit; empty when none is recorded.
        /// </summary>
        public static readonly DependencyProperty InitialTextProperty =
            DependencyProperty.RegisterAttached(
                "InitialText",
                typeof(string),
                typeof(TextBoxExtension),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Gets the recorded text.
        /// </summary>
        public static string GetInitialText(this TextBox textBox)
        {
            return (string)textBox.GetValue(InitialTextProperty);
        }

        /// <summary>
        /// Records the text.
        /// </summary>
        public static void SetInitialText(this TextBox textBox, string value)
        {
            textBox.SetValue(InitialTextProperty, value);
        }
    }
}
