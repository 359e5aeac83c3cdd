using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.StandIn;
using DormeLix;
using DormeLix.Operation;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Window;
using Xunit;

namespace DormeLix21x86.Tests
{
    /// <summary>Each job of the plug-in without sign-in, from its command as the host runs it.</summary>
    public class JobTests
    {
        [Fact]
        public void StartBuildsThePullDownMenuAndTheBlockContextMenu()
        {
            using (var cad = new Cad())
            {
                Cad.Run(() => new DormeLixApplication().Initialize());

                var bar = HostServices.MenuBar;
                var menu = Enumerable.Range(0, bar.Count).Select(i => bar.Item(i)).Single(m => m.Name == "云建筑");
                var macros = Enumerable.Range(0, menu.Count).Select(i => menu.Item(i).Macro).Where(m => !string.IsNullOrEmpty(m));
                // Each macro ends with a space, which ends the command name as Enter would.
                Assert.Equal(new[] { "NB_CRTF ", "NB_ZNST ", "NB_SZTMTH ", "NB_PLDY ", "NB_XZDY ", "NB_SYJC ", "NB_JRQQQ ", "NB_FXCJ " }, macros);
                Assert.Contains(HostServices.ContextMenus, c => c.Value.Title == "云建筑" && c.Value.MenuItems.Any(i => i.Text == "设置图名图号"));
                // 启动时已读入图框集合
                Assert.Equal(23, FrameCollection.Instance.Count);
            }
        }

        [Fact]
        public void InsertFrameDialogPlacesAMarkedFrameWhereTheUserPoints()
        {
            using (var cad = new Cad())
            {
                // Answers are queued before the command: a point, then an empty reply.
                cad.Type("200000,0", "");
                Cad.Run(() =>
                {
                    // The frame dialog is answered twice: first A3 is picked and placed, then the
                    // dialog is closed.
                    using (Cad.Answer()
                        .On<SelectFrameForm>(f =>
                        {
                            var list = Cad.Find<ListBox>(f, "listBox_frames");
                            list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == "A3");
                            // Index 1 of the angle list is the 90 degree turn checked below (π/2).
                            Cad.Find<ComboBox>(f, "comboBox_degree").SelectedIndex = 1;
                            Cad.Click(f, "button_OK");
                        })
                        .On<SelectRegionForm>(f => Cad.Click(f, "button_cancel"))
                        .On<SelectFrameForm>(f => f.Close()))
                        new BatchPlotCommands().InsertFrame();
                });

                var marker = cad.Markers().Single();
                // 旋转90度: 插入点是拖出的矩形的右下角
                Assert.Equal(229700, marker.Position.X, 3);
                Assert.Equal(Math.PI / 2, marker.Rotation, 6);
                Assert.Equal("nb-plugin", ((LayerTableRecord)marker.LayerId.GetObject(OpenMode.ForRead)).Name);
                var marks = (DBDictionary)marker.ExtensionDictionary.GetObject(OpenMode.ForRead);
                var id = ((Xrecord)marks.GetAt("NB_FRAME").GetObject(OpenMode.ForRead)).Data.GetEnumerator();
                Assert.True(id.MoveNext());
                Assert.Equal("3000", id.Current.Value);
            }
        }

        [Fact]
        public void SmartInsertMarksTheBlocksOfFrameSizeAndCountsThem()
        {
            using (var cad = new Cad())
            {
                SmartInsertFrameForm dialog = null;
                string[] found = null;
                Cad.Run(() =>
                {
                    new BatchPlotCommands().SmartInsertFrame();
                    // The command only queues a zoom and the dialog command. The dialog itself is
                    // run as a separate step below.
                    Assert.Equal(new[] { "ZOOM", "E", "NB_ZNSTDHK" }, HostServices.TakeQueuedInput());
                    using (Cad.Answer().On<SmartInsertFrameForm>(f =>
                    {
                        dialog = f;
                        Cad.Click(f, "button_start");
                        found = Cad.Find<ListBox>(f, "listBox_result").Items.Cast<string>().ToArray();
                        f.Close();
                    }))
                        new BatchPlotCommands().SmartInsertFrameDialog();
                });

                // 4 frames = 1 of A1+1/4 + 3 of A3.
                Assert.Equal(4, dialog.Count);
                Assert.Equal(new[] { "A1+1/4 × 1", "A3 × 3" }, found);
                var markers = cad.Markers();
                Assert.Equal(4, markers.Count);
                // 转过90度的图块: 标记插在它的右下角, 同样转90度
                Assert.Equal(130000, markers.Last().Position.X, 3);
                Assert.Equal(Math.PI / 2, markers.Last().Rotation, 6);
                Assert.DoesNotContain(markers, m => m.GeometricExtents.MinPoint.X == 10000);
            }
        }

