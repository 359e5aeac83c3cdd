using System.IO;

using Newtonsoft.Json;
using RALRITIA.Common;

namespace RALRITIA.UI.Entity
{
    /// <summary>
    /// 图框属性设置单例类, 保存在 $USER_DATA_FOLDER\settings.json
    /// </summary>
    public class NBSettings
    {
        /// <summary>
        /// Double-checked lock; the first access reads settings.json from disk.
        /// </summary>
        public static NBSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (locker)
                    {
                        if (_instance == null)
                        {
                            _instance = Read();
                        }
                    }
                }

                return _instance;
            }
        }

        // 是否弹出选择打印区域的窗体
        public bool PopupSelectRegionForm { get; set; }

        // 批量打印时的图纸文件命名规则
        public string FileNameFormat { get; set; }

        /// <summary>
        /// 上一次打印保存的目录
        /// </summary>
        public string LastPlotDir { get; set; }

        /// <summary>
        /// 上一次成功打印使用的设备名
        /// </summary>
        public string LastPlotDevice { get; set; }

        /// <summary>
        /// 上一次成功打印使用的样式
        /// </summary>
        public string LastStyleSheet { get; set; }

        /// <summary>
        /// 用于设置出图比例, 如"1:50", 该数值就是50
        /// </summary>
        public int PaperScale { get; set; }

        /// <summary>
        /// 图框旋转角度
        /// </summary>
        public Rotation LastFrameRotation { get; set; }

        /// <summary>
        /// 智能识图: 按误差匹配图框 / 按图块形状调整旋转 / 找不到外框时使用图块范围
        /// </summary>
        public bool SmartFrameEnableWucha { get; set; }
        public bool SmartFrameEnableAdjustRotation { get; set; }
        public bool SmartFrameEnableBoundsAndRect { get; set; }
        
        /// <summary>
        /// Clears the cached settings, so the next Instance access reads the file again, for
        /// example after the user changes.
        /// </summary>
        public void KillInstance()
        {
            lock (locker)
            {
                _instance = null;
            }
        }

        /// <summary>
        /// Overwrites the user's settings file with every public property of this object, creating
        /// a missing folder first.
        /// </summary>
        public void Save()
        {
            string settingsPath = PathHelper.GetSettingsPath(AppHelper.AppInfo.UserInfo.User?.userId);
            Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
            using (var sw = new StreamWriter(settingsPath, append: false))
            {
                sw.WriteLine(JsonConvert.SerializeObject(this));
                sw.Flush();
            }
        }

        static NBSettings _instance = null;
        static object locker = new object();
        private static NBSettings Read()
        {
            string settingsPath = PathHelper.GetSettingsPath(AppHelper.AppInfo.UserInfo.User?.userId);
            if (File.Exists(settingsPath))
            {
                using (var sr = new StreamReader(settingsPath))
                {
                    // Properties missing from an older file keep their default values, such as
                    // PaperScale being 0. An empty file or a JSON null, as an interrupted save leaves
                    // it, reads as null and takes the first-run defaults (PaperScale from below).
                    var result = JsonConvert.DeserializeObject<NBSettings>(sr.ReadToEnd())
                        ?? new NBSettings { PopupSelectRegionForm = true, FileNameFormat = "{0}_{1}" };

                    // 处理向后兼容
                    if (result.PaperScale == 0)
                    {
                        result.PaperScale = 100;
                    }

                    return result;
                }
            }
            else
            {
                // Defaults for the first run; nothing is written to disk until Save is called.
                return new NBSettings
                {
                    PopupSelectRegionForm = true,
                    FileNameFormat = "{0}_{1}",
                    PaperScale = 100,
                    LastFrameRotation = Rotation.Rotation0
                };
            }

        }
    }
}
