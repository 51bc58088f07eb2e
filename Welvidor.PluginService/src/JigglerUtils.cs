/*
 * Runs an interactive move/scale/rotate of drawing entities, given as hexadecimal handle strings,
 * and reports whether it finished or was cancelled. Jigg locks the active document and opens the
 * entities for write in a transaction. It then calls Editor.Drag with a Jiggler repeatedly until
 * each enabled step (position, scale, rotation) has been picked. After each drag it steers the
 * jig's action to the next missing step. The transform is committed when all steps are done or on
 * the BasePoint keyword; other outcomes abort. Static flags record that a jig is running, so
 * CancelJiggling can send escapes to the command line from elsewhere.
 */
using System;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Windows;
using System.Windows.Media.Media3D;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Welvidor.GlobalEntities.Client.DataStructures;
using static Welvidor.PluginService.Jiggler;


using CadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
namespace Welvidor.PluginService
{
    public class JigglerUtils
    {
        /// <summary>
        /// The result of jiggling process.
        /// </summary>
        public enum JigglingResult
        {
            /// <summary>
            /// Jiggling process has been finished.
            /// </summary>
            JigglingResultOk,

            /// <summary>
            /// Jiggling has been cancelled by the user.
            /// </summary>
            JigglingResultCancelled
        }

        /// <summary>
        /// By true flag indicates the jiggling process is still going.
        /// </summary>
        private static bool mJigglingStarted = false;
        /// <summary>
        /// By true flag indicates the cancel of jiggling process is called.
        /// </summary>
        private static bool cancelCalled = false;

        public JigglerUtils()
        {
        }

