/*
 * Describes one drawing frame: its paper size and extension, and its title and number regions held
 * as fractions of the unrotated, landscape frame. The Set methods turn a region marked on a
 * rotated frame clockwise into that unrotated form. The Get methods turn it counterclockwise by
 * the requested rotation and map it onto a placed frame rectangle in world coordinates, so a
 * region set and read with the same rotation lands where it was marked. The private region fields
 * are what Json.NET persists.
 */
using Newtonsoft.Json;
using DormeLix.Presenter.Geometry;
using System;

namespace RALRITIA.UI.Entity
{
    public class Frame
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public FrameSize Size { get; set; }
        public FrameExtent Extent { get; set; }
        /// <summary>
        /// Computed on every read from Size and Extent through FrameQuerier.GetSize, so it is never
        /// stored and is kept out of JSON.
        /// </summary>
        [JsonIgnore]
        public System.Drawing.Size Measurement { get { int width, height; FrameQuerier.GetSize(this.Size, this.Extent, out width, out height); return new System.Drawing.Size(width, height); } }

        /// <summary>
        /// These private fields are what JSON reads and writes, under the names TitleRect and
        /// NumberRect; the public Rel wrappers are ignored so each region is stored once.
        /// </summary>
        [JsonProperty("TitleRect")]
        private Rectangle _relativeTitleRect;
        [JsonProperty("NumberRect")]
        private Rectangle _relativeNumberRect;

        // Transient
        [JsonIgnore]
        public Rectangle RelTitleRect { get { return this._relativeTitleRect; } private set { this._relativeTitleRect = value; } }
        [JsonIgnore]
        public Rectangle RelNumberRect { get { return this._relativeNumberRect; } private set { this._relativeNumberRect = value; } }
        // 项目区域: 没有界面标记它, 为空表示未标记
        [JsonIgnore]
        public Rectangle RelItemRect { get; private set; }

        // 显示名称, 如 "A1+3/4"
        [JsonIgnore]
        public string DisplayName => Name;
        // 打印纸张: 本地化纸张名如 "A1+0.75" (加长按八分之一计), 标准纸张名含有图幅名, 如 "A1"
        [JsonIgnore]
        public string MediaName => Extent == FrameExtent.Zero ? Size.ToString() : $"{Size}+{((int)Extent / 8.0).ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        /// <summary>
        /// Always just the Size text, unlike MediaName, which appends Extent divided by 8 when
        /// Extent is not Zero: an Extent whose integer value is 6 gives "+0.75", formatted with the
        /// invariant culture so the separator is a dot in every locale.
        /// </summary>
        [JsonIgnore]
        public string StandardMediaName => Size.ToString();
        // 图框的宽总是长边, 都是横向
        [JsonIgnore]
        public DirectionMode DirectionMode => DirectionMode.Hengxiang;

        /// <summary>
        /// The incoming rectangle is relative to the frame as seen at the given rotation; it is
        /// turned clockwise into the unrotated frame before storing, so GetTitleRect with the same
        /// rotation puts it back in the same spot.
        /// </summary>
        public void SetRelTitleRect(Rectangle relRect, Rotation rotation)
        {
            this.RelTitleRect = this.RotateRelativeRectangle(relRect, rotation);
        }

        public void SetRelNumberRect(Rectangle relRect, Rotation rotation)
        {
            this.RelNumberRect = this.RotateRelativeRectangle(relRect, rotation);
        }

        /// <summary>
        /// Returns null when no title region is stored or no frame rectangle is given; otherwise
        /// the stored region is turned counterclockwise by the rotation and both corners are mapped
        /// into world coordinates against frameRect.
        /// </summary>
        public Rectangle GetTitleRect(Rectangle frameRect, Rotation rotation)
        {
            if (this._relativeTitleRect == null || frameRect == null)
                return null;

            return this.RelativeToWCS(this._relativeTitleRect, frameRect, rotation);
        }

        public Rectangle GetNumberRect(Rectangle frameRect, Rotation rotation)
        {
            if (this._relativeNumberRect == null || frameRect == null)
                return null;


            return this.RelativeToWCS(this._relativeNumberRect, frameRect, rotation);
        }

        public Rectangle GetItemRect(Rectangle frameRect, Rotation rotation)
        {
            if (this.RelItemRect == null || frameRect == null)
                return null;

            return this.RelativeToWCS(this.RelItemRect, frameRect, rotation);
        }

        /// <summary>
        /// Scales the stored region by the frame's long and short sides through RelativeToLocal,
        /// giving coordinates with no offset by frameRect's position instead of world coordinates.
        /// </summary>
        public Rectangle GetLocalTitleRect(Rectangle frameRect, Rotation rotation)
        {
            if (this._relativeTitleRect == null || frameRect == null)
                return null;

            return this.RelativeToLocal(this._relativeTitleRect, frameRect);
        }

