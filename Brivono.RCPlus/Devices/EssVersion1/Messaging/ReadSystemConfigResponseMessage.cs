/*
 * Unpacks the system configuration reply body as one fixed 512-byte block copied from the receive
 * buffer into SystemInfo, which stays null until ReadBody runs.
 */
using System;
using System.Linq;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    // response message to system configuration query
    public class ReadSystemConfigResponseMessage : ResponseMessage
    {
        #region Properties

        public byte[] SystemInfo
        {
            get;
            set;
        }

        #endregion Properties

        public ReadSystemConfigResponseMessage()
            : base(MessageIds.ReadSystemConfigReply)
        {
            SystemInfo = null;
        }

        // unpack message response body from buffer
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            try
            {
                SystemInfo = new byte[512];
                Array.Copy(buffer, offset, SystemInfo, 0, SystemInfo.Length);
            }
            catch (NotSupportedException)
            {
                SystemInfo = null;
            }

            // The cursor moves 512 bytes even when the copy is abandoned, so the next read starts
            // past the block.
            return offset + 512;
        }
        
    }
}
