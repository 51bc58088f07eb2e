// Stand-in for BricsCAD's .NET API (Bricscad.Windows): the ribbon as an in-memory model of tabs,
// panels and buttons (a console host draws none of it). Written from the plug-ins' calls.
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Bricscad.Windows
{
    public static class ComponentManager
    {
        /// <summary>
        /// The application's ribbon; it exists from the start.
        /// </summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        private RibbonTab activeTab;

        public RibbonControl()
        {
            Tabs = new RibbonTabCollection(this);
        }

#pragma warning disable CS0067 // The ribbon exists before any plug-in loads.
        public event EventHandler Loaded;
#pragma warning restore CS0067

        public RibbonTabCollection Tabs { get; }

        /// <summary>
        /// The tab shown; setting it (or a tab's IsActive) makes that tab the only active one.
        /// </summary>
        public RibbonTab ActiveTab
        {
            get => activeTab;
            set
            {
                activeTab = value;
                foreach (var tab in Tabs)
                    tab.SetActive(tab == value);
            }
        }
    }

    public class RibbonTabCollection : Collection<RibbonTab>
    {
        private readonly RibbonControl ribbon;

        internal RibbonTabCollection(RibbonControl ribbon)
        {
            this.ribbon = ribbon;
        }

        protected override void InsertItem(int index, RibbonTab item)
        {
            base.InsertItem(index, item);
            item.Ribbon = ribbon;
            if (item.IsActive)
                ribbon.ActiveTab = item;
        }
    }

    public class RibbonTab
    {
        private bool isActive;

        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (Ribbon == null)
                    isActive = value;
                else if (value)
                    Ribbon.ActiveTab = this;
                else if (Ribbon.ActiveTab == this)
                    Ribbon.ActiveTab = null;
            }
        }

        internal RibbonControl Ribbon { get; set; }

        internal void SetActive(bool value) => isActive = value;
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public class RibbonItem
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public object ToolTip { get; set; }
    }

    public enum RibbonButtonStyle
    {
        LargeWithText,
        LargeWithHorizontalText,
        SplitButtonMain
    }

    public enum RibbonSplitButtonBehavior
    {
        LargeButtonPressed
    }

    /// <summary>
    /// A button; CommandParameter is what it sends to the command line when pressed.
    /// </summary>
    public class RibbonButton : RibbonItem
    {
        public object CommandParameter { get; set; }
        /// <summary>
        /// What runs when the button is pressed, with the button as the parameter.
        /// </summary>
        public System.Windows.Input.ICommand CommandHandler { get; set; }
        public ImageSource LargeImage { get; set; }
        public ImageSource Image { get; set; }
        public RibbonButtonStyle ButtonStyle { get; set; }
    }

    public class RibbonSplitButton : RibbonButton
    {
        public RibbonSplitButtonBehavior Behavior { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public class RibbonPanelBreak : RibbonItem
    {
    }
}
