// Stand-in for AutoCAD's ribbon (Autodesk.Windows, AdWindows): the tabs, panels and buttons a
// plug-in adds, kept as plain objects since the console host has no screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public enum RibbonItemSize { Large }

    /// <summary>Never raised by the stand-in: see ComponentManager.ItemInitialized.</summary>
    public class RibbonItemEventArgs : EventArgs
    {
        private RibbonItemEventArgs()
        {
        }

        public RibbonItem Item { get; }
    }

    /// <summary>The host's ribbon, which exists from start-up in the stand-in.</summary>
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();

        /// <summary>Raised by a host that builds its ribbon after start-up; the stand-in never does.</summary>
        public static event EventHandler<RibbonItemEventArgs> ItemInitialized { add { } remove { } }
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public RibbonTab ActiveTab { get; set; }
    }

    public class RibbonTab
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Id { get; set; }
        public bool IsActive { get; set; }
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public bool IsVisible { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    public class RibbonItemCollection : IEnumerable<RibbonItem>
    {
        private readonly List<RibbonItem> items = new List<RibbonItem>();

        public void Add(RibbonItem item) => items.Add(item);

        public IEnumerator<RibbonItem> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RibbonItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public RibbonItemSize Size { get; set; }
        public ImageSource LargeImage { get; set; }
        public ImageSource Image { get; set; }
        public string KeyTip { get; set; }
        public object ToolTip { get; set; }
        public bool IsToolTipEnabled { get; set; }
    }

    public class RibbonSplitButton : RibbonItem
    {
        public bool IsSplit { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    /// <summary>A button runs its CommandHandler with itself as the parameter when clicked.</summary>
    public class RibbonButton : RibbonItem
    {
        public object CommandParameter { get; set; }
        public Orientation Orientation { get; set; }
        public ICommand CommandHandler { get; set; }
    }

    public class RibbonToolTip
    {
        public string Title { get; set; }
        public object Content { get; set; }
        public object ExpandedContent { get; set; }
        public ImageSource ExpandedImage { get; set; }
        public bool IsHelpEnabled { get; set; }
    }
}
