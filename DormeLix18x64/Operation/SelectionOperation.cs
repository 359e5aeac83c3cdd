/*
 * Keeps title and number outline rectangles drawn inside frame blocks while those blocks are in
 * the pickfirst selection. Initialize hooks ImpliedSelectionChanged on the active document and on
 * each document created later. Each change compares the new selection with _selectedIDs, the
 * previous one, to find ids newly selected and newly unselected. Then, in one transaction, it adds
 * outlines for the first group and erases them for the second. Outlines are polylines appended to
 * the block definition and tagged with an extension-dictionary Xrecord under a marker key, which
 * is how they are found again. HideRectInFrame lets other code erase them for a single block.
 */
using System;
using System.Linq;
using DormeLix.Presenter.Geometry;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsSystem;
using Autodesk.AutoCAD.Runtime;
using RALRITIA.Common;
using RALRITIA.UI.Window;
using RALRITIA.UI.Entity;
using System.Collections.Generic;

using RALRITIA.UI.Interface;

namespace DormeLix.Operation
{
    class SelectionOperation
    {
        #region Member Variables
        private static SelectionOperation _instance;
        /// <summary>
        /// The selection as of the last change event, used as the baseline for the next comparison.
        /// It holds every selected id, not only frames.
        /// </summary>
        private List<ObjectId> _selectedIDs = new List<ObjectId>();
        #endregion

        #region Properties
        public static SelectionOperation Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SelectionOperation();
                }

                return (_instance);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Needs an active document. Removing before adding keeps a single handler on that document
        /// if Initialize runs again.
        /// </summary>
        public void Initialize()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            doc.ImpliedSelectionChanged -= new EventHandler(Doc_ImpliedSelectionChanged);
            doc.ImpliedSelectionChanged += new EventHandler(Doc_ImpliedSelectionChanged);

