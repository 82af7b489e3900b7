/*
 * Decodes the flash-space reply into a DeviceFlashInfo stored in Data. The layout is one byte of
 * vehicle count, then four four-byte values: file-system size, file-system free size, flash size
 * and flash free area. A further ARRAY_LENGTH (16) bytes are skipped unread, so the body consumed
 * is 33 bytes.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadFlashSpaceResponseMessage : ResponseMessage
    {
        private const int ARRAY_LENGTH = 16;

        public ReadFlashSpaceResponseMessage()
            : base(MessageIds.ReadFlashSpace_Resp)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            DeviceFlashInfo flashInfo = new DeviceFlashInfo
            {
                VehicleCount = buffer[offset++]
            };
            flashInfo.FileSystemSize = formatter.GetUInt32(buffer, offset);
            offset += 4;
            flashInfo.FileSystemFreeSize = formatter.GetUInt32(buffer, offset);
            offset += 4;
            flashInfo.FlashSize = formatter.GetUInt32(buffer, offset);
            offset += 4;
            flashInfo.FlashFreeAreaSize = formatter.GetUInt32(buffer, offset);
            offset += 4;
            base.Data = flashInfo;
            offset += ARRAY_LENGTH;
            return offset;
        }
    }
}
