/*
 * Builds the plugin's COM pull-down menu and keeps it in step with the login state, while
 * MainMenuController creates all menus once as a lazy singleton. Init adds the login entry, the
 * disabled frame and print entries, and the about and feedback entries. Each entry is registered
 * under an id from MenuControllerBase so it can be found again by resource name. Create subscribes
 * to SessionManager.IsLoginChanged, whose handler swaps the login entry for a user-info entry and
 * toggles the three work entries on the UI thread. NBCommandButton is a ribbon button that takes
 * its images from NBThemeManager.
 */
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Ribbon;
using NB.Common;
using RALRITIA.UI;
using RALRITIA.UI.Properties;
using RALRITIA.UI.Window;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace DormeLix
{
    public class ComMenuController : MenuControllerBase
    {
        /// <summary>
        /// Menu that holds the entries. Init sets it to the existing menu with the same name or to
        /// a new one. It stays null if Init returned early, and then Create and the login handlers
        /// do nothing.
        /// </summary>
        AcadPopupMenu MainMenuTab
        {
            get;set;
        }

        /// <summary>
        /// Shows the login entry disabled, with the auto-login label. Nothing happens if no login
        /// entry is registered, as after a login has replaced it.
        /// </summary>
        public void DisableLogin()
        {
            AcadPopupMenuItem btn = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.login);
            if (btn != null)
            {
                btn.Label = RALRITIA.UI.Properties.Resources.auto_login_now;
                btn.Enable = false;
            }
        }

        /// <summary>
        /// Reverses DisableLogin by restoring the login label and enabling the entry.
        /// </summary>
        public void EnableLogin()
        {
            AcadPopupMenuItem btn = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.login);
            if (btn != null)
            {
                btn.Label = RALRITIA.UI.Properties.Resources.login;
                btn.Enable = true;
            }
        }

        internal void Init()
        {
            // Each `as` cast yields null when the COM object does not implement the expected
            // interface, and in that case no menu is built.
            AcadMenuGroups menuGroups = Autodesk.AutoCAD.ApplicationServices.Application.MenuGroups as AcadMenuGroups;
            AcadMenuBar menuBar = Autodesk.AutoCAD.ApplicationServices.Application.MenuBar as AcadMenuBar;
            if (menuGroups == null || menuBar == null)
            {
                ACadHelper.WriteInfoMessage("{0}COM菜单加载失败", RALRITIA.UI.Properties.Resources.main_menu_name);
                return;
            }
            // 寻找目标菜单
            for (int i = 0; i < menuGroups.Item(0).Menus.Count; i++)
            {
                // An existing menu with this name is reused: its old items are deleted, so the
                // items below are added and registered afresh, signed out as at any start.
                if (menuGroups.Item(0).Menus.Item(i).Name == RALRITIA.UI.Properties.Resources.main_menu_name)
                {
                    MainMenuTab = menuGroups.Item(0).Menus.Item(i);
                    while (MainMenuTab.Count > 0) MainMenuTab.Item(0).Delete();
                    break;
                }
            }

            // 准备工程菜单
            if (MainMenuTab == null) MainMenuTab = menuGroups.Item(0).Menus.Add(RALRITIA.UI.Properties.Resources.main_menu_name);

            // 登录项
            AcadPopupMenuItem loginButton = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.login, CommandNames.GetCommandExecScript(CommandNames.CMD_Login));
            // Each entry is registered under CreateId of its resource label, which is the same key
            // GetCommandItem rebuilds later. AddItem throws on an existing id, so Init can run
            // only once per controller instance.
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.login, true), loginButton);
            
                        // 添加分割线
                        AcadPopupMenuItem menuItemSeparator = MainMenuTab.AddSeparator(MainMenuTab.Count + 1);
            
                        // 插入图框
                        AcadPopupMenuItem insertFrame = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.insert_frame, CommandNames.GetCommandExecScript(CommandNames.CMD_InsertFrame));
                        // The frame, frame-name and print entries stay disabled until OnLogin
                        // enables them.
                        insertFrame.Enable = false;
                        AddItem(CreateId(RALRITIA.UI.Properties.Resources.insert_frame, true), insertFrame);
            
                        // 设置图框名称
                        AcadPopupMenuItem setFrameName = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.set_frame_name, CommandNames.GetCommandExecScript(CommandNames.CMD_SetFrameName));
                        setFrameName.Enable = false;
                        AddItem(CreateId(RALRITIA.UI.Properties.Resources.set_frame_name, true), setFrameName);
            
                        // 批量打印
                        AcadPopupMenuItem batchPrint = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.batch_print, CommandNames.GetCommandExecScript(CommandNames.CMD_BatchPrint));
                        batchPrint.Enable = false;
                        AddItem(CreateId(RALRITIA.UI.Properties.Resources.batch_print, true), batchPrint);
            
                        // 添加分割线
                        AcadPopupMenuItem menuItemSeparator2 = MainMenuTab.AddSeparator(MainMenuTab.Count + 1);
            
                        // 关于
                        AcadPopupMenuItem about = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.about, CommandNames.GetCommandExecScript(CommandNames.CMD_About));
                        AddItem(CreateId(RALRITIA.UI.Properties.Resources.about, true), about);
            
                        // 反馈
                        AcadPopupMenuItem feedback = MainMenuTab.AddMenuItem(MainMenuTab.Count + 1, RALRITIA.UI.Properties.Resources.feedback, CommandNames.GetCommandExecScript(CommandNames.CMD_Feedback));
                        AddItem(CreateId(RALRITIA.UI.Properties.Resources.feedback, true), feedback);
            
                        // 添加到菜单上
                        MainMenuTab.InsertInMenuBar(menuBar.Count + 1);
        }

        /// <summary>
        /// Call after Init, because without a menu nothing is subscribed. Removing the handler
        /// before adding it keeps a single subscription if Create runs more than once.
        /// </summary>
        internal void Create()
        {
            if (MainMenuTab != null)
            {
                SessionManager.Instance.IsLoginChanged -= SessionManager_IsLoginChanged;
                SessionManager.Instance.IsLoginChanged += SessionManager_IsLoginChanged;
            }
        }

        /// <summary>
        /// Swaps the login entry for a user-info entry and enables the work entries. On a
        /// background thread it first runs itself again on the UI thread.
        /// </summary>
        private void OnLogin()
        {
            if (MainMenuTab == null)
            {
                return;
            }
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(OnLogin);
                return;
            }
            AcadPopupMenuItem loginButton = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.login);
            AcadPopupMenuItem insertFrame = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.insert_frame);
            AcadPopupMenuItem setFrameName = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.set_frame_name);
            AcadPopupMenuItem batchPrint = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.batch_print);
            // Precondition: the menu must be in the logged-out state. If the login entry is
            // already gone, this throws.
            if (loginButton == null || insertFrame == null || setFrameName == null || batchPrint == null)
            {
                throw new InvalidOperationException("获取菜单失败");
            }
            // The new entry is inserted at the login entry's index before that entry is deleted,
            // so it takes the old position.
            AcadPopupMenuItem userInfoItem = MainMenuTab.AddMenuItem(loginButton.Index, RALRITIA.UI.Properties.Resources.user_info, CommandNames.GetCommandExecScript(CommandNames.CMD_UserInfo));
            loginButton.Delete();
            // Registrations follow the menu: the login id is removed and the user-info id is
            // added, so GetCommandItem finds only the entry that exists.
            RemoveItem(CreateId(RALRITIA.UI.Properties.Resources.login, true));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.user_info, true), userInfoItem);
            insertFrame.Enable = true;
            setFrameName.Enable = true;
            batchPrint.Enable = true;
        }

        /// <summary>
        /// Mirror of OnLogin. It requires the logged-in state, puts a login entry at the user-info
        /// entry's position, and disables the work entries.
        /// </summary>
        private void OnLogout()
        {
            if (MainMenuTab == null)
            {
                return;
            }
            if (ACadHelper.NeedInvoke)
            {
                ACadHelper.Invoke(OnLogout);
                return;
            }
            AcadPopupMenuItem userInfoItem = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.user_info);
            AcadPopupMenuItem insertFrame = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.insert_frame);
            AcadPopupMenuItem setFrameName = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.set_frame_name);
            AcadPopupMenuItem batchPrint = GetCommandItem<AcadPopupMenuItem>(RALRITIA.UI.Properties.Resources.batch_print);
            if (userInfoItem == null || insertFrame == null || setFrameName == null || batchPrint == null)
            {
                throw new InvalidOperationException("获取菜单失败");
            }
            AcadPopupMenuItem loginButton = MainMenuTab.AddMenuItem(userInfoItem.Index, RALRITIA.UI.Properties.Resources.login, CommandNames.GetCommandExecScript(CommandNames.CMD_Login));
            userInfoItem.Delete();
            RemoveItem(CreateId(RALRITIA.UI.Properties.Resources.user_info, true));
            AddItem(CreateId(RALRITIA.UI.Properties.Resources.login, true), loginButton);

            // 在主线程中执行
            insertFrame.Enable = false;
            setFrameName.Enable = false;
            batchPrint.Enable = false;
        }

        /// <summary>
        /// Reads IsLogin again instead of relying on the event arguments, so the menu follows the
        /// session state at the moment the handler runs.
        /// </summary>
        private void SessionManager_IsLoginChanged(object sender, EventArgs e)
        {
            if (SessionManager.Instance.IsLogin)
            {
                OnLogin();
            }
            else
            {
                OnLogout();
            }
        }
    }

    /// <summary>
    /// Lazily created singleton. The first read of Instance builds every menu through the private
    /// constructor.
    /// </summary>
    public class MainMenuController
    {
        static MainMenuController _instance;
        public static MainMenuController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MainMenuController();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Both controllers are created by their property initializers before the constructor body
        /// runs, so the constructor can call Init on them.
        /// </summary>
        public ComMenuController ComMenu
        {
            get;private set;
        }= new ComMenuController();

        public RobbinMenuController RobbinMenu
        {
            get;private set;
        } = new RobbinMenuController();

        private MainMenuController()
        {
            try
            {
                // A COM menu failure is logged and the ribbon is still built. The ribbon logs its
                // own failures; failures from later steps propagate out of Instance.
                ComMenu.Init();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("COM菜单初始化失败", ex);
            }

            RobbinMenu.Init();

            // 右键菜单初始化
            MainMenu.NBContextMenu.Instance.Initialize();

            // 选中图纸
            Operation.SelectionOperation.Instance.Initialize();
        }
    }

    /// <summary>
    /// Keeps menu items in a concurrent dictionary keyed by a string built from kind and name. Ids
    /// must be non-blank and unique.
    /// </summary>
    public class MenuControllerBase
    {
        /// <summary>
        /// For example, the name "About" gives "NB_Command_About" when isCommand is true and
        /// "NB_Other_About" when it is false.
        /// </summary>
        protected virtual string CreateId(string name, bool isCommand)
        {
            return $"NB_{(isCommand ? "Command" : "Other")}_{name}";
        }

        protected virtual void AddItem(string id, object item)
        {
            if (StringHelper.IsNullOrWhiteSpace(id))
            {
                throw new InvalidOperationException($"项标识不能为空，item.Id：{(id== null?"NULL":id)}");
            }

            // TryAdd refuses an existing key, and that refusal becomes an exception, so adding the
            // same name twice without RemoveItem fails.
            if (!_itemsDic.TryAdd(id, item))
            {
                throw new InvalidOperationException($"项标识[{id}]已存在");
            }
        }

        protected virtual void RemoveItem(string id)
        {
            if (StringHelper.IsNullOrWhiteSpace(id))
            {
                throw new InvalidOperationException($"项标识不能为空，item.Id：{(id == null ? "NULL" : id)}");
            }

            // Removing an id that was never added, or that was already removed, throws.
            if (!_itemsDic.TryRemove(id, out object _))
            {
                throw new InvalidOperationException($"项标识[{id}]不存在");
            }
        }

        public TItem GetCommandItem<TItem>(string name) where TItem : class
        {
            return GetItem<TItem>(name, true);
        }
        /// <summary>
        /// Returns null both when the id is unknown and when the stored item is not a TItem, so
        /// callers cannot tell these two cases apart.
        /// </summary>
        public TItem GetItem<TItem>(string name, bool isCommand) where TItem : class
        {
            string id = CreateId(name, isCommand);
            if (_itemsDic.TryGetValue(id, out object value))
            {
                return value as TItem;
            }

            return null;
        }

        ConcurrentDictionary<string, object> _itemsDic = new ConcurrentDictionary<string, object>();
    }

    /// <summary>
    /// Ribbon button whose Command maps to Macro. ButtonId selects its appearance in
    /// NBThemeManager.
    /// </summary>
    public class NBCommandButton : RibbonCommandButton, INBCommandButton, INBThemeItem
    {
        public NBCommandButton(NBCommandButtonId buttonId)
        {
            ButtonId = buttonId;
        }

        public object CommandParameter { get; set; }

        public string Command { get => Macro; set => Macro = value; }

        public NBCommandButtonId ButtonId { get; private set; }

        /// <summary>
        /// Applies the theme images before base initialization and then registers the button with
        /// NBThemeManager. OnUninitialized unregisters it after base cleanup.
        /// </summary>
        protected override void OnInitialized(object sender, EventArgs e)
        {
            ((INBThemeItem)this).ApplyTheme();
            base.OnInitialized(sender, e);
            ((INBThemeItem)this).AddToThemeManager();
        }

        protected override void OnUninitialized(object sender, EventArgs e)
        {
            base.OnUninitialized(sender, e);
            ((INBThemeItem)this).RemoveFromThemeManager();
        }

        void INBThemeItem.AddToThemeManager()
        {
            NBThemeManager.Instance.AddItem(this);
        }

        void INBThemeItem.RemoveFromThemeManager()
        {
            NBThemeManager.Instance.RemoveItem(this);
        }

        void INBThemeItem.ApplyTheme()
        {
            try
            {
                // When the theme has no appearance for ButtonId, the images are left as they are.
                // Any exception is logged rather than thrown, so initialization continues.
                if (NBThemeManager.Instance.Appearance.MenuButtonAppearances.TryGetValue(ButtonId, out NBMenuButtonAppearance nBMenuButtonAppearance))
                {
                    LargeImage = nBMenuButtonAppearance.LargeImage.CreateBitmapSource(nBMenuButtonAppearance.LargeImageSize);
                    Image = nBMenuButtonAppearance.StandardImage.CreateBitmapSource(nBMenuButtonAppearance.StandardImageSize);
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("ApplyTheme Error", ex);
            }
        }
    }
}
