/*
 * Builds a ribbon tab with two panels of large command buttons, keeps those buttons in step with
 * the login state and follows AutoCAD's theme. Init builds the tab and logs any failure.
 * MainMenuTab is set only when building completes, and Create returns at once while it is null.
 * Create subscribes to login and theme changes, then adds the tab to the ribbon; when the ribbon
 * does not exist yet, it waits for ComponentManager.ItemInitialized and runs again. Login changes
 * find buttons by their display name and show, hide, enable or disable them.
 */
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using Autodesk.Internal.Windows;
using NB.Common;
using RALRITIA.UI;
using System;
using System.Windows.Controls;
using System.ComponentModel;

namespace DormeLix
{
    /// <summary>
    /// Builds the plug-in ribbon tab in Init; Create attaches it to the ribbon. The buttons follow
    /// the COM menu: the frame and plot buttons are enabled only while logged in, and the login
    /// button gives way to the user-info button.
    /// </summary>
    public class RobbinMenuController : MenuControllerBase
    {
        /// <summary>
        /// Null until InitTab has finished; Create treats null as nothing to attach.
        /// </summary>
        public RibbonTab MainMenuTab { get; private set; }

        #region Init      
        internal void Init()
        {
            // The ribbon is WPF. Where WPF cannot load, the failure is logged and the rest of the
            // start goes on without the tab.
            try
            {
                InitTab();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("Ribbon菜单初始化失败", ex);
            }
        }

        private void InitTab()
        {
            var mainMenuTab = CreateNewRibbonTab(RALRITIA.UI.Properties.Resources.main_menu_name);
            var panel = CreateNewRibbonPanel(RALRITIA.UI.Properties.Resources.batch_plot);

            // 登录 / 用户信息：同一位置，按登录状态显示其一
            AddButton(panel, NBCommandButtonId.MenuButton_Login, RALRITIA.UI.Properties.Resources.login, CommandNames.CMD_Login);
            AddButton(panel, NBCommandButtonId.MenuButton_UserInfo, RALRITIA.UI.Properties.Resources.user_info, CommandNames.CMD_UserInfo);
            AddButton(panel, NBCommandButtonId.MenuButton_InsertFrame, RALRITIA.UI.Properties.Resources.insert_frame, CommandNames.CMD_InsertFrame);
            AddButton(panel, NBCommandButtonId.MenuButton_SetFrameName, RALRITIA.UI.Properties.Resources.set_frame_name, CommandNames.CMD_SetFrameName, RALRITIA.UI.Properties.Resources.set_frame_name_description);
            AddButton(panel, NBCommandButtonId.MenuButton_BatchPrint, RALRITIA.UI.Properties.Resources.batch_print, CommandNames.CMD_BatchPrint);

            // Each panel goes onto the tab and is registered under its source Id, alongside the
            // buttons registered in AddButton.
            mainMenuTab.Panels.Add(panel);
            AddItem(panel.Source.Id, panel);

            panel = CreateNewRibbonPanel(RALRITIA.UI.Properties.Resources.about);
            AddButton(panel, NBCommandButtonId.MenuButton_About, RALRITIA.UI.Properties.Resources.about, CommandNames.CMD_About);
            AddButton(panel, NBCommandButtonId.MenuButton_Feedback, RALRITIA.UI.Properties.Resources.feedback, CommandNames.CMD_Feedback);

            mainMenuTab.Panels.Add(panel);
            AddItem(panel.Source.Id, panel);

            // Logged-out state until the login event says otherwise.
            ApplyLoginState(SessionManager.Instance.IsLogin);
            // Assigned last, so a throw anywhere above leaves MainMenuTab null and the tab is
            // never attached.
            MainMenuTab = mainMenuTab;
        }

        private void AddButton(RibbonPanel panel, NBCommandButtonId id, string name, string command, string description = "")
        {
            // The button's macro and tooltip command are the exec script built from the command
            // name, not the bare name. An omitted description leaves the tooltip content empty.
            var commandButton = CreateNewLargeRibbonCommandButton(id, name, CommandNames.GetCommandExecScript(command), description);
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);
        }

        internal void Create()
        {
            if (MainMenuTab == null)
            {
                return;
            }
            // Removing each handler before adding it keeps repeated Create calls, such as the one
            // from ItemInitialized, from subscribing twice and applying every change twice.
            SessionManager.Instance.IsLoginChanged -= SessionManager_IsLoginChanged;
            SessionManager.Instance.IsLoginChanged += SessionManager_IsLoginChanged;
            ComponentManager.PropertyChanged -= ComponentManager_PropertyChanged;
            ComponentManager.PropertyChanged += ComponentManager_PropertyChanged;
            // The ribbon is null until AutoCAD has created it; the ItemInitialized handler then
            // calls Create again.
            if (ComponentManager.Ribbon == null)
            {
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
                ComponentManager.ItemInitialized += ComponentManager_ItemInitialized;
            }
            else
            {
                // The Contains check keeps a second Create call from adding the same tab twice.
                if (!ComponentManager.Ribbon.Tabs.Contains(MainMenuTab))
                {
                    ComponentManager.Ribbon.Tabs.Add(MainMenuTab);
                }
            }
        }

