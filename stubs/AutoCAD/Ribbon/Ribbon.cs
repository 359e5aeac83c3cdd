// Stand-in for AutoCAD (not Autodesk code): the ribbon as plain objects. The WPF-typed members (ImageSource,
// Orientation) keep their values in object fields and are non-virtual, so only code that really touches them
// needs WPF (Mono has no PresentationCore/PresentationFramework).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Autodesk.Internal.Windows;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        /// <summary>The ribbon; null until the host creates it (HostServices.CreateRibbon).</summary>
        public static RibbonControl Ribbon { get; internal set; }
        public static Theme CurrentTheme { get; internal set; } = Themes.Light;
        public static string CurrentThemePropertyName => "CurrentTheme";
        public static event PropertyChangedEventHandler PropertyChanged;
        public static event EventHandler<RibbonItemEventArgs> ItemInitialized;

        internal static void RaiseItemInitialized(object sender) => ItemInitialized?.Invoke(sender, new RibbonItemEventArgs());

        internal static void SetTheme(Theme theme)
        {
            CurrentTheme = theme;
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(CurrentThemePropertyName));
        }
    }

    public class RibbonItemEventArgs : EventArgs
    {
        internal RibbonItemEventArgs() { }
    }

    public enum RibbonItemSize
    {
        Standard = 0,
        Large = 1,
    }

    public class RibbonControl
    {
        internal RibbonControl() { }
        public RibbonTabCollection Tabs { get; } = new RibbonTabCollection();
    }

    public class RibbonTabCollection : Collection<RibbonTab> { internal RibbonTabCollection() { } }
    public class RibbonPanelCollection : Collection<RibbonPanel> { internal RibbonPanelCollection() { } }
    public class RibbonItemCollection : Collection<RibbonItem> { internal RibbonItemCollection() { } }

    public class RibbonTab
    {
        public RibbonTab() { }
        public string Id { get; set; }
        public string Title { get; set; }
        public string UID { get; set; }
        public RibbonPanelCollection Panels { get; } = new RibbonPanelCollection();
    }

    public class RibbonPanel
    {
        public RibbonPanel() { }
        public RibbonPanelSource Source { get; set; }
        public bool CanToggleOrientation { get; set; }
        /// <summary>
        /// Reading FloatingOrientation before it is set throws NullReferenceException in this stub,
        /// because unboxing the null field fails; AutoCAD's property returns a default orientation.
        /// </summary>
        private object floatingOrientation;
        public System.Windows.Controls.Orientation FloatingOrientation
        {
            get => (System.Windows.Controls.Orientation)floatingOrientation;
            set => floatingOrientation = value;
        }
    }

    public class RibbonPanelSource
    {
        public RibbonPanelSource() { }
        public string Id { get; set; }
        public string Title { get; set; }
        public string UID { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonItem
    {
        public RibbonItem() { }
        public string Id { get; set; }
        public string Text { get; set; }
        public string UID { get; set; }
        public object ToolTip { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public RibbonItemSize Size { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        private object image, largeImage;
        public System.Windows.Media.ImageSource Image
        {
            get => (System.Windows.Media.ImageSource)image;
            set => image = value;
        }
        public System.Windows.Media.ImageSource LargeImage
        {
            get => (System.Windows.Media.ImageSource)largeImage;
            set => largeImage = value;
        }
    }

    public class RibbonRowPanel : RibbonItem
    {
        public RibbonRowPanel() { }
        public bool IsTopJustified { get; set; }
    }

    public class RibbonCommandItem : RibbonItem
    {
        public RibbonCommandItem() { }
        public ICommand CommandHandler { get; set; }
        public object CommandParameter { get; set; }
    }

    public class RibbonButton : RibbonCommandItem
    {
        public RibbonButton() { }
        /// <summary>
        /// Reading Orientation before it is set throws NullReferenceException here, as the null
        /// field cannot be unboxed, unlike AutoCAD, which returns a default.
        /// </summary>
        private object orientation;
        public System.Windows.Controls.Orientation Orientation
        {
            get => (System.Windows.Controls.Orientation)orientation;
            set => orientation = value;
        }
    }

    public class RibbonToolTip
    {
        public RibbonToolTip() { }
        public string Command { get; set; }
        public string Title { get; set; }
        public object Content { get; set; }
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    /// <summary>A ribbon button that runs its Macro on the command line of the active document.</summary>
    public class RibbonCommandButton : Autodesk.Windows.RibbonButton, ICommand
    {
        public RibbonCommandButton() { }
        public string Macro { get; set; }
        public string MenuMacroId { get; set; }

        protected virtual void OnInitialized(object sender, EventArgs e) { }
        protected virtual void OnUninitialized(object sender, EventArgs e) { }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter)
            => ApplicationServices.Application.DocumentManager.MdiActiveDocument?.SendStringToExecute(Macro, true, false, true);
    }
}

namespace Autodesk.Internal.Windows
{
    /// <summary>A ribbon colour theme; callers compare references only.</summary>
    public class Theme
    {
        internal Theme(string name) { Name = name; }
        internal string Name { get; }
    }

    public static class Themes
    {
        public static Theme Dark { get; } = new Theme("Dark");
        public static Theme Light { get; } = new Theme("Light");
    }
}
