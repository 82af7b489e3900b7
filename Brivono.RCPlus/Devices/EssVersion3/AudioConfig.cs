/*
 * Holds one block of audio settings and moves it between objects, a fixed byte layout and a keyed
 * sound config file. ToBytes and FromBytes mirror each other: each group of fields sits at a fixed
 * offset from the start position, gaps between groups are skipped, and the trailing gearbox block
 * is handed to GearboxConfig along with the running position. Some values are stored scaled:
 * trigger thresholds and range bounds are multiplied by 3000, and the throttle response speed is
 * derived from the speed factor through CalAccelerateArray and scaled by 10000.
 * CopyTo(IAudioConfig) copies into another AudioConfig, while CopyFrom and CopyTo(SoundConfigFile)
 * map fields to SoundConfigKeys one case at a time.
 */
using Brivono.Utils;
using System;
using System.Collections.Generic;

namespace Brivono.RCPlus.Devices.EssVersion3
{
    /// <summary>
    /// Class for storing audio configuration. This is version 3 of the config.
    /// </summary>
    public class AudioConfig : IAudioConfig
    {
        /// <summary>
        /// One static formatter is shared by every instance and is also passed to the gearbox
        /// block, so every multi-byte field in the layout, gearbox included, goes through the same
        /// encoding.
        /// </summary>
        static readonly BitFormatter formatter = new BitFormatter(false);

        /// <summary>
        /// Constructs a default instance.
        /// </summary>
        public AudioConfig()
        {
            // The remaining fields keep their initializers or type defaults (0, false, null), so
            // EngineTorqueList and EngineSpeedList start as null until FromBytes or CopyFrom fills
            // them.
            Gearbox = GearboxConfig.CreateNew();

            // Default trigger range value:
            CustomAudioTriggerRange1 = new RangeF(1.0f, 1.33f);
            // On write each bound is scaled by 3000, so 1.33 becomes 3990 and 1.66 becomes 4980;
            // FromBytes divides these back to 1.33 and 1.66.
            CustomAudioTriggerRange2 = new RangeF(1.66f, 2.0f);
        }

        /// <summary>
        /// Converts to bytes.
        /// </summary>
        /// <param name="buffer">Buffer.</param>
        /// <param name="offset">Offset.</param>
        /// <returns>Total bytes.</returns>
        public int ToBytes(byte[] buffer, int offset)
        {
            // pos keeps the start, and each region sets offset to pos plus a fixed number instead
            // of continuing from the last write, so no field can shift the ones after it. Bytes in
            // the gaps (8-11, 22-23, 29-31, 39, 52-131 and others) are never written and keep
            // whatever the caller's buffer held. Direct byte writes past the end of the buffer
            // throw IndexOutOfRangeException.
            var pos = offset;

            #region Set Offset 0-11
            offset = pos;

            // The four speeds take bytes 0-7, two bytes each, in the same order FromBytes reads
            // them.
            offset += formatter.FormatUInt16(buffer, offset, ForwardSpeedMinimum);
            offset += formatter.FormatUInt16(buffer, offset, ForwardSpeedMaximum);
            offset += formatter.FormatUInt16(buffer, offset, BackwardSpeedMinimum);
            offset += formatter.FormatUInt16(buffer, offset, BackwardSpeedMaximum);
            #endregion

            #region Set Offset 12-19
            offset = pos + 12;

            // The enum is narrowed to a single byte here, and FromBytes casts that byte straight
            // back to BrakeMode.
            buffer[offset] = (byte)BrakeMode; offset++;
            // 1 byte padding
            offset++;
            // BrakeDelay lands at 14, the forward threshold at 16 and the backward threshold at
            // 18, right after the padding byte at 13.
            offset += formatter.FormatUInt16(buffer, offset, BrakeDelay);
            offset += formatter.FormatUInt16(buffer, offset, BrakeOutForwardThreshold);
            offset += formatter.FormatUInt16(buffer, offset, BrakeOutBackwardThreshold);
            #endregion

            #region Set Offset 20-23
            offset = pos + 20;

            // Both percentages are stored as raw bytes at 20 and 21, without scaling.
            buffer[offset] = BrakeInCondition1Percent; offset++;
            buffer[offset] = BrakeInCondition2Percent; offset++;
            #endregion

            #region Set Offset 24-27
            offset = pos + 24;

            // Int32 EngineAutoOffDelay = 1000
            offset += formatter.FormatInt32(buffer, offset, EngineAutoOffDelay);
            // This increment does not affect placement, because the next region sets offset again
            // from pos.
            offset += 4; // 4 bytes padding
            #endregion

            #region Set Offset 28-35
            offset = pos + 28;

            // The turbo flag is stored as 1 or 0 at 28. Bytes 29-31 are skipped, so the next write
            // starts at 32.
            buffer[offset] = (byte)(TurboEnabled ? 1 : 0); offset++;

            offset = pos + 32;

            buffer[offset] = (byte)CustomAudioTriggerMode; offset++;
            // The threshold is scaled by 3000 and rounded, so 0.5 is written as 1500 and 2.0 as
            // 6000.
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(CustomAudioTriggerThreshold * 3000.0)); // 1.0 * 3000 == 1.0f
            buffer[offset] = (byte)(CustomAudioTriggerReversed ? 1 : 0); offset++;
            #endregion

