/*
 * Sheet sizes whose values 0–4 feed frame IDs and size lookups.
 */
namespace RALRITIA.UI.Entity
{
    // 支持的图幅数量
    public enum FrameSize
    {
        A0,
        A1,
        A2,
        A3,
        A4
    };
}
