/*
 * Holds the device's settings (vehicle, sound, throttle, battery, LEDs, audio trigger, name) and
 * converts them to and from a 512-byte block. ToBytes writes the version number into the block's
 * first four bytes, then calls the write handler registered for that version. FromBytes reads that
 * number back, rejects values that mark an uninitialised flash, and dispatches to the matching
 * read handler. The handler dictionaries are filled once in the static constructor and hold only
 * _v1, so any other version throws NotSupportedException. Reader and writer place every field at
 * the same fixed offsets from the block start, so both must change together.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion2
{
    public class DeviceConfig : IDeviceConfig
    {
        /// <summary>
        /// Decoder signature: it receives the offset of the block start, where the version word
        /// sits, and leaves offset past the last field, which is start plus 480 for v1.
        /// </summary>
        private delegate void ReadHandler(DeviceConfig config, byte[] buffer, ref int offset);

        private delegate void WriteHandler(DeviceConfig config, byte[] buffer, ref int offset);

        /// <summary>
        /// Shared by ToBytes, FromBytes and both v1 handlers for every multi-byte integer, so all
        /// fields use one byte order.
        /// </summary>
        private static readonly BitFormatter formatter;

        /// <summary>
        /// Filled only in the static constructor; a version missing here makes FromBytes throw.
        /// </summary>
        private static Dictionary<DeviceConfigVersion, ReadHandler> dicReadHandlers;

        private static Dictionary<DeviceConfigVersion, WriteHandler> dicWriteHandlers;

        /// <summary>
        /// Stored as one byte at block offset 12.
        /// </summary>
        public byte CurrentVehicleId { get; set; }

        public byte Volume { get; set; }

        public uint BassBoost { get; set; }

        public uint MiddleBoost { get; set; }

        public uint TrebleBoost { get; set; }

        public uint SoundEffect { get; set; }

        /// <summary>
        /// A public field rather than a property; stored as 16 bits at offset 68, with the neutral
        /// point at 72 and the minimum at 76, and two bytes skipped after each.
        /// </summary>
        public ushort ThrottleMaximum;

        public ushort ThrottleNeutralPoint;

        public ushort ThrottleMinimum;

        /// <summary>
        /// Written as a single byte at offset 88, so only enum values up to 255 survive a round
        /// trip.
        /// </summary>
        public BatteryType BatteryType { get; set; }

        /// <summary>
        /// 电池电芯数量。
        /// </summary>
        public byte BatteryCellCount { get; set; }

        /// <summary>
        /// 是否开启电池低电压报警。
        /// </summary>
        public bool BatteryLowVoltageAlarmEnabled { get; set; }

        /// <summary>
        /// 电池低电压阈值，单位V。
        /// </summary>
        public float BatteryLowVoltageThreshold { get; set; }

        /// <summary>
        /// 电池高电压阈值，单位V。
        /// </summary>
        public float BatteryHighVoltageThreshold { get; set; }

        /// <summary>
        /// 电池高电压限制阀值，单位V，为NULL表示关闭。
        /// </summary>
        public float? BatteryHighVoltageLimit { get; set; }

        /// <summary>
        /// Still read and written at offset 112, with RightVolumePercent at 113.
        /// </summary>
        [Obsolete("遗留问题。")]
        public byte LeftVolumePercent { get; set; }

        [Obsolete("遗留问题。")]
        public byte RightVolumePercent { get; set; }

        /// <summary>
        /// 是否开启老化测试模式。
        /// </summary>
        public bool AgingTestEnabled { get; set; }

        /// <summary>
        /// Occupies 30 UTF-8 bytes at offset 450; a longer name is cut on write.
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Neither v1 handler reads or writes the LED, audio-trigger or sound-box members, so after
        /// FromBytes they keep the values they had before, which are the constructor's defaults for
        /// a new instance.
        /// </summary>
        public LedConfig Led1Config { get; set; }

        public LedConfig Led2Config { get; set; }

        public TriggerMode CustomAudioTriggerMode { get; set; }

        public float CustomAudioTriggerThreshold { get; set; }

        public bool CustomAudioTriggerReversed { get; set; }

        public Guid SelectedSoundBox { get; set; }

        public string SelectedSoundBoxName { get; set; }

        /// <summary>
        /// Registers the v1 handlers; a new layout version needs an entry in both dictionaries, or
        /// ToBytes or FromBytes throws NotSupportedException for it.
        /// </summary>
        static DeviceConfig()
        {
            formatter = new BitFormatter(false);
            dicReadHandlers = new Dictionary<DeviceConfigVersion, ReadHandler>();
            dicReadHandlers.Add(DeviceConfigVersion._v1, Read_v1);
            dicWriteHandlers = new Dictionary<DeviceConfigVersion, WriteHandler>();
            dicWriteHandlers.Add(DeviceConfigVersion._v1, Write_v1);
        }

        /// <summary>
        /// Sets the values used before any FromBytes, e.g. a throttle range of 3800 to 5860 with
        /// neutral at 4560, and a 2-cell battery with 6 V and 26 V thresholds.
        /// BatteryHighVoltageLimit and FriendlyName stay null; Write_v1 stores them as 65535 (off)
        /// and an all-zero name field.
        /// </summary>
        public DeviceConfig()
        {
            CurrentVehicleId = 0;
            Volume = 2;
            BassBoost = 0;
            MiddleBoost = 0;
            TrebleBoost = 0;
            SoundEffect = 0;
            ThrottleMaximum = 5860;
            ThrottleNeutralPoint = 4560;
            ThrottleMinimum = 3800;
            BatteryType = BatteryType.L2;
            BatteryCellCount = 2;
            BatteryLowVoltageAlarmEnabled = false;
            BatteryLowVoltageThreshold = 6f;
            BatteryHighVoltageThreshold = 26f;
            LeftVolumePercent = 100;
            RightVolumePercent = 100;
            AgingTestEnabled = false;
            Led1Config = LedConfig.CreateNew();
            Led2Config = LedConfig.CreateNew();
            CustomAudioTriggerThreshold = 4500;
            CustomAudioTriggerReversed = false;
        }

        /// <summary>
        /// Allocates a fresh 512-byte block, so every byte the handler does not assign stays zero;
        /// an unsupported version throws after the version is formatted, and the buffer is then
        /// dropped.
        /// </summary>
        public byte[] ToBytes(DeviceConfigVersion version)
        {
            byte[] buffer = new byte[512];
            int offset = 0;
            // offset stays 0 here: the handler measures its offsets from the block start and its
            // first write lands at 12, so bytes 0 to 3 keep the version.
            formatter.FormatUInt32(buffer, offset, (uint)version);
            if (!dicWriteHandlers.ContainsKey(version))
            {
                throw new NotSupportedException("不支持的配置版本：" + version);
            }
            dicWriteHandlers[version](this, buffer, ref offset);
            return buffer;
        }

        public void FromBytes(byte[] buffer, int offset)
        {
            uint rawVersion = formatter.GetUInt32(buffer, offset);
            // Zero and uint.MaxValue are both treated as an uninitialised flash and rejected
            // before the cast, so they never reach the handler lookup.
            if (rawVersion == 0 || rawVersion == uint.MaxValue)
            {
                throw new NotSupportedException("Flash尚未初始化。");
            }
            DeviceConfigVersion deviceConfigVersion = (DeviceConfigVersion)rawVersion;
            if (!dicReadHandlers.ContainsKey(deviceConfigVersion))
            {
                throw new NotSupportedException("不支持的配置版本：" + deviceConfigVersion);
            }
            // The handler gets the offset of the version word, not the offset past it, because its
            // field offsets are measured from the block start.
            dicReadHandlers[deviceConfigVersion](this, buffer, ref offset);
        }

        /// <summary>
        /// Each field sits at a fixed distance from the block start, so offset is reset to position
        /// plus a constant before each group, whatever the earlier reads advanced.
        /// </summary>
        private static void Read_v1(DeviceConfig config, byte[] buffer, ref int offset)
        {
            int position = offset;
            offset = position;
            // The version word is read again here but not kept; FromBytes has already chosen this
            // handler from it.
            formatter.GetUInt32(buffer, offset);
            offset = position + 12;
            config.CurrentVehicleId = buffer[offset++];
            offset = position + 44;
            // Volume is one byte in a four-byte slot, so the next field sits at 48: bass 48,
            // middle 52, treble 56, sound effect 60, ending at 64 before the jump to 68.
            config.Volume = buffer[offset];
            offset += 4;
            config.BassBoost = formatter.GetUInt32(buffer, offset);
            offset += 4;
            config.MiddleBoost = formatter.GetUInt32(buffer, offset);
            offset += 4;
            config.TrebleBoost = formatter.GetUInt32(buffer, offset);
            offset += 4;
            config.SoundEffect = formatter.GetUInt32(buffer, offset);
            offset += 4;
            offset = position + 68;
            config.ThrottleMaximum = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset += 2;
            config.ThrottleNeutralPoint = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset += 2;
            config.ThrottleMinimum = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset = position + 88;
            // Battery bytes: type at 88, cell count at 89, alarm flag at 90, where any non-zero
            // value means enabled; byte 91 is passed over.
            config.BatteryType = (BatteryType)buffer[offset];
            offset++;
            config.BatteryCellCount = buffer[offset];
            offset++;
            config.BatteryLowVoltageAlarmEnabled = buffer[offset] != 0;
            offset++;
            offset++;
            offset = position + 92;
            // Voltages are stored as hundredths of a volt: raw 600 gives 6.00 V and raw 2600 gives
            // 26.00 V, the constructor defaults.
            config.BatteryLowVoltageThreshold = formatter.GetUInt16(buffer, offset) * 0.01f;
            offset += 2;
            config.BatteryHighVoltageThreshold = formatter.GetUInt16(buffer, offset) * 0.01f;
            offset += 2;
            offset = position + 96;
            ushort rawLimit = formatter.GetUInt16(buffer, offset);
            offset += 2;
            // Raw 65535 means the limit is off and becomes null; any other value is scaled like
            // the thresholds, so raw 2520 gives 25.2 V.
            config.BatteryHighVoltageLimit = ((rawLimit == 65535) ? null : new float?(rawLimit * 0.01f));
            offset += 2;
            offset = position + 112;
            config.LeftVolumePercent = buffer[offset];
            offset++;
            config.RightVolumePercent = buffer[offset];
            offset++;
            offset = position + 120;
            config.AgingTestEnabled = buffer[offset] != 0;
            offset++;
            offset = position + 450;
            // A first byte of 0xFF yields an empty name; otherwise all 30 bytes are decoded and
            // trailing NUL characters removed.
            config.FriendlyName = ((buffer[offset] == byte.MaxValue) ? "" : Encoding.UTF8.GetString(buffer, offset, 30).TrimEnd('\0'));
            offset += 30;
        }

        private static void Write_v1(DeviceConfig config, byte[] buffer, ref int offset)
        {
            int position = offset;
            offset = position;
            offset = position + 12;
            buffer[offset++] = config.CurrentVehicleId;
            offset = position + 44;
            // Only Volume's first byte is set; the other three bytes of its slot keep whatever the
            // buffer held, which is zero when called from ToBytes.
            buffer[offset] = config.Volume;
            offset += 4;
            offset += formatter.FormatUInt32(buffer, offset, config.BassBoost);
            offset += formatter.FormatUInt32(buffer, offset, config.MiddleBoost);
            offset += formatter.FormatUInt32(buffer, offset, config.TrebleBoost);
            offset += formatter.FormatUInt32(buffer, offset, config.SoundEffect);
            offset = position + 68;
            offset += formatter.FormatUInt16(buffer, offset, config.ThrottleMaximum);
            // These two-byte skips leave the same gaps Read_v1 steps over, keeping the neutral
            // point at 72 and the minimum at 76.
            offset += 2;
            offset += formatter.FormatUInt16(buffer, offset, config.ThrottleNeutralPoint);
            offset += 2;
            offset += formatter.FormatUInt16(buffer, offset, config.ThrottleMinimum);
            offset = position + 88;
            buffer[offset] = (byte)config.BatteryType;
            offset++;
            buffer[offset] = config.BatteryCellCount;
            offset++;
            buffer[offset] = (config.BatteryLowVoltageAlarmEnabled ? ((byte)1) : ((byte)0));
            offset++;
            offset++;
            offset = position + 92;
            // Rounded to hundredths, so a value read back is written back unchanged; values above
            // 655.35 V overflow.
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(config.BatteryLowVoltageThreshold / 0.01f));
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(config.BatteryHighVoltageThreshold / 0.01f));
            offset = position + 96;
            // Null is written as 65535, the value Read_v1 turns back into null, so a set limit
            // that rounds to 65535 also reads back as off.
            offset += formatter.FormatUInt16(buffer, offset, (!config.BatteryHighVoltageLimit.HasValue) ? ((ushort)65535) : ((ushort)Math.Round(config.BatteryHighVoltageLimit.Value / 0.01f)));
            offset = position + 112;
            buffer[offset++] = config.LeftVolumePercent;
            buffer[offset++] = config.RightVolumePercent;
            offset = position + 120;
            buffer[offset++] = (byte)(config.AgingTestEnabled ? 1u : 0u);
            offset = position + 450;
            // The name is cut to 30 bytes with zero padding; the cut moves back before a multi-byte
            // UTF-8 character it would split (one whose next byte is a 10xxxxxx continuation).
            byte[] bytes = Encoding.UTF8.GetBytes(config.FriendlyName ?? "");
            int count = Math.Min(bytes.Length, 30);
            while (count < bytes.Length && (bytes[count] & 0xC0) == 0x80) count--;
            for (int i = 0; i < 30; i++)
            {
                // The rest of the 30 bytes is zero-filled, which Read_v1 trims; an empty name
                // therefore writes a zero first byte and reads back as an empty string through the
                // decode path, not the 0xFF check.
                buffer[offset + i] = ((i < count) ? bytes[i] : ((byte)0));
            }
            offset += 30;
        }
    }
}
