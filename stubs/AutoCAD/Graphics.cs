// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.GraphicsInterface and Autodesk.AutoCAD.Colors):
// preview drawing, which the console host has no screen for, and ACI colours.
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable
    {
    }

    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    /// <summary>Keeps the model transform stack of a preview; drawn objects are not shown.</summary>
    public class WorldGeometry
    {
        private readonly Stack<Matrix3d> transforms = new Stack<Matrix3d>();

        public bool PushModelTransform(Matrix3d matrix)
        {
            transforms.Push(matrix);
            return true;
        }

        public bool PopModelTransform()
        {
            transforms.Pop();
            return true;
        }

        public bool Draw(Drawable value) => value != null;
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByAci = 195 }

    public class Color
    {
        private Color()
        {
        }

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) => new Color();
    }
}
