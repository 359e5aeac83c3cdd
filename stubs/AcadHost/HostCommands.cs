// The host example: the commands AutoCAD offers beside the plug-in's that the jobs use or a user needs to
// reach what the plug-in added: ZOOM, QSAVE, PICK (the implied selection), CMENU (object context menu),
// MENU (pull-down menus), RIBBON, HELP and QUIT.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.StandIn;
using Autodesk.Windows;

namespace AcadHost
{
    partial class Host
    {
        bool RunHostCommand(string name)
        {
            switch (name)
            {
                case "ZOOM": Zoom(); return true;
                case "QSAVE": QSave(); return true;
                case "PICK": Pick(); return true;
                case "CMENU": ContextMenu(); return true;
                case "MENU": PullDownMenu(); return true;
                case "RIBBON": Ribbon(); return true;
                case "HELP": Help(); return true;
                // QUIT and EXIT only set the flag that ends input once no command is running;
                // unlike AutoCAD, which asks whether to save changes first, nothing is saved here.
                case "QUIT":
                case "EXIT": _quit = true; return true;
                default: return false;
            }
        }

        static Document ActiveDocument
        {
            get { return Application.DocumentManager.MdiActiveDocument; }
        }

        string Ask(string prompt)
        {
            Output.Write(prompt);
            var line = ReadPromptLine();
            return line == null ? null : line.Trim();
        }

