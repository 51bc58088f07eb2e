/*
 * Provides an AutoCAD drag jig that previews and then applies a move, scale and rotation to a list
 * of entities. The caller adds entities and calls Editor.Drag. On each sample, Sampler routes to
 * the prompt for the current JigAction. That prompt either stores a picked value and sets its
 * "selected" flag, or switches JigAction on a keyword, so the next sample asks for something else.
 * WorldDraw previews the stored displacement and rotation, and TransformEntities bakes them into
 * the entities. The mRotationDone flag is set by TransformEntities and cleared by the scale and
 * rotate prompts, so an applied rotation is not previewed or applied a second time.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;


namespace Welvidor.PluginService
{
    public class Jiggler : DrawJig
    {
        /// <summary>
        /// Entities added by the caller; the jig draws and transforms them but never opens, closes
        /// or disposes them.
        /// </summary>
        private List<Autodesk.AutoCAD.DatabaseServices.Entity> mEntities = new List<Autodesk.AutoCAD.DatabaseServices.Entity>();
        JigglerAction mJigglerAction = JigglerAction.JigglerActionMove;
        /// <summary>
        /// Current target point in world coordinates; it is also the pivot for scaling and
        /// rotation.
        /// </summary>
        Autodesk.AutoCAD.Geometry.Point3d mDisplacementPoint = new Point3d(0, 0, 0);
        double mScaleFactor = 1;
        double mRotationAngle = 0;
        /// <summary>
        /// Point the displacement is measured from; it is replaced when the user picks a new base
        /// point.
        /// </summary>
        Autodesk.AutoCAD.Geometry.Point3d mBasePointBeforeSelection = new Point3d(0, 0, 0);
        private bool mPositionSelected = false;
        private bool mScaleSelected = false;
        private bool mRotationSelected = false;
        private bool mRotationDone = false;
        private bool mBasePointSelected = false;
        /// <summary>
        /// These three flags decide which keywords each prompt offers and which steps
        /// TransformEntities applies.
        /// </summary>
        bool mPositionFeature = true;
        bool mScaleFeature = false;
        bool mRotateFeature = true;
        public Jiggler(Autodesk.AutoCAD.Geometry.Point3d StartPoint, bool positionEntity, bool scaleEntity, bool rotateEntity)
        {
            mBasePointBeforeSelection = StartPoint;
            // Only the displacement point is mapped through the UCS, so under a non-world UCS the
            // first preview is already offset from the start point; under the world UCS the offset
            // is zero.
            mDisplacementPoint = StartPoint.TransformBy(UCS);
            mPositionFeature = positionEntity;
            mScaleFeature = scaleEntity;
            mRotateFeature = rotateEntity;
        }
        public bool IsPositionSelected
        {
            get { return mPositionSelected; }
            set { mPositionSelected = value; }
        }
        public bool IsScaleSelected
        {
            get { return mScaleSelected; }
            set { mScaleSelected = value; }
        }
        public bool IsRotationSelected
        {
            get { return mRotationSelected; }
        }
        public bool IsBasePointSelected
        {
            get { return mBasePointSelected; }
        }
        public JigglerAction JigAction
        {
            get { return mJigglerAction; }
            set { mJigglerAction = value; }
        }
        /// <summary>
        /// Counts WorldDraw calls; the caller resets it to 0 and reads it after a drag.
        /// </summary>
        public int WorldDrawCalled
        {
            get;
            set;
        }
        public void AddEntity(Autodesk.AutoCAD.DatabaseServices.Entity ent)
        {
            mEntities.Add(ent);
        }
        public void ClearEntities()
        {
            mEntities.Clear();
        }
        /// <summary>
        /// Reads the active document's editor on every access, so a document must be active
        /// whenever the jig draws, samples or transforms.
        /// </summary>
        private Matrix3d UCS
        {
            get
            {
                return Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            }
        }
        /// <summary>
        /// Always returns true and draws nothing while a base point is being picked. Scale is not
        /// part of the preview; only displacement and (until applied) rotation are.
        /// </summary>
        protected override bool WorldDraw(Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw)
        {
            WorldDrawCalled++;
            if (mJigglerAction != JigglerAction.JigglerActionBasePoint)
            {
                Matrix3d transformation = Matrix3d.Displacement(mBasePointBeforeSelection.GetVectorTo(mDisplacementPoint));
                Autodesk.AutoCAD.GraphicsInterface.WorldGeometry geom = draw.Geometry;
                if (mJigglerAction != JigglerAction.JigglerActionBasePoint && !mRotationDone)
                {
                    Matrix3d Rotate = Matrix3d.Rotation(mRotationAngle, Vector3d.ZAxis.TransformBy(UCS), mDisplacementPoint);
                    // Rotate.PostMultiplyBy(transformation) moves first, then rotates about the
                    // new position. Example with world UCS: base (0,0,0), target (10,0,0), 90°: a
                    // vertex at (1,0,0) goes to (11,0,0), then to (10,1,0).
                    transformation = Rotate.PostMultiplyBy(transformation);
                }

                if (geom != null)
                {
                    geom.PushModelTransform(transformation);
                    foreach (var v in mEntities)
                        geom.Draw(v);
                    geom.PopModelTransform();
                }
            }

            return true;
        }

        /// <summary>
        /// Point prompt for the target location; it also offers keywords to switch to the other
        /// enabled steps or to base point picking.
        /// </summary>
        protected SamplerStatus SamplerActionMove(JigPrompts prompts)
        {
            JigPromptPointOptions joRelPoint = new JigPromptPointOptions("\nDisplacement point:");

            if (mScaleFeature == true)
                joRelPoint.Keywords.Add("Scale");
            if (mRotateFeature == true)
                joRelPoint.Keywords.Add("Rotation");
            joRelPoint.Keywords.Add("BasePoint");
            // A hidden but enabled keyword; the caller treats it like BasePoint and commits the
            // current transform.
            joRelPoint.Keywords.Add("\r", "", "", false, true);
            // Only this prompt accepts an empty response, so pressing Enter here is what returns a
            // None status to the caller.
            joRelPoint.UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates | UserInputControls.GovernedByUCSDetect | UserInputControls.UseBasePointElevation;
            joRelPoint.UseBasePoint = false;
            PromptPointResult prRelPoint = prompts.AcquirePoint(joRelPoint);
            if (prRelPoint.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Keyword)
            {

                var keyword = prRelPoint.StringResult;
                switch (keyword)
                {
                    case "Scale":
                        mJigglerAction = JigglerAction.JigglerActionScale;
                        IsScaleSelected = false;
                        break;
                    case "Rotation":
                        mRotationSelected = false;
                        mJigglerAction = JigglerAction.JigglerActionRotate;
                        break;
                    case "BasePoint":
                        mJigglerAction = JigglerAction.JigglerActionBasePoint;
                        mBasePointSelected = false;
                        break;
                    default:
                        break;
                }
                // Any keyword clears the position flag, so the location must be picked again
                // before the caller's loop can end.
                IsPositionSelected = false;
                return SamplerStatus.OK;
            }
            else if (prRelPoint.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                // A pick within Tolerance.Global.EqualPoint of the current point returns NoChange
                // and leaves IsPositionSelected as it was, so there is no redraw.
                if ((mDisplacementPoint - prRelPoint.Value).Length > Tolerance.Global.EqualPoint)
                {
                    mDisplacementPoint = prRelPoint.Value;
                    IsPositionSelected = true;
                    return SamplerStatus.OK;
                }
            }
            else
            {
                return SamplerStatus.Cancel;
            }

            return SamplerStatus.NoChange;
        }

        /// <summary>
        /// Scale is read with a distance prompt based at the displacement point: the number typed,
        /// or the distance to the picked point, is the scale factor.
        /// </summary>
        protected SamplerStatus SamplerActionScale(JigPrompts prompts)
        {
            JigPromptDistanceOptions joScale = new JigPromptDistanceOptions("\nScale:");
            if (mPositionFeature == true)
                joScale.Keywords.Add("Displacement");
            if (mRotateFeature == true)
                joScale.Keywords.Add("Rotate");
            joScale.Keywords.Add("BasePoint");
            joScale.Keywords.Add("\r", "", "", false, true);
            joScale.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.GovernedByUCSDetect | UserInputControls.UseBasePointElevation;
            // The distance is measured from the displacement point, so a point picked 2 units away
            // gives a factor of 2.
            joScale.BasePoint = mDisplacementPoint;
            // Clearing mRotationDone here lets a rotation already applied by TransformEntities
            // take part again in the preview and the next transform.
            mRotationDone = false;
            joScale.UseBasePoint = true;
            PromptDoubleResult prScale = prompts.AcquireDistance(joScale);
            if (prScale.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Keyword)
            {

                var keyword = prScale.StringResult;
                switch (keyword)
                {
                    case "Displacement":
                        mJigglerAction = JigglerAction.JigglerActionMove;
                        IsPositionSelected = false;
                        break;
                    case "Rotate":
                        mJigglerAction = JigglerAction.JigglerActionRotate;
                        mRotationSelected = false;
                        break;
                    case "BasePoint":
                        mJigglerAction = JigglerAction.JigglerActionBasePoint;
                        mBasePointSelected = false;
                        break;
                    default:
                        break;
                }
                return SamplerStatus.OK;
            }
            if (prScale.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {

                // A value equal to the current factor still counts as a choice (flag set) but
                // returns NoChange. For example, typing 1 while the factor is 1 marks scale as
                // selected without a redraw.
                if (Math.Abs(Math.Abs(mScaleFactor - prScale.Value)) > Tolerance.Global.EqualPoint)
                {
                    mScaleFactor = prScale.Value;
                    IsScaleSelected = true;
                    return SamplerStatus.OK;
                }
                else
                {
                    IsScaleSelected = true;
                }
            }
            else
            {
                return SamplerStatus.Cancel;
            }

            return SamplerStatus.NoChange;
        }
        /// <summary>
        /// Angle prompt based at the displacement point; the value is passed to Matrix3d.Rotation
        /// unchanged.
        /// </summary>
        protected SamplerStatus SamplerActionRotate(JigPrompts prompts)
        {
            JigPromptAngleOptions joRotate = new JigPromptAngleOptions("\nRotation angle:");
            if (mPositionFeature == true)
                joRotate.Keywords.Add("Displacement");
            if (mScaleFeature == true)
                joRotate.Keywords.Add("Scale");
            joRotate.Keywords.Add("BasePoint");
            joRotate.Keywords.Add("\r", "", "", false, true);
            joRotate.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.GovernedByUCSDetect | UserInputControls.UseBasePointElevation;
            joRotate.BasePoint = mDisplacementPoint;
            mRotationDone = false;
            joRotate.UseBasePoint = true;
            PromptDoubleResult prRotate = prompts.AcquireAngle(joRotate);
            if (prRotate.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Keyword)
            {

                var keyword = prRotate.StringResult;
                switch (keyword)
                {
                    case "Displacement":
                        mJigglerAction = JigglerAction.JigglerActionMove;
                        IsPositionSelected = false;
                        break;
                    case "Scale":
                        mJigglerAction = JigglerAction.JigglerActionScale;
                        IsScaleSelected = false;
                        break;
                    case "BasePoint":
                        mJigglerAction = JigglerAction.JigglerActionBasePoint;
                        mBasePointSelected = false;
                        break;
                    default:
                        break;
                }
                return SamplerStatus.OK;
            }
            if (prRotate.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {

                // Same rule as scaling: an angle equal to the current one within tolerance marks
                // rotation as selected but returns NoChange.
                if (Math.Abs(Math.Abs(mRotationAngle - prRotate.Value)) > Tolerance.Global.EqualPoint)
                {
                    mRotationAngle = prRotate.Value;
                    mRotationSelected = true;
                    return SamplerStatus.OK;
                }
                else
                {
                    mRotationSelected = true;
                }
            }
            else
            {
                return SamplerStatus.Cancel;
            }

            return SamplerStatus.NoChange;
        }

        /// <summary>
        /// Point prompt for a new base point; it has no NoChange branch, so every accepted pick
        /// sets the base and the flag.
        /// </summary>
        protected SamplerStatus SamplerActionBasePoint(JigPrompts prompts)
        {
            JigPromptPointOptions joBasePoint = new JigPromptPointOptions("\nBase point:");

            if (mPositionFeature == true)
                joBasePoint.Keywords.Add("Displacement");
            if (mScaleFeature == true)
                joBasePoint.Keywords.Add("Scale");
            if (mRotateFeature == true)
                joBasePoint.Keywords.Add("Rotation");
            joBasePoint.Keywords.Add("\r", "", "", false, true);
            joBasePoint.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.GovernedByUCSDetect | UserInputControls.UseBasePointElevation;
            PromptPointResult prBasePoint = prompts.AcquirePoint(joBasePoint);
            if (prBasePoint.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Keyword)
            {

                var keyword = prBasePoint.StringResult;
                switch (keyword)
                {
                    case "Displacement":
                        mJigglerAction = JigglerAction.JigglerActionMove;
                        IsPositionSelected = false;
                        break;
                    case "Scale":
                        mJigglerAction = JigglerAction.JigglerActionScale;
                        IsScaleSelected = false;
                        break;
                    case "Rotation":
                        mRotationSelected = false;
                        mJigglerAction = JigglerAction.JigglerActionRotate;
                        break;
                    default:
                        break;
                }
                return SamplerStatus.OK;
            }
            else if (prBasePoint.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
            {
                // Moving the base point changes the displacement vector, which is measured from
                // here to mDisplacementPoint.
                mBasePointBeforeSelection = prBasePoint.Value;
                mBasePointSelected = true;
                return SamplerStatus.OK;
            }
            else
            {
                return SamplerStatus.Cancel;
            }
        }
        /// <summary>
        /// Returns NoChange for an action value outside the four handled cases.
        /// </summary>
        protected override SamplerStatus Sampler(Autodesk.AutoCAD.EditorInput.JigPrompts prompts)
        {
            if (mJigglerAction == JigglerAction.JigglerActionMove)
            {
                return SamplerActionMove(prompts);
            }
            else if (mJigglerAction == JigglerAction.JigglerActionScale)
            {
                return SamplerActionScale(prompts);
            }
            else if (mJigglerAction == JigglerAction.JigglerActionRotate)
            {
                return SamplerActionRotate(prompts);
            }
            else if (mJigglerAction == JigglerAction.JigglerActionBasePoint)
            {
                return SamplerActionBasePoint(prompts);
            }
            return SamplerStatus.NoChange;
        }

        /// <summary>
        /// Composes displacement, then scaling, then rotation, each pivoting on the displacement
        /// point, and applies the result to every entity in place. The caller commits or aborts the
        /// transaction that opened them.
        /// </summary>
        public void TransformEntities()
        {
            // Starts from identity, so a step that is off leaves the entities as they are.
            Matrix3d mat = Matrix3d.Identity;
            if (mPositionFeature == true)
            {
                // The displacement keeps the picked point's Z, as the preview does. For example,
                // base (0,0,5) and pick (10,0,5) give vector (10,0,0).
                Autodesk.AutoCAD.Geometry.Point3d displacement = new Autodesk.AutoCAD.Geometry.Point3d(mDisplacementPoint.X, mDisplacementPoint.Y, mDisplacementPoint.Z);
                mat = Matrix3d.Displacement(mBasePointBeforeSelection.GetVectorTo(displacement));
            }
            if (mScaleFeature == true)
            {
                // Scaling follows the displacement, about the displacement point as the rotation
                // below; the factor is 1 until one is picked.
                mat = Matrix3d.Scaling(mScaleFactor, mDisplacementPoint).PostMultiplyBy(mat);
            }
            // After the rotation is applied once, mRotationDone blocks it here and in WorldDraw
            // until a scale or rotate prompt clears the flag again.
            if (mRotateFeature == true && mRotationDone == false)
            {
                Matrix3d Rotate = Matrix3d.Rotation(mRotationAngle, Vector3d.ZAxis.TransformBy(UCS), mDisplacementPoint);
                // Example with world UCS, no scaling: base (0,0,0), target (10,0,0), angle 90°: a
                // vertex at (1,0,0) ends at (10,1,0).
                mat = Rotate.PostMultiplyBy(mat);
                mRotationDone = true;
            }

            foreach (var v in mEntities)
                v.TransformBy(mat);
        }

        /// <summary>
        /// Values start at 1; Sampler and WorldDraw compare against these named members.
        /// </summary>
        public enum JigglerAction
        {
            JigglerActionMove = 1,
            JigglerActionRotate = 2,
            JigglerActionBasePoint = 3,
            JigglerActionScale = 4
        };
    }
}
