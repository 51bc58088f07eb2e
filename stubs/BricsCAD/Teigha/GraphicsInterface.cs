// Stand-in for BricsCAD's .NET API (Teigha.GraphicsInterface): font descriptors and the drawing
// interface that jigs draw their preview into. A console host has no screen, so drawing keeps
// only the model transform stack. Written from the plug-ins' calls.
using System.Collections.Generic;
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
        private readonly Stack<Matrix3d> transforms = new Stack<Matrix3d>();

        /// <summary>
        /// The transform that applies to what is drawn now (the pushed transforms combined).
        /// </summary>
        public Matrix3d ModelTransform => transforms.Count == 0 ? Matrix3d.Identity : transforms.Peek();

        public bool PushModelTransform(Matrix3d matrix)
        {
            transforms.Push(ModelTransform * matrix);
            return true;
        }

        public bool PopModelTransform()
        {
            if (transforms.Count == 0)
                return false;
            transforms.Pop();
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
