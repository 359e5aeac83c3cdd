namespace DormeLixManager
{
    /// <summary>
    /// AutoCAD及插件的位数
    /// </summary>
    public enum AcadBit
    {
        x86,
        x64
    }
}