        [Fact]
        public void SetFrameNameReadsTheTextsInTheWindowsAndSavesTheAreas()
        {
            using (var cad = new Cad())
            {
                string name = null, number = null;
                // A null argument marks the frames without going through the dialog.
                Cad.Run(() => new SmartFrame().SmartInsertFrame(null));
                // Queued replies: the frame's handle, then the title window (32000,1500 to
                // 41000,2600) and the number window (32000,300 to 41000,1400).
                cad.Type(cad.Handle(cad.Markers().First().ObjectId), "32000,1500", "41000,2600", "32000,300", "41000,1400");
                Cad.Run(() =>
                {
                    using (Cad.Answer().On<SelectRegionForm>(f =>
                    {
                        Cad.Click(f, "button_name");
                        Cad.Click(f, "button_size");
                        name = Cad.Find<TextBox>(f, "textBox_name").Text;
                        number = Cad.Find<TextBox>(f, "textBox_size").Text;
                        Cad.Click(f, "button_ok");
                    }))
                        new BatchPlotCommands().SetFrameName();
                });

                Assert.Equal("一层平面图", name);
                Assert.Equal("JS-01", number);
                var a3 = FrameCollection.Instance.Single(f => f.Name == "A3");
                // 32000 / 42000 ≈ 0.762 of the frame's width.
                Assert.Equal(32000 / 42000.0, a3.RelTitleRect.LeftBottom.X, 3);
                Assert.Equal(300 / 29700.0, a3.RelNumberRect.LeftBottom.Y, 3);
                // The areas must reach the per-user frames file under the test's folder.
                Assert.Contains("\"TitleRect\":{", File.ReadAllText(Path.Combine(cad.Dir, "cfg", "DormeLix", "Users", "frames.json")));
            }
        }

        /// <summary>Marks the frames found in the drawing, gives A3 its title and number areas and starts the selection tracking.</summary>
        static void MarkFramesWithAreas()
        {
            new SmartFrame().SmartInsertFrame(null);
            var a3 = FrameCollection.Instance.Single(f => f.Name == "A3");
            // Title area: the right 30% of the frame, from 5% to 10% of its height. Number area:
            // the same width, from 0 to 5%.
            a3.SetRelTitleRect(new DormeLix.Presenter.Geometry.Rectangle { LeftBottom = new DormeLix.Presenter.Geometry.Point3D(0.7, 0.05, 0), RightTop = new DormeLix.Presenter.Geometry.Point3D(1, 0.1, 0) }, Rotation.Rotation0);
            a3.SetRelNumberRect(new DormeLix.Presenter.Geometry.Rectangle { LeftBottom = new DormeLix.Presenter.Geometry.Point3D(0.7, 0, 0), RightTop = new DormeLix.Presenter.Geometry.Point3D(1, 0.05, 0) }, Rotation.Rotation0);
            var m = MainMenuController.Instance;
        }

        /// <summary>The markers of the area rectangles drawn into the first frame's block, sorted.</summary>
        static string[] AreaMarks(Cad cad) => ((BlockTableRecord)cad.Markers().First().BlockTableRecord.GetObject(OpenMode.ForRead)).Cast<ObjectId>()
            .Select(id => id.GetObject(OpenMode.ForRead)).OfType<Polyline>().Where(p => !p.ExtensionDictionary.IsNull)
            .Select(p => ((DBDictionary)p.ExtensionDictionary.GetObject(OpenMode.ForRead)).Single().Key).OrderBy(k => k).ToArray();

        [Fact]
        public void SelectingAFrameDrawsItsAreasAndDeselectingErasesThem()
        {
            using (var cad = new Cad())
            {
                Cad.Run(() =>
                {
                    MarkFramesWithAreas();
                    HostServices.SetImpliedSelection(new[] { cad.Markers().First().ObjectId });
                });
                // 图名框和图号框各有自己的标记
                Assert.Equal(new[] { "NB_NUMBER_RECT", "NB_TITLE_RECT" }, AreaMarks(cad));

                Cad.Run(() => HostServices.SetImpliedSelection(new ObjectId[0]));
                Assert.Empty(AreaMarks(cad));
            }
        }

