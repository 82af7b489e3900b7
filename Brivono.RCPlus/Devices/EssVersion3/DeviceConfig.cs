/*
 * Holds the device-wide settings of a version 3 device and converts them to and from a 0x200-byte
 * block whose first four bytes name the layout version. ToBytes and FromBytes look the version up
 * in two static tables filled by the static constructor, where only Ver1 is registered, and hand
 * the buffer to Write_v1 or Read_v1. Those handlers place each field at a fixed position from the
 * block start, store voltages in hundredths and encode the name as 30 bytes of UTF-8. The LED,
 * custom audio trigger and sound-box properties are not part of the v1 layout, so they are neither
 * read nor written.
 */
using System;
using Brivono.Utils;
using System.Text;
using System.Collections.Generic;

namespace Brivono.RCPlus.Devices.EssVersion3
{
    /// <summary>
    /// 设备配置。
    /// </summary>
    public class DeviceConfig : IDeviceConfig
    {
        /// <summary>
        /// Both handler types take the offset by ref, though the v1 handlers address fields as
        /// fixed distances from the value passed in.
        /// </summary>
        private delegate void ReadHandler(DeviceConfig config, byte[] buffer, ref int offset);
        private delegate void WriteHandler(DeviceConfig config, byte[] buffer, ref int offset);

        /// <summary>
        /// A new layout version needs an entry in both tables; one registered for reading only
        /// would load but fail to save with NotSupportedException.
        /// </summary>
        static DeviceConfig()
        {
            dicReadHandlers = new Dictionary<DeviceConfigVersion, ReadHandler>();
            dicReadHandlers.Add(DeviceConfigVersion.Ver1, Read_v1);

            dicWriteHandlers = new Dictionary<DeviceConfigVersion, WriteHandler>();
            dicWriteHandlers.Add(DeviceConfigVersion.Ver1, Write_v1);
        }

        #region BitFormatter
        /// <summary>
        /// 用于将二进制数据转换为有意义的数值。
        /// </summary>
        private static readonly BitFormatter formatter = new BitFormatter(false);
        #endregion

        #region ReadHandler/WriteHandler
        private static Dictionary<DeviceConfigVersion, ReadHandler> dicReadHandlers = null;
        private static Dictionary<DeviceConfigVersion, WriteHandler> dicWriteHandlers = null;
        #endregion

        #region Common

        /// <summary>
        /// 获取或设置当前载具ID。
        /// </summary>
        public byte CurrentVehicleId { get; set;}

        /// <summary>
        /// 获取或设置主音量。
        /// </summary>
        public byte Volume { get; set; }

        /// <summary>
        /// 获取或设置低频加强。
        /// </summary>
        public uint BassBoost { get; set; }

        /// <summary>
        /// 获取或设置中频加强。
        /// </summary>
        public uint MiddleBoost { get; set; }

        /// <summary>
        /// 获取或设置高频加强。
        /// </summary>
        public uint TrebleBoost { get; set; }

        /// <summary>
        /// 获取或设置音效触发幅度。
        /// </summary>
        public uint SoundEffect { get; set; }

        /// <summary>
        /// 油门最大值。
        /// </summary>
        public ushort ThrottleMaximum;

        /// <summary>
        /// 油门中点。
        /// </summary>
        public ushort ThrottleNeutralPoint;

        /// <summary>
        /// 油门最小值。
        /// </summary>
        public ushort ThrottleMinimum;

        /// <summary>
        /// 获取或设置电池类型。
        /// </summary>
        public BatteryType BatteryType { get; set; }

        /// <summary>
        /// 获取或设置电池串数。
        /// </summary>
        public byte BatteryCellCount { get; set; }

        /// <summary>
        /// 指示低压报警是否开启。
        /// </summary>
        public bool BatteryLowVoltageAlarmEnabled { get; set; }

        /// <summary>
        /// 获取或设置低压报警阈值电压。
        /// </summary>
        public float BatteryLowVoltageThreshold { get; set; }

        /// <summary>
        /// 获取或设置高压报警阈值电压。
        /// </summary>
        public float BatteryHighVoltageThreshold { get; set; }

        /// <summary>
        /// 获取或设置高压限制电压。
        /// <para>当前配置发送给车辆时，生效。</para>
        /// </summary>
        public float? BatteryHighVoltageLimit { get; set; }

        /// <summary>
        /// 获取或设置左声道输出百分比。
        /// </summary>
        [Obsolete("遗留问题。")]
        public byte LeftVolumePercent { get; set; }

        /// <summary>
        /// 获取或设置右声道输出百分比。
        /// </summary>
        [Obsolete("遗留问题。")]
        public byte RightVolumePercent { get; set; }

