/*
 * Variant of RectJigger in which the rectangle stretches from the fixed starting corner to the
 * cursor instead of moving with it. Sampler is inherited unchanged.
 */
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.Runtime;

using RALRITIA.Common;
using RALRITIA.UI.Window;
using RALRITIA.UI.Entity;

using DormeLix.Presenter.Geometry;


namespace DormeLix.Operation
{
    class WindowJigger : RectJigger
    {
        public WindowJigger(Point3d leftBottom, double width, double height)
            : base(leftBottom, width, height)
        {
        }

        protected override bool Update()
        {
            // Signed differences. Example: start (10,10) and cursor (4,30) give width -6 and
            // height 20, which are passed on as they are.
            _width = _mousePos.X - _initPos.X;
            _height = _mousePos.Y - _initPos.Y;

            DwgHelper.GenerateRectangle(_initPos, _width, _height, this.Entity as Polyline);

            return (true);
        }
    }
}
