/*
 * Bundles a transformation with the context menu that offers it and the cell location types where
 * that menu applies. CreateContextMenu builds and shows the menu item only when the editor is
 * enabled, the range's location type is in the list and a menu type is set. In every other case it
 * deletes the menu by name.
 */
namespace Ixvatro.Vivid.Transformations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixvatro.ReportInterface;

    public class TransformationPackage
    {
        public TransformationBase Transformation { get; set; }
        List<CellLocationType> ValidLocations { get; set; }
        ContextMenuType ContextMenuType { get; set; }
        Func<object, string,ContextMenuItem> ContextMenuItemGenerator { get; set; }
        string ContextMenuName { get; set; }

        /// <summary>
        /// validLocations is copied with ToList, so later changes to the caller's list have no
        /// effect, and a null list throws ArgumentNullException.
        /// </summary>
        public TransformationPackage(TransformationBase transformationBase,Func<object,string,ContextMenuItem> contextMenuGenerator, string contextMenuName,IList<CellLocationType> validLocations,
            ContextMenuType menuType)
        {
            ValidLocations = new List<CellLocationType>();
            Transformation = transformationBase;
            ContextMenuItemGenerator = contextMenuGenerator;
            ContextMenuName = contextMenuName;
            ValidLocations = validLocations.ToList();
            ContextMenuType = menuType;
        }

        /// <summary>
        /// Returns true when the menu was created. The item is generated anew on each call from the
        /// range and TransformGlyph.
        /// </summary>
        public bool CreateContextMenu(Range range)
        {
            if (!Properties.Settings.Default.DisableVividPte && IsValidLocation(Utility.Helper.GetCellLocationType(range)) && ContextMenuType != Ixvatro.Vivid.ContextMenuType.None)
            {
                var item = ContextMenuItemGenerator(range, TransformationsManager.TransformGlyph);
                ContextMenuManager.CreateDynamicContextMenu(ContextMenuType, item);
                return true;
            }

            ContextMenuManager.DeleteContextMenu(ContextMenuName);
            return false;
        }

        /// <summary>
        /// An empty location list matches nothing, so CreateContextMenu would always delete the
        /// menu.
        /// </summary>
        public bool IsValidLocation(CellLocationType targetLocation)
        {
            foreach (var item in ValidLocations)
            {
                if (item == targetLocation)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
