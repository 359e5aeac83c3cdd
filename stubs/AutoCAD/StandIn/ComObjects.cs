// Stand-in for AutoCAD (not Autodesk code): plain objects behind the automation menu and preference interfaces.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Interop;

namespace Autodesk.AutoCAD.StandIn
{
    internal static class ComMenus
    {
        internal static readonly MenuBarObject Bar = new MenuBarObject();
        internal static readonly MenuGroupsObject Groups = new MenuGroupsObject();

        internal static int Position(object index, int count)
        {
            int i = Convert.ToInt32(index);
            return i < 0 ? 0 : i > count ? count : i;
        }
    }

    internal sealed class MenuBarObject : AcadMenuBar
    {
        internal readonly List<PopupMenuObject> menus = new List<PopupMenuObject>();
        public int Count => menus.Count;
        public AcadPopupMenu Item(object Index) => menus[Convert.ToInt32(Index)];
    }

    internal sealed class MenuGroupsObject : AcadMenuGroups
    {
        private readonly MenuGroupObject main = new MenuGroupObject();
        /// <summary>
        /// Only index 0 works here, and a group name fails in Convert.ToInt32, whereas AutoCAD's
        /// Item also takes a group's name.
        /// </summary>
        public AcadMenuGroup Item(object Index)
        {
            if (Convert.ToInt32(Index) != 0) throw new ArgumentOutOfRangeException(nameof(Index));
            return main;
        }
    }

    internal sealed class MenuGroupObject : AcadMenuGroup
    {
        public AcadPopupMenus Menus { get; } = new PopupMenusObject();
    }

    internal sealed class PopupMenusObject : AcadPopupMenus
    {
        private readonly List<PopupMenuObject> menus = new List<PopupMenuObject>();
        public int Count => menus.Count;
        /// <summary>
        /// A menu name as Index fails in Convert.ToInt32 in this stub, unlike AutoCAD, whose Item
        /// also finds a menu by name.
        /// </summary>
        public AcadPopupMenu Item(object Index) => menus[Convert.ToInt32(Index)];
        public AcadPopupMenu Add(string MenuName)
        {
            var m = new PopupMenuObject(MenuName);
            menus.Add(m);
            return m;
        }
    }

    internal sealed class PopupMenuObject : AcadPopupMenu
    {
        internal readonly List<PopupMenuItemObject> items = new List<PopupMenuItemObject>();
        internal PopupMenuObject(string name) { Name = name; }
        public string Name { get; }
        public int Count => items.Count;
        public AcadPopupMenuItem Item(object Index) => items[Convert.ToInt32(Index)];

        public AcadPopupMenuItem AddMenuItem(object Index, string Label, string Macro)
        {
            var item = new PopupMenuItemObject(this, Label, Macro);
            items.Insert(ComMenus.Position(Index, items.Count), item);
            return item;
        }

        public AcadPopupMenuItem AddSeparator(object Index) => AddMenuItem(Index, "", "");

        public void InsertInMenuBar(object Index)
        {
            var bar = ComMenus.Bar.menus;
            if (!bar.Contains(this)) bar.Insert(ComMenus.Position(Index, bar.Count), this);
        }
    }

    internal sealed class PopupMenuItemObject : AcadPopupMenuItem
    {
        private readonly PopupMenuObject menu;
        internal PopupMenuItemObject(PopupMenuObject menu, string label, string macro) { this.menu = menu; Label = label; Macro = macro; }
        public string Label { get; set; }
        public string Macro { get; }
        public bool Enable { get; set; } = true;
        public int Index => menu.items.IndexOf(this);
        public void Delete() => menu.items.Remove(this);
    }

    internal sealed class ComPreferences : AcadPreferences
    {
        public AcadPreferencesDisplay Display { get; } = new ComPreferencesDisplay();
    }

    internal sealed class ComPreferencesDisplay : AcadPreferencesDisplay
    {
        // the host's defaults: black model space, white layouts
        public uint GraphicsWinModelBackgrndColor => 0x000000;
        public uint GraphicsWinLayoutBackgrndColor => 0xFFFFFF;
    }
}
