/*
 * Captures an exception's type, message and stack trace together with the failing step and fatal
 * flag, and sends them as a DormeLix_Exception message through EventAnalyticsItem.Upload.
 */
using System;

namespace RALRITIA.UI.Analytics
{
    /// <summary>
    /// 异常统计; context 为出错的步骤 (可为空), fatal 表示该步骤失败后功能不可用
    /// </summary>
    public class ExceptionAnalyticsItem
    {
        public ExceptionAnalyticsItem(Exception ex, string context = "", bool fatal = false)
        {
            // A null exception leaves Type, Message and StackTrace null.
            Type = ex?.GetType().FullName;
            Message = ex?.Message;
            StackTrace = ex?.StackTrace;
            Context = context;
            Fatal = fatal;
        }

        public string Type { get; private set; }
        public string Message { get; private set; }
        public string StackTrace { get; private set; }
        public string Context { get; private set; }
        public bool Fatal { get; private set; }

        public void UploadAsync()
        {
            EventAnalyticsItem.Upload("DormeLix_Exception", this);
        }
    }
}
