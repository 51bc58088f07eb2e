// Stand-in for BricsCAD's .NET API (Bricscad.EditorInput): jigs. Editor.Drag reads one answer per
// drag from standard input through the jig's own prompts. Written from the plug-ins' calls.
using System;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;

namespace Bricscad.EditorInput
{
    public enum SamplerStatus
    {
        OK,
        NoChange,
        Cancel
    }

    [Flags]
    public enum UserInputControls
    {
        Accept3dCoordinates = 1,
        GovernedByOrthoMode = 2,
        GovernedByUCSDetect = 4,
        InitialBlankTerminatesInput = 8,
        NullResponseAccepted = 16,
        AnyBlankTerminatesInput = 32,
        UseBasePointElevation = 64
    }

    /// <summary>
    /// A drag: Editor.Drag asks Sampler for the input, then lets the jig update its preview.
    /// </summary>
    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);

        internal virtual void Refresh()
        {
        }
    }

    /// <summary>
    /// Drags one entity: Update changes it from the last sampled input.
    /// </summary>
    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity)
        {
            Entity = entity ?? throw new ArgumentNullException(nameof(entity));
        }

        protected Entity Entity { get; }

        protected internal abstract bool Update();

        internal override void Refresh() => Update();
    }

    /// <summary>
    /// Draws its own preview in WorldDraw.
    /// </summary>
    public abstract class DrawJig : Jig
    {
        protected internal abstract bool WorldDraw(WorldDraw draw);

        internal override void Refresh() => WorldDraw(new WorldDraw());
    }

    public abstract class JigPromptOptions
    {
        protected JigPromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public KeywordCollection Keywords { get; } = new KeywordCollection();

        public UserInputControls UserInputControls { get; set; }
    }

    public abstract class JigPromptGeometryOptions : JigPromptOptions
    {
        protected JigPromptGeometryOptions(string message) : base(message)
        {
        }

        /// <summary>
        /// In world coordinates.
        /// </summary>
        public Point3d BasePoint { get; set; }
        public bool UseBasePoint { get; set; }
    }

    public class JigPromptPointOptions : JigPromptGeometryOptions
    {
        public JigPromptPointOptions(string message) : base(message)
        {
        }
    }

    public class JigPromptAngleOptions : JigPromptGeometryOptions
    {
        public JigPromptAngleOptions(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The jig's prompts. Points are answered in UCS coordinates and handed to the jig in world
    /// coordinates; angles are answered in degrees (or as a point seen from the base point) and
    /// handed over in radians.
    /// </summary>
    public class JigPrompts
    {
        private readonly Editor editor;

        internal JigPrompts(Editor editor)
        {
            this.editor = editor;
        }

        internal PromptResult Last { get; private set; }

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            var result = editor.AcquireJigPoint(options);
            Last = result;
            return result;
        }

        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            var result = editor.AcquireJigAngle(options);
            Last = result;
            return result;
        }
    }
}
