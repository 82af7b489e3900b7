/*
 * Runs a package import in the background once the form is shown, with progress shown in the bar
 * and label. The worker opens the package file, copies it into the automatic-add folder as
 * IdString plus ".rcx", and then reloads the download manager's packages. If the work fails or is
 * cancelled, the message stays and the close button appears; pressing it returns Cancel. On
 * success, a 100 ms timer counts down two seconds in the label and then returns OK, using
 * startTick, delayMS and description set by CloseForm.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace Brivono.RCPlus.Win.Forms
{
    /// <summary>
    /// Form handling parsing and importing a resource package, displaying progress
    /// </summary>
    public partial class ImportResourcesForm : Brivono.Editors.FormBase
    {
        /// <summary>
        /// The package path: it is parsed first, then copied unchanged.
        /// </summary>
        private readonly String fileName;

        private readonly BackgroundWorker bw;
        private volatile int startTick;
        private volatile int delayMS;

        /// <summary>
        /// Created on the first CloseForm call and disposed in Dispose.
        /// </summary>
        private System.Windows.Forms.Timer timerClose;
        /// <summary>
        /// The label text captured by CloseForm, so each tick rebuilds the countdown from it
        /// instead of appending to the previous one.
        /// </summary>
        private String description;
        public ImportResourcesForm(String fileName)
        {
            this.fileName = fileName;
            InitializeComponent();

            progressBarControl1.Properties.Minimum = 0;
            progressBarControl1.Properties.Maximum = 100;
            progressBarControl1.ShowProgressInTaskBar = true;

            bw = new BackgroundWorker();
            bw.WorkerSupportsCancellation = true;
            bw.WorkerReportsProgress = true;
            bw.DoWork += bw_DoWork;
            bw.ProgressChanged += bw_ProgressChanged;
            bw.RunWorkerCompleted += bw_RunWorkerCompleted;

            // Shown only after an error or cancellation, because success closes the form by
            // itself.
            btnClose.Visible = false;
            btnClose.Click += btnClose_Click;
        }

        void btnClose_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // When raised off the UI thread, re-invokes itself there before touching the controls.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler<ProgressChangedEventArgs>(bw_ProgressChanged), sender, e);
                return;
            }

            progressBarControl1.EditValue = e.ProgressPercentage;
            // The as cast yields null if UserState is not a string.
            labelDesc.Text = (e.UserState as String);
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Applies the configured UI culture to the worker thread before the progress strings
            // are built.
            System.Threading.Thread.CurrentThread.CurrentUICulture = GlobalSettings.Default.CurrentUICulture;
            BackgroundWorker bw = sender as BackgroundWorker;
            bw.ReportProgress(10, "Parse the package file :" + fileName);
            using(ResourcePackage pkg = ResourcePackage.FromZip(fileName))
            {
                bw.ReportProgress(30, "Importing the resource " + pkg.Resource.Name + " ...");

                // The overwrite flag means importing the same resource again replaces the earlier
                // copy.
                System.IO.File.Copy(fileName, System.IO.Path.Combine(GlobalSettings.Default.AutomaticallyAddPath, pkg.Resource.IdString + ".rcx"), true);
            }
            DownloadManager.Default.ReloadPackages();

            bw.ReportProgress(100, Brivono.RCPlus.UI.SR.ResourceImport_Finished);
        }

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new EventHandler<RunWorkerCompletedEventArgs>(bw_RunWorkerCompleted), sender, e);
                return;
            }

            // An exception thrown in bw_DoWork arrives here and is checked before cancellation.
            if (e.Error != null)
            {
                labelDesc.Text = Brivono.RCPlus.UI.SR.ResourceImport_Error + " " + e.Error.Message;
                btnClose.Visible = true;
                return;
            }

            if (e.Cancelled)
            {
                labelDesc.Text = Brivono.RCPlus.UI.SR.ResourceImport_Cancelled;
                btnClose.Visible = true;
                return;
            }

            labelDesc.Text = Brivono.RCPlus.UI.SR.ResourceImport_Finished;
            btnClose.Visible = false;
            // Starts the two-second countdown to closing with OK.
            CloseForm(2000);
        }

        private void CloseForm(int delay)
        {
            startTick = Environment.TickCount;
            delayMS = delay;
            description = labelDesc.Text;

            if (timerClose == null)
            {
                timerClose = new System.Windows.Forms.Timer();
                timerClose.Interval = 100;
                timerClose.Tick += timerClose_Tick;
            }
            timerClose.Start();
        }

        void timerClose_Tick(object sender, EventArgs e)
        {
            // For example, 700 ms after CloseForm the value is (2000 - 700) / 1000.00 = 1.3, which
            // the format shows as "1s".
            labelDesc.Text = String.Format("{0}  Close after {1:0}s", description, (delayMS - (Environment.TickCount - startTick)) / 1000.00);
            if (Environment.TickCount - startTick >= delayMS)
            {
                // The timer is stopped before DialogResult is set, so no further tick runs once
                // the modal form closes.
                timerClose.Stop();
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Lets the form finish painting before the worker starts reporting.
            Application.DoEvents();
            bw.RunWorkerAsync();
        }

    }
}
