/*
 * Picks a colour with red, green and blue sliders over a swatch of the result. Setting
 * InitialColor moves the sliders and SelectedColor to it; moving a slider changes SelectedColor.
 * The alpha of the initial colour is kept.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixvatro.Windows.Controls
{
	/// <summary>
	/// A colour picker.
	/// </summary>
	public class SpectrumColorPicker : UserControl
	{
		public static readonly DependencyProperty InitialColorProperty =
			DependencyProperty.Register("InitialColor", typeof(Color), typeof(SpectrumColorPicker), new PropertyMetadata(Colors.Black, OnInitialColorChanged));

		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(Color), typeof(SpectrumColorPicker), new PropertyMetadata(Colors.Black, OnSelectedColorChanged));

		private readonly Slider _red = CreateSlider();
		private readonly Slider _green = CreateSlider();
		private readonly Slider _blue = CreateSlider();
		private readonly Border _swatch = new Border { Height = 40, Margin = new Thickness(4), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = Brushes.Black };

		public SpectrumColorPicker()
		{
			var panel = new StackPanel { MinWidth = 200 };
			panel.Children.Add(_swatch);
			foreach (Slider slider in new[] { _red, _green, _blue })
			{
				panel.Children.Add(slider);
				slider.ValueChanged += (s, e) =>
					SelectedColor = Color.FromArgb(SelectedColor.A, (byte)_red.Value, (byte)_green.Value, (byte)_blue.Value);
			}
			Content = panel;
		}

		/// <summary>
		/// Gets or sets the colour the picker starts from.
		/// </summary>
		public Color InitialColor
		{
			get { return (Color)GetValue(InitialColorProperty); }
			set { SetValue(InitialColorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the picked colour.
		/// </summary>
		public Color SelectedColor
		{
			get { return (Color)GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		private static Slider CreateSlider()
		{
			return new Slider { Minimum = 0, Maximum = 255, Margin = new Thickness(4), IsSnapToTickEnabled = true, TickFrequency = 1 };
		}

		private static void OnInitialColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SpectrumColorPicker)d).SelectedColor = (Color)e.NewValue;
		}

		private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var picker = (SpectrumColorPicker)d;
			var color = (Color)e.NewValue;
			picker._red.Value = color.R;
			picker._green.Value = color.G;
			picker._blue.Value = color.B;
			picker._swatch.Background = new SolidColorBrush(color);
		}
	}
}
