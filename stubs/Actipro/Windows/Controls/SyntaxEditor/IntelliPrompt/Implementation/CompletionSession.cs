/*
 * Stand-in for the commercial Actipro SyntaxEditor: a completion list shown in a popup under an
 * editor. Open remembers where the typed text starts; as the user types, the item matchers (in
 * order, first answer wins) select the item the text matches. Enter or Tab commits the selected
 * item, replacing the typed text; Escape, or a character that is neither a letter, a digit nor an
 * allowed character, closes the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ActiproSoftware.Text;

namespace ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    /// <summary>
    /// A completion session.
    /// </summary>
    public class CompletionSession : ICompletionSession
    {
        private readonly ListBox _listBox = new ListBox { MaxHeight = 200, MinWidth = 150 };
        private Popup _popup;
        private SyntaxEditor _editor;
        private int _startOffset;

        /// <summary>
        /// Initializes a new instance of the CompletionSession class.
        /// </summary>
        public CompletionSession()
        {
            Items = new Collection<ICompletionItem>();
            AllowedCharacters = new HashSet<char>();
            ItemMatchers = new List<ICompletionItemMatcher> { new StartsWithCompletionItemMatcher() };
            CanCommitWithoutPopup = true;
            _listBox.MouseDoubleClick += (s, e) => Commit();
        }

        /// <inheritdoc/>
        public IList<ICompletionItem> Items { get; }

        /// <summary>
        /// Gets the characters, beside letters and digits, that may be typed without closing the list.
        /// </summary>
        public ICollection<char> AllowedCharacters { get; }

        /// <summary>
        /// Gets the matchers that select an item from the typed text, tried in order.
        /// </summary>
        public IList<ICompletionItemMatcher> ItemMatchers { get; }

        /// <inheritdoc/>
        public CompletionMatchOptions MatchOptions { get; set; }

        /// <summary>
        /// Gets or sets whether a single matching item is inserted at once, without a popup.
        /// </summary>
        public bool CanCommitWithoutPopup { get; set; }

        /// <summary>
        /// Gets whether the list is shown.
        /// </summary>
        public bool IsOpen
        {
            get { return _popup != null; }
        }

        /// <summary>
        /// Sorts the items by their text.
        /// </summary>
        public void SortItems()
        {
            List<ICompletionItem> sorted = Items.OrderBy(i => i.Text, StringComparer.CurrentCultureIgnoreCase).ToList();
            Items.Clear();
            sorted.ForEach(Items.Add);
        }

        /// <summary>
        /// Opens the list at the end of the view's selection.
        /// </summary>
        public void Open(IEditorView view)
        {
            Open(view, new TextRange(view.Selection.EndOffset));
        }

        /// <summary>
        /// Opens the list for the text typed from the start of the range.
        /// </summary>
        public void Open(IEditorView view, TextRange range)
        {
            _editor = view.SyntaxEditor;
            _startOffset = range.StartOffset;
            _listBox.ItemsSource = Items;
            string typed = TypedText();
            ICompletionItem match = FindMatch(typed);
            if (CanCommitWithoutPopup && typed.Length > 0 && match != null && Items.Count(i => FindMatch(typed, i) != null) == 1)
            {
                Insert(match);
                return;
            }
            _listBox.SelectedItem = match;
            _popup = new Popup { Child = _listBox, PlacementTarget = _editor, Placement = PlacementMode.RelativePoint, StaysOpen = false, IsOpen = true };
            System.Windows.Rect caret = _editor.GetRectFromCharacterIndex(_editor.CaretIndex);
            _popup.HorizontalOffset = caret.Left;
            _popup.VerticalOffset = caret.Bottom;
            _popup.Closed += (s, e) => Close();
            _editor.PreviewKeyDown += Editor_PreviewKeyDown;
            _editor.TextChanged += Editor_TextChanged;
        }

        /// <inheritdoc/>
        public void Commit()
        {
            var item = _listBox.SelectedItem as ICompletionItem;
            if (_editor != null && item != null)
            {
                Insert(item);
            }
            Close();
        }

        /// <summary>
        /// Closes the list without inserting anything.
        /// </summary>
        public void Cancel()
        {
            Close();
        }

        private void Insert(ICompletionItem item)
        {
            string pre = item.AutoCompletePreText ?? item.Text;
            string post = item.AutoCompletePostText ?? string.Empty;
            int end = Math.Max(_startOffset, _editor.CaretIndex);
            _editor.Text = _editor.Text.Substring(0, _startOffset) + pre + post + _editor.Text.Substring(end);
            _editor.CaretIndex = _startOffset + pre.Length;
        }

        private void Close()
        {
            if (_popup != null)
            {
                _editor.PreviewKeyDown -= Editor_PreviewKeyDown;
                _editor.TextChanged -= Editor_TextChanged;
                Popup popup = _popup;
                _popup = null;
                popup.IsOpen = false;
                popup.Child = null;
            }
        }

        private string TypedText()
        {
            int caret = _editor.CaretIndex;
            return caret > _startOffset ? _editor.Text.Substring(_startOffset, caret - _startOffset) : string.Empty;
        }

        private ICompletionItem FindMatch(string text, params ICompletionItem[] only)
        {
            IEnumerable<ICompletionItem> items = only.Length > 0 ? only : Items;
            foreach (ICompletionItemMatcher matcher in ItemMatchers)
            {
                CompletionSelection selection = matcher.Match(this, items, text, false);
                if (selection != null)
                {
                    return selection.Item;
                }
            }
            return null;
        }

        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            int caret = _editor.CaretIndex;
            if (caret < _startOffset)
            {
                Close();
                return;
            }
            string typed = TypedText();
            if (typed.Any(c => !char.IsLetterOrDigit(c) && !AllowedCharacters.Contains(c)))
            {
                Close();
                return;
            }
            ICompletionItem match = FindMatch(typed);
            _listBox.SelectedItem = match;
            if (match != null)
            {
                _listBox.ScrollIntoView(match);
            }
        }

        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                case Key.Tab:
                    Commit();
                    e.Handled = true;
                    break;
                case Key.Escape:
                    Cancel();
                    e.Handled = true;
                    break;
                case Key.Down:
                case Key.Up:
                    int index = _listBox.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
                    _listBox.SelectedIndex = Math.Max(0, Math.Min(Items.Count - 1, index));
                    _listBox.ScrollIntoView(_listBox.SelectedItem);
                    e.Handled = true;
                    break;
            }
        }
    }
}