        [Fact]
        public void AFrameSelectedInAnotherDrawingKeepsItsAreasUntilDeselectedThere()
        {
            using (var cad = new Cad())
            {
                Cad.Run(() =>
                {
                    MarkFramesWithAreas();
                    HostServices.SetImpliedSelection(new[] { cad.Markers().First().ObjectId });
                    // 打开另一张图, 在那里选了又取消
                    var other = HostServices.NewDocument(Path.Combine(cad.Dir, "b.dwg"));
                    // Clearing the selection in the other drawing must not remove the first
                    // drawing's outlines.
                    HostServices.SetImpliedSelection(new ObjectId[0]);
                    HostServices.CloseDocument(other);
                    // The first drawing is made active again before its selection is cleared.
                    HostServices.SetActiveDocument(cad.Doc);
                });
                Assert.Equal(2, AreaMarks(cad).Length);

                Cad.Run(() => HostServices.SetImpliedSelection(new ObjectId[0]));
                Assert.Empty(AreaMarks(cad));
            }
        }

        [Fact]
        public void ContextMenuIsOnlyForOneSelectedFrameAndOpensTheAreaDialog()
        {
            using (var cad = new Cad())
            {
                SelectRegionForm opened = null;
                Cad.Run(() =>
                {
                    new SmartFrame().SmartInsertFrame(null);
                    var m = MainMenuController.Instance;
                    var menu = HostServices.ContextMenus.Single(c => c.Value.Title == "云建筑").Value;
                    var item = menu.MenuItems.Single();

                    // The door is not a frame, so the item is greyed out.
                    HostServices.SetImpliedSelection(new[] { cad.Door });
                    HostServices.OpenContextMenu(menu);
                    Assert.False(item.Enabled);

                    HostServices.SetImpliedSelection(new[] { cad.Markers().First().ObjectId });
                    HostServices.OpenContextMenu(menu);
                    Assert.True(item.Enabled);
                    using (Cad.Answer().On<SelectRegionForm>(f => { opened = f; f.Close(); }))
                        HostServices.Click(item);
                });
                Assert.NotNull(opened);
            }
        }

        /// <summary>Plots through the dialog: waits for the frames to load, sets the folder, presses 打印.</summary>
        static Cad.Dialogs Plot(string outDir, Action<PlotForm> afterPrint)
        {
            return Cad.Answer().On<PlotForm>(f =>
            {
                Cad.Find<TextBox>(f, "textBox_outDir").Text = outDir;
                Cad.Click(f, "button_print");
                afterPrint(f);
                f.Close();
            }, Loaded);
        }

