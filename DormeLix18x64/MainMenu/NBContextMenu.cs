/*
 * Adds one item to AutoCAD's right-click menu for block references, and enables it only when a
 * logged-in user has exactly one block selected that IsFrameBlock accepts as a frame. Initialize
 * registers the menu. Each time the menu opens, ContextMenu_Popup reads the implied selection and
 * ExtractFrame fills the cached frame fields. SelectRegion_Click reads those fields, hides the
 * title and number outlines of that block, and opens the region-selection form. The singleton
 * keeps the fields from popup to click, so a click depends on the popup before it. NBMenuItem is a
 * menu item whose icon comes from the current theme, looked up by its item id.
 */
using System;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using AcWindow = Autodesk.AutoCAD.Windows;

using RALRITIA.UI.Window;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Properties;
using RALRITIA.Common;

using DormeLix.Operation;
using DormeLix.Presenter.Geometry;
using RALRITIA.UI;


namespace DormeLix.MainMenu
{
    class NBContextMenu
    {
        /// <summary>
        /// Created on first access of Instance and shared by the popup and click handlers.
        /// </summary>
        private static NBContextMenu _instance;
        #region Member Variables

        FrameCollection _frames;

        /// <summary>
        /// Frame data found by the last popup. _selectedFrame and _framePosition are set back to
        /// null at the start of every popup and on any popup error.
        /// </summary>
        Frame _selectedFrame;
        Point3D _framePosition;
        Rectangle _frameRect;
        Rotation _frameRotation;

        /// <summary>
        /// Set whenever exactly one object is selected, even before it is known to be a frame. The
        /// click uses it only when _selectedFrame is also set, which happens only in a popup that
        /// set this id.
        /// </summary>
        ObjectId _selectedID;

        #endregion



        #region Constructor
        public static NBContextMenu Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NBContextMenu();
                }

