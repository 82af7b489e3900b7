/*
 * Writes a DeviceInfo into the fixed 512-byte block that ReadDeviceInfoResponseMessage parses. The
 * first 156 bytes always hold the region id, ISN, manufacturer, friendly model name, serial number
 * and timestamp. A 70-byte extension follows only when both ModelId and VehicleType have values,
 * and the rest of the block is filled with 0xff so the reader can tell which fields are absent.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.Protocals.Messaging;
using System;
using System.Text;
namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteDeviceInfoRequestMessage : RequestMessage
    {
        const int SN_MAX_LENGTH = 32;
        const int MANUFACTURER_MAX_LENGTH = 64;
        const int MODEL_MAX_LENGTH = 32;
        const int LANGUAGE_MAX_LENGTH = 32;

        public DeviceInfo Information
        {
            get;
            set;
        }

        public WriteDeviceInfoRequestMessage(DeviceInfo information)
            : base(MessageIds.WriteDeviceInfo, MessageIds.WriteDeviceInfoResponse)
        {
            this.Information = information;
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            int origOffset = offset;

            var device = this.Information;

            offset = origOffset;
            offset += formatter.FormatUInt32(buffer, offset, device.RegionId);

            Array.Copy(device.ISN.ToByteArray(), 0, buffer, offset, 16);
            offset += 16;

            // Each text field is cleared first, so a shorter string ends in zero bytes; the copy
            // is capped at the field width, and a null string is written as empty.
            Array.Clear(buffer, offset, MANUFACTURER_MAX_LENGTH);
            var manufacturer = Encoding.UTF8.GetBytes(device.Manufacturer ?? "");
            Array.Copy(manufacturer, 0, buffer, offset, Math.Min(manufacturer.Length, MANUFACTURER_MAX_LENGTH));
            offset += MANUFACTURER_MAX_LENGTH;

            Array.Clear(buffer, offset, MODEL_MAX_LENGTH);
            var modelFriendlyName = Encoding.UTF8.GetBytes(device.ModelFriendlyName ?? "");
            Array.Copy(modelFriendlyName, 0, buffer, offset, Math.Min(modelFriendlyName.Length, MODEL_MAX_LENGTH));
            offset += MODEL_MAX_LENGTH;

            Array.Clear(buffer, offset, SN_MAX_LENGTH);
            var sn = Encoding.UTF8.GetBytes(device.SerialNumber ?? "");
            Array.Copy(sn, 0, buffer, offset, Math.Min(sn.Length, SN_MAX_LENGTH));
            offset += SN_MAX_LENGTH;

            // A missing timestamp is written as 0, which the reader turns back into null.
            offset += formatter.FormatInt64(buffer, offset, device.Timestamp.HasValue ? device.Timestamp.Value.ToBinary() : 0);

            // ModelName and DefaultLanguage are written only inside this extension, so neither is
            // sent when ModelId or VehicleType is null.
            if (device.ModelId.HasValue && device.VehicleType.HasValue)
            {
                offset += formatter.FormatUInt32(buffer, offset, device.ModelId.Value);

                Array.Clear(buffer, offset, MODEL_MAX_LENGTH);
                var modelName = Encoding.UTF8.GetBytes(device.ModelName ?? "");
                Array.Copy(modelName, 0, buffer, offset, Math.Min(modelName.Length, MODEL_MAX_LENGTH));
                offset += MODEL_MAX_LENGTH;

                offset += formatter.FormatUInt16(buffer, offset, (ushort)device.VehicleType.Value);

                Array.Clear(buffer, offset, LANGUAGE_MAX_LENGTH);
                var defaultLanguage = Encoding.UTF8.GetBytes(device.DefaultLanguage ?? "");
                Array.Copy(defaultLanguage, 0, buffer, offset, Math.Min(defaultLanguage.Length, LANGUAGE_MAX_LENGTH));
                offset += LANGUAGE_MAX_LENGTH;
            }

            // variant info fills 0xff to reach 512.
            for (int i = offset; i < origOffset + 512; ++i)
            {
                // With the extension, bytes 226 to 511 become 0xff; without it, bytes 156 to 511
                // do, and the reader detects that from the 0xff at byte 156.
                buffer[i] = 0xff;
            }
            // The body length is fixed at 512 bytes, whatever the content.
            offset = origOffset + 512;

            return offset;
        }
    }
}
