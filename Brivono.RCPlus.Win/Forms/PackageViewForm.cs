/*
 * Shows a resource package in read-only fields, shows its download link as a QR code, and lets the
 * user install it to a connected device. The constructor locks the editors and subscribes to the
 * shared DeviceManager's add and remove events. OnShown calls Import before building the device
 * list, because the list is filtered by the loaded resource's product type. Windows device-change
 * messages trigger rescans, and the add or remove events that result rebuild the list on the UI
 * thread. Installing needs an elevated process; otherwise the button offers a restart as
 * administrator.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraPrinting.BarCode;
using DevExpress.XtraSplashScreen;
using ICSharpCode.SharpZipLib.Zip;
using Brivono.Editors;
using Brivono.RCPlus.Win.Properties;
using Brivono.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Brivono.RCPlus.Win.Forms
{
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public partial class PackageViewForm : FormBase
    {
        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Settings settings = Settings.Default;
        /// <summary>
        /// Shared device manager; its DeviceAdded and DeviceRemoved events are subscribed in
        /// InitializeDevices and may be raised off the UI thread.
        /// </summary>
        private readonly DeviceManager client = DeviceManager.Default;

        private readonly string fileName;
        /// <summary>
        /// Stays null until Import runs, and also when the package does not hold an AudioResource;
        /// UpdateDeviceList then applies no product filter.
        /// </summary>
        private AudioResource resource;

        // Device change message
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// The path given here is the package that OnShown imports and that the install button
        /// sends.
        /// </summary>
        public PackageViewForm(string fileName) : base("Package Viewer", null)
        {
            this.fileName = fileName;

            InitializeComponent();

            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;

            cmbType.Properties.Items.Clear();
            // Only one MIME entry exists, so Import's type lookup either matches it or falls back
            // to index 0.
            cmbType.Properties.Items.Add(new MimeType("ESSAUDIO1", "ESS Audio"));
            cmbType.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            cmbType.SelectedIndex = 0;

            txtName.Properties.ReadOnly = true;
            txtAuthor.Properties.ReadOnly = true;
            numRevision.Properties.ReadOnly = true;
            txtDesc.Properties.ReadOnly = true;
            cmbType.Properties.ReadOnly = true;

            // Runs after InitializeComponent because it wires cmbDeviceList, which must already
            // exist.
            InitializeDevices();
        }

        protected override void WndProc(ref Message msg)
        {
            // The base handler runs first, so device-change handling never replaces normal message
            // processing.
            base.WndProc(ref msg);

            WndProcHandle(ref msg);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Elevated processes wire the real install handler; others get the shield image and a
            // handler that only asks for a restart as administrator.
            if (UAC.IsRunAsAdmin())
            {
                btnToDevice.Image = null;
                btnToDevice.Click += btnToDevice_Click;
            }
            else
            {
                btnToDevice.Image = UAC.GetUacShieldImage();
                btnToDevice.Click += (sender, e1) =>
                {
                    try
                    {
                        ProgramBase.Default.RestartAsAdmin(true);
                    }
                    catch (Exception ex)
                    {
                        XtraMessageBox.Show(this, "Request administrator privilege failed: \r\n\r\n" + ex.Message, "Request admin privilege failed");

                    }

                    return;
                };
            }
        }

        // Push the package to Smart RCP
        private void btnToDevice_Click(object sender, EventArgs e)
        {
            // The button is disabled while nothing is selected, but the null check still guards a
            // direct call.
            var device = cmbDeviceList.SelectedItem as DeviceEntry;

            if (device == null)
                return;

            byte identifier = 0;

            WriteAudioForm.WriteAudio(this, settings, device, identifier, fileName, 0x00, true);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // Closes any DevExpress splash screen still open before the import work starts.
            SplashScreenManager.CloseForm(false);

            // Import package files
            Import(fileName);
            // Devices connected before this form opened raise no DeviceAdded here.
            UpdateDeviceList(client.GetDevices());

            // Check for already-connected Smart RCP over USB or serial
            client.CheckUsbDevice(10);
            client.CheckSerialDevice(10);
        }

        public void Import(string fileName)
        {
            var package = ResourcePackage.FromZip(this.fileName);

            // The as-cast gives null for any other resource kind, which selects the placeholder
            // branch below.
            resource = package.Resource as AudioResource;

            // Unknown resource format
            if (resource == null)
            {
                barCodeControl1.Text = ResourceService.GetDownloadUrl(Guid.Empty);
                cmbType.SelectedIndex = 0;
                txtName.Text = "unnamed resource";
                txtDesc.Text = "Add a description here.";
                pictureBoxIcon.Image = null;

                return;
            }

            // The QR code built in InitializeComponent encodes this URL, so scanning it leads to
            // this resource's download page.
            barCodeControl1.Text = ResourceService.GetDownloadUrl(resource.Id);

            // Audio resource
            foreach (MimeType item in cmbType.Properties.Items)
                if (item.MIME == resource.Type)
                {
                    cmbType.SelectedItem = item;
                    break;
                }

            // Unknown resource type fallback
            if (cmbType.SelectedItem == null)
                cmbType.SelectedIndex = 0;

            txtName.Text = resource.Name;
            txtAuthor.Text = resource.Publisher;
            numRevision.Value = resource.Revision;
            txtDesc.Text = resource.Description;

            // Cache directory
            var cachePath = Path.Combine(Path.GetDirectoryName(fileName), "cache", resource.IdString);

            // Make sure the cache directory is exists
            if (!Directory.Exists(cachePath))
                Directory.CreateDirectory(cachePath);

            // Unpack package file into cache directory
            if (!File.Exists(Path.Combine(cachePath, "package.xml")))
            {
                ZipInputStream str = null;

                try
                {
                    str = new ZipInputStream(File.OpenRead(fileName));

                    DecompressArchive(cachePath, str);
                }
                finally
                {
                    // Closing in finally releases the zip stream even when DecompressArchive
                    // throws partway.
                    if (str != null)
                        str.Close();
                }
            }

            foreach (var type in resource.ComponentTypes)
            {
            }

            var iconPath = Path.Combine(cachePath, "icon");

            if (string.IsNullOrEmpty(iconPath) || !File.Exists(iconPath))
            {
                pictureBoxIcon.Image = null;
                pictureBoxIcon.Tag = null;
            }
            else
            {
                // LoadAsync loads the image in the background; Tag keeps the path, or null when
                // there is no icon.
                pictureBoxIcon.LoadAsync(iconPath);
                pictureBoxIcon.Tag = iconPath;
            }

            // The engine type is always shown as vehicle and cannot be changed here.
            radioGroupEngineType.EditValue = "vehicle";
            radioGroupEngineType.Enabled = false;
        }

        // Unpack archive file
        private void DecompressArchive(string path, ZipInputStream stream)
        {
            ZipEntry entry;

            var basePath = Path.GetFullPath(path);
            // The trailing separator makes the prefix test exact: with base C:\c\X, an entry
            // resolving to C:\c\X2\f starts with C:\c\X but not with C:\c\X\ and is rejected.
            var baseDir = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

            while ((entry = stream.GetNextEntry()) != null)
            {
                // GetFullPath collapses .. segments, so an entry named ..\..\f resolves outside
                // basePath and fails the check below.
                var outFilePath = Path.GetFullPath(Path.Combine(basePath, entry.Name));

                // Only extract entries that resolve inside the target directory
                if (!outFilePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                {
                    log.Warn("Skipping archive entry outside of the cache directory: " + entry.Name);
                    continue;
                }

                // Directory entries only create folders; no stream data is read for them.
                if (entry.IsDirectory)
                {
                    // Create directory
                    Directory.CreateDirectory(outFilePath);
                    continue;
                }

                // Zip tools may leave out the entries of a file's folders
                Directory.CreateDirectory(Path.GetDirectoryName(outFilePath));

                // Open file for write
                FileStream str = File.Create(outFilePath);

                try
                {
                    // Size is only a starting value; the loop overwrites it with each read count
                    // and stops on the data, not on the header size.
                    long size = entry.Size;
                    // A block at a time: entries with data descriptors have no size here (-1).
                    byte[] buf = new byte[4096];

                    // Write blocks
                    while (true)
                    {
                        // ZipInputStream.Read returns 0 at the end of the current entry, which
                        // ends the copy for this file.
                        size = stream.Read(buf, 0, buf.Length);

                        if (size <= 0)
                            break;

                        // The cast cannot overflow because a read never returns more than the
                        // 4096-byte buffer length.
                        str.Write(buf, 0, (int)size);
                    }
                }
                finally
                {
                    // Close file
                    str.Close();
                }
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Disposes the designer's component container, then lets the base form dispose its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DevExpress.XtraPrinting.BarCode.QRCodeGenerator qrCodeGenerator1 = new DevExpress.XtraPrinting.BarCode.QRCodeGenerator();
            this.txtName = new DevExpress.XtraEditors.TextEdit();
            this.radioGroupEngineType = new DevExpress.XtraEditors.RadioGroup();
            this.pictureBoxIcon = new DevExpress.XtraEditors.PictureEdit();
            this.labelControl10 = new DevExpress.XtraEditors.LabelControl();
            this.txtAuthor = new DevExpress.XtraEditors.TextEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.txtDesc = new DevExpress.XtraEditors.MemoEdit();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl12 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.numRevision = new DevExpress.XtraEditors.SpinEdit();
            this.cmbType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.barCodeControl1 = new DevExpress.XtraEditors.BarCodeControl();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.btnToDevice = new DevExpress.XtraEditors.SimpleButton();
            this.cmbDeviceList = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupEngineType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAuthor.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDesc.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRevision.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDeviceList.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // txtName
            // 
            this.txtName.EnterMoveNextControl = true;
            this.txtName.Location = new System.Drawing.Point(329, 9);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(301, 28);
            this.txtName.TabIndex = 116;
            // 
            // radioGroupEngineType
            // 
            this.radioGroupEngineType.EditValue = "vehicle";
            this.radioGroupEngineType.EnterMoveNextControl = true;
            this.radioGroupEngineType.Location = new System.Drawing.Point(329, 234);
            this.radioGroupEngineType.Name = "radioGroupEngineType";
            this.radioGroupEngineType.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("vehicle", "Vehicle Model"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("aircraft", "Aircraft Model")});
            this.radioGroupEngineType.Size = new System.Drawing.Size(403, 24);
            this.radioGroupEngineType.TabIndex = 122;
            // 
            // pictureBoxIcon
            // 
            this.pictureBoxIcon.Location = new System.Drawing.Point(0, 12);
            this.pictureBoxIcon.Name = "pictureBoxIcon";
            this.pictureBoxIcon.Properties.AllowFocused = false;
            this.pictureBoxIcon.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;
            this.pictureBoxIcon.Size = new System.Drawing.Size(256, 256);
            this.pictureBoxIcon.TabIndex = 112;
            // 
            // labelControl10
            // 
            this.labelControl10.Location = new System.Drawing.Point(281, 94);
            this.labelControl10.Name = "labelControl10";
            this.labelControl10.Size = new System.Drawing.Size(59, 22);
            this.labelControl10.TabIndex = 114;
            this.labelControl10.Text = "Author:";
            // 
            // txtAuthor
            // 
            this.txtAuthor.EnterMoveNextControl = true;
            this.txtAuthor.Location = new System.Drawing.Point(329, 91);
            this.txtAuthor.Name = "txtAuthor";
            this.txtAuthor.Size = new System.Drawing.Size(301, 28);
            this.txtAuthor.TabIndex = 120;
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(288, 137);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(43, 22);
            this.labelControl4.TabIndex = 111;
            this.labelControl4.Text = "Desc:";
            // 
            // txtDesc
            // 
            this.txtDesc.EnterMoveNextControl = true;
            this.txtDesc.Location = new System.Drawing.Point(329, 119);
            this.txtDesc.Name = "txtDesc";
            this.txtDesc.Size = new System.Drawing.Size(403, 109);
            this.txtDesc.TabIndex = 121;
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(288, 15);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(51, 22);
            this.labelControl3.TabIndex = 110;
            this.labelControl3.Text = "Name:";
            // 
            // labelControl12
            // 
            this.labelControl12.Location = new System.Drawing.Point(276, 66);
            this.labelControl12.Name = "labelControl12";
            this.labelControl12.Size = new System.Drawing.Size(71, 22);
            this.labelControl12.TabIndex = 115;
            this.labelControl12.Text = "Revision:";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(291, 43);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(51, 22);
            this.labelControl2.TabIndex = 109;
            this.labelControl2.Text = "MIME:";
            // 
            // numRevision
            // 
            this.numRevision.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.numRevision.EnterMoveNextControl = true;
            this.numRevision.Location = new System.Drawing.Point(329, 63);
            this.numRevision.Name = "numRevision";
            this.numRevision.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.numRevision.Properties.IsFloatValue = false;
            this.numRevision.Properties.Mask.EditMask = "N00";
            this.numRevision.Size = new System.Drawing.Size(67, 28);
            this.numRevision.TabIndex = 119;
            // 
            // cmbType
            // 
            this.cmbType.EnterMoveNextControl = true;
            this.cmbType.Location = new System.Drawing.Point(329, 37);
            this.cmbType.Name = "cmbType";
            this.cmbType.Properties.AllowFocused = false;
            this.cmbType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbType.Size = new System.Drawing.Size(301, 28);
            this.cmbType.TabIndex = 118;
            // 
            // barCodeControl1
            // 
            this.barCodeControl1.AutoModule = true;
            this.barCodeControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.barCodeControl1.ForeColor = System.Drawing.Color.Black;
            this.barCodeControl1.Location = new System.Drawing.Point(-3, 6);
            this.barCodeControl1.Module = 3D;
            this.barCodeControl1.Name = "barCodeControl1";
            this.barCodeControl1.Padding = new System.Windows.Forms.Padding(10, 2, 10, 0);
            this.barCodeControl1.ShowText = false;
            this.barCodeControl1.Size = new System.Drawing.Size(100, 100);
            qrCodeGenerator1.CompactionMode = DevExpress.XtraPrinting.BarCode.QRCodeCompactionMode.Byte;
            qrCodeGenerator1.Version = DevExpress.XtraPrinting.BarCode.QRCodeVersion.Version4;
            this.barCodeControl1.Symbology = qrCodeGenerator1;
            this.barCodeControl1.TabIndex = 123;
            this.barCodeControl1.Text = "http://****/resource/7719212FEB394B99BF218AD15592B537";
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = System.Drawing.Color.White;
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.barCodeControl1);
            this.panelControl1.Location = new System.Drawing.Point(636, 9);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(96, 96);
            this.panelControl1.TabIndex = 124;
            // 
            // btnToDevice
            // 
            this.btnToDevice.AllowFocus = false;
            this.btnToDevice.Location = new System.Drawing.Point(581, 306);
            this.btnToDevice.Name = "btnToDevice";
            this.btnToDevice.Size = new System.Drawing.Size(75, 46);
            this.btnToDevice.TabIndex = 125;
            this.btnToDevice.Text = "Install to device";
            // 
            // cmbDeviceList
            // 
            this.cmbDeviceList.EnterMoveNextControl = true;
            this.cmbDeviceList.Location = new System.Drawing.Point(352, 315);
            this.cmbDeviceList.Name = "cmbDeviceList";
            this.cmbDeviceList.Properties.AllowFocused = false;
            this.cmbDeviceList.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbDeviceList.Size = new System.Drawing.Size(204, 28);
            this.cmbDeviceList.TabIndex = 126;
            // 
            // PackageViewForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(738, 451);
            this.Controls.Add(this.cmbDeviceList);
            this.Controls.Add(this.btnToDevice);
            this.Controls.Add(this.panelControl1);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.radioGroupEngineType);
            this.Controls.Add(this.pictureBoxIcon);
            this.Controls.Add(this.labelControl10);
            this.Controls.Add(this.txtAuthor);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.txtDesc);
            this.Controls.Add(this.labelControl3);
            this.Controls.Add(this.labelControl12);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.numRevision);
            this.Controls.Add(this.cmbType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "PackageViewForm";
            ((System.ComponentModel.ISupportInitialize)(this.txtName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupEngineType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtAuthor.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDesc.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRevision.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cmbDeviceList.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private IContainer components;
        private TextEdit txtName;
        private RadioGroup radioGroupEngineType;
        private PictureEdit pictureBoxIcon;
        private LabelControl labelControl10;
        private TextEdit txtAuthor;
        private LabelControl labelControl4;
        private MemoEdit txtDesc;
        private LabelControl labelControl3;
        private LabelControl labelControl12;
        private LabelControl labelControl2;
        private SpinEdit numRevision;
        private ComboBoxEdit cmbType;
        private BarCodeControl barCodeControl1;
        private PanelControl panelControl1;
        private SimpleButton btnToDevice;
        private ComboBoxEdit cmbDeviceList;
        #endregion

        #region Device Detection Logic

        // Initialize devices tracking
        public void InitializeDevices()
        {
            // With typing disabled, the only way to choose a device is from the list that
            // UpdateDeviceList fills.
            cmbDeviceList.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            cmbDeviceList.SelectedIndexChanged += cmbDeviceList_SelectedIndexChanged;

            // Calling the handler once at startup disables the install button while the list is
            // still empty.
            cmbDeviceList_SelectedIndexChanged(cmbDeviceList, EventArgs.Empty);

            // Add events
            client.DeviceAdded += client_DeviceAdded;
            client.DeviceRemoved += client_DeviceRemoved;
        }

        // When a device is selected
        private void cmbDeviceList_SelectedIndexChanged(object sender, EventArgs e)
        {
            var device = cmbDeviceList.SelectedItem as DeviceEntry;

            btnToDevice.Enabled = (device != null);
        }

        // Device detection logic
        protected void WndProcHandle(ref Message msg)
        {
            // Only arrival and removal-complete notifications cause a rescan; other
            // WM_DEVICECHANGE codes are ignored.
            if (msg.Msg == WM_DEVICECHANGE)
            {
                IntPtr wParam = msg.WParam;

                switch (wParam.ToInt32())
                {
                    // Arrival and removal both rescan USB and serial; the scan results reach the
                    // form through DeviceAdded and DeviceRemoved.
                    case DBT_DEVICEARRIVAL:
                        // Insertted
                        client.CheckUsbDevice(2000);
                        client.CheckSerialDevice(2000);

                        break;
                    case DBT_DEVICEREMOVECOMPLETE:
                        // Removed
                        client.CheckUsbDevice(2000);
                        client.CheckSerialDevice(2000);

                        break;
                    default:
                        break;
                }
            }
        }

        private void client_DeviceAdded(object sender, DeviceAddedEventArgs e)
        {
            // Invoke runs the handler again synchronously on the UI thread, where InvokeRequired
            // is false and the list is rebuilt.
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler<DeviceAddedEventArgs>(client_DeviceAdded), new object[] { sender, e });
                return;
            }

            UpdateDeviceList(client.GetDevices());
        }

        private void client_DeviceRemoved(object sender, DeviceRemovedEventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler<DeviceRemovedEventArgs>(client_DeviceRemoved), new object[] { sender, e });
                return;
            }

            UpdateDeviceList(client.GetDevices());
        }

        private void UpdateDeviceList(IList<DeviceEntry> list)
        {
            // The selection is saved before Clear, which drops it, so it can be restored
            // afterwards.
            var selectedEntry = cmbDeviceList.SelectedItem as DeviceEntry;
            var productType = VehicleTypes.Undefined;

            if (resource != null)
                productType = resource.ProductType;

            cmbDeviceList.Properties.Items.Clear();
            foreach (var item in client.GetDevices())
            {
                if (productType == VehicleTypes.Undefined)
                {
                    // Accecpt any RCP device
                    cmbDeviceList.Properties.Items.Add(item);
                }
                else if ((item.VehicleTypes & productType) == productType)
                {
                    // Accept specified product resource support device only
                    cmbDeviceList.Properties.Items.Add(item);
                }
            }

            if (cmbDeviceList.Properties.Items.Count > 0)
            {
                // Keep the previously selected device
                if (selectedEntry != null)
                {
                    foreach (var item in cmbDeviceList.Properties.Items)
                    {
                        var entry = item as DeviceEntry;

                        // Matching on ISN keeps the earlier choice even when the rebuilt list
                        // holds different entry objects for the same device.
                        if (entry != null && entry.ISN == selectedEntry.ISN)
                        {
                            cmbDeviceList.SelectedItem = entry;
                            break;
                        }
                    }
                }

                // Select first device
                if (cmbDeviceList.SelectedItem == null)
                    cmbDeviceList.SelectedItem = cmbDeviceList.Properties.Items[0];
            }
        }
        #endregion
    }
}
