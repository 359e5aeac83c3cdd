namespace DormeLix.Presenter.Geometry
{
    /// <summary>
    /// 二维点
    /// </summary>
    public class Point2D
    {
    }
}
