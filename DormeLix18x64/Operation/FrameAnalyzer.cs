/*
 * Reads a placed frame out of the active drawing into a FrameAnalysisData record. Analyze wraps
 * InternalAnalyze and turns any exception into a Fail result that carries the message.
 * InternalAnalyze checks the input and records the drawing name, the host version and a checksum.
 * Then, in one transaction, it picks the non-frame block reference nearest the frame position,
 * reads its attribute tags, and gathers lines and text from its definition, moved into world
 * coordinates, plus loose text crossing the frame's window. Coordinates are rounded to two
 * decimals before storing, and ClassifyLines and ComputeIntersectionPoints sort lines into
 * horizontal and vertical sets and intersect them.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using NB.Common;
using RALRITIA.UI.Entity;
using RALRITIA.UI.Interface;
using DormeLix.Presenter.Geometry;
using System;
using System.Collections.Generic;

namespace DormeLix.Operation
{
    class FrameAnalyzer : IFrameAnalyzer
    {
        /// <summary>
        /// Never throws: a failure anywhere below, including the validation and lookup exceptions
        /// raised on purpose in InternalAnalyze, comes back as a Fail result rather than an
        /// exception.
        /// </summary>
        public FrameAnalysisData Analyze(FrameBlock frameBlock)
        {
            try
            {
                return InternalAnalyze(frameBlock);
            }
            catch (Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to analyze frame: {0}", ex);
                // A fresh record is returned on failure, so fields filled before the exception
                // (drawing name, attributes and so on) are not passed back.
                FrameAnalysisData data = new FrameAnalysisData();
                data.Result = FrameAnalysisData.AnalysisResult.Fail;
                data.ErrorMsg = ex.Message;
                return data;
            }
        }

        FrameAnalysisData InternalAnalyze(FrameBlock frameBlock)
        {
            // Result is set to Success only at the very end, after every extraction step has run
            // without throwing.
            FrameAnalysisData result = new FrameAnalysisData();
            // A null block, frame or position is turned into an exception so that Analyze reports
            // it as a normal Fail result.
            if(!Valid(frameBlock))
            {
                throw new Exception("Invalid frameBlock.");
            }
            Logger.Default.DebugFormat("Begin to analyze:{0}", frameBlock.Name);
            Document doc = Application.DocumentManager.MdiActiveDocument;
            result.DwgName = doc.Name;
            result.FrameName = frameBlock.Name;
            result.ACADVer = Application.Version.ToString();
            result.MD5 = UtilityHelper.GetFileMD5(doc.Name);
            DwgDatabase dwgDatabase = new DwgDatabase();
            // The transaction is started first, so the block reference found below stays open
            // in it while it is read.
            using (Transaction tran = doc.Database.TransactionManager.StartTransaction())
            {
                // Null means no candidate reference lay closer than the search limit used in
                // FindNearestBlockRef.
                BlockReference blockRef = FindNearestBlockRef(frameBlock, dwgDatabase);
                if(blockRef==null)
                {
                    throw new Exception("Cannot find block reference.");
                }
                result.Attributes = ExtractAttributes(blockRef, tran);
                List<TextData> texts;
                List<Line3D> lines;
                ExtractContent(blockRef, frameBlock, dwgDatabase, tran, out texts, out lines);
                Logger.Default.DebugFormat("Number of texts: {0}", texts.Count);
                Logger.Default.DebugFormat("Number of lines: {0}", lines.Count);
                // Rounding runs after ExtractContent, so the rounded values are world coordinates;
                // for texts only the position is rounded.
                lines.ForEach(l => DoubleConvert.TwoDigit(l));
                texts.ForEach(t => DoubleConvert.TwoDigit(t.Position));
                result.Texts = texts;
                result.Lines = lines;
            }
            result.Result = FrameAnalysisData.AnalysisResult.Success;
            Logger.Default.DebugFormat("End to analyze:{0}", frameBlock.Name);
            return result;
        }

        bool Valid(FrameBlock frameBlock)
        {
            if(frameBlock==null || frameBlock.Frame==null || frameBlock.Position==null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Linear scan over all block references that skips frame blocks, so the frame's own
        /// insertion cannot be chosen. Because the comparison is strict, ties keep the first
        /// reference found. Only references closer than 1000000 drawing units can win; for
        /// references at distances 50 and 20 the one at 20 is returned.
        /// </summary>
        BlockReference FindNearestBlockRef(FrameBlock frameBlock, DwgDatabase dwgDatabase)
        {
            double minDist = 1000000;
            BlockReference result = null;
            foreach(BlockReference br in dwgDatabase.FindAllBlockReference())
            {
                if(br.IsFrameBlock())
                {
                    continue;
                }

                double dist = br.Position.ToNBPoint().Distance(frameBlock.Position);
                if(dist<minDist)
                {
                    minDist = dist;
                    result = br;
                }
            }
            Logger.Default.DebugFormat("Block Ref Distance: {0}", minDist);
            return result;
        }

        /// <summary>
        /// Attribute ids that do not open as AttributeReference are skipped; entries keep the order
        /// of the reference's AttributeCollection.
        /// </summary>
        List<AttributeData> ExtractAttributes(BlockReference blockRef, Transaction trans)
        {
            var list = new List<AttributeData>();
            foreach(ObjectId objectId in blockRef.AttributeCollection)
            {
                AttributeReference attrRef = trans.GetObject(objectId, OpenMode.ForRead) as AttributeReference;
                if (attrRef!=null)
                {
                    list.Add(new AttributeData()
                    {
                        Tag = attrRef.Tag,
                        Text = attrRef.TextString
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Block content fills the output lists first, and the window content is appended to those
        /// same lists, so block items always come before loose ones.
        /// </summary>
        void ExtractContent(BlockReference blockRef, FrameBlock frameBlock, DwgDatabase dwgDatabase, Transaction tran, 
            out List<TextData> texts, out List<Line3D> lines)
        {
            ExtractContentFromBlock(blockRef, dwgDatabase, tran, out texts, out lines);
            List<TextData> otherTexts;
            List<Line3D> otherLines;
            ExtractContentOutOfBlock(frameBlock, dwgDatabase, tran, out otherTexts, out otherLines);
            texts.AddRange(otherTexts);
            lines.AddRange(otherLines);
        }

        /// <summary>
        /// Gathers loose text lying in or crossing the frame rectangle. Only text is collected
        /// here, so the lines list is returned empty. The positions are already world coordinates
        /// and are not transformed.
        /// </summary>
        void ExtractContentOutOfBlock(FrameBlock frameBlock, DwgDatabase dwgDatabase, Transaction tran, 
            out List<TextData> texts, out List<Line3D> lines)
        {
            lines = new List<Line3D>();
            texts = new List<TextData>();
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The "<or" and "or>" operator pair makes the filter accept either entity type. Block
            // references do not match, so text inside the referenced block, which is gathered
            // separately, is not picked up again.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "MTEXT"),
                new TypedValue((int)DxfCode.Start, "TEXT"),
                new TypedValue((int)DxfCode.Operator, "or>")
            });
            // As with other Editor window selections, only entities in the current view can be
            // selected.
            PromptSelectionResult selResult = ed.SelectCrossingWindow(frameBlock.LeftBottom().ToACPoint(), frameBlock.RightTop().ToACPoint(), filter);
            // Any status other than OK, including an empty selection, leaves both lists empty.
            if(selResult.Status== PromptStatus.OK)
            {
                foreach(SelectedObject so in selResult.Value)
                {
                    using (DBObject obj = tran.GetObject(so.ObjectId, OpenMode.ForRead))
                    {
                        if(obj is DBText)
                        {
                            var t = obj as DBText;
                            texts.Add(new TextData()
                            {
                                Text = t.TextString,
                                Position = t.Position.ToNBPoint()
                            });
                        }
                        else if(obj is MText)
                        {
                            var t = obj as MText;
                            texts.Add(new TextData()
                            {
                                Text = t.GetText(),
                                Position = t.Location.ToNBPoint()
                            });
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Collects lines and text from the referenced block's definition and then maps every point
        /// into world coordinates. Entity types other than those tested here, including nested
        /// block references, are ignored.
        /// </summary>
        void ExtractContentFromBlock(BlockReference blockRef, DwgDatabase dwgDatabase, Transaction tran, 
            out List<TextData> texts, out List<Line3D> lines)
        {
            texts = new List<TextData>();
            lines = new List<Line3D>();
            using (BlockTableRecord btr = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
            {
                       
                    foreach (ObjectId objId in btr)
                    {
                        using (DBObject obj = tran.GetObject(objId, OpenMode.ForRead))
                        {
                            if (obj is Line)
                            {
                                lines.Add((obj as Line).ToNBLine());
                            }
                            else if (obj is Polyline)
                            {
                                Polyline pl = obj as Polyline;
                                // A polyline with n vertices gives n-1 segments, plus one closing
                                // segment when Closed is set. A closed 4-vertex rectangle gives 3
                                // + 1 = 4 lines. Bulge values are not read, so each segment is the
                                // straight chord between its vertices.
                                for (int i = 0; i < pl.NumberOfVertices - 1; i++)
                                {
                                    Point3d pt1 = pl.GetPoint3dAt(i);
                                    Point3d pt2 = pl.GetPoint3dAt(i + 1);
                                    lines.Add(new Line3D()
                                    {
                                        Start = pt1.ToNBPoint(),
                                        End = pt2.ToNBPoint()
                                    });
                                }
                                if (pl.Closed)
                                {
                                    lines.Add(new Line3D()
                                    {
                                        Start = pl.GetPoint3dAt(pl.NumberOfVertices-1).ToNBPoint(),
                                        End = pl.GetPoint3dAt(0).ToNBPoint()
                                    });
                                }
                            }
                            else if (obj is AttributeDefinition)
                            {
                                string text;
                                // The displayed value comes from the matching attribute in this
                                // reference rather than the definition's default; definitions with
                                // no match are dropped, and continue still disposes obj through
                                // the using.
                                if (!dwgDatabase.FindAttributeText(obj as AttributeDefinition, blockRef.AttributeCollection, tran, out text))
                                {
                                    continue;
                                }
                                texts.Add(new TextData()
                                {
                                    Text = text,
                                    Position = (obj as AttributeDefinition).Position.ToNBPoint()
                                });
                            }
                            else if (obj is DBText)
                            {
                                texts.Add((obj as DBText).ToNBText());
                            }
                            else if (obj is MText)
                            {
                                texts.Add((obj as MText).ToNBText());
                            }
                        }


                    }
                
            }
            // Definition coordinates are taken to the world by the reference's block transform: its
            // insertion point, rotation and scale.
            Matrix3d blockTransform = blockRef.BlockTransform;
            // Example: a definition point (10,0) in a reference inserted at (100,100) with
            // rotation 90° and scale 1 becomes (0,10) after rotation and (100,110) after
            // translation.
            texts.ForEach(t => t.Position = t.Position.ToACPoint().TransformBy(blockTransform).ToNBPoint());
            lines.ForEach(l =>
            {
                l.Start = l.Start.ToACPoint().TransformBy(blockTransform).ToNBPoint();
                l.End = l.End.ToACPoint().TransformBy(blockTransform).ToNBPoint();
            });
        }

        /// <summary>
        /// Splits lines into vertical and horizontal sets, within tolerance on the matching
        /// coordinate, and normalises each so that Start holds the smaller value, with Z set to 0.
        /// The vertical test runs first, so a near-zero-length line lands in verticalLines, and
        /// lines matching neither test are dropped. Example: (5,10)-(5.4,2) with tolerance 1
        /// becomes vertical (5,2,0)-(5,10,0).
        /// </summary>
        void ClassifyLines(List<Line3D> lines, out List<Line3D> horizonLines, out List<Line3D> verticalLines, double tolerance=1)
        {
            verticalLines = new List<Line3D>();
            horizonLines = new List<Line3D>();
            foreach (Line3D l in lines)
            {
                if (UtilityHelper.DoubleEqual(l.Start.X, l.End.X, tolerance))
                {
                    double minY = Math.Min(l.Start.Y, l.End.Y);
                    double maxY = Math.Max(l.Start.Y, l.End.Y);
                    Line3D line = new Line3D()
                    {
                        Start = new Point3D(l.Start.X, minY, 0),
                        End = new Point3D(l.Start.X, maxY, 0)
                    };
                    verticalLines.Add(line);
                }
                else if (UtilityHelper.DoubleEqual(l.Start.Y, l.End.Y, tolerance))
                {
                    double minX = Math.Min(l.Start.X, l.End.X);
                    double maxX = Math.Max(l.Start.X, l.End.X);

                    Line3D line = new Line3D()
                    {
                        Start = new Point3D(minX, l.Start.Y,0),
                        End = new Point3D(maxX, l.End.Y,0)
                    };
                    horizonLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Tests every horizontal against every vertical line. The candidate point takes the
        /// vertical's X and the horizontal's Y and is kept when it lies inside both spans within
        /// tol. The span checks rely on Start ≤ End as produced by ClassifyLines. Example:
        /// horizontal (0,5)-(10,5) and vertical (3,0)-(3,8) give (3,5). Points are not merged, so
        /// overlapping lines yield repeated points.
        /// </summary>
        List<Point3D> ComputeIntersectionPoints(List<Line3D> horizonLines, List<Line3D> verticalLines, double tol = 1)
        {
            List<Point3D> ptList = new List<Point3D>();
            foreach (Line3D horz in horizonLines)
            {
                foreach (Line3D vert in verticalLines)
                {
                    Point3D ptIntersect = new Point3D()
                    {
                        X = vert.Start.X,
                        Y = horz.Start.Y,
                        Z = vert.Start.Z
                    };
                    if (UtilityHelper.DoubleLargerEqual(ptIntersect.X, horz.Start.X, tol) &&
                        UtilityHelper.DoubleLessEqual(ptIntersect.X, horz.End.X, tol) &&
                        UtilityHelper.DoubleLargerEqual(ptIntersect.Y, vert.Start.Y, tol) &&
                        UtilityHelper.DoubleLessEqual(ptIntersect.Y, vert.End.Y, tol))
                    {
                        ptList.Add(ptIntersect);
                    }
                }
            }
            return ptList;
        }


    }
}
