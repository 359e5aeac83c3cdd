/*
 * One context menu item's icon setting from the theme XML. The Id and resource path are
 * serialized, while the Icon is loaded lazily from the path and cached. Changing the path disposes
 * the cached icon so the next read reloads it.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;

namespace RALRITIA.UI
{
    /// <summary>
    /// 命令菜单项目外观
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "ContextMenuItem")]
    public class NBContextMenuItemAppearance
    {
        /// <summary>
        /// 命令菜单按钮ID
        /// </summary>
        [XmlAttribute("Id")]
        public NBContextMenuItemId Id { get; set; }

        /// <summary>
        /// 图标路径
        /// </summary>
        private string _iconPath;

        /// <summary>
        /// 图标
        /// </summary>
        private Icon _icon;

        /// <summary>
        /// 图标路径
        /// </summary>
        [XmlAttribute("Icon")]
        public string IconPath
        {
            get
            {
                return _iconPath;
            }
            set
            {
                // Assigning the same path keeps the cached icon instead of disposing it.
                if (_iconPath == value)
                {
                    return;
                }

                _iconPath = value;
                if (_icon != null)
                {
                    _icon.Dispose();
                    _icon = null;
                }
            }
        }

        /// <summary>
        /// 图标
        /// </summary>
        [XmlIgnore]
        public Icon Icon
        {
            get
            {
                if (_icon == null)
                {
                    try
                    {
                        // A missing or unreadable resource falls back to the shared logo icon,
                        // which is cached like a loaded one, so a bad path does not make this
                        // getter throw.
                        _icon = NBAppearance.GetIconFromManifestResource(IconPath);
                    }
                    catch
                    {
                        _icon = Properties.Resources.logo;
                    }
                }

                return _icon;
            }
        }
    }
}
