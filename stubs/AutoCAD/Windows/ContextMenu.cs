// Stand-in for AutoCAD (not Autodesk code): object context menu extensions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>Items added to the context menu of objects of a class. The host raises Popup (sender = this
    /// extension) before it shows the menu.</summary>
    public class ContextMenuExtension
    {
        public ContextMenuExtension() { }
        public string Title { get; set; }
        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();
        public event EventHandler Popup;
        internal void RaisePopup() => Popup?.Invoke(this, EventArgs.Empty);
    }

    public class MenuItem
    {
        public MenuItem(string value) { Text = value; }
        public string Text { get; }
        public bool Enabled { get; set; } = true;
        public System.Drawing.Icon Icon { get; set; }
        /// <summary>Raised (sender = this item) when the user chooses the item.</summary>
        public event EventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class MenuItemCollection : IEnumerable<MenuItem>
    {
        private readonly List<MenuItem> items = new List<MenuItem>();
        internal MenuItemCollection() { }
        public void Add(MenuItem item) => items.Add(item);
        public IEnumerator<MenuItem> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
