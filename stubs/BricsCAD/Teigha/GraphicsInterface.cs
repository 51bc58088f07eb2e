// Stand-in for BricsCAD's .NET API (Teigha.GraphicsInterface): font descriptors and the drawing
// interface that jigs draw their preview into. A console host has no screen, so drawing only
// counts the model transforms pushed. Written from the plug-ins' calls.
using Teigha.Geometry;

namespace Teigha.GraphicsInterface
{
    /// <summary>
    /// A text style's font; a console host draws no text, so nothing of it is kept.
    /// </summary>
    public struct FontDescriptor
    {
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily)
        {
        }
    }

    /// <summary>
    /// Anything that can be drawn; every database object is one.
    /// </summary>
    public abstract class Drawable
    {
    }

    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    public class WorldGeometry
    {
        private int pushed;

        public bool PushModelTransform(Matrix3d matrix)
        {
            pushed++;
            return true;
        }

        /// <summary>
        /// False when no transform is pushed.
        /// </summary>
        public bool PopModelTransform()
        {
            if (pushed == 0)
                return false;
            pushed--;
            return true;
        }

        /// <summary>
        /// Nothing is shown in a console host. Returns false: drawing is not aborted.
        /// </summary>
        public bool Draw(Drawable value)
        {
            return false;
        }
    }
}
