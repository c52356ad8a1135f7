/*
 * Converts a map visualizer configuration to and from a serializable snapshot.
 * FromVisualizerConfiguration copies plain values, keeps the geography dimension only by its
 * NameInCube, and converts each property mapping through PersistentVisualPropertyMapping.
 * ToVisualizerConfiguration rebuilds a live configuration from a context manager, a workbook and
 * the saved pivot table name. It then resolves the saved names through that pivot table's cube
 * cache symbol table, so restoring depends on the pivot table and cube still holding the named
 * items.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Ixvatro.DataVisualizers.GeographicDataVisualizer;
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.Model;
    using Ixvatro.Vivid.ViewModel;

    /// <summary>
    /// Only the private fields below form the saved state; the static and conversion methods carry
    /// no data.
    /// </summary>
    [Serializable]
    public class PersistentVisualizerConfiguration
    {
        public static PersistentVisualizerConfiguration FromVisualizerConfiguration(VisualizerConfiguration visualizerConfiguration)
        {
            PersistentVisualizerConfiguration persistentVisualizerConfiguration = new PersistentVisualizerConfiguration();

            persistentVisualizerConfiguration._pivotTableName = visualizerConfiguration.PivotTableName;

            if (visualizerConfiguration.GeographyDimension == null)
            {
                persistentVisualizerConfiguration._geographyDimensionName = null;
            }
            else
            {
                // Only the name is stored, not the cache object, so the dimension can be looked up
                // again on load.
                persistentVisualizerConfiguration._geographyDimensionName = visualizerConfiguration.GeographyDimension.NameInCube;
            }
            
            persistentVisualizerConfiguration._dataPushpinType = visualizerConfiguration.DataPushpinType;
            persistentVisualizerConfiguration._excelControlPosition = visualizerConfiguration.ExcelControlPosition;
            persistentVisualizerConfiguration._excelWorksheetName = visualizerConfiguration.ExcelWorksheetName;
            persistentVisualizerConfiguration._mapViewport = visualizerConfiguration.MapViewport;

            persistentVisualizerConfiguration._visualPropertyMappings = new List<PersistentVisualPropertyMapping>();

            // Mappings are saved in the configuration's own order, one persistent entry per
            // mapping.
            foreach (VisualPropertyMapping visualPropertyMapping in visualizerConfiguration.VisualPropertyMappings)
            {
                persistentVisualizerConfiguration._visualPropertyMappings.Add(PersistentVisualPropertyMapping.FromVisualPropertyMapping(visualPropertyMapping));
            }

            return persistentVisualizerConfiguration;
        }

        public VisualizerConfiguration ToVisualizerConfiguration(ContextManager contextManager, Workbook workbook)
        {
            VisualizerConfiguration visualizerConfiguration = new VisualizerConfiguration(contextManager, workbook, _pivotTableName);

            // Cube cache whose symbol table resolves saved names back into cube items for the
            // mappings and the geography dimension.
            CubeCache cubeCache = visualizerConfiguration.PivotTableLayout.PivotTableManager.CubeCache.CubeCache;

            visualizerConfiguration.DataPushpinType = _dataPushpinType;

            foreach (PersistentVisualPropertyMapping persistentVisualPropertyMapping in _visualPropertyMappings)
            {
                // Each saved mapping is matched to the new configuration's mapping by Name; when
                // none has that name, FirstOrDefault yields null and that null is what gets passed
                // on.
                VisualPropertyMapping visualPropertyMapping = visualizerConfiguration.VisualPropertyMappings.FirstOrDefault(item => item.Name == persistentVisualPropertyMapping.Name);

                persistentVisualPropertyMapping.ToVisualPropertyMapping(cubeCache, visualPropertyMapping);
            }

            // A null or empty saved name leaves GeographyDimension unassigned here.
            if (!string.IsNullOrEmpty(_geographyDimensionName))
            {
                // Looked up by type and saved NameInCube, then wrapped in a new
                // DimensionItemCacheViewModel.
                visualizerConfiguration.GeographyDimension = new DimensionItemCacheViewModel(cubeCache.SymbolTable[typeof(DimensionItemCache), _geographyDimensionName] as DimensionItemCache, null, null);
            }

            visualizerConfiguration.ExcelControlPosition = _excelControlPosition;
            visualizerConfiguration.ExcelWorksheetName = _excelWorksheetName;

            visualizerConfiguration.MapViewport = _mapViewport;

            return visualizerConfiguration;
        }

        /// <summary>
        /// Saved mappings in persistent form; FromVisualizerConfiguration always assigns a fresh
        /// list, while ToVisualizerConfiguration iterates it.
        /// </summary>
        private List<PersistentVisualPropertyMapping> _visualPropertyMappings;
        private string _geographyDimensionName;

        private DataPushpinType _dataPushpinType;
        private string _pivotTableName;
        private Rect _excelControlPosition;
        private string _excelWorksheetName;

        private MapViewport _mapViewport;
     }
}
