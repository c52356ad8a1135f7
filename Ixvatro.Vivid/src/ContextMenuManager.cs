/*
 * Builds and removes the add-in's entries on the spreadsheet's context menus from trees of
 * ContextMenuItem. Each tree is keyed by its root item's name. Every button created anywhere in
 * the tree goes into that root's list in Buttons, and the top-level popup goes into Popups.
 * CreateDynamicContextMenu first removes whatever was stored under the name, then adds one button
 * for a leaf root, or a popup filled by recursing through the children. DeleteContextMenu and
 * ClearMenuItems later use the stored controls to take the entries down again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ixvatro.ReportInterface;

namespace Ixvatro.Vivid
{
    public static class ContextMenuManager
    {
        /// <summary>
        /// Lists hold nested buttons too, because buttons at every depth are registered under their
        /// root item's name.
        /// </summary>
        private static readonly Dictionary<string, List<CommandBarButton>> _buttons = new Dictionary<string, List<CommandBarButton>>();
        private static readonly Dictionary<string, CommandBarPopup> _popups = new Dictionary<string, CommandBarPopup>();

        #region Public Variables

        public static Dictionary<string, List<CommandBarButton>> Buttons
        {
            get
            {
                return _buttons;
            }
        }

        public static Dictionary<string, CommandBarPopup> Popups
        {
            get
            {
                return _popups;
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// All, and any type without its own case, map to the plain cell menu.
        /// </summary>
        public static string ContextMenuTypeToString(ContextMenuType type)
        {

            switch (type)
            {
                case ContextMenuType.PivotTable:
                    return "PivotTable Context Menu";
                case ContextMenuType.All:
                    return "Cell";
                case ContextMenuType.None:
                    return "None";
                case ContextMenuType.Chart:
                    return "Chart";
                default:
                    return "Cell";
            }
        }

        public static void CreateDynamicContextMenu(ContextMenuType contextMenuType, ContextMenuItem contextMenuItem)
        {
            try
            {
                DeleteContextMenu(contextMenuItem.Name);

                var contextMenu = ContextMenuTypeToString(contextMenuType);
                // In case the menu is lost
                try
                {
                    // Removes a control with the same caption on the target menu even when the
                    // dictionaries no longer hold it; a missing control throws and is ignored.
                    VividGlobals.VividAddIn.CommandBars[contextMenu].Controls[contextMenuItem.Caption].Delete();
                }
                catch (Exception)
                { }

                if (!Buttons.ContainsKey(contextMenuItem.Name))
                {
                    Buttons[contextMenuItem.Name] = new List<CommandBarButton>();
                }

                // The list must exist before DecorateContextMenuButton appends to it by the root's
                // name, or that lookup would throw.
                Buttons[contextMenuItem.Name].Clear();

                if (contextMenuItem.Children.Count == 0)
                {
                    var cbarMenuItem = VividGlobals.VividAddIn.CommandBars[contextMenu].Controls.AddButton(ControlType.Button);
                    DecorateContextMenuButton(contextMenuItem, cbarMenuItem, contextMenuItem);
                    return;
                }

                // Replaces any popup stored earlier under this name.
                Popups[contextMenuItem.Name] = VividGlobals.VividAddIn.CommandBars[contextMenu].Controls.AddPopup(ControlType.Popup);
                Popups[contextMenuItem.Name].Caption = contextMenuItem.Caption;
                Popups[contextMenuItem.Name].Tag = contextMenuItem.Tag;

                foreach (var menuItem in contextMenuItem.Children)
                {
                    CreateDynamicContextMenuChildren(Popups[contextMenuItem.Name], menuItem, contextMenuItem);
                }
            }
            catch (Exception ex)
            {
                // Failures show a message box instead of reaching the caller, so the add-in
                // carries on without the menu.
                MessageBox.Show("Problem creating context menu:\r\n" + ex.Message + "\r\n" + ex.StackTrace, "Vivid");
            }
        }

        internal static void DeleteContextMenu(string name)
        {
            List<CommandBarButton> buttons;
            // Captions are set to "Deleted" before each delete, and a failure on one button does
            // not stop the rest. The entry is then dropped from Buttons.
            if (Buttons.TryGetValue(name, out buttons))
            {
                if (buttons != null)
                {
                    foreach (var button in buttons)
                    {
                        try
                        {
                            button.Caption = "Deleted";
                            button.Delete();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    buttons.Clear();
                    Buttons.Remove(name);
                }
            }

            CommandBarPopup popup;
            if (Popups.TryGetValue(name, out popup))
            {
                Popups.Remove(name);
                try
                {
                    popup.Delete();
                }
                catch (Exception)
                {
                }
                
            }
        }

        /// <summary>
        /// A child with null or empty Children becomes a button; any other child becomes a popup
        /// that is filled by recursion. rootItem is passed down unchanged so that every button
        /// lands in the root's list. Each call catches its own errors, so one failing child does
        /// not stop its siblings.
        /// </summary>
        public static void CreateDynamicContextMenuChildren(CommandBarPopup commandBarPopup, ContextMenuItem nestedMenu, 
            ContextMenuItem rootItem)
        {
            try
            {
                if ((nestedMenu.Children == null) || (nestedMenu.Children.Count == 0))
                {
                    var cbarMenuItem = commandBarPopup.Controls.AddButton(ControlType.Button);
                    DecorateContextMenuButton(nestedMenu, cbarMenuItem, rootItem);
                }
                else
                {
                    var cbarMenuItem = commandBarPopup.Controls.AddPopup(ControlType.Popup);
                    cbarMenuItem.Caption = nestedMenu.Caption;
                    cbarMenuItem.Tag = nestedMenu.Tag;

                    foreach (var menuItem in nestedMenu.Children)
                    {
                        CreateDynamicContextMenuChildren(cbarMenuItem, menuItem, rootItem);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Problem creating context menu:\r\n" + ex.Message + "\r\n" + ex.StackTrace, "Vivid");
            }            
        }

        private static void DecorateContextMenuButton(ContextMenuItem nestedMenu, CommandBarButton cbarMenuItem, ContextMenuItem rootItem)
        {
            cbarMenuItem.Caption = nestedMenu.Caption;
            cbarMenuItem.Tag = nestedMenu.Tag;
            cbarMenuItem.Enabled = nestedMenu.IsEnabled;     
                       
            // The item's delegate is attached directly, so clicking the menu entry runs it.
            cbarMenuItem.Click += nestedMenu.ClickDelegate;
     
            Buttons[rootItem.Name].Add(cbarMenuItem);
        }

        /// <summary>
        /// Deletes every stored button and popup but leaves both dictionaries filled. A failing
        /// button ends the outer loop, which also skips the popups.
        /// </summary>
        internal static void ClearMenuItems()
        {
            try
            {
                foreach (var buttonList in Buttons.Values)
                {
                    foreach (var button in buttonList)
                    {
                        button.Delete();
                    }
                }

                try
                {
                    foreach (var popup in Popups.Values)
                    {
                        popup.Delete();
                    }
                }
                catch (Exception)
                {
                    
                }
            }
            catch (Exception)
            {
                
            }
        }        

        #endregion
    }
}
