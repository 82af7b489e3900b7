/*
 * Captures the 512-byte system config block as a raw byte array in Data and leaves parsing into
 * fields to callers.
 */
using System;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadSystemConfigResponseMessage : ResponseMessage
    {
        public ReadSystemConfigResponseMessage()
            : base(MessageIds.ReadSystemConfig_Resp)
        {
        }

        /// <summary>
        /// Always reports 512 bytes consumed, including when Data is null.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            try
            {
                byte[] configData = new byte[512];
                // The length argument is not consulted; the copy always takes 512 bytes starting
                // at offset.
                Array.Copy(buffer, offset, configData, 0, configData.Length);
                base.Data = configData;
            }
            catch (NotSupportedException)
            {
                base.Data = null;
            }
            // Worked case: an offset of 6 returns 518.
            return offset + 512;
        }
    }
}
