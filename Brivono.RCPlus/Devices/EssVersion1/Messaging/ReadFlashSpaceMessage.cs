/*
 * Queries flash usage. The request has an empty body and goes out under the ReadFlashInfo id,
 * expecting a ReadFlashSpace reply. The reply body is sixteen 32-bit words, and words 0 to 11 are
 * mapped onto DeviceFlashInfo sizes.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class ReadFlashSpaceRequestMessage : RequestMessage
    {
        public ReadFlashSpaceRequestMessage()
            : base(MessageIds.ReadFlashInfo, MessageIds.ReadFlashSpace)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }

    public class ReadFlashSpaceResponseMessage : ResponseMessage
    {
        private const int ARRAY_LENGTH = 16;

        public ReadFlashSpaceResponseMessage()
            : base(MessageIds.ReadFlashSpace)
        {
        }
        
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            int origOffset = offset;

            DeviceFlashInfo info = new DeviceFlashInfo();
            uint[] words = new uint[ARRAY_LENGTH];

            for (int i = 0; i < ARRAY_LENGTH; ++i)
            {
                // Each word is built most-significant byte first, so the bytes 00 00 10 00 give
                // 4096.
                words[i] = ((uint)buffer[offset + 4 * i] << 24) | ((uint)buffer[offset + 4 * i + 1] << 16) | ((uint)buffer[offset + 4 * i + 2] << 8) | buffer[offset + 4 * i + 3];
            }

            info.EngineSoundSize = words[0];
            info.SpecialSoundSize = words[1];
            info.OtherUseSize = words[2];

            info.EngineSoundAreaSize = words[3];
            info.SpecialSoundAreaSize = words[4];
            info.OtherUseAreaSize = words[5];

            info.FlashSize = words[6];
            info.FlashFreeAreaSize = words[7];

            info.ValvaSize = words[8];
            info.ValvaUseAreaSize = words[9];

            info.SpecialAudioSize = words[10];
            info.SpecialAudioUseAreaSize = words[11];

            this.Data = info;
            // The returned offset is always 16 × 4 = 64 bytes past the start of the body, however
            // many words were mapped.
            return origOffset + 64; // fixed offset
        }
    }
}
