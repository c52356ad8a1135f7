/*
 * Pairs a MultipleSelectionSource with a path string, both settable after construction.
 */
namespace Ixvatro.Windows.Controls.MultiSelector
{
    public class MultipleSelectionTarget
    {
        public MultipleSelectionTarget(MultipleSelectionSource source, string path)
        {
            Source = source;
            Path = path;
        }
        public MultipleSelectionSource Source { get; set; }
        public string Path { get; set; }
    }
}
