/*
 * Eighths of base width added to a frame's long side, from none to double.
 */
namespace RALRITIA.UI.Entity
{
    public enum FrameExtent
    {
        Zero,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight
    };
}
