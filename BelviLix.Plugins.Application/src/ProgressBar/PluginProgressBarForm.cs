/*
 * Shows a topmost marquee progress window while other work runs and closes it once a cancellation
 * token is signalled. Loading the form starts a background worker, which polls the token every 100
 * ms and pushes progress to the bar. On cancellation the worker marshals Close back to the UI
 * thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace BelviLix.Plugins.Application.ProgressBar
{
    public partial class PluginProgressBarForm : Form
    {
        CancellationTokenSource tokenSource;

        public PluginProgressBarForm(string caption = "", string progressbarText = "")
        {
            InitializeComponent();

            if (!string.IsNullOrEmpty(progressbarText))
                this.label1.Text = progressbarText;

            if (!string.IsNullOrEmpty(caption))
                this.Text = caption;
        }

        /// <summary>
        /// The caller keeps this token source and cancels it to close the form; the other
        /// constructor leaves the field null.
        /// </summary>
        public PluginProgressBarForm(CancellationTokenSource tokenSource, string caption = "", string progressbarText = "")
        {
            InitializeComponent();

            if (!string.IsNullOrEmpty(progressbarText))
                this.label1.Text = progressbarText;

            if (!string.IsNullOrEmpty(caption))
                this.Text = caption;

            this.tokenSource = tokenSource;
        }

        private void ProgressBarForm_Load(object sender, EventArgs e)
        {
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.RunWorkerAsync();
        }

        private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Make sure the tokensource is not null just to be safe.
            if (this.tokenSource == null)
            {
                this.tokenSource = new CancellationTokenSource();
            }

            // Loop until cancelation is requested
            while (!this.tokenSource.IsCancellationRequested)
            {
                System.Threading.Thread.Sleep(100);
                if (IsHandleCreated)
                {
                    // The bar is always set to its maximum; with the marquee style the animation
                    // does not depend on the value.
                    backgroundWorker1.ReportProgress(this.progressBar1.Maximum);
                }
            }

            // DoWork runs on a pool thread, so Close is queued to the UI thread through
            // BeginInvoke.
            BeginInvoke(new MethodInvoker(Close));
        }

        private void BackgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
        }

        private void PluginProgressBarForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaching the handlers keeps further worker events from reaching the form once it
            // starts closing.
            this.backgroundWorker1.DoWork -= BackgroundWorker1_DoWork;
            this.backgroundWorker1.ProgressChanged -= BackgroundWorker1_ProgressChanged;
        }

    }
}
