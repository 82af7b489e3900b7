using System;
using Brivono.Utils;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Settings of one LED in the generation-1 system config: a 16-byte block (bytes 12..27 and
    /// 28..43), kept as it is read so a write gives it back unchanged.
    /// </summary>
    public struct LedConfig
    {
        public const int Length = 16;

        private byte[] data;

        public static LedConfig CreateNew()
        {
            return new LedConfig { data = new byte[Length] };
        }

        public static LedConfig FromBytes(BitFormatter formatter, byte[] buffer, ref int offset)
        {
            LedConfig config = CreateNew();
            Array.Copy(buffer, offset, config.data, 0, Length);
            offset += Length;
            return config;
        }

        public void ToBytes(BitFormatter formatter, byte[] buffer, ref int offset)
        {
            Array.Copy(this.data ?? new byte[Length], 0, buffer, offset, Length);
            offset += Length;
        }
    }

    /// <summary>
    /// Gearbox settings of an audio config, from byte 0xE8: u8 enabled (1 = on), u8 shift number,
    /// u8 shift-up speed %, u8 shift-finish speed %, u16 shift-up delay, u16 shift-down delay
    /// (ms).
    /// </summary>
    public struct GearboxConfig
    {
        public const int Length = 8;

        public bool Enabled { get; set; }

        public byte ShiftNumber { get; set; }

        public byte ShiftUpSpeedPercent { get; set; }

        public byte ShiftFinishSpeedPercent { get; set; }

        public ushort ShiftUpDelay { get; set; }

        public ushort ShiftDownDelay { get; set; }

        public static GearboxConfig CreateNew()
        {
            return new GearboxConfig();
        }

        public static GearboxConfig FromBytes(BitFormatter formatter, byte[] buffer, ref int offset)
        {
            GearboxConfig config = new GearboxConfig();
            config.Enabled = buffer[offset] == 1;
            config.ShiftNumber = buffer[offset + 1];
            config.ShiftUpSpeedPercent = buffer[offset + 2];
            config.ShiftFinishSpeedPercent = buffer[offset + 3];
            config.ShiftUpDelay = formatter.GetUInt16(buffer, offset + 4);
            config.ShiftDownDelay = formatter.GetUInt16(buffer, offset + 6);
            offset += Length;
            return config;
        }

        public void ToBytes(BitFormatter formatter, byte[] buffer, ref int offset)
        {
            buffer[offset] = (byte)(this.Enabled ? 1 : 0);
            buffer[offset + 1] = this.ShiftNumber;
            buffer[offset + 2] = this.ShiftUpSpeedPercent;
            buffer[offset + 3] = this.ShiftFinishSpeedPercent;
            formatter.FormatUInt16(buffer, offset + 4, this.ShiftUpDelay);
            formatter.FormatUInt16(buffer, offset + 6, this.ShiftDownDelay);
            offset += Length;
        }
    }

    /// <summary>
    /// A range of floats.
    /// </summary>
    public struct RangeF
    {
        public RangeF(float minimum, float maximum)
        {
            this.Minimum = minimum;
            this.Maximum = maximum;
        }

        public float Minimum { get; private set; }

        public float Maximum { get; private set; }
    }
}
