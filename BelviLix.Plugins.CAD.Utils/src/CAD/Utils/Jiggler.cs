using System.Collections.Generic;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace BelviLix.Plugins.CAD.Utils
{
    /// <summary>
    /// Drags a set of entities: a move step picks the position the base point goes to, a rotate
    /// step picks the angle about the current UCS Z axis at that position. JigglerUtils.Jigg runs
    /// the steps and calls TransformEntities when they are chosen.
    /// </summary>
    public class Jiggler : DrawJig
    {
        public enum JigglerAction
        {
            JigglerActionMove,
            JigglerActionRotate
        }

        private readonly List<Entity> entities = new List<Entity>();
        private readonly Vector3d ucsZAxis;
        private Point3d basePoint;
        private Point3d position;
        private double angle;
        private bool basePointAsked;

        public Jiggler(Point3d basePoint)
        {
            this.basePoint = basePoint;
            position = basePoint;
            ucsZAxis = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem.CoordinateSystem3d.Zaxis;
        }

        public JigglerAction JigAction { get; set; }

        public bool IsPositionSelected { get; private set; }

        public bool IsRotationSelected { get; private set; }

        public void ClearEntities()
        {
            entities.Clear();
        }

        public void AddEntity(Entity entity)
        {
            entities.Add(entity);
        }

        /// <summary>
        /// Moves the entities from the base point to the chosen position and turns them by the
        /// chosen angle. With allowContainerTransform and a height level, the position keeps the
        /// X and Y that were picked and takes the height level as Z. The transformed state becomes
        /// the new start: the base point is the position and the angle 0.
        /// </summary>
        public void TransformEntities(bool allowContainerTransform, double? heightLevelMm = null)
        {
            Point3d target = position;
            if (allowContainerTransform && heightLevelMm.HasValue)
                target = new Point3d(position.X, position.Y, heightLevelMm.Value);
            Matrix3d transform = CurrentTransform(target);
            foreach (Entity entity in entities)
                entity.TransformBy(transform);
            basePoint = target;
            position = target;
            angle = 0;
        }

        /// <summary>
        /// Move: the position (or, after the BasePoint keyword, a new base point). Rotate: the
        /// angle seen from the position.
        /// </summary>
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            if (JigAction == JigglerAction.JigglerActionRotate)
            {
                JigPromptAngleOptions angleOptions = new JigPromptAngleOptions("\nSpecify rotation angle:")
                {
                    BasePoint = position,
                    UseBasePoint = true,
                    UserInputControls = UserInputControls.NullResponseAccepted
                };
                PromptDoubleResult angleResult = prompts.AcquireAngle(angleOptions);
                if (angleResult.Status == PromptStatus.Cancel)
                    return SamplerStatus.Cancel;
                if (angleResult.Status != PromptStatus.OK)
                    return SamplerStatus.NoChange;
                angle = angleResult.Value;
                IsRotationSelected = true;
                return SamplerStatus.OK;
            }

            JigPromptPointOptions pointOptions = new JigPromptPointOptions(basePointAsked ? "\nSpecify base point:" : "\nSpecify position:")
            {
                BasePoint = basePoint,
                UseBasePoint = !basePointAsked,
                UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted
            };
            if (!basePointAsked)
                pointOptions.Keywords.Add("BasePoint");
            PromptPointResult pointResult = prompts.AcquirePoint(pointOptions);
            if (pointResult.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;
            if (pointResult.Status == PromptStatus.Keyword)
            {
                basePointAsked = pointResult.StringResult == "BasePoint";
                return SamplerStatus.NoChange;
            }
            if (pointResult.Status != PromptStatus.OK)
                return SamplerStatus.NoChange;
            if (basePointAsked)
            {
                basePoint = pointResult.Value;
                position = basePoint;
                basePointAsked = false;
                return SamplerStatus.OK;
            }
            position = pointResult.Value;
            IsPositionSelected = true;
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            draw.Geometry.PushModelTransform(CurrentTransform(position));
            foreach (Entity entity in entities)
                draw.Geometry.Draw(entity);
            draw.Geometry.PopModelTransform();
            return true;
        }

        private Matrix3d CurrentTransform(Point3d target)
        {
            return Matrix3d.Rotation(angle, ucsZAxis, target) * Matrix3d.Displacement(basePoint.GetVectorTo(target));
        }
    }
}
