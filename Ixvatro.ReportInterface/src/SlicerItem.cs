/// <summary>
/// Implements a slicer item.
/// </summary>
namespace Ixvatro.ReportInterface
{
    /// <summary>
    /// Declares only abstract members and holds no state, so every value comes from a deriving
    /// class tied to a native slicer item. Selected is the only member with a setter. Caption,
    /// HasData, Name, SourceName, SourceNameStandard and Value are read-only. Parent leads back to
    /// the owning SlicerCache, and SlicerItems returns items of this type from its integer and
    /// string indexers. Unlike most types in this namespace, it declares no Initialize method, so
    /// binding an instance to a native item is left to the deriving class.
    /// </summary>
    public abstract class SlicerItem
    {
        #region Public properties

        /// <summary>
        /// Gets the caption.
        /// </summary>
        /// <value>
        /// The caption.
        /// </value>
        public abstract string Caption { get; }

        /// <summary>
        /// Gets a value indicating whether [has data].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [has data]; otherwise, <c>false</c>.
        /// </value>
        public abstract bool HasData { get; }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the slicer item's parent slicer cache.
        /// </summary>
        /// <value>
        /// The parent slicer cache.
        /// </value>
        public abstract SlicerCache Parent { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SlicerItem"/> is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if selected; otherwise, <c>false</c>.
        /// </value>
        public abstract bool Selected { get; set; }

        /// <summary>
        /// Gets the name of the source.
        /// </summary>
        /// <value>
        /// The name of the source.
        /// </value>
        public abstract string SourceName { get; }

        /// <summary>
        /// Gets the "source name standard".
        /// </summary>
        /// <value>
        /// The "source name standard".
        /// </value>
        public abstract string SourceNameStandard { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public abstract string Value { get; }

        #endregion
    }
}
