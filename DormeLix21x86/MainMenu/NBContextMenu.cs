/*
 * Adds an entry to the AutoCAD right-click menu for block references and enables it only when the
 * single picked block is a recognized frame. Initialize builds the menu and hooks its events, so
 * it must run before any popup. Each popup inspects the implied selection in a read-only
 * transaction and caches the picked frame, its position, rotation and rectangle on the singleton.
 * The click handler then uses that cached state to hide the frame's inner rectangle and open the
 * region form modally.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using System.Windows.Forms;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Common = RALRITIA.Common;
using Presenter = DormeLix.Presenter;
using Operation = DormeLix.Operation;

using Form = System.Windows.Forms.Form;

namespace DormeLix.MainMenu
{
    class NBContextMenu
    {
        /// <summary>
        /// Created lazily by Instance, so all menu events share one object and its cached frame
        /// state.
        /// </summary>
        private static NBContextMenu _instance = null;

        /// <summary>
        /// Set by Initialize and passed to frame recognition and to the form; it is null until
        /// Initialize runs.
        /// </summary>
        private RALRITIA.UI.Entity.FrameCollection _frames;
        private RALRITIA.UI.Entity.Frame _selectedFrame;
        private Presenter.Geometry.Point3D _framePosition;
        private Presenter.Geometry.Rectangle _frameRect;
        private RALRITIA.UI.Entity.Rotation _frameRotation;

        /// <summary>
        /// Set on every popup with exactly one picked object, even when it is not a frame; Click
        /// relies on _selectedFrame to decide whether to act.
        /// </summary>
        ObjectId _selectedID;

        public static NBContextMenu Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NBContextMenu();
                }
                return _instance;
            }
        }

        private NBContextMenu()
        {
        }

        public void Initialize()
        {
            _frames = RALRITIA.UI.Entity.FrameCollection.Instance;
            // The menu is registered for the BlockReference class only, so it shows only when such
            // an entity is right-clicked.
            var contextMenu = new Autodesk.AutoCAD.Windows.ContextMenuExtension { Title = RALRITIA.UI.Properties.Resources.main_menu_name };
            {
                var selectRegionItem = new Autodesk.AutoCAD.Windows.MenuItem(RALRITIA.UI.Properties.Resources.selectNameAndSize);
                contextMenu.MenuItems.Add(selectRegionItem);
                // Both handlers run on this one shared instance, so state cached in Popup is what
                // Click later reads.
                selectRegionItem.Click += new EventHandler(SelectRegion_Click);
            }
            contextMenu.Popup += new EventHandler(ContextMenu_Popup);
            Application.AddObjectContextMenuExtension(RXObject.GetClass(typeof(BlockReference)), contextMenu);
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            // Stale results from an earlier right-click are cleared first, so a failed or
            // non-frame pick leaves Click with nothing to act on.
            _selectedFrame = null;
            _framePosition = null;
            try
            {
                var menu = sender as ContextMenuExtension;
                if (menu != null)
                {
                    var doc = Application.DocumentManager.MdiActiveDocument;
                    var ed = doc.Editor;
                    // The item is found by its display text, which must match the resource string
                    // used when it was created; if no item matches, the method returns and the
                    // item's enabled state is left as it was.
                    var selectRegionItem = menu.MenuItems.FirstOrDefault(i => i.Text == RALRITIA.UI.Properties.Resources.selectNameAndSize);
                    if (selectRegionItem == null)
                    {
                        return;
                    }
                    PromptSelectionResult pickRes = ed.SelectImplied();
                    bool bEnable = false;
                    // Only a single picked object can enable the item; no selection or two or more
                    // objects leave bEnable false and the item disabled.
                    if (pickRes.Status == PromptStatus.OK && pickRes.Value.GetObjectIds().Length == 1)
                    {
                        var id = pickRes.Value.GetObjectIds()[0];
                        _selectedID = id;
                        if (id.IsNull == false)
                        {
                            // The object is opened for read only, so recognition never changes the
                            // drawing.
                            using (var tx = doc.Database.TransactionManager.StartTransaction())
                            using (var obj = tx.GetObject(id, OpenMode.ForRead))
                            {
                                {
                                    if (obj is BlockReference)
                                    {
                                        if (!bEnable)
                                        {
                                            ExtractFrame(obj, tx, ref bEnable);
                                        }
                                        tx.Commit();
                                    }
                                }
                            }
                        }
                    }

                    // Enabled only when ExtractFrame recognized a frame, for example one picked
                    // frame block gives true and one plain block gives false.
                    selectRegionItem.Enabled = bEnable;
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and reported, not rethrown, so the menu still shows; clearing
                // the cache makes a later Click return at once.
                Common.Logger.Default.Error("右键菜单弹出失败", ex);
                new RALRITIA.UI.Analytics.ExceptionAnalyticsItem(ex, "右键菜单弹出", true).UploadAsync();
                _selectedFrame = null;
                _framePosition = null;
            }

        }

        /// <summary>
        /// Sets bEnable to true only when the block is recognized as a frame and never resets it to
        /// false; the cached fields come from the out parameters of IsFrameBlock.
        /// </summary>
        private void ExtractFrame(DBObject ent, Transaction tx, ref bool bEnable)
        {
            if (ent is BlockReference == false)
            {
                return;
            }

            // Fills the cached frame, position, rotation and rectangle in one call; the frame scale
            // is discarded.
            if (Operation.DwgDatabase.IsFrameBlock(ent as BlockReference, _frames, tx, out _selectedFrame, out double scale, out _framePosition, out _frameRotation, out _frameRect))
            {
                bEnable = true;
            }

        }
        
        private void SelectRegion_Click(object sender, EventArgs e)
        {
            // No frame was recognized in the latest popup, so there is nothing to edit.
            if (_selectedFrame == null)
            {
                return;
            }

            // The frame's inner rectangle is hidden before the form opens, using the id cached
            // during the popup.
            Operation.SelectionOperation.Instance.HideRectInFrame(_selectedID);
            // Each click builds a new database helper and jigger for the form, together with the
            // frame data cached at popup time.
            Form form = new RALRITIA.UI.Window.SelectRegionForm(new Operation.DwgDatabase(), new Operation.Jigger(), _selectedFrame,_frames, _frameRect, _frameRotation);

            form.ShowInTaskbar = false;
            // ShowDialog blocks until the form closes; only then is the form disposed.
            form.ShowDialog();
            form.Dispose();
        }
    }

}
