/*
 * Stand-in for the add-in runtime's ribbon combo box: a text box with a list of drop-down items;
 * it raises TextChanged when PerformTextChanged plays the user typing or picking an entry.
 */
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// A text box with a drop-down list on a ribbon.
    /// </summary>
    public class RibbonComboBox : RibbonControl
    {
        public RibbonComboBox()
        {
            Items = new List<RibbonDropDownItem>();
        }

        /// <summary>
        /// The entries of the drop-down list.
        /// </summary>
        public IList<RibbonDropDownItem> Items { get; private set; }

        /// <summary>
        /// The text in the box.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Raised when the user has typed or picked new text.
        /// </summary>
        public event RibbonControlEventHandler TextChanged;

        /// <summary>
        /// Types or picks text as the user would: an enabled box takes the text and raises
        /// TextChanged.
        /// </summary>
        public void PerformTextChanged(string text)
        {
            if (Enabled)
            {
                Text = text;
                Raise(TextChanged);
            }
        }
    }
}
