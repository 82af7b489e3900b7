using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// The request has an empty body, and its response is identified by the ReadFlashSpace id.
    /// </summary>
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
            uint[] array = new uint[ARRAY_LENGTH];

            // Sixteen 32-bit words are read big-endian by hand, not through the formatter; bytes
            // 01 02 03 04 give 0x01020304.
            for (int i = 0; i < ARRAY_LENGTH; ++i)
            {
                array[i] = ((uint)buffer[offset + 4 * i] << 24) | ((uint)buffer[offset + 4 * i + 1] << 16) | ((uint)buffer[offset + 4 * i + 2] << 8) | buffer[offset + 4 * i + 3];
            }

            // Only the first twelve words are mapped; the last four are read but not stored.
            info.EngineSoundSize = array[0];
            info.SpecialSoundSize = array[1];
            info.OtherUseSize = array[2];

            info.EngineSoundAreaSize = array[3];
            info.SpecialSoundAreaSize = array[4];
            info.OtherUseAreaSize = array[5];

            info.FlashSize = array[6];
            info.FlashFreeAreaSize = array[7];

            info.ValvaSize = array[8];
            info.ValvaUseAreaSize = array[9];

            info.SpecialAudioSize = array[10];
            info.SpecialAudioUseAreaSize = array[11];

            this.Data = info;
            // The returned offset always sits 64 bytes past the start (16 words of 4 bytes),
            // whatever length says.
            return origOffset + 64; // fixed offset
        }
    }
}
