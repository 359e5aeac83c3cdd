// Stand-in for the vendor's feedback upload client (RALRITIA.Connection.LogUploader and
// RALRITIA.Common.LoggingV2.UploadLogParameter): the feedback and its log file are handed to the local
// service folder (see LocalService).
using System;
using System.IO;
using RALRITIA.Common;
using RALRITIA.Common.LoggingV2;

namespace RALRITIA.Common.LoggingV2
{
    public class UploadLogParameter
    {
        public enum LogType
        {
            Feedback
        }
    }
}

namespace RALRITIA.Connection
{
    public static class LogUploader
    {
        private static string s_userId;
        private static string s_userName;

        /// <summary>Names the uploader.</summary>
        public static void Init(string userId, string userName)
        {
            s_userId = userId;
            s_userName = userName;
        }

        /// <summary>
        /// With sendText, records the text as new feedback, reports the outcome through onEnd (null =
        /// sent) and returns the feedback's id. Without it, sends the log file for the feedback fileId.
        /// </summary>
        public static string UploadLogFile(string fileId, UploadLogParameter.LogType type, string content, bool sendText, Action<Exception> onEnd)
        {
            string id = string.IsNullOrEmpty(fileId) ? Guid.NewGuid().ToString("N") : fileId;
            try
            {
                if (sendText)
                {
                    LocalService.Append(type.ToString(), new { id, userId = s_userId, userName = s_userName, content });
                }
                else
                {
                    string folder = Path.Combine(LocalService.Folder, "feedback");
                    Directory.CreateDirectory(folder);
                    string target = Path.Combine(folder, id + ".log");
                    if (File.Exists(Logger.Default.FileName))
                    {
                        File.Copy(Logger.Default.FileName, target, true);
                    }
                    LocalService.Append(type + "Log", new { id, userId = s_userId, file = File.Exists(target) ? target : null });
                }
            }
            catch (Exception ex)
            {
                if (onEnd == null)
                {
                    throw;
                }

                onEnd(ex);
                return null;
            }

            if (onEnd != null)
            {
                onEnd(null);
            }

            return sendText ? id : null;
        }
    }
}
