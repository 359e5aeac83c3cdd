/*
 * Starts the plug-in when AutoCAD loads it: creates the UI invoker, records AutoCAD and system
 * details in AppHelper, builds the COM and ribbon menus, then runs SessionManager's automatic
 * login on a worker thread. If building the menus throws, the error is logged and Initialize
 * returns before any login is attempted.
 */
using Autodesk.AutoCAD.Runtime;
using NB.Common;
using RALRITIA.Async;
using RALRITIA.Connection;
using RALRITIA.UI;
using System;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

[assembly: ExtensionApplication(typeof(DormeLix.DormeLixApplication))]

namespace DormeLix
{
    /// <summary>
    /// 插件入口：AutoCAD加载插件时调用Initialize
    /// </summary>
    public class DormeLixApplication : IExtensionApplication
    {
        public void Initialize()
        {
            // 必须最先在UI线程创建，之后的登录事件才能委托回UI线程
            ACadHelper.CreateUiInvoker();

            // 会话上下文：空的AppId由AppHelper换成默认值
            NBSessionContext.AppId = string.Empty;
            // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so AcadBit reports the
            // bitness of the running AutoCAD process.
            AppHelper.AcadInfo = new AcadInfo
            {
                AcadVersion = Application.Version.ToString(),
                AcadBit = IntPtr.Size == 8 ? "x64" : "x86",
                SystemVersion = Environment.OSVersion.ToString(),
                Screens = Screen.AllScreens
            };

            MainMenuController menu;
            try
            {
                // 菜单、右键菜单、选中图框
                menu = MainMenuController.Instance;
                // 登录状态变化时切换菜单项，须在自动登录之前订阅
                menu.ComMenu.Create();
                menu.RobbinMenu.Create();
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("插件初始化失败", ex);
                return;
            }

            // 使用保存的Token自动登录，期间登录项不可用
            menu.ComMenu.DisableLogin();
            AsyncManager.Instance.BeginInvoke(c =>
            {
                try
                {
                    SessionManager.Instance.AutoLogin();
                }
                finally
                {
                    // The lambda runs on a worker thread, so EnableLogin is sent back through the
                    // UI invoker; being in finally, it re-enables login even when AutoLogin
                    // throws.
                    ACadHelper.Invoke(menu.ComMenu.EnableLogin);
                }
            });
        }

        public void Terminate()
        {
        }
    }
}
