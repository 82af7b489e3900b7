/*
 * Builds the application window: a device list docked left, a toolbar on top and a MainPanel
 * filling the rest. It keeps the list in step with DeviceManager.Default, whose added and removed
 * events reload the whole list on the window's thread. An added module's page is opened, and the
 * window goes home when the module whose page is open goes away. Windows device-change messages
 * start new USB and serial checks, and the same checks run once when the window is first shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Brivono.RCPlus.UI;
using Brivono.RCPlus.Win.Forms;
using Brivono.RCPlus.Win.Properties;
using DevExpress.XtraEditors;

namespace Brivono.RCPlus.Win
{
    /// <summary>
    /// The main window: the connected modules on the left, the page commands on top and MainPanel
    /// with the current page.
    /// </summary>
    public class MainForm : XtraForm, IMainForm
    {
        private readonly MainPanel mainPanel;
        private readonly ListBox lstDevices;
        private readonly ToolStrip toolBar;
        private readonly ToolStripButton btnRefresh;
        /// <summary>
        /// Maps a model name to the page that Refresh reloads; keys are case-insensitive, and a
        /// later ConnectCommand for the same model replaces the earlier page.
        /// </summary>
        private readonly Dictionary<string, ModuleBase> devicePages = new Dictionary<string, ModuleBase>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Caches list icons per model name, filled before an entry is added so the draw handler
        /// can index it directly; a null icon is stored and simply not drawn.
        /// </summary>
        private readonly Dictionary<string, System.Drawing.Image> modelIcons = new Dictionary<string, System.Drawing.Image>();

        public MainForm()
        {
            this.Text = Application.ProductName;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.StartPosition = FormStartPosition.CenterScreen;

            this.mainPanel = new MainPanel { Dock = DockStyle.Fill };
            // Owner drawn so each row can show its model icon; 26-pixel rows fit the 24-pixel icon
            // with a pixel of margin above and below.
            this.lstDevices = new ListBox { Dock = DockStyle.Left, Width = 200, IntegralHeight = false, DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 26 };
            this.lstDevices.DrawItem += LstDevices_DrawItem;
            this.toolBar = new ToolStrip { Dock = DockStyle.Top };
            this.toolBar.Items.Add("<", null, (s, e) => this.mainPanel.Prev());
            this.toolBar.Items.Add(">", null, (s, e) => this.mainPanel.Next());
            this.toolBar.Items.Add("Home", null, (s, e) => this.mainPanel.Navigate(new SystemNavigateUrl("home")));
            this.toolBar.Items.Add("Resources", null, (s, e) => this.mainPanel.Navigate(new ResourceNavigateUrl()));
            this.toolBar.Items.Add("Sounds", null, (s, e) => this.mainPanel.Navigate(WebsiteUrls.Default.WebsiteHome));
            this.toolBar.Items.Add("Settings", null, (s, e) => this.mainPanel.Navigate(new SystemNavigateUrl("settings")));
            this.btnRefresh = new ToolStripButton(SR.Refresh, null, (s, e) => this.RefreshDevicePage()) { Enabled = false };
            this.toolBar.Items.Add(this.btnRefresh);
            this.toolBar.Items.Add(SR.Login, null, (s, e) => this.Login());
            // mainPanel is added first because WinForms docks the last-added controls first, so
            // the Fill panel takes only the space the toolbar and list leave.
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.lstDevices);
            this.Controls.Add(this.toolBar);

            // A module renamed on its page: the list shows the new name.
            this.mainPanel.TitleChanged += (s, e) => { this.UpdateTitle(); this.lstDevices.Invalidate(); };
            // Refresh means something only on a device page, which is when DeviceId is not
            // Guid.Empty.
            this.mainPanel.CategoryChanged += (s, e) => this.btnRefresh.Enabled = this.mainPanel.DeviceId != Guid.Empty;
            this.lstDevices.SelectedIndexChanged += (s, e) =>
            {
                var entry = this.lstDevices.SelectedItem as DeviceEntry;
                // Choosing the module whose page is already open does nothing, so that page is not
                // reloaded.
                if (entry != null && entry.ISN != this.mainPanel.DeviceId)
                {
                    this.mainPanel.Navigate(entry);
                }
            };
            // These handlers are removed in OnFormClosed, so DeviceManager.Default stops calling
            // into the closed window.
            DeviceManager.Default.DeviceAdded += DeviceManager_DeviceAdded;
            DeviceManager.Default.DeviceRemoved += DeviceManager_DeviceRemoved;
        }

        public MainPanel MainPanel { get { return this.mainPanel; } }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            this.mainPanel.Navigate(new SystemNavigateUrl("home"));
            this.UpdateDeviceList();
            // Modules already plugged in over USB or serial.
            DeviceManager.Default.CheckUsbDevice(10);
            DeviceManager.Default.CheckSerialDevice(10);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // WM_DEVICECHANGE with DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE: a module was plugged in or out.
            if (m.Msg == 0x0219 && (m.WParam.ToInt32() == 0x8000 || m.WParam.ToInt32() == 0x8004))
            {
                DeviceManager.Default.CheckUsbDevice(2000);
                DeviceManager.Default.CheckSerialDevice(2000);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            DeviceManager.Default.DeviceAdded -= DeviceManager_DeviceAdded;
            DeviceManager.Default.DeviceRemoved -= DeviceManager_DeviceRemoved;
            base.OnFormClosed(e);
        }

        private void UpdateTitle()
        {
            this.Text = string.IsNullOrEmpty(this.mainPanel.Category)
                ? this.mainPanel.Title
                : this.mainPanel.Title + " - " + this.mainPanel.Category;
        }

        private void DeviceManager_DeviceAdded(object sender, DeviceAddedEventArgs e)
        {
            // BeginInvoke queues the work on the window's thread without blocking the caller, so
            // the list and panel are only touched from that thread.
            this.BeginInvoke(new Action(() =>
            {
                this.UpdateDeviceList();
                this.mainPanel.Navigate(e.Entry);
            }));
        }

        private void DeviceManager_DeviceRemoved(object sender, DeviceRemovedEventArgs e)
        {
            this.BeginInvoke(new Action(() =>
            {
                this.UpdateDeviceList();
                // Only the removal of the module whose page is open sends the window home; other
                // pages stay.
                if (this.mainPanel.DeviceId == e.Entry.ISN)
                {
                    this.mainPanel.Navigate(new SystemNavigateUrl("home"));
                }
            }));
        }

        private void UpdateDeviceList()
        {
            // The list is rebuilt from scratch on every change, and clearing it drops the current
            // selection.
            this.lstDevices.Items.Clear();
            foreach (var entry in DeviceManager.Default.GetDevices())
            {
                if (!this.modelIcons.ContainsKey(entry.Model.ModelName))
                {
                    this.modelIcons[entry.Model.ModelName] = DeviceInformationData.GetModelIcon24(entry.Model.ModelName);
                }
                this.lstDevices.Items.Add(entry);
            }
        }

        private void LstDevices_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            // Index is -1 when an empty list is drawn, so only the background is painted.
            if (e.Index < 0)
            {
                return;
            }
            var entry = (DeviceEntry)this.lstDevices.Items[e.Index];
            var icon = this.modelIcons[entry.Model.ModelName];
            if (icon != null)
            {
                e.Graphics.DrawImage(icon, e.Bounds.X + 1, e.Bounds.Y + 1, 24, 24);
            }
            // The text starts at 28, just past the icon drawn at 1 with width 24. Its label comes
            // from DeviceEntry.ToString, so a renamed module shows its FriendlyName.
            TextRenderer.DrawText(e.Graphics, entry.ToString(), e.Font, new System.Drawing.Point(e.Bounds.X + 28, e.Bounds.Y + 5), e.ForeColor);
        }

        /// <summary>
        /// Joins the device page of a model to the window's device commands.
        /// </summary>
        public void ConnectCommand(string modelName, ModuleBase panel)
        {
            this.devicePages[modelName] = panel;
        }

        private void RefreshDevicePage()
        {
            // Does nothing unless the open page has a DeviceNavigateUrl and a page was connected
            // for its model; that page is then navigated again as a new visit.
            var url = this.mainPanel.Url as DeviceNavigateUrl;
            ModuleBase page;
            if (url != null && this.devicePages.TryGetValue(url.ModelName, out page))
            {
                page.Navigate(new NavigateArguments(url, NavigateDirection.New));
            }
        }

        public void Login()
        {
            using (var form = new LoginForm())
            {
                // The dialog result is not read; the using block disposes the form once it closes.
                form.ShowDialog(this);
            }
        }

        /// <summary>
        /// Writes a resource to the module chosen in the list (or the one whose page is open, or
        /// the only one connected).
        /// </summary>
        public void WriteAudio(Guid resourceId)
        {
            var devices = DeviceManager.Default.GetDevices();
            // Tries the list selection first, then the module whose page is open, then the first
            // connected module.
            var device = this.lstDevices.SelectedItem as DeviceEntry
                ?? devices.FirstOrDefault(d => d.ISN == this.mainPanel.DeviceId)
                ?? devices.FirstOrDefault();
            if (device == null)
            {
                XtraMessageBox.Show(this, SR.CompatibleDeviceNotFound, SR.Error);
                return;
            }
            WriteAudioForm.WriteAudio(this, Settings.Default, device, 0, resourceId);
        }
    }
}
