/*
 * Callback receiving a clicked check box's column index and state.
 */
namespace RALRITIA.UI.Window
{
    public delegate void CheckBoxClickedHandler(int columnIndex, bool state);
}
