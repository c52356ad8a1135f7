/*
 * Maps a double source value to a WPF Point through the IVisualPropertyMapper interface.
 */
namespace Ixvatro.Vivid.Visualizers
{
    #region Using Directives

    using System.Windows;

    #endregion Using Directives

    public class LocationPropertyMapper : IVisualPropertyMapper<double, Point>
    {
        #region Methods

        public Point MapVisualProperty(double source)
        {
            return new Point();
        }

        #endregion Methods
    }
}