            #region Set Offset 36-39
            offset = pos + 36;

            // Loop, play-finish and play count occupy 36, 37 and 38 as single bytes. The count is
            // a raw byte from 0 to 255.
            buffer[offset] = (byte)(CustomAudioLoopEnabled ? 1 : 0); offset++;
            buffer[offset] = (byte)(CustomAudioPlayFinish ? 1 : 0); offset++;
            buffer[offset] = CustomAudioPlayCount; offset++;
            #endregion

            #region Set Offset 40-43
            offset = pos + 40;

            // Acceleration goes to 40 and deceleration to 42 as raw words; the 100 == x1.0 scale
            // is kept as is.
            offset += formatter.FormatUInt16(buffer, offset, ThrottleResponseAcceleration);
            offset += formatter.FormatUInt16(buffer, offset, ThrottleResponseDeceleration);
            #endregion

            #region Set Offset 44-51
            offset = pos + 44;

            // Range 1 takes 44-47 and range 2 takes 48-51, each bound multiplied by 3000 and
            // rounded before being narrowed to ushort.
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(CustomAudioTriggerRange1.Minimum * 3000.0));
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(CustomAudioTriggerRange1.Maximum * 3000.0));
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(CustomAudioTriggerRange2.Minimum * 3000.0));
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round(CustomAudioTriggerRange2.Maximum * 3000.0));
            #endregion

            #region Set Offset 132-171
            offset = pos + 132;

            // A null or empty torque list is replaced on this object itself with twenty entries of
            // 50, so ToBytes changes the instance. An empty array left by FromBytes (first stored
            // value zero or negative) also turns into twenty 50s on the next write.
            if (EngineTorqueList == null || EngineTorqueList.Length < 1)
            {
                EngineTorqueList = new short[20];
                for (int i = 0; i < EngineTorqueList.Length; i++)
                    EngineTorqueList[i] = 50;
            }

            // Exactly 20 slots (40 bytes, 132-171) are always written. A 3-item list writes its 3
            // values followed by 17 zeros, and FromBytes stops at the first zero, so it gets back
            // the same 3 items. Entries beyond the twentieth are not written.
            for (int i = 0; i < 20; ++i)
            {
                Int16 value;
                // Missing entries are written as 0, which is what ends the list when FromBytes
                // reads it back.
                if (EngineTorqueList.Length > i)
                    value = EngineTorqueList[i];
                else
                    value = 0;
                offset += formatter.FormatInt16(buffer, offset, value);
            }
            #endregion

            #region Set Offset 172-175
            offset = pos + 172;
            // The two overload flags sit at 172 and 173, and the delay sits at 174-175.
            buffer[offset] = (byte)(OverloadEnabled ? 1 : 0); offset++;
            buffer[offset] = (byte)(OverloadSupported ? 1 : 0); offset++;
            offset += formatter.FormatUInt16(buffer, offset, OverloadDelay);
            #endregion

            #region Set Offset 176 - 215
            offset = pos + 176;

            // Every element of EngineSpeedList is written; a null list (a config never read) writes
            // nothing, so the buffer keeps its bytes. FromBytes reads back exactly 16 values (32
            // bytes) from 176.
            for (int i = 0; EngineSpeedList != null && i < EngineSpeedList.Length; ++i)
                offset += formatter.FormatUInt16(buffer, offset, EngineSpeedList[i]);
            #endregion

            #region Set Offset 216 - 219
            offset = pos + 216;

            // Each optional volume is stored as a flag byte followed by a value byte. A null
            // volume writes flag 0 and value 100, and FromBytes ignores that 100 because it reads
            // the value only when the flag is exactly 1.
            buffer[offset++] = (byte)(BrakeVolume == null ? 0 : 1);
            buffer[offset++] = (BrakeVolume != null ? BrakeVolume.Value : (byte)100);
            #endregion

            #region Set Offset 220 - 223
            offset = pos + 220;

            buffer[offset++] = (byte)(TurboVolume == null ? 0 : 1);
            buffer[offset++] = (TurboVolume != null ? TurboVolume.Value : (byte)100);
            #endregion

            #region Set Offset 224 - 227
            offset = pos + 224;

            buffer[offset++] = (byte)(CustomVolume == null ? 0 : 1);
            buffer[offset++] = (CustomVolume != null ? CustomVolume.Value : (byte)100);
            #endregion
            #region Set Offset 228 - 231
            offset = pos + 228;

            // Unlike the volumes, a null factor writes 0 as its value byte.
            buffer[offset++] = (byte)(ThrottleResponseSpeedFactor == null ? 0 : 1);
            buffer[offset++] = ThrottleResponseSpeedFactor != null ? ThrottleResponseSpeedFactor.Value : (byte)0;

            // The curve below uses 100 when the factor is null, so the word at 230 is 10000 in
            // that case rather than anything derived from the 0 written just above.
            var responseSpeedFactor = ThrottleResponseSpeedFactor ?? 100;

            // For example, a factor of 70 writes 3321, which FromBytes reads back as a
            // ThrottleResponseSpeed of 0.3321, and a factor of 150 writes 31622, read back as
            // 3.1622.
            ushort acceleration = CalAccelerateArray((ushort)responseSpeedFactor);

            offset += formatter.FormatUInt16(buffer, offset, acceleration);
            #endregion

            #region Set Offset 232 - 255

            // The gearbox block writes from 232 on and advances offset through the ref parameter.
            offset = pos + 232;

            Gearbox.ToBytes(formatter, buffer, ref offset);

            #endregion

            // The value returned is the absolute buffer position just past the gearbox block, so
            // it equals the number of bytes written only when writing started at offset 0.
            return offset;
        }

        /// <summary>
        /// Maps a throttle speed factor to a word scaled by 10000. Its result depends only on the
        /// argument. In this class ToBytes calls it for the word at 230, and FromBytes divides that
        /// word by 10000.
        /// </summary>
        public static ushort CalAccelerateArray(ushort factor)
        {
            // The upper branch would also give 10000 at exactly 100, since 10^0 is 1.
            if(factor==100)
            {
                return 10000;
            }
            double result;
            // Below 100 the curve is 1 / (-log10((f - 20) / 100)) / 10. For f = 70: (50 / 100) =
            // 0.5, log10 = -0.301, 1 / 0.301 = 3.322, divided by 10 = 0.3322, which becomes 3321
            // after scaling and truncation. It falls to 0 at 20, and a factor of 20 or less gives 0.
            if (factor < 100)
            {
                // Math.Max keeps the logarithm's argument at zero or above. At zero, Log10 returns
                // negative infinity, negating it gives positive infinity, and 1 divided by
                // infinity is 0, so factors of 20 or less end at 0 without an exception.
                result = Math.Max(factor - 20, 0);
                result = result / 100;
                result = Math.Log10(result);
                result = 0 - result;
                result = 1 / result;
                result /= 10;
            }
            else
            {
                // Above 100 the curve is 10^((f - 100) / 100). For f = 150: 10^0.5 = 3.162, which
                // becomes 31622 after scaling. From about 182 on the result stays at ushort.MaxValue.
                result = (factor-100) / 100.0F;
                result = Math.Pow(10, result);
            }
            result *= 10000;   
            // The clamp comes before the cast, and the cast drops the fraction toward zero, so
            // 3321.9 becomes 3321.
            return (ushort)Math.Min(result, ushort.MaxValue);
        }

        /// <summary>
        /// Retrieves values from bytes.
        /// </summary>
        /// <param name="buffer">Buffer.</param>
        /// <param name="offset">Offset.</param>
        public void FromBytes(byte[] buffer, int offset)
        {
            // Reads use the same fixed offsets as ToBytes and assign every field they cover,
            // overwriting the current state, Gearbox included. Gap bytes are never read.
            var pos = offset;

            #region Get Offset 0-11
            offset = pos;

            // The offset is advanced by 2 after each word, matching the two-byte fields ToBytes
            // writes.
            ForwardSpeedMinimum = formatter.GetUInt16(buffer, offset); offset += 2;
            ForwardSpeedMaximum = formatter.GetUInt16(buffer, offset); offset += 2;
            BackwardSpeedMinimum = formatter.GetUInt16(buffer, offset); offset += 2;
            BackwardSpeedMaximum = formatter.GetUInt16(buffer, offset); offset += 2;
            #endregion

            #region Get Offset 12 - 19
            offset = pos + 12;

            // Casting a byte to an enum succeeds even for values that are not BrakeMode members,
            // so an unknown stored mode passes through unchanged.
            BrakeMode = (BrakeMode)(buffer[offset]); offset++;
            offset++; // 1 byte padding
            BrakeDelay = formatter.GetUInt16(buffer, offset); offset += 2;
            BrakeOutForwardThreshold = formatter.GetUInt16(buffer, offset); offset += 2;
            BrakeOutBackwardThreshold = formatter.GetUInt16(buffer, offset); offset += 2;
            #endregion

            #region Get Offset 20 - 23
            offset = pos + 20;

            BrakeInCondition1Percent = buffer[offset]; offset++;
            BrakeInCondition2Percent = buffer[offset]; offset++;
            #endregion

            #region Get Offset 24 - 27
            offset = pos + 24;

            // The four bytes at 24-27 hold the signed auto-off delay.
            EngineAutoOffDelay = formatter.GetInt32(buffer, offset);
            offset += 4;
            #endregion

            #region Get Offset 28 - 35
            offset = pos + 28;

            // Any nonzero byte reads as true, although ToBytes writes only 1 or 0.
            TurboEnabled = buffer[offset] != 0; offset++;

            offset = pos + 32;

            CustomAudioTriggerMode = (TriggerMode)buffer[offset]; offset++;
            // The scale is reversed here, so a raw 1500 reads as 0.5 and 6000 reads as 2.0.
            CustomAudioTriggerThreshold = (float)(formatter.GetUInt16(buffer, offset) / 3000.0); offset += 2;
            CustomAudioTriggerReversed = buffer[offset] != 0; offset++;
            #endregion

            #region Get Offset 36 - 39
            offset = pos + 36;

            CustomAudioLoopEnabled = buffer[offset] != 0; offset++;
            CustomAudioPlayFinish = buffer[offset] != 0; offset++;
            CustomAudioPlayCount = buffer[offset]; offset++;
            #endregion

            #region Get Offset 40 - 43
            offset = pos + 40;

            ThrottleResponseAcceleration = formatter.GetUInt16(buffer, offset); offset += 2;
            ThrottleResponseDeceleration = formatter.GetUInt16(buffer, offset); offset += 2;
            #endregion

            #region Get Offset 44 - 51
            offset = pos + 44;

            // A raw 0xFFFF in a bound is replaced by 3000, 4000, 5000 or 6000. These divide to
            // 1.0, 1.333, 1.667 and 2.0, which are close to but not identical to the constructor's
            // 1.33 and 1.66.
            var temp = formatter.GetUInt16(buffer, offset);
            if (temp == 0xffff) temp = 3000;

            var min1 = (float)(temp / 3000.0);
            offset += 2;

            temp = formatter.GetUInt16(buffer, offset);
            if (temp == 0xffff) temp = 4000;

            var max1 = (float)(temp / 3000.0);
            offset += 2;

            // The range is built from the two values as read; nothing here checks that the minimum
            // is at or below the maximum.
            CustomAudioTriggerRange1 = new RangeF(min1, max1);

            temp = formatter.GetUInt16(buffer, offset);
            if (temp == 0xffff) temp = 5000;

            var min2 = (float)(temp / 3000.0);
            offset += 2;

            temp = formatter.GetUInt16(buffer, offset);
            if (temp == 0xffff) temp = 6000;

            var max2 = (float)(temp / 3000.0);
            offset += 2;

            CustomAudioTriggerRange2 = new RangeF(min2, max2);

            #endregion

            #region Get Offset 132 - 171
            offset = pos + 132;

            // Reading stops at the first value that is zero or negative, or after 20 values, so
            // the list holds 0 to 20 entries. Stored values 50, 60, 0, 70 give [50, 60], and the
            // 70 is dropped.
            var engineTorqueList = new List<Int16>();
            for (int i = 0; i < 20; i++)
            {
                Int16 val = formatter.GetInt16(buffer, offset);
                if (val <= 0)
                    break;
                engineTorqueList.Add(val);
                offset += 2;
            }
            EngineTorqueList = engineTorqueList.ToArray();
            #endregion
            #region Get Offset 172-175
            offset = pos + 172;
            OverloadEnabled = buffer[offset] != 0; offset++;
            OverloadSupported = buffer[offset] != 0; offset++;
            OverloadDelay = formatter.GetUInt16(buffer, offset); offset += 2;
            #endregion
            #region Get Offset 176 - 215
            offset = pos + 176;

            // This list always has 16 entries (32 bytes) and replaces any list held before.
            var speedList = new ushort[16];

            for (int i = 0; i < speedList.Length; ++i)
            {
                speedList[i] = formatter.GetUInt16(buffer, offset);
                offset += 2;
            }
            EngineSpeedList = speedList;
            #endregion

            #region Get Offset 216 - 219
            offset = pos + 216;


            // The value byte is read only when the flag is exactly 1, so flag 1 with value 80
            // gives 80. Any other flag value, 0 or otherwise, gives null.
            BrakeVolume = buffer[offset++] == 1 ? (byte?)buffer[offset++] : null;
            #endregion

            #region Get Offset 220 - 223
            offset = pos + 220;

            TurboVolume = buffer[offset++] == 1 ? (byte?)buffer[offset++] : null;
            #endregion

            #region Get Offset 224 - 227
            offset = pos + 224;

            CustomVolume = buffer[offset++] == 1 ? (byte?)buffer[offset++] : null;
            #endregion
            #region Get Offset 228 - 231
            offset = pos + 228;

            // The same flag rule applies. A stored factor of 255 is then turned into 100, so both
            // read back as 100.
            ThrottleResponseSpeedFactor = buffer[offset++] == 1 ? (byte?)buffer[offset++] : null;
            if (ThrottleResponseSpeedFactor == 255)
            {
                ThrottleResponseSpeedFactor = 100;
            }

            // This is the inverse of the x10000 scale written by ToBytes. The raw word 10000 reads
            // back as 1.0. It sits at 230 whether or not the factor flag was set.
            offset = pos + 230;
            ThrottleResponseSpeed = formatter.GetUInt16(buffer, offset) / 10000f;
            offset += 2;
            #endregion
            #region Get Offset 232 - 255

            offset = pos + 232;

            // GearboxConfig.FromBytes builds a new gearbox from 232 on, replacing the one the
            // constructor created.
            Gearbox = GearboxConfig.FromBytes(formatter, buffer, ref offset);

            #endregion
        }

        #region IAudioConfig Members

        /// <summary>
        /// Brake mode.
        /// </summary>
        public BrakeMode BrakeMode = BrakeMode.CruiseBrakeElectromagnetic;

        /// <summary>
        /// Brake delay in milliseconds.
        /// </summary>
        public ushort BrakeDelay = 500;
        /// <summary>
        /// Engine auto off delay in milliseconds.
        /// </summary>
        public int EngineAutoOffDelay = 1000;

        #endregion

        #region IConfigAudio Members
        /// <summary>
        /// Minimum forward audio speed.
        /// </summary>
        public ushort ForwardSpeedMinimum;
        /// <summary>
        /// Maximum forward audio speed.
        /// </summary>
        public ushort ForwardSpeedMaximum;
        /// <summary>
        /// Minimum backward audio speed.
        /// </summary>
        public ushort BackwardSpeedMinimum;
        /// <summary>
        /// Maximum backward audio speed.
        /// </summary>
        public ushort BackwardSpeedMaximum;
        /// <summary>
        /// Brake out forward threshold.
        /// </summary>
        public ushort BrakeOutForwardThreshold;
        /// <summary>
        /// Brake out backward threshold.
        /// </summary>
        public ushort BrakeOutBackwardThreshold;

        /// <summary>
        /// Condition 1 value when brake in happens.
        /// </summary>
        public byte BrakeInCondition1Percent;
        /// <summary>
        /// Condition 2 value when brake in happens.
        /// </summary>
        public byte BrakeInCondition2Percent;

        /// <summary>
        /// Gets or sets whether turbo audio is used.
        /// </summary>
        public bool TurboEnabled;

        /// <summary>
        /// Gets or sets the custom trigger mode.
        /// </summary>
        public TriggerMode CustomAudioTriggerMode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the custom trigger threshold, as values from 0.0 to 2.0.
        /// </summary>
        public float CustomAudioTriggerThreshold
        {
            // This property is stored at 33-34 as the value times 3000; the range it is meant to
            // cover, 0.0 to 2.0, becomes 0 to 6000.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether trigger is reversed.
        /// </summary>
        public bool CustomAudioTriggerReversed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether the custom audio loops.
        /// </summary>
        public bool CustomAudioLoopEnabled;

        /// <summary>
        /// Gets or sets whether the custom audio must play exactly N times and then stop.
        /// </summary>
        public bool CustomAudioPlayFinish;

        /// <summary>
        /// When CustomAudioPlayFinish is true, this specifies the amount of times to play (N);
        /// </summary>
        public byte CustomAudioPlayCount;

        /// <summary>
        /// Acceleration acc/dec value. 100 == x1.0, 200 == x2.0.
        /// </summary>
        public ushort ThrottleResponseAcceleration;

        /// <summary>
        /// Deceleration acc/dec value. 100 == x1.0, 200 == x2.0.
        /// </summary>
        public ushort ThrottleResponseDeceleration;

        /// <summary>
        /// Gets or sets the custom audio trigger range 1, as float values from 0.0 to 2.0.
        /// </summary>
        public RangeF CustomAudioTriggerRange1
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the custom audio trigger range 2, as float values from 0.0 to 2.0.
        /// </summary>
        public RangeF CustomAudioTriggerRange2
        {
            get;
            set;
        }

        /// <summary>
        /// Engine torque list.
        /// </summary>
        public short[] EngineTorqueList;

        /// <summary>
        /// Determines whether overload detection is enabled.
        /// </summary>
        public bool OverloadEnabled;
        /// <summary>
        /// Determines whether SW wants AUDIO to check for overload. If false, disable overload detection.
        /// </summary>
        public bool OverloadSupported;
        /// <summary>
        /// Milliseconds to delay before considering engine overloaded.
        /// </summary>
        public ushort OverloadDelay;
        /// <summary>
        /// Engine speed list.
        /// </summary>
        public ushort[] EngineSpeedList;

        /// <summary>
        /// Optional brake volume percentage. Null if not used.
        /// </summary>
        public byte? BrakeVolume
        {
            get;
            set;
        }

        /// <summary>
        /// Optional turbo volume percentage. Null if not used.
        /// </summary>
        public byte? TurboVolume
        {
            get;
            set;
        }
        /// <summary>
        /// Optional custom volume percentage. Null if not used.
        /// </summary>
        public byte? CustomVolume
        {
            get;
            set;
        }
        /// <summary>
        /// Optional Throttle Response Speed Factor. Null if not used.
        /// </summary>
        public byte? ThrottleResponseSpeedFactor
        {
            get;
            set;
        }

        /// <summary>
        /// ThrottleResponseSpeed
        /// </summary>
        public float ThrottleResponseSpeed
        {
            // ToBytes never writes this property; the word it writes at 230 comes from
            // ThrottleResponseSpeedFactor. This property is filled by FromBytes from that word, or
            // by the copy methods.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the gearbox configuration.
        /// </summary>
        public GearboxConfig Gearbox
        {
            get;
            set;
        }

        #endregion

        #region IConfigAudio Members


        /// <summary>
        /// Only another AudioConfig receives values. Any other IAudioConfig, or null, makes the
        /// as-cast yield null, and the method returns without changing anything.
        /// </summary>
        public void CopyTo(IAudioConfig config)
        {
            var rhs = config as AudioConfig;
            if (rhs == null)
                return;

            rhs.ForwardSpeedMinimum = this.ForwardSpeedMinimum;
            rhs.ForwardSpeedMaximum = this.ForwardSpeedMaximum;
            rhs.BackwardSpeedMinimum = this.BackwardSpeedMinimum;
            rhs.BackwardSpeedMaximum = this.BackwardSpeedMaximum;
            rhs.BrakeMode = this.BrakeMode;
            rhs.BrakeDelay = this.BrakeDelay;
            rhs.BrakeOutForwardThreshold = this.BrakeOutForwardThreshold;
            rhs.BrakeOutBackwardThreshold = this.BrakeOutBackwardThreshold;
            rhs.BrakeInCondition1Percent = this.BrakeInCondition1Percent;
            rhs.BrakeInCondition2Percent = this.BrakeInCondition2Percent;
            rhs.EngineAutoOffDelay = this.EngineAutoOffDelay;
            rhs.TurboEnabled = this.TurboEnabled;
            rhs.CustomAudioTriggerMode = this.CustomAudioTriggerMode;
            rhs.CustomAudioTriggerThreshold = this.CustomAudioTriggerThreshold;
            rhs.CustomAudioTriggerReversed = this.CustomAudioTriggerReversed;
            rhs.CustomAudioLoopEnabled = this.CustomAudioLoopEnabled;
            rhs.CustomAudioPlayFinish = this.CustomAudioPlayFinish;
            rhs.CustomAudioPlayCount = this.CustomAudioPlayCount;
            rhs.ThrottleResponseAcceleration = this.ThrottleResponseAcceleration;
            rhs.ThrottleResponseDeceleration = this.ThrottleResponseDeceleration;
            rhs.CustomAudioTriggerRange1 = this.CustomAudioTriggerRange1;
            rhs.CustomAudioTriggerRange2 = this.CustomAudioTriggerRange2;
            // The target is cleared first so that a null source list leaves the target null. A
            // non-null list is copied into a fresh array, so later edits to either list do not
            // reach the other.
            rhs.EngineTorqueList = null;
            if (this.EngineTorqueList != null)
            {
                rhs.EngineTorqueList = new short[EngineTorqueList.Length];
                Array.Copy(EngineTorqueList, rhs.EngineTorqueList, EngineTorqueList.Length);
            }
            rhs.OverloadEnabled = this.OverloadEnabled;
            rhs.OverloadSupported = this.OverloadSupported;
            rhs.OverloadDelay = this.OverloadDelay;
            rhs.EngineSpeedList = null;
            if (this.EngineSpeedList != null)
            {
                rhs.EngineSpeedList = new UInt16[EngineSpeedList.Length];
                Array.Copy(EngineSpeedList, rhs.EngineSpeedList, EngineSpeedList.Length);
            }
            rhs.BrakeVolume = this.BrakeVolume;
            rhs.TurboVolume = this.TurboVolume;
            rhs.CustomVolume = this.CustomVolume;
            rhs.ThrottleResponseSpeedFactor = this.ThrottleResponseSpeedFactor;
            // The factor gets the same 255-to-100 mapping that FromBytes applies.
            if (rhs.ThrottleResponseSpeedFactor == 255)
            {
                rhs.ThrottleResponseSpeedFactor = 100;
            }
            rhs.ThrottleResponseSpeed = this.ThrottleResponseSpeed;
            rhs.Gearbox = this.Gearbox;
        }

        #endregion

        #region ISoundConfig Members

        /// <summary>
        /// Convenience method for converting from other Sound Config
        /// </summary>
        /// <param name="configFile">Sound config file to read values from.</param>
        public void CopyFrom(SoundConfigFile configFile)
        {
            // Only keys present in configFile.Items are applied; fields without an item keep their
            // current values, and keys without a case are ignored. Each cast unboxes item.Value,
            // so a value boxed as any type other than the one the case expects throws
            // InvalidCastException.
            AudioConfig rhs = this;
            
            // Gearbox settings are set on this local and assigned back after the loop. When
            // GearboxConfig is a value type, that assignment is what keeps the edits; when it is a
            // reference type, the local and the property are the same object.
            var gearbox = rhs.Gearbox;

            foreach (SoundConfigItem item in configFile.Items.Values)
            {
                switch (item.Key)
                {
                    case SoundConfigKeys.Misc_Forward_Minimum:
                        rhs.ForwardSpeedMinimum = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Misc_Forward_Maximum:
                        rhs.ForwardSpeedMaximum = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Misc_Backward_Minimum:
                        rhs.BackwardSpeedMinimum = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Misc_Backward_Maximum:
                        rhs.BackwardSpeedMaximum = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Brake_Mode:
                        // The stored value must be a boxed byte, which is then converted to
                        // BrakeMode.
                        rhs.BrakeMode = (BrakeMode)(byte)item.Value;
                        break;
                    case SoundConfigKeys.Brake_Delay:
                        rhs.BrakeDelay = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Brake_OutForwardThreshold:
                        rhs.BrakeOutForwardThreshold = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Brake_OutBackwardThreshold:
                        rhs.BrakeOutBackwardThreshold = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Brake_InCondition1Percent:
                        rhs.BrakeInCondition1Percent = (byte)item.Value;
                        break;
                    case SoundConfigKeys.Brake_InCondition2Percent:
                        rhs.BrakeInCondition2Percent = (byte)item.Value;
                        break;
                    case SoundConfigKeys.Misc_EngineAutoOffDelay:
                        rhs.EngineAutoOffDelay = (Int32)item.Value;
                        break;
                    case SoundConfigKeys.Turbo_Enabled:
                        rhs.TurboEnabled = (bool)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudio_TriggerMode:
                        rhs.CustomAudioTriggerMode = (TriggerMode)(Byte)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudio_TriggerThreshold:
                        rhs.CustomAudioTriggerThreshold = (float)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudio_TriggerReversed:
                        rhs.CustomAudioTriggerReversed = (bool)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudio_LoopEnabled:
                        rhs.CustomAudioLoopEnabled = (bool)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudio_PlayFinish:
                        rhs.CustomAudioPlayFinish = (bool)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudio_PlayCount:
                        rhs.CustomAudioPlayCount = (byte)item.Value;
                        break;
                    case SoundConfigKeys.ThrottleResponse_AccFactor:
                        rhs.ThrottleResponseAcceleration = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.ThrottleResponse_DecFactor:
                        rhs.ThrottleResponseDeceleration = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Misc_EngineTorqueList: 
                        // The array taken from the item is assigned as it is, so this config and
                        // the file share the same array instance. The same holds for the engine
                        // speed list.
                        rhs.EngineTorqueList = (short[])item.Value; 
                        break;
                    case SoundConfigKeys.Overload_Enabled:
                        rhs.OverloadEnabled = (bool)item.Value;
                        break;
                    case SoundConfigKeys.Overload_Supported:
                        rhs.OverloadSupported = (bool)item.Value;
                        break;
                    case SoundConfigKeys.Overload_Delay:
                        rhs.OverloadDelay = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Forward_EngineSpeedList:
                        rhs.EngineSpeedList = (ushort[])item.Value;
                        break;
                    case SoundConfigKeys.Brake_VolumePercentage:
                        // Unboxing to byte? turns a null Value into null and a boxed byte into
                        // that byte.
                        rhs.BrakeVolume = (byte?)item.Value;
                        break;
                    case SoundConfigKeys.Turbo_VolumePercentage:
                        rhs.TurboVolume = (byte?)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudio_Volume:
                        rhs.CustomVolume = (byte?)item.Value;
                        break;
                    case SoundConfigKeys.ThrottleResponse_SpeedFactor:
                        rhs.ThrottleResponseSpeedFactor = (byte?)item.Value;
                        break;
                    case SoundConfigKeys.Misc_ResponseSpeed:
                        // The speed is taken as given and is not checked against
                        // ThrottleResponseSpeedFactor, although ToBytes writes only the value
                        // derived from the factor.
                        rhs.ThrottleResponseSpeed =(float)item.Value;
                        break;
                    case SoundConfigKeys.Gearbox_Enabled:
                        gearbox.Enabled = (bool)item.Value;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftNumber:
                        gearbox.ShiftNumber = (byte)item.Value;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftUpSpeedPercent:
                        gearbox.ShiftUpSpeedPercent = (byte)item.Value;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftFinishSpeedPercent:
                        gearbox.ShiftFinishSpeedPercent = (byte)item.Value;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftUpDelay:
                        gearbox.ShiftUpDelay = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftDownDelay:
                        gearbox.ShiftDownDelay = (ushort)item.Value;
                        break;
                }
            }

            rhs.Gearbox = gearbox;
        }

        /// <summary>
        /// Convenience method for converting to other Sound Config
        /// </summary>
        /// <param name="configFile">Sound config file to write values to.</param>
        public void CopyTo(SoundConfigFile configFile)
        {
            // Walks every SoundConfigKeys value and calls AddOrUpdate once for each key that has a
            // case. Nullable volumes and the factor box to null when empty. Enum fields are
            // converted to byte, matching the byte unboxing in CopyFrom.
            AudioConfig rhs = this;

            var gearbox = rhs.Gearbox;

            foreach (SoundConfigKeys key in Enum.GetValues(typeof(SoundConfigKeys)))
            {
                object value = null;
                switch (key)
                {
                    case SoundConfigKeys.Misc_Forward_Minimum:
                        value = rhs.ForwardSpeedMinimum;
                        break;
                    case SoundConfigKeys.Misc_Forward_Maximum:
                        value = rhs.ForwardSpeedMaximum;
                        break;
                    case SoundConfigKeys.Misc_Backward_Minimum:
                        value = rhs.BackwardSpeedMinimum;
                        break;
                    case SoundConfigKeys.Misc_Backward_Maximum:
                        value = rhs.BackwardSpeedMaximum;
                        break;
                    case SoundConfigKeys.Brake_Mode:
                        value = (byte)rhs.BrakeMode;
                        break;
                    case SoundConfigKeys.Brake_Delay:
                        value = rhs.BrakeDelay;
                        break;
                    case SoundConfigKeys.Brake_OutForwardThreshold:
                        value = rhs.BrakeOutForwardThreshold;
                        break;
                    case SoundConfigKeys.Brake_OutBackwardThreshold:
                        value = rhs.BrakeOutBackwardThreshold;
                        break;
                    case SoundConfigKeys.Brake_InCondition1Percent:
                        value = rhs.BrakeInCondition1Percent;
                        break;
                    case SoundConfigKeys.Brake_InCondition2Percent:
                        value = rhs.BrakeInCondition2Percent;
                        break;
                    case SoundConfigKeys.Misc_EngineAutoOffDelay:
                        value = rhs.EngineAutoOffDelay;
                        break;
                    case SoundConfigKeys.Turbo_Enabled:
                        value = rhs.TurboEnabled;
                        break;
                    case SoundConfigKeys.CustomAudio_TriggerMode:
                        value = (Byte)rhs.CustomAudioTriggerMode;
                        break;
                    case SoundConfigKeys.CustomAudio_TriggerThreshold:
                        value = rhs.CustomAudioTriggerThreshold;
                        break;
                    case SoundConfigKeys.CustomAudio_TriggerReversed:
                        value = rhs.CustomAudioTriggerReversed;
                        break;
                    case SoundConfigKeys.CustomAudio_LoopEnabled:
                        value = rhs.CustomAudioLoopEnabled;
                        break;
                    case SoundConfigKeys.CustomAudio_PlayFinish:
                        value = rhs.CustomAudioPlayFinish;
                        break;
                    case SoundConfigKeys.CustomAudio_PlayCount:
                        value = rhs.CustomAudioPlayCount;
                        break;
                    case SoundConfigKeys.ThrottleResponse_AccFactor:
                        value = rhs.ThrottleResponseAcceleration;
                        break;
                    case SoundConfigKeys.ThrottleResponse_DecFactor:
                        value = rhs.ThrottleResponseDeceleration;
                        break;
                    case SoundConfigKeys.Misc_EngineTorqueList:
                        // The array reference itself is handed to the config file, not a copy.
                        value = rhs.EngineTorqueList;
                        break;
                    case SoundConfigKeys.Overload_Enabled:
                        value = rhs.OverloadEnabled;
                        break;
                    case SoundConfigKeys.Overload_Supported:
                        value = rhs.OverloadSupported;
                        break;
                    case SoundConfigKeys.Overload_Delay:
                        value = rhs.OverloadDelay;
                        break;
                    case SoundConfigKeys.Forward_EngineSpeedList:
                        value = rhs.EngineSpeedList;
                        break;
                    case SoundConfigKeys.Brake_VolumePercentage:
                        value = rhs.BrakeVolume;
                        break;
                    case SoundConfigKeys.Turbo_VolumePercentage:
                        value = rhs.TurboVolume;
                        break;
                    case SoundConfigKeys.CustomAudio_Volume:
                        value = rhs.CustomVolume;
                        break;
                    case SoundConfigKeys.ThrottleResponse_SpeedFactor:
                        value = rhs.ThrottleResponseSpeedFactor;
                        break;
                    case SoundConfigKeys.Misc_ResponseSpeed:
                        value = rhs.ThrottleResponseSpeed;
                        break;
                    case SoundConfigKeys.Gearbox_Enabled:
                        value = gearbox.Enabled;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftNumber:
                        value = gearbox.ShiftNumber;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftUpSpeedPercent:
                        value = gearbox.ShiftUpSpeedPercent;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftFinishSpeedPercent:
                        value = gearbox.ShiftFinishSpeedPercent;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftUpDelay:
                        value = gearbox.ShiftUpDelay;
                        break;
                    case SoundConfigKeys.Gearbox_ShiftDownDelay:
                        value = gearbox.ShiftDownDelay;
                        break;
                    default:
                        // Keys without a case skip AddOrUpdate, so the file gets no entry for
                        // them.
                        continue;
                }
                configFile.AddOrUpdate(key, value);
            }

            rhs.Gearbox = gearbox;
        }

        #endregion
    }
}
