/*
 * Extension helpers for the AutoCAD side: they turn GDI+ bitmaps into WPF BitmapSource objects,
 * read MText text and the database's current annotation scale, and map a block reference's
 * rotation to a quarter-turn value of the UI Rotation enum.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Interop;
using Autodesk.Windows;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Geometry;
using DormeLix;
using System.Windows;
using System.Windows.Media.Imaging;
using RALRITIA.UI;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DormeLix
{
    public static class Extension
    {
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap allocates a GDI handle that the garbage collector does not free;
            // DeleteObject releases it once WPF has built its own image from it.
            IntPtr bmpPt = bitmap.GetHbitmap();
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    bmpPt,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());

            // A false result from DeleteObject raises a Win32Exception, so the caller gets no
            // image in that case.
            if (!DeleteObject(bmpPt)) 
            { 
                throw new Win32Exception(); 
            }

            return bitmapSource;
        }
        public static BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap,System.Drawing.Size size)
        {
            IntPtr bmpPt = bitmap.GetHbitmap();
            BitmapSource bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    bmpPt,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromWidthAndHeight(size.Width, size.Height));

            if (!DeleteObject(bmpPt)) 
            { 
                throw new Win32Exception(); 
            }

            return bitmapSource;
        }

        public static string GetText(this MText text)
        {
            return text.Text;
        }
        public static double GetCannoscale(this Database database)
        {
            return database.Cannoscale.Scale;
        }
        public static string GetCannoscaleText(this Database database)
        {
            return database.Cannoscale.Name;
        }

        public static RALRITIA.UI.Entity.Rotation GetNBRotation(this BlockReference blockRef)
        {
            // The radians are divided by π/2 and rounded to whole quarter turns, then taken mod 4.
            // For example, 3π/2 gives 3, 2π gives 4 % 4 = 0, and 1.6 rad gives round(1.02) = 1. C#
            // % keeps the sign, so a negative angle gives a negative value.
            return (RALRITIA.UI.Entity.Rotation)((int)Math.Round(blockRef.Rotation / Math.PI * 2) % 4);
        }
    }
}
