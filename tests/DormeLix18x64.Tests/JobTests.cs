/*
 * Tests that drive the plug-in's command classes on the UI thread through OnUi and then check the
 * host's menu, the drawing, the dialogs, the console output and the queued command input. Start
 * initialises the plug-in once per process and stores two menu snapshots in static fields, so
 * every test that calls Start shares one initialisation. Most tests begin with SignIn. Handlers
 * given to WhenShown are set up before the command that opens the form, because the command shows
 * the form and the handler then acts on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.StandIn;
using DormeLix;
using DormeLix.Operation;
using RALRITIA.UI;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Properties;
using RALRITIA.UI.Window;
using Xunit;

namespace DormeLix18x64.Tests
{
    /// <summary>One test a job, through the plug-in's commands as the host runs them.</summary>
    public class JobTests : PluginTest
    {
        /// <summary>
        /// Static, so the snapshots hold whatever Start saw in the first test that called it. The
        /// first test therefore checks those values even when another test ran Start earlier.
        /// </summary>
        static bool s_started;
        static string s_menuAtStart, s_menuAfterAutoLogin;

        /// <summary>The plug-in's start, once per process, with saved tokens the service knows.</summary>
        static void Start()
        {
            if (s_started)
            {
                return;
            }
            s_started = true;
            // The tokens are stored before Initialize so that the start of the plug-in finds them
            // and signs in by itself.
            AppHelper.AppInfo.UserInfo = new UserInfo { CurrentToken = "tok-u1", RefreshToken = "ref-u1" };
            new DormeLixApplication().Initialize();
            // Taken straight after Initialize and before any pumping, so it shows the menu while
            // the automatic sign-in is still pending.
            s_menuAtStart = MenuState();
            // The wait ends on the menu label as well as on IsLogin, because the snapshot below
            // must show the switched menu. The return value is ignored, so a timeout still takes
            // the snapshot and the first test then fails on it.
            PumpUntil(() => SessionManager.Instance.IsLogin && MenuState().Contains(Resources.user_info));
            s_menuAfterAutoLogin = MenuState();
        }

        /// <summary>The plug-in's COM menu as "label:enabled" items.</summary>
        static string MenuState()
        {
            // Walks the host's menu bar for the popup named main_menu_name and returns null when
            // it is absent. Equality checks then fail, and so do the StartsWith checks.
            var bar = HostServices.MenuBar;
            for (int i = 0; i < bar.Count; i++)
            {
                AcadPopupMenu menu = bar.Item(i);
                if (menu.Name == Resources.main_menu_name)
                {
                    var items = new List<string>();
                    for (int j = 0; j < menu.Count; j++)
                    {
                        // Items with an empty label are left out, so the expected strings list
                        // only labelled items. Example result: "A:True|B:False".
                        if (!string.IsNullOrEmpty(menu.Item(j).Label))
                        {
                            items.Add(menu.Item(j).Label + ":" + menu.Item(j).Enable);
                        }
                    }
                    return string.Join("|", items);
                }
            }
            return null;
        }

        [Fact]
        public void Start_BuildsMenusDisabledAndSignsInFromSavedTokens()
        {
            OnUi(Start);
            // Before sign-in only about and feedback are enabled. After it, the first item changes
            // from auto_login_now to user_info and the three frame commands become enabled.
            Assert.Equal(string.Join("|", Resources.auto_login_now + ":False", Resources.insert_frame + ":False", Resources.set_frame_name + ":False",
                Resources.batch_print + ":False", Resources.about + ":True", Resources.feedback + ":True"), s_menuAtStart);
            Assert.Equal(string.Join("|", Resources.user_info + ":True", Resources.insert_frame + ":True", Resources.set_frame_name + ":True",
                Resources.batch_print + ":True", Resources.about + ":True", Resources.feedback + ":True"), s_menuAfterAutoLogin);
            // Matches the type name loosely, so any registered context menu whose key type name
            // contains BlockReference passes.
            Assert.Contains(HostServices.ContextMenus, m => m.Key.Name == "AcDbBlockReference" || m.Key.Name.Contains("BlockReference"));
        }

        /// <summary>A reload: the menu is there already, with no items known; they are registered again, so sign-in switches them.</summary>
        [Fact]
        public void Start_WithTheMenuThereAlreadyRegistersItsItems()
        {
            OnUi(() =>
            {
                Start();
                // Signs out first so that the SignIn below is a real change that has to switch the
                // registered items.
                if (SessionManager.Instance.IsLogin)
                {
                    SessionManager.Instance.Logout();
                }
                var menu = MainMenuController.Instance.ComMenu;
                // The private field is looked up on MenuControllerBase, where it is declared,
                // because reflection does not find a base class's private instance fields through
                // a derived type.
                var items = typeof(MenuControllerBase).GetField("_itemsDic", BindingFlags.NonPublic | BindingFlags.Instance);
                // Puts in a fresh empty instance of the field's own type, so the controller
                // forgets its items while the COM menu stays on the bar. Init must then register
                // the existing items again.
                items.SetValue(menu, Activator.CreateInstance(items.FieldType));
                menu.Init();
                SignIn();
                Assert.StartsWith(Resources.user_info + ":True|" + Resources.insert_frame + ":True", MenuState());
            });
        }

        [Fact]
        public void SignOut_SwapsTheMenuBack()
        {
            OnUi(() =>
            {
                Start();
                SignIn();
                Assert.StartsWith(Resources.user_info + ":True|" + Resources.insert_frame + ":True", MenuState());
                // Signs out through the command class rather than through SessionManager, so the
                // output message and the menu swap both come from the command path.
                new UserInfoCommands().Logout();
                Assert.False(SessionManager.Instance.IsLogin);
                // After sign-out the first item is login, not the auto_login_now shown at start,
                // and the frame commands are disabled again.
                Assert.StartsWith(Resources.login + ":True|" + Resources.insert_frame + ":False", MenuState());
                Assert.Contains(Resources.logout_success, Output.ToString());
            });
        }

        [Fact]
        public void UserInfo_SignOutButtonRunsSignOutCommand()
        {
            OnUi(() =>
            {
                SignIn();
                // Set up before UserInfo so that, once the form shows, its sign-out button is
                // clicked.
                WhenShown<UserInfoForm>(f => ((Button)f.Controls.Find("btnLogout", true)[0]).PerformClick());
                new UserInfoCommands().UserInfo();
                // The button does not sign out by itself: exactly one command, CMD_Logout, is
                // queued as host input.
                Assert.Equal(new[] { CommandNames.CMD_Logout }, HostServices.TakeQueuedInput());
            });
        }

        [Fact]
        public void SignInCheckedCommand_RefusesWhileSignedOut()
        {
            OnUi(() => new BatchPlotCommands().InsertFrame());
            Assert.Contains(Resources.please_login_first, Output.ToString());
            // The refusal must both write please_login_first and leave no frame-selection form
            // open.
            Assert.Empty(System.Windows.Forms.Application.OpenForms.OfType<SelectFrameForm>());
        }

        [Fact]
        public void InsertFrame_PlacesMarkedBlockThatIsSaved()
        {
            OnUi(() =>
            {
                SignIn();
                var frame = FrameNamed("A3");
                // Inserts at (100,50), rotated 90° at scale 1.
                InsertFrame(frame, 100, 50, Rotation.Rotation90, 1, out var rect);
                // A3 is 420 by 297, and a quarter turn swaps the two sides: 100+297=397 and
                // 50+420=470.
                AssertRect(100, 50, 397, 470, rect);

                string path = Doc.Name;
                // Saving and reading the file back checks that the marker survives the drawing
                // file, not just the open database.
                HostServices.SaveDocument(Doc);
                var db = HostServices.ReadDrawing(path);
                var block = HostServices.ModelSpaceEntities(db).OfType<BlockReference>().Single();
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var dict = (DBDictionary)tr.GetObject(block.ExtensionDictionary, OpenMode.ForRead);
                    // The frame is identified by the NB_FRAME Xrecord in the block's extension
                    // dictionary, whose first value is the frame's ID.
                    var marker = (Xrecord)tr.GetObject(dict.GetAt("NB_FRAME"), OpenMode.ForRead);
                    var values = marker.Data.GetEnumerator();
                    Assert.True(values.MoveNext());
                    Assert.Equal(frame.ID, (string)values.Current.Value);
                }
                // Rotation90 is stored as π/2 radians and compared to six decimal places.
                Assert.Equal(Math.PI / 2, block.Rotation, 6);
            });
        }

        /// <summary>NB_KXTMTH: the frame is picked, and in the dialog both areas are marked by window.</summary>
        [Fact]
        public void SetFrameName_MarksTitleAndNumberAreasByWindow()
        {
            OnUi(() =>
            {
                SignIn();
                var block = InsertFrame(FrameNamed("A3"), 0, 0, Rotation.Rotation0, 1, out _);
                AddText("总平面图", 300, 30);
                AddText("S-01", 380, 10);
                // Queued answers, in prompt order: the block's handle in hex picks the frame. The
                // first window, (280,20)-(370,45), takes the title and encloses the text at
                // (300,30). The second, (370,0)-(420,20), takes the number and encloses the text
                // at (380,10). The windows follow the order of the button_name and button_size
                // clicks below.
                Type(block.ObjectId.Handle.Value.ToString("X"), "280,20", "370,45", "370,0", "420,20");
                string title = null, number = null;
                WhenShown<SelectRegionForm>(f =>
                {
                    Click(f, "button_name");
                    Click(f, "button_size");
                    title = f.Controls.Find("textBox_name", true)[0].Text;
                    number = f.Controls.Find("textBox_size", true)[0].Text;
                    Click(f, "button_ok");
                });
                new BatchPlotCommands().SetFrameName();

                Assert.Equal("总平面图", title);
                Assert.Equal("S-01", number);
                var frame = FrameNamed("A3");
                // The stored title area, mapped back onto an unrotated 420 by 297 frame at the
                // origin, gives back the window that was picked.
                AssertRect(280, 20, 370, 45, frame.GetTitleRect(Rect(0, 0, 420, 297), Rotation.Rotation0));
                // Drops the cached collection, so the next lookup goes through a new instance. A
                // number area still present then was saved, not only held in memory.
                FrameCollection.Instance.KillInstance();
                Assert.NotNull(FrameNamed("A3").RelNumberRect);
            });
        }

        static void Click(Form form, string name)
        {
            ((IButtonControl)form.Controls.Find(name, true)[0]).PerformClick();
        }

        /// <summary>Marks A3's areas as the dialog saves them (fractions of the frame): title and number bottom right.</summary>
        static Frame MarkedA3()
        {
            var frame = FrameNamed("A3");
            // The areas are stored as fractions of the frame. For example, the title spans
            // 280/420≈0.667 to 370/420≈0.881 across and 20/297≈0.067 to 45/297≈0.152 up.
            frame.SetRelTitleRect(Rect(280 / 420.0, 20 / 297.0, 370 / 420.0, 45 / 297.0), Rotation.Rotation0);
            frame.SetRelNumberRect(Rect(370 / 420.0, 0, 1, 20 / 297.0), Rotation.Rotation0);
            // Saved so that later lookups and the inserted block see the marked areas.
            FrameCollection.Instance.Save();
            return frame;
        }

        [Fact]
        public void SelectingFrame_DrawsItsAreasAndDeselectingErasesThem()
        {
            OnUi(() =>
            {
                Start();
                SignIn();
                var block = InsertFrame(MarkedA3(), 0, 0, Rotation.Rotation0, 1, out _);
                // The markers of the area outlines in the definition: the title's and the number's are told apart.
                Func<BlockReference, string> marked = b =>
                {
                    using (var tr = Doc.Database.TransactionManager.StartTransaction())
                    {
                        var btr = (BlockTableRecord)tr.GetObject(b.BlockTableRecord, OpenMode.ForRead);
                        // Lists the sorted extension-dictionary keys of the polylines inside the
                        // block definition. An empty string means no area outlines are drawn.
                        return string.Join(" ", btr.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Polyline>()
                            .Where(p => !p.ExtensionDictionary.IsNull)
                            .SelectMany(p => ((DBDictionary)tr.GetObject(p.ExtensionDictionary, OpenMode.ForRead)).Cast<DBDictionaryEntry>().Select(e => e.Key)).OrderBy(k => k));
                    }
                };
                HostServices.SetImpliedSelection(new[] { block.ObjectId });
                // Selection draws both outlines into the shared definition; clearing the selection
                // removes them.
                Assert.Equal("NB_NUMBER_RECT NB_TITLE_RECT", marked(block));
                HostServices.SetImpliedSelection(new ObjectId[0]);
                Assert.Equal("", marked(block));

                // A copy shares the definition: its areas are drawn once and stay while one of the two is selected.
                var copy = AddBlock(block.BlockTableRecord, 1000, 0, 0, FrameNamed("A3").ID);
                HostServices.SetImpliedSelection(new[] { block.ObjectId, copy.ObjectId });
                Assert.Equal("NB_NUMBER_RECT NB_TITLE_RECT", marked(block));
                HostServices.SetImpliedSelection(new[] { block.ObjectId });
                Assert.Equal("NB_NUMBER_RECT NB_TITLE_RECT", marked(block));

                // A selected frame is erased: the other one's areas still go when the selection is cleared.
                var other = InsertFrame(FrameNamed("A3"), 2000, 0, Rotation.Rotation0, 1, out _);
                HostServices.SetImpliedSelection(new[] { block.ObjectId, other.ObjectId });
                using (var tr = Doc.Database.TransactionManager.StartTransaction())
                {
                    // Erases a frame while it is still selected.
                    tr.GetObject(block.ObjectId, OpenMode.ForWrite).Erase();
                    tr.Commit();
                }
                HostServices.SetImpliedSelection(new ObjectId[0]);
                // Clearing the selection still removes the other frame's outlines; the erased
                // entity does not stop the cleanup.
                Assert.Equal("", marked(other));
            });
        }

        /// <summary>The block context menu's "set name and size", after a sign-out and a new sign-in.</summary>
        [Fact]
        public void ContextMenu_SetNameAndSizeOpensRegionDialogOnTheFrame()
        {
            OnUi(() =>
            {
                Start();
                SignIn();
                var block = InsertFrame(FrameNamed("A3"), 0, 0, Rotation.Rotation0, 1, out _);
                // Single also asserts that exactly one context menu is registered.
                var menu = HostServices.ContextMenus.Single().Value;
                var item = menu.MenuItems.Single(i => i.Text == Resources.selectNameAndSize);
                HostServices.SetImpliedSelection(new[] { block.ObjectId });
                // Opening the menu with the block selected is what sets the item's enabled state
                // checked below.
                HostServices.OpenContextMenu(menu);
                Assert.True(item.Enabled);

                AddText("总平面图", 300, 30);
                // No handle is typed here, because the frame comes from the selection. Only the
                // title window is queued.
                Type("280,20", "370,45");
                WhenShown<SelectRegionForm>(f => { Click(f, "button_name"); Click(f, "button_ok"); });
                HostServices.Click(item);
                Assert.NotNull(FrameNamed("A3").RelTitleRect);
            });
        }

        [Fact]
        public void BatchPrint_ZoomsAllThenOpensPlotDialog()
        {
            OnUi(() => new BatchPlotCommands().BatchPrint());
            // BatchPrint runs nothing itself. It queues a zoom to the whole drawing, then the
            // command that opens the plot dialog.
            Assert.Equal(new[] { "Zoom", "A", CommandNames.CMD_RunPrintDialog }, HostServices.TakeQueuedInput());
        }

        /// <summary>NB_PLDYDHK as the plot dialog runs it: the frames listed with name and number, one file each.</summary>
        [Fact]
        public void PlotDialog_ListsFramesAndPlotsOneFileEach()
        {
            OnUi(() =>
            {
                SignIn();
                MarkedA3();
                InsertFrame(FrameNamed("A3"), 0, 0, Rotation.Rotation0, 1, out _);
                InsertFrame(FrameNamed("A3"), 1000, 0, Rotation.Rotation0, 1, out _);
                AddText("总平面图", 300, 30);
                AddText("S-01", 380, 10);
                AddText("立面图", 1300, 30);
                AddText("S-02", 1380, 10);

                // Names and numbers are read from the texts inside each frame's marked areas.
                // Sorting by X puts the frame at 0 first. The texts at 1300 and 1380 fall in the
                // second frame's areas, 1000 further right.
                var blocks = new DwgDatabase().ExtractFrameBlocks(FrameCollection.Instance).OrderBy(b => b.Position.X).ToList();
                Assert.Equal(new[] { "总平面图/S-01", "立面图/S-02" }, blocks.Select(b => b.Name + "/" + b.Number));

                // A fresh folder under Root, so only this run's files are counted.
                string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                var results = new List<string>();
                var printer = new DwgPrinter();
                // Runs once per frame. Result and ErrorMsg are joined, so "Success" also requires
                // an empty error message.
                printer.OnPrindEnd += (s, e) => results.Add(e.Result + e.ErrorMsg);
                printer.Print(blocks.Select(b => new PlotRequest { FrameBlock = b, OutPaths = new List<string> { Path.Combine(dir, b.Number) } }).ToList(), "输出PDF.pc3", "monochrome.ctb");
                Assert.Equal(new[] { "Success", "Success" }, results);
                // The output paths have no extension. The files found carry .pdf, one per frame,
                // named by number.
                Assert.Equal(new[] { "S-01.pdf", "S-02.pdf" }, Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            });
        }

        /// <summary>NB_PLYL: the plot dialog's preview button queues it; it previews and shows the dialog again.</summary>
        [Fact]
        public void Preview_FromPlotDialogShowsThePageThenTheDialogAgain()
        {
            OnUi(() =>
            {
                SignIn();
                InsertFrame(FrameNamed("A3"), 0, 0, Rotation.Rotation0, 1, out _);
                var commands = new BatchPlotCommands();
                // The second argument holds off the click until the grid's first row has a nonzero
                // ObjectID, that is, until the frames are loaded.
                WhenShown<PlotForm>(f => Click(f, "button_preview"), f => ((List<FrameBlock>)((DataGridView)f.Controls.Find("dataGridView_paper", true)[0]).DataSource)[0].ObjectID != 0);
                commands.RunBatchPrintDialog();
                // Preview is not run inside the dialog. It is queued as a separate host command.
                Assert.Equal(new[] { CommandNames.CMD_BatchPreview }, HostServices.TakeQueuedInput());

                bool shownAgain = false;
                WhenShown<PlotForm>(f => { shownAgain = true; f.Close(); });
                // Answers the preview's prompt, after which the plot dialog shows again and its
                // handler closes it.
                Type("Cancel");
                commands.BatchPreview();
                Assert.True(shownAgain);
                Assert.Contains("Preview", Output.ToString());
            });
        }

        [Fact]
        public void Feedback_OpensTheSurveyLink()
        {
            string bin = Path.Combine(Root, Guid.NewGuid().ToString("N")), opened = Path.Combine(bin, "opened");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Put first so that it wins over any xdg-open already on the path. The colon separator
            // makes this test Unix-only. PATH is process-wide, hence the restore in finally.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                OnUi(() => new FeedbackCommands().Feedback());
                // The link is opened by a separate process, so the test waits until the file has
                // content.
                Assert.True(PumpUntil(() => File.Exists(opened) && new FileInfo(opened).Length > 0));
                Assert.StartsWith("https://", File.ReadAllText(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void About_ShowsTheAboutDialog()
        {
            bool shown = false;
            OnUi(() =>
            {
                WhenShown<AboutForm>(f => { shown = true; f.Close(); });
                new AboutCommands().About();
            });
            // Checked outside OnUi, after the form's handler has set the flag and closed the form.
            Assert.True(shown);
        }
    }
}
