/*
 * Names nine placement choices; None comes first, so it is the enum's default value.
 */
namespace Ixvatro.DataVisualizers.GeographicDataVisualizer
{
  public enum PositionMethod
  {
    /// Default
    None,

    TopLeft,
    TopCenter,
    TopRight,

    Center,

    BottomLeft,
    BottomCenter,
    BottomRight,

    Rectangle
  }
}
