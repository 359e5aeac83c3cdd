namespace DormeLix.Presenter.Geometry
{
    /// <summary>
    /// 线段 (图框块中的直线, 多段线拆成线段). Start/End 的名称随图框分析数据上传.
    /// </summary>
    public class Line3D
    {
        public Point3D Start { get; set; }
        public Point3D End { get; set; }
    }
}
