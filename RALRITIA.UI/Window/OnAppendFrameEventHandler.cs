/*
 * Event signature passing the sender and a Frame to append.
 */
using RALRITIA.UI.Entity;

namespace RALRITIA.UI.Window
{
    public delegate void OnAppendFrameEventHandler(object sender, Frame frame);
}
