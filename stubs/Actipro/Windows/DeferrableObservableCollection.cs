/*
 * Stand-in for the commercial Actipro shared library: an observable collection. The deferral of
 * change notices of the original is not used by the project.
 */
using System.Collections.ObjectModel;

namespace ActiproSoftware.Windows
{
    /// <summary>
    /// An observable collection.
    /// </summary>
    public class DeferrableObservableCollection<T> : ObservableCollection<T>
    {
    }
}
