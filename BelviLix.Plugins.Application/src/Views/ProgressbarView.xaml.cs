using System;
using System.Windows;
using System.Windows.Threading;

namespace BelviLix.Plugins.Application.Views
{
    /// <summary>
    /// Shows the progress of a long operation. The operation runs once the window is shown; it
    /// reports with UpdateStatus and closes the window when it is done.
    /// </summary>
    public partial class ProgressbarView : Window
    {
        private readonly Func<ProgressbarView, bool> operation;

        public ProgressbarView(string caption, string text, int maximum, Func<ProgressbarView, bool> operation)
        {
            InitializeComponent();
            Title = caption;
            InfoText.Text = text;
            Progress.Maximum = maximum;
            this.operation = operation;
        }

        /// <summary>
        /// Sets the progress and lets the window redraw before the operation goes on.
        /// </summary>
        public void UpdateStatus(int value)
        {
            Progress.Value = value;
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            operation(this);
        }
    }
}
