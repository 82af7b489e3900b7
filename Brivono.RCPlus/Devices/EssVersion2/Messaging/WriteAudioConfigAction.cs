/*
 * Writes a vehicle's 512-byte audio config block to the device. WriteAudioConfigAction reads the
 * device's current block, lets the config object overwrite it through ToBytes and writes the
 * result back. WriteRawAudioConfigAction writes a caller-supplied byte array as is. The request
 * body is the vehicle id followed by the first 512 config bytes, and it is checked only when the
 * message is serialized.
 */
using System;
using Brivono.RCPlus.Protocals.Messaging;
namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioConfigAction : DeviceAction<object>
    {
        public static void Execute(Protocal protocal, byte vehicleId, IAudioConfig config)
        {
            protocal.DoAction<WriteAudioConfigAction, object>(vehicleId, config);
        }

        public override object Execute(CommContext context, params object[] arguments)
        {
            byte vehicleId = (byte)arguments[0];
            AudioConfig config = arguments[1] as AudioConfig;
            var request = new ReadAudioConfigRequestMessage(vehicleId);
            // The device block is read first so that any bytes ToBytes leaves untouched keep their
            // current device values.
            byte[] configData = context.LargeRead<byte[]>(request, 5000);
            config.ToBytes(configData, 0);

            context.LargeWrite(new WriteAudioConfigRequestMessage(vehicleId, configData), 5000);
            return null;
        }
    }

    public class WriteRawAudioConfigAction : DeviceAction<object>
    {
        public static void Execute(Protocal protocal, byte vehicleId, byte[] configData)
        {
            protocal.DoAction<WriteRawAudioConfigAction, object>(vehicleId, configData);
        }

        public override object Execute(CommContext context, params object[] arguments)
        {
            byte vehicleId = (byte)arguments[0];
            // The bytes are sent unchanged, and their length is checked only when WriteBody runs.
            byte[] configData = arguments[1] as byte[];
            
            context.LargeWrite(new WriteAudioConfigRequestMessage(vehicleId, configData), 5000);
            return null;
        }
    }

    public class WriteAudioConfigRequestMessage : RequestMessage
    {
        public WriteAudioConfigRequestMessage(byte vehicleId, byte[] configData)
            : base(MessageIds.AudioConfigWriteRequest, MessageIds.AudioConfigWriteResponse)
        {
            VehicleId = vehicleId;
            ConfigData = configData;
        }

        public byte VehicleId { get; set; }

        public byte[] ConfigData { get; set; }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // Arrays shorter than 512 bytes are rejected. Longer ones are accepted, but only their
            // first 512 bytes are sent, so the body is always 513 bytes.
            if (ConfigData == null || ConfigData.Length < 512)
            {
                throw new ArgumentException();
            }

            buffer[offset++] = VehicleId;
            Array.Copy(ConfigData, 0, buffer, offset, 512);
            offset += 512;
            return offset;
        }
    }

    public class WriteAudioConfigResponseMessage : ResponseMessage
    {
        public WriteAudioConfigResponseMessage()
            : base(MessageIds.AudioConfigWriteResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // The reply has no body, so the offset is returned unchanged.
            return offset;
        }

    }
}
