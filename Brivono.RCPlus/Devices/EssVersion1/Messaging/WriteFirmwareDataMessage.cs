/*
 * Carries one firmware chunk. The request body is a 16-bit part index followed by exactly 512 data
 * bytes, and the reply has no body.
 */
using System;
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteFirmwareDataRequestMessage : RequestMessage
    {
        public WriteFirmwareDataRequestMessage(ushort partIndex, byte[] partData)
            : base(MessageIds.WriteFirmwareData, MessageIds.WriteFirmwareDataResponse)
        {
            this.PartIndex = partIndex;
            this.PartData = partData;
        }

        public ushort PartIndex
        {
            get;
            set;
        }

        public byte[] PartData
        {
            get;
            set;
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // A null PartData, or one shorter than 512 bytes, throws ArgumentException before
            // anything is written. Bytes past the first 512 are not sent.
            if (PartData == null || PartData.Length < 512)
            {
                throw new ArgumentException();
            }

            offset += formatter.FormatUInt16(buffer, offset, PartIndex);
            Array.Copy(PartData, 0, buffer, offset, 512);
            offset += 512;

            // The body is 2 + 512 = 514 bytes long.
            return offset;
        }
    }


    public class WriteFirmwareDataResponseMessage : ResponseMessage
    {
        public WriteFirmwareDataResponseMessage()
            : base(MessageIds.WriteFirmwareDataResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
