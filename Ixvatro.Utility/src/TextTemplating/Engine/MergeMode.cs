/*
 * How the text a template expands to is put into the model it was run against, as chosen by the
 * template's settings.
 */
namespace Ixvatro.Utility.TextTemplating.Engine
{
    /// <summary>
    /// Ways of bringing a template's output into the model.
    /// </summary>
    public enum MergeMode
    {
        /// <summary>
        /// Items are merged into the matching items of the whole model.
        /// </summary>
        Merge,

        /// <summary>
        /// Items are added as new items.
        /// </summary>
        Add,

        /// <summary>
        /// Items are merged into the matching items under the target item only.
        /// </summary>
        LocalMerge,

        /// <summary>
        /// Items replace the matching items under the target item.
        /// </summary>
        LocalReplace,

        /// <summary>
        /// Items replace the matching items under the target item, keeping what only the old
        /// items held.
        /// </summary>
        LocalReplaceWithMerge
    }
}
