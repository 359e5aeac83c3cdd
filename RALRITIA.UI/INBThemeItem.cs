/*
 * Theme manager registration, removal and theme application for UI items.
 */
namespace RALRITIA.UI
{
    public interface INBThemeItem
    {
        void AddToThemeManager();

        void RemoveFromThemeManager();

        void ApplyTheme();
    }
}
