/*
 * Process-wide singleton that holds one NBAppearance per NBTheme value and tells registered UI
 * items to restyle when the current theme changes. The constructor loads every appearance up front
 * from embedded XML. UI code registers with AddItem, unregisters with RemoveItem, and reads
 * Appearance for the current theme. Setting CurrentTheme to a new value calls ApplyTheme on each
 * registered item in registration order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace RALRITIA.UI
{
    public class NBThemeManager
    {
        #region [ 字段 ]
        /// <summary>
        /// 主题项目
        /// </summary>
        private List<INBThemeItem> _themeItems = new List<INBThemeItem>();

        /// <summary>
        /// 主题外观
        /// </summary>
        private Dictionary<NBTheme, NBAppearance> _appearances = new Dictionary<NBTheme, NBAppearance>();

        #endregion

        #region [ 单例 ]
        /// <summary>
        /// 当前主题
        /// </summary>
        private NBTheme _theme;

        /// <summary>
        /// 当前实例
        /// </summary>
        private static NBThemeManager _instance;

        /// <summary>
        /// 当前主题
        /// </summary>
        public NBTheme CurrentTheme
        {
            get
            {
                return _theme;
            }
            set
            {
                // The initial theme is the enum's default value, so assigning that same value
                // applies nothing; items only restyle on a real change.
                if (_theme == value)
                {
                    return;
                }

                _theme = value;
                SetTheme();
            }
        }

        /// <summary>
        /// 当前外观
        /// </summary>
        public NBAppearance Appearance
        {
            get
            {
                // The constructor gives every defined enum value an entry, so this lookup fails
                // only for a value outside the enum's members.
                return _appearances[CurrentTheme];
            }
        }

        /// <summary>
        /// 当前实例
        /// </summary>
        public static NBThemeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NBThemeManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// 对象初始化
        /// </summary>
        private NBThemeManager()
        {
            // A theme whose resource is missing or invalid gets an empty appearance with empty
            // lookup maps, so one bad theme file never stops construction.
            foreach (NBTheme t in Enum.GetValues(typeof(NBTheme)))
            {
                try
                {
                    _appearances[t] = LoadAppearance(t);
                }
                catch (Exception)
                {
                    _appearances[t] = new NBAppearance();
                }
            }
        }
        #endregion

        #region [ 功能 ]
        private NBAppearance LoadAppearance(NBTheme theme)
        {
            XmlSerializer s = new XmlSerializer(typeof(NBAppearance));
            // The resource name is the namespace, then Theme, then the enum value's name, as
            // RALRITIA.UI.Theme.<name>.xml. A missing one gives a null stream, deserialization
            // fails, and the constructor catches it.
            using (Stream stream = this.GetType().Assembly.GetManifestResourceStream(string.Format("{0}.Theme.{1}.xml", this.GetType().Namespace, theme)))
            {
                return s.Deserialize(stream) as NBAppearance;
            }
        }

        /// <summary>
        /// 添加主题项目
        /// </summary>
        public void AddItem(INBThemeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // 存储主题项目
            if (!_themeItems.Contains(item))
            {
                _themeItems.Add(item);
            }
        }

        /// <summary>
        /// 移除主题项目
        /// </summary>
        public void RemoveItem(INBThemeItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // 移除主题项目
            if (_themeItems.Contains(item))
            {
                _themeItems.Remove(item);
            }
        }

        /// <summary>
        /// 设定主题功能
        /// </summary>
        private void SetTheme()
        {
            // ApplyTheme must not call AddItem or RemoveItem, since changing the list during this
            // loop throws InvalidOperationException.
            foreach (INBThemeItem item in _themeItems)
            {
                item.ApplyTheme();
            }
        }
        #endregion
    }
}
