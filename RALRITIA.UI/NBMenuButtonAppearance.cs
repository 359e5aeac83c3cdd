/*
 * One menu button's theme entry: its Id plus a large and a standard image, each given in the XML
 * by an embedded resource path, a width and a height. Each image is loaded lazily from its path
 * and cached, and setting a different path disposes the cached bitmap so the next read reloads it.
 * If loading fails, a blank bitmap of the configured size is cached instead, so a wrong path shows
 * an empty slot rather than an exception.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.Serialization;

namespace RALRITIA.UI
{
    [Serializable]
    [XmlType(TypeName="MenuButton")]
    public class NBMenuButtonAppearance
    {
        /// <summary>
        /// 菜单按钮ID
        /// </summary>
        [XmlAttribute("Id")]
        public NBCommandButtonId Id { get; set; }

        /// <summary>
        /// 大图文件路径
        /// </summary>
        private string _largeImagePath;

        /// <summary>
        /// 大图
        /// </summary>
        private Bitmap _largeImage;

        /// <summary>
        /// 大图文件路径
        /// </summary>
        [XmlAttribute("LargeImage")]
        public string LargeImagePath
        {
            get
            {
                return _largeImagePath;
            }
            set
            {
                // Equal paths return early so the cached bitmap is kept, not disposed.
                if (_largeImagePath == value)
                {
                    return;
                }

                _largeImagePath = value;
                // The old bitmap is disposed here, so a caller still holding the previous
                // LargeImage reference must not use it after the path changes.
                if (_largeImage != null)
                {
                    _largeImage.Dispose();
                    _largeImage = null;
                }
            }
        }

        /// <summary>
        /// 大图
        /// </summary>
        [XmlIgnore]
        public Bitmap LargeImage
        {
            get
            {
                if (_largeImage == null)
                {
                    try
                    {
                        // Example: with LargeImageWidth 32, LargeImageHeight 24 and a bad path,
                        // the catch yields a blank 32 by 24 bitmap, which stays cached until
                        // LargeImagePath changes.
                        _largeImage = NBAppearance.GetBitmapFromManifestResource(LargeImagePath);
                    }
                    catch
                    {
                        _largeImage = new Bitmap(LargeImageSize.Width, LargeImageSize.Height);
                    }
                }

                return _largeImage;
            }
        }

        /// <summary>
        /// 大图宽度
        /// </summary>
        [XmlAttribute("LargeImageWidth")]
        public uint LargeImageWidth { get; set; }

        /// <summary>
        /// 大图高度
        /// </summary>
        [XmlAttribute("LargeImageHeight")]
        public uint LargeImageHeight { get; set; }

        /// <summary>
        /// 大图大小
        /// </summary>
        [XmlIgnore]
        public Size LargeImageSize
        {
            get
            {
                // Built from the two uint attributes on each read, so it always reflects their
                // current values.
                return new Size((int)LargeImageWidth, (int)LargeImageHeight);
            }
        }

        /// <summary>
        /// 标准图文件路径
        /// </summary>
        private string _standardImagePath;

        /// <summary>
        /// 标准图
        /// </summary>
        private Bitmap _standardImage;

        /// <summary>
        /// 标准图文件路径
        /// </summary>
        [XmlAttribute("StandardImage")]
        public string StandardImagePath
        {
            get
            {
                return _standardImagePath;
            }
            set
            {
                if (_standardImagePath == value)
                {
                    return;
                }

                _standardImagePath = value;
                // Same caching and disposal rule as LargeImagePath: the old standard bitmap is
                // released and reloaded on next read.
                if (_standardImage != null)
                {
                    _standardImage.Dispose();
                    _standardImage = null;
                }
            }
        }

        /// <summary>
        /// 标准图
        /// </summary>
        [XmlIgnore]
        public Bitmap StandardImage
        {
            get
            {
                if (_standardImage == null)
                {
                    try
                    {
                        _standardImage = NBAppearance.GetBitmapFromManifestResource(StandardImagePath);
                    }
                    catch
                    {
                        // Falls back to a blank bitmap of StandardImageSize, just as the large
                        // image does with its own size.
                        _standardImage = new Bitmap(StandardImageSize.Width, StandardImageSize.Height);
                    }
                }

                return _standardImage;
            }
        }

        /// <summary>
        /// 标准图宽度
        /// </summary>
        [XmlAttribute("StandardImageWidth")]
        public uint StandardImageWidth { get; set; }

        /// <summary>
        /// 标准图高度
        /// </summary>
        [XmlAttribute("StandardImageHeight")]
        public uint StandardImageHeight { get; set; }

        /// <summary>
        /// 标准图大小
        /// </summary>
        [XmlIgnore]
        public Size StandardImageSize
        {
            get
            {
                return new Size((int)StandardImageWidth, (int)StandardImageHeight);
            }
        }
    }
}
