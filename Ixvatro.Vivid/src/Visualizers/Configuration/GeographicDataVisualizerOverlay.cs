/*
 * The map that floats over a worksheet: the geographic data visualizer control, loading the map
 * page named by the GeoControlUri setting, kept in step with one visualizer configuration. When the
 * page has loaded it restores the saved viewport, offers the page's pushpin types to the
 * configuration (choosing the first when none is chosen yet) and draws the configuration's data
 * points. Whenever the configuration rebuilds its points the map shows its wait sign, then draws
 * the new points; a new pushpin type is sent to the page. A click on the map raises Select, so the
 * host control on the sheet becomes the one the data mapping editor shows.
 */
namespace Ixvatro.Vivid.Visualizers.Configuration
{
    using System;
    using System.ComponentModel;
    using System.Windows.Controls;
    using Ixvatro.DataVisualizers.GeographicDataVisualizer;
    using Ixvatro.Vivid.Properties;

    /// <summary>
    /// Map overlay showing the data points of a visualizer configuration.
    /// </summary>
    public class GeographicDataVisualizerOverlay : UserControl, ISelectable
    {
        private readonly GeographicDataVisualizer _map;

        /// <summary>
        /// The viewport to apply once the page has loaded; the page ignores it before.
        /// </summary>
        private MapViewport _viewportToRestore;

        private bool _isGeographyLoaded;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeographicDataVisualizerOverlay"/> class.
        /// </summary>
        /// <param name="visualizerConfigurationManager">The configuration whose data points the map shows.</param>
        public GeographicDataVisualizerOverlay(VisualizerConfiguration visualizerConfigurationManager)
        {
            VisualizerConfigurationManager = visualizerConfigurationManager;

            _map = new GeographicDataVisualizer();
            _map.GeographyLoaded += Map_GeographyLoaded;
            _map.Select += Map_Select;
            Content = _map;

            VisualizerConfigurationManager.PropertyChanged += VisualizerConfiguration_PropertyChanged;
            VisualizerConfigurationManager.DataPushpinTypeChanged += VisualizerConfiguration_DataPushpinTypeChanged;

            _map.GeographicControlUri = new Uri(Settings.Default.GeoControlUri, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Raised when the user clicks the map.
        /// </summary>
        public event EventHandler Select;

        /// <summary>
        /// Gets the configuration the map shows.
        /// </summary>
        public VisualizerConfiguration VisualizerConfigurationManager { get; private set; }

        /// <summary>
        /// The map's current centre and zoom level.
        /// </summary>
        public MapViewport GetMapViewport()
        {
            return _map.GetMapViewport();
        }

        /// <summary>
        /// Moves the map to the viewport, at once when the page has loaded and otherwise as soon as
        /// it has. A null viewport leaves the map where it is.
        /// </summary>
        public void SetMapViewport(MapViewport mapViewport)
        {
            if (mapViewport == null)
            {
                return;
            }

            if (_isGeographyLoaded)
            {
                _map.SetMapViewport(mapViewport);
            }
            else
            {
                _viewportToRestore = mapViewport;
            }
        }

        private void Map_GeographyLoaded(object sender, EventArgs e)
        {
            _isGeographyLoaded = true;
            if (_viewportToRestore != null)
            {
                _map.SetMapViewport(_viewportToRestore);
                _viewportToRestore = null;
            }

            foreach (DataPushpinType dataPushpinType in _map.GetDataPushpinTypes())
            {
                if (!VisualizerConfigurationManager.AvailableDataPushpinTypes.Contains(dataPushpinType))
                {
                    VisualizerConfigurationManager.AvailableDataPushpinTypes.Add(dataPushpinType);
                }
            }

            if (VisualizerConfigurationManager.DataPushpinType == null && VisualizerConfigurationManager.AvailableDataPushpinTypes.Count > 0)
            {
                // Choosing a type rebuilds the mappings and the points, which are drawn when the
                // rebuild ends.
                VisualizerConfigurationManager.DataPushpinType = VisualizerConfigurationManager.AvailableDataPushpinTypes[0];
            }
            else
            {
                ShowDataPushpinType();
                DrawDataPoints();
            }
        }

        private void Map_Select(object sender, EventArgs e)
        {
            if (Select != null)
            {
                Select(this, EventArgs.Empty);
            }
        }

        private void VisualizerConfiguration_DataPushpinTypeChanged(object sender, EventArgs e)
        {
            ShowDataPushpinType();
        }

        private void VisualizerConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "GeographicDataPointsChanging")
            {
                return;
            }

            // The configuration may rebuild its points on a worker thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (VisualizerConfigurationManager.GeographicDataPointsChanging)
                {
                    _map.StartWait();
                }
                else
                {
                    DrawDataPoints();
                    _map.StopWait();
                }
            }));
        }

        private void ShowDataPushpinType()
        {
            DataPushpinType dataPushpinType = VisualizerConfigurationManager.DataPushpinType;
            _map.DataPushpinTypeName = dataPushpinType == null ? null : dataPushpinType.Name;
        }

        /// <summary>
        /// Replaces the pushpins with one for each data point whose coordinates are known.
        /// </summary>
        private void DrawDataPoints()
        {
            _map.ClearDataPushpins();
            foreach (GeographicDataPoint dataPoint in VisualizerConfigurationManager.GeographicDataPoints)
            {
                if (dataPoint.CoordinatesSet)
                {
                    _map.AddDataPushpin(dataPoint.Latitude, dataPoint.Longitude, dataPoint.Parameters);
                }
            }
        }
    }
}
