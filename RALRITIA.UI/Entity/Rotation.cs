/*
 * Quarter turns numbered 0–3, which FrameBlock maps to rotated frame corners.
 */
namespace RALRITIA.UI.Entity
{
    public enum Rotation
    {
        Rotation0   = 0,
        Rotation90  = 1,
        Rotation180 = 2,
        Rotation270 = 3
    };
}
