/*
 * Stand-in for the add-in runtime's ribbon factory: it creates the ribbon controls, each holding
 * its properties and raising its own events.
 */
namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Creates the controls of a ribbon.
    /// </summary>
    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab()
        {
            return new RibbonTab();
        }

        public RibbonGroup CreateRibbonGroup()
        {
            return new RibbonGroup();
        }

        public RibbonButton CreateRibbonButton()
        {
            return new RibbonButton();
        }

        public RibbonToggleButton CreateRibbonToggleButton()
        {
            return new RibbonToggleButton();
        }

        public RibbonSplitButton CreateRibbonSplitButton()
        {
            return new RibbonSplitButton();
        }

        public RibbonMenu CreateRibbonMenu()
        {
            return new RibbonMenu();
        }

        public RibbonComboBox CreateRibbonComboBox()
        {
            return new RibbonComboBox();
        }

        public RibbonEditBox CreateRibbonEditBox()
        {
            return new RibbonEditBox();
        }

        public RibbonDropDownItem CreateRibbonDropDownItem()
        {
            return new RibbonDropDownItem();
        }
    }
}
