/*
 * Runs interactive drag sessions in the active drawing. Jigg loads entities by hex handle into a
 * Jiggler inside a transaction and drives it through a move phase, then a rotate phase, and
 * commits the final transform only once both are picked. CancelJiggling can be called while such a
 * session runs and relies on the static flags that Jigg sets and clears. StartRectangularJig asks
 * for a first corner and drags a RectangularJig for the opposite one. It returns the corners as
 * Media3D points and can add them to the current space as a closed polyline.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using Teigha.Geometry;
using System.Windows;

namespace BelviLix.Plugins.CAD.Utils
{
    public class JigglerUtils
    {
        /// <summary>
        /// Callers spell the success in several ways; they share its value.
        /// </summary>
        public enum JigglingResult
        {
            JigglingResultOk,
            OK = JigglingResultOk,
            AllGood = JigglingResultOk,
            ManualSelection = JigglingResultOk,
            /// <summary>
            /// Takes the value 1, the next integer after the aliases of 0, so it is the only result
            /// that differs from success.
            /// </summary>
            JigglingResultCancelled
        }

        /// <summary>
        /// True from the first pass of Jigg's drag loop until Jigg returns; CancelJiggling does
        /// nothing while it is false.
        /// </summary>
        private static bool jigglinStarted;
        private static bool cancelCalled;

        /// <summary>
        /// One transaction stays open across drags until a commit. Cancelled is returned on a
        /// second empty response, on any other status that is neither OK nor a keyword, or on an
        /// exception; the first two cases abort the open transaction.
        /// </summary>
        public static JigglingResult Jigg(BelviLix.Plugins.CAD.AcadHandlesList handles, Point3D basePoint, double? heightLevelMm = null)
        {
            bool allowContainerTransform = true;
            JigglingResult result = JigglingResult.JigglingResultOk;
            try
            {
                Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor Editor = acDoc.Editor;
                using (DocumentLock l = acDoc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true))
                {
                    Jiggler jigger = new Jiggler(new Teigha.Geometry.Point3d(basePoint.X, basePoint.Y, basePoint.Z))
                    {
                        JigAction = Jiggler.JigglerAction.JigglerActionMove
                    };

                    // The first empty response is tolerated; a second one cancels the session.
                    bool cancelUsed = false;
                    Transaction tr = null;
                    // Starts true so the first pass opens a transaction and loads the entities; it
                    // is set again after a keyword commit so the next pass reloads them in a fresh
                    // transaction.
                    bool updateReferences = true;

                    while (true)
                    {
                        jigglinStarted = true;
                        try
                        {
                            PromptResult acPosResult;
                            if (updateReferences)
                            {
                                tr = acCurDb.TransactionManager.StartTransaction();
                                jigger.ClearEntities();

                                foreach (var handleStr in handles.GetHandlesList())
                                {
                                    // Handle strings are parsed as base 16, so "1A2" gives 418.
                                    // Each entity is opened for write in the current transaction
                                    // and handed to the jig.
                                    Handle jigglerHandle = new Handle(Convert.ToInt64(handleStr, 16));
                                    ObjectId id = acCurDb.GetObjectId(false, jigglerHandle, 0);
                                    Entity e = (Entity)tr.GetObject(id, OpenMode.ForWrite);
                                    jigger.AddEntity(e);
                                }
                                updateReferences = false;
                            }
                            acPosResult = Editor.Drag(jigger);

                            if (acPosResult.Status == PromptStatus.OK)
                            {
                                if (jigger.IsPositionSelected && jigger.IsRotationSelected)
                                {
                                    using (ViewTableRecord view = Editor.GetCurrentView())
                                    {
                                        Vector3d normal = view.ViewDirection;
                                        normal = normal.GetNormal();
                                        // A view direction at right angles to Z (within 1e-10
                                        // rad), such as a front view, turns off the container
                                        // transform; a plan view along Z (angle 0) keeps it on.
                                        if (Math.Abs(normal.GetAngleTo(Vector3d.ZAxis) - (Math.PI / 2.0)) < 1E-10)
                                            allowContainerTransform = false;
                                    }
                                    // Only this final transform receives the height level. After
                                    // the commit, the check below the try exits the loop.
                                    jigger.TransformEntities(allowContainerTransform, heightLevelMm);
                                    tr.Commit();
                                }
                            }
                            else if (acPosResult.Status == PromptStatus.Keyword)
                            {
                                // The BasePoint keyword or a bare carriage return commits the
                                // current transform without container handling, and the next pass
                                // starts a new transaction on the same handles.
                                if (acPosResult.StringResult.CompareTo("BasePoint") == 0 || acPosResult.StringResult.CompareTo("\r") == 0)
                                {
                                    jigger.TransformEntities(false);
                                    tr.Commit();
                                    updateReferences = true;
                                }
                            }
                            else if (acPosResult.Status == PromptStatus.None)
                            {
                                if (cancelUsed)
                                {
                                    tr.Abort();
                                    result = JigglingResult.JigglingResultCancelled;
                                    break;
                                }
                                else
                                {
                                    cancelUsed = true;
                                }
                            }
                            else
                            {
                                // Any other status, such as Cancel, aborts the transaction so that
                                // none of the pending changes are kept.
                                tr.Abort();
                                result = JigglingResult.JigglingResultCancelled;
                                break;
                            }
                            // The phase is move until a position is picked, then rotate until a
                            // rotation is picked.
                            if (acPosResult.Status == PromptStatus.OK && !jigger.IsPositionSelected)
                                jigger.JigAction = Jiggler.JigglerAction.JigglerActionMove;
                            else if (acPosResult.Status == PromptStatus.OK && !jigger.IsRotationSelected)
                                jigger.JigAction = Jiggler.JigglerAction.JigglerActionRotate;
                        }
                        catch (System.Exception ex)
                        {
                            // An exception inside the loop aborts the open transaction and ends
                            // the session as cancelled after showing the message.
                            tr.Abort();
                            result = JigglingResult.JigglingResultCancelled;
                            MessageBox.Show(ex.Message);
                            break;
                        }
                        if (jigger.IsPositionSelected && jigger.IsRotationSelected)
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                result = JigglingResult.JigglingResultCancelled;
                MessageBox.Show(ex.Message);
            }
            // Runs on every exit path, including both catches, so CancelJiggling sees no active
            // session afterwards.
            jigglinStarted = false;
            cancelCalled = false;
            return result;
        }

        /// <summary>
        /// Queues two escape characters as command input on the active document to interrupt the
        /// drag inside Jigg; it does nothing when no session is active.
        /// </summary>
        public static void CancelJiggling()
        {
            if (!jigglinStarted)
                return;
            Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (!cancelCalled)
                acDoc.SendStringToExecute("\x1b\x1b", false, false, false);
        }

        /// <summary>
        /// Returns null, with createdRect null, when the first point is not picked or the drag is
        /// cancelled; otherwise it returns the jig's corners in order. With createFinalRect false
        /// nothing is written, because the transaction is disposed without a commit.
        /// </summary>
        public static List<Point3D> StartRectangularJig(string firstPrompt, string secondPrompt, bool createFinalRect, ref Polyline createdRect)
        {
            List<Point3D> points = new List<Point3D>();
            createdRect = null;

            try
            {
                Database acCurDb = HostApplicationServices.WorkingDatabase;
                Editor editor = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

                PromptPointOptions ppo = new PromptPointOptions(firstPrompt);
                PromptPointResult res2 = editor.GetPoint(ppo);

                if (res2.Status != PromptStatus.OK) return null;

                RectangularJig jig = new RectangularJig(res2.Value, secondPrompt);
                PromptResult res3 = editor.Drag(jig);

                if (res3.Status == PromptStatus.Cancel)
                    return null;

                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    BlockTableRecord blkrec = (BlockTableRecord)acTrans.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite);
                    Polyline polyLine = new Polyline();
                    polyLine.SetDatabaseDefaults();

                    //add vertexes to polyline
                    for (int i = 0; i < jig.Corners.Count; i++)
                    {

                        Point3d acPoint = jig.Corners[i];

                        if (createFinalRect)
                        {
                            // Only X and Y become vertices, at index i, with the database's
                            // default polyline width at both ends; the Z of each corner is
                            // dropped.
                            Point2d polylinePoint = new Point2d(acPoint.X, acPoint.Y);
                            polyLine.AddVertexAt(i, polylinePoint, 0.0, acCurDb.Plinewid, acCurDb.Plinewid);
                        }

                        points.Add(BelviLix.Plugins.CAD.Utils.ACADUtils.AcadPointToDotNetPoint(acPoint));
                    }

                    if (createFinalRect)
                    {
                        polyLine.Closed = true;
                        // The flat outline is moved by the jig's UCS matrix before it is added to
                        // the drawing.
                        polyLine.TransformBy(jig.UCS);
                        blkrec.AppendEntity(polyLine);
                        acTrans.AddNewlyCreatedDBObject(polyLine, true);
                        acTrans.Commit();
                        createdRect = polyLine;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Callers receive a plain System.Exception that carries only the original message.
                throw new System.Exception(ex.Message);
            }
            return points;
        }
    }
}
