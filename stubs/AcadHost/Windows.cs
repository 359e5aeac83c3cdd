// The host example: what a user does with the mouse and keyboard in the plug-in's open windows, typed as a
// line starting with '@' (there is no screen to click on). It acts on the top open window:
//   @forms                              lists the open windows and the controls of the top one
//   @click <name|text>                  clicks a button, check box, radio button, link or other control
//   @set <name> <text>                  types into a text box, combo box or number box; ticks a check box (true/false)
//   @select <name> <index|text>         selects an item of a list, combo box or grid row
//   @dblclick <name> <index>            double-clicks an item of a list or a grid row
//   @cell <grid> <row> <column> <value> sets a grid cell (e.g. a check box column to true)
//   @close                              closes the top window
//   @wait <seconds>                     lets the windows work that long before the next line (for scripts)
// Indexes count from 0, as @forms shows them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AcadHost
{
    partial class Host
    {
        void RunWindowAction(string text)
        {
            var words = text.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = words.Length > 0 ? words[0].ToLowerInvariant() : "";
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != _mainWindow);
            if (verb == "forms")
            {
                ListForms(form);
                return;
            }
            if (verb == "wait")
            {
                var until = DateTime.UtcNow.AddSeconds(double.Parse(rest, CultureInfo.InvariantCulture));
                // like a prompt: no line is taken meanwhile
                _input.Prompting++;
                try
                {
                    while (DateTime.UtcNow < until)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        System.Threading.Thread.Sleep(10);
                    }
                }
                finally
                {
                    _input.Prompting--;
                }
                return;
            }
            if (form == null)
            {
                Output.WriteLine("No window is open.");
                return;
            }
            if (verb == "close")
            {
                CloseForm(form);
                return;
            }
            string name, value;
            Split(rest, out name, out value);
            var control = Find(form, verb == "click" ? rest : name);
            if (control == null)
            {
                Output.WriteLine("No control \"{0}\" in \"{1}\".", verb == "click" ? rest : name, form.Text);
                return;
            }
            if (!control.Enabled)
            {
                Output.WriteLine("\"{0}\" is disabled.", control.Name);
                return;
            }
            switch (verb)
            {
                case "click": Click(control); break;
                case "set": Set(control, value); break;
                case "select": Select(control, value); break;
                case "dblclick": DoubleClick(control, value); break;
                case "cell": SetCell(control, value); break;
                default: Output.WriteLine("Unknown window action \"@{0}\"; type HELP.", verb); break;
            }
        }

        static void Split(string text, out string first, out string rest)
        {
            var parts = text.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            first = parts.Length > 0 ? parts[0] : "";
            rest = parts.Length > 1 ? parts[1].Trim() : "";
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var c in All(child)) yield return c;
            }
        }

        static string Caption(Control control)
        {
            return (control.Text ?? "").Replace("&", "").Trim();
        }

        /// <summary>A visible control by its name, else by its text.</summary>
        static Control Find(Form form, string key)
        {
            var visible = All(form).Where(c => c.Visible).ToList();
            return visible.FirstOrDefault(c => string.Equals(c.Name, key, StringComparison.OrdinalIgnoreCase))
                ?? visible.FirstOrDefault(c => Caption(c) == key && key.Length > 0);
        }

        static void Invoke(Control control, string method, params object[] args)
        {
            var m = control.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == method && x.GetParameters().Length == args.Length
                    && x.GetParameters().Select(p => p.ParameterType).Zip(args, (t, a) => t.IsInstanceOfType(a)).All(ok => ok));
            m.Invoke(control, args);
        }

        void Click(Control control)
        {
            var link = control as LinkLabel;
            if (link != null)
            {
                Invoke(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links.Count > 0 ? link.Links[0] : new LinkLabel.Link()));
                return;
            }
            // Unlike a real click, only the control's protected OnClick is called, through
            // reflection, so no MouseDown, MouseUp or focus change comes first.
            Invoke(control, "OnClick", EventArgs.Empty);
        }

        void Set(Control control, string value)
        {
            if (control is CheckBox)
            {
                ((CheckBox)control).Checked = bool.Parse(value);
            }
            else if (control is NumericUpDown)
            {
                ((NumericUpDown)control).Value = decimal.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDownList)
            {
                Select(control, value);
            }
            else
            {
                // The text is set all at once, so no key events are raised as real typing would
                // raise them.
                control.Text = value;
            }
        }

        /// <summary>An item index or the item's text.</summary>
        static int IndexOf(IList<string> items, string value)
        {
            int index;
            if (int.TryParse(value, out index)) return index;
            return items.IndexOf(value);
        }

        void Select(Control control, string value)
        {
            var list = control as ListControl;
            if (control is ListBox || control is ComboBox)
            {
                var items = control is ListBox
                    ? ((ListBox)control).Items.Cast<object>().Select(list.GetItemText).ToList()
                    : ((ComboBox)control).Items.Cast<object>().Select(list.GetItemText).ToList();
                list.SelectedIndex = IndexOf(items, value);
            }
            else if (control is DataGridView)
            {
                var grid = (DataGridView)control;
                var row = grid.Rows[int.Parse(value)];
                grid.ClearSelection();
                grid.CurrentCell = row.Cells.Cast<DataGridViewCell>().First(c => c.Visible);
                row.Selected = true;
            }
            else
            {
                Output.WriteLine("\"{0}\" has no items.", control.Name);
            }
        }

        void DoubleClick(Control control, string value)
        {
            Select(control, value);
            System.Drawing.Rectangle area;
            if (control is ListBox)
            {
                area = ((ListBox)control).GetItemRectangle(int.Parse(value));
            }
            else if (control is DataGridView)
            {
                var grid = (DataGridView)control;
                area = grid.GetCellDisplayRectangle(grid.CurrentCell.ColumnIndex, int.Parse(value), false);
            }
            else
            {
                return;
            }
            var point = new System.Drawing.Point(area.X + area.Width / 2, area.Y + area.Height / 2);
            // Only OnMouseDoubleClick is called, at the centre of the item's rectangle. A real
            // double-click would also raise the single clicks and DoubleClick, and those are not
            // sent here.
            Invoke(control, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, point.X, point.Y, 0));
        }

        void SetCell(Control control, string value)
        {
            var grid = control as DataGridView;
            var parts = value.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (grid == null || parts.Length != 3)
            {
                Output.WriteLine("@cell <grid> <row> <column> <value>");
                return;
            }
            var cell = grid.Rows[int.Parse(parts[0])].Cells[int.Parse(parts[1])];
            var type = cell.ValueType ?? typeof(string);
            cell.Value = Convert.ChangeType(parts[2], Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
            grid.RefreshEdit();
        }

        void ListForms(Form top)
        {
            foreach (Form f in System.Windows.Forms.Application.OpenForms)
            {
                if (f != _mainWindow && f.Visible) Output.WriteLine("window \"{0}\" ({1}){2}", f.Text, f.GetType().Name, f == top ? "  <- top" : "");
            }
            if (top == null)
            {
                Output.WriteLine("No window is open.");
                return;
            }
            foreach (var c in All(top).Where(c => c.Visible && !(c is Panel || c is TableLayoutPanel || c is GroupBox && c.Controls.Count > 0)))
            {
                var state = c.Enabled ? "" : " (disabled)";
                if (c is CheckBox) state += ((CheckBox)c).Checked ? " [x]" : " [ ]";
                Output.WriteLine("  {0} {1} \"{2}\"{3}", c.GetType().Name, c.Name, Caption(c), state);
                if (c is ListBox || c is ComboBox)
                {
                    var list = (ListControl)c;
                    var items = c is ListBox ? ((ListBox)c).Items.Cast<object>() : ((ComboBox)c).Items.Cast<object>();
                    int i = 0;
                    int selected = list.SelectedIndex;
                    foreach (var item in items)
                    {
                        Output.WriteLine("    {0}{1} {2}", i == selected ? "*" : " ", i, list.GetItemText(item));
                        i++;
                    }
                }
                var grid = c as DataGridView;
                if (grid != null)
                {
                    Output.WriteLine("    columns: " + string.Join(" | ", grid.Columns.Cast<DataGridViewColumn>().Select(col => col.Index + " " + col.HeaderText)));
                    foreach (DataGridViewRow row in grid.Rows)
                    {
                        Output.WriteLine("    {0}{1} {2}", row.Selected ? "*" : " ", row.Index,
                            string.Join(" | ", row.Cells.Cast<DataGridViewCell>().Select(cell => Convert.ToString(cell.Value, CultureInfo.InvariantCulture))));
                    }
                }
            }
        }
    }
}