        /// <summary>
        /// Returns JigglingResultCancelled on user cancel, on a second empty response, or on any
        /// exception, which is also shown in a message box. The static flags are reset on every
        /// exit.
        /// </summary>
        public static JigglingResult Jigg(AutocadHandles handles, Point3D position, bool positionEntity = true, bool scaleEntity = false, bool rotateEntity = true)
        {
            JigglingResult result = JigglingResult.JigglingResultOk;
            try
            {
                // Read once; after each drag it is compared with a fixed threshold to decide
                // whether a position pick should be discarded.
                int ComVersion = MagiCom.GetInstance().GetVersion();
                Autodesk.AutoCAD.ApplicationServices.Document acDoc = CadApp.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;

                // The lock spans the whole drag loop, so the entities can be opened for write and
                // transformed from this context.
                using (Autodesk.AutoCAD.ApplicationServices.DocumentLock loc = acDoc.LockDocument(DocumentLockMode.ProtectedAutoWrite, null, null, true))
                {
                    // The first action is the first enabled step in the order position, scale,
                    // rotation. With all three disabled the loop condition is false at once, so a
                    // single drag runs.
                    Jiggler HJig = new Jiggler(new Point3d(position.X, position.Y, position.Z), positionEntity, scaleEntity, rotateEntity);
                    HJig.WorldDrawCalled = 0;
                    // Set action of the Jiggler
                    if (positionEntity == true)
                    {
                        HJig.JigAction = Jiggler.JigglerAction.JigglerActionMove;
                    }
                    else if (scaleEntity == true)
                    {
                        HJig.JigAction = Jiggler.JigglerAction.JigglerActionScale;
                    }
                    else if (rotateEntity == true)
                    {
                        HJig.JigAction = Jiggler.JigglerAction.JigglerActionRotate;
                    }
                    else
                    {
                        HJig.JigAction = Jiggler.JigglerAction.JigglerActionMove;
                    }
                    // The first empty response only arms this flag; it is never cleared, so any
                    // later empty response cancels.
                    bool bEscapeOnCurrentDelta = false;
                    Transaction Tx = null;
                    // True on the first pass and after a keyword commit, so a new transaction is
                    // started and the entities are reopened.
                    bool loadObjectList = true;
                    do
                    {
                        mJigglingStarted = true;
                        try
                        {
                            if (loadObjectList)
                            {
                                Tx = acCurDb.TransactionManager.StartTransaction();
                                HJig.ClearEntities();
                                foreach (string handle in handles.GetHandlesList())
                                {
                                    // Determine the Object ID of the entity
                                    long longHandle = Convert.ToInt64(handle, 16);
                                    Handle entityHandle = new Handle(longHandle);
                                    ObjectId entityObjectId = acCurDb.GetObjectId(false, entityHandle, 0);
                                    // The cast throws if the handle refers to a non-entity object,
                                    // which the catch below turns into a cancel.
                                    Entity entity = (Entity)Tx.GetObject(entityObjectId, OpenMode.ForWrite);
                                    HJig.AddEntity(entity);
                                }
                                loadObjectList = false;
                            }
                            PromptResult DragPointResult = acDoc.Editor.Drag(HJig);
                            // With a version above the threshold, a drag that caused at most three
                            // redraws does not count as a position pick, so the loop asks for the
                            // location again.
                            if (HJig.WorldDrawCalled <= 3 && ComVersion > 20232000)
                            {
                                HJig.IsPositionSelected = false;
                            }
                            if (DragPointResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                            {
                                // Commits only when every enabled step has been picked. Otherwise
                                // the transaction stays open and is reused on the next pass. For
                                // example, with position and rotation enabled and only position
                                // picked, nothing is committed yet.
                                if ((positionEntity == false || HJig.IsPositionSelected == positionEntity)
                                    && (scaleEntity == false || HJig.IsScaleSelected == scaleEntity)
                                    && (rotateEntity == false || HJig.IsRotationSelected == rotateEntity))
                                {
                                    HJig.TransformEntities();
                                    Tx.Commit();
                                }
                            }
                            else if (DragPointResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Keyword)
                            {
                                if (DragPointResult.StringResult.CompareTo("BasePoint") == 0
                                    || DragPointResult.StringResult.CompareTo("\r") == 0)
                                {
                                    // The committed transform is permanent, so the entities are
                                    // reloaded in a new transaction on the next pass;
                                    // mRotationDone keeps the rotation from being applied again.
                                    HJig.TransformEntities();
                                    Tx.Commit();
                                    loadObjectList = true;
                                }
                            }
                            else if (DragPointResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.None)
                            {
                                if (bEscapeOnCurrentDelta == true)
                                {
                                    Tx.Abort();
                                    result = JigglingResult.JigglingResultCancelled;
                                    break;
                                }
                                else
                                {
                                    bEscapeOnCurrentDelta = true;
                                }
                            }
                            else
                            {
                                // Any other status, such as Cancel, discards all uncommitted
                                // changes.
                                Tx.Abort();
                                result = JigglingResult.JigglingResultCancelled;
                                break;
                            }
                            if (DragPointResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                            {
                                // Points the next drag at the first enabled step still missing, in
                                // the order position, scale, rotation.
                                if (positionEntity == true && ! HJig.IsPositionSelected)
                                    HJig.JigAction = Jiggler.JigglerAction.JigglerActionMove;
                                else if (scaleEntity == true && !HJig.IsScaleSelected)
                                    HJig.JigAction = Jiggler.JigglerAction.JigglerActionScale;
                                else if (rotateEntity == true && !HJig.IsRotationSelected)
                                    HJig.JigAction = Jiggler.JigglerAction.JigglerActionRotate;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Also reached when Tx is still null, if the transaction could not be
                            // started. The error is shown and the jiggling ends as cancelled.
                            Tx?.Abort();
                            result = JigglingResult.JigglingResultCancelled;
                            MessageBox.Show(ex.Message);
                            break;
                        }
                    }
                    // Loops until each enabled step is selected; a step that is disabled never
                    // holds the loop.
                    while((positionEntity == true && !HJig.IsPositionSelected)
                        || (scaleEntity == true && !HJig.IsScaleSelected)
                        || (rotateEntity == true && !HJig.IsRotationSelected));
                }
            }
            catch (System.Exception ex)
            {
                result = JigglingResult.JigglingResultCancelled;
                MessageBox.Show(ex.Message);
            }

            // Runs after both normal exit and the outer catch, so CancelJiggling becomes inert
            // once Jigg returns.
            mJigglingStarted = false;
            cancelCalled = false;
            return result;
        }
        /// <summary>
        /// Public method cancels the active jiggling process.
        /// </summary>
        public static void CancelJiggling()
        {
            // Sends two escape characters (ASCII 27) to the active document's command line, but
            // only while Jigg is running and cancelCalled is false.
            if (mJigglingStarted == true)
            { 
                Autodesk.AutoCAD.ApplicationServices.Document acDoc = CadApp.DocumentManager.MdiActiveDocument;

                if (cancelCalled == false)
                    acDoc.SendStringToExecute(((char)27).ToString() + ((char)27).ToString(), false, false, false);
            }
        }

    }
}
