/*
 * Reads the text and bounding box of certain COM-backed drawing objects, chosen by their COM class
 * name. TryGetText is the public entry point; it sets safe defaults and delegates to
 * TryGetTextInternal, which reaches the object's COM wrapper late-bound through dynamic. Line-text
 * objects yield both text and bounds, multi-line text objects yield bounds only, and any other
 * class returns false. The nested wrapper classes offer the same reads through property
 * descriptors and reflection.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using Aco = Autodesk.AutoCAD;
using Acdb = Autodesk.AutoCAD.DatabaseServices;
using Acgm = Autodesk.AutoCAD.Geometry;
using Lgr = RALRITIA.Common.Logger;

namespace DormeLix.Operation
{
    //简易版 天正接口
    public class TCHHelper
    {
        /// <summary>
        /// Returns false with empty text and both points at the origin when nothing can be read;
        /// exceptions are logged and reported here rather than thrown to the caller.
        /// </summary>
        public static bool TryGetText(Aco.DatabaseServices.DBObject dBObject, out string text, out Aco.Geometry.Point3d min, out Aco.Geometry.Point3d max)
        {
            text = string.Empty;
            min = Aco.Geometry.Point3d.Origin;
            max = Aco.Geometry.Point3d.Origin;
            try
            {
                return TryGetTextInternal(dBObject, out text, out min, out max);
            }
            catch (Exception _ex)
            {
                Lgr.Default.Error("尝试获取对象文本失败", _ex);
                new RALRITIA.UI.Analytics.ExceptionAnalyticsItem(_ex).UploadAsync();
            }
            return false;
        }
        private static bool TryGetTextInternal(Aco.DatabaseServices.DBObject dBObject, out string text, out Aco.Geometry.Point3d min, out Aco.Geometry.Point3d max)
        {
            text = string.Empty;
            min = Aco.Geometry.Point3d.Origin;
            max = Aco.Geometry.Point3d.Origin;
            try
            {
                if (dBObject == null)
                {
                    return false;
                }
                // The COM wrapper of the database object; a null wrapper means there is nothing to
                // query.
                object acadObject = dBObject.AcadObject;
                if (acadObject == null)
                {
                    return false;
                }
                // For a COM object this gives the COM class name, which decides the branch below;
                // the comparison ignores case.
                var className = TypeDescriptor.GetClassName(acadObject);

                if (className.Equals("IComLineText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic comText = acadObject;
                    // Invisible text is skipped and reported as false.
                    if (!comText.Visible)
                    {
                        return false;
                    }
                    object outMin = null;
                    object outMax = null;
                    comText.GetBoundingBox(out outMin, out outMax);
                    // The bounds come back as boxed arrays of three doubles; if either is not a
                    // double array, indexing it throws and the catch below turns that into false.
                    double[] minCoords = outMin as double[];
                    double[] maxCoords = outMax as double[];

                    min = new Autodesk.AutoCAD.Geometry.Point3d(minCoords[0], minCoords[1], minCoords[2]);
                    max = new Autodesk.AutoCAD.Geometry.Point3d(maxCoords[0], maxCoords[1], maxCoords[2]);

                    text = comText.Text;
                    return true;
                }
                else if (className.Equals("IComMutiText", StringComparison.OrdinalIgnoreCase))
                {
                    // Multi-line text is only logged as not yet supported; the branch still
                    // returns true with the bounds but leaves text empty.
                    Lgr.Default.Info("暂不支持天正多行文本");

                    dynamic comText = acadObject;
                    if (!comText.Visible)
                    {
                        return false;
                    }
                    object outMin = null;
                    object outMax = null;
                    comText.GetBoundingBox(out outMin, out outMax);
                    double[] minCoords = outMin as double[];
                    double[] maxCoords = outMax as double[];

                    min = new Autodesk.AutoCAD.Geometry.Point3d(minCoords[0], minCoords[1], minCoords[2]);
                    max = new Autodesk.AutoCAD.Geometry.Point3d(maxCoords[0], maxCoords[1], maxCoords[2]);
                    return true;
                }
            }
            catch (Exception _ex)
            {
                Lgr.Default.Error("尝试获取对象文本失败", _ex);
                new RALRITIA.UI.Analytics.ExceptionAnalyticsItem(_ex).UploadAsync();
            }
            // Reached for any unmatched class name and after a caught exception.
            return false;
        }

        /// <summary>
        /// Wraps a COM object and reads its properties by name through descriptors fetched once in
        /// the constructor.
        /// </summary>
        public abstract class TchComTextBase
        {
            private object _acadObject;
            private PropertyDescriptorCollection _properties;
            public bool Visible
            {
                get { return GetValue<bool>(nameof(Visible)); }
            }
            public TchComTextBase(object acadObject)
            {
                this._acadObject = acadObject;
                this._properties = TypeDescriptor.GetProperties(_acadObject);
            }
            public void GetBoundingBox(out object minPoint, out object maxPoint)
            {
                var para = new object[2];
                // Marking both arguments as by-reference lets the COM call write the two corner
                // points back into para, where they are read after the call.
                var modifiers = new ParameterModifier[] { new ParameterModifier(2) };
                modifiers[0][0] = true;
                modifiers[0][1] = true;
                _acadObject.GetType().InvokeMember("GetBoundingBox", BindingFlags.InvokeMethod, null, _acadObject, para, modifiers, null, null);
                minPoint = para[0];
                maxPoint = para[1];
            }
            protected TValue GetValue<TValue>(string propertyName)
            {
                // If no property has this name, the descriptor lookup yields null and the call
                // throws; a value of another type makes the cast throw.
                return (TValue)this._properties[propertyName].GetValue(this._acadObject);
            }
        }

        public class ComLineText : TchComTextBase
        {
            public string Text
            {
                get { return GetValue<string>(nameof(Text)); }
            }
            public ComLineText(object acadObject)
                : base(acadObject)
            {
            }
        }
        /// <summary>
        /// Adds no members, so only Visible and the bounding box are available for multi-line text.
        /// </summary>
        public class ComMutiText : TchComTextBase
        {
            public ComMutiText(object acadObject)
                : base(acadObject)
            {
            }
        }
    }
}
