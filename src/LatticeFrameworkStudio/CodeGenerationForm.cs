/*
 * Runs one generation pass and shows its progress. OnShown starts the BackgroundWorker, and its
 * DoWork gives a TemplateGenerator the schema, the templates and the worker itself, so the
 * generator can report progress and see a cancel request. Reports arrive on the UI thread through
 * ProgressChanged, which updates the bar, the status label and the file list. RunWorkerCompleted
 * shows the outcome and relabels Cancel as Close. ServerKey must be set before the form is shown,
 * because DoWork copies it when the run starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LatticeFrameworkStudio
{
    /// <summary>
    /// Runs the chosen templates over a schema on a background worker and shows its progress and
    /// the files written; Cancel stops the run before the next table.
    /// </summary>
    internal class CodeGenerationForm : Form
    {
        /// <summary>
        /// Kept for DoWork, which reads them on the worker thread.
        /// </summary>
        private readonly SchemaNode schema;
        private readonly IList<TemplateInfo> templates;
        /// <summary>
        /// Started once, from OnShown; RunWorkerAsync on a busy worker throws, so it is started
        /// nowhere else.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly Label lblStatus = new Label();
        private readonly ProgressBar progressBar = new ProgressBar();
        private readonly ListBox lbMessages = new ListBox();
        private readonly Button btnCancel = new Button();

        /// <summary>
        /// The server key that loads a table's columns on demand.
        /// </summary>
        public string ServerKey;

        public CodeGenerationForm(SchemaNode schema, IList<TemplateInfo> templates)
        {
            this.schema = schema;
            this.templates = templates;

            this.lblStatus.Dock = DockStyle.Top;
            this.lblStatus.Height = 24;
            this.lblStatus.Text = "Generating " + schema.Name + "...";
            this.progressBar.Dock = DockStyle.Top;
            this.lbMessages.Dock = DockStyle.Fill;
            this.lbMessages.HorizontalScrollbar = true;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Dock = DockStyle.Right;
            this.btnCancel.Click += this.btnCancel_Click;
            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 30;
            buttons.Padding = new Padding(4);
            buttons.Controls.Add(this.btnCancel);

            // Docking lays out the last-added control first: the button panel takes the bottom,
            // then the status label the top, the progress bar sits under it, and the list fills
            // what is left.
            this.Controls.Add(this.lbMessages);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(buttons);
            this.ClientSize = new Size(560, 320);
            this.Padding = new Padding(8);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Code Generation";

            // Both flags are needed: without WorkerReportsProgress a ReportProgress call throws,
            // and without WorkerSupportsCancellation CancelAsync throws.
            this.worker.WorkerReportsProgress = true;
            this.worker.WorkerSupportsCancellation = true;
            this.worker.DoWork += this.worker_DoWork;
            this.worker.ProgressChanged += this.worker_ProgressChanged;
            this.worker.RunWorkerCompleted += this.worker_RunWorkerCompleted;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.worker.RunWorkerAsync();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The run is cancelled first; the form closes once it has stopped.
            if (this.worker.IsBusy)
            {
                this.worker.CancelAsync();
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            TemplateGenerator generator = new TemplateGenerator();
            generator.Worker = this.worker;
            generator.ServerKey = this.ServerKey;
            generator.Generate(this.schema, this.templates);
            // Cancellation is read only after Generate returns. If Generate throws, this line is
            // skipped and RunWorkerCompleted sees Error instead of Cancelled.
            e.Cancel = this.worker.CancellationPending;
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // A ProgressBar with its default 0 to 100 range throws on values outside it, so a
            // report of 130 shows as 100 and one of -5 as 0.
            this.progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            // UserState is expected to be a ProgressInfo; a report with no state or another type
            // makes this cast throw on the UI thread.
            ProgressInfo info = (ProgressInfo)e.UserState;
            // A "template" report lists only the output folder and leaves the status label as it
            // was.
            if (info.Kind == "template")
            {
                this.lbMessages.Items.Add("Output folder: " + info.OutputPath);
                return;
            }

            this.lblStatus.Text = info.Message;
            // The generator reuses one ProgressInfo per template and moves on to the next table
            // before a report is shown, so only the file, set just before each report, is listed,
            // and each file once.
            string line = info.Kind + ": " + info.OutputPath;
            if (info.OutputPath != null && !this.lbMessages.Items.Contains(line))
            {
                this.lbMessages.Items.Add(line);
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // The log gets the full exception with its stack trace, while the list shows only
                // the message.
                Logger.Instance.WriteLog("error: generate: " + e.Error, Logger.LogLevel.Error);
                this.lbMessages.Items.Add("Error: " + e.Error.Message);
                this.lblStatus.Text = "Generation failed.";
            }
            else
            {
                this.lblStatus.Text = e.Cancelled ? "Generation cancelled." : "Generation finished.";
            }
            // From here the worker is no longer busy, so btnCancel_Click takes its Close branch.
            this.btnCancel.Text = "Close";
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // While a run is going, a click only asks it to stop; the form stays open until the
            // user clicks again.
            if (this.worker.IsBusy)
            {
                this.worker.CancelAsync();
            }
            else
            {
                this.Close();
            }
        }
    }
}
