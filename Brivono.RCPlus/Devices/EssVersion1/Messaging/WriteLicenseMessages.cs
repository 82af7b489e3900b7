/*
 * Sends a license blob to the device. The request body is a 16-bit length followed by a fixed
 * 576-byte area that holds the license bytes, 578 bytes in all, and the reply has no body.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;
using System;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// This class implements WriteLicense request message.
    /// </summary>
    public class WriteLicenseRequestMessage : RequestMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false /* little-endian */);

        public WriteLicenseRequestMessage(byte[] license)
            : base(MessageIds.WriteLicense, MessageIds.WriteLicenseResponse)
        {
            this.License = license;
        }

        #region Properties

        public byte[] License
        {
            get;
            set;
        }

        #endregion

        #region WriteBody Method

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // License must not be null. The length written here is the same count of bytes the
            // loop below copies.
            offset += formatter.FormatUInt16(buffer, offset, (UInt16)License.Length);

            for (int i = 0; i < License.Length; i++)
            {
                buffer[offset + i] = License[i];
            }

            // The offset always moves 576 bytes past the length field, so a 300-byte license
            // leaves bytes 300 to 575 of that area as they were in the buffer.
            offset += 576;

            return offset;
        }


        #endregion
    }

    /// <summary>
    /// This class implements WriteLicense response message.
    /// </summary>
    public class WriteLicenseResponseMessage : ResponseMessage
    {
        #region Constructor

        public WriteLicenseResponseMessage()
            : base(MessageIds.WriteLicenseResponse)
        {
        }

        #endregion

        #region ReadBody Method

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }


        #endregion
    }
}
