/*
 * Keeps one layout region of an Excel pivot table over an OLAP cube in step with the region's
 * view-model items. PartialSync drives the work: it rebuilds date-intelligence named sets, reads
 * the live pivot fields through GetPivotFields and GetFieldsList, and has ComputeDiffOnFields
 * split them into a delta list of fields already in the table and an add list of region items not
 * yet in it. ApplyDiffsToPivotTable then adds the missing fields first and moves or hides the
 * existing ones, syncing each placed field's drill-down and visible members from the cube cache.
 * Positions in both lists are 1-based, -1 means hide, and a constructed hierarchy takes one
 * position per level.
 */
namespace Ixvatro.Vivid.PresentationEngine
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.Linq;
  using System.ServiceModel;
  using System.Windows.Forms;
  using Ixvatro.Vivid.Model;
  using Ixvatro.Vivid.Utility;
  using Ixvatro.Vivid.ViewModel;
  using Ixvatro.ReportInterface;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Base region: subclasses supply GetPivotFields and the change handler, and PartialSync does
  /// nothing while InPartialSync or InReverseSync is set.
  /// </summary>
  public class PivotTableRegion<T> where T : CubeItemCacheViewModel
  {
    /// <summary>
    /// Stands in for a cube field name wherever the sigma field appears: GetFieldsList emits it
    /// when a field's SourceName equals it, and the diff and apply steps send it to
    /// Helper.GetSigmaField instead of CubeFields.
    /// </summary>
    private const string SigmaFieldId = "-2146826246";

    /// <summary>
    /// Set by ReverseSync and never cleared in this class; while true, PartialSync returns without
    /// touching the table.
    /// </summary>
    public bool InReverseSync { get; set; }

    /// <summary>
    /// Re-entry guard that is true for the whole of PartialSync, so a nested call made while one
    /// runs returns at once.
    /// </summary>
    public bool InPartialSync { get; protected set; }

    ///<summary>
    /// what region type is this on PivotTableLayout
    ///</summary>
    public RegionType RegionType { get; private set; }

    ///<summary>
    /// Elements in the region
    ///</summary>
    public UniqueObservableCollection<T> Items { get; private set; }

    ///<summary>
    /// Layout that contains this region
    ///</summary>
    public PivotTableLayoutBase Layout { get; set; }

    ///<summary>
    /// Orientation of this region as per what RegionType of this region is mapped
    ///</summary>
    public PivotFieldOrientation Orientation
    {
      get
      {
        // Filter regions map to the Page orientation and measure regions to Data; any other region
        // type throws.
        switch (RegionType)
        {
          case RegionType.Row:
            return PivotFieldOrientation.RowField;
          case RegionType.Column:
            return PivotFieldOrientation.ColumnField;
          case RegionType.Filter:
            return PivotFieldOrientation.PageField;
          case RegionType.Measure:
            return PivotFieldOrientation.DataField;
          default:
            throw new NotSupportedException("Region type is incorrect");
        }
      }
    }

    ///<summary>
    /// Constructs a PivotTableRegion with the associated PivotTableLayout, region type
    ///</summary>
    public PivotTableRegion(PivotTableLayoutBase layout, RegionType regionType)
    {
      // The change handler is not attached here; Items_CollectionChanged sees no edits until
      // TurnOnNotifications is called.
      Items = new UniqueObservableCollection<T>();
      Layout = layout;
      RegionType = regionType;
    }

    public virtual void FullSync()
    {
    }

    public virtual void ReverseSync(PivotFields rowOrColFields)
    {
      // Only raises the flag; it stays set until something assigns false, and PartialSync is
      // blocked until then.
      InReverseSync = true;
    }

    public virtual PivotFields GetPivotFields()
    {
      // A null result makes GetFieldsList return an empty list, so ComputeDiffOnFields puts every
      // region item in the add list.
      return null;
    }

    protected virtual void Items_CollectionChanged(object sender,
                                                   NotifyCollectionChangedEventArgs
                                                     e)
    {
    }

    /// <summary>
    /// Remove an item from the region
    /// </summary>
    /// <param name="name">Name of item</param>
    /// <returns>True if item was removed, false if item was not in region</returns>
    public bool RemoveItem(string name)
    {
      // Matches on Name and removes only the first match; returning right after Remove means the
      // loop never enumerates the changed collection.
      foreach (var item in Items)
      {
        if (name == item.Name)
        {
          Items.Remove(item);
          return true;
        }
      }

      return false;
    }

    ///<summary>
    /// Remove implicit item from the region
    ///</summary>
    /// <param name="name">Name of the implicit item to remove from the region</param>
    /// <returns>True if item was removed, false if item was not in region/param>
    public bool RemoveImplicitItem(string name)
    {
      foreach (var item in Items)
      {
        // Expects every item to be a MeasureCacheViewModel, so this is for measure regions;
        // implicit measures are matched by AssociatedImplicitDimensionItem rather than by Name.
        var mcvm = item as MeasureCacheViewModel;
        if (mcvm.IsImplicit && name == mcvm.AssociatedImplicitDimensionItem)
        {
          Items.Remove(item);
          return true;
        }
      }

      return false;
    }

    ///<summary>
    /// Get an item of the region
    ///</summary>
    public T GetItem(string name)
    {
      foreach (var item in Items)
      {
        if (name == item.Name)
        {
          return item;
        }
      }

      return null;
    }

    ///<summary>
    /// Turns off nofifications on this Region's Items collection
    ///</summary>
    public void TurnOffNotifications()
    {
      // Removing a handler that is not attached has no effect.
      Items.CollectionChanged -= Items_CollectionChanged;
    }

    ///<summary>
    /// Turns on notifications on this Region's Items collection
    ///</summary>
    public void TurnOnNotifications()
    {
      // Each call adds another subscription, so two calls without TurnOffNotifications in between
      // run the handler twice per change.
      Items.CollectionChanged += Items_CollectionChanged;
    }

    public void AddRange(PivotTableRegion<T> region)
    {
      // Items are added one at a time, so an attached change handler runs once per item.
      foreach (T item in region.Items)
      {
        Items.Add(item);
      }
    }

    ///<summary>
    /// Checks whether an item is in the Items collection
    ///</summary>
    public bool IsInRegion(string uniqueName)
    {
      foreach (var item in Items)
      {
        if (item.Name == uniqueName)
        {
          return true;
        }
      }

      return false;
    }

    ///<summary>
    /// Clears the Items collection
    ///</summary>
    public void Clear()
    {
      // The clear happens with the handler detached, so no change event is processed for it; the
      // handler is attached afterwards even if it was off before the call.
      TurnOffNotifications();
      Items.Clear();
      TurnOnNotifications();
    }

    public virtual void CopyToMe(IEnumerable<T> collection)
    {
    }

    ///<summary>
    /// Adds the ViewModel that corresponds to the given dimensionItem to this region
    ///</summary>
    public virtual void AddViewModelItemToLayout(DimensionItemCache dimensionItem, int position)
    {
    }

    public virtual void PartialSync()
    {
      // Skips while a sync of either kind is running on this region.
      if (InPartialSync || InReverseSync)
      {
        return;
      }
      InPartialSync = true;

      PivotTable pivotTable = null;
      try
      {
        // Read before any other step so the finally block can apply KPI formatting even when a
        // later step throws.
        pivotTable = Layout.PivotTableManager.PivotTableExcel;
        PivotTableLayout layout = Layout as PivotTableLayout;
        // Only a full PivotTableLayout is accepted; any other layout throws, and the catch below
        // reports that in a message box.
        if (layout == null)
        {
          throw new ActionNotSupportedException("Can only run PartialSync on a full PivotTableLayout");
        }

        // Runs first so that a regenerated named set exists as a calculated member before its
        // field is looked up and placed.
        UpdateDateIntelligenceSets();

        // The live fields of this region's orientation, in table order, become a list of cube
        // names with the sigma field as SigmaFieldId.
        PivotFields pivotFields = GetPivotFields();
        var currentFields = PivotTableRegion<T>.GetFieldsList(pivotFields);
        Collection<KeyValuePair<string, int>> deltaList;
        Collection<KeyValuePair<string, int>> addList;
        ComputeDiffOnFields(currentFields, out deltaList, out addList);

        // ManualUpdate defers pivot recalculation while fields move; ApplyAddDiffsToPivotTable
        // restores the value it finds, so it is still true when the apply step returns.
        pivotTable.ManualUpdate = true;
        VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = false;

        ApplyDiffsToPivotTable(pivotTable, deltaList, addList,
                               Orientation, Items, layout.PivotTableManager.CubeCache.CubeCache);
      }
      catch (Exception e)
      {
        // Any failure, including the layout check above, ends the sync with this message and is
        // not rethrown.
        MessageBox.Show("Field not added due to " + e.Message);
      }
      finally
      {
        // For measure regions, KPI conditional formatting is reapplied on every exit path,
        // provided the pivot table was obtained.
        MeasureRegion measureRegion = this as MeasureRegion;
        if (measureRegion != null && pivotTable != null)
        {
          measureRegion.SetConditionFormatingForKpis(pivotTable);
        }

        InPartialSync = false;
      }
    }

    private void UpdateDateIntelligenceSets()
    {
      foreach (var item in Items)
      {
        var namedSet = item as NamedDimensionSetViewModel;
        // Only sets with a date-intelligence value that are not yet initialized this session are
        // rebuilt, so each is regenerated at most once per session once it succeeds.
        if (namedSet != null && namedSet.NamedDimensionSet.DateIntelligenceValue != null
            && !namedSet.NamedDimensionSet.DateIntelligenceInitializedThisSession)
        {
          // The old calculated member is deleted before the new formula is generated; if
          // generation returns null the set stays deleted and its flag stays false, so the next
          // sync tries again.
          RemoveNamedSet(namedSet);

          // need to find an approp date hierarchy
          var result = namedSet.DateIntelligenceHierarchy.GenerateDateIntelligenceRelativeFormula(namedSet.DateIntelligenceValue);
          if (result != null)
          {
            namedSet.Formula = result;
            Layout.PivotTableManager.AddCalculatedMemberToUnderlyingPivotTable(namedSet.Name, 
                                                                               namedSet.Formula, 
                                                                               CalculatedMemberType.CalculatedSet, 
                                                                               namedSet.NonUniqueName);
            namedSet.NamedDimensionSet.DateIntelligenceInitializedThisSession = true;
          }
        }
      }
    }

    private void RemoveNamedSet(NamedDimensionSetViewModel namedSet)
    {
      // Deletes only when a calculated member of that name exists.
      CalculatedMember existingNamedSet = Layout.PivotTableManager.GetCalculatedMember(namedSet.Name);
      if (existingNamedSet != null)
      {
        Layout.PivotTableManager.DeleteCalculationOrNamedSet(namedSet.Name);
      }
    }

    protected static void ApplyDiffsToPivotTable(PivotTable targetTable,
                                                 Collection
                                                   <KeyValuePair<string, int>> deltaList,
                                                 Collection
                                                   <KeyValuePair<string, int>> addList,
                                                 PivotFieldOrientation orientation,
                                                 object measuresOrDimensions,
                                                 CubeCache cube)
    {
      // Non-null only when the region's items are an ObservableCollection of measure view models;
      // when it is null, the add step sets each field's orientation instead of adding a data
      // field.
      var measures =
        measuresOrDimensions as ObservableCollection<MeasureCacheViewModel>;
      // Adds run before deltas, so new fields are in the table before existing ones are
      // repositioned or hidden.
      ApplyAddDiffsToPivotTable(addList, targetTable, orientation, measures, cube);
      ApplyDeltaDiffsToPivotTable(targetTable, orientation, cube, deltaList);
    }

    private static void ApplyDeltaDiffsToPivotTable(PivotTable targetTable, PivotFieldOrientation orientation,
                                                    CubeCache cube, Collection<KeyValuePair<string, int>> deltaList)
    {
      // Fields already at their target position; their visible members are synced after the loop
      // instead of in it.
      var dimensionItemsToSyncVisibleItems = new HashSet<string>();

      foreach (var diff in deltaList)
      {
        // The sigma field is never moved by position here, only given this region's orientation if
        // it has another.
        if (diff.Key == SigmaFieldId)
        {
          //sigma field
          PivotField sigmaField = Helper.GetSigmaField(targetTable);
          if (sigmaField != null && sigmaField.Orientation != orientation)
          {
            sigmaField.Orientation = orientation;
          }
        }
        else
        {
          CubeField field;
          
          // Sometimes cubeField isn't found which throws - we don't want to throw

          try
          {
            // Indexing CubeFields throws for a name the table does not know; such entries are
            // skipped.
            field = targetTable.CubeFields[diff.Key];
          }
          catch (Exception)
          {
            continue;
          }

          if (field != null)
          {
            // -1 from ComputeDiffOnFields marks a live field with no matching region item, so the
            // field is hidden.
            if (diff.Value == -1)
            {
              field.Orientation = PivotFieldOrientation.Hidden;
            }
            else
            {
              try
              {
                // A field already in place needs no move or drill-down sync, only the later
                // visible-items sync; if reading Position throws, the entry is skipped.
                if (field.Position == diff.Value)
                {
                  dimensionItemsToSyncVisibleItems.Add(diff.Key);
                  continue;
                }
              }
              catch (Exception)
              {
                continue;
              }
              field.Position = diff.Value;
              // Looked up by cube name for drill-down and visible-member state; a name missing
              // from the symbol table still gets the move but nothing else.
              var dimensionItem = cube.SymbolTable[typeof(DimensionItemCache), diff.Key] as DimensionItemCache;
              if (dimensionItem != null)
              {
                var hierarchy = dimensionItem as HierarchyCache;
                if (hierarchy != null)
                {
                  // Drill-down is synced before visible members, in this path and the add path
                  // alike.
                  SyncDrilldownViaDiff(hierarchy, field);
                }
                SyncVisibleItemsForLevelsInPivotTable(targetTable, dimensionItem, field);
              }
            }
          }
        }
      }

      // Runs after the loop so that the visible members of unmoved fields are set only once
      // drill-down has been applied to the moved ones.
      VisibleItemsSyncHierarchies(targetTable, dimensionItemsToSyncVisibleItems, cube);
    }

    private static void VisibleItemsSyncHierarchies(PivotTable targetTable, HashSet<string> dimensionItemsToSyncVisibleItems,
                                                    CubeCache cube)
    {
      // Sync multiple page items in drilled levels AFTER drilldown is set
      foreach (var item in dimensionItemsToSyncVisibleItems)
      {
        var dimensionItem =
          cube.SymbolTable[typeof(DimensionItemCache), item] as DimensionItemCache;
        CubeField field;
        try
        {
          field = targetTable.CubeFields[item];
        }
        catch (Exception)
        {
          continue;
        }
        // Entries missing from either the cube symbol table or the pivot table are skipped.
        if (field != null && dimensionItem != null)
        {
          SyncVisibleItemsForLevelsInPivotTable(targetTable, dimensionItem, field);
        }
      }
    }

    private static void ApplyAddDiffsToPivotTable(Collection
                                                    <KeyValuePair<string, int>> addList,
                                                  PivotTable targetTable,
                                                  PivotFieldOrientation orientation,
                                                  IList<MeasureCacheViewModel>
                                                    measures, CubeCache cube)
    {
      // The caller's ManualUpdate is saved and restored in finally, because SetNumberFormat may
      // set it to true along the way.
      var existing = targetTable.ManualUpdate;
      try
      {
        var pivotCache = targetTable.PivotCache();
        // The pivot cache must be connected before cube fields can be fetched or added as data
        // fields.
        if (pivotCache.IsConnected == false)
        {
          pivotCache.MakeConnection();
        }
        // Set from the first measure view model whose Name equals the field's Value;
        // SetNumberFormat gets it below.
        MeasureCache measure = null;
        foreach (var item in addList)
        {
          if (item.Key == SigmaFieldId)
          {
            //sigma field
            var sigmaField = Helper.GetSigmaField(targetTable);
            if (sigmaField != null && sigmaField.Orientation != orientation)
            {
              sigmaField.Orientation = orientation;
              VividGlobals.VividAddIn.ApplicationInterface.ScreenUpdating = false;
            }
          }
          else
          {
            CubeField field = null;

            // Sometimes cubeField isn't found with RefreshTable() before the first TryGetField call.
            // Goal is to do as few refreshes as possible, and we are not currently sure why refreshing
            // changes this result.
            //
            try
            {
              // A failed lookup triggers a table refresh and a second lookup below; a field still
              // missing after that is skipped.
              field = targetTable.CubeFields[item.Key];
            }
            catch (Exception)
            {
              try
              {
                // Refresh makes many bad calls - not sure why this RefreshTable is necessary 
                // before returning the CubeFields we need to send instead of a COMException.
                targetTable.RefreshTable(); 
              }
              catch (Exception)
              {
                // A refresh error is only reported; execution continues to the second lookup.
                MessageBox.Show("Error trying to refresh table", "Error on table refresh", MessageBoxButtons.OK, 
                                MessageBoxIcon.Error);
              }
            }
            
            if (field == null)
            {
              // One more time 
              try
              {
                field = targetTable.CubeFields[item.Key];
              }
              catch (Exception)
              {
                continue;  // we've truly done our best to retrieve this field
              }
            }

            measure = null;
            if (measures != null)
            {
              foreach (var measureViewModel in measures)
              {
                if (measureViewModel.Name == field.Value)
                {
                  measure = measureViewModel.MeasureCache;
                  break;
                }
              }
            }

            if (measures != null)
            {
              // This retry is preserved because it has worked to date.  It is not known why
              // this may fail, but temporal grids that enter this section have issues unless the
              // change in logic causes better behavior.

              bool retried = false;
              PivotField pivotField;
              while (true)
              {
                try
                {
                  // A COMException is retried once; a second one throws
                  // CacheViewModelItemNotAddedException wrapping the matched measure, which ends
                  // the whole add pass and reaches PartialSync's catch.
                  pivotField = targetTable.AddDataField(field, field.Caption);
                  break;
                }
                catch (COMException)
                {
                  if (retried)
                  {
                    throw new CacheViewModelItemNotAddedException(new MeasureCacheViewModel(measure, null, null));
                  }
                  retried = true;
                }
              }

              // Does nothing when no measure was matched; otherwise it may set the ShowAs
              // calculation and number format.
              SetNumberFormat(targetTable, measure, pivotField);
            }
            else
            {
              var dimensionItem = cube.SymbolTable[typeof(DimensionItemCache), item.Key] as DimensionItemCache;
              bool retried = false;

              while (true)
              {
                try
                {
                  // On a first COMException the table is re-read from the active cell and the
                  // field fetched from it again; targetTable stays reassigned, so the later steps
                  // and the finally block use that table.
                  field.Orientation = orientation;
                  break;
                }
                catch (COMException)
                {
                  // This retry is preserved because it has worked to date.  It is not known why
                  // ths operation may fail, but temporal grid tests unless retried once.

                  if (retried)
                  {
                    // A second failure shows this message and then throws, ending the add pass.
                    MessageBox.Show("Can't add item to the pivot table");
                    throw new CacheViewModelItemNotAddedException(new DimensionItemCacheViewModel(dimensionItem, null, null));
                  }

                  targetTable = VividGlobals.VividAddIn.ApplicationInterface.ActiveCell.PivotTable;
                  field = targetTable.CubeFields[item.Key];

                  retried = true;
                }
              }

              // Drill-down and visible members are only synced for names found in the cube symbol
              // table.
              if (dimensionItem != null)
              {
                var hierarchy = dimensionItem as HierarchyCache;
                if (hierarchy != null)
                {
                  SyncDrilldownViaDiff(hierarchy, field);
                }
                PopulateVisibleItemsIntoPivotTableViaDiff(dimensionItem, field);
              }
            }

            try
            {
              // The move to the 1-based target position comes last; failures here are ignored and
              // the field keeps the position the add gave it.
              if (field.Position != item.Value)
              {
                 field.Position = item.Value;
              }
            }
            catch (Exception)
            {
            }
          }
        }
      }
      finally
      {
        targetTable.ManualUpdate = existing;
      }
    }

    private static void SetNumberFormat(PivotTable targetTable, MeasureCache measure, PivotField pivotField)
    {
      if (measure != null)
      {
        // Applies when the formats differ, or always for a calculation whose format is General;
        // e.g. a measure "0.00" on a field showing "General" gets "0.00" written below.
        if (pivotField.NumberFormat != measure.NumberFormat || (measure.NumberFormat == "General" && measure is Calculation))
        {
          targetTable.ManualUpdate = true;
          // The ShowAs calculation is written whenever a format change is needed, before the
          // number format.
          pivotField.Calculation = measure.CalculationShowAs;
          // DefaultNumberFormat is actually the actual number format for the calculation
          // NumberFormat is always General if we go through the "General" catch above - so never go through this code if General and a calc
          if (measure.NumberFormat != "General" && measure.NumberFormat != null)
          {
            pivotField.NumberFormat = measure.NumberFormat;
          }
          else
          {
            // Unfortunately we do need the DefaultNumberFormat to be a current value for KPIs to work
            // It cannot be the AS friendly defauylt number format as that is not currently evaluated on Layout load
            if (measure.DefaultNumberFormat != null)
            {
              // When DefaultNumberFormat is also null, only the calculation changes and the
              // field's format is left as it is.
              pivotField.NumberFormat = Helper.FriendlyToUglyNumberFormat(measure.DefaultNumberFormat);
            }
          }
        }
      }
    }

    protected void ComputeDiffOnFields(IList<string> fields,
                                       out Collection<KeyValuePair<string, int>>
                                         deltaList, out Collection
                                                      <KeyValuePair<string, int>>
                                                      addList)
    {
      addList = new Collection<KeyValuePair<string, int>>();
      deltaList = new Collection<KeyValuePair<string, int>>();
      //delta list
      for (int i = 0; i < fields.Count; ++i)
      {
        //for sigma computation
        if (fields[i] == SigmaFieldId)
        {
          CubeItemCache existingItem = null;
          // If the region item at the same index is the sigma, that index is kept; otherwise the
          // region is scanned for the sigma's index, and if the region has no sigma nothing is
          // added, so the sigma is left alone.
          if (this.Items.Count > i)
          {
            existingItem = GetUnderlyingItemAtPosition(i);
          }
          if (existingItem is SigmaCache)
          {
            deltaList.Add(new KeyValuePair<string, int>(SigmaFieldId, i + 1));
          }
          else
          {
            for (int j = 0; j < this.Items.Count; ++j)
            {
              {
                if (GetUnderlyingItemAtPosition(j) is SigmaCache)
                {
                  deltaList.Add(new KeyValuePair<string, int>(SigmaFieldId, j + 1));
                  break;
                }
              }
            }
          }
        }
        else if (Items.Count > i && fields[i] == GetUnderlyingItemAtPosition(i).NameInCube)
        {
          // Field already at its own index: position i+1 is recorded, so index 0 gives position 1
          // and the field is not moved.
          deltaList.Add(new KeyValuePair<string, int>(fields[i], i + 1));
        }
        else
        {
          bool found = false;
          int j = 0;
          // Scans region positions until the first null item; e.g. live fields [A, C] against
          // region [A, B]: A gets (A,1), C checks A, then B, stops at the null third item and gets
          // (C,-1).
          do
          {
            CubeItemCache itemAtPosition = GetUnderlyingItemAtPosition(j);
            if (itemAtPosition != null)
            {
              if (fields[i] == itemAtPosition.NameInCube)
              {
                deltaList.Add(new KeyValuePair<string, int>(fields[i], j + 1));
                found = true;
                break;
              }
            }
            j++;
          } while (GetUnderlyingItemAtPosition(j) != null);
          if (!found)
          {
            // No region item has this name, so -1 tells ApplyDeltaDiffsToPivotTable to hide the
            // field.
            deltaList.Add(new KeyValuePair<string, int>(fields[i], -1));
          }
        }
      }

      //add list
      int index = 0;
      CubeItemCache regionItem;
      // Walks region positions in order; in the example above A is live and skipped, B is not live
      // and gets (B,2), and the null third item ends the walk.
      do
      {
        regionItem = GetUnderlyingItemAtPosition(index);
        if (regionItem is SigmaCache)
        {
          // The sigma is added only when the table has no sigma field at all.
          if (!fields.Contains(SigmaFieldId))
          {
            addList.Add(new KeyValuePair<string, int>(SigmaFieldId, index + 1));
          }
          index++;
        }
        else
        {
          if (regionItem == null)
          {
            // In a do-while, continue jumps to the condition, which is false for null, so the
            // first null item ends the walk.
            continue;
          }
          // Compared by Name here, whereas the delta pass matched on NameInCube; an item counts as
          // missing when its Name is not among the live field names.
          if (!fields.Contains(regionItem.Name))
          {
            addList.Add(new KeyValuePair<string, int>(regionItem.Name, index + 1));
          }
          index++;
        }
      } while (regionItem != null);
    }

    /// <summary>
    /// Maps a 0-based table position to a cube item, counting a plain item as one slot and a
    /// constructed hierarchy as one slot per level; e.g. items [A, H with levels L0 and L1, B]: 0
    /// gives A, 1 gives L0's attribute hierarchy, 2 gives L1's, 3 gives B and 4 gives null.
    /// </summary>
    public CubeItemCache GetUnderlyingItemAtPosition(int position)
    {
      var prevLevels = 0;
      foreach (var viewModelItem in Items)
      {
        var hierarchy = viewModelItem as ConstructedHierarchyCacheViewModel;
        if (prevLevels == position)
        {
          if (hierarchy == null)
          {
            // We are dealing with a single dimension item
            return viewModelItem.CubeItemCache;
          }
          // A constructed hierarchy with no levels yields null at its position, which ends the
          // scans in ComputeDiffOnFields there.
          if (hierarchy.Levels.Count == 0)
          {
            return null;
          }
          var constructedLevel =
            hierarchy.Levels[0] as ConstructedLevelCacheViewModel;
          // Each level is expected to be a ConstructedLevelCacheViewModel; its
          // AssociatedAttributeHierarchy is what occupies the slot in the table.
          return constructedLevel.AssociatedAttributeHierarchy;
        }
        if (hierarchy == null)
        {
          prevLevels++;
        }
        else
        {
          // The position falls inside this hierarchy when it is below the running count plus its
          // level count; the offset picks the level.
          if (prevLevels + hierarchy.Levels.Count > position)
          {
            var index = position - prevLevels;
            var constructedLevel =
              hierarchy.Levels[index] as ConstructedLevelCacheViewModel;
            return constructedLevel.AssociatedAttributeHierarchy;
          }
          prevLevels += hierarchy.Levels.Count;
        }
      }

      return null;
    }

    protected static void SyncDrilldownViaDiff(HierarchyCache hierarchy, CubeField cubeField)
    {
      // A null hierarchy, which callers pass after an `as` cast, leaves drill-down as it is.
      if (hierarchy == null)
      {
        return;
      }
      foreach (var level in hierarchy.Levels)
      {
        PivotField pf;
        try
        {
          // Levels are found by name in the cube field; a level the table does not show is
          // skipped.
          pf = cubeField.PivotFields[level.Name];
        }
        catch (Exception)
        {
          //level is no there in the table, lets move on
          continue;
        }
        foreach (var drilledDownItem in level.DrilledDownMembers)
        {
          try
          {
            // Each listed member that is present and not yet drilled down is expanded; members
            // missing from the table are ignored.
            var item = pf.PivotItems(drilledDownItem);
            //this should never happen, set debug break point here to check
            if (item == null)
            {
              continue;
            }
            if (!item.DrilledDown)
            {
              item.DrilledDown = true;
            }
          }
          catch (Exception)
          {
            //this means that item is not there in pivot table
            //lets move on    
          }
        }

        //sanity check
        //if a pivot item is not listed in drilled down items - take note of it 
        //and set drill down to false - not should never happen
        //as our drilldown is by default true
        foreach (PivotItem pivotItem in pf.PivotItems())
        {
          // Together with the loop above, this leaves exactly the listed members that exist in the
          // table drilled down on this level, and collapses any other.
          if (pivotItem.DrilledDown && !level.DrilledDownMembers.Contains(pivotItem.Name))
          {
            pivotItem.DrilledDown = false;
          }
        }
      }
    }

    protected static void SyncVisibleItemsForLevelsInPivotTable(PivotTable targetTable, DimensionItemCache dimensionItemCache, CubeField cubeField)
    {
      var hierarchy = dimensionItemCache as HierarchyCache;
      if (hierarchy != null)
      {
        // ManualUpdate is switched off for hierarchy fields only, and it stays off when this
        // method returns.
        targetTable.ManualUpdate = false;
        foreach (var level in hierarchy.Levels)
        {
          // A level with no visible items gets no call, so its current selection in the table is
          // kept.
          if (level.VisibleLevelItems.Count == 0)
          {
            continue;
          }
          var visibleList = new string[level.VisibleLevelItems.Count];
          var index = 0;
          foreach (var item in level.VisibleLevelItems)
          {
            visibleList[index] = item;
            index++;
          }
          // Applied per level by name, without comparing against what the table already shows.
          PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleList,
                                                    level.Name);
        }
      }
      else
      {
        // An attribute with no visible items keeps the table's selection.
        if (dimensionItemCache.VisibleItems.Count == 0)
        {
          return;
        }
        var visibleList = new string[dimensionItemCache.VisibleItems.Count];
        var index = 0;
        foreach (var item in dimensionItemCache.VisibleItems)
        {
          visibleList[index] = item;
          index++;
        }
        PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleList);
      }
    }

    protected static Collection<string> GetFieldsList(PivotFields fields)
    {
      var fieldsList = new Collection<string>();
      try
      {
        if (fields != null)
        {
          foreach (PivotField field in fields)
          {
            // The sigma field has no cube field name to use, so it is listed by its marker
            // instead.
            if (field.SourceName == SigmaFieldId)
            {
              fieldsList.Add(SigmaFieldId);
            }
            else
            {
              fieldsList.Add(field.CubeField.Name);
            }
          }
        }
      }
      catch (Exception)
      {
      }

      // Null input gives an empty list; if reading any field throws, the names gathered up to that
      // point are returned.
      return fieldsList;
    }
  

    protected static void PopulateVisibleItemsIntoPivotTableViaDiff(DimensionItemCache dimensionItemCache, CubeField cubeField)
    {
      var hierarchy = dimensionItemCache as HierarchyCache;

      // Hierarchies are compared level by level against the table; attributes use the field's
      // single pivot field.
      if (hierarchy != null)
      {
        PopulateVisibleItemsIntoPivotTableViaDiffForHierarchies(dimensionItemCache, hierarchy, cubeField);
      }
      else
      {
        PopulateVisibleItemsIntoPivotTableViaDiffForAttributes(dimensionItemCache, cubeField);        
      }
    }

    protected static void PopulateVisibleItemsIntoPivotTableViaDiffForAttributes(DimensionItemCache attributeCache, CubeField cubeField)
    {
      // When every item is visible, only the single-page case below can change the field.
      if (!attributeCache.AllItemsVisible)
      {
        // This optimization avoids setting the VisibleItemsList repeatedly, which is a slow operation on a large number of items

        var visibleItems = new string[attributeCache.VisibleItems.Count];
        int index = 0;

        // This conversion needs to happen because we also want to do membership tests, which just
        // can't be done repeatedly with Arrays (without many casts to to lists)
        foreach(var item in attributeCache.VisibleItems)
        {
          visibleItems[index++] = item;
        }

        // An attribute field is read through its first pivot field, at index 1.
        var pivotField = cubeField.PivotFields[1];
        var fieldVisibleItemsList = pivotField.VisibleItemsList as System.Array;

        // Compute equality BOTH ways - since we don't know which may have more elements
        // (side note: if we wanted, we could even test lengths here BEFORE this expensive test)
        var isEqual = true;
        // A set comparison that ignores order and duplicates; e.g. table {a,b} against cache
        // {a,b,c} passes this loop but fails the next, since c is not in the table.
        foreach (string item in fieldVisibleItemsList)
        {
          if (System.Array.IndexOf(visibleItems, item) == -1)
          {
            isEqual = false;
            break;
          }
        }

        if (isEqual)
        {
          foreach (string item in visibleItems)
          {
            if (System.Array.IndexOf(fieldVisibleItemsList, item) == -1)
            {
              isEqual = false;
              break;
            }
          }
        }

        // Even when the lists differ, the change is made only when multiple page items are
        // enabled.
        if (!isEqual && attributeCache.EnableMultiplePageItems)
        {
          PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleItems);
        }
      }
      else if(!attributeCache.EnableMultiplePageItems && !string.IsNullOrEmpty(attributeCache.CurrentPageName))
      {
        var visibleItemsArray = new[] { attributeCache.CurrentPageName };
        try
        {
          // The page is set only when it differs; if reading CurrentPageName throws, the page is
          // set anyway.
          if (attributeCache.CurrentPageName != cubeField.CurrentPageName)
          {
            PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleItemsArray);
          }
        }
        catch (Exception)
        {
          PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleItemsArray);
        }
      }
    }

    protected static void ChangeFieldVisibleItemsForCurrentPage(string visibleItem, CubeField cubeField, string levelName)
    {
      // Wraps the single item in an array so it can go through the same ChangeFieldVisibleItems
      // call as a list.
      var visibleItemsArray = new[] { visibleItem };
      PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleItemsArray, levelName);
    }

    protected static void ChangeFieldVisibleItemsForCurrentPage(string visibleItem, CubeField cubeField)
    {
      // A null level name sends the call to the overload-neutral form of ChangeFieldVisibleItems
      // for the whole field.
      ChangeFieldVisibleItemsForCurrentPage(visibleItem, cubeField, null);
    }

    protected static void PopulateVisibleItemsIntoPivotTableViaDiffForHierarchies(DimensionItemCache dimensionItemCache, HierarchyCache hierarchy, CubeField cubeField)
    {
     
      //change current page
      //if multipage item is not enabled then it means we should be on 
      //the last page that is selected by user
      if (!dimensionItemCache.EnableMultiplePageItems && !string.IsNullOrEmpty(dimensionItemCache.CurrentPageName))
      {
        // The page is set only when it differs; if reading CurrentPageName throws, the page is set
        // anyway.
        var visibleItemsArray = new[] { dimensionItemCache.CurrentPageName };
        try
        {
          if (cubeField.CurrentPageName != dimensionItemCache.CurrentPageName)
          {
            PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleItemsArray);
          }
        }
        catch (Exception)
        {
          PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleItemsArray);
        }
      }

      // A hidden or page field with exactly one visible item is set as a single current page
      // rather than per-level lists.
      if (hierarchy.NumberOfVisibleItems == 1 &&
          (cubeField.Orientation == PivotFieldOrientation.Hidden ||
           cubeField.Orientation == PivotFieldOrientation.PageField))
      {
        foreach (var level in hierarchy.Levels)
        {
          if (level.VisibleLevelItems.Count != 0)
          {
            // Called in level order, so the first item of a later level is applied after that of
            // an earlier level.
            ChangeFieldVisibleItemsForCurrentPage(level.VisibleLevelItems[0], cubeField);
          }
        }
        // The per-level comparison below is skipped in this case.
        return;
      }

      foreach (var level in hierarchy.Levels)
      {
        var visibleList = new string[level.VisibleLevelItems.Count];
        
        // This .Count check is a simple optimization - sometimes this method
        // is called even when there are no explicitly selected members (e.g.,
        // a level of [(All)] following a level that has some explictly selected members

        if (level.VisibleLevelItems.Count != 0)
        {
          // Copies the level's visible items into the array used for the set comparison and for
          // the call.
          int index = 0;

          // This conversion needs to happen because we also want to do membership tests, which just
          // can't be done repeatedly with Arrays (without many casts to to lists)
          foreach (var item in level.VisibleLevelItems)
          {
            visibleList[index++] = item;
          }
          
          // The level's pivot field is looked up by level name, and its current visible list is
          // read for comparison.
          var pivotField = cubeField.PivotFields[level.Name];
          var fieldVisibleItemsList = pivotField.VisibleItemsList as System.Array;

          // Compute equality BOTH ways - since we don't know which may have more elements
          // (side note: if we wanted, we could even test lengths here BEFORE this expensive test)
          var equal = true;
          // Same two-way set comparison as for attributes, so order and duplicates do not count as
          // a difference.
          foreach (string item in fieldVisibleItemsList)
          {
            if (System.Array.IndexOf(visibleList, item) == -1)
            {
              equal = false;
              break;
            }
          }
          
          if (equal)
          {
            foreach (string item in visibleList)
            {
              if (System.Array.IndexOf(fieldVisibleItemsList, item) == -1)
              {
                equal = false;
                break;
              }
            }
          }

          if (!equal)
          {
            // Only levels whose visible lists differ are written, since each write is slow on many
            // items.
            PivotTableManager.ChangeFieldVisibleItems(cubeField, visibleList, level.Name);
          }
        }
      }
    }
  }
}
