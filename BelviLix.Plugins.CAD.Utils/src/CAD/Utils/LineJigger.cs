/*
 * Lets the user drag the end of a Line whose start stays fixed, as PolygonDraw does for each edge:
 * Sampler reads the cursor point and Update copies it onto the line.
 */
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace BelviLix.Plugins.CAD.Utils
{
    public class LineJigger : EntityJig
    {
        Point3d endPoint = new Point3d();

        public LineJigger(Line ent)
            : base(ent)
        {

        }

        public Line LineEntity
        {
            get
            {
                return (Line)this.Entity;
            }
        }

        protected override bool Update()
        {
            (this.Entity as Line).EndPoint = endPoint;
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jigOpt = new JigPromptPointOptions("\nNext point:");
            jigOpt.BasePoint = (this.Entity as Line).StartPoint;
            jigOpt.UseBasePoint = true;
            jigOpt.UserInputControls = (UserInputControls.Accept3dCoordinates | UserInputControls.GovernedByOrthoMode | UserInputControls.GovernedByUCSDetect | UserInputControls.InitialBlankTerminatesInput | UserInputControls.NullResponseAccepted | UserInputControls.AnyBlankTerminatesInput | UserInputControls.UseBasePointElevation);
            PromptPointResult res = prompts.AcquirePoint(jigOpt);
            if (res.Status == PromptStatus.Cancel) return SamplerStatus.Cancel;
            // An unchanged point returns NoChange, so no update is made; endPoint starts at the
            // origin. The input flags accept an empty response, which PolygonDraw treats as the
            // request to close the shape.
            if (res.Value.Equals(endPoint))
            {
                return SamplerStatus.NoChange;
            }
            else
            {
                endPoint = res.Value;
                return SamplerStatus.OK;
            }
        }
    }

}