                return (_instance);
            }
        }

        private NBContextMenu()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Must run once before the menu is used. The extension is bound to the BlockReference
        /// class, so the item appears only when block references are right-clicked.
        /// </summary>
        public void Initialize()
        {
            _frames = FrameCollection.Instance;

            ContextMenuExtension contextMenu = new ContextMenuExtension();
            contextMenu.Title = Resources.main_menu_name;


            // The item text doubles as the key that ContextMenu_Popup uses to find this item
            // again.
            AcWindow.MenuItem selectRegionMenuItem = new AcWindow.MenuItem(Resources.selectNameAndSize);
            contextMenu.MenuItems.Add(selectRegionMenuItem);
            selectRegionMenuItem.Click += new EventHandler(SelectRegion_Click);

            contextMenu.Popup += new EventHandler(ContextMenu_Popup);
            Application.AddObjectContextMenuExtension(RXObject.GetClass(typeof(BlockReference)), contextMenu);
        }

        #endregion

        #region Private Methods
        private void ContextMenu_Popup(Object sender, EventArgs e)
        {
            _selectedFrame = null;
            _framePosition = null;

            try
            {
                var contextMenu = sender as ContextMenuExtension;
                if (contextMenu == null)
                    return;

                // When not logged in, every item is disabled. A later popup after login enables
                // the item again through bEnableSelectRegion.
                if (!SessionManager.Instance.IsLogin)
                {
                    foreach (AcWindow.MenuItem menuItem in contextMenu.MenuItems)
                    {
                        menuItem.Enabled = false;
                    }

                    return;
                }

                Document doc = Application.DocumentManager.MdiActiveDocument;
                Editor ed = doc.Editor;

                AcWindow.MenuItem selectRegionMenuItem = null;
                foreach (AcWindow.MenuItem menuItem in contextMenu.MenuItems)
                {
                    if (menuItem.Text == Resources.selectNameAndSize)
                    {
                        selectRegionMenuItem = menuItem;
                        break;
                    }
                }

                if (selectRegionMenuItem == null)
                    return;

                // Example: two selected blocks give idArray.Length 2, so bEnableSelectRegion stays
                // false and the item is disabled.
                var res = ed.SelectImplied();
                bool bEnableSelectRegion = false;
                if (res.Status == PromptStatus.OK)
                {
                    ObjectId[] idArray = res.Value.GetObjectIds();
                    if (idArray.Length == 1)
                    {
                        ObjectId blockRefObjId = idArray[0];
                        _selectedID = blockRefObjId;

                        using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
                        {
                            using (DBObject obj = tx.GetObject(blockRefObjId, OpenMode.ForRead))
                            {
                                ExtractFrame(obj, tx, ref bEnableSelectRegion);
                                tx.Commit();
                            }
                        }
                    }
                }

                selectRegionMenuItem.Enabled = bEnableSelectRegion;

            }
            catch (System.Exception ex)
            {
                Logger.Default.Error(ex);
                _selectedFrame = null;
                _framePosition = null;
            }
        }

        /// <summary>
        /// Returns for non-block objects. IsFrameBlock writes the four frame fields directly, and
        /// bEnable is only ever raised to true here, never lowered.
        /// </summary>
        private void ExtractFrame(DBObject ent, Transaction tx, ref bool bEnable)
        {
            if (ent is BlockReference == false)
                return;

            DwgDatabase dwgDB = new DwgDatabase();
            if (dwgDB.IsFrameBlock(ent as BlockReference, FrameCollection.Instance, tx, out _selectedFrame, out _framePosition, out _frameRotation, out _frameRect))
                bEnable = true;
        }

        private void SelectRegion_Click(object sender, EventArgs e)
        {
            if (_selectedFrame == null)
                return;

            SelectionOperation.Instance.HideRectInFrame(_selectedID);

            // ShowDialog blocks until the form closes. The cached rectangle and rotation are
            // passed, but _framePosition is not.
            var form = new SelectRegionForm(new DwgDatabase(), new Jigger(), _selectedFrame, FrameCollection.Instance, _frameRect, _frameRotation);
            form.ShowInTaskbar = false;
            form.ShowDialog();
        }


        #endregion
    }

    /// <summary>
    /// Genrates the context menu item with supporting theme
    /// </summary>
    public class NBMenuItem : AcWindow.MenuItem, RALRITIA.UI.INBThemeItem
    {
        /// <summary>
        /// Specify the context menu item ID.
        /// <see cref="RALRITIA.UI.NBContextMenuItemAppearance"/>
        /// </summary>
        public RALRITIA.UI.NBContextMenuItemId ItemId { get; private set; }

        /// <summary>
        /// The id is the key ApplyTheme uses to look up this item's appearance.
        /// </summary>
        public NBMenuItem(RALRITIA.UI.NBContextMenuItemId itemId, string text) : base(text)
        {
            ItemId = itemId;
        }

        #region INBThemeItem Members
        void RALRITIA.UI.INBThemeItem.AddToThemeManager()
        {
            RALRITIA.UI.NBThemeManager.Instance.AddItem(this);
        }

        void RALRITIA.UI.INBThemeItem.RemoveFromThemeManager()
        {
            RALRITIA.UI.NBThemeManager.Instance.RemoveItem(this);
        }

        /// <summary>
        /// If the current appearance has no entry for ItemId, the icon stays unchanged. Errors are
        /// logged and not rethrown.
        /// </summary>
        void RALRITIA.UI.INBThemeItem.ApplyTheme()
        {
            try
            {
                RALRITIA.UI.NBContextMenuItemAppearance currentItemAppearance = null;
                if (RALRITIA.UI.NBThemeManager.Instance.Appearance.ContextMenuItemAppearances.TryGetValue(ItemId, out currentItemAppearance))
                {
                    this.Icon = currentItemAppearance.Icon;
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.Error("ApplyTheme Error", ex);
            }
        }
        #endregion
    }
}
