// Stand-in for AutoCAD (not Autodesk code): the automation (COM) menu and preference objects, as plain
// interfaces; Application.MenuGroups / MenuBar / Preferences return objects implementing them.
namespace Autodesk.AutoCAD.Interop
{
    /// <summary>Pull-down menus shown in the menu bar.</summary>
    public interface AcadMenuBar
    {
        int Count { get; }
        /// <summary>The menu at a 0-based position.</summary>
        AcadPopupMenu Item(object Index);
    }

    public interface AcadMenuGroups
    {
        AcadMenuGroup Item(object Index);
    }

    public interface AcadMenuGroup
    {
        AcadPopupMenus Menus { get; }
    }

    public interface AcadPopupMenus
    {
        int Count { get; }
        AcadPopupMenu Item(object Index);
        AcadPopupMenu Add(string MenuName);
    }

    public interface AcadPopupMenu
    {
        string Name { get; }
        int Count { get; }
        /// <summary>The item at a 0-based position.</summary>
        AcadPopupMenuItem Item(object Index);
        /// <summary>Inserts an item before the 0-based Index (appends when Index is at or past the end).</summary>
        AcadPopupMenuItem AddMenuItem(object Index, string Label, string Macro);
        AcadPopupMenuItem AddSeparator(object Index);
        /// <summary>Shows the menu in the menu bar before the 0-based Index (appends when at or past the end).</summary>
        void InsertInMenuBar(object Index);
    }

    public interface AcadPopupMenuItem
    {
        string Label { get; set; }
        /// <summary>Text run on the command line when the item is chosen.</summary>
        string Macro { get; }
        bool Enable { get; set; }
        /// <summary>0-based position in its menu.</summary>
        int Index { get; }
        void Delete();
    }

    public interface AcadPreferences
    {
        AcadPreferencesDisplay Display { get; }
    }

    public interface AcadPreferencesDisplay
    {
        /// <summary>Packed RGB.</summary>
        uint GraphicsWinModelBackgrndColor { get; }
        uint GraphicsWinLayoutBackgrndColor { get; }
    }
}
