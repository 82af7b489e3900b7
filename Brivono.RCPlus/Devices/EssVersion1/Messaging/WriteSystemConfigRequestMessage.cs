/*
 * Builds the request that writes a device configuration and ties it to the write reply id.
 * WriteBody serialises Config for the stored Version into a 512-byte body.
 */
using System;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    // request message to system config write
    public class WriteSystemConfigRequestMessage : RequestMessage
    {
        #region Properties

        public DeviceConfigVersion Version
        {
            get;
            set;
        }

        public IDeviceConfig Config
        {
            get;
            set;
        }

        #endregion Properties

        public WriteSystemConfigRequestMessage(DeviceConfigVersion version, IDeviceConfig config)
            : base(MessageIds.WriteSystemConfigRequest, MessageIds.WriteSystemConfigReply)
        {
            // Version is only used when WriteBody calls ToBytes, so changing it after construction
            // changes the bytes sent.
            Version = version;
            Config = config;
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // A null Config sends 512 zero bytes.
            byte[] configBytes = Config == null ?
                new byte[512] : Config.ToBytes(Version);

            // Copies configBytes.Length bytes but always advances by 512, so the caller's buffer needs
            // 512 bytes free from offset.
            for (int i = 0; i < configBytes.Length; i++)
            {
                buffer[offset + i] = configBytes[i];
            }

            return offset + 512;
        }
    }
}
