/*
 * These tests check FrameCollection persistence, how title and number areas are stored relative to
 * a frame under each rotation, the point and rectangle geometry, and two forms (PlotForm and
 * SelectFrameForm). The forms are driven through private fields and protected handlers reached by
 * reflection. A fake IDatabase serves one A3 frame and blocks its frame reading on a
 * ManualResetEvent, so a test can act while reading is still pending. A fake IJigger throws when a
 * frame is dragged into place. TestBase clears the frame singleton before each test, so frame
 * counts start from the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DormeLix.Presenter.Geometry;
using RALRITIA.Common;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using RALRITIA.UI.Window;
using Xunit;

namespace RALRITIA.UI.Tests
{
    public class FrameTests : TestBase
    {
        [Fact]
        public void FrameCollection_DefaultsCustomFrameAndReadBack()
        {
            // TestBase killed the singleton, so Instance here is fresh and ReadFromFile starts
            // from the 23 default frames.
            FrameCollection frames = FrameCollection.Instance;
            frames.ReadFromFile();
            Assert.Equal(23, frames.Count);
            // Signed out (the plug-in without sign-in): the file is in the shared data folder.
            string path = PathHelper.GetFramePath(null);
            // Reading the defaults leaves a frame file behind at the signed-out path.
            Assert.True(File.Exists(path));

            frames.Add(new Frame { Size = FrameSize.A1, Extent = FrameExtent.Three });
            // A second frame with the same size and extent is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => frames.Add(new Frame { Size = FrameSize.A1, Extent = FrameExtent.Three }));
            List<Frame> list = frames.Cast<Frame>().ToList();
            // The tests expect the added frame to get ID "1003" and to sit right after frame
            // "1002" in the enumeration.
            Frame added = list.Single(f => f.ID == "1003");
            Assert.Equal("A1+3/8", added.Name);
            Assert.Equal("1002", list[list.IndexOf(added) - 1].ID);
            // The title area is the upper-right quarter-height strip: x from 0.5 to 1, y from 0 to
            // 0.25.
            added.SetRelTitleRect(Rect(0.5, 0, 1, 0.25), Rotation.Rotation0);
            frames.Save();

            // KillInstance drops the singleton, so the next Instance must reload everything from
            // the saved file.
            frames.KillInstance();
            FrameCollection again = FrameCollection.Instance;
            again.ReadFromFile();
            // 24 is the 23 defaults plus the one custom frame saved above.
            Assert.Equal(24, again.Count);
            Frame read = again.Cast<Frame>().Single(f => f.ID == "1003");
            Assert.Equal("A1+3/8", read.Name);
            Assert.Equal(0.25, read.RelTitleRect.RightTop.Y);
            // The number area was never set, so it is still null after the round trip.
            Assert.Null(read.RelNumberRect);
            // The file text shows the saved JSON shape, with each corner written as X, Y and Z.
            Assert.Contains("\"TitleRect\":{\"LeftBottom\":{\"X\":0.5,\"Y\":0.0,\"Z\":0.0}", File.ReadAllText(path));
        }

        /// <summary>
        /// A title area marked on a frame placed at each rotation is stored as the same fractions of the
        /// unrotated frame, and maps back onto the marked world area.
        /// </summary>
        [Theory]
        [InlineData(Rotation.Rotation0)]
        [InlineData(Rotation.Rotation90)]
        [InlineData(Rotation.Rotation180)]
        [InlineData(Rotation.Rotation270)]
        public void Frame_AreasRelativeToFrameForEachRotation(Rotation rotation)
        {
            // Unrotated 420 x 297 frame; its title area is the right part of the bottom strip.
            Rectangle unrotatedArea = Rect(0.6 * 420, 0.05 * 297, 0.95 * 420, 0.2 * 297);
            // The frame and the marked area are turned by the same number of quarters, taken from
            // the enum's integer value.
            Rectangle frameRect = Turn(Rect(0, 0, 420, 297), (int)rotation);
            Rectangle worldArea = Turn(unrotatedArea, (int)rotation);

            var frame = new Frame { Size = FrameSize.A3 };
            // The area is given as fractions of the turned frame's bounding box. With one quarter
            // turn the frame becomes (-297,0)-(0,420) and the area (-59.4,252)-(-14.85,399), which
            // gives fractions (0.8,0.6)-(0.95,0.95).
            frame.SetRelTitleRect(Rect(
                (worldArea.LeftBottom.X - frameRect.LeftBottom.X) / Width(frameRect), (worldArea.LeftBottom.Y - frameRect.LeftBottom.Y) / Height(frameRect),
                (worldArea.RightTop.X - frameRect.LeftBottom.X) / Width(frameRect), (worldArea.RightTop.Y - frameRect.LeftBottom.Y) / Height(frameRect)), rotation);

            // Whatever the rotation, the stored fractions must be those of the unrotated frame;
            // for the quarter-turn example SetRelTitleRect must map (0.8,0.6,0.95,0.95) back to
            // (0.6,0.05,0.95,0.2).
            AssertRect(Rect(0.6, 0.05, 0.95, 0.2), frame.RelTitleRect);
            // Going back from stored fractions to world coordinates must reproduce the marked
            // area.
            AssertRect(worldArea, frame.GetTitleRect(frameRect, rotation));
            Assert.Null(frame.GetNumberRect(frameRect, rotation));
        }

        [Fact]
        public void Geometry_PointSumDistanceAndOverlap()
        {
            var a = new Point3D(1, 2, 3);
            var b = new Point3D(10, 20, 30);
            Point3D sum = a + b;
            Assert.Equal(new[] { 11.0, 22, 33 }, new[] { sum.X, sum.Y, sum.Z });
            // The sum is a new point, and a keeps its own coordinates.
            Assert.Equal(new[] { 1.0, 2, 3 }, new[] { a.X, a.Y, a.Z });
            // A 3-4-5 right triangle gives the distance exactly 5.
            Assert.Equal(5, new Point3D(0, 0, 0).Distance(new Point3D(3, 4, 0)));

            Rectangle r = Rect(0, 0, 10, 10);
            // Rectangles overlapping at a 1 x 1 corner intersect.
            Assert.True(r.IntersectsWith(Rect(9, 9, 20, 20)));
            // Rectangles that only share the edge x = 10 do not count as intersecting.
            Assert.False(r.IntersectsWith(Rect(10, 0, 20, 10)));
            Assert.False(r.IntersectsWith(Rect(0, 11, 10, 20)));
        }

        /// <summary>
        /// The placeholder row shown while the frames are read, and frames read but not yet named
        /// and listed, take no double-click, edit or preview.
        /// </summary>
        [Fact]
        public void PlotList_ClicksWaitUntilFramesAreNamedAndListed()
        {
            var db = new Drawing();
            // With the gate closed, ExtractFrameBlocks blocks, so the form still shows its
            // placeholder row.
            db.Gate.Reset();
            PreviewArg preview = null;
            using (var form = new PlotForm(null, db, null))
            {
                form.DisplayPreview += (s, e) => preview = e;
                form.Show();
                var grid = Field<DataGridView>(form, "dataGridView_paper");
                // The double-click and the end of an edit on column 5 reach the placeholder row,
                // and they must neither throw nor open a preview.
                Raise(grid, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 10, 30, 0));
                Raise(grid, "OnCellEndEdit", new DataGridViewCellEventArgs(5, 0));

                // Read, its naming and listing still queued: where a click waiting for the reading resumes.
                db.Gate.Set();
                // SpinUntil pumps no messages, so _frameBlocks being set here means the read
                // finished off the UI thread while the naming and listing still wait in the
                // message queue.
                Assert.True(SpinWait.SpinUntil(() => Field<List<FrameBlock>>(form, "_frameBlocks") != null, 10000));
                Field<Button>(form, "button_preview").PerformClick();
                // At this point the click must be ignored, because the frames are not yet named
                // and listed.
                Assert.Null(preview);

                // Pumping messages lets the queued naming and listing run until the form marks the
                // frames loaded.
                Assert.True(PumpUntil(() => Field<bool>(form, "_framesLoaded")));
                Field<Button>(form, "button_preview").PerformClick();
                // The output file name is made from the frame's number and name, joined with an
                // underscore.
                Assert.Equal("A-01_平面图", Path.GetFileName(preview.Requests.Single().OutPaths.Single()));
            }
        }

        [Fact]
        public void SelectFrame_FailedPlacementShowsTheFormAgain()
        {
            // FailingJigger throws when the frame is dragged, so OK fails while placing the frame.
            using (var form = new SelectFrameForm(new Drawing(), new FailingJigger()))
            {
                form.Show();
                Field<ListBox>(form, "listBox_frames").SelectedIndex = 0;
                Field<Button>(form, "button_OK").PerformClick();
                // The form must be visible again after the failed placement.
                Assert.True(form.Visible);
            }
        }

        private static void Raise(Control control, string method, EventArgs e)
        {
            // The handler is looked up by the exact runtime type of e, so a MouseEventArgs picks
            // the OnMouseDoubleClick(MouseEventArgs) overload.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        /// <summary>A drawing with one A3 frame, 平面图 / A-01; reading its frames waits for Gate.</summary>
        private class Drawing : IDatabase
        {
            /// <summary>
            /// The gate starts open, so frame reading blocks only in tests that reset it.
            /// </summary>
            public readonly ManualResetEvent Gate = new ManualResetEvent(true);
            public Point3D ScreenToWCS(System.Drawing.Point pt) { return new Point3D(); }
            public IEnumerable<TextData> SelectTexts(Point3D leftBottom, Point3D rightTop) { throw new NotSupportedException(); }
            public IEnumerable<TextData> SelectTextsInView(Point3D leftBottom, Point3D rightTop) { throw new NotSupportedException(); }
            public IEnumerable<string> GetStyleSheets() { return new string[0]; }
            public IEnumerable<string> GetPlotDevices() { return new string[0]; }
            public IUserInteraction CreateUserInteraction(Control control) { throw new NotSupportedException(); }
            public void FocusOnObject(long id) { }
            public string GetFrameExData(long frameObjID, string dataKey) { return null; }
            public void SetFrameExData(long frameObjID, string dataKey, string dataVal) { }

            public IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection)
            {
                // This blocks the thread that reads frames until a test sets Gate.
                Gate.WaitOne();
                // There is one unrotated 420 x 297 block at the origin, carrying the A3 frame,
                // name and number that the preview test expects.
                return new[] { new FrameBlock(new Point3D(), 420, 297, Rotation.Rotation0, 7) { Name = "平面图", Number = "A-01", Frame = new Frame { Size = FrameSize.A3 } } };
            }
        }

        private class FailingJigger : IJigger
        {
            public bool SelectWindow(out Rectangle rect) { throw new NotSupportedException(); }

            public JiggerStatus DragRectangle(Point3D startPt, double width, double height, Rotation rotation, double scale, Frame frame, out Rectangle rect)
            {
                throw new InvalidOperationException("拖动失败");
            }
        }

        private static Rectangle Rect(double x1, double y1, double x2, double y2)
        {
            return new Rectangle { LeftBottom = new Point3D(x1, y1, 0), RightTop = new Point3D(x2, y2, 0) };
        }

        private static double Width(Rectangle r) { return r.RightTop.X - r.LeftBottom.X; }

        private static double Height(Rectangle r) { return r.RightTop.Y - r.LeftBottom.Y; }

        // Quarter turns counterclockwise about the origin, as a block reference is rotated.
        private static Rectangle Turn(Rectangle r, int quarters)
        {
            Point3D p = r.LeftBottom, q = r.RightTop;
            for (int i = 0; i < quarters; i++)
            {
                // Mapping (x, y) to (-y, x) turns a point a quarter counterclockwise; for example
                // (420, 297) becomes (-297, 420).
                p = new Point3D(-p.Y, p.X, 0);
                q = new Point3D(-q.Y, q.X, 0);
            }
            // After a turn the corners trade roles, so min and max rebuild a proper
            // left-bottom/right-top pair: (0,0)-(420,297) becomes (-297,0)-(0,420).
            return Rect(Math.Min(p.X, q.X), Math.Min(p.Y, q.Y), Math.Max(p.X, q.X), Math.Max(p.Y, q.Y));
        }

        private static void AssertRect(Rectangle expected, Rectangle actual)
        {
            // Comparing to 6 decimals absorbs floating-point error from the fraction and rotation
            // arithmetic.
            Assert.Equal(expected.LeftBottom.X, actual.LeftBottom.X, 6);
            Assert.Equal(expected.LeftBottom.Y, actual.LeftBottom.Y, 6);
            Assert.Equal(expected.RightTop.X, actual.RightTop.X, 6);
            Assert.Equal(expected.RightTop.Y, actual.RightTop.Y, 6);
        }
    }
}