        /// <summary>
        /// 获取或设置可老化测试标志位。
        /// </summary>
        public bool AgingTestEnabled { get; set; }

        /// <summary>
        /// 获取或设置友好名称。
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// 获取或设置1号指示灯配置
        /// </summary>
        public LedConfig Led1Config { get; set; }

        /// <summary>
        /// 获取或设置2号指示灯配置
        /// </summary>
        public LedConfig Led2Config { get; set; }

        /// <summary>
        /// 获取或设置自定义音频的触发方式。
        /// </summary>
        public TriggerMode CustomAudioTriggerMode { get; set; }

        /// <summary>
        /// 获取或设置自定义音频的触发阈值。
        /// </summary>
        public float CustomAudioTriggerThreshold { get; set; }

        /// <summary>
        /// 获取或设置自定义音频的触发方向。
        /// <para>false表示由低到高触发，true为由高到低触发。</para>
        /// </summary>
        public bool CustomAudioTriggerReversed { get; set; }

        /// <summary>
        /// 用户选择的声音库。
        /// </summary>
        public Guid SelectedSoundBox { get; set; }

        /// <summary>
        /// 用户选择的声音库名称。
        /// </summary>
        public string SelectedSoundBoxName { get; set; }

        #endregion

        /// <summary>
        /// These defaults cover everything Write_v1 needs except FriendlyName and
        /// BatteryHighVoltageLimit, which stay null and are written as 30 zero bytes and 0xFFFF;
        /// CustomAudioTriggerMode and SelectedSoundBox keep their type defaults.
        /// </summary>
        public DeviceConfig()
        {
            //把默认值放到构造方法中。

            this.CurrentVehicleId = 0x00;
            this.Volume = 2;
            this.BassBoost = 0;
            this.MiddleBoost = 0;
            this.TrebleBoost = 0;
            this.SoundEffect = 0;
            this.ThrottleMaximum = 5860;
            this.ThrottleNeutralPoint = 4560;
            this.ThrottleMinimum = 3800;
            this.BatteryType = BatteryType.Li;
            this.BatteryCellCount = 2;
            this.BatteryLowVoltageAlarmEnabled = false;
            this.BatteryLowVoltageThreshold = 6.0F;
            this.BatteryHighVoltageThreshold = 26.0F;
            this.LeftVolumePercent = 100;
            this.RightVolumePercent = 100;
            this.AgingTestEnabled = false;
            this.Led1Config = LedConfig.CreateNew();
            this.Led2Config = LedConfig.CreateNew();
            this.CustomAudioTriggerThreshold = 4500F;
            this.CustomAudioTriggerReversed = false;
        }

        #region ToBytes/FromBytes

        /// <summary>
        /// The block starts zeroed, so reserved and unwritten bytes go out as 0. The version is
        /// written at bytes 0 to 3 before the check, but the buffer is dropped if the check throws.
        /// offset stays 0 because FormatUInt32's return value is not added; the handler passes the
        /// version field by jumping to byte 12.
        /// </summary>
        public byte[] ToBytes(DeviceConfigVersion version)
        {
            byte[] buffer = new byte[0x200];
            int offset = 0;
            formatter.FormatUInt32(buffer, offset, (UInt32)version);

            if (!dicWriteHandlers.ContainsKey(version))
            {
                throw new NotSupportedException("不支持的配置版本：" + version);
            }

            dicWriteHandlers[version](this, buffer, ref offset);

            return buffer;
        }

        /// <summary>
        /// 0 and 0xFFFFFFFF are taken as flash never written and rejected before the table lookup,
        /// and any other value without a handler throws too; on either throw no property changes.
        /// The handler receives the same offset, so it sees the block from its version field on.
        /// </summary>
        public void FromBytes(byte[] buffer, int offset)
        {
            UInt32 ulVersion = formatter.GetUInt32(buffer, offset);

            if (ulVersion == 0x00000000 || ulVersion == 0xFFFFFFFF)
            {
                throw new NotSupportedException("Flash尚未初始化。");
            }

            DeviceConfigVersion version = (DeviceConfigVersion)ulVersion;

            if (!dicReadHandlers.ContainsKey(version))
            {
                throw new NotSupportedException("不支持的配置版本：" + version);
            }

            dicReadHandlers[version](this, buffer, ref offset);
        }

