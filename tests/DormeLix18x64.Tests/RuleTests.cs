using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.StandIn;
using DormeLix.Operation;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using Xunit;
using NBPoint3D = DormeLix.Presenter.Geometry.Point3D;

namespace DormeLix18x64.Tests
{
    /// <summary>The rules the jobs rest on: which block is a frame, rotated areas and plot windows, paper, file names.</summary>
    public class RuleTests : PluginTest
    {
        [Fact]
        public void FrameRecognition_OnlyBlocksMarkedWithAKnownFrame()
        {
            OnUi(() =>
            {
                SignIn();
                var turned = InsertFrame(FrameNamed("A3"), 100, 50, Rotation.Rotation90, 1, out _);
                Assert.True(Recognise(turned, out var frame, out var rect, out var rotation));
                Assert.Equal("A3", frame.Name);
                Assert.Equal(Rotation.Rotation90, rotation);
                AssertRect(100, 50, 397, 470, rect);

                // Another account's frame: marked, but with a frame this collection does not know.
                var foreign = InsertFrame(new Frame { ID = "9999", Name = "X" }, 1000, 0, Rotation.Rotation0, 1, out _);
                Assert.False(Recognise(foreign, out frame, out rect, out rotation));

                // A block of the user's own that carries other extension data.
                var own = AddBlock(ObjectId.Null, 2000, 0, 0, null);
                Mark(own, "OTHER", "OTHER");
                Assert.False(Recognise(own, out frame, out rect, out rotation));

                // A frame whose definition holds a marked area outline before its own rectangle.
                var area = Box(370, 0, 420, 20);
                var outlined = AddBlock(ObjectId.Null, 3000, 0, 0, FrameNamed("A3").ID, area, Box(0, 0, 420, 297));
                Mark(area, "NB_NUMBER_RECT", "NB_NUMBER_RECT");
                Assert.True(Recognise(outlined, out frame, out rect, out rotation));
                AssertRect(3000, 0, 3420, 297, rect);
            });
        }

        /// <summary>The analysis after a plot reads the block beside the frame in world coordinates, also when it is turned.</summary>
        [Fact]
        public void FrameAnalysis_TurnedBlockGivesWorldPositions()
        {
            OnUi(() =>
            {
                AddBlock(ObjectId.Null, 400, 10, Math.PI / 2, null, new DBText { Position = new Point3d(10, 0, 0), TextString = "图签", Height = 2.5 });
                HostServices.SaveDocument(Doc);
                var data = new FrameAnalyzer().Analyze(new FrameBlock(new NBPoint3D(0, 0, 0), 420, 297, Rotation.Rotation0, 1) { Frame = FrameNamed("A3") });
                var position = data.Texts.Single(t => t.Text == "图签").Position;
                Assert.Equal(new[] { 400.0, 20.0 }, new[] { position.X, position.Y });
            });
        }

        /// <summary>A frame inserted a quarter turn: its title and number are read from the turned areas.</summary>
        [Fact]
        public void TurnedFrame_NameAndNumberReadFromTurnedAreas()
        {
            OnUi(() =>
            {
                SignIn();
                var frame = FrameNamed("A3");
                frame.SetRelTitleRect(Rect(280 / 420.0, 20 / 297.0, 370 / 420.0, 45 / 297.0), Rotation.Rotation0);
                frame.SetRelNumberRect(Rect(370 / 420.0, 0, 1, 20 / 297.0), Rotation.Rotation0);
                InsertFrame(frame, 100, 50, Rotation.Rotation90, 1, out _);
                AddText("剖面图", 360, 350);
                AddText("S-03", 380, 440);
                AddText("说明", 200, 200);

                var block = new DwgDatabase().ExtractFrameBlocks(FrameCollection.Instance).Single();
                Assert.Equal("剖面图/S-03", block.Name + "/" + block.Number);
            });
        }

        string Plot(FrameBlock block, string device, string outPath, out List<string> results)
        {
            var printer = new DwgPrinter();
            var got = new List<string>();
            printer.OnPrindEnd += (s, e) => got.Add(e.Result + e.ErrorMsg);
            printer.Print(new List<PlotRequest> { new PlotRequest { FrameBlock = block, OutPaths = new List<string> { outPath } } }, device, "acad.ctb");
            results = got;
            string dir = Path.GetDirectoryName(outPath);
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir).SingleOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(outPath)) : null;
            return file == null ? null : File.ReadAllText(file);
        }

        string NewDir()
        {
            return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>The plot window covers the turned frame, and the sheet is turned a quarter past the frame.</summary>
        [Fact]
        public void PlotWindow_FollowsTheFrameRotation()
        {
            OnUi(() =>
            {
                string dir = NewDir();
                var turned = new FrameBlock(new NBPoint3D(397, 50, 0), 420, 297, Rotation.Rotation90, 1) { Frame = FrameNamed("A3") };
                string record = Plot(turned, "输出PDF.pc3", Path.Combine(dir, "a"), out _);
                Assert.Contains("window: (100, 50) - (397, 470)", record);
                Assert.Contains("rotation: Degrees180", record);

                var back = new FrameBlock(new NBPoint3D(100, 470, 0), 420, 297, Rotation.Rotation270, 2) { Frame = FrameNamed("A3") };
                record = Plot(back, "输出PDF.pc3", Path.Combine(dir, "b"), out _);
                Assert.Contains("window: (100, 50) - (397, 470)", record);
                Assert.Contains("rotation: Degrees000", record);
            });
        }

        /// <summary>An extended frame gets the paper of its own size, a plain one the standard paper.</summary>
        [Fact]
        public void Media_ExtendedFrameGetsItsOwnPaper()
        {
            OnUi(() =>
            {
                string dir = NewDir();
                var extended = FrameNamed("A1+1/4");
                string record = Plot(new FrameBlock(new NBPoint3D(0, 0, 0), 1052, 594, Rotation.Rotation0, 1) { Frame = extended }, "输出DWF.pc3", Path.Combine(dir, "a"), out _);
                Assert.Contains("media: UserDefinedMetric (1052.00 x 594.00毫米)", record);
                record = Plot(new FrameBlock(new NBPoint3D(0, 0, 0), 841, 594, Rotation.Rotation0, 2) { Frame = FrameNamed("A1") }, "输出DWF.pc3", Path.Combine(dir, "b"), out _);
                Assert.Contains("media: ISO_A1_(841.00_x_594.00_MM)", record);
            });
        }

        /// <summary>The device gives the file its extension; a name that cannot be a file is reported, not plotted.</summary>
        [Fact]
        public void FileNames_ExtensionFromDeviceAndInvalidNameFails()
        {
            OnUi(() =>
            {
                string dir = NewDir();
                var block = new FrameBlock(new NBPoint3D(0, 0, 0), 420, 297, Rotation.Rotation0, 1) { Frame = FrameNamed("A3") };
                Plot(block, "输出PLT.pc3", Path.Combine(dir, "S-01_总平面图"), out var results);
                Assert.Equal(new[] { "Success" }, results);
                Assert.True(File.Exists(Path.Combine(dir, "S-01_总平面图.plt")));

                Plot(block, "输出PLT.pc3", Path.Combine(dir, "no-such-folder", "S-02"), out results);
                Assert.Equal(new[] { "Fail非法的文件名" }, results);
            });
        }
    }
}
