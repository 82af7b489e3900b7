/*
 * Gets and sets the storage write-protect flag. Both directions encode the bool the same way: a
 * 0x00 byte means write-protected and 0x01 is sent for not protected, so the get reply and the set
 * request agree. The get request and the set reply carry no body.
 */
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class GetStorageWriteProtectedRequestMessage : RequestMessage
    {
        public GetStorageWriteProtectedRequestMessage()
            : base(MessageIds.GetStorageWriteProtected, MessageIds.GetStorageWriteProtectedResponse)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }

    public class GetStorageWriteProtectedResponseMessage : ResponseMessage
    {
        public bool WriteProtected
        {
            get;
            set;
        }

        public GetStorageWriteProtectedResponseMessage()
            : base(MessageIds.GetStorageWriteProtectedResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            var wp = buffer[offset];
            // Only 0x00 maps to true; 0x01 and every other value read as not protected.
            this.WriteProtected = (wp == 0x00);
            return offset + 1;
        }
    }

    public class SetStorageWriteProtectedRequestMessage : RequestMessage
    {
        public bool WriteProtected
        {
            get;
            set;
        }

        public SetStorageWriteProtectedRequestMessage(bool writeProtected)
            : base(MessageIds.SetStorageWriteProtected, MessageIds.SetStorageWriteProtectedResponse)
        {
            this.WriteProtected = writeProtected;
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // Must stay consistent with the get reply: true goes out as 0x00 and false as 0x01.
            buffer[offset] = (byte)(WriteProtected ? 0x00 : 0x01);
            offset += 1;
            return offset;
        }
    }

    public class SetStorageWriteProtectedResponseMessage : ResponseMessage
    {
        public SetStorageWriteProtectedResponseMessage()
            : base(MessageIds.SetStorageWriteProtectedResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
