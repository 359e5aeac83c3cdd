/*
 * Starts the plug-in when AutoCAD loads it, in a build without login: it creates the UI invoker
 * first, reads the frame collection, then creates the ribbon menu. The frame read and the ribbon
 * step each catch and log their own failure, so one failing does not stop the other.
 */
using Autodesk.AutoCAD.Runtime;
using NB.Common;
using RALRITIA.UI.Entity;

[assembly: ExtensionApplication(typeof(DormeLix.DormeLixApplication))]

namespace DormeLix
{
    /// <summary>
    /// 插件入口：AutoCAD加载插件时调用Initialize（本版本无登录）
    /// </summary>
    public class DormeLixApplication : IExtensionApplication
    {
        public void Initialize()
        {
            // 必须最先在UI线程创建，之后工作线程上的图纸访问才能委托回UI线程
            ACadHelper.CreateUiInvoker();

            // 读取图框集合，选中图框、右键菜单和设置图名图号都要用到
            try
            {
                FrameCollection.Instance.ReadFromFile();
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("读取图框集合失败", ex);
            }

            // 菜单、右键菜单、选中图框；各部分失败时各自记录，不影响其他部分
            var menu = MainMenuController.Instance;
            try
            {
                // Ribbon是WPF，没有WPF时停在这里，其余部分照常工作
                menu.RobbinMenu.Create();
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("Robbin菜单创建失败", ex);
            }
        }

        public void Terminate()
        {
        }
    }
}
