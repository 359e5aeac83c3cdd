/*
 * Theme data read from embedded XML by XmlSerializer, plus helpers that load images and icons from
 * this assembly's manifest resources. The serialized arrays are the source. Each array setter
 * rebuilds a lookup dictionary keyed by item Id, exposed through MenuButtonAppearances and
 * ContextMenuItemAppearances. If the XML has no such element, the setter is not called and the
 * initializers leave empty dictionaries. The appearance item classes call the static helpers
 * lazily and catch their failures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace RALRITIA.UI
{
    /// <summary>
    /// NB主题外观
    /// </summary>
    [Serializable]
    [XmlRoot("NBTheme")]
    public class NBAppearance
    {
        /// <summary>
        /// 菜单按钮外观列表
        /// </summary>
        private NBMenuButtonAppearance[] _menuButtonAppearanceArray;

        /// <summary>
        /// 命令菜单按钮外观列表
        /// </summary>
        private NBContextMenuItemAppearance[] _contextMenuItemAppearanceArray;

        /// <summary>
        /// 菜单按钮外观列表
        /// </summary>
        [XmlArray(ElementName = "MenuButtons")]
        [XmlArrayItem(typeof(NBMenuButtonAppearance), ElementName = "MenuButton")]
        public NBMenuButtonAppearance[] MenuButtonAppearanceArray
        {
            get
            {
                return _menuButtonAppearanceArray;
            }
            set
            {
                _menuButtonAppearanceArray = value;

                // A null array leaves an empty dictionary, so lookups by Id never meet a null map.
                if (_menuButtonAppearanceArray == null)
                {
                    MenuButtonAppearances = new Dictionary<NBCommandButtonId, NBMenuButtonAppearance>();
                    return;
                }

                // ToDictionary throws on a repeated Id. The catch then replaces the whole map with
                // an empty one, so a single duplicate drops every button entry, not just the
                // repeated one.
                try
                {
                    MenuButtonAppearances = _menuButtonAppearanceArray.ToDictionary(p => p.Id);
                }
                catch
                {
                    MenuButtonAppearances = new Dictionary<NBCommandButtonId, NBMenuButtonAppearance>();
                }
            }
        }

        /// <summary>
        /// 命令菜单外观列表
        /// </summary>
        [XmlArray(ElementName = "ContextMenuItems")]
        [XmlArrayItem(typeof(NBContextMenuItemAppearance), ElementName = "ContextMenuItem")]
        public NBContextMenuItemAppearance[] ContextMenuItemAppearanceArray
        {
            get
            {
                return _contextMenuItemAppearanceArray;
            }
            set
            {
                _contextMenuItemAppearanceArray = value;

                // Same rules as the menu buttons: a null array or any duplicate Id gives an empty
                // map.
                if (_contextMenuItemAppearanceArray == null)
                {
                    ContextMenuItemAppearances = new Dictionary<NBContextMenuItemId, NBContextMenuItemAppearance>();
                    return;
                }
                try
                {
                    ContextMenuItemAppearances = _contextMenuItemAppearanceArray.ToDictionary(p => p.Id);
                }
                catch
                {
                    ContextMenuItemAppearances = new Dictionary<NBContextMenuItemId, NBContextMenuItemAppearance>();
                }
            }
        }

        /// <summary>
        /// 获取内嵌资源
        /// </summary>
        internal static Stream GetManifestResource(string path)
        {
            return GetManifestResource(Assembly.GetAssembly(typeof(NBAppearance)), path);
        }

        /// <summary>
        /// 获取内嵌资源
        /// </summary>
        internal static Stream GetManifestResource(Assembly assembly, string path)
        {
            // A name not found makes GetManifestResourceStream return null, and the image and icon
            // loaders that receive it then fail.
            Type type = typeof(NBAppearance);
            // Backslashes become dots and the namespace is prefixed unless present, e.g.
            // "Images\\a.png" becomes "RALRITIA.UI.Images.a.png".
            string pathTemp = path.Replace('\\', '.');
            // A path already starting with the namespace is used as is, so both full and relative
            // resource names are accepted.
            if (!pathTemp.StartsWith(type.Namespace))
            {
                pathTemp = string.Format("{0}.{1}", type.Namespace, pathTemp);
            }

            return assembly.GetManifestResourceStream(pathTemp);
        }

        internal static Bitmap GetBitmap(Stream stream)
        {
            return (Bitmap)Image.FromStream(stream);
        }

        internal static Bitmap GetBitmapFromManifestResource(string path)
        {
            return GetBitmapFromManifestResource(Assembly.GetAssembly(typeof(NBAppearance)), path);
        }

        internal static Bitmap GetBitmapFromManifestResource(Assembly assembly, string path)
        {
            // The resource stream is not closed here, since GDI+ needs it open for the bitmap's
            // lifetime.
            return (Bitmap)Image.FromStream(GetManifestResource(assembly, path));
        }

        internal static Bitmap GetBitmapFromFile(string fileName)
        {
            // The file stays locked until the returned bitmap is disposed.
            return (Bitmap)Image.FromFile(fileName);
        }

        internal static Icon GetIconFromManifestResource(string path)
        {
            return GetIconFromManifestResource(Assembly.GetAssembly(typeof(NBAppearance)), path);
        }

        internal static Icon GetIconFromManifestResource(Assembly assembly, string path)
        {
            return new Icon(GetManifestResource(assembly, path));
        }

        #region [ 属性 ]
        /// <summary>
        /// 菜单按钮外观
        /// </summary>
        [XmlIgnore]
        public Dictionary<NBCommandButtonId, NBMenuButtonAppearance> MenuButtonAppearances { get; private set; } = new Dictionary<NBCommandButtonId, NBMenuButtonAppearance>();

        /// <summary>
        /// 命令菜单外观
        /// </summary>
        [XmlIgnore]
        public Dictionary<NBContextMenuItemId, NBContextMenuItemAppearance> ContextMenuItemAppearances { get; private set; } = new Dictionary<NBContextMenuItemId, NBContextMenuItemAppearance>();
        #endregion
    }
}
