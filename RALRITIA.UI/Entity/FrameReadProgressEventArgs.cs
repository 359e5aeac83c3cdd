using System;

namespace RALRITIA.UI.Entity
{
    /// <summary>
    /// Progress of a frame scan: objects examined so far out of the total, and frames found.
    /// </summary>
    public class FrameReadProgressEventArgs : EventArgs
    {
        public FrameReadProgressEventArgs(int totalCount, int currentCount, int readCount)
        {
            TotalCount = totalCount;
            CurrentCount = currentCount;
            ReadCount = readCount;
        }

        // 总数
        public int TotalCount { get; private set; }

        // 已处理的数量
        public int CurrentCount { get; private set; }

        // 找到的图框数量
        public int ReadCount { get; private set; }
    }
}
