/*
 * Shows a modal progress window and, once it is shown, starts one of three jobs: custom work on a
 * BackgroundWorker, a download of a library resource followed by a write, or a direct write of a
 * package file. OnShown picks the job from the fields the static entry points set: work for Run, a
 * null packageFile for the resource overload, a file path otherwise. Download, device and worker
 * events reach the controls on the UI thread, and their handlers detach once done. Every path ends
 * in Finish, which enables Close and, when asked to, closes the window after a success.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Brivono.Editors;
using Brivono.RCPlus.Communication;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.UI;
using Brivono.RCPlus.Win.Properties;
using DevExpress.XtraEditors;

namespace Brivono.RCPlus.Win.Forms
{
    /// <summary>
    /// Progress window that writes a sound package to a connected module, downloading the
    /// package into the library first when it is not there.
    /// </summary>
    internal class WriteAudioForm : FormBase
    {
        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly DeviceEntry device;
        /// <summary>
        /// The vehicle the sounds are written to; Run passes 0.
        /// </summary>
        private readonly byte vehicleId;
        /// <summary>
        /// Passed on to WriteAudioAsync; 0 from the resource overload and from Run.
        /// </summary>
        private readonly byte customId;
        private readonly bool closeWhenDone;
        /// <summary>
        /// Guid.Empty except when the resource overload opens the window.
        /// </summary>
        private readonly Guid resourceId;
        /// <summary>
        /// Null selects the download path in OnShown.
        /// </summary>
        private string packageFile;
        private SoundDevice soundDevice;
        /// <summary>
        /// Set only on a successful write or work; it decides the dialog result of Close.
        /// </summary>
        private bool succeeded;
        /// <summary>
        /// Set by Run before the window is shown, because OnShown reads it.
        /// </summary>
        private DoWorkEventHandler work;
        private string finishedText;
        private string failedText;

        private readonly LabelControl labelStatus;
        private readonly ProgressBarControl progressBar;
        private readonly SimpleButton btnClose;

        public WriteAudioForm(DeviceEntry device, byte vehicleId, string packageFile, Guid resourceId, byte customId, bool closeWhenDone)
            : base("Write Audio", null)
        {
            this.device = device;
            this.vehicleId = vehicleId;
            this.packageFile = packageFile;
            this.resourceId = resourceId;
            this.customId = customId;
            this.closeWhenDone = closeWhenDone;

            this.Text = device.ToString();
            this.ClientSize = new System.Drawing.Size(420, 110);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.labelStatus = new LabelControl { AutoSize = false, Location = new System.Drawing.Point(12, 12), Size = new System.Drawing.Size(396, 20) };
            this.progressBar = new ProgressBarControl { Location = new System.Drawing.Point(12, 38), Size = new System.Drawing.Size(396, 20) };
            this.progressBar.Properties.Maximum = 100;
            this.btnClose = new SimpleButton { Text = "Close", Location = new System.Drawing.Point(333, 72), Size = new System.Drawing.Size(75, 25), Enabled = false };
            // Close stays disabled until Finish and returns OK only after a success.
            this.btnClose.Click += (s, e) => this.DialogResult = this.succeeded ? DialogResult.OK : DialogResult.Cancel;
            this.Controls.AddRange(new Control[] { this.labelStatus, this.progressBar, this.btnClose });
        }

        /// <summary>
        /// Writes the package file to the device's vehicle; the result shows in the window.
        /// </summary>
        public static DialogResult WriteAudio(IWin32Window owner, Settings settings, DeviceEntry device, byte vehicleId, string packageFile, byte customId, bool closeWhenDone)
        {
            using (var form = new WriteAudioForm(device, vehicleId, packageFile, Guid.Empty, customId, closeWhenDone))
            {
                return form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Writes a resource of the library, downloading it first when the library lacks it.
        /// </summary>
        public static DialogResult WriteAudio(IWin32Window owner, Settings settings, DeviceEntry device, byte vehicleId, Guid resourceId)
        {
            // Passes no file, so OnShown takes the download path; the window never closes by
            // itself.
            using (var form = new WriteAudioForm(device, vehicleId, null, resourceId, 0x00, false))
            {
                return form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Runs other work on the device (a firmware upgrade, a factory restore) in the same window;
        /// the work reports its progress with a message as its user state.
        /// </summary>
        public static DialogResult Run(IWin32Window owner, DeviceEntry device, string finishedText, string failedText, DoWorkEventHandler work)
        {
            // Leaves packageFile null, but the work field set below takes priority in OnShown.
            using (var form = new WriteAudioForm(device, 0, null, Guid.Empty, 0x00, false))
            {
                form.work = work;
                form.finishedText = finishedText;
                form.failedText = failedText;
                return form.ShowDialog(owner);
            }
        }

        private void RunWork()
        {
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            // The work runs on a pool thread and receives the worker as its sender.
            worker.DoWork += this.work;
            // The user state is cast to string, so the work must report a string message or null.
            worker.ProgressChanged += (s, e) => this.ShowStatus((string)e.UserState, e.ProgressPercentage);
            worker.RunWorkerCompleted += (s, e) =>
            {
                // RunWorkerAsync is called on the UI thread, so progress and completion arrive
                // there and need no BeginInvoke.
                this.succeeded = e.Error == null;
                // On failure the text is failedText, a colon, then the exception message.
                this.Finish(e.Error == null ? this.finishedText : this.failedText + ": " + e.Error.Message);
            };
            worker.RunWorkerAsync();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Custom work is checked first, then a missing file selects the download.
            if (this.work != null)
            {
                this.RunWork();
            }
            else if (this.packageFile == null)
            {
                this.Download();
            }
            else
            {
                this.Write();
            }
        }

        /// <summary>
        /// Downloads the resource when the library lacks it or the server holds a newer revision,
        /// then writes it.
        /// </summary>
        private void Download()
        {
            var manager = DownloadManager.Default;
            bool queued = false;
            // Notes whether the revision check queued a job for this resource; once true it stays
            // true.
            EventHandler<DownloadJobEventArgs> newJob = (s, e) => queued |= e.Job.PackageId == this.resourceId;
            manager.NewJob += newJob;
            try
            {
                // Asks whether the library copy is missing or older; if so, the check queues a
                // download.
                new CheckResourceRevisionAction(this.resourceId).DoWork(new DoWorkContext());
            }
            catch (Exception ex) when (manager.IsDownloaded(this.resourceId))
            {
                // The server cannot be asked: the library's copy is written.
                log.Warn("Revision of " + this.resourceId + " not checked.", ex);
            }
            catch (Exception ex)
            {
                // With no library copy to fall back on, the window ends with the error.
                this.Finish(SR.AudioWriteError + ": " + ex.Message);
                return;
            }
            finally
            {
                // The job watcher is removed on every path, including the early return.
                manager.NewJob -= newJob;
            }
            // Without a new job, a download of this resource already running is waited for.
            if (!queued && manager.IsDownloaded(this.resourceId))
            {
                // The library copy is current, so it is written at once.
                this.Write();
                return;
            }
            // The job reports on this (the UI) thread, so nothing is missed before this point.
            manager.DownloadProgressChanged += Manager_DownloadProgressChanged;
            manager.DownloadCompleted += Manager_DownloadCompleted;
            this.ShowStatus("Downloading...", 0);
        }

        /// <summary>
        /// A window closed during its download leaves the download running, without it.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            DownloadManager.Default.DownloadProgressChanged -= Manager_DownloadProgressChanged;
            DownloadManager.Default.DownloadCompleted -= Manager_DownloadCompleted;
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Events for other packages are ignored; the update is posted to the UI thread.
        /// </summary>
        private void Manager_DownloadProgressChanged(object sender, DownloadJobProgressChangedEventArgs e)
        {
            if (e.PackageId == this.resourceId)
            {
                this.BeginInvoke(new Action(() => this.ShowStatus("Downloading...", e.ProgressPercentage)));
            }
        }

        private void Manager_DownloadCompleted(object sender, DownloadJobCompletedEventArgs e)
        {
            if (e.PackageId != this.resourceId)
            {
                return;
            }
            // Detaches before posting, so the window stops following downloads once its own has
            // ended.
            DownloadManager.Default.DownloadProgressChanged -= Manager_DownloadProgressChanged;
            DownloadManager.Default.DownloadCompleted -= Manager_DownloadCompleted;
            this.BeginInvoke(new Action(() =>
            {
                // An error is reported ahead of cancellation; only a clean finish goes on to the
                // write.
                if (e.Error != null || e.Cancelled)
                {
                    this.Finish(e.Error != null ? SR.AudioWriteError + ": " + e.Error.Message : SR.AudioWriteCancelled);
                    return;
                }
                this.Write();
            }));
        }

        private void Write()
        {
            try
            {
                // A device that opens but is not a SoundDevice counts as not found.
                this.soundDevice = DeviceManager.Default.OpenDevice(this.device) as SoundDevice;
                if (this.soundDevice == null)
                {
                    throw new InvalidOperationException(SR.DeviceNotFound);
                }
                SoundData data;
                SoundConfigFile config = null;
                byte[] license;
                // A file path is read as a zip package; otherwise the resource is taken from the
                // library.
                var package = this.packageFile != null
                    ? ResourcePackage.FromZip(this.packageFile)
                    : DownloadManager.Default.GetResource(this.resourceId);
                if (package == null)
                {
                    throw new FileNotFoundException(SR.NoResourceInstalled);
                }
                try
                {
                    // Settings are optional, so config stays null when the package has none.
                    data = package.GetSoundData();
                    var settingsData = package.GetSoundSettings();
                    if (settingsData != null)
                    {
                        config = new SoundConfigFile();
                        config.FromBytes(settingsData, 0, settingsData.Length);
                    }
                    license = package.GetSoundLicense();
                    // The package's own license comes first; otherwise a license file kept for
                    // this device's ISN and package id is read.
                    var licenseFile = GlobalSettings.Default.GetLicenseFile(this.device.ISN, package.Id);
                    if (license == null && File.Exists(licenseFile))
                    {
                        license = File.ReadAllBytes(licenseFile);
                    }
                    if (license == null)
                    {
                        // The outer catch turns this into a finished window showing the error.
                        throw new Exception("License data is missing.");
                    }
                }
                finally
                {
                    // Packages of the library stay open in DownloadManager.
                    if (this.packageFile != null)
                    {
                        package.Dispose();
                    }
                }
                // Handlers are attached before the write starts, so no progress or completion
                // event is missed.
                this.soundDevice.WriteAudioProgressChanged += SoundDevice_WriteAudioProgressChanged;
                this.soundDevice.WriteAudioCompleted += SoundDevice_WriteAudioCompleted;
                this.ShowStatus("Writing...", 0);
                this.soundDevice.WriteAudioAsync(this.vehicleId, this.customId, license, data, config);
            }
            catch (Exception ex)
            {
                this.Finish(SR.AudioWriteError + ": " + ex.Message);
            }
        }

        private void SoundDevice_WriteAudioProgressChanged(object sender, Communication.ProgressChangedEventArgs e)
        {
            // Posted because the device raises progress outside the UI thread code path.
            this.BeginInvoke(new Action(() => this.ShowStatus(e.Message, e.ProgressPercentage)));
        }

        private void SoundDevice_WriteAudioCompleted(object sender, CompletedEventArgs e)
        {
            // Detached first, so a later write on the same device does not reach this window.
            this.soundDevice.WriteAudioProgressChanged -= SoundDevice_WriteAudioProgressChanged;
            this.soundDevice.WriteAudioCompleted -= SoundDevice_WriteAudioCompleted;
            // Error wins over cancelled, and cancelled over finished.
            string text = e.Error != null ? SR.AudioWriteError + ": " + e.Error.Message
                : e.Cancelled ? SR.AudioWriteCancelled : SR.AudioWriteFinished;
            this.BeginInvoke(new Action(() =>
            {
                if (e.Error == null && !e.Cancelled)
                {
                    this.succeeded = true;
                    // The bar is set to full on success whatever the last reported percentage was.
                    this.progressBar.EditValue = 100;
                }
                this.Finish(text);
            }));
        }

        private void ShowStatus(string text, int percent)
        {
            this.labelStatus.Text = text;
            this.progressBar.EditValue = percent;
        }

        private void Finish(string text)
        {
            this.labelStatus.Text = text;
            this.btnClose.Enabled = true;
            // Closes by itself only when the caller asked for it and the job succeeded; otherwise
            // the user presses Close.
            if (this.closeWhenDone && this.succeeded)
            {
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
