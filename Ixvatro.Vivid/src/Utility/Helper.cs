/*
 * Static helpers shared by the add-in's pivot editor, drag-and-drop code and dialogs, covering
 * Excel pivot tables, Analysis Services cubes and WPF controls. Dropping a dimension attribute on
 * a list that only accepts measures turns it into an implicit measure. A CREATE MEASURE statement
 * is appended to the cube's default MDX script and sent to the server, and the name is checked
 * against the measures rowset and retried with underscores if it conflicts. Cache and view-model
 * objects are then attached. Changing a measure's summarization cuts the old statement out first.
 * Other routines split bracketed names, classify number formats, sync a very hidden sheet, log,
 * and show forms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using ADODB;
using Microsoft.AnalysisServices;
using Microsoft.AnalysisServices.AdomdClient;
using Microsoft.Win32;
using Ixvatro.ReportInterface;
using Ixvatro.Vivid.InMemory;
using Ixvatro.Vivid.ViewModel;
using Ixvatro.Vivid.Model;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using DataGrid = System.Windows.Controls.DataGrid;
using Image = System.Drawing.Image;
using IWin32Window = System.Windows.Forms.IWin32Window;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using Ixvatro.Vivid.Properties;

namespace Ixvatro.Vivid.Utility
{
    /// <summary>
    /// Holds only static members; being static, it can be neither instantiated nor subclassed,
    /// and its helpers on strings, elements, workbooks and tables can be called as extensions.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// GetSigmaField compares each PivotField.SourceName with this exact string, using ordinal
        /// case-sensitive equality, to pick out one special field of a pivot table.
        /// </summary>
        internal const string SigmaSourceName = "-2146826246";

        #region Collection Helpers

        /// <summary>
        /// Removes the first view model whose Name equals the cache's Name and reports whether one
        /// was found. Returning right after Remove matters: continuing the foreach over a modified
        /// ObservableCollection would throw InvalidOperationException.
        /// </summary>
        public static bool FindAndRemove(ObservableCollection<CubeItemCacheViewModel> collection, CubeItemCache cubeItemCache)
        {
            foreach (CubeItemCacheViewModel item in collection)
            {
                if (cubeItemCache.Name == item.Name)
                {
                    collection.Remove(item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same name-based removal for dimension view models. Only the first match is removed, so
        /// further entries with the same name remain.
        /// </summary>
        public static bool FindAndRemove(ObservableCollection<DimensionCacheViewModel> collection, DimensionCache cubeItemCache)
        {
            foreach (DimensionCacheViewModel item in collection)
            {
                if (cubeItemCache.Name == item.Name)
                {
                    collection.Remove(item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Delegates the search to Find, so the removal happens after enumeration has finished and
        /// no enumerator is invalidated.
        /// </summary>
        public static bool FindAndRemove(this ObservableCollection<DimensionItemCacheViewModel> collection, DimensionItemCache cubeItemCache)
        {
            DimensionItemCacheViewModel item = Find(collection, cubeItemCache);
            if (item != null)
            {
                collection.Remove(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear scan that returns the first view model whose Name matches the cache's Name by
        /// ordinal, case-sensitive equality, or null when none does.
        /// </summary>
        public static DimensionItemCacheViewModel Find(ObservableCollection<DimensionItemCacheViewModel> collection, DimensionItemCache cubeItemCache)
        {
            foreach (DimensionItemCacheViewModel item in collection)
            {
                if (cubeItemCache.Name == item.Name)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Measure counterpart of the dimension item removal: Find locates the view model first,
        /// and it is removed outside the loop.
        /// </summary>
        public static bool FindAndRemove(ObservableCollection<MeasureCacheViewModel> collection, MeasureCache cubeItemCache)
        {
            MeasureCacheViewModel item = Find(collection, cubeItemCache);
            if (item != null)
            {
                collection.Remove(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Name equality is exact and case-sensitive, so '[Measures].[Sales]' and
        /// '[Measures].[sales]' are different measures to this lookup.
        /// </summary>
        public static MeasureCacheViewModel Find(ObservableCollection<MeasureCacheViewModel> collection, MeasureCache cubeItemCache)
        {
            foreach (MeasureCacheViewModel item in collection)
            {
                if (cubeItemCache.Name == item.Name)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Unlike the name-based overloads, this one matches by reference identity on the wrapped
        /// AttributeCache, so a different cache object with the same name is not removed.
        /// </summary>
        public static bool FindAndRemove(ObservableCollection<AttributeCacheViewModel> collection, AttributeCache cubeItemCache)
        {
            foreach (AttributeCacheViewModel item in collection)
            {
                if (ReferenceEquals(cubeItemCache, item.AttributeCache))
                {
                    collection.Remove(item);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Generic lookup over any collection of CubeItemCacheViewModel subtypes. It returns
        /// default(T), which is null for these reference types, when no Name equals uniqueName.
        /// </summary>
        public static T FindByUniqueName<T>(ObservableCollection<T> collection, string uniqueName) where T : CubeItemCacheViewModel
        {
            foreach (T item in collection)
            {
                if (uniqueName == item.Name)
                    return item;
            }
            return default(T);
        }

        #endregion // Collection Helpers

        #region Pivot Cells

        /// <summary>
        /// Probes PivotTable.CubeFields and treats any exception as not OLAP. A range outside any
        /// pivot table already fails on the PivotTable access, so such ranges also give false.
        /// </summary>
        public static bool IsOlap(Range clickedItem)
        {
            bool isOlap = true;
            try
            {
                var cubeFields = clickedItem.PivotTable.CubeFields;
            }
            catch (Exception)
            {
                isOlap = false;
            }
            return isOlap;
        }

        // Find the pivot line for the chart index, skipping subtotal, grand total and blank lines
        public static PivotLineCells GetChartPivotLineCells(PivotAxis axis, int index)
        {
            if (axis == null || index < 1)
                return null;

            PivotLines pivotLines = axis.PivotLines;
            int lineIndex = 1;
            while (index > 0)
            {
                if (pivotLines.Count < lineIndex)
                    return null;

                PivotLine pivotLine = pivotLines[lineIndex];
                // A line's kind is judged only by its first cell, read through the 1-based
                // PivotLineCells indexer.
                PivotCell firstCell = pivotLine.PivotLineCells[1];
                PivotCellType cellType = firstCell.PivotCellType;
                if (cellType != PivotCellType.PivotCellSubtotal &&
                    cellType != PivotCellType.PivotCellCustomSubtotal &&
                    cellType != PivotCellType.PivotCellBlankCell &&
                    cellType != PivotCellType.PivotCellGrandTotal)
                {
                    index--;
                }
                lineIndex++;
            }
            lineIndex--;
            return pivotLines[lineIndex].PivotLineCells;
        }

        public static Transformations.CellLocationType GetCellLocationType(Range range)
        {
            // IsOlap is also false for cells outside any pivot table, so NonPivotTable covers both
            // plain cells and non-OLAP pivots.
            if (!IsOlap(range))
                return Transformations.CellLocationType.NonPivotTable;

            try
            {
                PivotCell pivotCell = range.PivotCell;
                // Only five cell types are mapped. Grand totals, blank cells and every other type
                // fall to Unknown, as does any exception raised while reading PivotCell.
                switch (pivotCell.PivotCellType)
                {
                    case PivotCellType.PivotCellSubtotal:
                        return Transformations.CellLocationType.PivotCellSubtotal;
                    case PivotCellType.PivotCellPageFieldItem:
                        return Transformations.CellLocationType.PivotCellPageFieldItem;
                    case PivotCellType.PivotCellCustomSubtotal:
                        return Transformations.CellLocationType.PivotCellCustomSubtotal;
                    case PivotCellType.PivotCellPivotItem:
                        return Transformations.CellLocationType.PivotCellPivotItem;
                    case PivotCellType.PivotCellValue:
                        return Transformations.CellLocationType.PivotCellValue;
                    default:
                        return Transformations.CellLocationType.Unknown;
                }
            }
            catch (Exception)
            {
                return Transformations.CellLocationType.Unknown;
            }
        }

        #endregion // Pivot Cells

        #region Location and Images

        public static string VividLocation
        {
            get
            {
                if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                    int dllIndex = codeBase.IndexOf("Vivid.DLL", StringComparison.OrdinalIgnoreCase);
                    if (dllIndex == -1)
                        return string.Empty;

                    return codeBase.Substring(0, dllIndex);
                }

                // Otherwise the Manifest value of the add-in's registration under the current
                // user's Excel Addins key is used; a missing value gives null.
                string keyName = @"HKEY_CURRENT_USER\Software\Microsoft\Office\Excel\Addins\Vivid";
                string manifest = (string)Registry.GetValue(keyName, "Manifest", null);
                if (manifest == null)
                    return null;

                int separatorIndex = manifest.IndexOf("|", StringComparison.Ordinal);
                string location = null;
                if (separatorIndex > -1)
                {
                    string manifestPath = manifest.Substring(0, separatorIndex);
                    separatorIndex = manifestPath.LastIndexOf("\\", StringComparison.Ordinal);
                    location = "file://" + manifestPath.Substring(0, separatorIndex + 1);
                }
                else
                {
                    // Without a bar, the value must parse as an absolute URI, and a relative one
                    // throws. Only file URIs produce a location, built as the directory URI plus
                    // '/'; any other scheme leaves null.
                    Uri manifestUri = new Uri(manifest);
                    if (manifestUri.IsFile)
                    {
                        string directory = System.IO.Path.GetDirectoryName(manifestUri.LocalPath);
                        if (directory != null)
                            location = new Uri(directory) + "/";
                    }
                }
                return location;
            }
        }

        public static string MHtmlLocation
        {
            get
            {
                // Prefixes the scheme to whatever the location property returns, so a null or
                // empty location yields just 'mhtml:'.
                return string.Format(CultureInfo.InvariantCulture, "mhtml:{0}", VividLocation);
            }
        }

        public static byte[] ConvertImageToByteArray(Image imageToConvert)
        {
            // Saves in the image's own RawFormat, so the bytes keep the image's original encoding
            // instead of being re-encoded to a fixed format.
            using (MemoryStream stream = new MemoryStream())
            {
                imageToConvert.Save(stream, imageToConvert.RawFormat);
                return stream.ToArray();
            }
        }

        public static Image GetImageFromIcon(string fileName)
        {
            // GetIcon returns null for a missing resource, and ToBitmap is then called on that
            // result, so the name passed here must exist.
            Icon icon = GetIcon(fileName);
            return icon.ToBitmap();
        }

        public static Icon GetIcon(string fileName)
        {
            // Resources are looked up by manifest name, which is the fixed prefix plus fileName
            // including its extension. The lookup is case-sensitive, and a miss returns null.
            System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Ixvatro.Vivid.images.Vivid." + fileName);
            if (stream == null)
                return null;

            Icon icon = new Icon(stream);
            stream.Close();
            return icon;
        }

        public static Bitmap MakeNet2PngFromWpfBitmapSource(BitmapSource source)
        {
            try
            {
                // The PNG is encoded into a MemoryStream that is left open, because a GDI+ Bitmap
                // built from a stream needs that stream for the bitmap's lifetime. Any encoding or
                // construction failure yields null.
                MemoryStream stream = new MemoryStream();
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);
                return new Bitmap(stream);
            }
            catch
            {
                return null;
            }
        }

        #endregion // Location and Images

        #region Confirmations

        /// <summary>
        /// Each confirmation shows a modal Yes/No box over the given owner, with Yes as the default
        /// button, and returns true only when Yes is chosen.
        /// </summary>
        public static bool CommitConfirmation(IWin32Window owner)
        {
            return System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(owner,
                "Do you want to commit changes to the server?  If you do not, all changes since the last commit will be lost!",
                "Save Changes?", System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }

        public static bool ResetConfirmation(IWin32Window owner)
        {
            return System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(owner,
                "Are you sure you want to reset to last committed changes?",
                "Confirm Cancel", System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }

        public static bool DeleteConfirmation(string itemName, IWin32Window owner)
        {
            // The item name is quoted, so 'Sales' produces "Are you sure you want to delete
            // 'Sales'?"; a null or empty name asks about "this" instead.
            string itemText = "'" + itemName + "'";
            if (string.IsNullOrEmpty(itemName))
                itemText = "this";

            return System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(owner,
                "Are you sure you want to delete " + itemText + "?",
                "Delete Item", System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }

        public static bool CancelConfirmation(IWin32Window winForm)
        {
            // Shares its dialog title with ResetConfirmation but only asks about cancelling; the
            // owner is any Windows Forms window.
            return System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(winForm,
                "Are you sure you want to cancel?",
                "Confirm Cancel", System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1);
        }

        #endregion // Confirmations

        #region Visual Tree Helpers

        /// <summary>
        /// Starts with the element itself, so an element that is already a T is returned. The climb
        /// stops with null at the root or at the first ancestor that is not a UIElement, because
        /// the cast then yields null.
        /// </summary>
        public static T FindVisualParent<T>(this UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                    return correctlyTyped;

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

        public static FrameworkElement FindAncestor(Type ancestorType, Visual visual)
        {
            // Tests the starting visual too. The result is null if no ancestor has the type or if
            // the matching ancestor is not a FrameworkElement.
            while (visual != null && !ancestorType.IsInstanceOfType(visual))
                visual = (Visual)VisualTreeHelper.GetParent(visual);

            return visual as FrameworkElement;
        }

        public static bool HasVerticalOrientation(DependencyObject itemContainer)
        {
            // Vertical is the default: a null container, a missing parent, or a parent that is
            // neither a StackPanel nor a WrapPanel all count as vertical.
            bool hasVerticalOrientation = true;
            if (itemContainer != null)
            {
                Panel panel = VisualTreeHelper.GetParent(itemContainer) as Panel;
                StackPanel stackPanel;
                WrapPanel wrapPanel;
                if ((stackPanel = panel as StackPanel) != null)
                    hasVerticalOrientation = stackPanel.Orientation == Orientation.Vertical;
                else if ((wrapPanel = panel as WrapPanel) != null)
                    hasVerticalOrientation = wrapPanel.Orientation == Orientation.Vertical;
            }
            return hasVerticalOrientation;
        }

        public static FrameworkElement GetItemContainer(ItemsControl itemsControl, Visual bottommostVisual)
        {
            FrameworkElement itemContainer = null;
            if (itemsControl != null && bottommostVisual != null && itemsControl.Items.Count >= 1)
            {
                // The type of the first generated container stands for the type of every
                // container, and FindAncestor climbs from the visual under the pointer to the
                // nearest ancestor of that type. With no items, or when the first container has
                // not been generated, the result is null.
                DependencyObject firstContainer = itemsControl.ItemContainerGenerator.ContainerFromIndex(0);
                if (firstContainer != null)
                {
                    Type containerType = firstContainer.GetType();
                    itemContainer = FindAncestor(containerType, bottommostVisual);
                }
            }
            return itemContainer;
        }

        #endregion // Visual Tree Helpers

        // Find the start and end (the closing ';') of a calculation in an MDX script
        public static Tuple<int, int> FindCalculationInScript(string calcName, string script)
        {
            // Searches for the literal 'CREATE MEASURE ' followed by the name, ignoring case, so
            // the name must be written exactly as AmoMeasureName formats it. For a statement
            // starting at index 10, Item1 is 10 and Item2 is the index of its ';'. No match gives
            // (-1, -1); a match with no later ';' gives (start, -1).
            string calculation = "CREATE MEASURE " + calcName;
            int startIndex = script.IndexOf(calculation, StringComparison.OrdinalIgnoreCase);
            int endIndex = -1;
            if (startIndex > -1)
                endIndex = script.IndexOf(';', startIndex + 1);

            return new Tuple<int, int>(startIndex, endIndex);
        }

         #region Actions

        // Modify a measure's summarization type (which is an attribute's data type)
        internal static bool ChangeImplicitMeasureSummarizationType(MeasureCacheViewModel measure, ImplicitMeasureSummarizationType sumType)
        {
            // If the type is unchanged, the method returns true at once and leaves the script and
            // caches untouched.
            if (measure.ImplicitMeasureSummarizationType == sumType)
                return true;

            // The attribute behind the implicit measure is found in the cube's symbol table under
            // the measure's associated item name. Without it, or without an AMO cube, nothing
            // changes and false is returned.
            AttributeCache implicitAttributeCache = measure.Cube.SymbolTable[typeof (AttributeCache), measure.AssociatedImplicitDimensionItem] as AttributeCache;
            if (implicitAttributeCache == null)
                return false;

            PivotTableManager pivotTableManager = implicitAttributeCache.Cube.PivotTableManager;
            Cube cube = pivotTableManager.AmoCube;
            if (cube == null)
                return false;

            MdxScript defaultMdxScript = cube.DefaultMdxScript;

            // The old and new names come from the same type-specific template filled with the
            // attribute's non-unique name, so the old name can be rebuilt from the measure's
            // current summarization type.
            string newScriptName = string.Format(CultureInfo.InvariantCulture, AttributeItem.DaxNameTemplate(sumType),
                                                 implicitAttributeCache.NonUniqueName);

            // remove old amo measure first
            string oldScriptName = string.Format(CultureInfo.InvariantCulture, AttributeItem.DaxNameTemplate(measure.ImplicitMeasureSummarizationType), implicitAttributeCache.NonUniqueName);
            string parentDimensionName = implicitAttributeCache.ParentDimensionName;
            // The old statement is located by its full "[cube].'table'[name]" form, using the
            // in-memory table looked up by the parent dimension name.
            var table = pivotTableManager.InMemoryMetadata.Tables[parentDimensionName];
            string oldFullName = AmoMeasureName(oldScriptName, cube.Name, table.Name);
            string originalScriptText = defaultMdxScript.Commands[0].Text;
            Tuple<int, int> indices = FindCalculationInScript(oldFullName, defaultMdxScript.Commands[0].Text);
            // Removing from Item1 through Item2 inclusive cuts the statement and its ';'; for
            // example, start 10 and end 40 remove 31 characters. This edit stays local until
            // CreateAmoMeasure below calls Update, which sends the shortened script together with
            // the new statement.
            if (indices != null && indices.Item1 > -1 && indices.Item2 > -1)
                defaultMdxScript.Commands[0].Text =
                    defaultMdxScript.Commands[0].Text.Remove(indices.Item1, indices.Item2 - indices.Item1 + 1);

            // create new amo measure
            string newFormulaString = string.Format(CultureInfo.InvariantCulture, AttributeItem.DaxFormulaTemplate(sumType), parentDimensionName, implicitAttributeCache.NonUniqueName);
            // Uses the four-argument overload, which appends the statement and updates the server
            // in one step, without the underscore renaming done by the six-argument overload.
            if (CreateAmoMeasure(cube, newScriptName, newFormulaString, parentDimensionName) == null)
            {
                defaultMdxScript.Commands[0].Text = originalScriptText;
                return false;
            }

            // Now update the editor's cache and the measure's own cache.
            MeasureCache implicitMeasureCache = VividGlobals.VividAddIn.PivotTableEditor.ViewModel.CubeCache.SymbolTable[typeof(MeasureCache),measure.Name] as MeasureCache;
            UpdateMeasureCache(implicitMeasureCache, newScriptName, newFormulaString, sumType);
            UpdateMeasureCache(measure.MeasureCache, newScriptName, newFormulaString, sumType);

            return true;
        }

        // Update implicit measure cache info
        private static void UpdateMeasureCache(MeasureCache measureCache, string newScriptName, string newFormula, ImplicitMeasureSummarizationType sumType)
        {
            // Caption and name are both set to the generated script name, and IsImplicit is forced
            // to true, so the measure stays marked as implicit after the change.
            measureCache.Caption = newScriptName;
            measureCache.SetName(newScriptName);
            measureCache.Expression = newFormula;
            measureCache.IsImplicit = true;
            measureCache.ImplicitMeasureSummarizationType = sumType;
        }

        // Create a new measure from a dimension item or measure
        internal static CubeItemCacheViewModel CreateAmoMeasureFromDimensionItem(DimensionItemCacheViewModel dimensionItem)
        {     
            // A null item returns null. Otherwise the steps run in order: load in-memory metadata
            // if needed, and build the DAX formula and name from the attribute's data type. Then
            // create or reuse the measure on the server, get a matching MeasureCache, attach it
            // under the table's measure folder, and return its view model.
            if (dimensionItem != null)
            {
                PivotTableManager pivotTableManager = dimensionItem.DimensionItemCache.Cube.PivotTableManager;
                string tableName = dimensionItem.DimensionItemCache.ParentDimensionName;
                // Metadata is loaded lazily from the workbook, and IsVertipaq is set on the cube
                // cache before the attempt. If loading still yields nothing, the method returns
                // null before anything is created.
                if (pivotTableManager.InMemoryMetadata == null)
                {
                    pivotTableManager.CubeCache.IsVertipaq = true;
                    pivotTableManager.InMemoryMetadata = InMemoryMetadata.GetInMemoryTable(pivotTableManager.Workbook, pivotTableManager);
                }

                if (pivotTableManager.InMemoryMetadata == null)
                    return null;

                var table = pivotTableManager.InMemoryMetadata.Tables[tableName];
                var attribute = table.Attributes[dimensionItem.NonUniqueName];
                // The template is chosen by the attribute's data type and filled with the table
                // name and the attribute's non-unique name, so one attribute always produces the
                // same formula and base name.
                string formulaString = string.Format(CultureInfo.InvariantCulture, AttributeItem.DaxFormulaTemplate(attribute.DataType), tableName, dimensionItem.NonUniqueName);

                Cube amoCube = pivotTableManager.AmoCube;
                string scriptToCreateName = string.Format(CultureInfo.InvariantCulture, AttributeItem.DaxNameTemplate(attribute.DataType), dimensionItem.NonUniqueName);

                CubeCache cubeCache = dimensionItem.Cube;
                // The six-argument overload may return a different name with trailing underscores
                // when the base name is taken. That effective name is the one the cache and view
                // model use.
                string effectiveScriptName = CreateAmoMeasure(cubeCache, amoCube, formulaString, scriptToCreateName, tableName, pivotTableManager);

                // An existing cache with the same name and formula is reused; otherwise a new one
                // is built with the dimension item's caption and description.
                MeasureCache newMeasureCache = GetMeasureCacheForScript(effectiveScriptName, formulaString, dimensionItem, cubeCache);
                newMeasureCache.ImplicitMeasureSummarizationType = AttributeItem.ImplicitMeasureSummarizationType(attribute.DataType);

                // The measure folder is found by table name. If the cube cache has none, an error
                // box is shown and null is returned; by then the measure already exists on the
                // server.
                CubeItemCache cubeItemCache = dimensionItem.Cube.FindFromMeasures(table.Name);
                if (cubeItemCache == null)
                {
                    System.Windows.Forms.MessageBox.Show("Error adding implicit measure.", "Error adding implicit measure",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return null;
                }
                AddMeasureToCacheItem(cubeItemCache, newMeasureCache);

                // Find or create the view model for the new measure
                CubeCacheViewModel cacheViewModel = dimensionItem.FindParent<CubeCacheViewModel>();
                // An existing view model with the same name under the cube's measures is
                // preferred, so the tree does not get a second copy. Otherwise a new view model is
                // built from the cache with its other constructor arguments null.
                MeasureCacheViewModel measureCacheViewModel =
                    cacheViewModel.FindInMeasuresChildren(newMeasureCache.Name) as MeasureCacheViewModel ??
                    new MeasureCacheViewModel(newMeasureCache, null, null);
                return measureCacheViewModel;
            }
            return null;
        }

        // Add a measure to a cube item
        private static void AddMeasureToCacheItem(CubeItemCache cubeItem, MeasureCache newMeasure)
        {
            // Null arguments are ignored. A child with the same Name, compared exactly and
            // case-sensitively, blocks the add, so two calls for one measure leave a single entry.
            if (cubeItem == null || newMeasure == null)
                return;

            //Don't add if existing
            foreach (CubeItemCache measureCache in cubeItem.Children)
                if (measureCache.Name == newMeasure.Name) 
                    return;

            cubeItem.Children.Add(newMeasure);
        }

        // Get the measure cache object for a script
        private static MeasureCache GetMeasureCacheForScript(string scriptName, string formula, DimensionItemCacheViewModel dimensionItem, CubeCache cube)
        {
            // try to find existing measure cache
            MeasureCache measureCache = cube.SymbolTable[typeof (MeasureCache),
                                                          string.Format(CultureInfo.InvariantCulture, "[Measures].[{0}]",
                                                                        scriptName)] as MeasureCache;
            // The symbol table key is '[Measures].[name]'. A cache found under that key but with a
            // different Expression is not reused; a fresh MeasureCache is built in its place.
            if (measureCache == null || measureCache.Expression != formula)
                measureCache = new MeasureCache(dimensionItem.Caption, dimensionItem.Description, scriptName, formula,
                                                dimensionItem.Name, dimensionItem.Cube);
            return measureCache;
        }

        // Add an implicit measure to the cube
        public static string CreateAmoMeasure(CubeCache cube, Cube amoCube, string formula, string scriptName, string dimensionName, PivotTableManager pivotTableManager)
        {
            // Each loop pass tests one candidate name. If the measures rowset already lists it
            // under this table, it is returned. If the cube cache knows no measure by that name,
            // the statement is created and the rowset checked again. A name held by another cache
            // entry, a failed creation or an OperationException appends '_', so 'Sum of Qty'
            // becomes 'Sum of Qty_', then 'Sum of Qty__'. Null is returned once the name reaches
            // 100 characters.
            do
            {
                try
                {
                    // IsObscured is passed through to the rowset query, and the check compares the
                    // measure and measure group names exactly.
                    if (IsMeasureInMetadata(pivotTableManager, scriptName, dimensionName, cube.IsObscured))
                        return scriptName;

                    MeasureCache associatedMeasureCache = cube.SymbolTable[typeof (MeasureCache),
                                                                           string.Format(
                                                                               CultureInfo.InvariantCulture,
                                                                               "[Measures].[{0}]",
                                                                               scriptName)] as MeasureCache;

                    if(associatedMeasureCache == null)
                    {
                        string returnedScriptName = CreateAmoMeasure(amoCube, scriptName, formula, dimensionName);
                        if (IsMeasureInMetadata(pivotTableManager, returnedScriptName, dimensionName, cube.IsObscured))
                            return returnedScriptName;
                    }
                }
                catch (OperationException)
                {
                }

                scriptName += "_"; // Conflict naming automatically
            } while (scriptName.Length < 100);
            return null;
        }

        // Create an implicit measure to the cube
        public static string CreateAmoMeasure(Cube amoCube, string nonUniqueName, string formula, string tableName)
        {
            // The first command's text is saved before editing, so a failed server update can
            // restore the local script object.
            MdxScript script = amoCube.DefaultMdxScript;
            string previousText = string.Empty;
            if (script.Commands.Count > 0)
                previousText = script.Commands[0].Text;

            try
            {
                // AddToScript returns the full name in both of its paths, so Update runs even when
                // the name was already present and nothing was appended.
                string addToScript = AddToScript(script, nonUniqueName, formula, amoCube.Name, tableName);
                if (addToScript != null)
                    script.Update(UpdateOptions.Default, UpdateMode.Default);
            }
            catch (Exception)
            {
                // Any exception, from the edit or from Update, restores the text and returns null.
                // The six-argument overload then counts the attempt as failed, because
                // IsMeasureInMetadata returns false for a null name.
                amoCube.DefaultMdxScript.Commands[0].Text = previousText;
                return null;
            }

            return nonUniqueName;
        }

        private static bool IsMeasureInMetadata(PivotTableManager pivotTableManager, string measureName, string tableName, bool isObscured)
        {
            // Null never matches, so callers can pass the result of a failed creation straight in.
            if (measureName == null)
                return false;

            // The measures schema rowset is read fresh on each call and scanned row by row.
            // MEASURE_NAME and MEASUREGROUP_NAME (the table) are compared with exact,
            // case-sensitive equality.
            DataTable measuresTable = CubeCache.GetMeasuresRowsetTable(pivotTableManager.CubeDef, isObscured);
            foreach (DataRow row in measuresTable.Rows)
            {
                string currentMeasureName = row["MEASURE_NAME"].ToString();
                string currentMeasureTableName = row["MEASUREGROUP_NAME"].ToString();
                if (measureName == currentMeasureName && tableName == currentMeasureTableName)
                    return true;
            }
            return false;
        }

        // Get full SSAS script name to add to MDX script
        private static string CreateAmoMeasure(string name, string formula, string cubeName, string tableName)
        {
            // Builds a complete statement ending in '; '. For example, name 'Sum of Qty', formula
            // F, cube 'Model' and table 'Sales' give "CREATE MEASURE [Model].'Sales'[Sum of
            // Qty]=F; ".
            StringBuilder builder = new StringBuilder("CREATE MEASURE ");

            builder.Append(AmoMeasureName(name, cubeName, tableName));
            builder.Append("=");
            builder.Append(formula);

            builder.Append("; ");
            return builder.ToString();
        }

        // Format SSAS script measure name
        public static string AmoMeasureName(string name, string cubeName, string tableName)
        {
            // Puts the cube and measure in square brackets and the table in single quotes. For
            // example, ('Sum of Qty', 'Model', 'Sales') gives "[Model].'Sales'[Sum of Qty]", the
            // same text FindCalculationInScript looks for.
            string value =
                String.Format(CultureInfo.InvariantCulture, "[{0}].'{1}'[{2}]", cubeName,
                              tableName, name);
            return value;
        }

        // Add SSAS script, parsing the existing script and finding the location to add/update
        internal static string AddToScript(MdxScript script, string name, string formula, string cubeName, string tableName)
        {
            // A script without commands gets an empty command added, so there is always a first
            // command whose text can be edited.
            Microsoft.AnalysisServices.Command command;
            if (script.Commands.Count == 0)
            {
                command = new Microsoft.AnalysisServices.Command();
                script.Commands.Add(command);
            }
            else
                command = script.Commands[0];

            string fullName = AmoMeasureName(name, cubeName, tableName);

            // The full name is searched anywhere in the text, ignoring case. If found, nothing is
            // appended and the name is still returned, so repeated calls do not duplicate the
            // statement.
            if (command.Text != null && 0 <= command.Text.IndexOf(fullName, StringComparison.InvariantCultureIgnoreCase))
                return fullName;

            // New statements go after a newline at the end of the first command's text; a null
            // Text concatenates as empty.
            command.Text = command.Text + Environment.NewLine + CreateAmoMeasure(name, formula, cubeName, tableName);
            return fullName;
        }

        #endregion // Actions

        #region Drag/Drop Helper Methods

        /// <summary>
        /// Items the target control accepts pass through unchanged, cast to CubeItemCacheViewModel,
        /// so other objects become null. For a rejected type, a dimension item is turned into an
        /// implicit measure, which creates it on the server; other rejected items are returned as
        /// they are.
        /// </summary>
        private static CubeItemCacheViewModel TransformItemToNewType(object objectToInsert, ItemsControl itemsControl)
        {
            var transformedItem = objectToInsert as CubeItemCacheViewModel;
            if (!DragDropHelper.IsDropDataTypeAllowed(objectToInsert, itemsControl, false))
            {
                var dimensionItem = transformedItem as DimensionItemCacheViewModel;
                var measureCacheViewModel = transformedItem as MeasureCacheViewModel;
                if (dimensionItem != null)
                    return CreateAmoMeasureFromDimensionItem(dimensionItem);
            }
            return transformedItem;
        }

        public static void InsertItemInItemsControl(ItemsControl itemsControl, object itemToInsert, int insertionIndex)
        {
            if (itemToInsert == null)
            {
                return;
            }

            // Three cases: without an ItemsSource the item goes into Items directly, an IList
            // source gets the transformed item, and any other source is reached through its
            // IList<T> Insert method by reflection.
            IEnumerable sourceCollection = itemsControl.ItemsSource;

            if (sourceCollection == null)    // Not databound - insert in Items collection.
            {
                itemsControl.Items.Insert(insertionIndex, itemToInsert);
                return;
            }

            var sourceList = sourceCollection as IList;     // Bound to IList
            // The transform runs for both bound branches, so a server-side measure may already
            // have been created before the insert is attempted.
            CubeItemCacheViewModel transformedItem = TransformItemToNewType(itemToInsert,itemsControl);

            if (sourceList != null)
            {
                try
                {
                    sourceList.Insert(insertionIndex, transformedItem);
                }
                catch (PresentationEngine.CacheViewModelItemNotAddedException)
                {
                    // When the target refuses the item with the cache-specific exception, the
                    // original item is removed from the list instead of being inserted.
                    sourceList.Remove(itemToInsert);
                }
                // Not allowed to drop on the merged cell
                catch (ArgumentOutOfRangeException)
                {
                    // An insertion index past the end is retried one slot earlier with the
                    // transformed item; at index 0 nothing is inserted.
                    if (insertionIndex > 0)
                    {
                        sourceList.Insert(insertionIndex - 1, transformedItem);
                    }
                }

            }
            else   // Bound to IEnumerable
            {
                // Need to get Insert method via relection
                Type sourceType = sourceCollection.GetType();
                Type genericIListType = sourceType.GetInterface("IList`1");

                if (genericIListType != null)
                {
                    // Reflection finds the public Insert method on the concrete type; a source
                    // that does not implement IList<T> is left unchanged.
                    sourceType.GetMethod("Insert").Invoke(sourceCollection, new object[] { insertionIndex, itemToInsert });
                }
            }
        }

        public static int RemoveItemLocationWithoutRemoving(ItemsControl itemsControl, object itemToRemove)
        {
            // Returns the item's index in the control's Items view without changing anything, or
            // -1 for a null or absent item.
            int removalIndex = -1;
            if (itemToRemove != null)
            {
                removalIndex = itemsControl.Items.IndexOf(itemToRemove);
            }
            return removalIndex;
        }

        public static int RemoveItemFromItemsControl(ItemsControl itemsControl, object itemToRemove)
        {
            int removalIndex = -1;
            if (itemToRemove != null)
            {
                // The index comes from Items, the view over ItemsSource, and is then used directly
                // on the source list, so the two orders must agree. A sorted or filtered view
                // would remove a different element.
                removalIndex = itemsControl.Items.IndexOf(itemToRemove);
                if (removalIndex != -1)
                {
                    IEnumerable sourceCollection = itemsControl.ItemsSource;

                    if (sourceCollection == null)    // Not data-bound - remove from Items collection
                    {
                        itemsControl.Items.RemoveAt(removalIndex);
                    }
                    else
                    {
                        var sourceList = sourceCollection as IList; // Bound to IList

                        if (sourceList != null)
                        {
                            sourceList.RemoveAt(removalIndex);
                        }
                        else    // Bound to IEnumerable - get RemoveAt method via reflection
                        {
                            Type sourceType = sourceCollection.GetType();
                            Type genericIListType = sourceType.GetInterface("IList`1");

                            if (genericIListType != null)
                            {
                                // For sources that implement IList<T> but not IList, RemoveAt is
                                // called by reflection. Other sources are not changed, yet the
                                // index is still returned.
                                sourceType.GetMethod("RemoveAt").Invoke(sourceCollection, new object[] { removalIndex });
                            }
                        }
                    }

                }
            }
            return removalIndex;
        }

        //when true, we should handle the event.  False
        //means the drag operation has exited the WPF content of the host.
        public static bool WithinWpfHostBoundary(System.Windows.Forms.Form wpfHost)
        {
            // Compares the screen mouse position with the form's outer bounds using strict
            // inequalities, so a point exactly on the edge counts as outside. For example, a form
            // at (100,100) sized 400x300 accepts x from 101 to 499 and y from 101 to 399.
            System.Drawing.Point hostLocation = wpfHost.Location;
            System.Drawing.Point mousePosition = System.Windows.Forms.Control.MousePosition;
            if ((mousePosition.X > hostLocation.X) &&
                (mousePosition.Y > hostLocation.Y) &&
                (mousePosition.X < hostLocation.X + wpfHost.Width) &&
                (mousePosition.Y < hostLocation.Y + wpfHost.Height))
                return true;
            return false;
        }

        //Return true if the clicked point is in first half of the target element
        public static bool IsInFirstHalf(FrameworkElement container, Point clickedPoint, bool hasVerticalOrientation)
        {
            // The point must be relative to the container. With a height of 20, Y 9.5 gives true
            // and Y 10 gives false, so the exact midpoint belongs to the second half.
            return hasVerticalOrientation ? clickedPoint.Y < container.ActualHeight / 2 :
                                            clickedPoint.X < container.ActualWidth / 2;
        }

        public static bool IsMovementBigEnough(Point initialMousePosition, Point currentPosition)
        {
            // Movement on either axis that reaches the system minimum drag distance is enough;
            // these are the thresholds Windows uses to start a drag.
            return (Math.Abs(currentPosition.X - initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPosition.Y - initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance);
        }
        #endregion

        #region Methods
        public static Worksheet GetWorksheet(Workbook workbook, string name)
        {
            // Names are compared with ordinal, case-sensitive Equals, so 'Data' and 'data' are
            // different sheets here; a null workbook or name returns null.
            if (workbook == null || name == null)
                return null;

            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                if (worksheet.Name.Equals(name))
                    return worksheet;
            }
            return null;
        }

        // Work around setting focus from a non-focused app
        public static void Focus(UIElement element)
        {
            // when invoked from own window then focus will work normally (this is more human use):
            ThreadPool.QueueUserWorkItem(state => {
                // The work item runs on a pool thread and marshals back through the element's
                // dispatcher, so Focus returns at once and the focus change waits its turn in the
                // dispatcher queue. Dispatcher.Invoke needs a concrete delegate type, hence the
                // cast to MethodInvoker.
                UIElement elem = (UIElement)state;
                elem.Dispatcher.Invoke(DispatcherPriority.Normal,
                (MethodInvoker)delegate
                {
                    // Sets both logical focus and keyboard focus; keyboard focus is what routes
                    // typing into the element.
                    elem.Focus();
                    Keyboard.Focus(elem);
                }
                );
            }, element);
        }

        // Collect the levels of all hierarchies into a flat list
        public static void FlattenPeriods(ICollection<AttributeCache> timeDimensionItems, ICollection<LevelCache> periodsFlat)
        {
            // Only attributes that are HierarchyCache instances are flattened; other attributes
            // are skipped, and a null input leaves periodsFlat unchanged.
            if(timeDimensionItems == null)
                return;

            foreach(AttributeCache tdimItem in timeDimensionItems)
            {
                HierarchyCache hierarchicalDimItem = tdimItem as HierarchyCache;
                if (hierarchicalDimItem != null)
                    FlattenPeriods(hierarchicalDimItem, periodsFlat);
            }
        }

        // Recurse into the children, then add the levels of a hierarchy
        private static void FlattenPeriods(DimensionItemCache dimensionItem, ICollection<LevelCache> periodsFlat)
        {
            if (dimensionItem == null)
                return;

            // Children are visited before the item's own levels, so nested hierarchies contribute
            // first. For a hierarchy H with levels L1 and L2 and a child hierarchy C with level K,
            // the result is K, L1, L2.
            foreach (CubeItemCache childDimItem in dimensionItem.Children)
                FlattenPeriods(childDimItem as DimensionItemCache, periodsFlat);

            HierarchyCache hierarchy = dimensionItem as HierarchyCache;
            if (hierarchy == null)
                return;

            foreach (LevelCache levelCache in hierarchy.Levels)
                periodsFlat.Add(levelCache);
        }

        public static object GetLogicalParentOfType(DependencyObject child, Type targetType)
        {
            if (child == null)
            {
                return null;
            }

            // Uses exact type equality, so subclasses of targetType do not match. The child itself
            // is checked first, and the walk follows the logical tree, not the visual tree,
            // returning null at its top.
            if (child.GetType() == targetType)
            {
                return child;
            }

            return GetLogicalParentOfType(LogicalTreeHelper.GetParent(child), targetType);
        }

        public static object GetLogicalParentWithInterface(DependencyObject child, string interfaceName)
        {
            if (child == null)
            {
                return null;
            }

            // The interface is looked up by name through Type.GetInterface, so interfaceName may
            // be a simple or a namespace-qualified name; the child itself is checked first.
            if (child.GetType().GetInterface(interfaceName) != null)
            {
                return child;
            }

            return GetLogicalParentWithInterface(LogicalTreeHelper.GetParent(child), interfaceName);
        }

        public static Recordset ConvertToRecordset(this DataTable inputTable)
        {
            // Builds a disconnected client-side recordset. Columns are appended to Fields before
            // Open, because ADO only allows fields to be defined on a closed recordset; opening
            // without a source or connection keeps it purely in memory.
            Recordset resultTable = new RecordsetClass();
            resultTable.CursorLocation = CursorLocationEnum.adUseClient;

            Fields resultFields = resultTable.Fields;
            DataColumnCollection inputColumns = inputTable.Columns;

            foreach (DataColumn inputColumn in inputColumns)
            {
                // Each column keeps its name, its MaxLength as the defined size and its
                // nullability; the ADO type comes from TranslateType.
                resultFields.Append(inputColumn.ColumnName, TranslateType(inputColumn.DataType),
                inputColumn.MaxLength, inputColumn.AllowDBNull ? FieldAttributeEnum.adFldIsNullable : FieldAttributeEnum.adFldUnspecified,
                null);
            }

            resultTable.Open(Missing.Value, Missing.Value, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, 0);

            foreach (DataRow inputRow in inputTable.Rows)
            {
                // Each row is added with AddNew and filled by column ordinal, so the recordset
                // fields must stay in the same order as the table's columns.
                resultTable.AddNew(Missing.Value, Missing.Value);

                for (int count = 0; count < inputColumns.Count; count++)
                {
                    resultFields[count].Value = inputRow[count];
                }
            }
            return resultTable;
        }

        private static DataTypeEnum TranslateType(Type columnType)
        {
            // Types are matched by full type name. Decimal maps to adCurrency and String to
            // adVarWChar; any unlisted type, such as Guid or a byte array, falls back to adDouble.
            var type = columnType.UnderlyingSystemType.ToString();
            switch (type)
            {
                case "System.Boolean":
                    return DataTypeEnum.adBoolean;
                case "System.Byte":
                    return DataTypeEnum.adUnsignedTinyInt;
                case "System.Char":
                    return DataTypeEnum.adChar;
                case "System.DateTime":
                    return DataTypeEnum.adDate;
                case "System.Decimal":
                    return DataTypeEnum.adCurrency;
                case "System.Double":
                    return DataTypeEnum.adDouble;
                case "System.Int16":
                    return DataTypeEnum.adSmallInt;
                case "System.Int32":
                    return DataTypeEnum.adInteger;
                case "System.Int64":
                    return DataTypeEnum.adBigInt;
                case "System.SByte":
                    return DataTypeEnum.adTinyInt;
                case "System.Single":
                    return DataTypeEnum.adSingle;
                case "System.UInt16":
                    return DataTypeEnum.adUnsignedSmallInt;
                case "System.UInt32":
                    return DataTypeEnum.adUnsignedInt;
                case "System.UInt64":
                    return DataTypeEnum.adUnsignedBigInt;
                case "System.String":
                    //In case of string, assume Unicode
                    return DataTypeEnum.adVarWChar;
                default:
                    return DataTypeEnum.adDouble;
            }
        }

        /// <summary>
        /// These friendly names serve both as dictionary keys and as switch labels below, so
        /// changing one of the strings changes which format it selects.
        /// </summary>
        public const string NumberFormatGeneral = "General";
        public const string NumberFormatCurrency = "Currency";
        public const string NumberFormatAccounting = "Accounting";
        public const string NumberFormatNumber = "Number";
        public const string NumberFormatPercentage = "Percentage";
        public const string NumberFormatText = "Text";
        public const string NumberFormatDate1 = "Date1 (mm/dd/yyyy)";
        public const string NumberFormatDate2 = "Date2 (yyyy/mm/dd)";
        public const string NumberFormatTime = "Time (hh:mm:ss)";
        public const string NumberFormatScientific = "Scientific";
        public const string NumberFormatFraction = "Fraction";

        public static void PopulateNumberFormatList(IDictionary<string, string> dictionary)
        {
            // Only an empty dictionary is filled, so a second call does nothing. Several templates
            // carry the literal token DECIMALS, which this method leaves in place, and 'Custom'
            // maps to the General format.
            if (dictionary.Count == 0)
            {
                dictionary.Add(NumberFormatGeneral, NumberFormatGeneral);
                dictionary.Add(NumberFormatCurrency, "$#,##0DECIMALS");
                dictionary.Add(NumberFormatAccounting, "_($* #,##0.00_);_($* (#,##0.00);_($* \"-\"???_);_(@_)");
                dictionary.Add(NumberFormatNumber, "#,##0DECIMALS");
                dictionary.Add(NumberFormatPercentage, "0DECIMALS%");
                dictionary.Add(NumberFormatText, "@");
                dictionary.Add(NumberFormatDate1, "m/d/yyyy");
                dictionary.Add(NumberFormatDate2, "yyyy/m/d");
                dictionary.Add(NumberFormatTime, "h:mm:ss AM/PM");
                dictionary.Add(NumberFormatScientific, "0DECIMALSE+00");
                dictionary.Add(NumberFormatFraction, "# ???/???");
                dictionary.Add("Custom", NumberFormatGeneral);
            }
        }

        public static string FriendlyToUglyNumberFormat(string friendlyName)
        {
            // Returns a concrete format for each friendly name. Currency yields two decimals while
            // Number and Percentage yield none. The date and time names are not listed and fall to
            // General, as does any unknown name.
            switch (friendlyName)
            {
                case NumberFormatGeneral:
                    return NumberFormatGeneral;
                case NumberFormatCurrency:
                    return "$#,##0.00";
                case NumberFormatAccounting:
                    return "_($* #,##0.00_);_($* (#,##0.00);_($* \"-\"???_);_(@_)";
                case NumberFormatNumber:
                    return "#,##0";
                case NumberFormatPercentage:
                    return "0%";
                case NumberFormatText:
                    return "@";
                case NumberFormatScientific:
                    return "0E+00";
                case NumberFormatFraction:
                    return "# ???/???";
                default:
                    return NumberFormatGeneral;
            }
        }

        public static bool IsDate1(string numberFormat, out int decimals, out bool hasCommas)
        {
            // Each check builds its pattern and hands it to IsNumberFormat, which requires the
            // match to cover the entire string; the date and time checks each accept one fixed
            // format.
            var Date1 = new Regex(@"\[\$-409\]m/d/yyyy h:mm AM/PM;@");
            return IsNumberFormat(Date1, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsDate2(string numberFormat, out int decimals, out bool hasCommas)
        {
            var Date2 = new Regex(@"\[\$-409\]yyyy/m/d h:mm AM/PM;@");
            return IsNumberFormat(Date2, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsTime(string numberFormat, out int decimals, out bool hasCommas)
        {
            var Time = new Regex(@"\[\$-F400\]h:mm:ss AM/PM");
            return IsNumberFormat(Time, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsText(string numberFormat, out int decimals, out bool hasCommas)
        {
            var text = new Regex(@"@");
            return IsNumberFormat(text, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsFraction(string numberFormat, out int decimals, out bool hasCommas)
        {
            var fraction = new Regex(@"# \?\?\?/\?\?\?");
            return IsNumberFormat(fraction, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsCurrency(string numberFormat, out int decimals, out bool hasCommas)
        {
            // '$#,##0.00' matches with decimals 2 and hasCommas true, and '$##0' matches with
            // decimals 0. The comma is optional in the pattern, and hasCommas is decided
            // separately.
            var pattern = new Regex(@"\$#,?##0(\.(?<decimals>0*))?");
            return IsNumberFormat(pattern, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsNumber(string numberFormat, out int decimals, out bool hasCommas)
        {
            // Because the whole string must match, '#,##0.00' is a Number with 2 decimals, but
            // '$#,##0.00' is not: the match found starts after the '$' and is one character short.
            var pattern = new Regex(@"#,?##0(\.(?<decimals>0*))?");
            return IsNumberFormat(pattern, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsPercentage(string numberFormat, out int decimals, out bool hasCommas)
        {
            // '0.0%' gives decimals 1 and '0%' gives decimals 0.
            var pattern = new Regex(@"0(\.(?<decimals>0*))?%");
            return IsNumberFormat(pattern, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsAccounting(string numberFormat, out int decimals, out bool hasCommas)
        {
            // Matches the four-section accounting layout. Only the first section's decimals are
            // captured; the negative section accepts any count of decimal zeros and the zero
            // section any count of '?'.
            var accountingPattern = new Regex(@"_\(\$\* #,?##0(\.(?<decimals>0*))?_\);_\(\$\* \(#,?##0(\.0*)?\);_\(\$\* \x22-\x22[\?]*_\);_\(@_\)");
            return IsNumberFormat(accountingPattern, numberFormat, out decimals, out hasCommas);
        }

        public static bool IsScientific(string numberFormat, out int decimals, out bool hasCommas)
        {
            var scientificPattern = new Regex(@"0\.(?<decimals>0*)E\+00");
            return IsNumberFormat(scientificPattern, numberFormat, out decimals, out hasCommas);
        }

        private static bool IsNumberFormat(Regex pattern, string numberFormat, out int decimals, out bool hasCommas)
        {
            // A null format gives false, with decimals -1 and hasCommas false.
            if (numberFormat == null)
            {
                decimals = -1;
                hasCommas = false;
                return false;
            }

            //Even if the value is not the pattern, we can still get hasCommas
            if (numberFormat.Contains(","))
                hasCommas = true;
            else
                hasCommas = false;

            // The first match can only equal the input length if it starts at index 0 and spans
            // the whole string, which makes this a full-string test. A failed match has length 0,
            // so an empty format string counts as a match.
            Match match = pattern.Match(numberFormat);
            if (match.Length == numberFormat.Length)
            {
                // The decimals group is read by substitution; an empty or unmatched group gives
                // length 0, so '#,##0' under IsNumber gives decimals 0.
                decimals = match.Result("${decimals}").Length;
                return true;
            }

            decimals = -1;
            return false;
        }

        // Carry around an original version of the CUBEFIELD
        // function to allow the correct manipulation of the @ symbol.  Once we 
        // carry around the unadulterated version we should discard it and not
        // pass it around as it will cause multiple "unescaping" problems
        public static string ConvertAmpToRealAmpersand(string cubeFieldPath)
        {
            // Null or empty input returns null rather than an empty string.
            if (string.IsNullOrEmpty(cubeFieldPath))
                return null;

            // Replace "&amp;" with real "&" symbol
            return cubeFieldPath.Replace("&amp;", "&");
        }

        // Excel will eliminate a hierarchy in an axis but not in the field list obfuscating the level totals.
        // Using Excel.Range uniquename will result in a bad level because it does not track the hierarchy. This
        // method removes the hierarchy portion from the uniquename which will take the column/levels out of the axis 
        // and not cause them to reappear on the a later refresh.
        public static string LevelNameWithoutHierarchy(string uniqueName)
        {
            // The dimension and hierarchy parts accept only word characters and spaces. The level
            // part accepts any character and is greedy, so it runs to the last ']' and keeps any
            // member that follows. '[Date].[Calendar].[Year]' gives '[Date].[Year]', and
            // '[Date].[Calendar].[Year].&[2001]' gives '[Date].[Year].&[2001]'. No match gives
            // null.
            var pattern =
                new Regex(
                    @"(?<dimensionName>\[[\w ]+\])\.\[[\w ]+\]\.(?<levelName>\[[\(\)\w\W ]+\])");
            System.Text.RegularExpressions.Match match = pattern.Match(uniqueName);
            if (match.Length > 0)
            {
                return match.Result("${dimensionName}.${levelName}");
            }
            return null;
        }

        // Since PivotField.SourceName always includes the cube name, we just want to remove this.
        // The SourceName will look like: CUBE_NAME.[MeasureName].
        public static string GetMeasureNameOnly(string measureName)
        {
            // Also handles non-compliant measures such as Measure!Amount
            var pattern = new Regex(@".*\[(?<measureName>.+)\]");
            // The greedy prefix pushes the match to the last '[' that still has a ']' after it,
            // and the captured name runs to the final ']'. '[Cube].[Sales Amount]' gives 'Sales
            // Amount'; text without a '[' ... ']' pair gives null.
            System.Text.RegularExpressions.Match match = pattern.Match(measureName);
            if (match.Length > 0)
            {
                return match.Result("${measureName}");
            }
            return null;
        }

        // For selections.
        // Returns the name of the last member in a unique name.
        public static string GetLastMemberNameOnly(string uniqueName)
        {
            // Takes the last '&[...]' whose name holds only word characters, spaces and hyphens.
            // '[Date].[Year].&[2001].&[Q-2]' gives 'Q-2'. A last member containing another
            // character, such as '/', is passed over for an earlier one that fits, and if none
            // fits the result is null.
            var pattern = new Regex(@".*&\[(?<memberName>[\w -]+)\]");
            System.Text.RegularExpressions.Match match = pattern.Match(uniqueName);
            if (match.Length > 0)
            {
                return match.Result("${memberName}");
            }
            return null;
        }

        // Deal with "[Dimension].[Hierarchy].[Level].[Member]".  If (sourceName.Contains(hiarchyName))
        // make sure to use this to get the LevelName.
        public static string GetLevelNameOnly(string uniqueName)
        {
            // Needs three bracketed parts joined by dots, the first two made of word characters
            // and spaces; the third is captured and may also hold parentheses and hyphens.
            // '[Date].[Calendar].[Calendar Year].&[2001]' gives 'Calendar Year'.
            var pattern = new Regex(@"(\[[\w ]+\])\.\[[\w ]+\]\.\[(?<levelName>[\(\)\w\- ]+)\]");
            System.Text.RegularExpressions.Match match = pattern.Match(uniqueName);
            if (match.Length > 0)
            {
                return match.Result("${levelName}");
            }
            return null;
        }


        // Retrieve cube name.  Cube names starting with the "$" sign are skipped.
        public static string RetrieveCube(Microsoft.AnalysisServices.AdomdClient.CubeCollection cubes, BracketState brackets)
        {
            // Returns the first cube, in collection order, whose name does not begin with '$'. The
            // name is bracketed unless brackets is BracketState.NoBrackets, giving 'Model' or '[Model]';
            // null comes back when every cube is skipped or there are none.
            foreach (CubeDef cube in cubes)
                if (!cube.Name.StartsWith("$", StringComparison.CurrentCultureIgnoreCase))
                    return brackets == BracketState.NoBrackets ? cube.Name : new StringBuilder("[").Append(cube.Name).Append("]").ToString();
            return null;
        }


        public static string GetFirstDimensionNameFromMdx(string mdxExpression)
        {
            // Gives the text between the first '[' and the next ']', so '[Product].[Color]' gives
            // 'Product'. Null or empty input, input shorter than three characters, or a missing
            // bracket gives null.
            if (string.IsNullOrEmpty(mdxExpression)) return null;

            // CUBEMEMBERPROPERTY returns ex. "[DateTime Table].[Date].&[8/1/2004].MEMBER_CAPTION"
            if (mdxExpression.Length < 3) return null;

            // 1st Square Bracket Surrounding Dimension Name in MDX
            int squareBracket1 = mdxExpression.IndexOf('[');
            if (squareBracket1 == -1) return null;

            // 2nd Square Bracket Surrounding Dimension Name
            int squareBracket2 = mdxExpression.IndexOf(']', squareBracket1);
            if (squareBracket2 == -1) return null;

            if (squareBracket2 - squareBracket1 - 1 < 0)
                throw new ArgumentOutOfRangeException(String.Format(CultureInfo.CurrentCulture, "In GetFirstDimensionNameFromMdx {0} {1}", mdxExpression, squareBracket2 - squareBracket1 - 1));

            return mdxExpression.Substring(squareBracket1 + 1, squareBracket2 - squareBracket1 - 1);
        }

        public static string GetDimensionName(string fullPathName)
        {

            int startIndex = 0;

            if (fullPathName == null || fullPathName.Length == 0)
            {
                throw new ArgumentException("Dimension name is too short or null.");
            }

            // A leading '[' switches to bracketed mode, in which the name runs to the first ']'
            // and a missing ']' throws. Otherwise the name runs to the first '.', or is the whole
            // string when there is none. '[Product].[Color]' and 'Product.Color' both give
            // 'Product'; '[]' is too short and throws, and null or empty input throws too.
            if (fullPathName[0] == '[')
            {
                startIndex = 1;
                if (fullPathName.Length < 3)
                {
                    throw new ArgumentException("Dimension name is too short.");
                }
            }

            // need to look for both a dot and spaces
            // while inside [], special characters are o.k.
            // outsdie [], look for dots, or spaces.

            int endIndex;
            if (startIndex == 0)
            {
                endIndex = fullPathName.IndexOf('.');
            }
            else
            {
                endIndex = fullPathName.IndexOf(']', 1);
                if (endIndex == -1)
                {
                    throw new ArgumentException("No trailing ']' symbol for dimension.");
                }
            }

            string ret;
            if (endIndex == -1)
            {
                ret = fullPathName.Substring(startIndex);
            }
            else
            {
                if (endIndex - startIndex < 0)
                    throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "In GetDimensionName {0} {1}", fullPathName, endIndex - startIndex));

                ret = fullPathName.Substring(startIndex, endIndex - startIndex);
            }
            return ret;
        }

        public static string GetHierarchyName(string fullPathName)
        {
            int startIndex = 0;

            if (string.IsNullOrEmpty(fullPathName))
            {
                throw new ArgumentException("Hierarchy name is too short or null.");
            }

            // The search starts at index 1 because index 0 is taken to belong to the dimension, so
            // '[Product].[Color].[Red]' gives 'Color'. With no '[' after index 0, everything after
            // the first '.' is returned ('Product.Color.Red' gives 'Color.Red'), and if there is
            // no '.' either, the method throws.
            startIndex = fullPathName.IndexOf('[', 1);  // we know the first index is the dimension
            if (startIndex == -1)
            {
                // no bracket, look for .
                startIndex = fullPathName.IndexOf('.');
                if (startIndex == -1)
                {
                    throw new ArgumentException("Invalid form of Dimension.Hierarchy.");
                }

                return fullPathName.Substring(startIndex + 1);
            }

            // If a '[' has no ']' after it, endIndex is -1, which fails the check and throws
            // ArgumentException.
            int endIndex = fullPathName.IndexOf(']', startIndex + 1);
            if (endIndex - startIndex < 0)
                throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, "In GetHierarchynName {0} {1}", fullPathName, endIndex - startIndex - 1));

            return fullPathName.Substring(startIndex + 1, endIndex - startIndex - 1);
        }

        public static string GetHierarchyPath(this string fullPathName)
        {
            int currIndex = 0;
            try
            {
                // Advances past the first two '.' characters, counting dots inside brackets too,
                // and keeps everything before the second one. '[Product].[Color].[Color].&[Red]'
                // gives '[Product].[Color]'. With fewer than two dots a search fails, the index
                // drops back to 0 and the check throws; the catch turns this, and a null input,
                // into null.
                for (int i = 0; i < 2; i++) // move past dimension and hierarchy names
                {
                    currIndex = fullPathName.IndexOf('.', currIndex);
                    currIndex++;
                }
                // return the full string except the last .
                if (currIndex - 1 < 0)
                    throw new ArgumentOutOfRangeException(String.Format(CultureInfo.CurrentCulture, "In GetHierarchyPath: {0} {1}", fullPathName, currIndex - 1));

                return fullPathName.Substring(0, currIndex - 1);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetLevelWithHierarchyName(this string fullPathName)
        {
            // Same walk as GetHierarchyPath but past three dots, so
            // '[Product].[Color].[Color].&[Red]' gives '[Product].[Color].[Color]'. A failed
            // search resets the index to 0, and the next search restarts from the beginning. Any
            // exception, including one from null input, returns null.
            int currIndex = 0;
            try
            {
                // get one more level from GetHierarchyName
                for (int i = 0; i < 3; i++)
                {
                    currIndex = fullPathName.IndexOf('.', currIndex);
                    currIndex++;
                }

                // return the full string except the last .
                if (currIndex - 1 < 0)
                    throw new ArgumentOutOfRangeException(String.Format(CultureInfo.CurrentCulture, "In GetLevelWithHierarchyName: {0} {1}", fullPathName, currIndex - 1));

                return fullPathName.Substring(0, currIndex - 1);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string GetValueFromMdxCell(string fullPathName)
        {
            // Returns the text between the last '[' and the last ']', so '[Date].[Year].&[2001]'
            // gives '2001'. Without brackets the computed length is -1 and
            // ArgumentOutOfRangeException is thrown; null input throws as well.
            int last = fullPathName.LastIndexOf('[');
            int end = fullPathName.LastIndexOf(']');

            if (end - last - 1 < 0)
                throw new ArgumentOutOfRangeException(String.Format(CultureInfo.CurrentCulture, "In GetValueFromMdxCell: {0} {1}", fullPathName, end - last - 1));

            return fullPathName.Substring(last + 1, end - last - 1);
        }

        // Remove the last member
        public static string GetMemberNFromHierarchyName(string fullPathName, int nthMember)
        {
            // Runs nthMember + 2 searches for '.&', each starting at the '&' of the previous hit.
            // A failed search sets the index to 0. A final index below 2, as for a path with no
            // members at all, returns the path unchanged.
            int currIndex = 0;
            for (int i = 0; i <= nthMember + 1; i++) // move past dimension and hierarchy names
            {
                currIndex = fullPathName.IndexOf(".&", currIndex, StringComparison.OrdinalIgnoreCase);
                currIndex++;
            }

            // return the full string except the last member
            if (currIndex < 2)
                return fullPathName;

            return fullPathName.Substring(0, currIndex - 2);
        }

        // Unique path should contain the following objects:
        //      Dimension
        //      Hierarchy
        //      Level (Optional with Hierarchy)
        //      Member (Optional)
        public static int GetNumberOfMembers(string fullPathName)
        {
            // Counts every '&' character, which for well-formed unique names means one per
            // '.&[...]' member key; an '&' inside a name is counted too.
            // '[Date].[Year].&[2001].&[2]' gives 2, and null or empty input gives 0.
            if (String.IsNullOrEmpty(fullPathName))
                return 0;

            // This is the most common to query individual members
            return fullPathName.Count(character => character == '&');
        }

        public static string GetMembersString(this string fullPath)
        {
            // Returns everything from the first '&' to the end, so '[Date].[Year].&[2001].&[2]'
            // gives '&[2001].&[2]'. The result is null when there is no '&'; null input throws.
            int memberStartIndex = fullPath.IndexOf('&');
            if (memberStartIndex == -1)
                return null;

            return fullPath.Substring(memberStartIndex);
        }

        public static string GetDimensionString(string fullName)
        {
            if (fullName == null)
                return null;

            // Keeps everything up to and including the first ']', so '[Date].[Year]' gives
            // '[Date]'. Text without a ']' and null input give null.
            int dimEndIndex = fullName.IndexOf(']');
            if (dimEndIndex == -1)
                return null;

            return fullName.Substring(0, dimEndIndex + 1);
        }

        // AttributeName's come in the following form:
        // [DATE].[Calendar].[Calendar Year].&[2001].&[2]...
        public static string GetAttributeNameAfterStrippingAmpersand(string attributeName)
        {
            // Keeps the text before the first '.&', so the example above gives
            // '[DATE].[Calendar].[Calendar Year]'. Names without members return null, not the
            // input.
            if (String.IsNullOrEmpty(attributeName))
                return null;

            // Ordinal case used since it seems that Excel workbooks do have case change cache problems
            int nameIndex = attributeName.IndexOf(".&", StringComparison.OrdinalIgnoreCase);
            if (nameIndex < 0)
                return null;

            string strippedName = attributeName.Substring(0, nameIndex);

            return strippedName;
        }

        public static string GetDimensionNameFromExpression(string expression)
        {
            // The first ']' must come after the first '[' and before the first '.'.
            // '[Product].[Color]' gives 'Product'. 'Sales.[Amount]' gives null because its first
            // ']' follows the dot, and text without brackets also gives null. Null input throws.
            int dotIndex = expression.IndexOf('.');
            if (dotIndex == -1)
                return null;
            int openBracketIndex = expression.IndexOf('[');
            int closeBracketIndex = expression.IndexOf(']');
            if (openBracketIndex >= closeBracketIndex || closeBracketIndex > dotIndex)
                return null;

            string dimensionName = expression.Substring(openBracketIndex + 1, closeBracketIndex - openBracketIndex - 1);
            return dimensionName;
        }

        public static string StripBrackets(string bracketedName)
        {
            // Only the first character is checked: '[Sales]' gives 'Sales', 'Sales' is returned
            // unchanged, and strings shorter than two characters throw.
            if (bracketedName.Length < 2)
                throw new ArgumentOutOfRangeException(String.Format(CultureInfo.CurrentCulture, "In StripBrackets: {0} {1}", bracketedName, bracketedName.Length - 2));

            if (bracketedName[0] == '[')
                return bracketedName.Substring(1, bracketedName.Length - 2);

            return bracketedName;
        }

        public static System.Windows.Forms.NativeWindow GetExcelWindow()
        {
            try
            {
                // Wraps the main window handle of the current process, which for an in-process
                // add-in is the Excel window, so it can own Windows Forms dialogs. Callers must
                // call ReleaseHandle when done; any failure returns null.
                var win = new System.Windows.Forms.NativeWindow();
                win.AssignHandle(Process.GetCurrentProcess().MainWindowHandle);
                return win;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void LoadRtf(string rtf, RichTextBox richTextBox)
        {
            // Null or empty RTF throws ArgumentNullException. Otherwise the string is written to a
            // memory stream, rewound and loaded as RTF over the whole document range, replacing
            // its content.
            if (String.IsNullOrEmpty(rtf)) throw new ArgumentNullException("rtf");
            TextRange tr = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            System.IO.MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                System.IO.StreamWriter sw = null;
                try
                {
                    sw = new StreamWriter(ms);
                    sw.Write(rtf);
                    sw.Flush();
                    ms.Seek(0, SeekOrigin.Begin);
                    tr.Load(ms, DataFormats.Rtf);
                }
                finally
                {
                    // Disposing the writer also disposes the memory stream under it, so ms is
                    // cleared to stop the outer finally from disposing it a second time. The outer
                    // finally only disposes ms when no writer was created.
                    if (sw != null)
                    {
                        sw.Dispose();
                        ms = null;
                    }
                }
            }
            finally
            {
                if (ms != null) ms.Dispose();
            }
        }

        public static bool IsDouble(object obj)
        {
            // Strip out any percent (%) symbols
            string strObj = obj as string;
            if (!String.IsNullOrEmpty(strObj) && strObj.EndsWith("%", StringComparison.CurrentCultureIgnoreCase))
                obj = strObj.Substring(0, strObj.Length - 1);

            try
            {
                Convert.ToDouble(obj, CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static bool IsValidUrl(object instance)
        {
            // Only Uri instances are considered, and each is checked with a real request using a
            // 2000 ms timeout, which blocks the calling thread. Any response counts as valid; any
            // exception, including an HTTP error status, counts as invalid.
            if (instance is Uri)
            {
                try
                {
                    WebRequest request = WebRequest.Create((Uri)instance);
                    request.Timeout = 2000;
                    using (WebResponse response = request.GetResponse())
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        public static bool IsSize(object instance)
        {
            return instance is System.Windows.Size;
        }

        public static object ColorFromValue(string targetValue)
        {
            if (!String.IsNullOrEmpty(targetValue))
            {
                try
                {
                    // Accepts 'RRGGBB' or 'AARRGGBB' hex with every '#' removed; other lengths of
                    // at least six are read as RRGGBB from the start. '#80FF0000' gives alpha 128
                    // and red 255, and 'FF0000' gives opaque red. Too short or non-hex input falls
                    // to the catch and yields opaque black, while null or empty gives null.
                    targetValue = targetValue.Replace("#", String.Empty);
                    byte startIndex = 0;

                    byte a = 255, r, g, b;
                    if (targetValue.Length == 8) // Includes alpha channel
                    {
                        a = Convert.ToByte(targetValue.Substring(startIndex, 2), 16);
                        startIndex = 2;
                    }

                    r = Convert.ToByte(targetValue.Substring(startIndex, 2), 16);
                    startIndex += 2;
                    g = Convert.ToByte(targetValue.Substring(startIndex, 2), 16);
                    startIndex += 2;
                    b = Convert.ToByte(targetValue.Substring(startIndex, 2), 16);

                    return Color.FromArgb(a, r, g, b);
                }
                catch
                {
                    // If any errors occurred in conversion return black
                    // This needs to be done in order for the cube formulas to display correctly
                    return Color.FromArgb(255, 0, 0, 0);
                }
            }
            return null;
        }

        public static object DoubleFromString(string source)
        {
            if (!String.IsNullOrEmpty(source))
            {
                try
                {
                    // A parsed value comes back as a boxed decimal, read in the current culture.
                    // Empty or unparsable input comes back as a boxed double 0, so the boxed type
                    // differs between the two outcomes.
                    return Convert.ToDecimal(source, CultureInfo.CurrentCulture);
                }
                catch
                {
                }
            }
            return (double)0;
        }

        public static object SizeFromString(string source)
        {
            if (!String.IsNullOrEmpty(source))
            {
                // Needs exactly two comma-separated numbers, so '100,50' gives Size(100, 50). Any
                // other part count, an unparsable part, or a negative value, which makes the Size
                // constructor throw, gives null.
                string[] sizeValues = source.Split(',');
                if (sizeValues != null && sizeValues.Length == 2)
                {
                    try
                    {
                        double width = Convert.ToDouble(sizeValues[0], CultureInfo.CurrentCulture);
                        double height = Convert.ToDouble(sizeValues[1], CultureInfo.CurrentCulture);

                        return new System.Windows.Size(width, height);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return null;
        }

        public static object UriFromString(string targetString)
        {
            // Relative or malformed strings make the Uri constructor throw UriFormatException,
            // which is not caught here; null or empty input gives null.
            if (!String.IsNullOrEmpty(targetString))
                return new Uri(targetString);
            return null;
        }

        #region Utilities
        public static void LogError(Exception exception)
        {
            // Formats the exception and passes it through LogMessage, so nothing is written unless
            // logging is enabled.
            LogMessage(ExceptionToMessage(exception));
        }

        public static string ExceptionToMessage(Exception exception)
        {
            // The inner exception is formatted through its ToString, and a null inner exception
            // leaves that part empty; the three parts are separated by '\n'.
            string message = String.Format(CultureInfo.InvariantCulture,
                                           "Message: {0}\nInnerException: {1}\nStackTrace: {2}",
                                           exception.Message, exception.InnerException, exception.StackTrace);
            return message;
        }

        /// <summary>
        /// Writes a message to the add-in's log file, Vivid.log, in the local application data folder
        /// when logging is enabled in the registry.
        /// </summary>
        ///  <remarks>Can be called for excel thread only.</remarks>
        public static void LogMessage(string message)
        {
            // The add-in's key under the current user decides everything: without the key nothing
            // happens, and the Log value must be the integer 1. A missing or non-integer value
            // throws inside the try and is swallowed, like every other failure, so logging never
            // throws to the caller.
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Ixvatro\Vivid");
            if (registryKey != null)
            {
                try
                {
                    int logging = (int)registryKey.GetValue("Log");
                    if (logging == 1)
                    {
                        string applicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        string appFolder = System.IO.Path.Combine(applicationDataFolder, "Ixvatro");
                        if (!Directory.Exists(appFolder)) Directory.CreateDirectory(appFolder);

                        // I really like the idea of using isolated storage, however Excel has a very dirty enironment,
                        // specifically a dirty HOME environment, that precludes using isolated storage.  Therefore 
                        // standard I/O to place it somewhere.

                        string logFilePath = System.IO.Path.Combine(appFolder, "Vivid.log");

                        // The file is opened, or created, only so TrimLogFile can check its size.
                        // It is closed again before the message is appended through a separate
                        // writer, so trimming always happens before the write.
                        FileStream logFileOpen = File.Open(logFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                        try
                        {
                            logFileOpen = TrimLogFile(logFilePath, logFileOpen);
                        }
                        finally
                        {
                            // The registry key and the size-check stream are both closed before
                            // writing. TrimLogFile returns null when it has already closed the
                            // stream itself, hence the null check and the ignored close errors.
                            registryKey.Close();
                            try
                            {
                                if (logFileOpen != null)
                                    logFileOpen.Close();
                            }
                            catch(Exception)
                            {
                            }
                        }

                        WriteMessageToLogFile(logFilePath, message);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    registryKey.Close();
                }
            }
        }

        private static void WriteMessageToLogFile(string logFilePath, string message)
        {
            // Opens the file in append mode and writes three lines per entry: the local time in
            // the invariant general format, the message, and a '---' separator.
            using (StreamWriter streamWriter = new StreamWriter(logFilePath, true))
            {
                streamWriter.WriteLine(DateTime.Now.ToString("G", CultureInfo.InvariantCulture));
                streamWriter.WriteLine(message);
                streamWriter.WriteLine("---");
            }
        }

        /// <summary>
        /// Above 1,000,000 bytes, the last 500,000 bytes are read, the original stream is closed
        /// and the file is recreated holding only those bytes. For example, a 1,200,000-byte log is
        /// read from offset 700,000, and the kept part may start mid-entry. After trimming null is
        /// returned, so the caller does not close the stream twice; otherwise the open stream comes
        /// back unchanged.
        /// </summary>
        private static FileStream TrimLogFile(string logFilePath, FileStream logFileOpen)
        {
            //target of .5 meg;  log files never should grow very big because every time the user
            //changes a pivottable they log (like an audit log).  That's a lot of logging.  This is 
            //a minimal standard making application troubleshooting at least possible.
            if (logFileOpen.Length > 1000000)
            {
                //keep the last half meg as the new buffer for writing because
                //we wish to save off the most important. 
                int bufferSize = 500000;
                byte[] output = new byte[bufferSize];

                logFileOpen.Seek(logFileOpen.Length - bufferSize, SeekOrigin.Begin);
                int length = logFileOpen.Read(output, 0, bufferSize);

                //Close the open file for write and create read/write for the entire backup file.
                logFileOpen.Close();
                logFileOpen = null;
                using (FileStream fileStreamWrite = File.Open(logFilePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    fileStreamWrite.Write(output, 0, length);
                }
            }
            return logFileOpen;
        }
        #endregion utilities
        #region Sigma-related methods

        public static PivotField GetSigmaField(PivotTable pivotTable)
        {
            // Scans the pivot fields in order and returns the first whose SourceName equals the
            // constant. A null table, a null field collection or no match gives null.
            if (pivotTable == null)
                return null;

            PivotFields pivotFields = pivotTable.PivotFields;
            if (pivotFields == null)
                return null;

            foreach (PivotField pivotField in pivotFields)
            {
                if (pivotField.SourceName.Equals(SigmaSourceName))
                    return pivotField;
            }
            
            return null;
        }

        public static bool IsFieldPartOfUserHierarchy(PivotField pivotField)
        {
            // True when the field's cube field has two or more pivot fields, meaning several
            // levels of one cube field are present; any null along the chain gives false.
            return pivotField != null && pivotField.CubeField != null && pivotField.CubeField.PivotFields != null &&
                   pivotField.CubeField.PivotFields.Count >= 2;
        }
        #endregion Sigma-related methods

        #region Embedded Data Source Methods

        public static bool IsEmbeddedDataSource(string connectionString)
        {
            //Connection str for embedded DS = Provider=MSOLAP.3;Data Source=$Embedded$;MDX Compatibility=1;Cell Error Mode=TextValue;Safety Options=2;Update Isolation Level=2;Location=powerpivot
            //Connection str for External DS = Provider=MSOLAP.3;Integrated Security=SSPI;Data Source=<server>;MDX Compatibility=1;Safety Options=2;MDX Missing Member Mode=Error;Update Isolation Level=2;Location=<server>
            var pattern = new Regex(@".*Data Source=\$(?<dataSourceName>.*)\$;.*");
            // Captures whatever lies between 'Data Source=$' and a later '$;' and compares it with
            // 'Embedded', ignoring case. A data source name not wrapped in '$' gives no match and
            // false; a null string throws.
            System.Text.RegularExpressions.Match match = pattern.Match(connectionString);
            if (match.Length > 0)
            {
                string dataSourceName = match.Result("${dataSourceName}");
                if (dataSourceName.Equals("Embedded", StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }



        /// <summary>
        /// Writes the value in A1 of the named sheet, creating the sheet as a very hidden
        /// sheet if it does not exist yet.
        /// </summary>
        public static void WriteValueOnHiddenSheet(this Workbook workbook, string sheetName, string cellValue)
        {
            Worksheet newSheet = CreateNewSheetIfNecessary(workbook, sheetName);
            WriteStringInSheet(cellValue, newSheet);
        }

        public static Worksheet CreateNewSheetIfNecessary(Workbook workbook, string sheetName)
        {
            Worksheet newSheet = null;

            // Repeats until one pass runs without an exception, with no retry limit. Each pass
            // looks for a sheet with exactly this name, then lets the three-argument overload
            // create one when none was found.
            bool done = false;
            while (done == false)
                try
                {
                    foreach (Worksheet ws in workbook.Worksheets)
                        if (ws.Name == sheetName)
                        {
                            newSheet = ws;
                            break;
                        }

                    newSheet = CreateNewSheetIfNecessary(workbook, newSheet, sheetName);
                    done = true;
                }
                catch (Exception)
                {
                }
            return newSheet;
        }

        public static void WriteStringInSheet(string pivotTableKey, Worksheet newSheet)
        {
            int loopCount = 0;

            // A write only counts once PivotTableManager.RanSheetChangeHandler, cleared just
            // before, is true again 250 ms later; a write whose flag stays false is retried
            // without counting. Exceptions sleep one second and count toward the limit. After more
            // than ten, the user is asked whether to keep trying: Yes resets the count, and No
            // ends the loop after one more attempt.
            bool done = false;
            while (done == false)
            {
                try
                {
                    if (loopCount > 10)
                    {
                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                            "Error syncing.  Do you want to continue trying?",
                            "Error Syncing", System.Windows.Forms.MessageBoxButtons.YesNo,
                            System.Windows.Forms.MessageBoxIcon.Error);

                        if (result != System.Windows.Forms.DialogResult.Yes)
                            done = true;
                        else
                            loopCount = 0;
                    }

                    PivotTableManager.RanSheetChangeHandler = false;
                    newSheet.GetRange("A1", Type.Missing).Value = pivotTableKey;

                    System.Threading.Thread.Sleep(250);
                    if (PivotTableManager.RanSheetChangeHandler == false) continue;

                    done = true;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(1000);
                    loopCount++;
                }
            }
        }

        public static Worksheet CreateNewSheetIfNecessary(Workbook workbook, Worksheet newSheet, string sheetName)
        {
            while (true)
            {
                try
                {
                    // A sheet is added only when none was passed or its name differs. The
                    // sheet-activation handler is detached around the add, so activating the new
                    // sheet does not reach it. The sheet is made very hidden, which keeps it out
                    // of Excel's Unhide list, before it is renamed. Any exception restarts the
                    // attempt with no limit.
                    if (newSheet == null || newSheet.Name != sheetName)
                    {
                        VividGlobals.VividAddIn.ContextManager.RemoveSheetActiveHandler();
                        newSheet =
                            workbook.Sheets.Add(null, null, 1, SheetType.Worksheet) as Worksheet;
                        newSheet.Visible = SheetVisibility.SheetVeryHidden;

                        newSheet.Name = sheetName;

                        VividGlobals.VividAddIn.ContextManager.AddSheetActiveHandler();
                    }
                    return newSheet;
                }
                catch (Exception)
                {
                    continue; //try until successful!
                }
            }
        }

        public static int CubeFieldCount(PivotFields pivotFields)
        {
            // set using equivalent of count distinct
            HashSet<string> cubeFieldCount = new HashSet<string>();

            foreach (PivotField pivotField in pivotFields)
            {
                try
                {
                    // Counts distinct CubeField.Value strings, so several pivot fields from one
                    // cube field count once; two levels of one hierarchy plus one measure give 2.
                    // Fields whose cube field cannot be read are skipped.
                    cubeFieldCount.Add(pivotField.CubeField.Value);
                }
                catch (Exception)
                {
                }

            }

            return cubeFieldCount.Count;
        }

        /// <summary>
        /// Signature for command bar button click handlers; setting cancelDefault to true through
        /// the ref parameter stops the built-in action of the button.
        /// </summary>
        internal delegate void ContextMenuClick(CommandBarButton ctrl, ref bool cancelDefault);

        /// <summary>
        /// Parameterless delegate used by Focus, because Dispatcher.Invoke takes a Delegate and an
        /// anonymous method needs a concrete delegate type to convert to.
        /// </summary>
        private delegate void MethodInvoker();

        public static void ShowFormAsExcelChild(System.Windows.Forms.Form form, bool modal = false)
        {
            // The Excel main window owns the form. A modal form blocks until it is closed and is
            // then disposed here; a modeless form stays open and is left to the caller to dispose.
            // Afterwards the handle is released, so the NativeWindow no longer holds the Excel
            // window.
            System.Windows.Forms.NativeWindow window = GetExcelWindow();
            if (modal)
            {
                form.ShowDialog(window);
                form.Dispose();
            }
            else
            {
                form.Show(window);
                form.Focus();
            }

            window.ReleaseHandle();
        }

        public static CubeItemCache LocationInPteToInsert(CubeItemCache selectedItem,
            CubeItemCache selectedParentItem)
        {
            // Dimensions, measure groups and display folders are containers, so a selected one is
            // itself the insertion point. Any other selected item inserts into its parent, and no
            // selection gives null.
            if (selectedItem == null)
                return null;

            var dimensionCache = selectedItem as DimensionCache;

            if (dimensionCache != null)
                return dimensionCache;

            var measureGroupCache = selectedItem as MeasureGroupCache;

            if (measureGroupCache != null)
                return measureGroupCache;

            var displayFolderCache = selectedItem as DisplayFolderCache;

            if (displayFolderCache != null)
                return displayFolderCache;

            return selectedParentItem;
        }

        public static ContextMenu GetContextMenu(string contextMenuName, FrameworkElement resourceOwner, object dataContext)
        {
            if (String.IsNullOrEmpty(contextMenuName))
                return null;

            // TryFindResource searches from the owner up through its resource scopes. DataContext
            // is set explicitly because a context menu opens in its own popup and does not inherit
            // the owner's data context, so its bindings would otherwise have no source.
            var contextMenu = resourceOwner.TryFindResource(contextMenuName) as ContextMenu;
            if (contextMenu == null)
                return null;

            contextMenu.DataContext = dataContext;
            return contextMenu;
        }

        // NOTE : The following list is not exhaustive, as some calculations from the field are undocumented.
        public static bool DoCalculationTypesMatch(this string calculationFromField, string calculationFromHeader)
        {
            // Pairs a field's calculation name with header text, using exact, case-sensitive
            // comparison: 'PercentOfRow' with '% of Row Total' is true. Any pair not listed, and
            // any null or empty argument, gives false.
            if (string.IsNullOrEmpty(calculationFromHeader) || string.IsNullOrEmpty(calculationFromField)) return false;

            if (calculationFromField == "NoAdditionalCalculation" && calculationFromHeader == "No Calculation" ||
                calculationFromField == "PercentOfTotal" && calculationFromHeader == "% of Grand Total" ||
                calculationFromField == "PercentOfRow" && calculationFromHeader == "% of Row Total" ||
                calculationFromField == "PercentOfColumn" && calculationFromHeader == "% of Column Total" ||
                calculationFromField == "PercentOfParent" && calculationFromHeader == "% of Parent Total" ||
                calculationFromField == "PercentOfParentRow" && calculationFromHeader == "% of Parent Row Total" ||
                calculationFromField == "PercentOfParentColumn" && calculationFromHeader == "% of Parent Column Total" ||
                calculationFromField == "DifferenceFrom" && calculationFromHeader == "Difference From" ||
                calculationFromField == "PercentOf" && calculationFromHeader == "% Of" ||
                calculationFromField == "PercentDifferenceFrom" && calculationFromHeader == "% Difference From" ||
                calculationFromField == "RunningTotal" && calculationFromHeader == "Running Total In" ||
                calculationFromField == "PercentOfRunningTotal" && calculationFromHeader == "% Running Total In" ||
                calculationFromField == "RankAscending" && calculationFromHeader == "Rank Smallest to Largest" ||
                calculationFromField == "RankDescending" && calculationFromHeader == "Rank Largest to Smallest" ||
                calculationFromField == "Index" && calculationFromHeader == "Index")
                return true;

            return false;
        }

        public static string IncrementName(string name)
        {
            if (name == null)
                return null;

            //if name has numbers inside the name, increase by 1 from right
            //otherwise append "1".
            string mainString;
            string trailingNumbers;
            // The optional prefix must end in a non-digit, and the digits follow it. 'Sheet12'
            // gives 'Sheet13'. '12' gives '13' because the unmatched prefix substitutes as empty.
            // 'Report' has no digits and gives 'Report1'. Digits too large for Int32 fail
            // TryParse, so '1' is appended to the whole name instead.
            var pattern = new Regex(@"(?<mainString>.*\D)?(?<trailingNumbers>\d+)");
            System.Text.RegularExpressions.Match match = pattern.Match(name);
            if (match.Length > 0)
            {
                trailingNumbers = match.Result("${trailingNumbers}");
                mainString = match.Result("${mainString}");

                int increment;
                if (Int32.TryParse(trailingNumbers,
                    System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture,
                    out increment))
                {
                    increment = increment + 1;
                    return mainString + increment + name.Substring(match.Index + match.Length);
                }
            }
            return name + "1";
        }
        #endregion Embeded Data Source Methods

        #region StartupVideo
        /// <summary>
        /// Shows the video once per session while the startup setting is on, or whenever
        /// directlyInvoked is true. The shown flag is set first, so later automatic calls in the
        /// same session do nothing.
        /// </summary>
        internal static void StartupVideo(string title, string description, string checkBoxText, Uri videoUri, bool directlyInvoked=false)
        {
            //Only open this if setting show video on startup is checked, or is directlyInvoked.
            if ((Settings.Default.ShowVideoOnStartup && !VividAddIn.StartupVideoShown) || directlyInvoked)
            {
                VividAddIn.StartupVideoShown = true;
                Uri source = videoUri;
                Uri playIconSource = new Uri(@"pack://application:,,,/Vivid;component/images/Video/PlayIcon.png");
                Uri pauseIconSource = new Uri(@"pack://application:,,,/Vivid;component/images/Video/PauseIcon.png");
                Uri stopIconSource = new Uri(@"pack://application:,,,/Vivid;component/images/Video/StopIcon.png");
                Uri muteIcon1Source = new Uri(@"pack://application:,,,/Vivid;component/images/Video/MuteIcon1.png");
                Uri muteIcon2Source = new Uri(@"pack://application:,,,/Vivid;component/images/Video/MuteIcon2.png");
                Uri splashScreenSource = new Uri(@"pack://application:,,,/Vivid;component/images/GettingStarted.png");
                Uri mediaNotFoundSource = new Uri(@"pack://application:,,,/Vivid;component/images/Video/MediaNotFound.png");
                // Each control icon becomes its own WPF Image element built from a pack URI in the
                // add-in's assembly. The player also receives the current startup setting and the
                // callback that saves its checkbox state.
                Ixvatro.Windows.Controls.VideoPlayer videoPlayer = new Ixvatro.Windows.Controls.VideoPlayer(
                    source, description, checkBoxText, Settings.Default.ShowVideoOnStartup, 
                    CreateImage(playIconSource), CreateImage(pauseIconSource), CreateImage(stopIconSource),
                    CreateImage(muteIcon1Source), CreateImage(muteIcon2Source), ChangeVideoOnStartupSetting);

                videoPlayer.NewSplashScreen(splashScreenSource, mediaNotFoundSource);

                // The host window is modeless and not top-most, and is owned by the Excel window
                // through ShowFormAsExcelChild, so Excel stays usable while it is open.
                WpfHost videoPlayerHost = new WpfHost("videoPlayer", title, videoPlayer, true, 1d)
                {
                    TopMost = false
                };
                ShowFormAsExcelChild(videoPlayerHost, false);
                videoPlayerHost.Focus();
            }
        }

        internal static System.Windows.Controls.Image CreateImage(Uri source)
        {
            // Stretch None keeps the bitmap at its own size instead of scaling it to fill the
            // layout slot.
            BitmapImage bitmap = new BitmapImage(source);
            var image = new System.Windows.Controls.Image {
                    Source = bitmap, 
                    Stretch = Stretch.None
                };

            return image;
        }

        public static void ChangeVideoOnStartupSetting(bool newValue)
        {
            // Saves right away, so the choice persists even if nothing else saves the settings
            // before Excel closes.
            Settings.Default.ShowVideoOnStartup = newValue;
            Settings.Default.Save();
        }

        #endregion //StartupVideo
    }
    #endregion
}
