using System.Collections.Generic;
using Bricscad.EditorInput;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace BelviLix.Plugins.CAD.Utils
{
    /// <summary>
    /// Drags a rectangle from a first corner, with its sides along the current UCS axes. Corners
    /// holds the four corners in UCS coordinates (first corner, then counter-clockwise from it as
    /// seen for a second corner up and to the right); UCS maps them to the world.
    /// </summary>
    public class RectangularJig : DrawJig
    {
        private readonly Point3d firstCorner;
        private readonly string prompt;
        private Point3d secondCorner;

        /// <param name="firstCorner">The first corner in UCS coordinates, as GetPoint answers it.</param>
        public RectangularJig(Point3d firstCorner, string prompt)
        {
            this.firstCorner = firstCorner;
            this.prompt = prompt;
            secondCorner = firstCorner;
            UCS = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.CurrentUserCoordinateSystem;
            Corners = new List<Point3d> { firstCorner, firstCorner, firstCorner, firstCorner };
        }

        public List<Point3d> Corners { get; }

        public Matrix3d UCS { get; }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions options = new JigPromptPointOptions(prompt)
            {
                BasePoint = firstCorner.TransformBy(UCS),
                UseBasePoint = true,
                UserInputControls = UserInputControls.Accept3dCoordinates
            };
            PromptPointResult result = prompts.AcquirePoint(options);
            if (result.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;
            if (result.Status != PromptStatus.OK)
                return SamplerStatus.NoChange;
            Point3d corner = result.Value.TransformBy(UCS.Inverse());
            if (corner.IsEqualTo(secondCorner))
                return SamplerStatus.NoChange;
            secondCorner = corner;
            Corners[1] = new Point3d(secondCorner.X, firstCorner.Y, firstCorner.Z);
            Corners[2] = new Point3d(secondCorner.X, secondCorner.Y, firstCorner.Z);
            Corners[3] = new Point3d(firstCorner.X, secondCorner.Y, firstCorner.Z);
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            return true;
        }
    }
}