        public Rectangle GetLocalNumberRect(Rectangle frameRect, Rotation rotation)
        {
            if (this._relativeNumberRect == null || frameRect == null)
                return null;


            return this.RelativeToLocal(this._relativeNumberRect, frameRect);
        }

        /// <summary>
        /// The frame list in SelectFrameForm shows its items through this, so each entry shows
        /// Name.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// 由相对位置到局部坐标
        /// </summary>
        private Rectangle RelativeToLocal(Rectangle relRect, Rectangle frameRect)
        {
            var width = Math.Abs(frameRect.LeftBottom.X - frameRect.RightTop.X);
            var height = Math.Abs(frameRect.LeftBottom.Y - frameRect.RightTop.Y);
            // The longer side always acts as the width, matching the landscape-only DirectionMode:
            // a frame rectangle 600 wide and 800 tall gives sWidth 800 and sHeight 600, so
            // relative (0.5, 0.25) becomes (400, 150).
            var sWidth = Math.Max(width, height);
            var sHeight = Math.Min(width, height);
            var sLb = new Point3D
            {
                X = relRect.LeftBottom.X * sWidth,
                Y = relRect.LeftBottom.Y * sHeight,
                Z = 0
            };
            var sRt = new Point3D
            {
                X = relRect.RightTop.X * sWidth,
                Y = relRect.RightTop.Y * sHeight,
                Z = 0
            };
            return new Rectangle
            {
                LeftBottom = sLb,
                RightTop = sRt
            };
        }

        private Rectangle RelativeToWCS(Rectangle relRect, Rectangle frameRect, Rotation rotation)
        {
            Point3D lb = this.CounterClockRotation(relRect.LeftBottom, rotation);
            Point3D rt = this.CounterClockRotation(relRect.RightTop, rotation);
            // Rotating can swap which corner is lower-left, so the corners are rebuilt from
            // component minima and maxima.
            Point3D trueLb = new Point3D(Math.Min(lb.X, rt.X), Math.Min(lb.Y, rt.Y), 0);
            Point3D trueRt = new Point3D(Math.Max(lb.X, rt.X), Math.Max(lb.Y, rt.Y), 0);
            return new Rectangle
            {
                LeftBottom = GeometryExtension.RelativeToWCS(trueLb, frameRect),
                RightTop = GeometryExtension.RelativeToWCS(trueRt, frameRect)
            };
        }

        private Rectangle RotateRelativeRectangle(Rectangle relRect, Rotation rotation)
        {
            Point3D lb = this.ClockwiseRotation(relRect.LeftBottom, rotation);
            Point3D rt = this.ClockwiseRotation(relRect.RightTop, rotation);
            // Example with Rotation90: LeftBottom (0.1, 0.2) and RightTop (0.3, 0.4) turn into
            // (0.2, 0.9) and (0.4, 0.7), which min and max reorder into (0.2, 0.7) and (0.4, 0.9).
            Point3D trueLb = new Point3D(Math.Min(lb.X, rt.X), Math.Min(lb.Y, rt.Y), 0);
            Point3D trueRt = new Point3D(Math.Max(lb.X, rt.X), Math.Max(lb.Y, rt.Y), 0);
            return new Rectangle
            {
                LeftBottom = trueLb,
                RightTop = trueRt
            };
        }

        /// <summary>
        /// Rotates a point inside the unit square of relative frame coordinates; a Rotation value
        /// not named in the switch leaves the point as it is.
        /// </summary>
        private Point3D CounterClockRotation(Point3D pt, Rotation rotation)
        {
            double x = pt.X;
            double y = pt.Y;

            switch (rotation)
            {
                case Rotation.Rotation0:
                    x = pt.X;
                    y = pt.Y;
                    break;
                case Rotation.Rotation270:
                    x = pt.Y;
                    y = 1 - pt.X;
                    break;
                case Rotation.Rotation180:
                    x = 1 - pt.X;
                    y = 1 - pt.Y;
                    break;
                case Rotation.Rotation90:
                    x = 1 - pt.Y;
                    y = pt.X;
                    break;
            }
            return new Point3D(x, y, pt.Z);

        }

        /// <summary>
        /// Each case undoes the matching case in CounterClockRotation: Rotation90 sends (0.1, 0.2)
        /// to (0.2, 0.9), and CounterClockRotation with Rotation90 sends (0.2, 0.9) back to (0.1,
        /// 0.2).
        /// </summary>
        private Point3D ClockwiseRotation(Point3D pt, Rotation rotation)
        {
            double x = pt.X;
            double y = pt.Y;

            switch (rotation)
            {
                case Rotation.Rotation0:
                    x = pt.X;
                    y = pt.Y;
                    break;
                case Rotation.Rotation90:
                    x = pt.Y;
                    y = 1 - pt.X;
                    break;
                case Rotation.Rotation180:
                    x = 1 - pt.X;
                    y = 1 - pt.Y;
                    break;
                case Rotation.Rotation270:
                    x = 1 - pt.Y;
                    y = pt.X;
                    break;
            }
            return new Point3D(x, y, pt.Z);
        }
    }
}
