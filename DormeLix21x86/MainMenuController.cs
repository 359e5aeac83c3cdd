/*
 * A lazily created singleton whose constructor sets up the plugin's UI in a fixed order: the COM
 * menu, the ribbon menu, the context menu and the selection operation. Each step has its own
 * try/catch, so a failure is logged and reported as an analytics item while the remaining steps
 * still run.
 */
using NB.Common;
using RALRITIA.UI;
using RALRITIA.UI.Analytics;
using DormeLix.MainMenu;
using DormeLix.Operation;
using System;

namespace DormeLix
{
    public class MainMenuController
    {
        static MainMenuController _instance;

        public ComMenuController ComMenu { get; private set; } = new ComMenuController();
        public RobbinMenuController RobbinMenu { get; private set; } = new RobbinMenuController();

        private MainMenuController()
        {
            try
            {
                ComMenu.Init();
            }
            catch (Exception e)
            {
                Logger.Default.Error("COM菜单初始化失败", e);
                new ExceptionAnalyticsItem(e, "COM菜单初始化", true).UploadAsync();
            }
            try
            {
                RobbinMenu.Init();
            }
            catch (Exception e)
            {
                Logger.Default.Error("Robbin菜单初始化失败", e);
                new ExceptionAnalyticsItem(e, "Robbin菜单初始化", true).UploadAsync();
            }
            try
            {
                NBContextMenu.Instance.Initialize();
            }
            catch (Exception e)
            {
                Logger.Default.Error("右键菜单初始化失败", e);
                new ExceptionAnalyticsItem(e, "右键菜单初始化", true).UploadAsync();
            }
            try
            {
                SelectionOperation.Instance.Initialize();
            }
            catch (Exception e)
            {
                Logger.Default.Error("选择操作初始化失败", e);
                new ExceptionAnalyticsItem(e, "选择操作初始化", true).UploadAsync();
            }
        }

        /// <summary>
        /// The first access runs every initialization step. The null check uses ?? with no lock, so
        /// concurrent first calls could each build an instance.
        /// </summary>
        public static MainMenuController Instance => _instance ?? (_instance = new MainMenuController());
    }
}
