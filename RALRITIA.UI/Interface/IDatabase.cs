/*
 * Operations the UI needs from the open CAD drawing. It converts screen points to world
 * coordinates, selects texts inside a box given by two corners, lists installed plot style sheets
 * and plotters, extracts frame blocks matched against a FrameCollection, and reads or writes
 * string data stored under a key on a frame object.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using DormeLix.Presenter.Geometry;

using RALRITIA.UI.Entity;

namespace RALRITIA.UI.Interface
{
    public interface IDatabase
    {
        Point3D ScreenToWCS(System.Drawing.Point pt);

        IEnumerable<TextData> SelectTexts(Point3D leftBottom, Point3D rightTop);
        IEnumerable<TextData> SelectTextsInView(Point3D leftBottom, Point3D rightTop);

        /// <summary>
        /// 获取当前已安装的线徽集文件, 保存的值为线徽文件的名称, 不包含路径和后缀
        /// </summary>
        IEnumerable<string> GetStyleSheets();

        /// <summary>
        /// 获取当前已安装的绘图仪
        /// </summary>
        IEnumerable<string> GetPlotDevices();
        
        IEnumerable<FrameBlock> ExtractFrameBlocks(FrameCollection frameCollection);

        IUserInteraction CreateUserInteraction(Control control);

        // 定位对象
        void FocusOnObject(long id);

        string GetFrameExData(long frameObjID, string dataKey);
        void SetFrameExData(long frameObjID, string dataKey, string dataVal);
    }
}
