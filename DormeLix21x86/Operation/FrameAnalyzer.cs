/*
 * Extracts the content of a drawing frame from the active AutoCAD document into a
 * FrameAnalysisData. Analyze calls InternalAnalyze, which picks the block reference nearest the
 * frame's position, reads its attribute tag/text pairs, and collects lines and texts from the
 * block definition (moved into world coordinates) plus TEXT and MTEXT entities crossing the
 * frame's rectangle. All coordinates are rounded to two decimals through DoubleConvert before the
 * data is returned. ClassifyLines and ComputeIntersectionPoints split lines into horizontal and
 * vertical ones and find where those cross. All reads go through the one transaction that
 * InternalAnalyze opens, and the helpers receive it as a parameter.
 */
using DormeLix.Operation;
using RALRITIA.UI.Entity;
using DormeLix.Presenter.Geometry;
using RALRITIA.UI.Interface;
using RALRITIA;
using RALRITIA.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using RALRITIA.UI.Analytics;

namespace DormeLix.Operation
{
    /// <summary>
    /// Exception that carries the FrameBlock it concerns as well as a message.
    /// </summary>
    class NBPrintException : Exception
    {
        public FrameBlock Block { get; private set; }
        public NBPrintException(FrameBlock block, string msg):base(msg)
        {
            Block = block;
        }
    }