            Application.DocumentManager.DocumentToBeDestroyed += (DocumentManager_DocumentToBeDestroyed);
            Application.DocumentManager.DocumentCreated += (DocumentManager_DocumentCreated);
        }

        /// <summary>
        /// The document lock allows the write open when this runs outside a command, such as from a
        /// menu click. Failures are logged and swallowed.
        /// </summary>
        public void HideRectInFrame(ObjectId id)
        {
            try
            {
                using (DocumentLock doclock = Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    using (Transaction trans = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                    {
                        using (var blockRef = trans.GetObject(id, OpenMode.ForWrite) as BlockReference)
                        {
                            TryHideNameAndNumberRect(blockRef, trans);
                            trans.Commit();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to HideRectInFrame:{0}", ex);
            }

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gives each new document the same handler, removing first so it is never attached twice.
        /// </summary>
        void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            e.Document.ImpliedSelectionChanged -= new EventHandler(Doc_ImpliedSelectionChanged);
            e.Document.ImpliedSelectionChanged += new EventHandler(Doc_ImpliedSelectionChanged);
        }

        void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            e.Document.ImpliedSelectionChanged -= new EventHandler(Doc_ImpliedSelectionChanged);
        }

        /// <summary>
        /// Works on MdiActiveDocument rather than the sender. The whole update is logged and
        /// dropped on any exception.
        /// </summary>
        void Doc_ImpliedSelectionChanged(object sender, EventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            try
            {
                using (DocumentLock doclock = doc.LockDocument())
                {
                    PromptSelectionResult selRes = ed.SelectImplied();

                    List<ObjectId> selected;
                    List<ObjectId> unselected;
                    // Must run before _selectedIDs is replaced, because the comparison reads the
                    // old list. After the swap both lists would match and nothing would change.
                    FindSelectedAndUnselected(selRes.Value, out selected, out unselected);

                    // A null value means nothing is selected, so the baseline becomes empty.
                    if (selRes.Value == null)
                        _selectedIDs.Clear();
                    else
                        _selectedIDs = selRes.Value.GetObjectIds().ToList();

                    // RemoveRectForUnselectedFrames checks against _selectedIDs, which by now
                    // holds the new selection.
                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        AddRectForSelectedFrames(selected, trans);
                        RemoveRectForUnselectedFrames(unselected, trans);
                        trans.Commit();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to Display Title and Number Rectangle:{0}", ex);
            }
            finally
            {
                // Runs even after a failure, so outlines already added or erased are redrawn.
                Application.UpdateScreen();
                ed.UpdateScreen();
            }
        }

        //Find which (Frame)selected and unselected. 
        //(A Cross-window-selection may make both right side block selected and left side block unselected)
        void FindSelectedAndUnselected(SelectionSet selectionSet, out List<ObjectId> selected, out List<ObjectId> unselected)
        {
            selected = new List<ObjectId>();
            unselected = new List<ObjectId>();

            if (selectionSet == null)
            {
                unselected.AddRange(_selectedIDs);
                return;
            }

            var newSelIDs = selectionSet.GetObjectIds();

            foreach (var preSelID in _selectedIDs)
            {
                if (!newSelIDs.Contains(preSelID))
                    unselected.Add(preSelID);
            }

            foreach (var selID in newSelIDs)
            {
                if (!_selectedIDs.Contains(selID))
                    selected.Add(selID);
            }
        }

        /// <summary>
        /// Each id is opened for write. Ids that are not block references are skipped; frame checks
        /// happen in TryDisplayNameAndNumberRect.
        /// </summary>
        void AddRectForSelectedFrames(List<ObjectId> newSelected, Transaction trans)
        {
            foreach (var id in newSelected)
            {
                using (var blockRef = trans.GetObject(id, OpenMode.ForWrite) as BlockReference)
                {
                    if (blockRef == null)
                        continue;

                    TryDisplayNameAndNumberRect(blockRef, trans);
                }
            }
        }

        void RemoveRectForUnselectedFrames(List<ObjectId> unSelected, Transaction trans)
        {
            foreach (var id in unSelected)
            {
                // A frame erased while selected cannot be opened; it is passed over so the other
                // frames still lose their outlines.
                if (id.IsErased)
                    continue;

                using (var blockRef = trans.GetObject(id, OpenMode.ForWrite) as BlockReference)
                {
                    if (blockRef == null)
                        continue;

                    // A definition that a still selected reference shares keeps its outlines.
                    if (_selectedIDs.Any(selID => (trans.GetObject(selID, OpenMode.ForRead) as BlockReference)?.BlockTableRecord == blockRef.BlockTableRecord))
                        continue;

                    TryHideNameAndNumberRect(blockRef, trans);
                }
            }
        }

        /// <summary>
        /// The rectangles go into the block table record, so every reference to the same definition
        /// shows them, not only the selected one. Those already drawn there for another reference
        /// are erased first, so they are never doubled.
        /// </summary>
        void TryDisplayNameAndNumberRect(BlockReference blockRef, Transaction trans)
        {
            // Does nothing unless IsFrameBlock accepts the block. The title and number rectangles
            // are each optional. RecordGraphicsModified makes the reference redraw with its
            // changed definition.
            TryHideNameAndNumberRect(blockRef, trans);
            DwgDatabase dwgDB = new DwgDatabase();
            System.Drawing.Color color = DwgHelper.FrameColor;

            Frame frame;
            Point3D framePosition;
            Rotation frameRotation;
            Rectangle frameRect;
            if (dwgDB.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out frame, out framePosition, out frameRotation, out frameRect))
            {
                using (BlockTableRecord blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord)
                {
                    var frameTitleRect = frame.GetLocalTitleRect(frameRect, frameRotation);
                    if (frameTitleRect != null)
                        AppendRectToBlockRef(frameTitleRect, color, CommonParameters.TITLE_RECT_MARKER, blockTableRecord, trans);

                    var frameNumberRect = frame.GetLocalNumberRect(frameRect, frameRotation);
                    if (frameNumberRect != null)
                        AppendRectToBlockRef(frameNumberRect, color, CommonParameters.NUMBER_RECT_MARKER, blockTableRecord, trans);

                    blockRef.RecordGraphicsModified(true);
                }
            }
        }

        /// <summary>
        /// Width and height are absolute differences, so corner order does not affect size.
        /// Example: LeftBottom (0,0) and RightTop (40,-10) give 40 by 10, drawn from LeftBottom.
        /// </summary>
        void AppendRectToBlockRef(Rectangle rect, System.Drawing.Color color, string marker, BlockTableRecord blockTableRecord, Transaction trans)
        {
            var width = Math.Abs(rect.RightTop.X - rect.LeftBottom.X);
            var height = Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y);
            var ent = DwgHelper.GenerateRectangle(GeometryConverter.ToACPoint(rect.LeftBottom), width, height, color);

            blockTableRecord.AppendEntity(ent);
            trans.AddNewlyCreatedDBObject(ent, true);

            // The extension dictionary is created only after the entity is added to the database,
            // which creating it requires. The marker serves as both the dictionary key and the
            // Xrecord's text, and erasing checks only the key.
            ent.CreateExtensionDictionary();
            using (var dict = trans.GetObject(ent.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary)
            {
                var xrec = new Xrecord();
                var buffer = new ResultBuffer();
                buffer.Add(new TypedValue((int)DxfCode.Text, marker));

                xrec.Data = buffer;
                dict[marker] = xrec;
                trans.AddNewlyCreatedDBObject(xrec, true);
            }
        }

        /// <summary>
        /// Erases every polyline in the frame's block definition whose extension dictionary holds
        /// the title or number marker key; other entities are left alone.
        /// </summary>
        void TryHideNameAndNumberRect(BlockReference blockRef, Transaction trans)
        {
            // Acts only on blocks IsFrameBlock accepts. Each entity of the definition is opened
            // for write, but only polylines with an extension dictionary are examined.
            DwgDatabase dwgDB = new DwgDatabase();

            Frame frame;
            Point3D framePosition;
            Rotation frameRotation;
            Rectangle frameRect;
            System.Drawing.Color color = DwgHelper.FrameColor;

            if (dwgDB.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out frame, out framePosition, out frameRotation, out frameRect))
            {
                using (BlockTableRecord blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord)
                {
                    foreach (var entID in blockTableRecord)
                    {
                        using (var ent = trans.GetObject(entID, OpenMode.ForWrite) as Polyline)
                        {
                            if (ent == null)
                                continue;

                            if (ent.ExtensionDictionary.IsNull)
                                continue;

                            using (var dict = trans.GetObject(ent.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                            {
                                if (dict.Contains(CommonParameters.TITLE_RECT_MARKER) || dict.Contains(CommonParameters.NUMBER_RECT_MARKER))
                                    ent.Erase();

                                // Called for every polyline that has a dictionary, whether or not
                                // it was erased.
                                blockRef.RecordGraphicsModified(true);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
