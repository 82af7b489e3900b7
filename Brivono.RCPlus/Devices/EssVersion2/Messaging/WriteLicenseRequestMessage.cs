/*
 * Writes a license as a 16-bit length followed by its bytes, then advances offset by a fixed 576
 * whatever the license length, so the body always reserves the same region after the length. A
 * length above 65535 is truncated by the ushort cast.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class WriteLicenseRequestMessage : RequestMessage
    {
        public byte[] License { get; set; }

        public WriteLicenseRequestMessage(byte[] license)
            : base(MessageIds._115write_license, MessageIds._243write_license_response)
        {
            License = license;
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            offset += formatter.FormatUInt16(buffer, offset, (ushort)License.Length);
            for (int i = 0; i < License.Length; i++)
            {
                buffer[offset + i] = License[i];
            }
            offset += 576;
            return offset;
        }
    }
}
