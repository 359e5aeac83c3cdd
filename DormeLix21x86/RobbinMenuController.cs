/*
 * Builds the plug-in's ribbon tab from two panels of large command buttons and puts that tab on
 * the host ribbon. Each button is bound to a script from CommandNames.GetCommandExecScript and is
 * registered through AddItem under its Id, and each panel under its source Id. Init has to run
 * before Create, because Create adds MainMenuTab as it stands. Create also subscribes to ribbon
 * property changes, so the ribbon theme is mirrored into NBThemeManager. When no ribbon exists
 * yet, Create postpones itself until ComponentManager raises ItemInitialized. Ids come from
 * CreateId, with isCommand true for buttons and false for tabs and panels.
 */
using Autodesk.AutoCAD.Ribbon;
using Autodesk.Windows;
using Autodesk.Internal.Windows;
using RALRITIA.UI;
using System;
using System.Windows.Controls;
using System.ComponentModel;

namespace DormeLix
{
    /// <summary>
    /// Builds the plug-in ribbon tab in Init; Create attaches it to the ribbon.
    /// </summary>
    public class RobbinMenuController : MenuControllerBase
    {
        /// <summary>
        /// Stays null until Init reaches its last step, and Create adds whatever this holds, so
        /// Init must come first.
        /// </summary>
        public RibbonTab MainMenuTab { get; private set; }

        #region Init      
        /// <summary>
        /// Buttons appear on their panel in the order they are added here, so reordering these
        /// blocks reorders the ribbon.
        /// </summary>
        internal void Init()
        {
            // The tab's Title, Id and UID all come from this one resource string.
            var mainMenuTab = CreateNewRibbonTab(RALRITIA.UI.Properties.Resources.main_menu_name);
            var panel = CreateNewRibbonPanel(RALRITIA.UI.Properties.Resources.batch_plot);

            // Each button takes its enum id, its display name and the script for its command name;
            // the description is optional and defaults to empty tooltip text.
            var commandButton = CreateNewLargeRibbonCommandButton(NBCommandButtonId.MenuButton_InsertFrame, RALRITIA.UI.Properties.Resources.insert_frame, CommandNames.GetCommandExecScript("NB_CRTF"));
            // The button goes into the panel's visible items, and the next line adds it to the
            // controller's lookup; both steps are needed for each button.
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);

            commandButton = CreateNewLargeRibbonCommandButton(NBCommandButtonId.MenuButton_SmartInsertFrame, RALRITIA.UI.Properties.Resources.smart_insert_frame, CommandNames.GetCommandExecScript("NB_ZNST"), RALRITIA.UI.Properties.Resources.smart_insert_frame_description);
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);