        #region v1
        private static void Read_v1(DeviceConfig config, byte[] buffer, ref int offset)
        {
            int oldOffset = offset;

            #region "定位"
            //修改时，位置可能全部不正确。所以此处使用绝对位置，以避免因修改导致的偏移不准确。

            offset = oldOffset;

            // Read and discarded, since FromBytes has already checked the version; bytes 4 to 11
            // are skipped.
            formatter.GetUInt32(buffer, offset); //Config Version

            offset = oldOffset + 12;
            #endregion

            #region CurrentVehicleId	0

            config.CurrentVehicleId = buffer[offset++];

            #endregion

            #region Volume	0x2C			
            offset = oldOffset + 44;
            // offset is not advanced past the volume byte, so the += 4 steps below land on 48, 52,
            // 56 and 60 for bass, middle, treble and sound effect.
            config.Volume = buffer[offset];
            #endregion

            #region BassBoost		
            offset += 4;
            config.BassBoost = formatter.GetUInt32(buffer, offset);
            #endregion

            #region MiddleBoost		
            offset += 4;
            config.MiddleBoost = formatter.GetUInt32(buffer, offset);
            #endregion

            #region TrebleBoost		
            offset += 4;
            config.TrebleBoost = formatter.GetUInt32(buffer, offset);
            #endregion

            #region SoundEffect		
            offset += 4;
            config.SoundEffect = formatter.GetUInt32(buffer, offset);
            #endregion

            #region ThrottleMaximum, ThrottleNeutralPoint, ThrottleMinimum	
            offset = oldOffset + 68;

            // Each throttle value is followed by two reserved bytes: maximum at 68, neutral at 72,
            // minimum at 76.
            config.ThrottleMaximum = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset += 2;

            config.ThrottleNeutralPoint = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset += 2;

            config.ThrottleMinimum = formatter.GetUInt16(buffer, offset);
            offset += 2;
            #endregion

            #region BatteryType, BatteryCellCount, BatteryLowVoltageAlarmEnabled, BatteryLowVoltageThreshold, BatteryHighVoltageThreshold
            offset = oldOffset + 88;

            // The byte is cast without a range check, so a value with no named BatteryType member
            // is kept as it is.
            config.BatteryType = (BatteryType)buffer[offset];
            offset++;

            config.BatteryCellCount = buffer[offset];
            offset++;

            config.BatteryLowVoltageAlarmEnabled = buffer[offset] != 0;
            offset++;

            // Byte 91 is reserved.
            offset++;

            offset = oldOffset + 92;

            // Voltages are stored in hundredths of a volt, e.g. 600 reads as 6.0 and 2600 as 26.0.
            config.BatteryLowVoltageThreshold = formatter.GetUInt16(buffer, offset) * 0.01F;
            offset += 2;

            config.BatteryHighVoltageThreshold = formatter.GetUInt16(buffer, offset) * 0.01F;
            offset += 2;

            //---

            offset = oldOffset + 96;

            UInt16 highVoltageLimit = formatter.GetUInt16(buffer, offset);
            offset += 2;

            // 0xFFFF marks no limit and becomes null; any other value is scaled like the
            // thresholds.
            config.BatteryHighVoltageLimit = highVoltageLimit == 0xFFFF ? null : new float?(highVoltageLimit * 0.01F);
            #endregion

            #region LeftVolumePercent, RightVolumePercent
            offset = oldOffset + 112;

            // Left at 112 and right at 113, one percent byte each; bytes 114 to 119 are not read.
            config.LeftVolumePercent = buffer[offset];
            offset++;

            config.RightVolumePercent = buffer[offset];
            offset++;
            #endregion

            #region AgingTestEnabled
            offset = oldOffset + 0x78;

            // Any nonzero byte at 120 turns the flag on.
            config.AgingTestEnabled = buffer[offset] != 0;
            offset++;
            #endregion

            #region FriendlyName
            offset = oldOffset + 450;

            // A first byte of 0xFF is taken as erased flash and gives an empty name. Otherwise all
            // 30 bytes, up to byte 479, are decoded as UTF-8 and trailing NULs trimmed, matching
            // the zero padding Write_v1 writes; NULs inside the name are kept.
            if (buffer[offset] == 0xFF)
            {
                config.FriendlyName = string.Empty;
            }
            else
            {
                config.FriendlyName = Encoding.UTF8.GetString(buffer, offset, 30).TrimEnd('\0');
            }

            offset += 30;
            #endregion
        }

