using System.Collections.Generic;

using RALRITIA.UI.Entity;

namespace RALRITIA.UI.Interface
{
    /// <summary>
    /// 智能识图: finds the drawing's blocks of frame size and marks them as frames.
    /// </summary>
    public interface ISmartFrame
    {
        /// <summary>
        /// Returns the number of frames found per frame ID, including frames that were already
        /// marked; progress is reported through onFrameReadProgress, which may be null.
        /// </summary>
        SortedList<string, int> SmartInsertFrame(FrameReadProgress onFrameReadProgress);
    }
}
