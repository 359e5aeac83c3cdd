namespace DormeLix.Presenter.Geometry
{
    /// <summary>
    /// 与坐标轴对齐的矩形: LeftBottom 为最小角点, RightTop 为最大角点 (由调用者规整). 名称保存在 frames.json 中.
    /// </summary>
    public class Rectangle
    {
        public Point3D LeftBottom { get; set; }
        public Point3D RightTop { get; set; }

        /// <summary>
        /// 两个矩形在 XY 平面内是否重叠; 只共用一条边不算重叠
        /// </summary>
        public bool IntersectsWith(Rectangle other)
        {
            return LeftBottom.X < other.RightTop.X && other.LeftBottom.X < RightTop.X
                && LeftBottom.Y < other.RightTop.Y && other.LeftBottom.Y < RightTop.Y;
        }
    }
}
