using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Brivono.RCPlus
{
    /// <summary>
    /// USB identity of a serial port, taken from its device instance name
    /// (USB\VID_xxxx&amp;PID_yyyy\...).
    /// </summary>
    public class DeviceID
    {
        private static readonly Regex UsbInstance = new Regex(@"^USB\\VID_([0-9A-F]{4})&PID_([0-9A-F]{4})(\\.*)?$", RegexOptions.IgnoreCase);

        public DeviceID(int vid, int pid, string instanceName, string locationInfo)
        {
            this.VID = vid;
            this.PID = pid;
            this.InstanceName = instanceName;
            this.LocationInfo = locationInfo;
        }

        public int VID { get; private set; }

        public int PID { get; private set; }

        public string InstanceName { get; private set; }

        /// <summary>
        /// Registry LocationInformation of the device, or null.
        /// </summary>
        public string LocationInfo { get; private set; }

        public string PortName { get; set; }

        /// <summary>
        /// Null unless instanceName is a USB instance path.
        /// </summary>
        public static DeviceID Parse(string instanceName, string locationInfo)
        {
            if (string.IsNullOrEmpty(instanceName)) return null;
            Match match = UsbInstance.Match(instanceName);
            if (!match.Success) return null;
            return new DeviceID(int.Parse(match.Groups[1].Value, NumberStyles.HexNumber),
                int.Parse(match.Groups[2].Value, NumberStyles.HexNumber), instanceName, locationInfo);
        }

        public override string ToString()
        {
            return string.Format("VID_{0:X4}&PID_{1:X4} {2} {3}", this.VID, this.PID, this.PortName, this.LocationInfo).Trim();
        }
    }
}
