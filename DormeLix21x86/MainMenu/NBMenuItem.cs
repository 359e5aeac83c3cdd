/*
 * A context-menu item that carries a fixed id and takes its icon from the current theme. It
 * registers with and unregisters from the shared theme manager through its interface, and when a
 * theme is applied it looks up its own id in the theme's item appearances.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using CommonLogger = RALRITIA.Common.Logger;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using RALRITIA.UI;

namespace DormeLix.MainMenu
{
    public class NBMenuItem : Autodesk.AutoCAD.Windows.MenuItem, RALRITIA.UI.INBThemeItem
    {
        /// <summary>
        /// 菜单项ID(唯一),由DormeLix主插件设定
        /// </summary>
        public NBContextMenuItemId ItemId { get; private set; }
        /// <summary>
        /// The id is fixed at construction and later serves as the key for theme lookup.
        /// </summary>
        public NBMenuItem(NBContextMenuItemId itemId,string text) : base(text)
        {
            this.ItemId = itemId;
        }

        #region NBThemeItem
        /// <summary>
        /// The interface members are implemented explicitly, so they are reachable only through an
        /// INBThemeItem reference.
        /// </summary>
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
                NBContextMenuItemAppearance menuItemAppearance = null;
                // If the theme has no entry for this id, the current icon is left unchanged.
                if (NBThemeManager.Instance.Appearance.ContextMenuItemAppearances.TryGetValue(ItemId, out menuItemAppearance))
                {
                    Icon = menuItemAppearance.Icon;
                }
            }
            catch (Exception ex)
            {
                // Theme failures are logged and reported but not rethrown, so one bad entry does
                // not stop the caller.
                CommonLogger.Default.Error("ApplyTheme Error", ex);
                new RALRITIA.UI.Analytics.ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }
        #endregion
    }
}
