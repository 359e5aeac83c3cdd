using System;

using RALRITIA.Async;
using RALRITIA.Common;
using RALRITIA.Connection;
using RALRITIA.Connection.SoftwareCenter;

namespace RALRITIA.UI.Analytics
{
    /// <summary>
    /// 使用统计事件, 如 ("菜单点击", "点击", "分享"); UploadAsync 在后台线程上传, 不抛出异常
    /// </summary>
    public class EventAnalyticsItem
    {
        public EventAnalyticsItem(string category, string action, string label, int value = 0)
        {
            Category = category;
            Action = action;
            Label = label;
            Value = value;
        }

        public string Category { get; private set; }
        public string Action { get; private set; }
        public string Label { get; private set; }
        public int Value { get; private set; }

        public void UploadAsync()
        {
            Upload("DormeLix_Event", this);
        }

        /// <summary>
        /// Sends one statistics message on a worker thread; any failure is only logged, since the
        /// callers upload from catch and finally blocks.
        /// </summary>
        internal static void Upload(string name, object data)
        {
            try
            {
                AsyncManager.Instance.BeginInvoke(c =>
                {
                    try
                    {
                        AppCenter.Instance.Session.UploadFrameData(new UploadFrameDataRequest()
                        {
                            message = new UploadFrameDataMessage() { Name = name, Data = data }.SerializeObject()
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Default.Error("上传统计失败", ex);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Default.Error("上传统计失败", ex);
            }
        }
    }
}