            commandButton = CreateNewLargeRibbonCommandButton(NBCommandButtonId.MenuButton_SetFrameName, RALRITIA.UI.Properties.Resources.set_frame_name, CommandNames.GetCommandExecScript("NB_SZTMTH"), RALRITIA.UI.Properties.Resources.set_frame_name_description);
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);

            commandButton = CreateNewLargeRibbonCommandButton(NBCommandButtonId.MenuButton_BatchPrint, RALRITIA.UI.Properties.Resources.batch_print, CommandNames.GetCommandExecScript("NB_PLDY"));
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);

            commandButton = CreateNewLargeRibbonCommandButton(NBCommandButtonId.MenuButton_SelectPrint, RALRITIA.UI.Properties.Resources.select_print, CommandNames.GetCommandExecScript("NB_XZDY"));
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);

            // The first panel is attached only after its five buttons are in place.
            mainMenuTab.Panels.Add(panel);
            // Panels are registered under the panel source id, which comes from CreateId with
            // isCommand false.
            AddItem(panel.Source.Id, panel);

            // The panel variable is reused here; the first panel is already in the tab and
            // registered, so nothing is lost.
            panel = CreateNewRibbonPanel(RALRITIA.UI.Properties.Resources.about);

            // No description is passed, so this tooltip gets the empty default content.
            commandButton = CreateNewLargeRibbonCommandButton(NBCommandButtonId.MenuButton_Feedback, RALRITIA.UI.Properties.Resources.shiyongjiaochneg, CommandNames.GetCommandExecScript("NB_SYJC"));
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);

            commandButton = CreateNewLargeRibbonCommandButton(NBCommandButtonId.MenuButton_JoinQQGroup, RALRITIA.UI.Properties.Resources.jiaruqqqun, CommandNames.GetCommandExecScript("NB_JRQQQ"));
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);

            commandButton = CreateNewLargeRibbonCommandButton(NBCommandButtonId.MenuButton_Share, RALRITIA.UI.Properties.Resources.share, CommandNames.GetCommandExecScript("NB_FXCJ"), RALRITIA.UI.Properties.Resources.share_description);
            panel.Source.Items.Add(commandButton);
            AddItem(commandButton.Id, commandButton);

            mainMenuTab.Panels.Add(panel);
            AddItem(panel.Source.Id, panel);
            // Assigned only after both panels are complete, so the property never exposes a
            // half-built tab.
            MainMenuTab = mainMenuTab;
        }
        internal void Create()
        {
            // Removing before adding keeps a handler from being attached twice when Create runs
            // again.
            ComponentManager.PropertyChanged -= ComponentManager_PropertyChanged;
            // This handler stays attached for the controller's lifetime, and only the removal just
            // above keeps it single.
            ComponentManager.PropertyChanged += ComponentManager_PropertyChanged;
            // When the ribbon does not exist yet, Create waits for the first item to initialize
            // and then runs again.
            if (ComponentManager.Ribbon == null)
            {
                // Removing before adding leaves only one pending handler when Create runs several
                // times while the ribbon is still missing.
                ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
                ComponentManager.ItemInitialized += ComponentManager_ItemInitialized;
            }
            else
            {
                // Avoids adding the tab twice when Create is called more than once.
                if (!ComponentManager.Ribbon.Tabs.Contains(MainMenuTab))
                {
                    // The tab is added once the ribbon exists, whether on the first Create call or
                    // on the deferred one.
                    ComponentManager.Ribbon.Tabs.Add(MainMenuTab);
                }
            }
        }
        private void ComponentManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All other property changes are ignored, and the theme is only mapped when it changes
            // after subscription, not at the moment Create subscribes.
            if (e.PropertyName == ComponentManager.CurrentThemePropertyName)
            {
                // Any theme other than dark or light falls back to the dark icons.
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
        /// <summary>
        /// This can be raised for many ribbon items, but only the first one after subscription
        /// reaches Create.
        /// </summary>
        private void ComponentManager_ItemInitialized(object sender, RibbonItemEventArgs e)
        {
            // Unsubscribes first, so Create runs only once from this event.
            ComponentManager.ItemInitialized -= ComponentManager_ItemInitialized;
            // If the ribbon is still null here, Create subscribes again and waits for the next
            // initialized item.
            Create();
        }
        #endregion



        #region UI
        /// <summary>
        /// The tooltip's Command is the same script the button runs, its Title is the display name
        /// and its Content is the description.
        /// </summary>
        private object CreateCommandButtonToolTip(string name, string description, string command)
        {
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
            // CreateId is called with isCommand false, as it is for panel sources, while buttons
            // pass true.
            return new RibbonTab
            {
                Title = name,
                Id = CreateId(name, false),
                UID = name
            };
        }
        private RibbonPanel CreateNewRibbonPanel(string title)
        {
            // Title, Id and UID are set on the source rather than on the panel, which is why Init
            // registers panels by source.Id.
            var source = new RibbonPanelSource();
            source.Title = title;
            source.Id = CreateId(title, false);
            source.UID = title;
            // The panel can switch its orientation and shows its items vertically when floated.
            return new RibbonPanel
            {
                Source = source,
                CanToggleOrientation = true,
                FloatingOrientation = Orientation.Vertical
            };
        }
        /// <summary>
        /// UID and Text are the display name; Id uses the command scheme shared with the menu
        /// lookups.
        /// </summary>
        private RibbonCommandButton CreateNewRibbonCommandButton(NBCommandButtonId id, string name, string command, string description = "")
        {
            // MenuMacroId is built by prefixing the name, so a button named Print gets
            // NB_MenuMacroId_Print, and Macro holds the command script.
            var button = new NBCommandButton(id)
            {
                Id = CreateId(name, true),
                UID = name,
                Macro = command,
                MenuMacroId = string.Format("NB_MenuMacroId_{0}", name),
                Text = name,
                ToolTip = CreateCommandButtonToolTip(name, description, command)
            };
            // The button handles its own execution through the command handler it is given.
            button.CommandHandler = button;
            return button;
        }
        /// <summary>
        /// Large buttons show both text and image stacked vertically; every button Init creates
        /// goes through this method.
        /// </summary>
        private RibbonCommandButton CreateNewLargeRibbonCommandButton(NBCommandButtonId id, string name, string command, string description = "")
        {
            var button = CreateNewRibbonCommandButton(id, name, command, description);
            button.ShowText = true;
            button.ShowImage = true;
            button.Size = RibbonItemSize.Large;
            button.Orientation = Orientation.Vertical;
            return button;
        }
        /// <summary>
        /// Icon-only standard-size button in a horizontal layout.
        /// </summary>
        private RibbonCommandButton CreateNewStandardRibbonCommandButton(NBCommandButtonId id, string name, string command, string description = "")
        {
            var button = CreateNewRibbonCommandButton(id, name, command, description);
            button.ShowText = false;
            button.ShowImage = true;
            button.Size = RibbonItemSize.Standard;
            button.Orientation = Orientation.Horizontal;
            return button;
        }
        private RibbonRowPanel CreateNewRibbonRowPanel()
        {
            return new RibbonRowPanel()
            {
                IsTopJustified = true,
            };
        }
        #endregion
    }
}
