/*
 * Builds a device page from WinForms controls in the constructor, then fills them each time
 * Navigate opens the module named by a DeviceNavigateUrl through DeviceManager.Default. The opened
 * SoundDevice is the state everything shares: the two property grids edit its Config and the
 * chosen vehicle's Config directly, and the command buttons act on it only while it is not null.
 * Apply, Rename and Restore end by calling Navigate again with the stored arguments, so the page
 * is rebuilt from what the device now reports. The firmware upgrade runs in two steps:
 * UpgradeFirmware starts an asynchronous version query, and Services_GetVersionsCompleted picks a
 * newer version, downloads it and hands the write to WriteAudioForm.Run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.Services;
using Brivono.RCPlus.Win.Forms;
using DevExpress.XtraEditors;

namespace Brivono.RCPlus.UI.Devices
{
    /// <summary>
    /// The page of a connected module: its information and picture, its settings and each
    /// vehicle's, its installed sounds, and the module commands (apply the settings, rename,
    /// firmware upgrade, factory restore).
    /// </summary>
    public abstract class DeviceModule : ModuleBase
    {
        /// <summary>
        /// Receives warnings when the speaker list or the model picture cannot be read; both
        /// failures leave the rest of the page usable.
        /// </summary>
        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Name and value rows added by AddInfo; the header is hidden, so the two columns have
        /// empty titles.
        /// </summary>
        private readonly ListView lstInfo = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None };
        private readonly PictureBox picModel = new PictureBox { Dock = DockStyle.Right, Width = 200, SizeMode = PictureBoxSizeMode.Zoom };
        /// <summary>
        /// Holds the plain string SR.SoundBox_Custom first and SoundBoxInformation objects after
        /// it, so every reader tests the item with "as".
        /// </summary>
        private readonly ComboBox cmbSpeaker = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
        /// <summary>
        /// Holds vehicle ids in the order of device.Vehicles, so its SelectedIndex is used directly
        /// as an index into that array.
        /// </summary>
        private readonly ComboBox cmbVehicle = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
        private readonly Label lblStatus = new Label { AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        private readonly PropertyGrid gridDevice = new PropertyGrid { Dock = DockStyle.Left, Width = 320, ToolbarVisible = false };
        private readonly PropertyGrid gridVehicle = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
        /// <summary>
        /// Stays hidden until Services_GetVersionsCompleted finds newer firmware; Navigate hides it
        /// again.
        /// </summary>
        private readonly WebBrowser webHistory = new WebBrowser { Dock = DockStyle.Bottom, Height = 160, Visible = false };
        private readonly ListView lstSounds = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        /// <summary>
        /// Kept so a command can rebuild the page with Navigate(this.arguments) after changing the
        /// device.
        /// </summary>
        private NavigateArguments arguments;
        /// <summary>
        /// Null when the URL is not a DeviceNavigateUrl or the opened device is not a SoundDevice;
        /// Command checks it before any action runs.
        /// </summary>
        private SoundDevice device;
        /// <summary>
        /// Created on the first firmware upgrade and reused, so its completion handler is attached
        /// only once.
        /// </summary>
        private RcxServices services;

        protected DeviceModule()
        {
            this.lstInfo.Columns.Add("", 160);
            this.lstInfo.Columns.Add("", 360);
            this.lstSounds.Columns.Add("Vehicle", 70);
            this.lstSounds.Columns.Add("Type", 120);
            this.lstSounds.Columns.Add("Name", 240);
            var info = new Panel { Dock = DockStyle.Top, Height = 160 };
            info.Controls.Add(this.lstInfo);
            info.Controls.Add(this.picModel);
            var commands = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            // Each button goes through Command, which adds the null-device check around the
            // action.
            commands.Controls.Add(this.Command("Apply", this.Apply));
            commands.Controls.Add(this.Command(SR.ChangeDeviceName, this.Rename));
            commands.Controls.Add(this.Command(SR.FirmwareUpgrade, this.UpgradeFirmware));
            commands.Controls.Add(this.Command(SR.Restore_Title, this.Restore));
            commands.Controls.Add(new Label { Text = SR.Speaker, AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            commands.Controls.Add(this.cmbSpeaker);
            commands.Controls.Add(new Label { Text = SR.Vehicle, AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
            commands.Controls.Add(this.cmbVehicle);
            commands.Controls.Add(this.lblStatus);
            var settings = new Panel { Dock = DockStyle.Top, Height = 220 };
            settings.Controls.Add(this.gridVehicle);
            settings.Controls.Add(this.gridDevice);
            // Docked controls are laid out from the last added to the first, so the Fill list is
            // added first and the info panel last, which places info at the top, then commands,
            // then settings.
            this.Controls.Add(this.lstSounds);
            this.Controls.Add(this.webHistory);
            this.Controls.Add(settings);
            this.Controls.Add(commands);
            this.Controls.Add(info);
            // Puts the chosen vehicle's Config in the right-hand grid; index 0 is set by Navigate
            // when there are vehicles.
            this.cmbVehicle.SelectedIndexChanged += (s, e) => this.gridVehicle.SelectedObject = this.device.Vehicles[this.cmbVehicle.SelectedIndex].Config;
            // SelectionChangeCommitted is raised only for a choice made by the user, so
            // ShowSpeakers setting SelectedItem does not write to the config.
            this.cmbSpeaker.SelectionChangeCommitted += (s, e) =>
            {
                // The custom string entry gives null here, which clears the choice to Guid.Empty
                // and an empty name.
                var box = this.cmbSpeaker.SelectedItem as SoundBoxInformation;
                this.device.Config.SelectedSoundBox = box == null ? Guid.Empty : box.Guid;
                this.device.Config.SelectedSoundBoxName = box == null ? "" : box.ToString();
                // The device grid shows the two speaker properties just changed, so it is redrawn.
                this.gridDevice.Refresh();
            };
        }

        /// <summary>
        /// Makes an auto-sized button whose click runs the given action.
        /// </summary>
        private Button Command(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            // The page of a module that is gone has no commands.
            button.Click += (s, e) => { if (this.device != null) action(); };
            return button;
        }

        /// <summary>
        /// Rebuilds the whole page each time: every list and combo is cleared first, so a second
        /// call after a command never duplicates rows.
        /// </summary>
        public override void Navigate(NavigateArguments args)
        {
            this.arguments = args;
            var url = args.Url as DeviceNavigateUrl;
            // A device that opens but is not a SoundDevice is treated the same as one that is not
            // found.
            this.device = url == null ? null : DeviceManager.Default.OpenDevice(url.DeviceId) as SoundDevice;
            this.lstInfo.Items.Clear();
            this.lstSounds.Items.Clear();
            this.cmbVehicle.Items.Clear();
            this.cmbSpeaker.Items.Clear();
            this.lblStatus.Text = "";
            this.webHistory.Visible = false;
            // With no device the page shows only the not-found title and empty grids;
            // base.Navigate still runs.
            if (this.device == null)
            {
                this.Title = SR.DeviceNotFound;
                this.gridDevice.SelectedObject = this.gridVehicle.SelectedObject = null;
                base.Navigate(args);
                return;
            }
            var entry = this.device.Information;
            // A module not named yet is shown under its model key, as in the device list.
            this.Title = string.IsNullOrEmpty(entry.FriendlyName) ? entry.Model.ModelName : entry.FriendlyName;
            this.SubTitle = url.ModelName;
            this.AddInfo(SR.TitleDeviceId, entry.ISNString);
            this.AddInfo(SR.TitleDeviceSN, entry.SerialNumber);
            this.AddInfo(SR.FirmwareVersion, Convert.ToString(entry.FirmwareVersion));
            // One combo entry per vehicle in array order, and one sound row per sound component
            // whose first column is that vehicle's id.
            foreach (var vehicle in this.device.Vehicles)
            {
                this.cmbVehicle.Items.Add(vehicle.Id);
                foreach (var sound in vehicle.SoundComponents)
                {
                    this.lstSounds.Items.Add(new ListViewItem(new[] { vehicle.Id.ToString(), sound.AudioType.ToString(), sound.Name }));
                }
            }
            this.gridDevice.SelectedObject = this.device.Config;
            // Cleared here because setting SelectedIndex to 0 below raises SelectedIndexChanged,
            // which fills it again.
            this.gridVehicle.SelectedObject = null;
            // A module in its bootloader has no vehicles and no settings.
            if (this.device.Vehicles.Length > 0)
            {
                this.cmbVehicle.SelectedIndex = 0;
            }
            this.ShowSpeakers();
            // Null when the model data cannot be read, which leaves the picture box empty.
            this.picModel.Image = GetModelPicture(entry.Model.ModelName);
            base.Navigate(args);
        }

        private void AddInfo(string name, string value)
        {
            this.lstInfo.Items.Add(new ListViewItem(new[] { name, value }));
        }

        /// <summary>
        /// The speakers the server knows; the module's own choice stays selected.
        /// </summary>
        private void ShowSpeakers()
        {
            // Without a config there is nothing to select, so the speaker combo stays empty.
            if (this.device.Config == null)
            {
                return;
            }
            // The custom entry is always first, and it stands for "no speaker from the server".
            this.cmbSpeaker.Items.Add(SR.SoundBox_Custom);
            try
            {
                // If the server cannot be reached, only the custom entry remains and the failure
                // is logged.
                this.cmbSpeaker.Items.AddRange(ConfigService.Default.GetSoundBoxs().Values.ToArray());
            }
            catch (Exception ex)
            {
                log.Warn("Speaker list not read.", ex);
            }
            // Matches by Guid; when nothing matches, for example Guid.Empty after choosing custom,
            // the custom string is selected; the cast to object lets ?? join the two item types.
            this.cmbSpeaker.SelectedItem = this.cmbSpeaker.Items.OfType<SoundBoxInformation>().FirstOrDefault(b => b.Guid == this.device.Config.SelectedSoundBox) ?? (object)SR.SoundBox_Custom;
        }

        /// <summary>
        /// The skin's background where the model has a skin, else the model's icon.
        /// </summary>
        private static Image GetModelPicture(string modelName)
        {
            // Any failure while loading the model data gives null, so the page opens without a
            // picture.
            try
            {
                var data = DeviceInformationData.LoadData(modelName);
                using (var skin = data.GetSkin())
                {
                    // The background is copied into a new Bitmap, so the returned image does not
                    // depend on the skin that is disposed when the using block ends.
                    return skin != null && skin.BackgroundImage != null ? new Bitmap(skin.BackgroundImage) : data.GetIcon();
                }
            }
            catch (Exception ex)
            {
                log.Warn("Model picture of " + modelName + " not read.", ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the module's settings and every vehicle's, then reads the page again.
        /// </summary>
        private void Apply()
        {
            try
            {
                // The module's settings are written before the vehicles'; an exception stops the
                // loop and leaves the writes already done in place, and the page is not rebuilt.
                this.device.SaveConfig();
                foreach (var vehicle in this.device.Vehicles)
                {
                    vehicle.SaveConfig();
                }
                // Reads the vehicles back so the rebuilt page shows what the module now holds.
                this.device.ReloadAllVehicles();
                this.Navigate(this.arguments);
            }
            catch (Exception ex)
            {
                // The failure shows in the status label only; the grids keep the edited values.
                this.lblStatus.Text = SR.WriteFailed + ": " + ex.Message;
            }
        }

        private void Rename()
        {
            // A small dialog built in code with a text box and an OK button that is also the Enter
            // key.
            using (var form = new Form { Text = SR.ChangeDeviceName, ClientSize = new Size(300, 70), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MaximizeBox = false, MinimizeBox = false })
            {
                var name = new TextBox { Text = this.device.Information.FriendlyName, Location = new Point(12, 12), Width = 276 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(213, 38) };
                form.Controls.AddRange(new Control[] { name, ok });
                form.AcceptButton = ok;
                // Closing the dialog any other way changes nothing.
                if (form.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                try
                {
                    this.device.ChangeName(name.Text);
                    // Navigate clears the status label, so the success text must be set after it.
                    this.Navigate(this.arguments);
                    this.lblStatus.Text = SR.DeviceNameChangeTo + " " + name.Text;
                }
                catch (Exception ex)
                {
                    this.lblStatus.Text = SR.ChangeDeviceNameFailed + ": " + ex.Message;
                }
            }
        }

        /// <summary>
        /// Asks the server for the module's firmware versions; the answer comes in
        /// Services_GetVersionsCompleted.
        /// </summary>
        private void UpgradeFirmware()
        {
            // First call only: creates the service for the site root and attaches the completion
            // handler.
            if (this.services == null)
            {
                // The site server the program uses.
                this.services = new RcxServices(new Uri(WebsiteUrls.Default.WebsiteHome, "/"));
                this.services.GetVersionsCompleted += Services_GetVersionsCompleted;
            }
            this.lblStatus.Text = SR.GetFirmwareVersionList;
            // Sends the device information and the UI culture; the answer arrives in
            // Services_GetVersionsCompleted.
            this.services.GetVersionsAsync(this.device.Information, GlobalSettings.Default.CurrentUICulture);
        }

        private void Services_GetVersionsCompleted(object sender, FirmwareVersionsEventArgs e)
        {
            this.lblStatus.Text = "";
            if (e.Error != null)
            {
                this.lblStatus.Text = SR.RequestError + ": " + e.Error.Message;
                return;
            }
            var entry = this.device.Information;
            // Keeps only versions above the installed one; an empty result means the module is up
            // to date.
            var newer = e.Data.Values.Where(v => v.Version > entry.FirmwareVersion).ToArray();
            if (newer.Length < 1)
            {
                this.lblStatus.Text = SR.FirmwareIsLatest;
                return;
            }
            // The last of the newer versions is the one offered and written.
            var latest = newer.Last();
            // The history lists the newer versions in the reverse of the order received.
            this.webHistory.DocumentText = VersionHistoryHtml.ToHtml(newer.Reverse().ToArray());
            this.webHistory.Visible = true;
            // Fills the [new version] and [date] placeholders, the date in the long form of the UI
            // culture.
            string question = SR.NewVersionAvailable.Replace("[new version]", latest.Version.ToString())
                .Replace("[date]", latest.Timestamp.ToString("D", GlobalSettings.Default.CurrentUICulture.DateTimeFormat));
            if (XtraMessageBox.Show(this, question, SR.FirmwareUpgrade, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            byte[] image;
            // Repeats the download until it succeeds or the user declines a retry, which ends the
            // upgrade.
            while (true)
            {
                this.lblStatus.Text = SR.FirmwareDownloading;
                try
                {
                    image = this.services.GetFirmware(entry.FirmwareId, latest);
                    break;
                }
                catch (Exception ex)
                {
                    this.lblStatus.Text = ex.Message;
                    if (XtraMessageBox.Show(this, SR.FirmwareDownloadFailed, SR.FirmwareUpgrade, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        return;
                    }
                }
            }
            this.lblStatus.Text = "";
            // Captured so the background work keeps this module even if the field changes while it
            // runs.
            var soundDevice = this.device;
            WriteAudioForm.Run(this, entry, SR.FirmwareUpgradeFinished, SR.FirmwareUpgradeFailed, (s, args) =>
            {
                ((BackgroundWorker)s).ReportProgress(0, SR.FirmwareUpgrading);
                DeviceFactoryData.UpdateFirmware(new SimpleBackgroundWorker((BackgroundWorker)s), soundDevice, image, latest.Version);
            });
        }

        /// <summary>
        /// Writes the model's factory settings and sounds to the module.
        /// </summary>
        private void Restore()
        {
            // Nothing is written unless the user confirms the warning.
            if (XtraMessageBox.Show(this, SR.Restore_EchoText, SR.Restore_Title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
            var soundDevice = this.device;
            WriteAudioForm.Run(this, soundDevice.Information, SR.AudioWriteFinished, SR.WriteFailed, (s, args) =>
            {
                var worker = (BackgroundWorker)s;
                // Loads the model's factory package on the worker thread, writes its settings,
                // then its sounds, then rereads the vehicles.
                var package = DeviceFactoryData.Load(soundDevice.Information.Model.ModelName, worker);
                var factory = (DeviceFactoryData)package.Payload;
                DeviceFactoryData.WriteConfig(soundDevice, factory);
                DeviceFactoryData.WriteAudio(new SimpleBackgroundWorker(worker), soundDevice, factory.LoadAudios(package), false, true);
                soundDevice.ReloadAllVehicles();
            });
            // Run shows the window modally, so the page is rebuilt only after the restore window
            // has closed.
            this.Navigate(this.arguments);
        }
    }
}

namespace Brivono.RCPlus.UI.Devices.EssVersion1
{
    /// <summary>
    /// Adds no members; it is a concrete page type over the abstract DeviceModule, as are the three
    /// classes below.
    /// </summary>
    public class EssProModule : DeviceModule
    {
    }

    public class EssOneModule : DeviceModule
    {
    }
}

namespace Brivono.RCPlus.UI.Devices.EssVersion2
{
    public class EssOnePlusModule : DeviceModule
    {
    }
}

namespace Brivono.RCPlus.UI.Devices.EssVersion3
{
    public class EssPro2Module : DeviceModule
    {
    }
}
