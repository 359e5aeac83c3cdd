/*
 * Keeps per-machine settings that are stored as JSON in a file under PathHelper.AppDataPath.
 * Instance loads the file lazily under double-checked locking. Any failure to read or deserialize
 * is reported through ExceptionAnalyticsItem and falls back to a default object, so callers always
 * get a non-null instance. Save writes the JSON from ToString back to the same file and also
 * reports failures instead of throwing.
 */
using Newtonsoft.Json;
using NB.Common;
using RALRITIA.UI.Analytics;
using System;
using System.IO;

namespace DormeLix
{
    [Serializable]
    public class CommonParameters
    {
        public const string FRAME_MARKER = "NB_FRAME";
        public const string FRAME_SCALE_MARKER = "NB_FRAME_SCALE";
        public const string TITLE_RECT_MARKER = "NB_TITLE_RECT";
        public const string NUMBER_RECT_MARKER = "NB_NUMBER_RECT";

        public CommonParameters()
        {
        }

        private static object _thrLock = new object();
        private static string _fileName = null;
        /// <summary>
        /// The path is computed on first read and then cached; this getter takes no lock.
        /// </summary>
        public static string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(_fileName))
                {
                    _fileName = Path.Combine(PathHelper.AppDataPath, ".confile");
                }

                return _fileName;
            }
        }

        private static CommonParameters _instance = null;
        public static CommonParameters Instance
        {
            get
            {
                // The second null check inside the lock stops two threads that both saw null from
                // loading the file twice.
                if (_instance == null)
                {
                    lock (_thrLock)
                    {
                        if (_instance == null)
                        {
                            try
                            {
                                // If the file is missing, _instance stays null and the fallback
                                // below supplies defaults.
                                if (File.Exists(FileName))
                                {
                                    JsonSerializer serializer = new JsonSerializer();
                                    using (TextReader tr = new StringReader(File.ReadAllText(FileName)))
                                    {
                                        using (JsonTextReader jtr = new JsonTextReader(tr))
                                        {
                                            // If the file's content deserializes to null, for
                                            // example a literal "null", the cast yields null and
                                            // the fallback below still applies.
                                            _instance = (CommonParameters)serializer.Deserialize(jtr, typeof(CommonParameters));
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                new ExceptionAnalyticsItem(e).UploadAsync();
                            }
                        }

                        // This covers all three empty outcomes: no file, an exception, or a null
                        // deserialization result.
                        if (_instance == null)
                        {
                            _instance = new CommonParameters();
                        }
                    }
                }

                return _instance;
            }
        }


        /// <summary>
        /// 计算机识别码
        /// </summary>
        public string Mac { get; set; }

        /// <summary>
        /// 最近一次上传日志文件的时间
        /// </summary>
        public long LastUploadLogTime { get; set; }

        public void Save()
        {
            try
            {
                // The whole file is overwritten; because the exception is caught here, callers
                // cannot tell whether the write succeeded.
                File.WriteAllText(FileName, ToString());
            }
            catch (Exception e)
            {
                new ExceptionAnalyticsItem(e).UploadAsync();
            }
        }

        public override string ToString()
        {
            JsonSerializer serializer = new JsonSerializer();
            using (StringWriter sw = new StringWriter())
            {
                using (JsonTextWriter jtw = new JsonTextWriter(sw))
                {
                    // The inner using disposes the JsonTextWriter first, which flushes it into sw,
                    // so the buffer read below holds the complete JSON.
                    serializer.Serialize(jtw, this);
                }
                return sw.GetStringBuilder().ToString();
            }
        }
    }
}
