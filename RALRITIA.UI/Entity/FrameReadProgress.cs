namespace RALRITIA.UI.Entity
{
    /// <summary>
    /// 读取图框的进度回调, 在CAD线程上调用
    /// </summary>
    public delegate void FrameReadProgress(FrameReadProgressEventArgs e);
}
