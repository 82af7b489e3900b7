/*
 * Holds one device's settings and converts them to and from a 512-byte block that starts with a
 * version word. FromBytes rejects a leading word of 0 or 0xFFFFFFFF, finds the reader registered
 * for that version in the static constructor, keeps a copy of the block in RawData and lets the
 * reader fill the properties from fixed offsets. ToBytes writes the version word into RawData,
 * then the matching writer overwrites the known fields in place and returns that same array. Bytes
 * the layout skips therefore keep whatever the last FromBytes copied in, or zero for a new
 * instance. A version's reader and writer must use identical offsets for values to survive a round
 * trip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Logging;
using System.Collections.Concurrent;

namespace Brivono.RCPlus.Devices.EssVersion1
{
    public class DeviceConfig : IDeviceConfig
    {
        /// <summary>
        /// Serves both as the snapshot of the last block read and as the output buffer of ToBytes;
        /// the caller receives this array itself, so changing the returned bytes changes the
        /// config.
        /// </summary>
        public byte[] RawData;//512

        /// <summary>
        /// Shared by every instance and by both handlers, so every multi-byte field in the block is
        /// encoded and decoded by this one formatter.
        /// </summary>
        static readonly Utils.BitFormatter formatter = new Utils.BitFormatter(false);

        /// <summary>
        /// A version missing here makes FromBytes throw NotSupportedException before RawData or any
        /// property is changed.
        /// </summary>
        static Dictionary<DeviceConfigVersion, ReadHandler> dicReadHandlers = null;
        /// <summary>
        /// ToBytes throws for a version missing here, but only after the version word has already
        /// gone into RawData.
        /// </summary>
        static Dictionary<DeviceConfigVersion, WriteHandler> dicWriteHandlers = null;
        /// <summary>
        /// Registers Version1 only; a new layout needs both a read and a write handler added here
        /// under the same key.
        /// </summary>
        static DeviceConfig()
        {
            dicReadHandlers = new Dictionary<DeviceConfigVersion, ReadHandler>();
            dicReadHandlers.Add(DeviceConfigVersion.Version1, Read_v1);
            dicWriteHandlers = new Dictionary<DeviceConfigVersion, WriteHandler>();
            dicWriteHandlers.Add(DeviceConfigVersion.Version1, Write_v1);
        }

        public LedConfig Led1Config
        {
            get;
            set;
        }

        public LedConfig Led2Config
        {
            get;
            set;
        }

        public byte Volume
        {
            get;
            set;
        }

        public uint BassBoost
        {
            get;
            set;
        }

        public uint MiddleBoost
        {
            get;
            set;
        }

        public uint TrebleBoost
        {
            get;
            set;
        }
        public uint SoundEffect
        {
            get;
            set;
        }

        /// <summary>
        /// Default kept until FromBytes replaces it; stored as a ushort at offset 74.
        /// </summary>
        public ushort BrakeDelay = 500;

        /// <summary>
        /// Stored as one byte at offset 72; the cast back to the enum accepts any byte value,
        /// including ones with no named member.
        /// </summary>
        public BrakeMode BrakeEnabled = BrakeMode.Enabled;

        /// <summary>
        /// Stored as ushorts at offsets 76 and 78.
        /// </summary>
        public ushort BrakeThresholdValue;
        public ushort BrakeThresholdValue2;

        public byte ValveAudioId;

        /// <summary>
        /// Stored one byte each at offsets 108 and 109.
        /// </summary>
        public byte BreakTriggerValue1;
        public byte BreakTriggerValue2;

        public BatteryType BatteryType
        {
            get;
            set;
        }

        public byte BatteryCellCount
        {
            get;
            set;
        }

        public bool BatteryLowVoltageAlarmEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Stored as a ushort count of hundredths at offset 92, so 6 V is 600 in the block and
        /// precision is 0.01 V.
        /// </summary>
        public float BatteryLowVoltageThreshold
        {
            get;
            set;
        }

        public float BatteryHighVoltageThreshold
        {
            get;
            set;
        }

        /// <summary>
        /// The only signed 32-bit field in the layout, at offset 96.
        /// </summary>
        public int EngineOffDelay = 5000;

        public TriggerMode CustomAudioTriggerMode
        {
            get;
            set;
        }

        public byte LeftVolumePercent
        {
            get;
            set;
        }

        public byte RightVolumePercent
        {
            get;
            set;
        }


        /// <summary>
        /// These three settings occupy offsets 116 to 118, the flags as 0 or 1 bytes.
        /// </summary>
        public bool SpecialAudioLoopEnabled;
        public bool SpecialAudioWholeSegment;
        public byte SpecialAudioPlayCount;

        public bool AgingTestEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Stored at offset 101 as a ushort scaled by 3000, so 0.5 becomes 1500; values above about
        /// 21.85 do not fit.
        /// </summary>
        public float CustomAudioTriggerThreshold
        {
            get;
            set;
        }

        public bool CustomAudioTriggerReversed
        {
            get;
            set;
        }

        /// <summary>
        /// Sixteen bytes at offset 404, written with Guid.ToByteArray and read back with the Guid
        /// byte-array constructor, which reverse each other.
        /// </summary>
        public Guid SelectedSoundBox
        {
            get;
            set;
        }

        //选中的音效名称
        public string SelectedSoundBoxName
        {
            get;
            set;
        }

        //设备友好名称
        public string FriendlyName
        {
            get;
            set;
        }

        public byte CurrentVehicleId
        {
            get;
            set;
        }

        /// <summary>
        /// RawData starts zeroed, so ToBytes on a fresh instance leaves every unmapped byte zero;
        /// the 6 V and 25 V defaults are written as 600 and 2500.
        /// </summary>
        public DeviceConfig()
        {
            this.RawData = new byte[512];

            Led1Config = LedConfig.CreateNew();
            Led2Config = LedConfig.CreateNew();

            Volume = 2;
            BassBoost =0;
            MiddleBoost = 0;
            TrebleBoost = 0;
            SoundEffect = 0;

            BatteryType = BatteryType.镍氢充电电池;
            BatteryCellCount = 2;
            BatteryLowVoltageAlarmEnabled = true;
            BatteryLowVoltageThreshold = 6f;
            BatteryHighVoltageThreshold = 25f;
            BreakTriggerValue1 = 90;
            BreakTriggerValue2 = 90;

            LeftVolumePercent = 100;
            RightVolumePercent = 100;

            SpecialAudioLoopEnabled = false;
            SpecialAudioWholeSegment = true;
            SpecialAudioPlayCount = 0;

            AgingTestEnabled = false;
            CurrentVehicleId = 0;
        }

        /// <summary>
        /// offset stays 0 after the version is written, since the formatter's return value is not
        /// added here; the handler places every field relative to that base.
        /// </summary>
        public byte[] ToBytes(DeviceConfigVersion version)
        {
            byte[] buffer = this.RawData;
            int offset = 0;
            formatter.FormatUInt32(buffer, offset, (uint)version);
            if (!dicWriteHandlers.ContainsKey(version))
                throw new NotSupportedException("不支持的配置版本：" + version);

            dicWriteHandlers[version].Invoke(this, buffer, ref offset);

            return buffer;
        }

        /// <summary>
        /// The buffer must hold at least 512 bytes from offset on, or Array.Copy throws; the
        /// handler then reads the caller's buffer at the same offset, not the copy.
        /// </summary>
        public void FromBytes(byte[] buffer, int offset)
        {
            UInt32 head = formatter.GetUInt32(buffer, offset);
            // A word of all zeros or all ones is taken as storage never written and rejected
            // before anything changes.
            if (head == 0 || head == uint.MaxValue)
            {
                throw new NotSupportedException("Flash尚未初始化。");
            }
            DeviceConfigVersion version = (DeviceConfigVersion)head;
            if (!dicReadHandlers.ContainsKey(version))
                throw new NotSupportedException("不支持的配置版本：" + version);

            // A new array replaces RawData, so an array returned by an earlier ToBytes is not
            // overwritten.
            this.RawData = new byte[512];
            Array.Copy(buffer, offset, this.RawData, 0, this.RawData.Length);
            dicReadHandlers[version].Invoke(this, buffer, ref offset);
        }

        delegate void ReadHandler(DeviceConfig config, byte[] buffer, ref int offset);

        /// <summary>
        /// Each field is found by resetting offset to tempOffset plus a fixed position, so how far
        /// one read advances cannot shift later ones; on return offset is tempOffset + 480, the end
        /// of the friendly name.
        /// </summary>
        private static void Read_v1(DeviceConfig config, byte[] buffer, ref int offset)
        {
            int tempOffset = offset;

            UInt32 head = formatter.GetUInt32(buffer, offset);
            // Bytes 4 to 11 are not interpreted; whatever LedConfig.FromBytes consumes, Volume is
            // still read at 44.
            offset = tempOffset + 12;
            config.Led1Config = LedConfig.FromBytes(formatter, buffer, ref offset);
            config.Led2Config = LedConfig.FromBytes(formatter, buffer, ref offset);

            offset = tempOffset + 44;
            // Volume takes the low byte of a 4-byte slot; the three boosts and the effect follow
            // as 32-bit values at 48, 52, 56 and 60.
            config.Volume = buffer[offset]; offset += 4;
            config.BassBoost = formatter.GetUInt32(buffer, offset); offset += 4;
            config.MiddleBoost = formatter.GetUInt32(buffer, offset); offset += 4;
            config.TrebleBoost = formatter.GetUInt32(buffer, offset); offset += 4;
            config.SoundEffect = formatter.GetUInt32(buffer, offset); offset += 4;

            offset = tempOffset + 72;
            config.BrakeEnabled = (BrakeMode)buffer[offset]; offset += 2;//1byte for padding
            config.BrakeDelay = formatter.GetUInt16(buffer, offset); offset += 2;
            config.BrakeThresholdValue = formatter.GetUInt16(buffer, offset); offset += 2;
            config.BrakeThresholdValue2 = formatter.GetUInt16(buffer, offset); offset += 2;

            // Bytes 80 to 87 are not mapped to any property.
            offset = tempOffset + 84;

            offset = tempOffset + 88;
            config.BatteryType = (BatteryType)buffer[offset]; offset += 1;
            config.BatteryCellCount = buffer[offset]; offset += 1;
            // Any non-zero byte enables the alarm; stepping by 2 skips padding byte 91.
            config.BatteryLowVoltageAlarmEnabled = buffer[offset] != 0; offset += 2;

            offset = tempOffset + 92;
            // Raw hundredths are scaled back: 2500 reads as 25.0 V.
            config.BatteryLowVoltageThreshold = formatter.GetUInt16(buffer, offset) * 0.01f; offset += 2;
            config.BatteryHighVoltageThreshold = formatter.GetUInt16(buffer, offset) * 0.01f; offset += 2;

            offset = tempOffset + 96;
            config.EngineOffDelay = formatter.GetInt32(buffer, offset); offset += 4;

            offset = tempOffset + 100;
            config.CustomAudioTriggerMode = (TriggerMode)buffer[offset];
            offset += 1;
            // The threshold spans bytes 101 and 102, between the mode byte at 100 and the flag at
            // 103; a raw 1500 reads as 0.5.
            config.CustomAudioTriggerThreshold = (float)(formatter.GetUInt16(buffer, offset) / 3000.0); offset += 2;
            config.CustomAudioTriggerReversed = buffer[offset] != 0;
            offset += 1;

            offset = tempOffset + 104;
            config.ValveAudioId = buffer[offset];
            offset++;

            offset = tempOffset + 108;
            config.BreakTriggerValue1 = buffer[offset]; offset++;
            config.BreakTriggerValue2 = buffer[offset]; offset++;

            offset = tempOffset + 112;
            config.LeftVolumePercent = buffer[offset]; offset++;
            config.RightVolumePercent = buffer[offset]; offset++;

            offset = tempOffset + 116;
            config.SpecialAudioLoopEnabled = buffer[offset]!=0; offset++;
            config.SpecialAudioWholeSegment = buffer[offset] != 0; offset++;
            config.SpecialAudioPlayCount = buffer[offset]; offset++;

            offset = tempOffset + 120;
            config.AgingTestEnabled = buffer[offset] != 0; offset++;

            offset = tempOffset + 124;
            // Bytes 124 to 403, 280 in all, are not mapped; they survive a ToBytes only through
            // the RawData copy.
            offset = tempOffset + 124 + 280;

            //保存的声音选择
            offset = tempOffset + 404;
            byte[] bsaved = new byte[16];
            Array.Copy(buffer, offset, bsaved, 0, 16);
            offset += 16;
            config.SelectedSoundBox = new Guid(bsaved);

            offset = tempOffset + 420;
            // A first byte of 0xFF gives an empty name; otherwise all 30 bytes are decoded and
            // trailing NULs removed.
            if (buffer[offset] == 0xFF)
                config.SelectedSoundBoxName = "";
            else
                config.SelectedSoundBoxName = Encoding.UTF8.GetString(buffer, offset, 30).TrimEnd('\0');
            offset += 30;

            offset = tempOffset + 450;
            // Same 30-byte rule at offsets 450 to 479, with 'ÿ' characters also trimmed from both
            // ends.
            if (buffer[offset] == 0xFF)
                config.FriendlyName = "";
            else
                config.FriendlyName = Encoding.UTF8.GetString(buffer, offset, 30).TrimEnd('\0').Trim('ÿ');
            offset += 30;
        }

        delegate void WriteHandler(DeviceConfig config, byte[] buffer, ref int offset);

        /// <summary>
        /// Fields go to the offsets Read_v1 reads from; bytes between them, such as 4 to 11, 64 to
        /// 71, 80 to 87 and 124 to 403, are not written here and keep what the buffer already
        /// holds.
        /// </summary>
        private static void Write_v1(DeviceConfig config, byte[] buffer, ref int offset)
        {
            int tempOffset = offset;

            offset = tempOffset + 12;
            config.Led1Config.ToBytes(formatter, buffer, ref offset);
            config.Led2Config.ToBytes(formatter, buffer, ref offset);

            offset = tempOffset + 44;
            // Only the low byte of Volume's slot is set; each formatter call's return value is
            // added to offset, giving the reader's steps to 48, 52, 56 and 60.
            buffer[offset] = config.Volume; offset += 4;
            offset += formatter.FormatUInt32(buffer, offset, config.BassBoost);
            offset += formatter.FormatUInt32(buffer, offset, config.MiddleBoost);
            offset += formatter.FormatUInt32(buffer, offset, config.TrebleBoost);
            offset += formatter.FormatUInt32(buffer, offset, config.SoundEffect);

            offset = tempOffset + 72;
            buffer[offset] = (byte)config.BrakeEnabled; offset += 1;
            // Skips padding byte 73 so the delay lands at 74, where Read_v1 expects it.
            offset += 1;
            offset += formatter.FormatUInt16(buffer, offset, config.BrakeDelay);
            offset += formatter.FormatUInt16(buffer, offset, config.BrakeThresholdValue);
            offset += formatter.FormatUInt16(buffer, offset, config.BrakeThresholdValue2);

            offset = tempOffset + 84;
            offset += 12;

            offset = tempOffset + 88;
            buffer[offset] = (byte)config.BatteryType; offset += 1;
            buffer[offset] = config.BatteryCellCount; offset += 1;
            // Stepping by 2 leaves padding byte 91 untouched.
            buffer[offset] = (byte)(config.BatteryLowVoltageAlarmEnabled ? 1 : 0); offset += 2;

            offset = tempOffset + 92;
            // Volts are turned into hundredths, rounded so that a value read back is written back
            // unchanged. Values above 655.35 V overflow the ushort cast.
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(config.BatteryLowVoltageThreshold / 0.01f));
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(config.BatteryHighVoltageThreshold / 0.01f));

            offset = tempOffset + 96;
            offset += formatter.FormatInt32(buffer, offset, config.EngineOffDelay); offset += 4;

            offset = tempOffset + 100;
            buffer[offset] = (byte)config.CustomAudioTriggerMode;
            offset += 1;
            // Multiplying by 3000 and rounding undoes the reader's division: 0.5 is written as
            // 1500.
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(config.CustomAudioTriggerThreshold * 3000.0));
            buffer[offset] = (byte)(config.CustomAudioTriggerReversed ? 1 : 0);
            offset += 1;

            offset = tempOffset + 104;
            buffer[offset] = config.ValveAudioId;
            offset++;

            offset = tempOffset + 108;
            buffer[offset] = config.BreakTriggerValue1; offset++;
            buffer[offset] = config.BreakTriggerValue2; offset++;

            offset = tempOffset + 112;
            buffer[offset] = config.LeftVolumePercent; offset++;
            buffer[offset] = config.RightVolumePercent; offset++;

            offset = tempOffset + 116;
            buffer[offset] = (byte)(config.SpecialAudioLoopEnabled?1:0); offset++;
            buffer[offset] = (byte)(config.SpecialAudioWholeSegment ? 1 : 0); offset++;
            buffer[offset] = config.SpecialAudioPlayCount; offset++;

            offset = tempOffset + 120;
            buffer[offset] = (byte)(config.AgingTestEnabled ? 1 : 0); offset++;

            offset = tempOffset + 124;
            offset = tempOffset + 124 + 280;
            
            //保存的声音选择
            offset = tempOffset + 404;
            Array.Copy(config.SelectedSoundBox.ToByteArray(), 0, buffer, offset,16);
            offset+=16;

            offset = tempOffset + 420;
            // A null name is written as 30 zero bytes and reads back as an empty string.
            byte[] bNameBytes = Encoding.UTF8.GetBytes(config.SelectedSoundBoxName ?? "");
            // UTF-8 bytes beyond 30 are dropped, the cut moving back before a multibyte character
            // it would split (a 10xxxxxx continuation byte). Shorter names are padded with zeros,
            // so the reader never sees 0xFF here.
            int nameLength = Math.Min(bNameBytes.Length, 30);
            while (nameLength < bNameBytes.Length && (bNameBytes[nameLength] & 0xC0) == 0x80) nameLength--;
            for(int i=0;i<30;i++)
            {
                buffer[offset + i] = i < nameLength ? bNameBytes[i] : (byte)0;
            }
            offset += 30;

            offset = tempOffset + 450;
            bNameBytes = Encoding.UTF8.GetBytes(config.FriendlyName ?? "");
            // Example of the cut: 'a' plus ten three-byte characters is 31 bytes; nameLength
            // starts at 30, bytes 30 and 29 are continuation bytes so it steps to 28, the tenth
            // character's lead byte, keeping 'a' and nine characters.
            nameLength = Math.Min(bNameBytes.Length, 30);
            while (nameLength < bNameBytes.Length && (bNameBytes[nameLength] & 0xC0) == 0x80) nameLength--;
            for (int i = 0; i < 30; i++)
            {
                buffer[offset + i] = i < nameLength ? bNameBytes[i] : (byte)0;
            }
            offset += 30;
        }
    }

}
