/*
 * Holds one engine-sound configuration and converts it to and from a 0x200-byte block, with every
 * field at a fixed position from the block's start. FromBytes fills all fields from a block and
 * keeps a copy of it in RawData. ToBytes writes the fields back into a caller's buffer at the same
 * positions. It skips the speeds and torque parameters, whose bytes stay as the buffer holds them.
 * TorqueDelay is also written as a derived UInt16 from CalAccelerateArray, which FromBytes never
 * reads back, and CopyTo clones one instance into another AudioConfig.
 */
using Brivono.Utils; 
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivono.RCPlus.Devices.EssVersion1
{
    /// <summary>
    /// 音频配置。
    /// <para>用来描述发动机声音的参数。这些参数用于控制发动机声音的响应与个性化设置。</para>
    /// </summary>
    public class AudioConfig : IAudioConfig
    {
        /// <summary>
        /// 用于将二进制数据转换为有意义的数值。
        /// </summary>
        private static readonly BitFormatter formatter = new BitFormatter(false);

        #region IAudioConfig Member

        /// <summary>
        /// 最小速度
        /// </summary>
        public UInt16 LowSpeed;

        /// <summary>
        /// 最大速度
        /// </summary>
        public UInt16 HighSpeed;

        /// <summary>
        /// 倒退最小速度
        /// </summary>
        public UInt16 ReversedLowSpeed;

        /// <summary>
        /// 倒退最大速度
        /// </summary>
        public UInt16 ReversedHighSpeed;

        /// <summary>
        /// 获取或设置原始数据。
        /// </summary>
        public byte[] RawData;

        #endregion

        #region
        /// <summary>
        /// 倒退最大油门。0.X%
        /// </summary>
        public double ThrottleMaxReversed;

        /// <summary>
        /// 零点时的PWM占空比。0.X%
        /// </summary>
        public double ThrottleZero;

        /// <summary>
        /// 前进最大油门。0.X%
        /// </summary>
        public double ThrottleMax;

        /// <summary>
        /// 获取或设置油门响应上升速率(ms)。
        /// </summary>
        public UInt16 ThrottleUpResponse;

        /// <summary>
        /// 获取或设置油门响应下降速率(ms)。
        /// </summary>
        public UInt16 ThrottleDownResponse;
        
        /// <summary>
        /// 获取或设置发动机转速数据。
        /// </summary>
        public Int16[] TorqueParameters;
        
        /// <summary>
        /// 获取或设置油门过载是否开启。
        /// </summary>
        public bool OverloadEnabled;

        /// <summary>
        /// 获取或设置油门过载开关是否支持。
        /// </summary>
        public bool OverloadSupported;

        /// <summary>
        /// 获取或设置油门过载触发时间。
        /// </summary>
        public UInt16 OverloadDelay;

        /// <summary>
        /// 获取或设置发动机转速数据。
        /// </summary>
        public Int16[] EngineSpeedArray;

        #endregion

        #region IAudioConfig Member

        /// <summary>
        /// 获取或设置刹车时音频的大小(0-10)。
        /// </summary>
        public byte? VolumeBrake { get; set; }

        /// <summary>
        /// 获取或设置按键3强制冲刺时的音量。
        /// </summary>
        public byte? VolumeTurbo { get; set; }

        /// <summary>
        /// 获取或设置按键4循环切换的自定义音量。
        /// </summary>
        public byte? CustomVolume { get; set; }

        /// <summary>
        /// 获取或设置发动机变速前加速/减速延时（0-200)。
        /// </summary>
        public byte? TorqueDelay { get; set; }

        /// <summary>
        /// 获取档位定义器。
        /// </summary>
        public GearboxConfig GearboxConfig { get; set; }

        #endregion

        /// <summary>
        /// Only GearboxConfig gets a value; every other field keeps its default, so RawData,
        /// TorqueParameters and EngineSpeedArray are null until FromBytes runs.
        /// </summary>
        public AudioConfig()
        {
            this.GearboxConfig = GearboxConfig.CreateNew();
        }

        /// <summary>
        /// Positions are relative to offset, and each group first resets offset to its fixed
        /// position, so no group's size can shift another. The return value is the buffer position
        /// after GearboxConfig's bytes, not a byte count; with offset 0 it is 0xE8 plus whatever
        /// GearboxConfig.ToBytes advances.
        /// </summary>
        public int ToBytes(byte[] buffer, int offset)
        {
            int oldOffset = offset;

            // Bytes not written below keep what the buffer holds: on a save that is the block just
            // read from the device. RawData read earlier is discarded.
            this.RawData = new byte[0x200];

            //"定位"

            #region LowSpeed, HighSpeed, ReversedLowSpeed, ReversedHighSpeed
            offset = oldOffset;

            // The four speed fields are skipped and keep the buffer's bytes; they are only read,
            // never written.
            offset += 8;
            #endregion

            #region ThrottleMaxReversed, ThrottleMax, ThrottleZero
            // A fraction of 20 ms becomes timer counts at 60000 per 20 ms, e.g. ThrottleMax 1.5
            // gives 4500, rounded so that a value read back is written back unchanged. FromBytes
            // applies the inverse.
            UInt16 throttleMaxReversed = (UInt16)Math.Round(ThrottleMaxReversed * 60000 / 20);
            UInt16 throttleMax = (UInt16)Math.Round(ThrottleMax * 60000 / 20);
            UInt16 throttleZero = (UInt16)Math.Round(ThrottleZero * 60000 / 20);

            // The wire order is reversed maximum, forward maximum, zero, at bytes 8, 10 and 12,
            // the same order FromBytes reads; bytes 14 to 127 are not written.
            offset += formatter.FormatUInt16(buffer, offset, throttleMaxReversed);
            offset += formatter.FormatUInt16(buffer, offset, throttleMax);
            offset += formatter.FormatUInt16(buffer, offset, throttleZero);
            #endregion

            #region ThrottleUpResponse, ThrottleDownResponse
            offset = oldOffset + 128;

            // Both response times go out as raw UInt16 values at bytes 128 and 130, with no
            // scaling.
            offset += formatter.FormatUInt16(buffer, offset, ThrottleUpResponse);
            offset += formatter.FormatUInt16(buffer, offset, ThrottleDownResponse);
            #endregion

            #region TorqueParamterIndex, TorqueParamterArray
            // Torque parameters are not written, so bytes 132 to 171 keep the buffer's bytes.
            offset = oldOffset + 132;
            #endregion

            #region OverloadEnabled, OverloadSupported
            offset = oldOffset + 172;

            // Flags are written as 1 or 0; FromBytes treats any nonzero byte as true, so a stored
            // 2 comes back as 1 after a round trip.
            buffer[offset] = (byte)(OverloadEnabled ? 1 : 0);
            offset++;

            buffer[offset] = (byte)(OverloadSupported ? 1 : 0);
            offset++;

            // The overload delay fills bytes 174 and 175, ending just before the engine speed
            // table at 176.
            offset += formatter.FormatUInt16(buffer, offset, OverloadDelay);
            #endregion

            #region EngineSpeedArray
            offset = oldOffset + 176;

            // A null EngineSpeedArray (a config never read) writes nothing, so the buffer keeps its
            // bytes. More than 16 entries would run into the VolumeBrake slot at 0xD8.
            for (int i = 0; this.EngineSpeedArray != null && i < this.EngineSpeedArray.Length; i++)
            {
                // FromBytes always reads 16 entries, so a config that was read writes exactly
                // bytes 176 to 207.
                offset += formatter.FormatInt16(buffer, offset, this.EngineSpeedArray[i]);
            }
            #endregion

            #region VolumeBrake (Enabled, Value)
            // Each optional byte takes a two-byte slot: an enable flag, then the value. Null
            // writes 0 and 0, and FromBytes turns any flag other than 1 back into null. The slots
            // sit four bytes apart, so the two bytes after each of them are not written.
            offset = oldOffset + 0xD8; //Reverse

            buffer[offset++] = (byte)(VolumeBrake == null ? 0 : 1);
            buffer[offset++] = VolumeBrake ?? 0;
            #endregion

            #region VolumeTurbo (Enabled, Value)
            offset = oldOffset + 0xDC; //Reverse

            buffer[offset++] = (byte)(VolumeTurbo == null ? 0 : 1);
            buffer[offset++] = VolumeTurbo ?? 0;
            #endregion

            #region CustomVolume (Enabled, Value)
            offset = oldOffset + 0xE0; //Reverse

            buffer[offset++] = (byte)(CustomVolume == null ? 0 : 1);
            buffer[offset++] = CustomVolume ?? 0;
            #endregion

            #region EngineChangingDelay (Enabled, Value)
            offset = oldOffset + 0xE4; //Reverse

            buffer[offset++] = (byte)(TorqueDelay == null ? 0 : 1);
            buffer[offset++] = TorqueDelay ?? 0;

            // Unlike the volume slots, this one also carries a derived UInt16 at 0xE6: TorqueDelay
            // 150 gives 31622, 90 gives 6456, and null is treated as 100, giving 10000. FromBytes
            // ignores it, so it is recomputed on every write.
            UInt16 accelerateArray = CalAccelerateArray(TorqueDelay ?? 100);
            offset += formatter.FormatUInt16(buffer, offset, accelerateArray);
            #endregion

            #region GearboxConfig
            offset = oldOffset + 0xE8;

            // GearboxConfig.ToBytes moves offset by ref, and the value it leaves is what this
            // method returns.
            GearboxConfig.ToBytes(formatter, buffer, ref offset);
            #endregion

            return offset;
        }


        /// <summary>
        /// Maps a delay factor to a scale where 100 gives 10000. Above 100, 10^((f-100)/100)*10000
        /// gives 150 -&gt; 31622; from about 182 on it stays at UInt16.MaxValue. Below 100,
        /// 1000/-log10((f-20)/100) gives 50 -&gt; about 1912, falling to 0 at 20; a factor of 20
        /// or less gives 0.
        /// </summary>
        public static UInt16 CalAccelerateArray(UInt16 factor)
        {
            // 100 is returned directly; the two branches below only cover factors on either side
            // of it.
            if (factor == 100)
            {
                return 10000;
            }
            double scale = 0;


            if (factor < 100)
            {
                // Worked for 90: max(70,0) is 70, /100 gives 0.7, log10 about -0.155, negated
                // 0.155, inverted about 6.456, /10 about 0.6456, and times 10000 below about 6456.
                // At 20 or less the clamp gives 0, log10 gives negative infinity and 1/infinity
                // gives 0, so the result is 0 without throwing.
                scale = Math.Max(factor - 20, 0);
                scale /= 100;
                scale = Math.Log10(scale);
                scale = -scale;
                scale = 1 / scale;
                scale /= 10;
            }
            else
            {
                // Float division keeps the fraction, e.g. 120 gives 0.2 and 10^0.2 is about 1.585,
                // so 15848 after scaling.
                scale = (factor - 100) / 100F;
                scale = Math.Pow(10, scale);
            }
            scale *= 10000;
            // Math.Min caps the product at 65535 before the cast, which then truncates the
            // fraction rather than rounding.
            return (UInt16)Math.Min(scale, UInt16.MaxValue);


        }

        /// <summary>
        /// buffer must hold 0x200 bytes from offset, or Array.Copy throws before any field changes.
        /// Each group seeks its absolute position from oldOffset, mirroring ToBytes; unlike
        /// ToBytes, it also reads the speeds and torque parameters.
        /// </summary>
        public void FromBytes(byte[] buffer, int offset)
        {
            int oldOffset = offset;
            this.RawData = new byte[0x200];
            Array.Copy(buffer, offset, this.RawData, 0, this.RawData.Length);

            #region "定位"
            offset = oldOffset;
            #endregion

            #region LowSpeed, HighSpeed, ReversedLowSpeed, ReversedHighSpeed
            LowSpeed = formatter.GetUInt16(buffer, offset);
            offset += 2;

            HighSpeed = formatter.GetUInt16(buffer, offset);
            offset += 2;

            ReversedLowSpeed = formatter.GetUInt16(buffer, offset);
            offset += 2;

            ReversedHighSpeed = formatter.GetUInt16(buffer, offset);
            offset += 2;
            #endregion

            #region ThrottleMaxReversed, ThrottleMax, ThrottleZero
            offset = oldOffset + 8;

            UInt16 throttleMaxReversed = formatter.GetUInt16(buffer, offset);
            offset += 2;

            UInt16 throttleMax = formatter.GetUInt16(buffer, offset);
            offset += 2;

            UInt16 throttleZero = formatter.GetUInt16(buffer, offset);
            offset += 2;

            // Inverse of ToBytes' scaling: 4500 counts become 4500*20/60000 = 1.5.
            ThrottleMaxReversed = throttleMaxReversed * 20.0D / 60000;
            ThrottleMax = throttleMax * 20.0D / 60000;
            ThrottleZero = throttleZero * 20.0D / 60000;
            #endregion

            #region ThrottleUpResponse, ThrottleDownResponse
            offset = oldOffset + 128;

            ThrottleUpResponse = formatter.GetUInt16(buffer, offset);
            offset += 2;

            ThrottleDownResponse = formatter.GetUInt16(buffer, offset);
            offset += 2;
            #endregion

            #region TorqueParamterIndex, TorqueParamterArray
            offset = oldOffset + 132;

            List<Int16> lstTorqueParameter = new List<short>();

            // Up to 20 Int16 values at bytes 132 to 171 are read; the first value of 0 or below
            // ends the list, so TorqueParameters has 0 to 20 entries and a zeroed first slot gives
            // an empty array.
            for (int i = 0; i < 20; i++)
            {
                Int16 parameter = formatter.GetInt16(buffer, offset);

                if (parameter <= 0) //偷懒的做法
                {
                    break;
                }

                lstTorqueParameter.Add(parameter);

                offset += 2;
            }
            TorqueParameters = lstTorqueParameter.ToArray();
            #endregion

            #region OverloadEnabled, OverloadSupported
            offset = oldOffset + 172;

            OverloadEnabled = buffer[offset] != 0;
            offset++;

            OverloadSupported = buffer[offset] != 0;
            offset++;

            OverloadDelay = formatter.GetUInt16(buffer, offset);
            offset += 2;
            #endregion

            #region EngineSpeedArray
            offset = oldOffset + 176;

            // All 16 slots are kept, zeros and negatives included, unlike the torque list.
            Int16[] values = new short[16];

            for (int i = 0; i < values.Length; i++)
            {
                values[i] = formatter.GetInt16(buffer, offset);
                offset += 2;
            }

            this.EngineSpeedArray = values;
            #endregion

            #region VolumeBrake (Enabled, Value)
            offset = oldOffset + 0xD8; //Reverse

            // The value byte is read only when the flag is exactly 1, because the second offset++
            // sits in the true branch; offset is reset before the next slot anyway.
            VolumeBrake = buffer[offset++] == 1 ? new byte?(buffer[offset++]) : null;
            #endregion

            #region VolumeTurbo (Enabled, Value)
            offset = oldOffset + 0xDC; //Reverse

            VolumeTurbo = buffer[offset++] == 1 ? new byte?(buffer[offset++]) : null;
            #endregion

            #region CustomVolume (Enabled, Value)
            offset = oldOffset + 0xE0; //Reverse

            CustomVolume = buffer[offset++] == 1 ? new byte?(buffer[offset++]) : null;
            #endregion

            #region EngineChangingDelay (Enabled, Value)
            offset = oldOffset + 0xE4;

            TorqueDelay = buffer[offset++] == 1 ? new byte?(buffer[offset++]) : null;

            // A stored value of 0xFF is taken as 100, the same factor ToBytes uses for null, so
            // the next write stores enable 1, value 100 and 10000 at 0xE6.
            if (TorqueDelay == 0xFF)
            {
                TorqueDelay = 100;
            }
            #endregion

            #region GearboxConfig
            offset = oldOffset + 0xE8;

            // The returned object replaces the one the constructor created.
            GearboxConfig = GearboxConfig.FromBytes(formatter, buffer, ref offset);
            #endregion
        }

        public void CopyTo(IAudioConfig config)
        {
            // A target that is not an AudioConfig is left untouched, with no error.
            AudioConfig ac = config as AudioConfig;
            if (ac == null)
            {
                return;
            }

            // Needs this.RawData of at least 0x200 bytes and a non-null EngineSpeedArray, as after
            // FromBytes; on a freshly constructed instance both are null and the copies below
            // throw.
            ac.RawData = new byte[0x200];
            Array.Copy(this.RawData, ac.RawData, ac.RawData.Length);

            ac.LowSpeed = this.LowSpeed;
            ac.HighSpeed = this.HighSpeed;
            ac.ReversedLowSpeed = this.ReversedLowSpeed;
            ac.ReversedHighSpeed = this.ReversedHighSpeed;


            ac.ThrottleMaxReversed = this.ThrottleMaxReversed;
            ac.ThrottleMax = this.ThrottleMax;
            ac.ThrottleZero = this.ThrottleZero;
            ac.ThrottleUpResponse = this.ThrottleUpResponse;
            ac.ThrottleDownResponse = this.ThrottleDownResponse;

            // Arrays are copied element by element, so later edits to one instance's arrays do not
            // reach the other; a null TorqueParameters stays null.
            ac.TorqueParameters = null;
            if (this.TorqueParameters != null)
            {
                ac.TorqueParameters = new short[this.TorqueParameters.Length];
                Array.Copy(this.TorqueParameters, ac.TorqueParameters, this.TorqueParameters.Length);
            }

            ac.OverloadEnabled = this.OverloadEnabled;
            ac.OverloadSupported = this.OverloadSupported;
            ac.OverloadDelay = this.OverloadDelay;

            ac.EngineSpeedArray = new short[this.EngineSpeedArray.Length];
            Array.Copy(this.EngineSpeedArray, ac.EngineSpeedArray, ac.EngineSpeedArray.Length);

            ac.VolumeBrake = this.VolumeBrake;
            ac.VolumeTurbo = this.VolumeTurbo;
            ac.CustomVolume = this.CustomVolume;
            ac.TorqueDelay = this.TorqueDelay;

            ac.GearboxConfig = this.GearboxConfig;
        }

    }
}
