/*
 * Holds per-machine settings, Mac and LastUploadLogTime, as a lazily loaded singleton stored as
 * JSON in a file under NB.Common.PathHelper.AppDataPath. The first read of Instance tries to
 * deserialize that file. It falls back to a fresh object when the file is missing or cannot be
 * read, and later reads return the same object. Save writes the current values back through
 * ToString, so changes made through Instance persist only after Save is called.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace DormeLix
{
    [Serializable]
    public class CommonParameters
    {
        public const string FRAME_MARKER = "NB_FRAME";
        public const string TITLE_RECT_MARKER = "NB_TITLE_RECT";
        public const string NUMBER_RECT_MARKER = "NB_NUMBER_RECT";

        public static string FileName
        {
            get
            {
                // The path is built on first access and cached, so AppDataPath is read only once.
                if (String.IsNullOrEmpty(_fileName)) _fileName = Path.Combine(NB.Common.PathHelper.AppDataPath, ".confile");
                return _fileName;
            }
        }

        private static object _thrLock = new object();
        private static string _fileName = null;
        private static CommonParameters _instance = null;
        public static CommonParameters Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Double-checked locking: the outer check skips the lock once an instance
                    // exists, and the inner check stops two threads that both saw null from
                    // loading twice.
                    lock (_thrLock)
                    {
                        if (_instance == null)
                        {
                            // Any I/O or JSON error falls into the empty catch, which leaves
                            // _instance null for the fallback below.
                            try
                            {
                                if (File.Exists(FileName))
                                {
                                    JsonSerializer js = new JsonSerializer();
                                    using (TextReader stringReader = new StringReader(File.ReadAllText(FileName)))
                                    {
                                        using (JsonTextReader textReader = new JsonTextReader(stringReader))
                                        {
                                            _instance =
                                                (CommonParameters)js.Deserialize(textReader, typeof(CommonParameters));
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                        // Also covers a file that deserializes to null, such as one containing
                        // only the JSON literal null.
                        if (_instance == null)
                        {
                            _instance = new CommonParameters();
                        }
                    }
                }
                return _instance;
            }
        }

        public string Mac{get;set;}

        public long LastUploadLogTime{get;set;}

        public CommonParameters() {
        }

        public void Save()
        {
            try
            {
                // Write failures are swallowed, so the caller cannot tell whether the settings
                // were stored.
                File.WriteAllText(FileName, this.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Serializes with default Newtonsoft settings, so both public properties are written. Save
        /// stores this same text, and Instance reads it back.
        /// </summary>
        public override string ToString()
        {
            JsonSerializer js = new JsonSerializer();
            using (StringWriter textWriter = new StringWriter())
            {
                using (JsonTextWriter jsonWriter = new JsonTextWriter(textWriter))
                {
                    js.Serialize(jsonWriter, this);
                }
                return textWriter.GetStringBuilder().ToString();
            }
        }
    }
}
