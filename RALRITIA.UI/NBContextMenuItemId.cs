/*
 * Context-menu item identifiers; currently only setting a frame's name.
 */
namespace RALRITIA.UI
{
    public enum NBContextMenuItemId
    {
        ContextMenuItem_SetFrameName
    }
}
