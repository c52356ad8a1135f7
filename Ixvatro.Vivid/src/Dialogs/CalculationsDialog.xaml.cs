/*
 * Hosts an MDX editor in a WPF control and builds IntelliPrompt completion lists from the cube
 * behind the current pivot table as the user types. editor_KeyDown records each key.
 * editor_PreviewTextInput runs before the typed character reaches the text and uses that recorded
 * key to choose a case. It reads the words before the caret through TokenRetriever, fills the
 * shared _autoCompleteItems list from ADOMD.NET metadata and the MDX language tables, and hands
 * the list to ConstructCompletionList, which opens a new CompletionSession. The static
 * CubeCacheViewModel.InCalculation flag is cleared when the dialog finishes or unloads, and a
 * change of the CloseWindow attached property is what makes it finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Resources;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation;
using Microsoft.AnalysisServices.AdomdClient;
using Ixvatro.Vivid.MdxLanguage;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for CalculationsDialog.xaml
    /// </summary>
    public partial class CalculationsDialog : UserControl, IFinishable
    {
        public CalculationsDialog()
            : this(null)
        {
            
        }

        private CalculationsDialogViewModel _viewModel;

        /// <summary>
        /// The session most recently opened by ConstructCompletionList; the '.' case commits it
        /// before reading the word ahead of the dot.
        /// </summary>
        public ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation.CompletionSession CompletionSession { get; set; }

        /// <summary>
        /// The last KeyDown arguments, read by editor_PreviewTextInput to tell which physical key
        /// produced the typed text; this relies on KeyDown for a keystroke arriving before its text
        /// input.
        /// </summary>
        private KeyEventArgs _depressedKey;
        
        /// <summary>
        /// Shared buffer refilled by each completion case and by the PreceedingTypeIs helpers; its
        /// full contents are passed to ConstructCompletionList after every '.' or '[' keystroke.
        /// </summary>
        private List<AutoCompleteListItem> _autoCompleteItems = new List<AutoCompleteListItem>();

        public CalculationsDialog(CalculationsDialogViewModel viewModel)
        {
            // ViewModel is assigned before InitializeComponent so DataContext is already set when
            // the XAML bindings are created; DocumentationPath is read from it next when a view
            // model is given.
            ViewModel = viewModel;

            InitializeComponent();

            // The F1 key binding declared in the XAML carries the documentation path as its
            // command parameter.
            F1KeyBinding.CommandParameter = ViewModel != null ? ViewModel.DocumentationPath : null;

            SetupMdxSyntaxEditor();
        }

        /// <summary>
        /// Builds a fresh completion session from the given items and opens it on the editor's
        /// active view; null entries are skipped. Matching ignores case, and the custom MDX matcher
        /// is inserted at position 1 of the session's matcher list, after whatever matcher sits
        /// first.
        /// </summary>
        private CompletionSession ConstructCompletionList(List<AutoCompleteListItem> list)
        {
            CompletionSession completionSession = new CompletionSession();
            
            completionSession.MatchOptions |= CompletionMatchOptions.IsCaseInsensitive;

            // Allowing '[', '.' and ' ' lets the user keep typing inside bracketed, dotted names
            // such as [Date].[Calendar Year] without ending the session.
            completionSession.AllowedCharacters.Add('[');
            completionSession.AllowedCharacters.Add('.');
            completionSession.AllowedCharacters.Add(' ');

            completionSession.ItemMatchers.Insert(1, new MdxCustomCompletionItemMatcher());

            foreach (AutoCompleteListItem item in list)
            {
                if (item != null)
                {
                    // Items carrying a PreText hand it to the completion item as its pre-text;
                    // items without one show and insert only their Text.
                    if (item.PreText != null)
                    {
                        completionSession.Items.Add(new CompletionItem(item.Text, null, null, item.PreText, null));
                    }
                    else
                    {
                        completionSession.Items.Add(new CompletionItem(item.Text, null));
                    }
                }
            }

            // With this off, a lone match is not inserted directly and the list is shown instead.
            completionSession.CanCommitWithoutPopup = false;

            completionSession.SortItems();
            // The session is returned so the caller can keep it in CompletionSession and commit it
            // on a later '.'.
            completionSession.Open(editor.ActiveView);

            return completionSession;
        }

        #region Properties

        /// <summary>
        /// Setting a different instance also makes it the DataContext, so bindings follow the view
        /// model; assigning the same instance does nothing.
        /// </summary>
        public CalculationsDialogViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                if (_viewModel != value)
                {
                    _viewModel = value;
                    DataContext = _viewModel;
                }
            }
        }
        #endregion

        #region Token Functions
        /// <summary>
        /// Returns the word part directly before the caret, stopping at a dot, for example "[Year]"
        /// from "[Date].[Year]". It returns an empty string when the caret follows a space, and
        /// null at offset 0.
        /// </summary>
        public string CurrentToken()
        {
            return TokenRetriever(1, true, false);
        }

        /// <summary>
        /// Returns the whole dotted word before the caret after skipping trailing whitespace, such
        /// as "[Date].[Year]".
        /// </summary>
        public string PreviousToken()
        {
            return PreviousToken(1);
        }

        /// <summary>
        /// Walks back over the given number of words and returns only the last one reached: with
        /// "CREATE MEMBER [Measures]" before the caret, PreviousToken(2) returns "MEMBER".
        /// </summary>
        public string PreviousToken(int words)
        {
            return TokenRetriever(words, false, true);
        }
        #endregion Token Functions

        #region IFinishable Members

        public event EventHandler Finished;

        /// <summary>
        /// Clears the shared InCalculation flag before raising Finished, so handlers already see it
        /// off.
        /// </summary>
        public void OnFinished()
        {
            CubeCacheViewModel.InCalculation = false;

            if (Finished != null)
                Finished(this, new EventArgs());
        }

        #endregion

        #region Code

        /// <summary>
        /// Wired to both PreviewDragEnter and PreviewDragOver. Marking the event handled with every
        /// effect allowed stops the editor's own handling of it, so the drop reaches
        /// editor_PreviewDrop.
        /// </summary>
        private void editor_PreviewDragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
            e.Handled = true;
        }

        /// <summary>
        /// Only data stored under the "DragDropItemsControl" format that is a
        /// CubeItemCacheViewModel is used, and its NameInCube is appended to the end of the text
        /// rather than at the drop point.
        /// </summary>
        private void editor_PreviewDrop(object sender, DragEventArgs e)
        {
            object data = e.Data.GetData("DragDropItemsControl");

            CubeItemCacheViewModel cache = data as CubeItemCacheViewModel;

            if (cache != null)
            {
                editor.Text += cache.NameInCube;
            }
        }
        #endregion

        /// <summary>
        /// Scans backwards from the character before the caret. A word runs back over letters,
        /// digits, '_' and '.', and over everything between ']' and its matching '[', so spaces
        /// inside brackets stay in the word; any other character ends it, and with stopatdot so
        /// does a '.' outside brackets. For cwords above 1 the scan restarts at the character that
        /// ended the previous word, and only the last word found is returned; null comes back when
        /// the start of the text is reached before a word begins.
        /// </summary>
        private string TokenRetriever(int cwords, bool stopatdot, bool skiptrailingwhitespaces)
        {
            int ipos = editor.Caret.Offset - 1;

            int istart;

            while (true)
            {
                // Skipping whitespace also steps over the gap between words when more than one
                // word is requested.
                if (skiptrailingwhitespaces)
                {
                    while ((ipos >= 0) && (char.IsWhiteSpace(editor.Text, ipos)))
                        ipos--;
                }

                if (ipos < 0)
                    return null;

                istart = ipos;
                bool insideBrackets = false;
                
                for (; istart >= 0; istart--)
                {
                    char c = editor.Text[istart];
                    // Scanning backwards, ']' switches to bracket mode, where every character
                    // belongs to the word until the opening '[' is met.
                    if (insideBrackets)
                    {
                        if (c == '[')
                            insideBrackets = false;
                    }
                    else
                    {
                        if (c == ']')
                            insideBrackets = true;
                        else
                        {
                            if ((stopatdot) && (c == '.'))
                                break;
                            switch (c)
                            {
                                case '.':
                                case '_':
                                    break;
                                default:
                                    if (!char.IsLetterOrDigit(c))
                                        goto Done;
                                    break;
                            }
                        }
                    }
                }
            // istart now points one before the word's first character, or is -1 at the start of
            // the text, which is why it is incremented before the substring.
            Done:

                cwords--;
                if (cwords == 0)
                    break;

                // The next word is searched from the delimiter that stopped this one.
                ipos = istart;
            }


            istart++;

            // Example: text "x [Date].[Year]" with the caret at the end and stopatdot false gives
            // istart 2 and ipos 14, so the result is "[Date].[Year]".
            return editor.Text.Substring(istart, ipos - istart + 1);
        } 

        /// <summary>
        /// Stores the key so PreviewTextInput for the same keystroke can tell which key produced
        /// the text; the event is left unhandled so the editor still processes it.
        /// </summary>
        private void editor_KeyDown(object sender, KeyEventArgs e)
        {
            _depressedKey = e;

            e.Handled = false;
        }

        /// <summary>
        /// Runs before the typed character is inserted, so every token read here excludes it. Only
        /// a '.' or '[' keystroke in MDX mode builds a list, and the physical key in _depressedKey
        /// picks the case. Any exception, such as a failed connection open, is caught, and the
        /// editor gets no new list.
        /// </summary>
        private void editor_PreviewTextInput(object sender, TextCompositionEventArgs keyPress)
        {
            if (ViewModel.SelectedItem != "MDX"){ return; }//only autocomplete mdx!

            if (keyPress.Text.Equals(".") || keyPress.Text.Equals("["))
            {
                try
                {
                    // Connection and cube name come from the pivot table of the add-in's current
                    // context.
                    AdomdConnection cn = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.PivotTableAdomdConnection;

                    string currentCubeName = VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.CubeDef.Name;

                    var e = _depressedKey;

                    if (!keyPress.Text.Equals(")") && !keyPress.Text.Equals("}") && !keyPress.Text.Equals("]") && !keyPress.Text.Equals(" "))
                    {
                        // The '[' key
                        if (Key.Oem4 == e.Key)
                        {
                            // '[' offers every dimension of the current cube, each inserted in
                            // brackets; without a cube name only [Measures] is offered.
                            _autoCompleteItems.Clear();
                            // The connection is opened on demand and left open for later
                            // keystrokes.
                            if (cn.State != ConnectionState.Open)
                            {
                                cn.Open();
                            }

                            if (!String.IsNullOrEmpty(currentCubeName))
                            {
                                CubeDef cube = cn.Cubes[currentCubeName];

                                foreach (Dimension dim in cube.Dimensions)
                                {
                                    _autoCompleteItems.Add(new AutoCompleteListItem(dim.Name, String.Format(CultureInfo.CurrentCulture, "[{0}]", dim.Name)));
                                }
                            }
                            else
                            {
                                _autoCompleteItems.Add(new AutoCompleteListItem("Measures", "[Measures]"));
                            }
                        }
                        // The '.' key.
                        else if (Key.OemPeriod == e.Key)
                        {
                            // Any open list is committed first, so the accepted name is in the
                            // text before the word ahead of the dot is read.
                            if (CompletionSession != null)
                            {
                                CompletionSession.Commit();
                            }
                            
                            string preceedingWord = PreviousToken();

                            // Ignore "Default Measure" cases.
                            string precedingKeyWord = PreviousToken(2);

                            // When the word two back is MEMBER, as in "CREATE MEMBER [Measures].",
                            // the dot starts a new member name and no list is built.
                            if (precedingKeyWord != null && precedingKeyWord.Equals("MEMBER", StringComparison.OrdinalIgnoreCase)) { return; }

                            // previousType stays Empty when there is no preceding word; otherwise
                            // ac classifies the word, against the live cube when a connection and
                            // cube name exist.
                            MdxType previousType = MdxType.Empty;
                            
                            MdxAutoCompleteInfo ac = null;
                            
                            if (cn != null && !String.IsNullOrEmpty(currentCubeName))
                            {
                                ac = new AdomdMdxAutoCompleteInfo(currentCubeName, cn);
                            }
                            else
                            {
                                ac = new MdxAutoCompleteInfo();
                            }

                            if (cn != null && cn.State != ConnectionState.Open)
                            {
                                cn.Open();
                            }

                            if (preceedingWord != null)
                            {
                                previousType = ac.GetTypeInfo(preceedingWord);
                            }

                            _autoCompleteItems.Clear();

                            // Non-function and property items of the language structure are
                            // offered when their PreceedingType matches the word's type; a Level
                            // additionally gets MEMBERS and ALLMEMBERS.
                            foreach (var item in MdxLanguageStructure.StructureItems)
                            {
                                if (item.Construct == Construct.None || item.Construct == Construct.Property)
                                {
                                    if (item.PreceedingType == previousType )
                                    {
                                        _autoCompleteItems.Add(new AutoCompleteListItem(item.Name, "." + item.Name));
                                    }
                                }
                            }

                            if (MdxType.Level == previousType)
                            {
                                _autoCompleteItems.Add(new AutoCompleteListItem("MEMBERS", ".MEMBERS"));
                                _autoCompleteItems.Add(new AutoCompleteListItem("ALLMEMBERS", ".ALLMEMBERS"));
                            }

                            // Handle Special Cases
                            if (preceedingWord != null)
                            {
                                // After Measures or [Measures] every measure is listed with its
                                // unique name stripped of the prefix: "[Measures].[Sales Amount]"
                                // becomes ".[Sales Amount]".
                                if ((preceedingWord.Equals("Measures", StringComparison.OrdinalIgnoreCase) || preceedingWord.Equals("[Measures]", StringComparison.OrdinalIgnoreCase)))
                                {
                                    if (cn != null && !String.IsNullOrEmpty(currentCubeName))
                                    {
                                        CubeDef cube = cn.Cubes[currentCubeName];

                                        foreach (Measure obj in cube.Measures)
                                        {
                                            _autoCompleteItems.Add(new AutoCompleteListItem(obj.Name, obj.UniqueName.Replace("[Measures].", ".")));
                                        }
                                    }
                                }
                                else if (MdxType.Level == previousType)
                                {
                                    // For a level, hierarchy or dimension, the matching helper
                                    // appends its members, levels or hierarchies to
                                    // _autoCompleteItems.
                                    this.PreceedingTypeIsLevel(cn, currentCubeName, preceedingWord);
                                }
                                else if (MdxType.Hierarchy == previousType)
                                {
                                    this.PreceedingTypeIsHierarchy(cn, currentCubeName, preceedingWord);
                                }
                                else if (MdxType.Dimension == previousType)
                                {
                                    this.PreceedingTypeIsDimension(cn, currentCubeName, preceedingWord);
                                } 
                            }
                        }
                        // The spacebar key.
                        else if (Key.Space == e.Key)
                        {
                            // The space key offers cube names after FROM and axis names after ON.
                            // It offers WHERE or CELL PROPERTIES when FROM is the word two back,
                            // as in "FROM [Sales] ".
                            _autoCompleteItems.Clear();

                            string preceedingWord = PreviousToken();
                            string precedingKeyWord = PreviousToken(2);

                            if (preceedingWord != null)
                            {
                                if (preceedingWord.Equals("FROM",StringComparison.OrdinalIgnoreCase))
                                {
                                    if (cn != null && cn.Cubes.Count > 0)
                                    {
                                        foreach (CubeDef cube in cn.Cubes)
                                        {
                                            // Only entries of type CubeType.Cube are listed; other
                                            // cube types are left out.
                                            if (cube.Type == CubeType.Cube)
                                            {
                                                _autoCompleteItems.Add(new AutoCompleteListItem(cube.Name, String.Format(CultureInfo.CurrentCulture, "[{0}]", cube.Name)));
                                            }
                                        }
                                    }
                                }
                                else if (preceedingWord.Equals("ON",StringComparison.OrdinalIgnoreCase))
                                {
                                    _autoCompleteItems.Add(new AutoCompleteListItem("0"));
                                    _autoCompleteItems.Add(new AutoCompleteListItem("1"));
                                    _autoCompleteItems.Add(new AutoCompleteListItem("COLUMNS"));
                                    _autoCompleteItems.Add(new AutoCompleteListItem("ROWS"));
                                    _autoCompleteItems.Add(new AutoCompleteListItem("PAGES"));
                                }
                                else if (precedingKeyWord != null && precedingKeyWord.Equals("FROM",StringComparison.OrdinalIgnoreCase))
                                {
                                    _autoCompleteItems.Add(new AutoCompleteListItem("WHERE"));
                                    _autoCompleteItems.Add(new AutoCompleteListItem("CELL PROPERTIES"));
                                }
                            }
                        }
                            // Filter to keys that would be alpha
                        else if (Key.RightCtrl != e.Key && Key.RightAlt != e.Key && char.IsLetter(keyPress.Text.ToCharArray()[0]))
                        {
                            // _autoCompleteItems is refilled only at the start of a word; when the
                            // character before the caret is already a letter, the items from the
                            // last fill are reused.
                            bool prevCharIsLetter = false;

                            if (editor.Caret.Offset > 0)
                            {
                                if (char.IsLetter(editor.Text[editor.Caret.Offset - 1]))
                                {
                                    prevCharIsLetter = true;
                                }
                            }

                            if (!prevCharIsLetter)
                            {
                                _autoCompleteItems.Clear();

                                // CurrentToken plus the typed letter forms the prefix. After a
                                // space the token is empty, and at offset 0 it is null, which
                                // concatenates to nothing, so typing S searches for words starting
                                // with "S".
                                string newWord = CurrentToken() + keyPress.Text;

                                // Autocomplete on reserved words.
                                foreach (string rw in MdxLanguageStructure.ReservedWords)
                                {
                                    // Matching is by case-insensitive prefix across reserved
                                    // words, function names and, when a cube is known, dimension
                                    // names, which insert their unique name.
                                    if (rw.StartsWith(newWord,StringComparison.OrdinalIgnoreCase))
                                    {
                                        _autoCompleteItems.Add(new AutoCompleteListItem(rw));
                                    }
                                }

                                // Autocomplete on language item names.
                                foreach (MdxLanguageStructureItem item in MdxLanguageStructure.StructureItems)
                                {
                                    if (item.Construct == Construct.Function && item.Name.StartsWith(newWord, StringComparison.OrdinalIgnoreCase))
                                    {
                                        _autoCompleteItems.Add(new AutoCompleteListItem(item.Name));
                                    }
                                }

                                // Autocomplete on dimension names.

                                if (cn != null && !String.IsNullOrEmpty(currentCubeName))
                                {
                                    CubeDef cube = cn.Cubes[currentCubeName];

                                    foreach (Dimension dim in cube.Dimensions)
                                    {
                                        if (dim.Name.StartsWith(newWord,StringComparison.OrdinalIgnoreCase))
                                        {
                                            _autoCompleteItems.Add(new AutoCompleteListItem(dim.Name, dim.UniqueName));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Sorted by Text, ignoring case under the current culture, before a new
                    // session replaces the previous CompletionSession.
                    _autoCompleteItems.Sort(delegate(AutoCompleteListItem item1, AutoCompleteListItem item2) { return (String.Compare(item1.Text, item2.Text, StringComparison.CurrentCultureIgnoreCase)); });

                    CompletionSession = ConstructCompletionList(_autoCompleteItems);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Adds every hierarchy of the dimension whose unique name equals the preceding word,
        /// ignoring case, so "[Date]" yields items such as ".[Calendar]". Nothing is added without
        /// a connection and cube name.
        /// </summary>
        private void PreceedingTypeIsDimension(AdomdConnection cn, string cubename, string precedingWord)
        {
            if (cn != null && !String.IsNullOrEmpty(cubename))
            {
                CubeDef cube = cn.Cubes[cubename];

                foreach (Dimension obj in cube.Dimensions)
                {
                    if (obj.UniqueName.Equals(precedingWord, StringComparison.OrdinalIgnoreCase))
                    {
                        foreach (Hierarchy h in obj.Hierarchies)
                        {
                            _autoCompleteItems.Add(new AutoCompleteListItem(h.Name, String.Format(CultureInfo.CurrentCulture, ".[{0}]", h.Name)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Searches the hierarchies of every dimension for a unique name equal to the preceding
        /// word and adds each of that hierarchy's levels as ".[LevelName]".
        /// </summary>
        private void PreceedingTypeIsHierarchy(AdomdConnection cn, string cubename, string precedingWord)
        {
            if (cn != null && !String.IsNullOrEmpty(cubename))
            {
                CubeDef cube = cn.Cubes[cubename];

                foreach (Dimension dim in cube.Dimensions)
                {
                    foreach (Hierarchy obj in dim.Hierarchies)
                    {
                        if (obj.UniqueName.Equals(precedingWord, StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (Level l in obj.Levels)
                            {
                                _autoCompleteItems.Add(new AutoCompleteListItem(l.Name, String.Format(CultureInfo.CurrentCulture, ".[{0}]",l.Name)));
                            }
                        }
                    }               
                }
            }
        }

        /// <summary>
        /// Adds at most 20 members, from index 0, of the level whose unique name equals the
        /// preceding word. The break leaves only the levels loop, so the remaining hierarchies of
        /// that dimension are still scanned; dimFound then stops the dimension loop.
        /// </summary>
        private void PreceedingTypeIsLevel(AdomdConnection cn, string cubename, string precedingWord)
        {
            if (cn != null && !String.IsNullOrEmpty(cubename))
            {
                CubeDef cube = cn.Cubes[cubename];

                bool dimFound = false;

                foreach (Dimension dim in cube.Dimensions)
                {
                    foreach (Hierarchy hie in dim.Hierarchies)
                    {
                        foreach (Level obj in hie.Levels)
                        {
                            if (obj.UniqueName.Equals(precedingWord, StringComparison.OrdinalIgnoreCase))
                            {
                                dimFound = true;
                                foreach (Member m in obj.GetMembers(0L, 20L))
                                {
                                    _autoCompleteItems.Add(new AutoCompleteListItem(m.Name, String.Format(CultureInfo.CurrentCulture, ".[{0}]", m.Name)));                                        
                                }
                                break;
                            }
                        }
                    }
                    if (dimFound)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the editor's Ctrl+Space completion binding, walking backwards so RemoveAt does
        /// not shift bindings not yet checked. It then loads the MDX language definition from the
        /// assembly resource, replacing the document language only when a stream comes back.
        /// </summary>
        private void SetupMdxSyntaxEditor()
        {
            // Remove Actipro interface on CTRL + Space
            for (int i = editor.CommandBindings.Count - 1; i >= 0; i--)
            {
                if (editor.CommandBindings[i].Command == EditorCommands.RequestIntelliPromptCompletionSession)
                {
                    editor.CommandBindings.RemoveAt(i);
                }
            }
            StreamResourceInfo stream = Application.GetResourceStream(new Uri("pack://application:,,,/Vivid;component/MdxLanguage/MdxLanguage.langdef"));

            if (stream != null)
            {
                SyntaxLanguageDefinitionSerializer serializer = new SyntaxLanguageDefinitionSerializer();

                editor.Document.Language = serializer.LoadFromStream(stream.Stream);
            }
        }

        #region Close MDX Editor Window

        /// <summary>
        /// Attached bool with default false; any change of its value on a CalculationsDialog calls
        /// OnFinished, so setting it to true finishes the dialog, while setting the same value
        /// again raises no change.
        /// </summary>
        public static readonly DependencyProperty CloseWindowProperty = DependencyProperty.RegisterAttached("CloseWindow",
            typeof(bool), typeof(CalculationsDialog), new UIPropertyMetadata(false, CloseWindowChanged));

        /// <summary>
        /// Returns false instead of propagating an InvalidOperationException from GetValue.
        /// </summary>
        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                return (bool)obj.GetValue(CloseWindowProperty);
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
        }
        public static void SetCloseWindow(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseWindowProperty, value);
        }

        /// <summary>
        /// Targets that are not a CalculationsDialog are ignored.
        /// </summary>
        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            CalculationsDialog window = obj as CalculationsDialog;
            if (window == null)
                return;
            window.OnFinished();
        }

        #endregion

        /// <summary>
        /// Clears InCalculation also when the control unloads without finishing.
        /// </summary>
        private void calculationsDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            CubeCacheViewModel.InCalculation = false;
        }
    }
}