        private static void Write_v1(DeviceConfig config, byte[] buffer, ref int offset)
        {
            int oldOffset = offset;

            #region "定位"
            //修改时，位置可能全部不正确。所以此处使用绝对位置，以避免因修改导致的偏移不准确。

            offset = oldOffset;

            //Config Version

            offset = oldOffset + 12;
            #endregion

            #region CurrentVehicleId	0

            buffer[offset++] = config.CurrentVehicleId;

            #endregion

            #region Volume	0x2C			
            offset = oldOffset + 44;

            // Mirrors Read_v1: offset stays at 44, so the += 4 below puts bass at 48.
            buffer[offset] = config.Volume;
            #endregion

            #region BassBoost			
            offset += 4;

            // From here each field advances by the count FormatUInt32 returns, so the writes land
            // on 52, 56 and 60 only if that count is 4, matching Read_v1's fixed steps.
            offset += formatter.FormatUInt32(buffer, offset, config.BassBoost);
            #endregion

            #region MiddleBoost			

            offset += formatter.FormatUInt32(buffer, offset, config.MiddleBoost);
            #endregion

            #region TrebleBoost			

            offset += formatter.FormatUInt32(buffer, offset, config.TrebleBoost);
            #endregion

            #region SoundEffect			

            offset += formatter.FormatUInt32(buffer, offset, config.SoundEffect);
            #endregion

            #region ThrottleMaximum, ThrottleNeutralPoint, ThrottleMinimum	
            offset = oldOffset + 68;

            offset += formatter.FormatUInt16(buffer, offset, config.ThrottleMaximum);
            offset += 2; //预留空间

            offset += formatter.FormatUInt16(buffer, offset, config.ThrottleNeutralPoint);
            offset += 2; //预留空间

            offset += formatter.FormatUInt16(buffer, offset, config.ThrottleMinimum);
            #endregion

            #region BatteryType, BatteryCellCount, BatteryLowVoltageAlarmEnabled, BatteryLowVoltageThreshold, BatteryHighVoltageThreshold
            offset = oldOffset + 88;

            buffer[offset] = (byte)config.BatteryType;
            offset++;

            buffer[offset] = config.BatteryCellCount;
            offset++;

            // Written as 1 or 0; Read_v1 accepts any nonzero byte as true.
            buffer[offset] = (byte)(config.BatteryLowVoltageAlarmEnabled ? 1 : 0);
            offset++;

            // Byte 91 is skipped and stays 0 in the fresh block.
            offset++;

            //---

            offset = oldOffset + 92;

            // Rounded to hundredths, so a value read back is written back unchanged. Values above
            // 655.35 V overflow UInt16.
            offset += formatter.FormatUInt16(buffer, offset, (UInt16)Math.Round(config.BatteryLowVoltageThreshold / 0.01F));

            offset += formatter.FormatUInt16(buffer, offset, (UInt16)Math.Round(config.BatteryHighVoltageThreshold / 0.01F));

            //---

            offset = oldOffset + 96;

            // Null is written as 0xFFFF, the marker Read_v1 turns back into null; a limit whose
            // hundredths round to 65535 is written the same way and also reads back as null. For
            // example, 25.2 V is stored as 2520.
            offset += formatter.FormatUInt16(buffer, offset, (UInt16)(config.BatteryHighVoltageLimit.HasValue ? Math.Round(config.BatteryHighVoltageLimit.Value / 0.01F) : 0xFFFF));
            #endregion

            #region LeftVolumePercent, RightVolumePercent
            offset = oldOffset + 112;

            // Written even though both are marked Obsolete, so a read-then-write round trip keeps
            // bytes 112 and 113.
            buffer[offset++] = config.LeftVolumePercent;
            buffer[offset++] = config.RightVolumePercent;
            #endregion

            #region AgingTestEnabled
            offset = oldOffset + 0x78;

            // Bytes 121 to 449 are not written and stay 0.
            buffer[offset++] = (byte)(config.AgingTestEnabled ? 1 : 0);
            #endregion

            #region FriendlyName
            offset = oldOffset + 450;

            // A null name is written as all zeros. Bytes past 30 are dropped, and the cut moves
            // back before a multi-byte character it would split (a 10xxxxxx continuation byte).
            byte[] nameData = Encoding.UTF8.GetBytes(config.FriendlyName ?? "");
            int nameLength = Math.Min(nameData.Length, 30);
            while (nameLength < nameData.Length && (nameData[nameLength] & 0xC0) == 0x80) nameLength--;
            // All 30 bytes are written, so a shorter name is padded with zeros; e.g. a 10-byte
            // name gives 10 data bytes and 20 zeros.
            for (int i = 0; i < 30; i++)
            {
                buffer[offset + i] = i < nameLength ? nameData[i] : (byte)0x00;
            }

            // offset ends at 480; ToBytes returns the whole 0x200 buffer regardless.
            offset += 30;
            #endregion
        }
        #endregion

        #endregion
    }
}
