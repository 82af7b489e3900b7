using System;
using System.Linq;
using System.Text;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class ReadFirmwareInfoResponseMessage : ResponseMessage
    {
        #region Members
        /// <summary>
        /// Shared by all instances; the false argument selects the byte order used for the 32-bit
        /// config version.
        /// </summary>
        private static readonly BitFormatter formatter = new BitFormatter(false);
        #endregion Members

        public FirmwareInfo Information
        {
            get;
            set;
        }

        public ReadFirmwareInfoResponseMessage()
            : base(MessageIds.ReadFirmwareInfoResponse)
        {
        }

        // unpack message response body from buffer
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // Fixed layout: 16-byte version, 4-byte config version, 1-byte max power, 32-byte
            // model, 53 bytes total, so the returned offset is the input offset plus 53.
            FirmwareInfo info = new FirmwareInfo();

            // string buffer maybe terminated with null characters
            string version = Encoding.UTF8.GetString(buffer, offset, 16).TrimEnd(new [] { '\0' });
            offset += 16;

            // config version enumeration is sent as 32 bit number
            info.ConfigVersion = (DeviceConfigVersion) formatter.GetUInt32(buffer, offset);
            offset += 4;

            // maximum transmission power
            info.MaxPower = buffer[offset];
            offset += 1;

            // string buffer maybe terminated with null characters
            info.Model = Encoding.UTF8.GetString(buffer, offset, 32).TrimEnd(new [] { '\0' });
            offset += 32;

            // firmware version string starts with 'v'
            if (version.StartsWith("v") || version.StartsWith("V"))
            {
                version = version.Substring(1);
            }

            // parse version string
            info.FirmwareVersion = new Version(version);

            // assign device information
            Information = info;

            return offset;
        }
    }
}