        /// <summary>The frames are read and listed (the list starts with a "载入中" row).</summary>
        static bool Loaded(PlotForm f) =>
            (bool)typeof(PlotForm).GetField("_framesLoaded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f)
            && Cad.Find<DataGridView>(f, "dataGridView_paper").Rows.Cast<DataGridViewRow>().All(r => (string)r.Cells[2].Value != "载入中");

        [Fact]
        public void BatchPlotWritesOneFilePerFrameAndCountsThem()
        {
            using (var cad = new Cad())
            {
                var outDir = Path.Combine(cad.Dir, "plot");
                int printed = -1;
                Cad.Run(() =>
                {
                    new SmartFrame().SmartInsertFrame(null);
                    new BatchPlotCommands().BatchPrint();
                    Assert.Equal(new[] { "ZOOM", "E", "NB_PLDYDHK" }, HostServices.TakeQueuedInput());
                    using (Plot(outDir, f => printed = f.PrintedCount))
                        new BatchPlotCommands().RunBatchPrintDialog();
                });

                Assert.Equal(4, printed);
                Assert.Equal(4, Directory.GetFiles(outDir, "*.dwf").Length);
                Assert.Contains("A1+0.25", File.ReadAllText(Path.Combine(outDir, "4.dwf")));
            }
        }

        [Fact]
        public void SelectPrintPlotsOnlyTheSelectedFrames()
        {
            using (var cad = new Cad())
            {
                var outDir = Path.Combine(cad.Dir, "plot");
                int printed = -1;
                Cad.Run(() => new SmartFrame().SmartInsertFrame(null));
                var markers = cad.Markers();
                // Two handles go in one reply, separated by a space, and an empty reply ends the
                // selection.
                cad.Type(cad.Handle(markers[0].ObjectId) + " " + cad.Handle(markers[3].ObjectId), "");
                Cad.Run(() =>
                {
                    var commands = new BatchPlotCommands();
                    commands.SelectPrint();
                    Assert.Equal(new[] { "ZOOM", "E", "NB_XZDYDHK" }, HostServices.TakeQueuedInput());
                    using (Plot(outDir, f => printed = f.PrintedCount))
                        commands.RunSelectPrintDialog();
                });

                Assert.Equal(2, printed);
                Assert.Equal(2, Directory.GetFiles(outDir).Length);
            }
        }

        [Fact]
        public void SelectPrintDialogWithNothingSelectedDoesNothing()
        {
            using (var cad = new Cad())
            {
                bool opened = false;
                Cad.Run(() =>
                {
                    // The handler should never fire, because with nothing selected the dialog is
                    // not shown.
                    using (Cad.Answer().On<PlotForm>(f => { opened = true; f.Close(); }))
                        new BatchPlotCommands().RunSelectPrintDialog();
                });
                Assert.False(opened);
            }
        }

        [Fact]
        public void PreviewShowsTheSheetsAndReopensThePlotDialog()
        {
            using (var cad = new Cad())
            {
                int shown = 0;
                // This answers the preview's prompt.
                cad.Type("C");
                Cad.Run(() =>
                {
                    new SmartFrame().SmartInsertFrame(null);
                    var commands = new BatchPlotCommands();
                    using (Cad.Answer()
                        .On<PlotForm>(f => { shown++; Cad.Click(f, "button_preview"); }, Loaded))
                        commands.RunBatchPrintDialog();
                    // The preview button queues the preview command instead of previewing inside
                    // the dialog.
                    Assert.Equal(new[] { "NB_PLYL" }, HostServices.TakeQueuedInput());
                    using (Cad.Answer().On<PlotForm>(f => { shown++; f.Close(); }))
                        commands.BatchPreview();
                });

                Assert.Equal(2, shown);
                Assert.Contains("--- sheet", cad.Output.ToString());
                Assert.Contains("window: (0, 0) - (42000, 29700.5)", cad.Output.ToString());
            }
        }

        [Fact]
        public void TutorialAndGroupLinksGoToTheDesktopHandler()
        {
            using (var cad = new Cad())
            {
                // 桌面的链接处理程序: 记下交给它的链接
                var bin = Directory.CreateDirectory(Path.Combine(cad.Dir, "bin")).FullName;
                var log = Path.Combine(cad.Dir, "links.txt");
                // Appending with >> keeps both links when the handler is run twice.
                File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" >> '" + log + "'\n");
                System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
                var path = Environment.GetEnvironmentVariable("PATH");
                Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
                try
                {
                    Cad.Run(() => new FeedbackCommands().Feedback());
                    Cad.Run(() => new AboutCommands().JiaruQQqun());
                }
                finally { Environment.SetEnvironmentVariable("PATH", path); }

                // The handler runs as its own process. This polls for up to 50 × 100 ms = 5 s.
                for (int i = 0; i < 50 && !File.Exists(log); i++) System.Threading.Thread.Sleep(100);
                Assert.Contains("http://feedback.example/", File.ReadAllText(log));
                // 唤起失败时提示手工加群, 不让异常跑出命令
                Assert.True(File.ReadAllText(log).Contains("shang.qq.com") || cad.Output.ToString().Contains("请手工加群"));
            }
        }

        [Fact]
        public void ShareShowsTheShareTextWithTheLink()
        {
            using (var cad = new Cad())
            {
                string text = null;
                Cad.Run(() =>
                {
                    new AboutCommands().Share();
                    // The share form is found in OpenForms right after the call, so it was shown
                    // without blocking.
                    var form = Application.OpenForms.OfType<ShareForm>().Single();
                    text = form.ShareText;
                    form.Close();
                });
                Assert.Contains(RALRITIA.UI.Properties.Resources.share_description, text);
                Assert.Contains("https://", text);
            }
        }
    }
}
