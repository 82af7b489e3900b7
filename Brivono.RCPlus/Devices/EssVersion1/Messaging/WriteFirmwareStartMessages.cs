/*
 * Opens a firmware upload by sending the total firmware length as one 32-bit value; the reply has
 * no body to read.
 */
using System;
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteFirmwareStartRequestMessage : RequestMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false /* little-endian */);

        #region Constructor
        public WriteFirmwareStartRequestMessage(UInt32 firmwareLength)
            : base(MessageIds.WriteFirmwareStart, MessageIds.WriteFirmwareStartResponse)
        {
            this.FirmwareLength = firmwareLength;
        }
        #endregion

        #region Properties
        public UInt32 FirmwareLength
        {
            get;
            set;
        }
        #endregion

        #region WriteBody Method
        protected override int WriteBody(byte[] buffer, int offset)
        {
            // The body is exactly these 4 bytes. FirmwareLength is a UInt32, so the whole value
            // fits the field.
            offset += formatter.FormatUInt32(buffer, offset, FirmwareLength);
            return offset;
        }
        #endregion
    }


    public class WriteFirmwareStartResponseMessage : ResponseMessage
    {
        protected WriteFirmwareStartResponseMessage(MessageIds messageId)
            : base(messageId)
        {
        }

        public WriteFirmwareStartResponseMessage()
            : this(MessageIds.WriteFirmwareStartResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }

        private static readonly BitFormatter formatter = new BitFormatter(false /* little-endian */);
    }
}
