/*
 * Gives every window deriving from it a shared look: white background, the logo icon, a caption
 * from resources and placement centred over its parent; the Text and BackColor overrides only
 * forward to Form.
 */
using RALRITIA.UI.Properties;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RALRITIA.UI.Window {
    public class FormBase : Form {
        #region 窗体事务

        /// <summary>
        /// The attribute only guides designer serialization and reset; the caption shown at startup
        /// comes from the constructor.
        /// </summary>
        [DefaultValue("云建筑")]
        public override string Text {
            get {
                return base.Text;
            }
            set {
                base.Text = value;
            }
        }

        public override Color BackColor {
            get {
                return base.BackColor;
            }
            set {
                base.BackColor = value;
            }
        }

        public FormBase() {
            // Inherit makes the form scale with its parent's scaling mode.
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.BackColor = Color.White;
            this.Icon = Resources.logo;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            base.Text = Resources.main_menu_name;
        }
        #endregion
    }
}
