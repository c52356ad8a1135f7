/*
 * A view's centre coordinates and zoom level, read-only from outside, passed to the map page and
 * read back from it.
 */
using System;

namespace Ixvatro.DataVisualizers.GeographicDataVisualizer
{
  [Serializable]
  public class MapViewport
  {
    public double Latitude { get; private set; }
    public double Longitude { get; private set; }
    public double ZoomLevel { get; private set; }

    public MapViewport(double latitude, double longitude, double zoomLevel)
    {
      Latitude = latitude;
      Longitude = longitude;
      ZoomLevel = zoomLevel;
    }
  }
}
