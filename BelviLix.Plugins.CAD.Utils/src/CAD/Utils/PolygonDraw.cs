/*
 * Draws a closed polygon edge by edge. StartPolygonDraw takes a start point, then repeatedly drags
 * a LineJigger from the last point; each accepted edge is added to model space at once and
 * recorded in LineEntities. Drawing ends when a point lands back on the start, when an empty
 * response closes the outline with a final edge, or when a cancel erases the recorded lines.
 */
using System.Collections.Generic;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using System.Windows.Media.Media3D;

namespace BelviLix.Plugins.CAD.Utils
{
    public class PolygonDraw
    {
        /// <summary>
        /// Returns null if no start point is picked, an empty list after a cancel, and otherwise
        /// one point per edge start. Picking A, B, C and then A, or picking A, B, C and pressing
        /// Enter, both give edges AB, BC, CA and points A, B, C.
        /// </summary>
        public List<Point3D> StartPolygonDraw(string message)
        {
            Editor ed = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = HostApplicationServices.WorkingDatabase;

            List<Point3D> points = new List<Point3D>();

            // Prompt for the start point
            PromptPointResult prp1 = ed.GetPoint(message);
            if (prp1.Status != PromptStatus.OK)
            {
                return null;
            }

            Point3d startPt = prp1.Value;
            // The start point transformed by the current UCS matrix; it is compared with each edge
            // end and used as the end of the closing edge.
            Point3d ptGuid = startPt;
            ptGuid = ptGuid.TransformBy(Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);
            bool contains = true;
            while (contains)
            {
                // startPt is held in UCS terms between passes, so the new line is transformed by
                // the UCS matrix before dragging.
                Line mtmpLine = new Line(startPt, startPt); //temporary line
                mtmpLine.TransformBy(Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);

                // Create our jig
                LineJigger jigger = new LineJigger(mtmpLine);
                PromptResult pdr = ed.Drag(jigger);
                // Check the prompt result
                if (pdr.Status == PromptStatus.OK)
                {
                    //save permanent line
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl = (BlockTable)acTrans.GetObject(acCurDb.BlockTableId,
                                                                            OpenMode.ForRead);
                        BlockTableRecord acBlkTblRec =
                            (BlockTableRecord)acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                                OpenMode.ForWrite);
                        acBlkTblRec.AppendEntity(jigger.LineEntity);
                        acTrans.AddNewlyCreatedDBObject(jigger.LineEntity, true);
                        acTrans.Commit();
                    }

                    LineEntities.Add(jigger.LineEntity);

                    points.Add(BelviLix.Plugins.CAD.Utils.ACADUtils.AcadPointToDotNetPoint(jigger.LineEntity.StartPoint));
                    // The end is compared with ptGuid first, then turned back into UCS terms for
                    // the next pass. The continue skips the dispose and exit below, because this
                    // line now belongs to the drawing.
                    startPt = jigger.LineEntity.EndPoint; //end point is the start point of the next line
                    if (ptGuid.IsEqualTo(startPt))
                    {
                        contains = false;
                    }
                    //untransform the point
                    startPt = startPt.TransformBy(Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.Inverse());
                    continue;
                }
                else if (pdr.Status == PromptStatus.None)
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl = (BlockTable)acTrans.GetObject(acCurDb.BlockTableId,
                                                                               OpenMode.ForRead);

                        BlockTableRecord acBlkTblRec =
                            (BlockTableRecord)acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                                OpenMode.ForWrite);

                        // Transformed again so the closing edge runs from the last end to ptGuid;
                        // that last end is recorded as the final point.
                        startPt = startPt.TransformBy(Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem);

                        //draw a line from the last point back to the start point
                        Line mtmpLine1 = new Line(startPt, ptGuid);
                        acBlkTblRec.AppendEntity(mtmpLine1);
                        acTrans.AddNewlyCreatedDBObject(mtmpLine1, true);
                        acTrans.Commit();

                        LineEntities.Add(mtmpLine1);

                        points.Add(BelviLix.Plugins.CAD.Utils.ACADUtils.AcadPointToDotNetPoint(startPt));
                        Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.Regen();
                    }
                }
                else if (pdr.Status == PromptStatus.Cancel)
                {
                    //remove all existing entities
                    BelviLix.Plugins.CAD.Utils.ACADUtils.DeleteEntities(LineEntities);
                    points.Clear();
                }
                // Reached only when the drag was not accepted, so this temporary line was not
                // added to the drawing.
                mtmpLine.Dispose();
                contains = false;
            }
            for (int i = 0; i < points.Count; i++)
            {
                // Every collected point, whichever way the loop ended, goes through
                // ACADUtils.TransformByUCS before being returned.
                points[i] = BelviLix.Plugins.CAD.Utils.ACADUtils.TransformByUCS(points[i]);
            }
            return points;
        }

        public List<Entity> LineEntities { get; set; } = new List<Entity>();
    }
}
