namespace RALRITIA.UI.Entity
{
    /// <summary>
    /// 图框方向
    /// </summary>
    public enum DirectionMode
    {
        // 横向
        Hengxiang,
        // 竖向
        Shuxiang
    }
}
