/*
 * A ribbon command button, identified by an NBCommandButtonId, that gets its icons from the theme
 * manager. On initialization it applies the current theme before base initialization and then
 * registers with NBThemeManager so it can receive later theme changes. On uninitialization it
 * unregisters. ApplyTheme looks up this button's appearance and converts its large and standard
 * bitmaps to the configured sizes, logging and reporting errors instead of throwing.
 */
using Autodesk.AutoCAD.Ribbon;
using NB.Common;
using RALRITIA.UI;
using RALRITIA.UI.Analytics;
using System;

namespace DormeLix
{
    public class NBCommandButton : RibbonCommandButton, INBCommandButton, INBThemeItem
    {
        public NBCommandButton(NBCommandButtonId buttonId)
        {
            ButtonId = buttonId;
        }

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

        /// <summary>
        /// Command is another name for the ribbon Macro, so setting it changes what the button
        /// runs.
        /// </summary>
        public string Command
        {
            get
            {
                return Macro;
            }
            set
            {
                Macro = value;
            }
        }
        public NBCommandButtonId ButtonId { get; private set; }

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
                NBMenuButtonAppearance buttonAppearance = null;
                // When the theme has no entry for this ButtonId, the existing images stay as they
                // are.
                if (NBThemeManager.Instance.Appearance.MenuButtonAppearances.TryGetValue(ButtonId, out buttonAppearance))
                {
                    // Each conversion creates and frees a GDI handle through CreateBitmapSource; a
                    // failure there skips the remaining image and lands in the catch below.
                    LargeImage = buttonAppearance.LargeImage.CreateBitmapSource(buttonAppearance.LargeImageSize);
                    Image = buttonAppearance.StandardImage.CreateBitmapSource(buttonAppearance.StandardImageSize);
                }
            }
            catch (Exception ex)
            {
                Logger.Default.Error("ApplyTheme Error", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
        }

        /// <summary>
        /// This explicit implementation passes straight through to the base button's
        /// CommandParameter.
        /// </summary>
        object INBCommandButton.CommandParameter
        {
            get
            {
                return CommandParameter;
            }
            set
            {
                CommandParameter = value;
            }
        }
    }
}
