/*
 * Extension methods that estimate the world extent of an entity or block reference and check
 * whether a block reference carries a frame marker in its extension dictionary. Each method
 * catches any exception and returns null or false instead of throwing, so callers must handle a
 * missing result. TryGetExtentByPolyline tries the frame rectangle from DwgHelper.ComputeExtent
 * first and falls back to the entity's own extents only when that returns null.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace DormeLix.Operation
{
    /// <summary>
    /// Functions about DBObject.
    /// </summary>
    internal static class DBObjectExtension
    {
        /// <summary>
        /// Try to get extent for a DBObject.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static Extents3d? TryGetExtent(this Autodesk.AutoCAD.DatabaseServices.Entity obj, Transaction tran)
        {
            try
            {
                // When Bounds has a value, the regular geometric extents are returned. Otherwise
                // only block references get a second try with the best-fit extents, and every
                // other entity yields null.
                var bounds = obj.Bounds;
                if (bounds != null)
                {
                    return obj.GeometricExtents;
                }

                if (obj is BlockReference)
                {
                    return (obj as BlockReference).GeometryExtentsBestFit();
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public static Extents3d? TryGetExtentByPolyline(this Autodesk.AutoCAD.DatabaseServices.BlockReference blockRef, Transaction tran)
        {
            try
            {
                // A frame rectangle found inside the block definition takes precedence. The
                // reference's own extents are used only when ComputeExtent returns null.
                var extent = DwgHelper.ComputeExtent(blockRef, tran);
                if (extent != null)
                {
                    return extent;
                }
                var bounds = blockRef.Bounds;
                return bounds != null ? blockRef.GeometricExtents : blockRef.GeometryExtentsBestFit();
            }
            catch
            {
                return null;
            }
        }

        public static bool IsFrameBlock(this Autodesk.AutoCAD.DatabaseServices.BlockReference blockRef, Transaction tran = null)
        {
            // With no extension dictionary there can be no marker, so the lookup is skipped.
            if (blockRef.ExtensionDictionary.IsNull)
            {
                return false;
            }

            DBDictionary dic = null;
            try
            {
                if (tran == null)
                {
                    dic = blockRef.ExtensionDictionary.GetObject(OpenMode.ForRead) as DBDictionary;
                }
                else
                {
                    dic = tran.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                }

                if (dic != null)
                {
                    // GetAt throws when the key is absent, and the catch turns that into false.
                    // Reaching the next line therefore means the marker entry exists; its value is
                    // not read.
                    dic.GetAt(CommonParameters.FRAME_MARKER);
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The dictionary is disposed on every path, including after the early true return.
                dic?.Dispose();
            }
        }
    }
}
