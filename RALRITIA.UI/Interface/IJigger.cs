/*
 * Interactive picking in the drawing. SelectWindow returns a chosen rectangle, and DragRectangle
 * drags a frame of given width, height, rotation and scale from a start point. The result of the
 * drag comes back as a JiggerStatus, with the rectangle as an out value.
 */
using DormeLix.Presenter.Geometry;
using RALRITIA.UI.Entity;

namespace RALRITIA.UI.Interface
{
    public enum JiggerStatus
    {
        Finish,
        Cancel,
        Error
    }

    public interface IJigger
    {
        /// <summary>
        /// 可以使用对话框选中一个窗口
        /// </summary>
        bool SelectWindow(out Rectangle rect);

        JiggerStatus DragRectangle(Point3D startPt, double width,
                                                     double height,
                                                     Rotation rotation,
                                                     double scale,
                                                     Frame frame,
                                                     out Rectangle rect);
    }
}
