/*
 * Extension helpers that turn GDI+ bitmaps into WPF BitmapSource images and read text and
 * annotation-scale values from AutoCAD objects. Both bitmap methods release the GDI handle they
 * create before returning.
 */
using Autodesk.AutoCAD.DatabaseServices;
using RALRITIA.UI.Entity;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace DormeLix
{
    public static class Extension
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        /// <summary>
        /// 加载系统图标
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static System.Windows.Media.Imaging.BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap creates a GDI bitmap handle that the caller owns. It is released with
            // DeleteObject once the BitmapSource has been created from it, and a failed release is
            // thrown as Win32Exception.
            IntPtr hBitmap = bitmap.GetHbitmap();
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }
            return bitmapSource;
        }
        public static System.Windows.Media.Imaging.BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap, System.Drawing.Size size)
        {
            // Same as above, but scaled at creation: a 64x64 bitmap with size 32x32 yields a 32x32
            // source.
            IntPtr hBitmap = bitmap.GetHbitmap();
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                BitmapSizeOptions.FromWidthAndHeight(size.Width, size.Height));
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }
            return bitmapSource;
        }
        public static string GetText(this MText text)
        {
            return text.Text;
        }

       
        /// <summary>
        /// Returns the numeric factor of the drawing's current annotation scale, while
        /// GetCannoscaleText returns that scale's name.
        /// </summary>
        public static double GetCannoscale(this Database database)
        {
            return database.Cannoscale.Scale;
        }
        public static string GetCannoscaleText(this Database database)
        {
            return database.Cannoscale.Name;
        }
    }
}