    class FrameAnalyzer : IFrameAnalyzer
    {        
        /// <summary>
        /// Never lets an exception escape: any failure is logged and reported, and a result with
        /// Result set to Fail and ErrorMsg set to the exception message is returned in its place.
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
                // The upload is started and not awaited, so the failure result is returned without
                // waiting for it.
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                return new FrameAnalysisData() { Result = FrameAnalysisData.AnalysisResult.Fail, ErrorMsg = ex.Message };
            }            
        }

        /// <summary>
        /// The steps run in a fixed order: validate, collect document info, then find the block
        /// reference and read its content inside one transaction. Any failure throws, and Analyze
        /// turns it into an error result.
        /// </summary>
        private FrameAnalysisData InternalAnalyze(FrameBlock frameBlock)
        {
            // Filled in step by step. Result becomes Success only after every step has passed, so
            // a throw part way leaves it to Analyze's catch.
            FrameAnalysisData data = new FrameAnalysisData();
            // A false result throws here, so Analyze returns Fail with the message "Invalid
            // frameBlock."
            if(!Valid(frameBlock))
            {
                throw new Exception("Invalid frameBlock.");
            }
            Logger.Default.DebugFormat("Begin to analyze:{0}", frameBlock.Name);
            Document doc = Application.DocumentManager.MdiActiveDocument;
            data.DwgName = doc.Name;
            data.FrameName = frameBlock.Name;
            data.ACADVer = Application.Version.ToString();
            // The hash is computed from the file named by doc.Name.
            data.MD5 = UtilityHelper.GetFileMD5(doc.Name);
            // The same DwgDatabase instance serves both the block reference search and the
            // attribute text lookup inside ExtractContentFromBlock.
            DwgDatabase dwgDatabase = new DwgDatabase();
            // Every object is opened ForRead. The transaction is never committed, so nothing in
            // the drawing is changed. It also holds the block references the search opens.
            using (Transaction tran = doc.Database.TransactionManager.StartTransaction())
            {
                // Null when no candidate lies closer than the starting bound in
                // FindNearestBlockRef. That case ends the analysis with an exception.
                BlockReference blockRef = FindNearestBlockRef(frameBlock, dwgDatabase);
                if(blockRef == null)
                {
                    throw new Exception("Cannot find block reference.");
                }
                data.Attributes = ExtractAttributes(blockRef, tran);                                                
                ExtractContent(blockRef, frameBlock, dwgDatabase, tran, out List<TextData> texts, out List<Line3D> lines);
                Logger.Default.DebugFormat("Number of texts: {0}", texts.Count);
                Logger.Default.DebugFormat("Number of lines: {0}", lines.Count);                
                // Rounding changes the objects in place. Only text positions are rounded, and the
                // text strings are left untouched.
                lines.ForEach(l => l.TwoDigit());                
                texts.ForEach(t => t.Position.TwoDigit());
                data.Texts = texts;
                data.Lines = lines;                
            }
            data.Result = FrameAnalysisData.AnalysisResult.Success;
            Logger.Default.DebugFormat("End to analyze:{0}", frameBlock.Name);
            return data;
        }

        private bool Valid(FrameBlock frameBlock)
        {
            // All three of the block, its Frame and its Position must be non-null. Anything less
            // counts as invalid.
            if(frameBlock == null || frameBlock.Frame == null || frameBlock.Position == null)
            {
                return false;
            }
            return true;
        }

        private BlockReference FindNearestBlockRef(FrameBlock frameBlock, DwgDatabase dwgDatabase)
        {
            // Starting bound: a reference at a distance of 1,000,000 or more is never chosen. If
            // every candidate is that far, the method returns null and the log shows 1000000.
            double minDistance = 1000000;
            BlockReference res = null;
            foreach(var blockRef in dwgDatabase.FindAllBlockReference())
            {
                // References for which IsFrameBlock(null) is true are skipped, so the frame cannot
                // match itself.
                if(blockRef.IsFrameBlock(null))
                {
                    continue;
                }
                Point3D position = blockRef.Position.ToNBPoint();
                double distance = position.Distance(frameBlock.Position);
                // The strict comparison keeps the first reference found on a tie. With distances
                // 5, 3, 3 the first one at 3 wins.
                if(distance < minDistance)
                {
                    minDistance = distance;
                    res = blockRef;
                }
            }            
            Logger.Default.DebugFormat("Block Ref Distance: {0}", minDistance);
            return res;
        }

        private List<AttributeData> ExtractAttributes(BlockReference blockRef, Transaction trans)
        {
            List<AttributeData> list = new List<AttributeData>();
            // Entries that do not open as AttributeReference are skipped. The rest keep the order
            // of the collection.
            foreach(var objId in blockRef.AttributeCollection)
            {
                var attRef = trans.GetObject((ObjectId)objId, OpenMode.ForRead) as AttributeReference;
                if(attRef != null)
                {
                    list.Add(new AttributeData() { Tag = attRef.Tag, Text=attRef.TextString});
                }
            }
            return list;
        }        

        private void ExtractContent(BlockReference blockRef, FrameBlock frameBlock, DwgDatabase dwgDatabase, Transaction tran, out List<TextData> texts, out List<Line3D> lines)
        {
            // Block content comes first and the texts found in the window are appended after it.
            // ExtractContentOutOfBlock never adds lines, so the appended line list is always
            // empty.
            ExtractContentFromBlock(blockRef, dwgDatabase, tran, out texts, out lines);
            ExtractContentOutOfBlock(frameBlock, dwgDatabase, tran, out var tmpTexts, out var tmpLines);
            texts.AddRange(tmpTexts);
            lines.AddRange(tmpLines);
        }

        private void ExtractContentOutOfBlock(FrameBlock frameBlock, DwgDatabase dwgDatabase, Transaction tran, 
            out List<TextData> texts, out List<Line3D> lines)
        {
            lines = new List<Line3D>();
            texts = new List<TextData>();
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Matches entities whose DXF type is MTEXT or TEXT.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "MTEXT"),
                new TypedValue((int)DxfCode.Start, "TEXT"),
                new TypedValue((int)DxfCode.Operator, "or>")
            });
            // The crossing window takes entities that lie inside the rectangle from LeftBottom to
            // RightTop or cross its edges. Any status other than OK leaves both lists empty.
            PromptSelectionResult selectionRes = ed.SelectCrossingWindow(frameBlock.LeftBottom().ToACPoint(), frameBlock.RightTop().ToACPoint(), filter);
            if (selectionRes.Status == PromptStatus.OK)
            {
                foreach (SelectedObject selObj in selectionRes.Value)
                {
                    // Unlike the block content, these positions are not transformed, because they
                    // are taken directly from the selected entities.
                    using (var obj = tran.GetObject(selObj.ObjectId, OpenMode.ForRead))
                    {
                        if (obj is DBText)
                        {
                            var dbText = obj as DBText;
                            var ele = new TextData()
                            {
                                Text = dbText.TextString,
                                Position = dbText.Position.ToNBPoint()
                            };
                            texts.Add(ele);
                        }
                        else if (obj is MText)
                        {
                            var mtext = obj as MText;
                            // MText.GetText returns the text without its formatting codes, unlike
                            // Contents.
                            string text = mtext.GetText();
                            var ele = new TextData()
                            {
                                Text = text,
                                Position = mtext.Location.ToNBPoint()
                            };
                            texts.Add(ele);
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
        }

        private void ExtractContentFromBlock(BlockReference blockRef, DwgDatabase dwgDatabase, Transaction tran, 
            out List<TextData> texts, out List<Line3D> lines)
        {
            texts = new List<TextData>();
            lines = new List<Line3D>();
            // Entities of the block definition are read in the block's own coordinates and
            // transformed at the end of the method.
            using (BlockTableRecord btr = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord)
            {
                foreach (var id in btr)
                {
                    using (var obj = tran.GetObject(id, OpenMode.ForRead))
                    {
                        if (obj is Autodesk.AutoCAD.DatabaseServices.Line)
                        {
                            lines.Add((obj as Autodesk.AutoCAD.DatabaseServices.Line).ToNBLine());
                            continue;
                        }
                        if (obj is Polyline)
                        {
                            Polyline pl = obj as Polyline;
                            // A polyline with n vertices gives n-1 straight segments, plus one
                            // from the last vertex back to the first when Closed. A closed
                            // 4-vertex polyline yields 4 lines. Segments are taken vertex to
                            // vertex, so arc segments become straight chords.
                            for (int i = 0; i < pl.NumberOfVertices-1; ++i)
                            {
                                var p0 = pl.GetPoint3dAt(i);
                                var p1 = pl.GetPoint3dAt(i + 1);
                                lines.Add(new Line3D() { Start = p0.ToNBPoint(), End = p1.ToNBPoint() });
                            }
                            if (pl.Closed)
                            {
                                lines.Add(new Line3D() { Start = pl.GetPoint3dAt(pl.NumberOfVertices - 1).ToNBPoint(), End = pl.GetPoint3dAt(0).ToNBPoint() });
                            }
                            continue;
                        }
                        else if (obj is AttributeDefinition)
                        {
                            // The text shown comes from the matching attribute on the reference,
                            // found through FindAttributeText. The position comes from the
                            // definition. When no match is found, the definition adds nothing.
                            if(dwgDatabase.FindAttributeText(obj as AttributeDefinition, blockRef.AttributeCollection, tran, out var text, out var bounds))
                            {
                                texts.Add(new TextData() { Text = text, Position = (obj as AttributeDefinition).Position.ToNBPoint()});
                            }                            
                            continue;
                        }
                        else if(obj is DBText)
                        {
                            texts.Add((obj as DBText).ToNBText());
                        }
                        else if(obj is MText)
                        {
                            texts.Add((obj as MText).ToNBText());
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            // Block-local coordinates are moved into world coordinates with the reference's
            // insertion point and rotation. This covers both texts and line ends.
            var pos = blockRef.Position.ToNBPoint();
            var rot = blockRef.GetNBRotation();
            texts.ForEach(t => t.Position = t.Position.LocalToWCS(pos, rot));
            lines.ForEach(l =>
            {
                l.Start = l.Start.LocalToWCS(pos, rot);
                l.End = l.End.LocalToWCS(pos, rot);
            });
        }

        /// <summary>
        /// Keeps only lines whose X or Y values agree within the tolerance, as judged by
        /// UtilityHelper.DoubleEqual. Vertical is tested first, so a line shorter than the
        /// tolerance both ways counts as vertical. Output lines have Z set to 0 and Start at the
        /// smaller coordinate. With tolerance 1, the line (0,0)-(0.5,10) becomes the vertical line
        /// (0,0)-(0,10). Lines at other angles are dropped.
        /// </summary>
        private void ClassifyLines(List<Line3D> lines, out List<Line3D> horizonLines, out List<Line3D> verticalLines, double tolerance=1.0)
        {
            verticalLines = new List<Line3D>();
            horizonLines = new List<Line3D>();
            foreach (var line in lines)
            {
                if (UtilityHelper.DoubleEqual(line.Start.X, line.End.X, tolerance))
                {
                    var minY = Math.Min(line.Start.Y, line.End.Y);
                    var maxY = Math.Max(line.Start.Y, line.End.Y);
                    var vertiLine = new Line3D()
                    {
                        Start = new Point3D(line.Start.X, minY, 0.0),
                        End = new Point3D(line.Start.X, maxY, 0.0),
                    };
                    verticalLines.Add(vertiLine);
                }
                else if (UtilityHelper.DoubleEqual(line.Start.Y, line.End.Y, tolerance))
                {
                    var minX = Math.Min(line.Start.X, line.End.X);
                    var maxX = Math.Max(line.Start.X, line.End.X);
                    var horiLine = new Line3D()
                    {
                        Start = new Point3D(minX, line.Start.Y, 0.0),
                        End = new Point3D(maxX, line.End.Y, 0.0)
                    };
                    horizonLines.Add(horiLine);
                }
            }
        }

        /// <summary>
        /// Expects lines from ClassifyLines, with Start at or below End. Each pair gives a
        /// candidate at the vertical line's X and the horizontal line's Start.Y. The candidate is
        /// kept when it falls within both spans, widened by tol. For the horizontal line
        /// (0,5)-(10,5) and the vertical line (3,0)-(3,8), the result is (3,5). Every pair is
        /// tested, so overlapping lines can yield repeated points.
        /// </summary>
        private List<Point3D> ComputeIntersectionPoints(List<Line3D> horizonLines, List<Line3D> verticalLines, double tol=1.0)
        {            
            var intersection = new List<Point3D>();
            foreach (var horiLine in horizonLines)
            {
                foreach (var vertLine in verticalLines)
                {
                    var p = new Point3D(vertLine.Start.X, horiLine.Start.Y, vertLine.Start.Z);
                    if (UtilityHelper.DoubleLargerEqual(p.X, horiLine.Start.X, tol) && 
                        UtilityHelper.DoubleLessEqual(p.X, horiLine.End.X, tol) &&
                        UtilityHelper.DoubleLargerEqual(p.Y, vertLine.Start.Y, tol) &&
                        UtilityHelper.DoubleLessEqual(p.Y, vertLine.End.Y, tol))
                    {
                        intersection.Add(p);
                    }
                }
            }
            return intersection;            
        }
    }

    /// <summary>
    /// Rounds coordinates by formatting with "0.00" and parsing the result back, both in the
    /// current culture. For example, 3.14159 becomes 3.14 and 2.718 becomes 2.72.
    /// </summary>
    static class DoubleConvert
    {
        public static void TwoDigit(this Line3D line)
        {
            TwoDigit(line.Start);
            TwoDigit(line.End);
        }

        public static void TwoDigit(this Point3D pt)
        {
            // Each axis is set separately, and all three are rounded, including Z.
            pt.X = Convert.ToDouble(pt.X.ToString("0.00"));
            pt.Y = Convert.ToDouble(pt.Y.ToString("0.00"));
            pt.Z = Convert.ToDouble(pt.Z.ToString("0.00"));
        }        
    }    
}
