/*
 * Builds and keeps the in-memory model of one cube behind one pivot table. The ADOMD constructor
 * reads schema rowsets filtered to the cube's name. It fills the top-level Measures with measure
 * groups, a KPI group and a fallback "Values" group, which hold measures and display folders. It
 * fills Dimensions, which also hold named sets, and then links groups with their measures and
 * dimensions in both directions. After loading, callers restore state kept per workbook: hidden
 * items and renamed captions, drill-through columns, calculated members, and (through
 * SyncToSourceCube) everything an older cache of the same cube carried.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;

using Microsoft.AnalysisServices.AdomdClient;

using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.EventManager;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.ReportInterface;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.EventListener;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Model
{
   [AstSchemaTypeBinding("", "http://schemas.ixvatro.com/VividCubeModel.xsd")]
   public partial class CubeCache : AstNode, IReferenceableItem, INamedItem, IRootItem, ISymbolTableProvider, IFrameworkItem
   {
      /// <summary>
      /// One-shot guard for the parameterless LoadCalculatedItems. It is set only after
      /// PopulateCalculatedItems returns, so every later call returns at once, even if the pivot
      /// table has gained calculated members since.
      /// </summary>
      private bool _calculatedItemsLoaded;
      /// <summary>
      /// One-shot guard for HideHiddenItemsAfterLoad. It is set before the workbook map is read, so
      /// a missing or failing map still counts as done, and the map is never applied twice to the
      /// same cache.
      /// </summary>
      private bool _itemsHidden;

      #region Initialization

      
      /// <summary>
      /// A static command shared by every cache. Its argument pairs the new folder's name (Key)
      /// with the cube item that will hold it (Value).
      /// </summary>
      public static PermissionedCommand<KeyValuePair<string, CubeItemCache>> AddFolderCommand { get; private set; }

      static CubeCache()
      {
         AddFolderCommand = new PermissionedCommand<KeyValuePair<string, CubeItemCache>>(AddFolderExecute, AddFolderCanExecute);
      }

      private static void AddFolderExecute(KeyValuePair<string, CubeItemCache> folderNameAndParentItem)
      {
         CubeItemCache parentItem = folderNameAndParentItem.Value;
         string folderName = folderNameAndParentItem.Key;
         // The parent is passed to the folder's constructor, but the folder only shows up under
         // the parent once it is appended to Children on the next line.
         var folder = new DisplayFolderCache(folderName, parentItem);
         parentItem.Children.Add(folder);
      }

      private static bool AddFolderCanExecute(KeyValuePair<string, CubeItemCache> folderNameAndParentItem)
      {
         // Always true, so the command is never disabled for any folder name or parent, including
         // an empty name or one that already exists.
         return true;
      }
      
      /// <summary>
      /// Both constructors pass through here, so the symbol table, reference set and both root
      /// collections exist before anything is loaded or deserialized into them.
      /// </summary>
      public CubeCache(IFrameworkItem parentItem)
         : base(parentItem)
      {
         this.InitializeAstNode();
      }
      
      /// <summary>
      /// Fills the whole model straight from the server. The load order matters: the later steps
      /// find earlier results by name or through the SymbolTable.
      /// </summary>
      public CubeCache
      (Microsoft.AnalysisServices.AdomdClient.CubeDef cube,
       Ixvatro.ReportInterface.Workbook workbook,
       PivotTableManager pivotTableManager)
         : this(null)
      {
         this.Workbook = workbook;
         
         // Uses the sheet that holds the pivot table when it can be reached. Otherwise it falls
         // back to whichever sheet is active at construction time.
         if (pivotTableManager != null && pivotTableManager.PivotTableExcel != null &&
             pivotTableManager.PivotTableExcel.Parent != null)
         {
            this.Worksheet = pivotTableManager.PivotTableExcel.Parent;
         }
         else
         {
            Worksheet = VividGlobals.VividAddIn.ApplicationInterface.ActiveSheet;
         }
         
         this.PivotTableManager = pivotTableManager;
         this.Caption = cube.Caption;
         this.Description = cube.Description;
         this.LastProcessed = cube.LastProcessed;
         this.LastUpdated = cube.LastUpdated;
         this.Name = cube.Name;

         // The connection string of the pivot table's ADOMD connection decides IsVertipaq through
         // Helper.IsEmbeddedDataSource.
         if (pivotTableManager != null)
         {
            this.IsVertipaq = Helper.IsEmbeddedDataSource(pivotTableManager.PivotTableCubeConnection.PivotTableAdomdConnection.ConnectionString);
         }

         // Measure groups must exist before LoadMeasures, because each measure is filed under the
         // top-level entry whose Name equals its MeasureGroup. Measures must be defined before the
         // linking steps, because AddMeasureToMeasureGroup looks them up in the SymbolTable.
         // Dimensions must exist before AddDimensionToMeasureGroup and LoadNamedSets search them
         // by name.
         this.LoadMeasureGroups(cube);
         this.LoadDimensions(cube);
         this.LoadMeasures(cube);
         this.LoadDimensionsIntoMeasureGroups(cube);
         this.LoadMeasuresIntoMeasureGroups(cube);

         // KPIs come after the regular measures, so their group is appended at the end of
         // Measures. Named sets come after the dimensions they attach to.
         this.LoadKpis(cube);
         this.LoadNamedSets(cube);

         // New cubeCacheVersion
         this.MajorVersion = CurrentMajorVersion;
         this.MinorVersion = CurrentMinorVersion;

         // A freshly built cache starts with all four counts at zero. Any cube with at least one
         // measure, dimension, named set or KPI therefore stores its counts here. The true/false
         // result is not used by the constructor.
         this.CheckAndUpdateCubeDefCounts(cube);
      }
      
      #endregion

      /// <summary>
      /// The PropertyName strings given to the collections are the same names that
      /// NotifyCollectionPropertyChanged and the XML emission switches compare against. Renaming
      /// one side breaks change routing and XML updates.
      /// </summary>
      private void InitializeAstNode()
      {
         this.References = new HashSet<FrameworkItemReference>();
         this.SymbolTable = new SymbolTable(this);

         this._measures = new VulcanCollection<MeasureCache>();
         this._measures.ParentItem = this;
         this._measures.PropertyChangeNotificationTarget = this;
         this._measures.PropertyName = "Measures";

         this._dimensions = new VulcanCollection<DimensionCache>();
         this._dimensions.ParentItem = this;
         this._dimensions.PropertyChangeNotificationTarget = this;
         this._dimensions.PropertyName = "Dimensions";
      }

      #region Poor Man NoSQL object - Should Be Auto-Generated


      public string ScopedName { get; set; }


      public VulcanCollection<IFrameworkItem> Items { get; private set; }


      #endregion

      #region Version Info

      /// <summary>
      /// True when Description contains the fixed marker string. When true, GetSchemaSet adds
      /// visibility restrictions to the measures and dimensions rowset queries.
      /// </summary>
      public bool IsObscured
      {
         get
         {
            return Description.Contains("!!__IXVATRO__!!");
         }
      }

      /// <summary>
      /// Only the ADOMD constructor stamps the current version, 1.4, onto a cache. A cache read
      /// from XML keeps whatever MajorVersion and MinorVersion it was saved with.
      /// </summary>
      public static int CurrentMajorVersion
      {
         get { return 1; }
      }

      public static int CurrentMinorVersion
      {
         get { return 4; }
      }

      #endregion
      #region Dictionary of Implicit Measures

      public Dictionary<string, MeasureCache> ImplicitMeasureDictionary { get; set; }

      #endregion

      #region Virtual Dimension Methods

      //copy over all virtual Dimensions (cobe cache type)
      public Collection<VirtualDimensionCache> VirtualDimensions
      {
         // Builds a new collection on each read, so the result is a snapshot. Adding to it or
         // removing from it leaves Dimensions unchanged.
         get
         {
            Collection<VirtualDimensionCache> virtualDimensions = new Collection<VirtualDimensionCache>();
            
            //add all virtual Dimensions into the array
            foreach (DimensionCache dimension in Dimensions)
            {
               var virtualDim = dimension as VirtualDimensionCache;
               if (virtualDim != null)
               {
                  virtualDimensions.Add(virtualDim);
               }
            } 
            
            return virtualDimensions;
         }
      }

      #endregion
      



      public Collection<AttributeCache> AllDimensionItems { get; private set; }


      /// <summary>
      /// Rebuilds a flat list of every AttributeCache reached under any dimension, leaving out
      /// hidden ones. The list is cleared first, so repeated calls replace its contents rather than
      /// append to them.
      /// </summary>
      public void PopulateAllDimensionItems()
      {
         if (this.AllDimensionItems == null)
         {
            this.AllDimensionItems = new Collection<AttributeCache>();
         }
         Debug.Assert(this.AllDimensionItems != null);

         this.AllDimensionItems.Clear();

         foreach (DimensionCache dimension in this.Dimensions)
         {
            // Each child reached by the walker is tested. Non-attribute children are skipped
            // whatever their Hidden flag.
            dimension.ChildrenWalker(child =>
               {
                  var a = child as AttributeCache;
                  if (!child.Hidden && a != null)
                  {
                     AllDimensionItems.Add(a);
                  }
               });
         }
      }

      /// <summary>
      /// Reapplies hidden flags and renamed captions that were stored for this workbook. Keys have
      /// the form "worksheet:?:pivot table:?:cube item name", and each value is either the hide
      /// marker or a caption to restore. Only keys whose first two parts match this pivot table's
      /// sheet and name are used. It returns without effect when there is no pivot table manager,
      /// when it has already run, or when the workbook has no map.
      /// </summary>
      public void HideHiddenItemsAfterLoad()
      {
         if (this.PivotTableManager == null)
         {
            return;
         }

         if (this._itemsHidden)
         {
            return;
         }
         this._itemsHidden = true;

         Dictionary<string, string> copyDic = new Dictionary<string, string>();

         // This dictionary is stuffed into a map based upon workbook so first
         // get all items for this workbook.  We pull our dictionary items from
         // that.
         Dictionary<string, string> dic = null;

         // This is wrapped in a try-catch because the dictionary may
         // already be destroyed or the key may not exist.  This can be
         // caused by what appears to be a race condition coupled with
         // Excel silently continuing to load a workbook after an add-in
         // has failed to load.
         try
         {
            dic = VividAddIn.WorkbookContextIsHiddenMapping[Workbook];
         }
         catch (Exception)
         {
            
         }
         if (dic == null)
         {
            return;
         }

         // And create a copy of that dictionary to do our traversals on.
         // We do this because while reading from this dictionary there
         // are moments where magic code/naming conventions are relied on
         // and we remove items from the dictionary as part of execution.
         // Applying the Linq Where statement to the Adomd Measures collection
         // would be great, but isn't possible.
         foreach (KeyValuePair<string, string> pair in dic)
         {
            // The copy is what gets walked. The workbook map itself is never changed here.
            copyDic[pair.Key] = pair.Value;
         }

         foreach (KeyValuePair<string, string> e in copyDic)
         {
            #region make item "hidden"
            try
            {
               string key = e.Key;
               // "Values:?:Measures:?:Internet Sales"
               string sheet = GetHiddenWorksheetName(key);

               // Verify the hidden has the appropriate worksheet
               if (sheet != this.PivotTableManager.Worksheet.Name)
               {
                  continue;
               }

               // Verify the hidden item has the appropriate pivot table name
               string pivotTableName = GetHiddenPivotTableName(key);
               if (pivotTableName != this.PivotTableManager.PivotTableExcel.Name)
               {
                  continue;
               }

               string cubeItemName = GetHiddenCubeItemName(key);

               // Lookup order is: top-level Measures by Name, then any MeasureCache in the
               // SymbolTable, then a DimensionItemCache, then a KpiCache. The first hit wins, so a
               // measure and a dimension item with the same unique name always resolve to the
               // measure.
               MeasureCache item =
                  this.Measures.FirstOrDefault
                     (measureCache => measureCache.Name == cubeItemName) ??
                   this.SymbolTable[typeof(MeasureCache), cubeItemName] as
                     MeasureCache;
               if (item != null)
               {
                  // Any value other than the exact hide marker is taken as a caption to restore.
                  // The current NonUniqueName is then kept as OriginalName.
                  if (e.Value == ":?:Hidden:?:")
                  {
                     item.Hidden = true;
                  }
                  else
                  {
                     var originalNameItem = item as IOriginalName;
                     if (originalNameItem != null)
                     {
                        string oldCaption = e.Value;
                        string oldOriginalCaption = item.NonUniqueName;
                        item.NonUniqueName = oldCaption;

                        // this is done after assignature, since assigning NonUniqueName
                        // on this property will result in it being overwritten, so the order matters here
                        originalNameItem.OriginalName = oldOriginalCaption;
                     }
                  }
               }
               else
               {
                  DimensionItemCache dimensionItem =
                     this.SymbolTable[typeof(DimensionItemCache), cubeItemName] as
                     DimensionItemCache;
                  if (dimensionItem != null)
                  {
                     if (e.Value == ":?:Hidden:?:")
                     {
                        dimensionItem.Hidden = true;
                     }
                     else
                     {
                        var originalNameItem = dimensionItem as IOriginalName;
                        if (originalNameItem != null)
                        {
                           string oldCaption = e.Value;
                           string oldOriginalCaption = dimensionItem.NonUniqueName;
                           dimensionItem.NonUniqueName = oldCaption;
                           // Unlike measures, dimension items also get their Caption overwritten
                           // with the restored text.
                           dimensionItem.Caption = oldCaption;

                           // these two assignments must be in this order because setting the
                           // NonUniqueName will cause the OriginalName property to be set 
                           // (well, setting the Caption will) 
                           originalNameItem.OriginalName = oldOriginalCaption;
                        }
                     }
                  }
                  else
                  {
                     // A KPI is always hidden, whatever the value, so a stored caption for a KPI
                     // is never applied.
                     KpiCache kpiItem = this.SymbolTable[typeof(KpiCache), cubeItemName] as KpiCache;
                     if (kpiItem != null)
                     {
                        kpiItem.Hidden = true;
                     }
                  }
               }
            }
            catch (Exception)
            {
            }
            #endregion make item hidden
         }
      }


      /// <summary>
      /// These three helpers pick segment 0, 1 or 2 of a key split on the ":?:" separator.
      /// </summary>
      private static string GetHiddenWorksheetName(string hiddenString)
      {
         return GetHiddenStringN(hiddenString, 0);
      }

      private static string GetHiddenPivotTableName(string hiddenString)
      {
         return GetHiddenStringN(hiddenString, 1);
      }

      private static string GetHiddenCubeItemName(string hiddenString)
      {
         return GetHiddenStringN(hiddenString, 2);
      }

      // 0 => Worksheet
      // 1 => PivotTable
      // 2 => CubeItem
      private static string GetHiddenStringN(string hiddenString, int n)
      {
         int index = 0;
         for (int i = 0; i < n; i++)
         {
            index = hiddenString.IndexOf(":?:", index, StringComparison.CurrentCultureIgnoreCase);
            index += 3;
         }
         // When no further separator follows, IndexOf returns -1 and the length is negative. The
         // remainder of the string is then returned. For the example key with n = 2, index is 15
         // and the result is "Sales".
         int length = hiddenString.IndexOf(":?:", index, StringComparison.CurrentCultureIgnoreCase) - index;

         string result;
         if (length < 1)
         {
            result = hiddenString.Substring(index);
         }
         else
         {
            result = hiddenString.Substring(index, length);
         }
         return result;
      }

      #region Load From Cube

      /// <summary>
      /// Asks each top-level measure entry's FindItem in collection order and returns the first
      /// non-null hit, or null when none matches. FindFromDimensions does the same over Dimensions.
      /// </summary>
      internal CubeItemCache FindFromMeasures(string uniqueName)
      {
         foreach (MeasureCache measure in Measures)
         {
            var item = measure.FindItem(uniqueName);
            if (item != null)
            {
               return item;
            }
         }
         return null;
      }

      internal CubeItemCache FindFromDimensions(string uniqueName)
      {
         foreach (DimensionCache dimension in Dimensions)
         {
            var item = dimension.FindItem(uniqueName);
            if (item != null)
            {
               return item;
            }
         }
         return null;
      }

      /// <summary>
      /// Recreates the pivot table's calculated members only when the source cache holds an item of
      /// the same name and kind. Named sets are searched among dimensions, and other calculated
      /// members among measures. Each recreated item takes the source item's FullPath before being
      /// added to this cube's lists. Members without a match are skipped, and each member's failure
      /// is caught on its own.
      /// </summary>
      public void LoadCalculatedItems(CubeCache sourceCubeCache)
      {
         if (this.PivotTableManager == null)
         {
            return;
         }

         foreach (CalculatedMember calculatedMember in PivotTableManager.PivotTableExcel.CalculatedMembers)
         {
            try
            {
               if (calculatedMember.Type == CalculatedMemberType.CalculatedSet)
               {
                  NamedDimensionSet namedSetCache = new NamedDimensionSet(calculatedMember, this);
                  CubeItemCache sourceNamedSetCache = sourceCubeCache.FindFromDimensions(namedSetCache.Name);
                  var sourceNamedSet = sourceNamedSetCache as NamedDimensionSet;

                  if (sourceNamedSet == null)
                  {
                     continue;
                  }

                  namedSetCache.FullPath = sourceNamedSet.FullPath;
                  namedSetCache.AddNamedSetToDimensionLists(PivotTableManager);
               }
               else
               {
                  Calculation calculation = new Calculation(calculatedMember);
                  CubeItemCache sourceCalculationCache = sourceCubeCache.FindFromMeasures(calculation.Name);
                  var sourceCalculation = sourceCalculationCache as Calculation;

                  if (sourceCalculation == null)
                  {
                     continue;
                  }

                  calculation.FullPath = sourceCalculation.FullPath;
                  calculation.AddCalculationToMeasureLists(PivotTableManager);
               }
            }
            catch (Exception)
            {
            }
         }
      }

      /// <summary>
      /// Runs PopulateCalculatedItems at most once per cache, and only while a pivot table manager
      /// is attached.
      /// </summary>
      public void LoadCalculatedItems()
      {
         if (this.PivotTableManager == null)
         {
            return;
         }

         if (this._calculatedItemsLoaded)
         {
            return;
         }

         this.PopulateCalculatedItems();
         this._calculatedItemsLoaded = true;
      }

      /// <summary>
      /// The caller must ensure PivotTableManager is not null. Any member whose Name is already in
      /// the SymbolTable is skipped, so items restored earlier, for example by
      /// LoadCalculatedItems(sourceCubeCache), are not added twice.
      /// </summary>
      internal void PopulateCalculatedItems()
      {
         foreach (CalculatedMember calculatedMember in PivotTableManager.PivotTableExcel.CalculatedMembers)
         {
            try
            {
               if (this.SymbolTable[calculatedMember.Name] != null)
               {
                  continue; //already added
               }

               if (calculatedMember.Type == CalculatedMemberType.CalculatedSet)
               {
                  NamedDimensionSet namedSetCache = new NamedDimensionSet(calculatedMember, this);
                  namedSetCache.AddNamedSetToDimensionLists(PivotTableManager);
               }
               else
               {
                  Calculation calculation = new Calculation(calculatedMember);
                  calculation.AddCalculationToMeasureLists(PivotTableManager);
               }
            }
            catch
            {
            }
         }
      }

      /// <summary>
      /// Reads the same measures rowset as LoadMeasures, with the same obscured restriction. Its
      /// rows add links only and create no new items.
      /// </summary>
      void LoadMeasuresIntoMeasureGroups(CubeDef cube)
      {
         DataSet ds = GetSchemaSet(cube, "MDSCHEMA_MEASURES", this.IsObscured);
         if (ds == null || ds.Tables.Count < 1)
         {
            return;
         }
         DataTable dt = ds.Tables[0];
         foreach (DataRow dr in dt.Rows)
         {
            AddMeasureToMeasureGroup(dr);
         }
      }

      void LoadDimensionsIntoMeasureGroups(CubeDef cube)
      {
         // Uses the overload with no obscured flag, so this rowset is never narrowed by a
         // visibility restriction.
         DataSet ds = GetSchemaSet(cube, "MDSCHEMA_MEASUREGROUP_DIMENSIONS");
         if (ds == null || ds.Tables.Count < 1)
         {
            return;
         }
         DataTable dt = ds.Tables[0];
         foreach (DataRow dr in dt.Rows)
         {
            AddDimensionToMeasureGroup(dr);
         }
      }

      /// <summary>
      /// Links one dimension and one measure group in both directions. Rows naming a dimension or
      /// group that was not loaded are ignored. Each side is checked before adding, so a repeated
      /// row such as (Product, Sales) leaves a single link on each side.
      /// </summary>
      void AddDimensionToMeasureGroup(DataRow row)
      {
         string dimensionUniqueName = row["DIMENSION_UNIQUE_NAME"].ToString();
         string measureGroupName = row["MEASUREGROUP_NAME"].ToString();

         DimensionCache dimension =
            Dimensions.FirstOrDefault(dimensionCache => dimensionCache.Name == dimensionUniqueName);

         if (dimension == null)
         {
            return;
         }

         MeasureGroupCache measureGroupCache =
            Measures.FirstOrDefault
               (measureCache => measureCache.Name == measureGroupName) as
            MeasureGroupCache;

         if (measureGroupCache == null)
         {
            return;
         }

         if (!dimension.MeasureGroups.Contains(measureGroupCache))
         {
            dimension.MeasureGroups.Add(measureGroupCache);
         }

         if (measureGroupCache.Dimensions.FirstOrDefault
            (dimensionCache => dimensionCache.Name == dimension.Name) == null)
         {
            measureGroupCache.Dimensions.Add(dimension);
         }
      }

      void AddMeasureToMeasureGroup(DataRow row)
      {
         string measureUniqueName = row["MEASURE_UNIQUE_NAME"].ToString();
         string measureGroupName = row["MEASUREGROUP_NAME"].ToString();

         // The measure is found through the SymbolTable by its unique name, so only measures
         // already defined by LoadMeasures can be linked.
         MeasureCache measure = SymbolTable[typeof(MeasureCache), measureUniqueName] as MeasureCache;

         MeasureGroupCache measureGroupCache =
            Measures.FirstOrDefault
               (measureCache => measureCache.Name == measureGroupName) as
            MeasureGroupCache;

         if (measure == null || measureGroupCache == null)
         {
            return;
         }

         if (!measure.MeasureGroups.Contains(measureGroupCache))
         {
            measure.MeasureGroups.Add(measureGroupCache);
         }

         if (measureGroupCache.Measures.FirstOrDefault
            (measureCache => measureCache.Name == measure.Name) == null)
         {
            measureGroupCache.Measures.Add(measure);
         }
      }

      /// <summary>
      /// Adds one top-level MeasureGroupCache per rowset row. Rows whose group name comes out null
      /// are dropped. A null or table-less result leaves Measures empty.
      /// </summary>
      void LoadMeasureGroups(CubeDef cube)
      {
         DataSet ds = GetSchemaSet(cube, "MDSCHEMA_MEASUREGROUPS", this.IsObscured);
         if (ds == null || ds.Tables.Count < 1)
         {
            return;
         }
         DataTable dt = ds.Tables[0];
         foreach (DataRow dr in dt.Rows)
         {
            MeasureGroupCache measureGroupCache = new MeasureGroupCache(dr, this);
            if (measureGroupCache.MeasureGroupName != null)
            {
               Measures.Add(measureGroupCache);
            }
         }
      }

      /// <summary>
      /// Builds one DimensionCache per row. Entries whose Name is null are not added.
      /// </summary>
      void LoadDimensions(CubeDef cube)
      {
         DataSet ds = GetSchemaSet(cube, "MDSCHEMA_DIMENSIONS", this.IsObscured);
         if (ds == null || ds.Tables.Count < 1)
         {
            return;
         }
         DataTable dt = ds.Tables[0];
         foreach (DataRow dr in dt.Rows)
         {
            DimensionCache dimensionCache = new DimensionCache(dr, this, cube);
            if (dimensionCache.Name != null)
            {
               Dimensions.Add(dimensionCache);
            }
         }
      }

      /// <summary>
      /// An alternative loader that reads the CubeDef's Dimension objects instead of a rowset.
      /// </summary>
      void LoadDimensions(DimensionCollection dimensions)
      {
         foreach (Dimension dimension in dimensions)
         {
            if (dimension.DimensionType == DimensionTypeEnum.Measure)
            {
               continue;//causes issues in retrieval of data in for loop
            }
            DimensionCache dimensionCache = new DimensionCache(dimension, this);
            Dimensions.Add(dimensionCache);
         }
      }

      /// <summary>
      /// Places KPIs under a single KpiMeasureGroupCache appended to Measures. KPIs without a
      /// display folder become direct children of that group, and the rest go through
      /// AddItemToDisplayFolders.
      /// </summary>
      void LoadKpis(CubeDef cube)
      {
         DataSet ds = GetSchemaSet(cube, "MDSCHEMA_KPIS", this.IsObscured);
         if (ds == null || ds.Tables.Count < 1)
         {
            return;
         }

         DataTable dt = ds.Tables[0];

         // With zero KPI rows no KPI group is added at all, so Measures holds it only when the
         // cube has KPIs.
         if (dt.Rows.Count < 1)
         {
            return;
         }

         MeasureGroupCache measureGroup = new KpiMeasureGroupCache(this);
         Measures.Add(measureGroup);

         foreach (DataRow dr in dt.Rows)
         {
            KpiCache kpiCache = new KpiCache(dr, this);
            if (String.IsNullOrEmpty(kpiCache.DisplayFolder))
            {
               measureGroup.Children.Add(kpiCache);
            }
            else
            {
               measureGroup.AddItemToDisplayFolders(kpiCache);
            }
         }
      }

      internal void LoadMeasures(CubeDef cube)
      {
         this.ExecuteLoadMeasures(GetMeasuresRowsetTable(cube, this.IsObscured));
      }

      /// <summary>
      /// Static so the raw measures table can be read for any CubeDef without building a cache.
      /// </summary>
      internal static DataTable GetMeasuresRowsetTable(CubeDef cube, bool isObscured)
      {
         DataSet ds = GetSchemaSet(cube, "MDSCHEMA_MEASURES", isObscured);
         return ds.Tables[0];
      }

      /// <summary>
      /// Files each measure under a parent group. For a measure whose MeasureGroup is "Sales", the
      /// top-level entry named "Sales" is used. If no entry has that name, the measure goes into
      /// the "Values" group.
      /// </summary>
      private void ExecuteLoadMeasures(DataTable rowsetTable)
      {
         foreach (DataRow dr in rowsetTable.Rows)
         {
            MeasureCache measure = new MeasureCache(dr, this);

            MeasureGroupCache parent;
            MeasureCache item =
               Measures.FirstOrDefault
                  (measureCache => measureCache.Name == measure.MeasureGroup);
            if (item == null)
            {
               // The "Values" group is created from the first orphan measure and added to Measures
               // once. Later orphans find it by name and reuse it.
               var valuesGroup =
                  Measures.FirstOrDefault(measureGroup => measureGroup.Name == "Values") as
                  MeasureGroupCache;
               if (valuesGroup == null)
               {
                  valuesGroup = new MeasureGroupCache(measure, this);
                  Measures.Add(valuesGroup);
               }

               parent = valuesGroup;
            }
            else
            {
               parent = item as MeasureGroupCache;
               if (parent == null)
               {
                  // A top-level entry that matches by name but is not a MeasureGroupCache cannot
                  // hold the measure, so the measure is dropped.
                  continue;
               }
            }

            // Only direct children get ParentItem set here. Placement inside a display folder is
            // left to AddItemToDisplayFolders.
            if (String.IsNullOrEmpty(measure.DisplayFolder))
            {
               measure.ParentItem = parent;
               parent.Children.Add(measure);
            }
            else
            {
               parent.AddItemToDisplayFolders(measure);
            }
         }
      }

      /// <summary>
      /// Attaches each named set to the dimension named by its DimensionName. Sets whose dimension
      /// is not found go to a "Named Sets" dimension, which is created on first need and then
      /// reused.
      /// </summary>
      void LoadNamedSets(CubeDef cube)
      {
         DataSet ds = GetSchemaSet(cube, "MDSCHEMA_SETS", this.IsObscured);
         DataTable dt = ds.Tables[0];

         foreach (DataRow dr in dt.Rows)
         {
            NamedDimensionSet namedSet = new NamedDimensionSet(dr, this);
            try
            {
               // When no dimension matches, FirstOrDefault yields null and the call on it throws.
               // That exception is what sends the set down the fallback path.
               Dimensions.FirstOrDefault(dimensionCache => dimensionCache.Name == namedSet.DimensionName).Children.Add(namedSet);
            }
            catch (Exception)
            {
               if (Dimensions.FirstOrDefault(dimensionCache => dimensionCache.Name == "Named Sets") == null)
               {
                  DimensionCache namedSetsDimension = new DimensionCache(this, "Named Sets");
                  Dimensions.Add(namedSetsDimension);
               }
               Dimensions.FirstOrDefault(dimensionCache => dimensionCache.Name == "Named Sets").Children.Add(namedSet);
            }
         }
      }

      #endregion

      /// <summary>
      /// This method fills the DrillthroughColumns collections on measure groups.  Since the PivotTable
      /// doesn't really keep track of drill-through columns this traps the defined drill-through columns
      /// when a cube is loaded and persists them with the <see cref="CubeCache"/> for the cube.  The
      /// <see cref="CubeCache"/> keeps track of them as part of each individual measure group.  They
      /// are stored with a naming convention of "Worksheet Name:?:Pivot Table Name:?:Measure Group Name".
      /// </summary>
      public void PopulateDrillthroughColumns()
      {
         // The map is keyed by the Workbook object. If it is missing, the outer catch ends the
         // whole method with no columns added.
         try
         {
            Dictionary<string, HashSet<string>> drillthroughMapping = VividAddIn.WorkbookContextDrillthroughMapping[Workbook];

            foreach (MeasureGroupCache m in Measures)
            {
               try
               {
                  // The key is built from this cache's Worksheet name, the pivot table name and
                  // the group's MeasureGroupName, in the same format as the summary above.
                  string key = string.Format
                     (CultureInfo.CurrentCulture, "{0}:?:{1}:?:{2}", Worksheet.Name,
                      this.PivotTableManager.PivotTableExcel.Name, m.MeasureGroupName);

                  HashSet<string> drillthroughColumnList;
                  if (drillthroughMapping.TryGetValue(key, out drillthroughColumnList))
                  {
                     // Each stored unique name is tried first as a MeasureCache and then as a
                     // DimensionItemCache. Names that resolve to neither are dropped.
                     foreach (string uniqueName in drillthroughColumnList)
                     {
                        // Find and add the appropriate CubeItemCache objects to the list
                        MeasureCache measureCache =
                           SymbolTable[typeof(MeasureCache), uniqueName] as MeasureCache;
                        if (measureCache != null)
                        {
                           m.DrillthroughColumnList.Add(measureCache);
                        }
                        else
                        {
                           DimensionItemCache dimensionItemCache =
                              SymbolTable[typeof(DimensionItemCache), uniqueName] as DimensionItemCache;
                           if (dimensionItemCache != null)
                           {
                              m.DrillthroughColumnList.Add(dimensionItemCache);
                           }
                        }
                     }
                  }
               }
               catch (Exception)
               {
               }
            }
         }
         catch (Exception)
         {
         }
      }



      /// <summary>
      /// These raise the change on the top-level entries only. Items nested inside groups,
      /// dimensions or folders are not notified.
      /// </summary>
      public void InvokePropertyChangedDimensions(string property)
      {
         InvokePropertyChanged(this.Dimensions, property);
      }

      public void InvokePropertyChangedMeasures(string property)
      {
         InvokePropertyChanged(this.Measures, property);
      }

      public static void InvokePropertyChanged(IEnumerable<CubeItemCache> items, string property)
      {
         foreach (CubeItemCache item in items)
         {
            item.InvokePropertyChanged(property);
         }
      }

      /// <summary>
      /// Builds a new dictionary on every read, filled by each dimension under this cube's Name.
      /// Returns null while Dimensions is unset.
      /// </summary>
      public Dictionary<string, ConstructedHierarchyCache> ConstructedHierarchyCaches
      {
         get
         {
            if (Dimensions == null)
            {
               return null;
            }
            var result =  new Dictionary<string, ConstructedHierarchyCache>();
            foreach (DimensionCache dim in Dimensions)
            {
               dim.GetConstructedHierarchies(result, Name);
            }
            return result;
         }
      }

      /// <summary>
      /// Returns true and stores all four counts when any of them differs from the stored value.
      /// For example, stored counts (10, 5, 0, 2) against a cube with 11 measures return true and
      /// store (11, 5, 0, 2). An identical cube returns false and changes nothing.
      /// </summary>
      internal bool CheckAndUpdateCubeDefCounts(Microsoft.AnalysisServices.AdomdClient.CubeDef cubeDef)
      {
         if (cubeDef.Measures.Count != this.CubeDefMeasuresCount ||
             cubeDef.Dimensions.Count != this.CubeDefDimensionsCount ||
             cubeDef.NamedSets.Count != this.CubeDefNamedSetCount ||
             cubeDef.Kpis.Count != this.CubeDefKpiCount)
         {
            this.CubeDefMeasuresCount = cubeDef.Measures.Count;
            this.CubeDefDimensionsCount = cubeDef.Dimensions.Count;
            this.CubeDefNamedSetCount = cubeDef.NamedSets.Count;
            this.CubeDefKpiCount = cubeDef.Kpis.Count;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Carries user state from an older cache of the same cube into this freshly loaded one.
      /// Calculated items and virtual dimensions are added first. The steps that follow walk this
      /// cube's current collections and symbol table, so hidden flags, hierarchies and
      /// drill-through columns can also land on items added by those first two steps.
      /// </summary>
      public void SyncToSourceCube(CubeCache sourceCube)
      {
         this.LoadCalculatedItems(sourceCube);
         
         //copy over virtual Dimensions from source cube to this cube
         this.CopyVirtualDimensions(sourceCube.VirtualDimensions);
         
         //create list of custom hiearchies from source cube
         Dictionary<string, ConstructedHierarchyCache> constructedHierarchyList = sourceCube.GetConstructedHierarchies();

         //copy over constructed hiearchies
         this.CopyConstructedHierarchies(constructedHierarchyList);

         //create list of hidden items from source cube
         IDictionary<string, IList<Type>> hiddenItemsList = sourceCube.GetHiddenItems();

         //set any previously hidden items back to hidden state
         this.MakeItemsHidden(hiddenItemsList);

         IDictionary<string, IList<string>> drillthroughColumnList = sourceCube.GetDrillthroughColumns();

         this.ApplyDrillthroughColumns(drillthroughColumnList);

         this.CopyImplicitMeasures(sourceCube);
      }

      /// <summary>
      /// Visits only direct children of the source's top-level entries that are MeasureCache items.
      /// Each one's CopyIsImplicit is called with this cache as the target.
      /// </summary>
      public void CopyImplicitMeasures(CubeCache sourceCube)
      {
         if (sourceCube != null && sourceCube.Measures != null)
         {
            foreach (var measure in sourceCube.Measures)
            {
               foreach (var child in measure.Children)
               {
                  var item = child as MeasureCache;
                  if (item != null)
                  {
                     item.CopyIsImplicit(this);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Collects every dimension's constructed hierarchies into one dictionary, passing the cube
      /// Name to each dimension.
      /// </summary>
      public Dictionary<string, ConstructedHierarchyCache> GetConstructedHierarchies()
      {
         Dictionary<string, ConstructedHierarchyCache> hierarchyList = new Dictionary<string, ConstructedHierarchyCache>();
         foreach (DimensionCache dimension in Dimensions)
         {
            dimension.GetConstructedHierarchies(hierarchyList, Name);
         }

         return hierarchyList;
      }

      /// <summary>
      /// Maps each measure group's Name to the Names of its drill-through columns. For example, a
      /// group "Sales" with columns A and B gives "Sales" → [A, B]. Groups with no columns are left
      /// out. Add would throw on a repeated group name.
      /// </summary>
      public IDictionary<string, IList<string>> GetDrillthroughColumns()
      {
         var dictionary = new Dictionary<string, IList<string>>();
         foreach (MeasureCache measureGroup in Measures)
         {
            var measureGroupCache = measureGroup as MeasureGroupCache;
            if (measureGroupCache != null && measureGroupCache.DrillthroughColumnList.Count != 0)
            {
               var columnNameList = new List<string>();
               foreach (CubeItemCache column in measureGroupCache.DrillthroughColumnList)
               {
                  columnNameList.Add(column.Name);
               }

               dictionary.Add(measureGroupCache.Name, columnNameList);
            }
         }

         return dictionary;
      }

      /// <summary>
      /// Only groups whose Name is present in the dictionary receive columns. A column name that
      /// matches nothing in this cube is skipped.
      /// </summary>
      public void ApplyDrillthroughColumns(IDictionary<string, IList<string>> drillthroughColumns)
      {
         foreach (MeasureCache measureGroup in Measures)
         {
            MeasureGroupCache measureGroupCache = measureGroup as MeasureGroupCache;
            IList<string> measureGroupColumnNameList;
            if (measureGroupCache != null && drillthroughColumns.TryGetValue(measureGroupCache.Name, out measureGroupColumnNameList))
            {
               foreach (string sourceColumn in measureGroupColumnNameList)
               {
                  // A linear scan of the whole SymbolTable that takes the first item with that
                  // Name, of any type. Only a CubeItemCache result is used.
                  IReferenceableItem targetColumn =
                     (SymbolTable).FirstOrDefault(x => x.Name == sourceColumn);
                  var targetCubeItemCache = targetColumn as CubeItemCache;
                  if (targetCubeItemCache != null)
                  {
                     try
                     {
                        measureGroupCache.DrillthroughColumnList.Add(targetCubeItemCache);
                     }
                     catch (Exception)
                     {
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Each top-level measure entry and dimension applies the name-to-types map to itself.
      /// </summary>
      public void MakeItemsHidden(IDictionary<string, IList<Type>> hiddenItemsList)
      {
         foreach (MeasureCache measure in Measures)
         {
            measure.MakeItemsHidden(hiddenItemsList);
         }

         foreach (DimensionCache dimension in Dimensions)
         {
            dimension.MakeItemsHidden(hiddenItemsList);
         }
      }

      /// <summary>
      /// Each source virtual dimension is rebuilt as a new VirtualDimensionCache owned by this cube
      /// and appended. Every call appends, so calling twice adds each one twice.
      /// </summary>
      public void CopyVirtualDimensions(Collection<VirtualDimensionCache> virtualDimensions)
      {
         foreach (VirtualDimensionCache virtualDimension in virtualDimensions)
         {
            var newVirtualDim = new VirtualDimensionCache(virtualDimension, this);
            this.Dimensions.Add(newVirtualDim);
         }
      }

      public void CopyConstructedHierarchies(Dictionary<string, ConstructedHierarchyCache> constructedHierarchyList)
      {
         foreach (DimensionCache dimension in Dimensions)
         {
            dimension.CopyConstructedHierarchy(constructedHierarchyList);
         }
      }

      /// <summary>
      /// Every top-level measure entry and dimension adds its hidden items into one shared
      /// dictionary. The result is the input MakeItemsHidden expects.
      /// </summary>
      public IDictionary<string, IList<Type>> GetHiddenItems()
      {
         var dictionary = new Dictionary<string, IList<Type>>();
         foreach (MeasureCache measure in Measures)
         {
            measure.GetHiddenItems(dictionary);
         }

         foreach (DimensionCache dimension in Dimensions)
         {
            dimension.GetHiddenItems(dictionary);
         }

         return dictionary;
      }


      #region PivotTable Manipulation

      /// <summary>
      /// Walks a dotted path and returns the container of the last element. For
      /// "[Measures].[Folder].[Amount]" with isDimension false, the walk starts at the top-level
      /// measure entry "Measures", descends to "Folder", then to "Amount", and returns "Folder". A
      /// path with one part, or any part that matches no child, returns null.
      /// </summary>
      public CubeItemCache GetDimensionMeasureContainer(string fullyQualifiedPath, bool isDimension)
      {
         bool termFound = false;
         string[] keys = fullyQualifiedPath.Split('.');

         try
         {
            CubeItemCache current;
            if (isDimension)
            {
               // Dimension lookup compares the first part with its brackets still on. Measure
               // lookup strips them first.
               current = Dimensions.FirstOrDefault
                  (dimensionCache => dimensionCache.Name == keys[0]);
            }
            else
            {
               current = Measures.FirstOrDefault
                  (measureCache => measureCache.Name == Helper.StripBrackets(keys[0]));
            }
            CubeItemCache parent = null;

            for (int i = 1; i < keys.Length; i++)
            {
               termFound = false;
               string targetTerm = Helper.StripBrackets(keys[i]);
               foreach (CubeItemCache node in current.Children)
               {
                  if (node.NonUniqueName.Equals(targetTerm) ||
                      node.NonUniqueName.Equals(targetTerm + "_"))
                     //Excel aliases invalid-UniqueNames that end with an underscore
                  {
                     parent = current;
                     current = node;
                     termFound = true;
                     break;
                  }
               }

               if (!termFound)
               {
                  return null;
               }
            }

            return parent;


         }
         catch (Exception)
         {
         }

         return null;
      }

      #endregion PivotTable Manipulation


      #region Custom Schemarowset Getters

      /// <summary>
      /// Restricts the rowset to this cube's name. Any failure of the server call gives null
      /// instead of an exception, which is why callers test for null.
      /// </summary>
      public static DataSet GetSchemaSet(CubeDef cube, string schemaSet)
      {
         try
         {
            var cubeNameRestriction = new AdomdRestriction("CUBE_NAME", cube.Name);
            var fullRestrictions = new AdomdRestrictionCollection();
            fullRestrictions.Add(cubeNameRestriction);


            return cube.ParentConnection.GetSchemaDataSet(schemaSet, fullRestrictions);
         }
         catch (Exception)
         {
            return null;
         }
      }

      /// <summary>
      /// Like the overload above, but an obscured cube also gets a visibility restriction with
      /// value 3. This applies to the measures and dimensions rowsets only; other rowsets are
      /// queried unchanged.
      /// </summary>
      public static DataSet GetSchemaSet(CubeDef cube, string schemaSet, bool isObscured)
      {
         try
         {
            var restrictions = new AdomdRestrictionCollection();

            var cubeNameRestriction = new AdomdRestriction("CUBE_NAME", cube.Name);
            restrictions.Add(cubeNameRestriction);
            if (isObscured)
            {
               if (schemaSet == "MDSCHEMA_MEASURES")
               {
                  var measureVisibilityRestriction = new AdomdRestriction
                     ("MEASURE_VISIBILITY", 3);
                  restrictions.Add(measureVisibilityRestriction);
               }

               if (schemaSet == "MDSCHEMA_DIMENSIONS")
               {
                  var dimVisibilityRestriction = new AdomdRestriction
                     ("DIMENSION_VISIBILITY", 3);
                  restrictions.Add(dimVisibilityRestriction);
               }
            }


            return cube.ParentConnection.GetSchemaDataSet(schemaSet, restrictions);
         }
         catch (Exception)
         {
            return null;
         }
      }

      #endregion Custom Schemarowset Getters
   }
}