        /// <summary>
        /// Like the COM menu, the change is made on the UI thread.
        /// </summary>
        private void SessionManager_IsLoginChanged(object sender, EventArgs e)
        {
            // IsLogin is read inside the invoked action, so the state applied is the one current
            // when the UI thread runs it.
            ACadHelper.Invoke(() => ApplyLoginState(SessionManager.Instance.IsLogin));
        }

        /// <summary>
        /// Login and user info share one slot. With isLogin false the login button shows, user info
        /// hides, and insert frame, set frame name and batch print are disabled. The about panel's
        /// buttons are never changed.
        /// </summary>
        private void ApplyLoginState(bool isLogin)
        {
            SetButton(RALRITIA.UI.Properties.Resources.login, b => b.IsVisible = !isLogin);
            SetButton(RALRITIA.UI.Properties.Resources.user_info, b => b.IsVisible = isLogin);
            SetButton(RALRITIA.UI.Properties.Resources.insert_frame, b => b.IsEnabled = isLogin);
            SetButton(RALRITIA.UI.Properties.Resources.set_frame_name, b => b.IsEnabled = isLogin);
            SetButton(RALRITIA.UI.Properties.Resources.batch_print, b => b.IsEnabled = isLogin);
        }

        private void SetButton(string name, Action<RibbonItem> change)
        {
            // A button that cannot be found, as when the tab failed to build, is skipped without
            // error.
            RibbonItem button = GetCommandItem<RibbonItem>(name);
            if (button != null)
            {
                change(button);
            }
        }

        private void ComponentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only theme changes matter. Dark and Light map to the matching plug-in theme, and any
            // other AutoCAD theme falls back to Dark.
            if (e.PropertyName == ComponentManager.CurrentThemePropertyName)
            {
                if (ComponentManager.CurrentTheme == Themes.Dark)
                {
                    NBThemeManager.Instance.CurrentTheme = NBTheme.Dark;
                }
                else if (ComponentManager.CurrentTheme == Themes.Light)
                {
                    NBThemeManager.Instance.CurrentTheme = NBTheme.Light;
                }
                else
                {
                    NBThemeManager.Instance.CurrentTheme = NBTheme.Dark;
                }
            }
        }
        private void ComponentManager_ItemInitialized(object sender, RibbonItemEventArgs e)
        {
            // Unsubscribed first so only one item triggers this. If the ribbon is still null,
            // Create subscribes again and waits for the next item.
            ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
            Create();
        }
        #endregion

        #region UI
        private object CreateCommandButtonToolTip(string name, string description, string command)
        {
            // The tooltip uses the button's name as its title, its description as content and its
            // exec script as command.
            var tip = new RibbonToolTip
            {
                Command = command
            };
            tip.Title = name;
            tip.Content = description;
            return tip;
        }
        private RibbonTab CreateNewRibbonTab(string name)
        {
            return new RibbonTab
            {
                Title = name,
                Id = CreateId(name, false),
                UID = name
            };
        }
        private RibbonPanel CreateNewRibbonPanel(string title)
        {
            var source = new RibbonPanelSource();
            source.Title = title;
            source.Id = CreateId(title, false);
            source.UID = title;
            return new RibbonPanel
            {
                Source = source,
                CanToggleOrientation = true,
                FloatingOrientation = Orientation.Vertical
            };
        }
        private RibbonCommandButton CreateNewLargeRibbonCommandButton(NBCommandButtonId id, string name, string command, string description = "")
        {
            // Id, UID, text and macro ID all come from the display name; a button named A gets the
            // macro ID NB_MenuMacroId_A.
            var button = new NBCommandButton(id)
            {
                Id = CreateId(name, true),
                UID = name,
                Macro = command,
                MenuMacroId = string.Format("NB_MenuMacroId_{0}", name),
                Text = name,
                ToolTip = CreateCommandButtonToolTip(name, description, command)
            };
            // The button is its own command handler, so clicks run through NBCommandButton itself.
            button.CommandHandler = button;
            button.ShowText = true;
            button.ShowImage = true;
            button.Size = RibbonItemSize.Large;
            button.Orientation = Orientation.Vertical;
            return button;
        }
        #endregion
    }
}
