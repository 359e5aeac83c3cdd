/*
 * Turns the shared base window into a fixed-size tool dialog, with no maximize or minimize buttons
 * and no size grip.
 */
using RALRITIA.UI.Properties;
using System.Drawing;
using System.Windows.Forms;

namespace RALRITIA.UI.Window {
    public class ToolFormBase : FormBase {
        public ToolFormBase() {
            this.BackColor = Color.White;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
        }
    }
}
