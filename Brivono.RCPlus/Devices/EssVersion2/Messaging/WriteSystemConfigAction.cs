/*
 * Writes the device's system configuration block. Execute serializes the config for the given
 * config version, or falls back to 512 zero bytes, and sends it with a 5000 ms timeout. The
 * request body is the config bytes and is counted as 512 bytes. The reply carries no body.
 */
using System;
using Brivono.RCPlus.Protocals.Messaging;
namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteSystemConfigAction : DeviceAction<object>
    {
        public static void Execute(Protocal protocal, DeviceConfigVersion configVersion, IDeviceConfig config)
        {
            protocal.DoAction<WriteSystemConfigAction, object>(configVersion, config);
        }

        public override object Execute(CommContext context, params object[] arguments)
        {
            var configVersion = (DeviceConfigVersion)arguments[0];
            IDeviceConfig config = arguments[1] as IDeviceConfig;
            // A null config, or an argument that is not an IDeviceConfig, produces an all-zero
            // 512-byte block.
            byte[] configData = config == null ? new byte[512] : config.ToBytes(configVersion);
            
            context.LargeWrite(new WriteSystemConfigRequestMessage(configData), 5000);
            return null;
        }
    }

    public class WriteSystemConfigRequestMessage : RequestMessage
    {
        public WriteSystemConfigRequestMessage(byte[] configData)
            : base(MessageIds.SystemConfigWrite, MessageIds.SystemConfigWriteReply)
        {
            ConfigData = configData;
        }

        public byte[] ConfigData { get; set; }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // The whole array is copied but the offset always advances by 512, so the body length
            // assumes ToBytes returns exactly 512 bytes.
            Array.Copy(this.ConfigData, 0, buffer, offset, this.ConfigData.Length);
            offset += 512;
            return offset;
        }
    }

    public class WriteSystemConfigResponseMessage : ResponseMessage
    {
        public WriteSystemConfigResponseMessage()
            : base(MessageIds.SystemConfigWriteReply)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // The reply has no body, so the offset is returned unchanged.
            return offset;
        }

    }
}
