/*
 * Two AutoCAD commands. NB_JRQQQ opens a group-join web link through the system's default handler.
 * If that fails, it prints a group number to join by hand. NB_FXCJ shows a share form without
 * blocking. Both upload caught exceptions and always report a menu-click event in their finally
 * blocks, whether or not the action worked.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using System.Diagnostics;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;
using System.Windows.Forms;
using RALRITIA.UI.Window;
using RALRITIA.UI.Analytics;
namespace DormeLix
{
    public class AboutCommands : CommandsBase
    {
        [CommandMethod("NB_JRQQQ")]
        public virtual void JiaruQQqun()
        {
            try
            {
                // A failure of Process.Start, such as a Win32Exception when no handler opens the
                // link, ends in the manual join message.
                Process.Start("https://shang.qq.com/wpa/qunwpa?idkey=YOUR_GROUP_IDKEY");
            }
            catch (System.Exception ex)
            {
                ACadHelper.WriteInfoMessage("自动唤起QQ失败，请手工加群：{0}", "100000000");
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                // Runs after a success or a failure alike, so every invocation is counted.
                new EventAnalyticsItem("菜单点击", "点击", "加入QQ群").UploadAsync();
            }
        }

        [CommandMethod("NB_FXCJ")]
        public virtual void Share()
        {
            try
            {
                // Show is modeless and returns at once, so the command ends while the form stays
                // open.
                new ShareForm().Show();
            }
            catch (AcadException ex)
            {
                // Only AutoCAD runtime exceptions are caught; any other exception propagates after
                // the finally block has uploaded the event.
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            finally
            {
                new EventAnalyticsItem("菜单点击", "点击", "分享").UploadAsync();
            }
        }
    }
}
