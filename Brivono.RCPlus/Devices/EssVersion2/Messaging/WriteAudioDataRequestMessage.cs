/*
 * Carries one indexed chunk of audio data to the device, copied straight from a caller's array
 * into the outgoing buffer.
 */
using System;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteAudioDataRequestMessage : RequestMessage
    {
        public ushort Index { get; set; }

        public byte[] DataBuffer { get; set; }

        public int DataOffset { get; set; }

        public int DataLength { get; set; }

        public WriteAudioDataRequestMessage(ushort index, byte[] dataBuffer, int dataOffset, int dataLength)
            : base(MessageIds.WriteAudioData, MessageIds.WriteAudioData_Resp)
        {
            Index = index;
            // Only the reference is stored, and the array's contents are read when WriteBody runs.
            DataBuffer = dataBuffer;
            DataOffset = dataOffset;
            DataLength = dataLength;
        }

        /// <summary>
        /// The body is a 2-byte chunk index, then DataLength bytes copied from DataBuffer at
        /// DataOffset.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            offset += formatter.FormatUInt16(buffer, offset, Index);
            // Example: 256 bytes give a 258-byte body. Array.Copy throws if DataOffset +
            // DataLength runs past the end of either array.
            Array.Copy(DataBuffer, DataOffset, buffer, offset, DataLength);
            offset += DataLength;
            return offset;
        }
    }
}
