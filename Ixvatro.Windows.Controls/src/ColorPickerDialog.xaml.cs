/*
 * Dialog around the colour picker. OK closes it with a true result and records the picked colour
 * in SelectedColor; Cancel closes it with false and leaves SelectedColor at the initial colour.
 */
using System.Windows;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls
{
	/// <summary>
	/// Interaction logic for ColorPickerDialog.xaml
	/// </summary>
	public partial class ColorPickerDialog : Window
	{
		private Color? _selectedColor;

		public ColorPickerDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the colour confirmed with OK, or the picker's initial colour.
		/// </summary>
		public Color SelectedColor
		{
			get { return _selectedColor ?? spectrumColorPicker.InitialColor; }
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			_selectedColor = spectrumColorPicker.SelectedColor;
			DialogResult = true;
		}
	}
}
