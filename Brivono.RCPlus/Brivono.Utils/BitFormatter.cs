/*
 * Packs and unpacks 2-, 4- and 8-byte integers at an offset, with the byte order fixed at
 * construction. Signed values pass through unsigned casts, so the bit pattern is kept: -2 written
 * as Int16 little-endian is FE FF and reads back as -2.
 */
namespace Brivono.Utils
{
    /// <summary>
    /// Reads and writes integers at a position in a byte array, in little-endian order or, when
    /// constructed with bigEndian = true, in big-endian order. The Format methods return the
    /// number of bytes written.
    /// </summary>
    public class BitFormatter
    {
        private readonly bool bigEndian;

        public BitFormatter(bool bigEndian)
        {
            this.bigEndian = bigEndian;
        }

        private ulong Get(byte[] buffer, int offset, int size)
        {
            // Builds the value most significant byte first: big-endian reads from offset upward,
            // little-endian from the last byte down. Little-endian bytes 34 12 read 0x12, then
            // 0x34, giving 0x1234.
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                int index = this.bigEndian ? offset + i : offset + size - 1 - i;
                value = (value << 8) | buffer[index];
            }
            return value;
        }

        private int Format(byte[] buffer, int offset, ulong value, int size)
        {
            // Writes the low byte first, at the start for little-endian or at the end for
            // big-endian, so 0x1234 little-endian becomes 34 12. A buffer that is too short throws
            // IndexOutOfRangeException, and little-endian may already have written some bytes by
            // then.
            for (int i = 0; i < size; i++)
            {
                int index = this.bigEndian ? offset + size - 1 - i : offset + i;
                buffer[index] = (byte)(value & 0xFF);
                value >>= 8;
            }
            return size;
        }

        public ushort GetUInt16(byte[] buffer, int offset) { return (ushort)Get(buffer, offset, 2); }

        /// <summary>
        /// The narrowing cast keeps the low 16 bits, so 0xFFFF becomes -1.
        /// </summary>
        public short GetInt16(byte[] buffer, int offset) { return (short)Get(buffer, offset, 2); }

        public uint GetUInt32(byte[] buffer, int offset) { return (uint)Get(buffer, offset, 4); }

        public int GetInt32(byte[] buffer, int offset) { return (int)Get(buffer, offset, 4); }

        public long GetInt64(byte[] buffer, int offset) { return (long)Get(buffer, offset, 8); }

        public int FormatUInt16(byte[] buffer, int offset, ushort value) { return Format(buffer, offset, value, 2); }

        public int FormatInt16(byte[] buffer, int offset, short value) { return Format(buffer, offset, (ushort)value, 2); }

        public int FormatUInt32(byte[] buffer, int offset, uint value) { return Format(buffer, offset, value, 4); }

        public int FormatInt32(byte[] buffer, int offset, int value) { return Format(buffer, offset, (uint)value, 4); }

        public int FormatInt64(byte[] buffer, int offset, long value) { return Format(buffer, offset, (ulong)value, 8); }
    }
}
