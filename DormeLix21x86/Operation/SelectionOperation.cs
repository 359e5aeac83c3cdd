/*
 * Draws marker rectangles over the title and number areas of frame blocks while they are selected,
 * and erases them once they are no longer selected. A single shared instance subscribes to each
 * document's implied-selection event. On each event it compares the selection with the ids it kept
 * from the previous event, which gives two lists: newly selected and unselected. Both lists are
 * processed inside one transaction on the active drawing. Rectangles are added to the block
 * definition and tagged through an extension-dictionary Xrecord keyed by a marker string, and the
 * hiding step finds them again by that key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using RALRITIA.UI.Entity;
using DormeLix.Presenter.Geometry;
using System.Windows.Forms;
using DormeLix.Presenter;
using NB.Common;
using Autodesk.AutoCAD.Geometry;
using RALRITIA.UI.Analytics;

namespace DormeLix.Operation
{
    internal class SelectionOperation
    {
        private static SelectionOperation _instance;
        /// <summary>
        /// Created lazily on first access, so every document's handler shares the same instance and
        /// its selection list.
        /// </summary>
        public static SelectionOperation Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SelectionOperation();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Holds the selection from the previous event of each document; the handler reads the
        /// active one and compares and replaces only the ids of its drawing.
        /// </summary>
        private List<ObjectId> _selectedIDs = new List<ObjectId>();

        /// <summary>
        /// Expects an active document, since the handler is attached to it directly, and also hooks
        /// document creation and destruction so drawings opened later get the same handler.
        /// </summary>
        public void Initialize()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Removing before adding means a repeated call leaves only one handler on this
            // document, because delegates built from the same method and instance compare equal.
            try { doc.ImpliedSelectionChanged -= new EventHandler(Doc_ImpliedSelectionChanged); } catch { }
            doc.ImpliedSelectionChanged += new EventHandler(Doc_ImpliedSelectionChanged);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += DocumentManager_DocumentCreated;
        }

        /// <summary>
        /// Erases the marked rectangles from the definition of one block reference, using its own
        /// document lock and transaction; a failure is logged and reported instead of being thrown
        /// to the caller.
        /// </summary>
        public void HideRectInFrame(ObjectId id)
        {
            try
            {
                // Writing to the drawing from outside a command needs the document lock.
                using (Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
                {
                    using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
                    {
                        using (var blockRef = trans.GetObject(id, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.BlockReference)
                        {
                            TryHideNameAndNumberRect(blockRef, trans);                        
                            // Without the commit, disposing the transaction would roll back the
                            // erasures.
                            trans.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to HideRectInFrame:{0}", ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
            }
        }

        private void DocumentManager_DocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            // Removing first keeps a document from getting the handler twice.
            try { e.Document.ImpliedSelectionChanged -= new EventHandler(Doc_ImpliedSelectionChanged); } catch { }
            e.Document.ImpliedSelectionChanged += new EventHandler(Doc_ImpliedSelectionChanged);
        }

        private void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            // Detaching before the document goes away means no further selection events reach this
            // object for it.
            try { e.Document.ImpliedSelectionChanged -= new EventHandler(Doc_ImpliedSelectionChanged); } catch { }
        }

        /// <summary>
        /// Works on the active document rather than on the sender, and both reads the selection and
        /// writes rectangles under one lock.
        /// </summary>
        private void Doc_ImpliedSelectionChanged(object sender, EventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;            
            try
            {                
                using (DocumentLock documentLock = doc.LockDocument())
                {
                    PromptSelectionResult psRes = ed.SelectImplied();

                    List<ObjectId> newSelected = null;
                    List<ObjectId> unSelected = null;
                    // This has to run before _selectedIDs is replaced, because the comparison
                    // reads the ids from the previous event.
                    FindSelectedAndUnselected(psRes.Value, out newSelected, out unSelected);

                    // A null selection value means nothing is selected; every previously selected
                    // id of this drawing was already queued as unselected, so those are dropped.
                    // Ids of other drawings stay, as they are still selected there.
                    if (psRes.Value == null)
                    {
                        _selectedIDs.RemoveAll(id => id.Database == doc.Database);
                    }
                    else
                    {
                        // Example: the list held A and B of this drawing and C of another, and the
                        // selection is now B and D; the list becomes C, B, D, while the comparison
                        // gave D as new and A as unselected.
                        _selectedIDs = _selectedIDs.Where(id => id.Database != doc.Database).Concat(psRes.Value.GetObjectIds()).ToList();
                    }

                    // Both changes share one transaction, so a failure in either one discards
                    // both.
                    using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                    {
                        // The rectangles go into the block definition, not the reference, so every
                        // reference to that definition shows them.
                        AddRectForSelectedFrames(newSelected, trans);
                        RemoveRectForUnselectedFrames(unSelected, trans);

                        trans.Commit();
                    }
                }                
            }
            catch (Exception ex)
            {                
                Logger.Default.ErrorFormat("Fail to Display Title and Number Rectangle:{0}", ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
            }
            finally
            {
                // This runs even after an error, so whatever changes were committed appear on
                // screen.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.UpdateScreen();
                ed.UpdateScreen();
            }
        }

        /// <summary>
        /// Compares the current implied selection with the ids from the previous event. Ids present
        /// only now count as newly selected, ids present only before count as unselected, and ids
        /// in both are left alone so their rectangles are not drawn twice. Ids of other drawings are
        /// never unselected here, since this drawing's transaction cannot open them.
        /// </summary>
        private void FindSelectedAndUnselected(SelectionSet selectionSet, out List<ObjectId> selected, out List<ObjectId> unselected)
        {
            // Both lists are always created, and they stay empty when nothing changed.
            selected = new List<ObjectId>();
            unselected = new List<ObjectId>();
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;

            // A null set means nothing is selected, so every previous id of this drawing is
            // unselected.
            if (selectionSet == null)
            {
                unselected.AddRange(_selectedIDs.Where(id => id.Database == db));
                return;
            }
            var selectedFrameIDs = selectionSet.GetObjectIds();
            foreach (var id in _selectedIDs)
            {
                if (id.Database == db && !selectedFrameIDs.Contains(id)) unselected.Add(id);
            }
            foreach (var id in selectedFrameIDs)
            {
                // Ids of other drawings are in _selectedIDs as well, but they cannot match an id
                // of this drawing.
                if (!_selectedIDs.Contains(id)) selected.Add(id);
            }
        }

        private void AddRectForSelectedFrames(List<ObjectId> newSelected, Autodesk.AutoCAD.DatabaseServices.Transaction trans)
        {
            // Selected objects that are not block references come back null from the cast and are
            // skipped.
            foreach (var id in newSelected)
            {
                using (var blockRef = trans.GetObject(id, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.BlockReference)
                {
                    if (blockRef == null)
                    {
                        continue;
                    }
                    TryDisplayNameAndNumberRect(blockRef, trans);
                }
            }
        }

        private void RemoveRectForUnselectedFrames(List<ObjectId> unSelected, Autodesk.AutoCAD.DatabaseServices.Transaction trans)
        {
            foreach (var id in unSelected)
            {
                // Unselected ids are opened with the same transaction; non-block entities are
                // skipped.
                using (var blockRef = trans.GetObject(id, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.BlockReference)
                {
                    if (blockRef == null)
                    {
                        continue;
                    }
                    TryHideNameAndNumberRect(blockRef, trans);
                }
            }
        }

        /// <summary>
        /// Acts only when IsFrameBlock recognises the reference as a frame; it then asks the frame
        /// for local title and number rectangles for the reference's rotation.
        /// </summary>
        private void TryDisplayNameAndNumberRect(Autodesk.AutoCAD.DatabaseServices.BlockReference blockRef, Autodesk.AutoCAD.DatabaseServices.Transaction trans)
        {
            var color = DwgHelper.FrameColor;

            Frame frame;
            double scale;
            Point3D point;
            RALRITIA.UI.Entity.Rotation rotation;
            Rectangle defaultRect;
            bool isFrame = DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out frame, out scale, out point, out rotation, out defaultRect);
            if (isFrame)
            {
                using (var blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord)
                {
                    //title
                    var titleRect = frame.GetLocalTitleRect(defaultRect, rotation);
                    // Either rectangle may be null, and then only the other one is drawn.
                    if (titleRect != null)
                    {
                        AppendRectToBlockRef(titleRect, color, CommonParameters.TITLE_RECT_MARKER, blockTableRecord, trans);
                    }
                    //number
                    var numberRect = frame.GetLocalNumberRect(defaultRect, rotation);
                    if (numberRect != null)
                    {
                        AppendRectToBlockRef(numberRect, color, CommonParameters.NUMBER_RECT_MARKER, blockTableRecord, trans);
                    }

                    // Marks the reference so it redraws with the changed definition.
                    blockRef.RecordGraphicsModified(true);
                }
            }
        }

        /// <summary>
        /// Builds a closed rectangle at the given colour in definition coordinates and tags it so
        /// TryHideNameAndNumberRect can find it later.
        /// </summary>
        private void AppendRectToBlockRef(Rectangle rect, System.Drawing.Color color, string marker, Autodesk.AutoCAD.DatabaseServices.BlockTableRecord blockTableRecord, Transaction trans)
        {
            // Absolute differences make the size independent of corner order: LeftBottom (10,5)
            // with RightTop (4,25) gives width 6 and height 20.
            var width = Math.Abs(rect.RightTop.X - rect.LeftBottom.X);
            var height = Math.Abs(rect.RightTop.Y - rect.LeftBottom.Y);
            var rectPolyline = DwgHelper.GenerateRectangle(GeometryConverter.ToACPoint(rect.LeftBottom), width, height, color);
            blockTableRecord.AppendEntity(rectPolyline);
            // Registering the new polyline with the transaction lets the commit keep it and lets
            // its extension dictionary be opened below.
            trans.AddNewlyCreatedDBObject(rectPolyline, true);

            // The marker string serves as both the dictionary key and the Xrecord text, and the
            // hiding step checks only the key.
            rectPolyline.CreateExtensionDictionary();
            using (var dic = trans.GetObject(rectPolyline.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary)
            {
                Xrecord xrec = new Xrecord();
                ResultBuffer rb = new ResultBuffer();
                rb.Add(new TypedValue((int)DxfCode.Text, marker));
                xrec.Data = rb;
                dic[marker] = xrec;
                trans.AddNewlyCreatedDBObject(xrec, true);
            }
        }



        /// <summary>
        /// Scans every entity of the frame's block definition and erases the polylines tagged with
        /// either marker; untagged polylines and other entities stay.
        /// </summary>
        private void TryHideNameAndNumberRect(Autodesk.AutoCAD.DatabaseServices.BlockReference blockRef, Autodesk.AutoCAD.DatabaseServices.Transaction trans)
        {
            var color = DwgHelper.FrameColor;

            Frame frame;
            double scale;
            Point3D point;
            RALRITIA.UI.Entity.Rotation rotation;
            Rectangle defaultRect;
            bool isFrame = DwgDatabase.IsFrameBlock(blockRef, FrameCollection.Instance, trans, out frame, out scale, out point, out rotation, out defaultRect);
            if (isFrame)
            {
                using (var blockTableRecord = trans.GetObject(blockRef.BlockTableRecord, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)
                {
                    foreach (var id in blockTableRecord)
                    {
                        using (var poly = trans.GetObject(id, OpenMode.ForWrite) as Polyline)
                        {
                            if (poly == null) continue;
                            // A polyline with no extension dictionary cannot carry a marker, so it
                            // is skipped before any dictionary is opened.
                            if (poly.ExtensionDictionary.IsNull) continue;
                            using (var dic = trans.GetObject(poly.ExtensionDictionary, OpenMode.ForRead) as DBDictionary)
                            {
                                if (dic.Contains(CommonParameters.TITLE_RECT_MARKER) || dic.Contains(CommonParameters.NUMBER_RECT_MARKER))
                                {
                                    // The erase only takes effect when the caller commits the
                                    // transaction.
                                    poly.Erase();
                                }
                                blockRef.RecordGraphicsModified(true);
                            }
                        }
                    }
                }
            }
        }
    }
}
