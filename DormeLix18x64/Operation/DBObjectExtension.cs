/*
 * Extension helpers for AutoCAD entities: one reads an entity's geometric extents and returns null
 * instead of throwing when they cannot be computed. The other tests whether a block reference
 * carries the frame marker key in its extension dictionary. It opens that dictionary through the
 * given transaction, or directly when none is passed, and reports any failure, a missing key
 * included, as false.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace DormeLix.Operation
{
    static class DBObjectExtension
    {
        public static Extents3d? TryGetExtent(this Entity obj)
        {
            try
            {
                return obj.GeometricExtents;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 判断是否是frame块
        /// </summary>
        public static bool IsFrameBlock(this BlockReference blockRef, Transaction tran = null)
        {
            // A block reference without an extension dictionary is rejected before anything is
            // opened.
            if (blockRef.ExtensionDictionary.IsNull)
                return false;

            DBDictionary dictionary = null;

            try
            {
                // Without a transaction the dictionary is opened directly, as GetObject needs one;
                // it is closed by the dispose in finally.
                if (tran == null)
                {
                    dictionary = blockRef.ExtensionDictionary.Open(OpenMode.ForRead) as DBDictionary;
                }
                else
                {
                    dictionary = tran.GetObject(blockRef.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                }

                if (dictionary != null)
                {
                    // GetAt throws when the key is absent, so reaching the next line proves the
                    // marker exists; the throw lands in the catch below.
                    dictionary.GetAt(CommonParameters.FRAME_MARKER);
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
                dictionary?.Dispose();
            }
        }
    }
}
