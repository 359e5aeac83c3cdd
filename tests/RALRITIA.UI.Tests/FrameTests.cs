using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DormeLix.Presenter.Geometry;
using RALRITIA.Common;
using RALRITIA.UI.Entity;
using Xunit;

namespace RALRITIA.UI.Tests
{
    public class FrameTests : TestBase
    {
        [Fact]
        public void FrameCollection_DefaultsCustomFrameAndReadBack()
        {
            FrameCollection frames = FrameCollection.Instance;
            frames.ReadFromFile();
            Assert.Equal(23, frames.Count);
            // Signed out (the plug-in without sign-in): the file is in the shared data folder.
            string path = PathHelper.GetFramePath(null);
            Assert.True(File.Exists(path));

            frames.Add(new Frame { Size = FrameSize.A1, Extent = FrameExtent.Three });
            Assert.Throws<ArgumentException>(() => frames.Add(new Frame { Size = FrameSize.A1, Extent = FrameExtent.Three }));
            List<Frame> list = frames.Cast<Frame>().ToList();
            Frame added = list.Single(f => f.ID == "1003");
            Assert.Equal("A1+3/8", added.Name);
            Assert.Equal("1002", list[list.IndexOf(added) - 1].ID);
            added.SetRelTitleRect(Rect(0.5, 0, 1, 0.25), Rotation.Rotation0);
            frames.Save();

            frames.KillInstance();
            FrameCollection again = FrameCollection.Instance;
            again.ReadFromFile();
            Assert.Equal(24, again.Count);
            Frame read = again.Cast<Frame>().Single(f => f.ID == "1003");
            Assert.Equal("A1+3/8", read.Name);
            Assert.Equal(0.25, read.RelTitleRect.RightTop.Y);
            Assert.Null(read.RelNumberRect);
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
            Rectangle frameRect = Turn(Rect(0, 0, 420, 297), (int)rotation);
            Rectangle worldArea = Turn(unrotatedArea, (int)rotation);

            var frame = new Frame { Size = FrameSize.A3 };
            frame.SetRelTitleRect(Rect(
                (worldArea.LeftBottom.X - frameRect.LeftBottom.X) / Width(frameRect), (worldArea.LeftBottom.Y - frameRect.LeftBottom.Y) / Height(frameRect),
                (worldArea.RightTop.X - frameRect.LeftBottom.X) / Width(frameRect), (worldArea.RightTop.Y - frameRect.LeftBottom.Y) / Height(frameRect)), rotation);

            AssertRect(Rect(0.6, 0.05, 0.95, 0.2), frame.RelTitleRect);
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
            Assert.Equal(new[] { 1.0, 2, 3 }, new[] { a.X, a.Y, a.Z });
            Assert.Equal(5, new Point3D(0, 0, 0).Distance(new Point3D(3, 4, 0)));

            Rectangle r = Rect(0, 0, 10, 10);
            Assert.True(r.IntersectsWith(Rect(9, 9, 20, 20)));
            Assert.False(r.IntersectsWith(Rect(10, 0, 20, 10)));
            Assert.False(r.IntersectsWith(Rect(0, 11, 10, 20)));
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
                p = new Point3D(-p.Y, p.X, 0);
                q = new Point3D(-q.Y, q.X, 0);
            }
            return Rect(Math.Min(p.X, q.X), Math.Min(p.Y, q.Y), Math.Max(p.X, q.X), Math.Max(p.Y, q.Y));
        }

        private static void AssertRect(Rectangle expected, Rectangle actual)
        {
            Assert.Equal(expected.LeftBottom.X, actual.LeftBottom.X, 6);
            Assert.Equal(expected.LeftBottom.Y, actual.LeftBottom.Y, 6);
            Assert.Equal(expected.RightTop.X, actual.RightTop.X, 6);
            Assert.Equal(expected.RightTop.Y, actual.RightTop.Y, 6);
        }
    }
}
