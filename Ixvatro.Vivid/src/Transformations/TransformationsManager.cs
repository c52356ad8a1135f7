/*
 * Keeps the pivot table transformations that the add-in registers at start-up, each packaged with
 * its context menu item builder, the cell locations where it applies and its menu type. On a right
 * click every package offers or withdraws its menu item for the clicked range. Whether a
 * transformation changes the clicked pivot table itself or builds a new one comes from the user's
 * DefaultTransformIsInPlace setting.
 */
namespace Ixvatro.Vivid.Transformations
{
    using System;
    using System.Collections.Generic;
    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.Properties;

    public static class TransformationsManager
    {
        /// <summary>
        /// Put in front of the caption of each transformation's menu item, so the add-in's items
        /// stand out in Excel's own context menu.
        /// </summary>
        public const string TransformGlyph = "\u00BB ";

        /// <summary>
        /// Filled by RegisterTransformation, in registration order, which is also the order in
        /// which the menu items are created.
        /// </summary>
        private static readonly List<TransformationPackage> Packages = new List<TransformationPackage>();

        /// <summary>
        /// Packages a transformation with its menu item builder, valid cell locations and menu
        /// type under the given menu name.
        /// </summary>
        public static void RegisterTransformation(TransformationBase transformation, Func<object, string, ContextMenuItem> contextMenuGenerator,
            IList<CellLocationType> validLocations, ContextMenuType menuType, string contextMenuName)
        {
            Packages.Add(new TransformationPackage(transformation, contextMenuGenerator, contextMenuName, validLocations, menuType));
        }

        /// <summary>
        /// True when transformations change the clicked pivot table itself; false when each one
        /// builds a new pivot table on a new sheet.
        /// </summary>
        public static bool DoInPlaceTransform()
        {
            return Settings.Default.DefaultTransformIsInPlace;
        }

        /// <summary>
        /// Lets every registered transformation create its menu item for the clicked range, or
        /// delete it where the range's location does not suit it.
        /// </summary>
        public static void CreateContextMenus(Range range)
        {
            foreach (TransformationPackage package in Packages)
            {
                package.CreateContextMenu(range);
            }
        }
    }
}