        static bool IsCancel(string answer)
        {
            return answer == null || answer == "^C" || answer.Equals("ESC", StringComparison.OrdinalIgnoreCase)
                || answer.Equals("*Cancel*", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>ZOOM All/Extents fits the view to the drawing's extents; Window to two corners.</summary>
        void Zoom()
        {
            var ed = ActiveDocument.Editor;
            // Only All, Extents and Window are offered and Enter means Extents, whereas AutoCAD's
            // ZOOM offers more options and defaults to real-time zoom.
            var option = Ask("\nZOOM [All/Extents/Window] <Extents>: ");
            if (IsCancel(option))
            {
                Output.Write("\n*Cancel*");
                return;
            }
            option = option.ToUpperInvariant();
            double minX, minY, maxX, maxY;
            if (option == "W" || option == "WINDOW")
            {
                var first = ed.GetPoint("\nSpecify first corner: ");
                if (first.Status != PromptStatus.OK) return;
                var second = ed.GetPoint("\nSpecify opposite corner: ");
                if (second.Status != PromptStatus.OK) return;
                minX = Math.Min(first.Value.X, second.Value.X); maxX = Math.Max(first.Value.X, second.Value.X);
                minY = Math.Min(first.Value.Y, second.Value.Y); maxY = Math.Max(first.Value.Y, second.Value.Y);
            }
            else if (option == "" || option == "E" || option == "EXTENTS" || option == "A" || option == "ALL")
            {
                // All is handled exactly like Extents here, whereas AutoCAD's ZOOM All also takes
                // in the drawing limits.
                minX = minY = double.MaxValue;
                maxX = maxY = double.MinValue;
                foreach (var entity in HostServices.ModelSpaceEntities(ActiveDocument.Database))
                {
                    Extents3d extents;
                    try
                    {
                        extents = entity.GeometricExtents;
                    }
                    catch (System.Exception)
                    {
                        continue;
                    }
                    minX = Math.Min(minX, extents.MinPoint.X); minY = Math.Min(minY, extents.MinPoint.Y);
                    maxX = Math.Max(maxX, extents.MaxPoint.X); maxY = Math.Max(maxY, extents.MaxPoint.Y);
                }
                if (minX > maxX)
                {
                    Output.Write("\nThe drawing is empty.");
                    return;
                }
            }
            else
            {
                Output.Write("\nInvalid option keyword.");
                return;
            }
            using (var view = ed.GetCurrentView())
            {
                view.CenterPoint = new Point2d((minX + maxX) / 2, (minY + maxY) / 2);
                view.Width = Math.Max(maxX - minX, 1e-6);
                view.Height = Math.Max(maxY - minY, 1e-6);
                ed.SetCurrentView(view);
                Output.Write("\nView: center ({0:0.###}, {1:0.###}), {2:0.###} x {3:0.###}",
                    view.CenterPoint.X, view.CenterPoint.Y, view.Width, view.Height);
            }
        }

        void QSave()
        {
            // Unlike AutoCAD's QSAVE, which asks for a file name when the drawing has never been
            // saved, this saves straight under the document's current name.
            HostServices.SaveDocument(ActiveDocument);
            Output.Write("\nSaved " + ActiveDocument.Name);
        }

        /// <summary>Picks objects as a user does with the mouse before a command: they become the implied
        /// (pickfirst) selection. Nothing picked clears it.</summary>
        void Pick()
        {
            var result = ActiveDocument.Editor.GetSelection(new PromptSelectionOptions());
            var ids = result.Status == PromptStatus.OK ? result.Value.GetObjectIds() : new ObjectId[0];
            HostServices.SetImpliedSelection(ids);
            Output.Write("\n{0} object(s) selected.", ids.Length);
        }

        /// <summary>The context menu of the picked objects: the items of the menus registered for their class.</summary>
        void ContextMenu()
        {
            var selection = ActiveDocument.Editor.SelectImplied();
            if (selection.Value == null)
            {
                Output.Write("\nNothing is selected: PICK objects first.");
                return;
            }
            var types = selection.Value.GetObjectIds().Select(id => id.GetObject(OpenMode.ForRead).GetType()).ToList();
            var items = new List<Autodesk.AutoCAD.Windows.MenuItem>();
            foreach (var registered in HostServices.ContextMenus)
            {
                if (!types.All(t => IsOfClass(t, registered.Key.Name)))
                {
                    continue;
                }
                HostServices.OpenContextMenu(registered.Value);
                Output.Write("\n" + (registered.Value.Title ?? ""));
                foreach (var item in registered.Value.MenuItems)
                {
                    items.Add(item);
                    Output.Write("\n  {0}  {1}{2}", items.Count, item.Text, item.Enabled ? "" : "  (disabled)");
                }
            }
            if (items.Count == 0)
            {
                Output.Write("\nNo context menu for the selected objects.");
                return;
            }
            var chosen = Choose(items, item => item.Enabled);
            if (chosen != null)
            {
                HostServices.Click(chosen);
            }
        }

        static bool IsOfClass(Type type, string className)
        {
            for (; type != null; type = type.BaseType)
            {
                if (type.Name == className) return true;
            }
            return false;
        }

        /// <summary>The pull-down menus of the menu bar; a chosen item's macro runs on the command line.</summary>
        void PullDownMenu()
        {
            var bar = HostServices.MenuBar;
            var items = new List<Autodesk.AutoCAD.Interop.AcadPopupMenuItem>();
            for (int m = 0; m < bar.Count; m++)
            {
                var menu = bar.Item(m);
                Output.Write("\n" + menu.Name);
                for (int i = 0; i < menu.Count; i++)
                {
                    var item = menu.Item(i);
                    if (string.IsNullOrEmpty(item.Label) && string.IsNullOrEmpty(item.Macro))
                    {
                        Output.Write("\n     ----");
                        continue;
                    }
                    items.Add(item);
                    Output.Write("\n  {0}  {1}{2}", items.Count, item.Label, item.Enable ? "" : "  (disabled)");
                }
            }
            if (items.Count == 0)
            {
                Output.Write("\nThe menu bar has no items.");
                return;
            }
            var chosen = Choose(items, item => item.Enable);
            if (chosen != null)
            {
                RunMacro(chosen.Macro);
            }
        }

        /// <summary>The ribbon's tabs, panels and buttons; a chosen button runs its command.</summary>
        void Ribbon()
        {
            var ribbon = ComponentManager.Ribbon;
            var items = new List<RibbonCommandItem>();
            foreach (var tab in ribbon == null ? new List<RibbonTab>() : ribbon.Tabs.Where(t => t != null).ToList())
            {
                Output.Write("\n" + tab.Title);
                foreach (var panel in tab.Panels.Where(p => p != null && p.Source != null))
                {
                    Output.Write("\n  " + panel.Source.Title);
                    foreach (var item in panel.Source.Items.OfType<RibbonCommandItem>())
                    {
                        items.Add(item);
                        Output.Write("\n    {0}  {1}", items.Count, item.Text);
                    }
                }
            }
            if (items.Count == 0)
            {
                Output.Write("\nThe ribbon has no buttons.");
                return;
            }
            var chosen = Choose(items, item => true);
            if (chosen == null)
            {
                return;
            }
            if (chosen.CommandHandler != null)
            {
                if (chosen.CommandHandler.CanExecute(chosen)) chosen.CommandHandler.Execute(chosen);
            }
            else if (chosen is Autodesk.AutoCAD.Ribbon.RibbonCommandButton)
            {
                RunMacro(((Autodesk.AutoCAD.Ribbon.RibbonCommandButton)chosen).Macro);
            }
        }

        T Choose<T>(List<T> items, Func<T, bool> enabled) where T : class
        {
            var answer = Ask(string.Format("\nChoose an item [1-{0}] <cancel>: ", items.Count));
            int number;
            if (IsCancel(answer) || answer.Length == 0)
            {
                return null;
            }
            if (!int.TryParse(answer, out number) || number < 1 || number > items.Count)
            {
                Output.Write("\nNo such item.");
                return null;
            }
            if (!enabled(items[number - 1]))
            {
                Output.Write("\nThe item is disabled.");
                return null;
            }
            return items[number - 1];
        }

        /// <summary>A menu macro runs as typed text: "^C" cancels (nothing runs here), ';' and a space are Enter.</summary>
        static void RunMacro(string macro)
        {
            if (!string.IsNullOrEmpty(macro))
            {
                ActiveDocument.SendStringToExecute(macro.Replace("^C", "").Replace(';', '\n'), true, false, true);
            }
        }

        void Help()
        {
            Output.Write("\nPlug-in commands: " + string.Join(", ", _commands.Keys.OrderBy(k => k)));
            Output.Write("\nHost commands: ZOOM, QSAVE, PICK, CMENU, MENU, RIBBON, HELP, QUIT");
            Output.Write("\nWindows: @forms, @click <name|text>, @set <name> <text>, @select <name> <index|text>,"
                + " @dblclick <name> <index>, @cell <grid> <row> <column> <value>, @close, @wait <seconds>");
        }
    }
}
