/*
 * An observable collection that holds each item at most once. Adding or inserting an item that is
 * already in it (by Equals) changes nothing and raises no change notice; replacing an item with
 * one held at another position is refused the same way. The layout regions keep their items in
 * it, so a field dropped twice on a region appears there once.
 */
namespace Ixvatro.Vivid.Utility
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Observable collection without duplicates.
    /// </summary>
    /// <typeparam name="T">The item type.</typeparam>
    public class UniqueObservableCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            if (Contains(item))
            {
                return;
            }

            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            int existingIndex = IndexOf(item);
            if (existingIndex >= 0 && existingIndex != index)
            {
                return;
            }

            base.SetItem(index, item);
        }
    }
}
