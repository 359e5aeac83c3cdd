/*
 * Builds the classic COM pull-down menu for the plugin inside AutoCAD. Init searches the first
 * menu group for a popup whose name equals the main-menu resource string. If one exists, Init
 * keeps it and returns at once, so no items are registered and the GetItem lookups of the base
 * class return null for them. Otherwise Init creates the popup, appends separators and command
 * items that run the NB_ scripts, records each item in the base-class dictionary, and places the
 * popup at the end of the menu bar. Create does nothing.
 */
using Autodesk.AutoCAD.Interop;
using NB.Common;
using RALRITIA.UI;
using RALRITIA.UI.Analytics;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace DormeLix
{
    public class ComMenuController : MenuControllerBase
    {
        //菜单栏
        Autodesk.AutoCAD.Interop.AcadPopupMenu MainMenuTab { get; set; }

        internal void Init()
        {
            // The `as` casts give null when the host objects are not these interop types; Init
            // then only writes a message and leaves MainMenuTab unset.
            AcadMenuGroups menuGroups = AcAp.MenuGroups as AcadMenuGroups;
            AcadMenuBar menuBar = AcAp.MenuBar as AcadMenuBar;
            if (menuGroups == null || menuBar == null)
            {
                ACadHelper.WriteInfoMessage("{0}COM菜单加载失败", RALRITIA.UI.Properties.Resources.main_menu_name);
                return;
            }

            // Only menu group index 0 is searched and extended, and the name must match the
            // resource text exactly.
            for (int i = 0; i < menuGroups.Item(0).Menus.Count; i++)
            {
                if (menuGroups.Item(0).Menus.Item(i).Name == RALRITIA.UI.Properties.Resources.main_menu_name)
                {
                    MainMenuTab = menuGroups.Item(0).Menus.Item(i);
                    return;
                }
            }

            MainMenuTab = menuGroups.Item(0).Menus.Add(RALRITIA.UI.Properties.Resources.main_menu_name);

            // Each position is Count + 1, so every item is appended after the current last entry;
            // the first call adds a leading separator.
            var menuItem = MainMenuTab.AddSeparator(MainMenuTab.Count + 1);

            menuItem = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.insert_frame, CommandNames.GetCommandExecScript("NB_CRTF"));
            // With isCommand true the key becomes "NB_Command_" plus the resource text; AddItem
            // throws on a repeated key, which would stop Init partway with the popup half built.
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.insert_frame, true), menuItem);

            menuItem = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.smart_insert_frame, CommandNames.GetCommandExecScript("NB_ZNST"));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.smart_insert_frame, true), menuItem);

            menuItem = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.set_frame_name, CommandNames.GetCommandExecScript("NB_SZTMTH"));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.set_frame_name, true), menuItem);

            menuItem = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.batch_print, CommandNames.GetCommandExecScript("NB_PLDY"));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.batch_print, true), menuItem);

            menuItem = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.select_print, CommandNames.GetCommandExecScript("NB_XZDY"));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.select_print, true), menuItem);

            menuItem = MainMenuTab.AddSeparator(MainMenuTab.Count + 1);

            menuItem = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.shiyongjiaochneg, CommandNames.GetCommandExecScript("NB_SYJC"));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.shiyongjiaochneg, true), menuItem);

            menuItem = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.jiaruqqqun, CommandNames.GetCommandExecScript("NB_JRQQQ"));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.jiaruqqqun, true), menuItem);

            menuItem = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.share, CommandNames.GetCommandExecScript("NB_FXCJ"));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.share, true), menuItem);

            // menuBar.Count + 1 inserts the popup after every existing menu-bar entry.
            MainMenuTab.InsertInMenuBar(menuBar.Count + 1);
        }

        internal void Create()
        {
        }
    }
}
