/*
 * Wraps a RichTextBox (RTB) in a toolbar-driven editor whose formatting state lives in a set of
 * Selected* dependency properties. The data moves both ways. Setting one of these properties runs
 * its change callback, which pushes the value onto RTB.Selection through
 * ApplyTextSelectionProperty. When the selection moves, Selection_Changed reads the selection's
 * formatting back into the same properties, and the shared _selectionChanging flag stops those
 * writes from being reapplied. The attachment menu is filled from AttachmentMenuMakers:
 * first-level items once, second-level items again on every opening. The whole document is saved
 * to and loaded from XAML packages in files or streams.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Ixvatro.Windows.Controls.RichTextBox.Converters;
using System.IO;
using System.Collections.ObjectModel;


namespace Ixvatro.Windows.Controls
{
	public partial class RichTextBoxIxvatro : UserControl
	{
		/// <summary>
		/// True only while Selection_Changed is copying the selection's formatting into the
		/// Selected* properties. ApplyTextSelectionProperty checks it, so values read back from the
		/// text are not written onto the selection again.
		/// </summary>
		bool _selectionChanging = false;

		/// <summary>
		/// Static, so every instance shares one command object. The XAML binds it to
		/// ColorPickerExecuted and passes "Foreground" or "Background" as the parameter.
		/// </summary>
		static RoutedCommand _colorPickerCommand = new RoutedCommand();
		public static RoutedCommand ColorPickerCommand
		{
			get { return _colorPickerCommand; }
		}
		static RoutedCommand _addAttachmentCommand = new RoutedCommand();
		public static RoutedCommand AddAttachmentCommand
		{
			get { return _addAttachmentCommand; }
		}

		/// <summary>
		/// Read as parallel lists indexed by the same position: Headers[i] names a first-level
		/// item, MenuFunctions[i] optionally produces its children, and ClickHandlers[i] handles
		/// clicks for it or for its children.
		/// </summary>
		public AttachmentList AttachmentMenuMakers { get; set; }

		#region Dependancy Properties

		public static readonly DependencyProperty ContainingObjectProperty =
			DependencyProperty.Register("ContainingObject", typeof(object), typeof(RichTextBoxIxvatro));

		public object ContainingObject
		{
			get { return this.GetValue(ContainingObjectProperty); }
			set { this.SetValue(ContainingObjectProperty, value); }
		}

		public static readonly DependencyProperty SelectedBackgroundColorProperty =
			DependencyProperty.Register("SelectedBackgroundColor", typeof(Color),
				typeof(RichTextBoxIxvatro), new FrameworkPropertyMetadata(OnSelectedBackgroundColorChanged));

		public Color SelectedBackgroundColor
		{
			get { return (Color)GetValue(SelectedBackgroundColorProperty); }
			set { SetValue(SelectedBackgroundColorProperty, value); }
		}

		static void OnSelectedBackgroundColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue == null)
				return;

			// Each change wraps the colour in a new brush before applying it, so the selection
			// never shares a brush instance with the property.
			ApplyTextSelectionProperty(o, TextElement.BackgroundProperty, new SolidColorBrush((Color)e.NewValue));
		}

		public static readonly DependencyProperty SelectedFontColorProperty =
			DependencyProperty.Register("SelectedFontColor", typeof(Color),
				typeof(RichTextBoxIxvatro), new FrameworkPropertyMetadata(OnSelectedFontColorChanged));

		public Color SelectedFontColor
		{
			get { return (Color)GetValue(SelectedFontColorProperty); }
			set { SetValue(SelectedFontColorProperty, value); }
		}

		static void OnSelectedFontColorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			if (e.NewValue == null)
				return;

			ApplyTextSelectionProperty(o, TextElement.ForegroundProperty, new SolidColorBrush((Color)e.NewValue));
		}

		/// <summary>
		/// Has no change callback, so setting it never alters the document. Like
		/// SelectedTextBulleted, it only reports list state that Selection_Changed fills in.
		/// </summary>
		public static readonly DependencyProperty SelectedTextNumberedProperty =
			DependencyProperty.Register("SelectedTextNumbered", typeof(TextMarkerStyle), typeof(RichTextBoxIxvatro));

		public TextMarkerStyle SelectedTextNumbered
		{
			get { return (TextMarkerStyle)GetValue(SelectedTextNumberedProperty); }
			set { SetValue(SelectedTextNumberedProperty, value); }
		}

		public static readonly DependencyProperty SelectedTextBulletedProperty =
			DependencyProperty.Register("SelectedTextBulleted", typeof(TextMarkerStyle), typeof(RichTextBoxIxvatro));

		public TextMarkerStyle SelectedTextBulleted
		{
			get { return (TextMarkerStyle)GetValue(SelectedTextBulletedProperty); }
			set { SetValue(SelectedTextBulletedProperty, value); }
		}

		public static readonly DependencyProperty SelectedTextUnderlinedProperty =
			DependencyProperty.Register("SelectedTextUnderlined", typeof(bool),
				typeof(RichTextBoxIxvatro), new FrameworkPropertyMetadata(OnSelectedTextUnderlinedChanged));

		public bool SelectedTextUnderlined
		{
			get { return (bool)GetValue(SelectedTextUnderlinedProperty); }
			set { SetValue(SelectedTextUnderlinedProperty, value); }
		}

		static void OnSelectedTextUnderlinedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Turning the underline off applies an empty decoration collection, removing decorations.
			// Selection_Changed treats anything that is not the Underline instance itself as not
			// underlined.
			if ((bool)e.NewValue)
				ApplyTextSelectionProperty(o, Inline.TextDecorationsProperty, TextDecorations.Underline);
			else
				ApplyTextSelectionProperty(o, Inline.TextDecorationsProperty, new TextDecorationCollection());
		}

		public static readonly DependencyProperty SelectedFontStyleProperty =
			DependencyProperty.Register("SelectedFontStyle", typeof(FontStyle),
				typeof(RichTextBoxIxvatro), new FrameworkPropertyMetadata(OnSelectedFontStyleChanged));

		public FontStyle SelectedFontStyle
		{
			get { return (FontStyle)GetValue(SelectedFontStyleProperty); }
			set { SetValue(SelectedFontStyleProperty, value); }
		}

		static void OnSelectedFontStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			ApplyTextSelectionProperty(o, TextElement.FontStyleProperty, e.NewValue);
		}

		public static readonly DependencyProperty SelectedFontWeightProperty =
			DependencyProperty.Register("SelectedFontWeight", typeof(FontWeight),
				typeof(RichTextBoxIxvatro), new FrameworkPropertyMetadata(OnSelectedFontWeightChanged));

		public FontWeight SelectedFontWeight
		{
			get { return (FontWeight)GetValue(SelectedFontWeightProperty); }
			set { SetValue(SelectedFontWeightProperty, value); }
		}

		static void OnSelectedFontWeightChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			ApplyTextSelectionProperty(o, TextElement.FontWeightProperty, e.NewValue);
		}

		public static readonly DependencyProperty SelectedFontFamilyProperty =
			DependencyProperty.Register("SelectedFontFamily", typeof(FontFamily),
				typeof(RichTextBoxIxvatro), new FrameworkPropertyMetadata(OnSelectedFontFamilyChanged));

		public FontFamily SelectedFontFamily
		{
			get { return (FontFamily)GetValue(SelectedFontFamilyProperty); }
			set { SetValue(SelectedFontFamilyProperty, value); }
		}

		static void OnSelectedFontFamilyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			ApplyTextSelectionProperty(o, TextElement.FontFamilyProperty, e.NewValue);
		}

		public static readonly DependencyProperty SelectedFontSizeProperty =
			DependencyProperty.Register("SelectedFontSize", typeof(double),
				typeof(RichTextBoxIxvatro), new FrameworkPropertyMetadata(OnSelectedFontSizeChanged));

		public double SelectedFontSize
		{
			get { return (double)GetValue(SelectedFontSizeProperty); }
			set { SetValue(SelectedFontSizeProperty, value); }
		}

		static void OnSelectedFontSizeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			ApplyTextSelectionProperty(o, TextElement.FontSizeProperty, e.NewValue);
		}

		public static readonly DependencyProperty SelectedAlignedProperty =
			DependencyProperty.Register("SelectedAligned", typeof(TextAlignment),
				typeof(RichTextBoxIxvatro), new FrameworkPropertyMetadata(OnSelectedAlignedChanged));

		public TextAlignment SelectedAligned
		{
			get { return (TextAlignment)GetValue(SelectedAlignedProperty); }
			set { SetValue(SelectedAlignedProperty, value); }
		}

		static void OnSelectedAlignedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			ApplyTextSelectionProperty(o, FlowDocument.TextAlignmentProperty, e.NewValue);
        }


        /// <summary>
        /// Shared by every formatting callback. It does nothing while _selectionChanging is set or
        /// when the value is null. In every case it then returns keyboard focus to RTB, so that
        /// clicking a toolbar control does not leave focus on the toolbar.
        /// </summary>
        static void ApplyTextSelectionProperty( DependencyObject rtbControl, DependencyProperty textProperty, object newValue)
        {
            RichTextBoxIxvatro rtb = rtbControl as RichTextBoxIxvatro;
            if (rtb != null && !rtb._selectionChanging)
            {
                if (rtb.RTB != null && rtb.RTB.Selection != null)
                {
                    if (newValue != null)
                    {
                        rtb.RTB.Selection.ApplyPropertyValue(textProperty,
                            newValue);
                    }
                }
            }

            rtb.RTB.Focus();
            Keyboard.Focus(rtb.RTB);
        }

        #endregion

        public RichTextBoxIxvatro()
		{
			// Must come first, because RTB is created by InitializeComponent.
			InitializeComponent();

            // Subscribing before seeding means the two assignments below run their callbacks
            // against the current (empty) selection, which keeps the toolbar state in line with
            // RTB's own defaults.
            RTB.Selection.Changed += new EventHandler(Selection_Changed);

			SelectedFontFamily = RTB.FontFamily;
			SelectedFontSize = RTB.FontSize;
		}

		/// <summary>
		/// Uses the first menu entry, AttachmentRootItem from the XAML, as the parent. Call this
		/// after AttachmentMenuMakers is assigned; the constructor does not call it. Each call
		/// appends items without clearing, so calling it twice adds a second set.
		/// </summary>
		public void ConstructFirstLevelMenu()
		{
			MenuItem dynamicBrowseAttach = AttachmentMenu.Items[0] as MenuItem;

			if (dynamicBrowseAttach == null) return;

			if (AttachmentMenuMakers != null)
			{
				for (int i = 0; i < AttachmentMenuMakers.Headers.Count; i++)
				{
					string header = AttachmentMenuMakers.Headers[i];
					MenuItem newSubMenuItem = new MenuItem();
					newSubMenuItem.Header = header;

					// Only entries without a generator get a click handler here. Entries that have
					// a generator act through the children added by
					// ConstructDynamicSecondLevelMenu.
					if (AttachmentMenuMakers.MenuFunctions[i] == null)
						newSubMenuItem.Click += AttachmentMenuMakers.ClickHandlers[i];

					dynamicBrowseAttach.Items.Add(newSubMenuItem);
				}
			}

		}

		/// <summary>
		/// Walks MenuFunctions by index into the root's items. This relies on
		/// ConstructFirstLevelMenu having added exactly one item per entry, in the same order.
		/// </summary>
		public void ConstructDynamicSecondLevelMenu()
		{
			MenuItem dynamicBrowseAttach = AttachmentMenu.Items[0] as MenuItem;

			if (dynamicBrowseAttach == null) return;

			if (AttachmentMenuMakers != null)
			{
				for (int i = 0; i < AttachmentMenuMakers.MenuFunctions.Count; i++)
				{
					((MenuItem)dynamicBrowseAttach.Items[i]).Items.Clear();

					if (AttachmentMenuMakers.MenuFunctions != null && AttachmentMenuMakers.MenuFunctions[i] != null)
					{
						MakeMenuItems makeItems = AttachmentMenuMakers.MenuFunctions[i];
						// Runs the generator on every opening, so the list reflects the state at
						// that moment. Clearing the children beforehand stops the items from
						// piling up across openings.
						Collection<object> list = makeItems();


						// An empty result shows a single "None found" item with no click handler.
						// For example, a generator returning three objects produces three
						// clickable children instead.
						if (list.Count == 0)
						{
							MenuItem noneFound = new MenuItem();
							noneFound.Header = "None found";
							((MenuItem)dynamicBrowseAttach.Items[i]).Items.Add(noneFound);
						}
						else
						{
							foreach (object current in list)
							{
								MenuItem newSubMenuOption = new MenuItem();
								newSubMenuOption.Header = current;
								// Every child of entry i shares ClickHandlers[i]. The handler can
								// tell them apart through the sender's Header, which holds the
								// generated object.
								newSubMenuOption.Click += AttachmentMenuMakers.ClickHandlers[i];
								((MenuItem)dynamicBrowseAttach.Items[i]).Items.Add(newSubMenuOption);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Mirrors the selection's formatting into the Selected* properties. When a selection mixes
		/// values, WPF's GetPropertyValue returns DependencyProperty.UnsetValue, and the type
		/// checks fall back. For example, a selection spanning 12pt and 14pt text sets
		/// SelectedFontSize to 1, and a mixed font family becomes null.
		/// </summary>
		void Selection_Changed(object sender, EventArgs e)
		{
			TextSelection selection = sender as TextSelection;

			if (selection != null)
			{
				try
				{
					_selectionChanging = true;
					object fontValue = selection.GetPropertyValue(TextElement.FontSizeProperty);
					SelectedFontSize = fontValue is double ? (double)fontValue : 1;
					SelectedFontFamily = selection.GetPropertyValue(TextElement.FontFamilyProperty) as FontFamily;
					object fontStyle = selection.GetPropertyValue(TextElement.FontStyleProperty);
					SelectedFontStyle = fontStyle is FontStyle ? (FontStyle)fontStyle : default(FontStyle);
					SolidColorBrush fontColor = selection.GetPropertyValue(TextElement.ForegroundProperty) as SolidColorBrush;
					SelectedFontColor = fontColor == null ? default(Color) : fontColor.Color;
					SolidColorBrush backColor = selection.GetPropertyValue(TextElement.BackgroundProperty) as SolidColorBrush;
					SelectedBackgroundColor = backColor == null ? default(Color) : backColor.Color;
					object fontWeight = selection.GetPropertyValue(TextElement.FontWeightProperty);
					SelectedFontWeight = fontWeight is FontWeight ? (FontWeight)fontWeight : default(FontWeight);
					if (selection.GetPropertyValue(Inline.TextDecorationsProperty) == TextDecorations.Underline)
						SelectedTextUnderlined = true;
					else
						SelectedTextUnderlined = false;

					// Both list properties receive the same MarkerStyle of the enclosing list. The
					// converters bound to them decide which toggle lights up. When the start has
					// no paragraph, both keep their previous values.
					if (selection.Start.Paragraph != null)
					{
						ListItem li = selection.Start.Paragraph.Parent as ListItem;
						SelectedTextBulleted = li == null ? TextMarkerStyle.None : li.List.MarkerStyle;
						SelectedTextNumbered = li == null ? TextMarkerStyle.None : li.List.MarkerStyle;
					}

					object aligned = selection.GetPropertyValue(FlowDocument.TextAlignmentProperty);
					SelectedAligned = aligned is TextAlignment ? (TextAlignment)aligned : default(TextAlignment);
				}
				finally
				{
					// Runs even if one of the setters throws, so the flag can never stay set and
					// block later formatting.
					_selectionChanging = false;

					RTB.Focus();
					Keyboard.Focus(RTB);
				}
			}
		}

		public void LoadXaml(string fileName)
		{
			LoadXamlPackage(fileName);
		}

        public void SaveXaml(string fileName)
		{
			SaveXamlPackage(fileName);
		}

        /// <summary>
        /// Replaces the document outright rather than deleting its content.
        /// </summary>
        public void ClearRichText()
        {
            RTB.Document = new FlowDocument();
        }

        void SaveXamlPackage(string fileName)
		{
			TextRange range = new TextRange(RTB.Document.ContentStart, RTB.Document.ContentEnd);
			// FileMode.Create overwrites any existing file at that path.
			using (FileStream fStream = new FileStream(fileName, FileMode.Create))
			{
				range.Save(fStream, DataFormats.XamlPackage);
				fStream.Close();
			}
		}

		void LoadXamlPackage(string fileName)
		{
			// A missing file leaves the current document unchanged. Otherwise the loaded package
			// replaces the whole document, because the range spans ContentStart to ContentEnd.
			if (File.Exists(fileName))
			{
				TextRange range = new TextRange(RTB.Document.ContentStart, RTB.Document.ContentEnd);
				using (FileStream fStream = new FileStream(fileName, FileMode.OpenOrCreate))
				{
					range.Load(fStream, DataFormats.XamlPackage);
					fStream.Close();
				}
			}
		}

        /// <summary>
        /// Reads a XAML package from the stream, starting at its current position, and replaces the
        /// whole document with it. The caller keeps ownership of the stream.
        /// </summary>
        public void GetRichTextXamlPackage(Stream stream)
        {
            TextRange range = new TextRange(RTB.Document.ContentStart, RTB.Document.ContentEnd);
            range.Load(stream, DataFormats.XamlPackage);
        }

        public MemoryStream GetRichTextXamlPackage()
        {
            MemoryStream stream = new MemoryStream();

            TextRange range = new TextRange(RTB.Document.ContentStart, RTB.Document.ContentEnd);
            // After Save the stream is positioned at its end. Callers must set Position to 0
            // before reading it, for example before passing it to the Stream overload above.
            range.Save(stream, DataFormats.XamlPackage);

            return stream;
        }

		/// <summary>
		/// Assumes the textbox has some text set to it already.
		/// </summary>
		public FlowDocument GetFlowDocument()
		{ 
			// Hands the live document to the caller and gives RTB a fresh empty one. A
			// FlowDocument can belong to only one RichTextBox at a time, so the returned one can
			// then be hosted elsewhere.
			FlowDocument toReturn = RTB.Document;
			RTB.Document = new FlowDocument();
			return toReturn;
		}

		void ClearButton_Click(object sender, RoutedEventArgs e)
		{
			// Reloads from the same fixed path that CommitButton_Click writes. If that file is
			// missing, nothing changes.
			LoadXamlPackage(@"c:\temp.xaml");
		}

		void CommitButton_Click(object sender, RoutedEventArgs e)
		{
			SaveXamlPackage(@"c:\temp.xaml");
		}

		void AttachmentMenu_Click(object sender, RoutedEventArgs e)
		{
			// SubmenuOpened bubbles up from nested items as well. Checking OriginalSource limits
			// the rebuild to the root opening, so opening a first-level submenu does not clear the
			// list being shown.
			if (AttachmentRootItem.Equals(e.OriginalSource))
			{
				// Construct second level dynamic content
				ConstructDynamicSecondLevelMenu();
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Re-reads the selection after a toolbar control has acted, so the toggle and colour
			// state match the text.
			Selection_Changed(RTB.Selection, e);
			RTB.Focus();
			Keyboard.Focus(RTB);
		}

		private void ColorPickerExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// The sender is the element that owns the CommandBinding, that is, this control. The
			// parameter is the CommandParameter string from the XAML.
			RichTextBoxIxvatro rtb = sender as RichTextBoxIxvatro;

			if (rtb != null)
				rtb.InvokeColorPicker((string)e.Parameter);
		}

		private Color InvokeColorPicker(string foreOrBack)
		{
			ColorPickerDialog colorPickerDialog = new ColorPickerDialog();

			if (foreOrBack.Equals("Foreground"))
				colorPickerDialog.spectrumColorPicker.InitialColor = SelectedFontColor;
			else
			{
				// The background seed has its alpha forced to opaque, setting both A and ScA, so
				// the picker starts on a visible colour even when the selection's background read
				// back as transparent.
				Color color = SelectedBackgroundColor;
				color.A = byte.MaxValue;
				color.ScA = 1f;
				colorPickerDialog.spectrumColorPicker.InitialColor = color;
			}

			bool? ret = colorPickerDialog.ShowDialog();
			Color selectedColor = colorPickerDialog.SelectedColor;

			if (ret.HasValue && ret.Value)
			{
				// On OK, the spectrum picker's colour is used. Assigning it to a Selected*
				// property fires that property's callback, which is how the colour reaches the
				// text. If it equals the current value, no callback fires and nothing is
				// reapplied.
				selectedColor = colorPickerDialog.spectrumColorPicker.SelectedColor;

				if (foreOrBack.Equals("Foreground"))
					SelectedFontColor = selectedColor;
				else
					SelectedBackgroundColor = selectedColor;
			}
			// Returns the dialog's SelectedColor when cancelled and the spectrum picker's colour
			// when confirmed. ColorPickerExecuted ignores the result.
			return selectedColor;
		}

		private void TrueCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The colour command is always enabled, whether or not there is a selection.
			e.CanExecute = true;
		}
	}
}
