/*
 * Describes one frame found or placed in the drawing. It holds the frame's insertion point, width,
 * height, quarter-turn rotation, scale and CAD object ID, together with the row it shows in a
 * bound grid. The ComponentModel attributes shape that row: Browsable(false) hides the geometry,
 * DisplayName takes the Chinese column headers from the constants, and only FileName is left
 * editable. LeftBottom and RightTop turn the insertion point and rotation into the frame's
 * axis-aligned corners.
 */
using System.ComponentModel;
using DormeLix.Presenter.Geometry;

namespace RALRITIA.UI.Entity
{
    public class FrameBlock
    {
        public const string COL_INDEX = "序号";
        public const string COL_NAME = "图名";
        public const string COL_NUMBER = "图号";
        public const string COL_FRAMESIZE = "图幅";
        public const string COL_FILENAME = "输出文件名";
        public const string COL_STATUS = "打印状态";
        
        /// <summary>
        /// Geometry and ObjectID are fixed here because their setters are private, so a moved or
        /// rotated frame needs a new block.
        /// </summary>
        public FrameBlock(Point3D position, double width, double height, Rotation rotation, long id)
        {
            Position = position;
            Width = width;
            Height = height;
            Rot = rotation;
            ObjectID = id;
        }

        [Browsable(false)]
        public Frame Frame { get; set; }

        [ReadOnly(true), DisplayName(COL_INDEX)]
        public int Index { get; set; }

        [ReadOnly(true), DisplayName(COL_NAME)]
        public string Name { get; set; }

        [ReadOnly(true), DisplayName(COL_NUMBER)]
        public string Number { get; set; }

        /// <summary>
        /// Reads Frame.Name, so Frame must be assigned before this column is shown or read.
        /// </summary>
        [ReadOnly(true), DisplayName(COL_FRAMESIZE)]
        public string SizeName
        {
            get
            {
                return Frame.Name;
            }
        }

        [ReadOnly(false), DisplayName(COL_FILENAME)]
        public string FileName { get; set; }

        [ReadOnly(true), DisplayName(COL_STATUS)]
        public string PlotStatus { get; set; }

        // 图框插入点, 左下
        [Browsable(false)]
        public Point3D Position { get; private set; }

        // 图框宽度
        [Browsable(false)]
        public double Width { get; private set; }

        // 图框高度
        [Browsable(false)]
        public double Height { get; private set; }

        // 图框旋转角度
        [Browsable(false)]
        public Rotation Rot { get; private set; }

        // 块引用CAD块ID
        [Browsable(false)]
        public long ObjectID { get; private set; }

        // 图框比例
        [Browsable(false)]
        public double Scale { get; set; } = 1;

        // 图框在世界坐标中的范围
        [Browsable(false)]
        public Rectangle Bounds { get; set; }

        // 图框项目区域中的文字
        [Browsable(false)]
        public string Item { get; set; }

        // 图框旋转角度是否经过调整
        [Browsable(false)]
        public bool IsAdjustRotation { get; set; }

        /// <summary>
        /// Returns the lower-left corner of the rotated frame's bounds. At Rotation90 the width
        /// runs along +Y and the height along −X from the insertion point: Position (100, 50),
        /// Width 420 and Height 297 give (−197, 50). Rotation180 subtracts both sides, and any
        /// value outside the four cases throws.
        /// </summary>
        public Point3D LeftBottom()
        {
            switch (Rot)
            {
                case Rotation.Rotation0:
                    return Position;
                case Rotation.Rotation90:
                    return new Point3D(Position.X - Height, Position.Y, Position.Z);
                case Rotation.Rotation180:
                    return new Point3D(Position.X - Width, Position.Y - Height, Position.Z);
                case Rotation.Rotation270:
                    return new Point3D(Position.X, Position.Y - Width, Position.Z);
                default:
                    throw new System.ArgumentOutOfRangeException("Invalid rotation");
            }
        }

        /// <summary>
        /// Counterpart of LeftBottom that gives the upper-right corner. With the same Rotation90
        /// example it returns (100, 470), and at Rotation180 the insertion point itself is the
        /// top-right corner.
        /// </summary>
        public Point3D RightTop()
        {
            switch (Rot)
            {
                case Rotation.Rotation0:
                    return new Point3D(Position.X + Width, Position.Y + Height, Position.Z);
                case Rotation.Rotation90:
                    return new Point3D(Position.X, Position.Y + Width, Position.Z);
                case Rotation.Rotation180:
                    return Position;
                case Rotation.Rotation270:
                    return new Point3D(Position.X + Height, Position.Y, Position.Z);
                default:
                    throw new System.ArgumentOutOfRangeException("Invalid rotation");
            }
        }
    }
}
