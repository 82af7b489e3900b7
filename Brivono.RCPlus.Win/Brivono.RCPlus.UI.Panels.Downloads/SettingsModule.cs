/*
 * Lets the user connect serial ports by hand and set three program flags kept in
 * GlobalSettings.Default. Navigate reloads the port names from the system, the saved flags and the
 * list of failed connections; any checkbox change saves all three flags together. The ports list
 * remembers every port connected from this page, and each Connect or Disconnect sends the whole
 * remaining set to DeviceManager on a background thread, so a port stays connected until it is
 * disconnected here.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Brivono.RCPlus.UI.Panels.Downloads
{
    /// <summary>
    /// The serial ports, from which a port is connected by hand, and the program's flags.
    /// </summary>
    public class SettingsModule : ModuleBase
    {
        /// <summary>
        /// The default editable style lets a port name that is not in the list be typed; Connect
        /// reads the Text.
        /// </summary>
        private readonly ComboBox cmbPort = new ComboBox { Width = 240 };
        private readonly Button btnConnect = new Button { Text = "Connect", AutoSize = true };
        private readonly Button btnDisconnect = new Button { Text = "Disconnect", AutoSize = true };
        /// <summary>
        /// Shows each failed connection as "endpoint: message", refilled by ShowFailed.
        /// </summary>
        private readonly ListBox lstFailed = new ListBox { Width = 480, Height = 80 };
        private readonly CheckBox chkAdvanced = new CheckBox { Text = SR.Advanced, AutoSize = true };
        private readonly CheckBox chkDebug = new CheckBox { Text = SR.Debug, AutoSize = true };
        private readonly CheckBox chkSkipFailed = new CheckBox { Text = "Skip serial ports that failed", AutoSize = true };
        /// <summary>
        /// Names of the ports connected from this page, each held at most once.
        /// </summary>
        private readonly List<string> ports = new List<string>();

        public SettingsModule()
        {
            this.Title = "Settings";
            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            var portRow = new FlowLayoutPanel { AutoSize = true };
            portRow.Controls.AddRange(new Control[] { this.cmbPort, this.btnConnect, this.btnDisconnect });
            layout.Controls.AddRange(new Control[] { new Label { Text = "Serial port", AutoSize = true }, portRow, this.lstFailed, this.chkAdvanced, this.chkDebug, this.chkSkipFailed });
            this.Controls.Add(layout);

            // Both buttons pass the typed or chosen name; only the flag differs.
            this.btnConnect.Click += (s, e) => this.Connect(this.cmbPort.Text, true);
            this.btnDisconnect.Click += (s, e) => this.Connect(this.cmbPort.Text, false);
            this.chkAdvanced.CheckedChanged += (s, e) => this.SaveFlags();
            this.chkDebug.CheckedChanged += (s, e) => this.SaveFlags();
            this.chkSkipFailed.CheckedChanged += (s, e) => this.SaveFlags();
            // BeginInvoke refreshes the failed list on the UI thread whatever thread raises the
            // event.
            DeviceManager.Default.DeviceAddFailed += (s, e) => this.BeginInvoke(new Action(this.ShowFailed));
        }

        public override void Navigate(NavigateArguments args)
        {
            this.cmbPort.Items.Clear();
            // The list is read again on every visit, so ports plugged in since the last one
            // appear.
            this.cmbPort.Items.AddRange(SerialPort.GetPortNames());
            var settings = GlobalSettings.Default;
            this.chkAdvanced.Checked = settings.AdvancedMode;
            this.chkDebug.Checked = settings.DebugMode;
            this.chkSkipFailed.Checked = settings.SkipFailedSerialPort;
            this.ShowFailed();
            base.Navigate(args);
        }

        /// <summary>
        /// Connects (or disconnects) a port; the ports connected here stay connected together.
        /// </summary>
        public void Connect(string portName, bool connect)
        {
            // An empty name changes nothing and starts no refresh.
            if (string.IsNullOrEmpty(portName))
            {
                return;
            }
            // Removing first keeps each name once; for example with COM3 held, connecting COM4
            // gives COM3 and COM4, and then disconnecting COM3 leaves COM4 alone.
            this.ports.Remove(portName);
            if (connect)
            {
                this.ports.Add(portName);
            }
            // The endpoints are built here, so the thread works on a fixed array rather than on
            // the list.
            var endPoints = this.ports.Select(p => new SerialPortEndPoint(p, null)).ToArray();
            // The refresh runs off the UI thread; as a background thread it does not keep the
            // process alive at exit.
            new Thread(() => DeviceManager.Default.RefreshSerialDevice(endPoints)) { IsBackground = true }.Start();
        }

        private void ShowFailed()
        {
            this.lstFailed.Items.Clear();
            foreach (var item in DeviceManager.Default.GetConnectFailedDevices())
            {
                this.lstFailed.Items.Add(item.EndPoint + ": " + item.Message);
            }
        }

        private void SaveFlags()
        {
            var settings = GlobalSettings.Default;
            settings.AdvancedMode = this.chkAdvanced.Checked;
            settings.DebugMode = this.chkDebug.Checked;
            settings.SkipFailedSerialPort = this.chkSkipFailed.Checked;
            // The flags are saved to the settings file on every change, with no separate save
            // step.
            settings.SaveAppSetting();
        }
    }
}
