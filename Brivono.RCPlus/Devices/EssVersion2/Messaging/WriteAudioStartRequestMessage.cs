/*
 * Announces an audio file to the device: its vehicle, type, Guid, total length and name, packed
 * into fixed-size fields.
 */
using System;
using System.Text;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioStartRequestMessage : RequestMessage
    {
        private const int NAME_MAXLENGTH = 40;

        /// <summary>
        /// Because it is declared here, this formatter is the one WriteBody uses for the length; it
        /// is built like the one ReadAudioInfoResponseMessage uses to read the 4-byte size back.
        /// </summary>
        private static readonly BitFormatter formatter = new BitFormatter(false);

        public byte VehicleId { get; set; }

        public AudioType AudioType { get; set; }

        public Guid AudioGuid { get; set; }

        public uint AudioLength { get; set; }

        public string AudioName { get; set; }

        public WriteAudioStartRequestMessage(byte vehicleId, AudioType audioType, Guid audioGuid, uint audioLength, string audioName)
            : base(MessageIds.WriteAudioStart, MessageIds.WriteAudioStart_Resp)
        {
            VehicleId = vehicleId;
            AudioType = audioType;
            AudioGuid = audioGuid;
            AudioLength = audioLength;
            AudioName = audioName;
        }

        /// <summary>
        /// Layout: vehicle id, type, 16-byte Guid, 4-byte length, 40-byte name, 62 bytes in all.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            buffer[offset++] = VehicleId;
            buffer[offset++] = (byte)AudioType;
            // ToByteArray gives the Guid's own 16-byte order, which new Guid(bytes) in
            // ReadAudioInfoResponseMessage turns back into the same value.
            Array.Copy(AudioGuid.ToByteArray(), 0, buffer, offset, 16);
            offset += 16;
            offset += formatter.FormatUInt32(buffer, offset, AudioLength);
            // A null name is sent as an empty one, so the slot becomes 40 zero bytes.
            byte[] nameBytes = Encoding.UTF8.GetBytes((AudioName == null) ? "" : AudioName);
            // A name longer than 40 bytes is cut, and may split a UTF-8 character. A shorter one
            // is zero-padded to 40.
            int nameLength = Math.Min(NAME_MAXLENGTH, nameBytes.Length);
            Array.Copy(nameBytes, 0, buffer, offset, nameLength);
            offset += nameLength;
            // For "abc", three bytes are copied and this loop writes 37 zeros; for a 50-byte name
            // it does not run.
            for (int i = nameLength; i < NAME_MAXLENGTH; i++)
            {
                buffer[offset++] = 0;
            }
            return offset;
        }
    }
}
