// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Windows): a palette set, the dockable window of
// tabs that holds a plug-in's WPF views. The console host has no screen, so the set keeps its tabs
// and state only.
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum DockSides { Left = 1, Right = 2 }

    public class PaletteActivatedEventArgs : EventArgs
    {
        internal PaletteActivatedEventArgs()
        {
        }
    }

    public delegate void PaletteActivatedEventHandler(object sender, PaletteActivatedEventArgs e);

    public class PaletteSet
    {
        private readonly List<KeyValuePair<string, Visual>> palettes = new List<KeyValuePair<string, Visual>>();

        public PaletteSet(string name)
        {
        }

        public event PaletteActivatedEventHandler PaletteActivated;

        public bool Visible { get; set; }
        public bool KeepFocus { get; set; }
        public System.Drawing.Size Size { get; set; }
        public DockSides DockEnabled { get; set; }
        public DockSides Dock { get; set; }
        public int Count => palettes.Count;

        public void AddVisual(string name, Visual control)
        {
            palettes.Add(new KeyValuePair<string, Visual>(name, control));
        }

        /// <summary>Activates the tab at the index: tells the subscribers.</summary>
        public void Activate(int index)
        {
            if (index < 0 || index >= palettes.Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            PaletteActivated?.Invoke(this, new PaletteActivatedEventArgs());
        }
    }
}
