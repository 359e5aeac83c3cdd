/*
 * Event signature for preview display, with details in PreviewArg.
 */
namespace RALRITIA.UI.Window
{
    public delegate void DisplayPreviewEventHandler(object sender, PreviewArg e);
}
