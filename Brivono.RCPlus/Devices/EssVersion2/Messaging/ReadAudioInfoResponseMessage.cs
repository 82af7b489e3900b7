/*
 * Decodes a fixed 60-byte reply into an AudioInfoItem stored in Data. The layout is 16 bytes
 * passed to the Guid byte-array constructor, a 40-byte UTF-8 name with trailing NULs trimmed, and
 * a four-byte file size. Offsets are fixed, so a short name still occupies all 40 bytes, and the
 * length argument is not used.
 */
using System;
using System.Text;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadAudioInfoResponseMessage : ResponseMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false);

        public ReadAudioInfoResponseMessage()
            : base(MessageIds.ReadAudioInfo_Resp)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            AudioInfoItem audioInfoItem = new AudioInfoItem();
            byte[] guidBytes = new byte[16];
            Array.Copy(buffer, offset, guidBytes, 0, 16);
            audioInfoItem.AudioGuid = new Guid(guidBytes);
            offset += 16;
            audioInfoItem.AudioName = Encoding.UTF8.GetString(buffer, offset, 40).TrimEnd('\0');
            offset += 40;
            audioInfoItem.FileSize = formatter.GetUInt32(buffer, offset);
            offset += 4;
            base.Data = audioInfoItem;
            return offset;
        }
    }
}
