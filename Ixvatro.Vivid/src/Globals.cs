/*
 * Gives the add-in's code its runtime objects: the running ThisAddIn, the add-in runtime's
 * factory, and the ribbon collection through which the loaded VividRibbon is reached. ThisAddIn
 * sets the first two when the runtime creates and initialises it; the ribbon collection is made on
 * first use.
 */
namespace Ixvatro.Vivid
{
    using Microsoft.Office.Tools.Excel;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class Globals
    {
        private static ThisRibbonCollection _thisRibbonCollection;

        private Globals()
        {
        }

        /// <summary>
        /// Gets or sets the running add-in.
        /// </summary>
        internal static ThisAddIn ThisAddIn { get; set; }

        /// <summary>
        /// Gets or sets the runtime's factory, handed to ThisAddIn when the runtime creates it.
        /// </summary>
        internal static ApplicationFactory Factory { get; set; }

        /// <summary>
        /// Gets the add-in's ribbons.
        /// </summary>
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                if (_thisRibbonCollection == null)
                {
                    _thisRibbonCollection = new ThisRibbonCollection();
                }

                return _thisRibbonCollection;
            }
        }
    }
}
