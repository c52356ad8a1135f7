/*
 * Attached behaviour for property-grid text boxes. Once enabled, it records a text box's text just
 * before the first typed character; when focus leaves, it offers to rename a related file if the
 * edited object allows it. The recorded text is kept on the TextBox through GetInitialText and
 * SetInitialText, which links the two handlers, and LostFocus clears it so that each edit starts
 * fresh.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixvatro.Windows.Controls.AstFramework.ViewModels;
using Ixvatro.Windows.Controls.ControlExtensions;

namespace Ixvatro.Windows.Controls.PropertyGrid
{
    public static class RenameFileOnLostFocusBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(RenameFileOnLostFocusBehavior),
                new UIPropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Targets that are not a TextBox are ignored. The handlers are static methods, so the -=
        /// on disable removes exactly what enable added. The callback fires only on a real value
        /// change, so enabling twice does not attach the handlers twice.
        /// </summary>
        private static void OnIsEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var textBox = obj as TextBox;
            if (textBox == null) return;

            if (!(e.NewValue is bool)) return;

            if ((bool)e.NewValue)
            {
                textBox.LostFocus += TextBox_LostFocus;
                textBox.PreviewTextInput += TextBox_PreviewTextInput;
            }
            else
            {
                textBox.LostFocus -= TextBox_LostFocus;
                textBox.PreviewTextInput -= TextBox_PreviewTextInput;
            }
        }

        /// <summary>
        /// PreviewTextInput runs before the character is inserted, so the stored text is the value
        /// before editing. For example, typing into "Orders" stores "Orders", and later characters
        /// do not replace it while a value is stored.
        /// </summary>
        private static void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && string.IsNullOrWhiteSpace(textBox.GetInitialText()))
            {
                textBox.SetInitialText(textBox.Text);
            }
        }

        private static void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null)
            {
                // The Tag must hold the Actipro property grid's data accessor. Its Target is the
                // edited object, which is acted on only if it implements IRenameBimlFileViewModel.
                var dataAccessor = textBox.Tag as ActiproSoftware.Windows.Controls.PropertyGrid.Primitives.IPropertyDataAccessor;
                if (dataAccessor != null)
                {
                    var initialText = textBox.GetInitialText();
                    if (!string.IsNullOrWhiteSpace(initialText))
                    {
                        var viewModel = dataAccessor.Target as IRenameBimlFileViewModel;

                        // The Yes/No prompt appears only when the view model accepts the old text;
                        // answering No leaves the file unchanged.
                        if (viewModel != null && viewModel.CanRenameBimlFileToMatchAsset(initialText) &&
                            MessageBoxResult.Yes == MessageBox.Show("Do you also want to rename this asset's Biml file?", "Mist", MessageBoxButton.YesNo, MessageBoxImage.Question))
                        {
                            viewModel.RenameBimlFileToMatchAsset();
                        }

                        // Cleared whether or not a rename happened, so the whitespace check in
                        // TextBox_PreviewTextInput captures afresh on the next edit.
                        textBox.SetInitialText(string.Empty);
                    }
                }
            }
        }
    }
}
