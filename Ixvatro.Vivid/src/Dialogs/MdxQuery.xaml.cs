/*
 * Shows the current pivot table's MDX query in a RichTextBox as formatted, colored RTF and keeps
 * it in step with the workbook. The constructor subscribes to pivot-table switches, sheet pivot
 * updates and settings changes, and all three go through UpdateMdx. UpdateMdx loads nothing when
 * DisableVividPte is set or the ribbon's query pane is hidden. LoadMdxQuery parses the query,
 * formats it with the current settings and loads the result; if any step throws, it loads the raw
 * query instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Ixvatro.Vivid.Utility;
using Ixvatro.ReportInterface;
using MDXParser;
using Ixvatro.Vivid.Properties;

namespace Ixvatro.Vivid.Dialogs
{
    public partial class MdxQuery : UserControl, IContextSensitiveHelpProvider
    {
        public string DocumentationPath { get { return "MdxQueryViewer.html"; } }

        public MdxQuery()
        {
            VividGlobals.VividAddIn.ContextManager.CurrentPivotTableChanged += 
                new EventHandler(contextManager_CurrentPivotTableChanged);

            VividGlobals.VividAddIn.ApplicationInterface.SheetPivotTableUpdate += 
                new SheetPivotTableUpdateEventHandler(ApplicationInterface_SheetPivotTableUpdate);

            Settings.Default.PropertyChanged += Default_PropertyChanged;

            Loaded += MdxQuery_Loaded;
            Unloaded += MdxQuery_Unloaded;

            InitializeComponent();
            
            // KeyBinding only exists after InitializeComponent, so this must follow it; F1 then
            // passes the help page name as its parameter.
            KeyBinding.CommandParameter = DocumentationPath;
        }

        private void MdxQuery_Loaded(object sender, RoutedEventArgs e)
        {
            MdxQuery_Unloaded(sender, e);
            VividGlobals.VividAddIn.ContextManager.CurrentPivotTableChanged += contextManager_CurrentPivotTableChanged;
            VividGlobals.VividAddIn.ApplicationInterface.SheetPivotTableUpdate += ApplicationInterface_SheetPivotTableUpdate;
            Settings.Default.PropertyChanged += Default_PropertyChanged;
        }

        private void MdxQuery_Unloaded(object sender, RoutedEventArgs e)
        {
            VividGlobals.VividAddIn.ContextManager.CurrentPivotTableChanged -= contextManager_CurrentPivotTableChanged;
            VividGlobals.VividAddIn.ApplicationInterface.SheetPivotTableUpdate -= ApplicationInterface_SheetPivotTableUpdate;
            Settings.Default.PropertyChanged -= Default_PropertyChanged;
        }

        private void ApplicationInterface_SheetPivotTableUpdate(Worksheet sender, PivotTable target)
        {
            UpdateMdx();
        }

        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these formatting settings cause a reload; changes to any other setting leave
            // the shown query as it is.
            if (e.PropertyName == "MdxQueryColorFunctionNames" ||
                e.PropertyName == "MdxQueryCommaBeforeNewLine" ||
                e.PropertyName == "MdxQueryIncludeVividCalculations" ||
                e.PropertyName == "MdxQueryIndentWidth" ||
                e.PropertyName == "MdxQueryMaxLineWidth")
            {
                UpdateMdx();
            }
        }

        private void contextManager_CurrentPivotTableChanged(object sender, EventArgs e)
        {
            UpdateMdx();
        }

        private void UpdateMdx()
        {
            if (Settings.Default.DisableVividPte) return;

            if (ThisAddIn.Ribbon.MdxQueryVisibility)
            {
                LoadMdxQuery();
            }
        }

        public void LoadMdxQuery()
        {
            try
            {
                // With no context or no pivot table selected, the previous content is left in
                // place.
                if (VividGlobals.VividAddIn.ContextManager != null && VividGlobals.VividAddIn.ContextManager.CurrentContext != null &&
                    VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable != null)
                {
                    // A pivot table with no query clears the view rather than keeping the last
                    // table's query.
                    if (VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.MdxQuery == null)
                    {
                        mdxVisualizer.Document.Blocks.Clear();
                        return;
                    }

                    MDXParser.MDXParser parser = new MDXParser.MDXParser(VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.MdxQuery);
                    parser.Parse();
                    FormatOptions options = new FormatOptions();
                    options.ColorFunctionNames = Settings.Default.MdxQueryColorFunctionNames;
                    options.CommaBeforeNewLine = Settings.Default.MdxQueryCommaBeforeNewLine;
                    // The indent and line-width settings are converted to int to fit the formatter
                    // options.
                    options.Indent = (int)Settings.Default.MdxQueryIndentWidth;
                    options.LineWidth = (int)Settings.Default.MdxQueryMaxLineWidth;
                    options.Output = OutputFormat.Rtf;
                    
                    string mdx = parser.FormatMDX(options);

                    Helper.LoadRtf(mdx, mdxVisualizer);
                }
            }
            catch (Exception)
            {
                // Any failure in parsing, formatting or loading hands the unformatted query to the
                // same loader.
                Helper.LoadRtf(VividGlobals.VividAddIn.ContextManager.CurrentContext.CurrentPivotTable.MdxQuery, mdxVisualizer);
            }
        }
    }
}
