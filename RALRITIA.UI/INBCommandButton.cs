/*
 * Themed button that also carries its command ID, command and parameter.
 */
using RALRITIA.UI;

namespace RALRITIA.UI
{
    public interface INBCommandButton : INBThemeItem
    {
        NBCommandButtonId ButtonId { get; }
        string Command { get; set; }
        object CommandParameter { get; set; }
    }
}
