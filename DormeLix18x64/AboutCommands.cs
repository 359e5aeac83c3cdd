/*
 * Registers the about command, which shows AboutForm as a modal dialog and disposes it when the
 * dialog closes.
 */
using Autodesk.AutoCAD.Runtime;
using RALRITIA.UI;
using RALRITIA.UI.Window;
namespace DormeLix
{
    public class AboutCommands : CommandsBase
    {
        [CommandMethod(CommandNames.CMD_About)]
        public virtual void About()
        {
            using (AboutForm form = new AboutForm())
            {
                form.ShowDialog();
            }
        }
    }
}
