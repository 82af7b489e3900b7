/*
 * Copies a fixed 512-byte block from the reply body into Data and advances past it, whatever the
 * length argument says. Data is cleared first, so if the copy throws NotSupportedException, Data
 * stays null; other exception types propagate with Data still null.
 */
using System;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadAudioConfigResponseMessage : ResponseMessage
    {
        public ReadAudioConfigResponseMessage()
            : base(MessageIds.ReadAudioConfig_Resp)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            base.Data = null;
            try
            {
                byte[] configData = new byte[512];
                Array.Copy(buffer, offset, configData, 0, configData.Length);
                offset += 512;
                base.Data = configData;
            }
            catch (NotSupportedException)
            {
                base.Data = null;
            }
            return offset;
        }
    }
}
