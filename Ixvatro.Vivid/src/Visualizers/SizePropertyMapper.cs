/*
 * Implements the double-to-Size mapper interface by returning a new default Size for any source.
 */
using System.Windows;
using Ixvatro.Vivid.Visualizers;

namespace Ixvatro.Vivid.Visualizers
{
    public class SizePropertyMapper : IVisualPropertyMapper<double, Size>
    {
        public Size MapVisualProperty(double source)
        {
            return new Size();
        }
    }
}
