using System.IO;
using System.Windows.Forms;
using RALRITIA.Common;
using RALRITIA.Connection;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Window;
using Xunit;

namespace RALRITIA.UI.Tests
{
    public class SettingsTests : TestBase
    {
        [Fact]
        public void Settings_DefaultsSavedAndReadBackPerUser()
        {
            // Settings are stored per user, so this id picks the "u1" folder checked below.
            AppHelper.AppInfo.UserInfo.User = new User { userId = "u1" };
            NBSettings settings = NBSettings.Instance;
            Assert.True(settings.PopupSelectRegionForm);
            Assert.Equal("{0}_{1}", settings.FileNameFormat);
            Assert.Equal(100, settings.PaperScale);
            Assert.Equal(Rotation.Rotation0, settings.LastFrameRotation);

            settings.PaperScale = 50;
            settings.LastFrameRotation = Rotation.Rotation270;
            settings.LastPlotDir = "/tmp/plot";
            settings.Save();
            Assert.True(File.Exists(Path.Combine(PathHelper.AllUsersDataPath, "u1", "settings.json")));

            // Dropping the cached instance makes the next Instance reload from disk, so the
            // asserts below check what Save wrote rather than values still held in memory.
            settings.KillInstance();
            NBSettings read = NBSettings.Instance;
            Assert.Equal(50, read.PaperScale);
            Assert.Equal(Rotation.Rotation270, read.LastFrameRotation);
            Assert.Equal("/tmp/plot", read.LastPlotDir);

            // A file written before the scale existed reads as 1:100.
            File.WriteAllText(PathHelper.GetSettingsPath("u1"), "{\"PopupSelectRegionForm\":false,\"FileNameFormat\":\"{1}\"}");
            read.KillInstance();
            Assert.Equal(100, NBSettings.Instance.PaperScale);
            Assert.False(NBSettings.Instance.PopupSelectRegionForm);

            // An empty file, as an interrupted save leaves it, reads as the first-run defaults.
            File.WriteAllText(PathHelper.GetSettingsPath("u1"), "");
            NBSettings.Instance.KillInstance();
            Assert.Equal(100, NBSettings.Instance.PaperScale);
            Assert.True(NBSettings.Instance.PopupSelectRegionForm);
        }

        [Fact]
        public void PlotFileNameFormat_SetWithNamedVariables()
        {
            using (var form = new SetFileNameForm(new FileNameFormat()))
            {
                form.Show();
                Assert.Equal("{图号}_{图名}", Field<TextBox>(form, "textBox_filename").Text);
                Field<TextBox>(form, "textBox_filename").Text = "{图名}-{图号}";
                Field<Button>(form, "button_ok").PerformClick();
            }

            // Reloading ensures the new FileNameFormat reads the saved format, not a cached one.
            NBSettings.Instance.KillInstance();
            var format = new FileNameFormat();
            // The OK button stores "{图名}-{图号}" as "{1}-{0}", so the arguments "A-01" and "平面图"
            // give "平面图-A-01".
            Assert.Equal("平面图-A-01", string.Format(format.Format, "A-01", "平面图"));
            Assert.Contains("{1}-{0}", File.ReadAllText(PathHelper.GetSettingsPath(null)));
        }

        [Fact]
        public void PlotList_HeaderCheckBoxClickSelectsAllRows()
        {
            using (var form = new Form())
            {
                // Without the new-row placeholder, the grid holds exactly the two rows added
                // below.
                var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
                var column = new GridViewCheckBoxColumn();
                grid.Columns.Add(column);
                grid.Rows.Add(false);
                grid.Rows.Add(true);
                form.Controls.Add(grid);
                form.Show();
                grid.Refresh();

                // A click on the header's check box, as the grid receives it.
                System.Drawing.Rectangle r = grid.GetCellDisplayRectangle(0, -1, false);
                var click = new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0);
                // The protected handlers run in the order a real click raises them: down, up, then
                // click.
                foreach (string name in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
                {
                    typeof(DataGridView).GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                        null, new[] { typeof(MouseEventArgs) }, null).Invoke(grid, new object[] { click });
                }
                Assert.True(((DatagridViewCheckBoxHeaderCell)column.HeaderCell).Checked);
                Assert.Equal(new object[] { true, true }, new[] { grid.Rows[0].Cells[0].Value, grid.Rows[1].Cells[0].Value });
            }
        }

        /// <summary>
        /// One bad or duplicate Id empties a whole theme, so every menu button and context menu item is looked up.
        /// </summary>
        [Fact]
        public void Theme_EveryButtonAndMenuItemHasImages()
        {
            foreach (NBTheme theme in System.Enum.GetValues(typeof(NBTheme)))
            {
                NBThemeManager.Instance.CurrentTheme = theme;
                NBAppearance appearance = NBThemeManager.Instance.Appearance;
                foreach (NBCommandButtonId id in System.Enum.GetValues(typeof(NBCommandButtonId)))
                {
                    // Large images must be 32 pixels wide and standard images 16, in every theme.
                    Assert.Equal(32, appearance.MenuButtonAppearances[id].LargeImage.Width);
                    Assert.Equal(16, appearance.MenuButtonAppearances[id].StandardImage.Width);
                }
                foreach (NBContextMenuItemId id in System.Enum.GetValues(typeof(NBContextMenuItemId)))
                {
                    Assert.NotNull(appearance.ContextMenuItemAppearances[id].Icon);
                }
            }
        }
    }
}
