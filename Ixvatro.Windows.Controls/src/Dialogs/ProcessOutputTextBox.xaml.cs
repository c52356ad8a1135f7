/*
 * A read-only rich text console: each new value assigned to StandardOutput or StandardError is
 * appended as its own line, black for output and red for errors. Both dependency properties append
 * through their change callbacks, so direct sets and bindings both append. The Clear command, bound
 * in XAML to OnClear, empties the document and resets both properties.
 */
namespace Ixvatro.Windows.Controls.Dialogs
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for ProcessOutputTextBox.xaml
    /// </summary>
    public partial class ProcessOutputTextBox
    {
        /// <summary>
        /// A static routed command shared by all instances. Any element inside the control can
        /// raise it, and the XAML binding routes it to OnClear.
        /// </summary>
        private static RoutedUICommand _clearCommand = new RoutedUICommand("Clear", "clear", typeof(ProcessOutputTextBox));

        public static readonly DependencyProperty StandardOutputProperty = DependencyProperty.Register("StandardOutput", typeof(string), typeof(ProcessOutputTextBox), new PropertyMetadata(StandardOutputChanged));

        public static readonly DependencyProperty StandardErrorProperty = DependencyProperty.Register("StandardError", typeof(string), typeof(ProcessOutputTextBox), new PropertyMetadata(StandardErrorChanged));

        public static readonly DependencyProperty ClearPulseProperty = DependencyProperty.Register("ClearPulse", typeof(bool), typeof(ProcessOutputTextBox));
        
        public ProcessOutputTextBox()
        {
            InitializeComponent();
        }

        public string StandardOutput
        {
            get
            {
                return (string) GetValue(StandardOutputProperty);
            }

            set
            {
                SetValue(StandardOutputProperty, value);
            }
        }

        /// <summary>
        /// Only a real value change calls this. Setting the same string twice in a row therefore
        /// appends it once.
        /// </summary>
        private static void StandardOutputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProcessOutputTextBox)d).AppendOutputText((string)e.NewValue, false);
        }

        public string StandardError
        {
            get
            {
                return (string)GetValue(StandardErrorProperty);
            }

            set
            {
                SetValue(StandardErrorProperty, value);
            }
        }

        private static void StandardErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ProcessOutputTextBox)d).AppendOutputText((string)e.NewValue, true);
        }

        public bool ClearPulse 
        {
            get
            {
                return (bool) GetValue(ClearPulseProperty);
            }

            set
            {
                SetValue(ClearPulseProperty, value);
            }
        }

        public string Text
        {
            get
            {
                // Returns the document flattened to plain text, including the newline added after
                // each appended entry.
                var textRange = new TextRange(outputBox.Document.ContentStart, outputBox.Document.ContentEnd);
                return textRange.Text;
            }
        }

        public static RoutedUICommand Clear
        {
            get
            {
                return _clearCommand;
            }
        }

        private void OnClear(object sender, ExecutedRoutedEventArgs e)
        {
            outputBox.Document.Blocks.Clear();
            // SetCurrentValue keeps any binding on these properties intact. Resetting to empty
            // means the next output equal to the previous one still counts as a change. A property
            // that was non-empty also fires its handler, so an empty line is appended after the
            // clear.
            this.SetCurrentValue(StandardErrorProperty, string.Empty);
            this.SetCurrentValue(StandardOutputProperty, string.Empty);
        }

        private void AppendOutputText(string text, bool isError)
        {
            // An empty range at the document end. Setting its Text inserts there, and the brush
            // below colors only the inserted text. For example, "done" with isError true becomes
            // "done" plus a newline in red.
            var textRange = new TextRange(outputBox.Document.ContentEnd, outputBox.Document.ContentEnd);
            textRange.Text = string.Format(CultureInfo.CurrentCulture, "{0}\n", text);
            SolidColorBrush solidColorBrush = isError == true ? Brushes.Red : Brushes.Black;
            textRange.ApplyPropertyValue(TextElement.ForegroundProperty, solidColorBrush);
        }
    }
}
