using System;
using System.Windows.Forms;

namespace Brivono.RCPlus.UI.Devices
{
    /// <summary>
    /// The page of a connected module: its information and each vehicle's installed sounds.
    /// </summary>
    public abstract class DeviceModule : ModuleBase
    {
        private readonly ListView lstInfo = new ListView { Dock = DockStyle.Top, Height = 160, View = View.Details, HeaderStyle = ColumnHeaderStyle.None };
        private readonly ListView lstSounds = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        protected DeviceModule()
        {
            this.lstInfo.Columns.Add("", 160);
            this.lstInfo.Columns.Add("", 360);
            this.lstSounds.Columns.Add("Vehicle", 70);
            this.lstSounds.Columns.Add("Type", 120);
            this.lstSounds.Columns.Add("Name", 240);
            this.Controls.Add(this.lstSounds);
            this.Controls.Add(this.lstInfo);
        }

        public override void Navigate(NavigateArguments args)
        {
            var url = args.Url as DeviceNavigateUrl;
            var device = url == null ? null : DeviceManager.Default.OpenDevice(url.DeviceId);
            this.lstInfo.Items.Clear();
            this.lstSounds.Items.Clear();
            if (device == null)
            {
                this.Title = SR.DeviceNotFound;
                base.Navigate(args);
                return;
            }
            var entry = device.Information;
            // A module not named yet is shown under its model key, as in the device list.
            this.Title = string.IsNullOrEmpty(entry.FriendlyName) ? entry.Model.ModelName : entry.FriendlyName;
            this.SubTitle = url.ModelName;
            this.AddInfo(SR.TitleDeviceId, entry.ISNString);
            this.AddInfo(SR.TitleDeviceSN, entry.SerialNumber);
            this.AddInfo(SR.FirmwareVersion, Convert.ToString(entry.FirmwareVersion));
            foreach (var vehicle in device.Vehicles)
            {
                foreach (var sound in vehicle.SoundComponents)
                {
                    this.lstSounds.Items.Add(new ListViewItem(new[] { vehicle.Id.ToString(), sound.AudioType.ToString(), sound.Name }));
                }
            }
            base.Navigate(args);
        }

        private void AddInfo(string name, string value)
        {
            this.lstInfo.Items.Add(new ListViewItem(new[] { name, value }));
        }
    }
}

namespace Brivono.RCPlus.UI.Devices.EssVersion1
{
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
