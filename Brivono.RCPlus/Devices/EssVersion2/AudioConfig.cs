/*
 * Holds one block of sound settings and converts it between three forms: a fixed-layout byte
 * block, another instance of this class, and a keyed SoundConfigFile. ToBytes and FromBytes use
 * the same offsets. For each group of fields they jump to a fixed distance from the block start,
 * and they pass the Gearbox block at 0xE8 to GearboxConfig. Both use one static BitFormatter for
 * multi-byte values. CalAccelerateArray turns the throttle response factor into the word ToBytes
 * stores at 0xE6, which FromBytes scales back into ThrottleResponseSpeed. ToBytes can change the
 * object itself, filling an empty torque list with defaults before writing it.
 */
using System;
using System.Collections.Generic;

using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion2
{
    public class AudioConfig : IAudioConfig
    {
        /// <summary>
        /// The four speed words are stored in this order at 0x00 to 0x07 of the byte block.
        /// </summary>
        public ushort ForwardSpeedMinimum;
        public ushort ForwardSpeedMaximum;
        public ushort BackwardSpeedMinimum;
        public ushort BackwardSpeedMaximum;
        public BrakeMode BrakeMode = BrakeMode.Brake;
        /// <summary>
        /// 500 here and 1000 for EngineAutoOffDelay are only starting values; FromBytes and
        /// CopyFrom replace them.
        /// </summary>
        public ushort BrakeDelay = 500;
        public ushort BrakeOutForwardThreshold;
        public ushort BrakeOutBackwardThreshold;
        /// <summary>
        /// The two BrakeIn percents are raw bytes at 0x14 and 0x15, with no range check when
        /// written or read.
        /// </summary>
        public byte BrakeInCondition1Percent;
        public byte BrakeInCondition2Percent;
        /// <summary>
        /// Stored as a signed 32-bit value filling 0x18 to 0x1B, right up to the turbo byte at
        /// 0x1C.
        /// </summary>
        public int EngineAutoOffDelay = 1000;
        public bool TurboEnabled;
        public TriggerMode CustomAudioTriggerMode { get; set; }
        /// <summary>
        /// Kept as a float but stored as a word of value × 3000, rounded; 1.33 becomes 3990 and
        /// reads back as 1.33.
        /// </summary>
        public float CustomAudioTriggerThreshold { get; set; }
        public bool CustomAudioTriggerReversed { get; set; }
        public bool CustomAudioLoopEnabled;
        public bool CustomAudioPlayFinish;
        public byte CustomAudioPlayCount;
        public ushort ThrottleResponseAcceleration;
        public ushort ThrottleResponseDeceleration;
        /// <summary>
        /// Both ranges are stored as four words at 0x2C to 0x33, each bound scaled by 3000 like the
        /// threshold.
        /// </summary>
        public RangeF CustomAudioTriggerRange1 { get; set; }
        public RangeF CustomAudioTriggerRange2 { get; set; }
        /// <summary>
        /// Up to 20 signed values at 0x84; entries after the 20th are never written, and FromBytes
        /// stops at the first value of 0 or less.
        /// </summary>
        public short[] EngineTorqueList;
        public bool OverloadEnabled;
        public bool OverloadSupported;
        public ushort OverloadDelay;
        /// <summary>
        /// After FromBytes this always holds 16 entries, read from 0xB0.
        /// </summary>
        public ushort[] EngineSpeedList;
        /// <summary>
        /// Null is stored as a flag byte of 0; ToBytes then writes 100 as the value byte, which
        /// FromBytes ignores.
        /// </summary>
        public byte? BrakeVolume { get; set; }
        public byte? TurboVolume { get; set; }
        public byte? CustomVolume { get; set; }
        /// <summary>
        /// Raw factor byte at 0xE5; 255 is turned into 100 by FromBytes and by
        /// CopyTo(IAudioConfig). When null, ToBytes writes 0 as the factor byte and uses 100 to
        /// compute the acceleration word.
        /// </summary>
        public byte? ThrottleResponseSpeedFactor { get; set; }
        /// <summary>
        /// Read by FromBytes but never written by ToBytes: it is the word at 0xE6 divided by 10000,
        /// so changing it alone does not change the bytes ToBytes produces.
        /// </summary>
        public float ThrottleResponseSpeed { get; set; }
        public GearboxConfig Gearbox { get; set; }
        /// <summary>
        /// One static instance serves every AudioConfig for all 16- and 32-bit reads and writes. It
        /// is also handed to GearboxConfig, so the gearbox block is formatted the same way.
        /// </summary>
        private static readonly BitFormatter formatter = new BitFormatter(false);
        /// <summary>
        /// These defaults are what ToBytes writes if nothing is loaded first: the two ranges become
        /// the words 3000, 3990, 4980 and 6000.
        /// </summary>
        public AudioConfig()
        {
            Gearbox = GearboxConfig.CreateNew();
            CustomAudioTriggerRange1 = new RangeF(1, 1.33f);
            CustomAudioTriggerRange2 = new RangeF(1.66f, 2);
        }
        /// <summary>
        /// Writes the block starting at offset and returns the index just past the last byte
        /// written, which equals the block length only when offset is 0. Bytes the layout skips,
        /// such as 0x08 to 0x0B, 0x0D and 0x34 to 0x83, are not written and keep whatever the
        /// buffer held.
        /// </summary>
        public int ToBytes(byte[] buffer, int offset)
        {
            // position stays at the block start. Each group below resets offset from it, so a
            // group's place never depends on how many bytes the previous Format calls reported.
            int position = offset;
            offset = position + 0x0000;
            offset += formatter.FormatUInt16(buffer, offset, ForwardSpeedMinimum);
            offset += formatter.FormatUInt16(buffer, offset, ForwardSpeedMaximum);
            offset += formatter.FormatUInt16(buffer, offset, BackwardSpeedMinimum);
            offset += formatter.FormatUInt16(buffer, offset, BackwardSpeedMaximum);
            offset = position + 0x000c;
            buffer[offset] = (byte)BrakeMode;
            offset += 1;
            // This second step skips 0x0D, which neither ToBytes nor FromBytes touches, so
            // BrakeDelay starts at 0x0E.
            offset += 1;
            offset += formatter.FormatUInt16(buffer, offset, BrakeDelay);
            offset += formatter.FormatUInt16(buffer, offset, BrakeOutForwardThreshold);
            offset += formatter.FormatUInt16(buffer, offset, BrakeOutBackwardThreshold);
            offset = position + 0x0014;
            buffer[offset] = BrakeInCondition1Percent;
            offset += 1;
            buffer[offset] = BrakeInCondition2Percent;
            offset += 1;
            offset = position + 0x0018;
            offset += formatter.FormatInt32(buffer, offset, EngineAutoOffDelay);
            offset += 0x0004;
            offset = position + 0x001c;
            buffer[offset] = (byte)(TurboEnabled ? 1 : 0);
            offset += 0x0001;
            offset = position + 0x0020;
            buffer[offset] = (byte)CustomAudioTriggerMode;
            offset += 1;
            // Scaled by 3000 and rounded to a word at 0x21 to 0x22, so the reversed flag lands at
            // 0x23; for example 0.5 is stored as 1500.
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round((double)CustomAudioTriggerThreshold * 3000));
            buffer[offset] = (byte)(CustomAudioTriggerReversed ? 1 : 0);
            offset += 1;
            offset = position + 0x0024;
            buffer[offset] = (byte)(CustomAudioLoopEnabled ? 1 : 0);
            offset += 1;
            buffer[offset] = (byte)(CustomAudioPlayFinish ? 1 : 0);
            offset += 1;
            // The play count is a raw byte at 0x26.
            buffer[offset] = CustomAudioPlayCount;
            offset += 1;
            offset = position + 0x0028;
            offset += formatter.FormatUInt16(buffer, offset, ThrottleResponseAcceleration);
            offset += formatter.FormatUInt16(buffer, offset, ThrottleResponseDeceleration);
            offset = position + 0x002c;
            // Each bound is scaled by 3000 and rounded, the same as the threshold; the default
            // 1.66 becomes 4980.
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round((double)CustomAudioTriggerRange1.Minimum * 3000));
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round((double)CustomAudioTriggerRange1.Maximum * 3000));
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round((double)CustomAudioTriggerRange2.Minimum * 3000));
            offset += formatter.FormatUInt16(buffer, offset, (ushort)Math.Round((double)CustomAudioTriggerRange2.Maximum * 3000));
            offset = position + 0x0084;
            // A null or empty list is replaced on the object itself by 20 entries of 50, so the
            // caller sees the filled list after ToBytes. This case arises after FromBytes whenever
            // the first stored value is 0 or less, since that read yields an empty list.
            if (EngineTorqueList == null || EngineTorqueList.Length < 1)
            {
                EngineTorqueList = new short[20];
                for (var i = 0; i < EngineTorqueList.Length; i++)
                {
                    EngineTorqueList[i] = 50;
                }
            }
            // Exactly 20 slots, 40 bytes from 0x84 to 0xAB, are always written. A shorter list is
            // padded with 0, which FromBytes treats as the end of the list. For a list of 3, slots
            // 3 to 19 hold 0.
            for (var i = 0; i < 20; i++)
            {
                short temp;
                if (EngineTorqueList.Length > i)
                {
                    temp = EngineTorqueList[i];
                }
                else
                {
                    temp = 0;
                }
                offset += formatter.FormatInt16(buffer, offset, temp);
            }
            offset = position + 0x00ac;
            // Overload enabled and supported are one byte each at 0xAC and 0xAD, followed by the
            // delay word at 0xAE.
            buffer[offset] = OverloadEnabled ? (byte)1 : (byte)0;
            offset += 1;
            buffer[offset] = OverloadSupported ? (byte)1 : (byte)0;
            offset += 1;
            offset += formatter.FormatUInt16(buffer, offset, OverloadDelay);
            offset = position + 0x00b0;
            // The whole EngineSpeedList is written with no length cap, starting at 0xB0. FromBytes
            // always reads exactly 16 values (32 bytes), so a list of 16 fills 0xB0 to 0xCF. A null
            // list (a config never read) writes nothing, so the buffer keeps its bytes.
            for (var i = 0; EngineSpeedList != null && i < EngineSpeedList.Length; i++)
            {
                offset += formatter.FormatUInt16(buffer, offset, EngineSpeedList[i]);
            }
            offset = position + 0x00d8;
            // Each optional volume takes a flag byte (1 when set) and a value byte. When the
            // volume is null the value byte is still written, as 100.
            buffer[offset++] = (byte)(BrakeVolume == null ? 0 : 1);
            buffer[offset++] = BrakeVolume ?? 100;
            offset = position + 0x00dc;
            buffer[offset++] = (byte)(TurboVolume == null ? 0 : 1);
            buffer[offset++] = TurboVolume ?? 100;
            offset = position + 0x00e0;
            buffer[offset++] = (byte)(CustomVolume == null ? 0 : 1);
            buffer[offset++] = CustomVolume ?? 100;
            offset = position + 0x00e4;
            // The factor byte at 0xE5 is 0 when null, but the acceleration word at 0xE6 is still
            // computed, from 100 in that case, which gives 10000.
            buffer[offset++] = (byte)(ThrottleResponseSpeedFactor == null ? 0 : 1);
            buffer[offset++] = ThrottleResponseSpeedFactor ?? 0;
            // For example, a factor of 150 stores 31622 here, which FromBytes reads back as a
            // ThrottleResponseSpeed of about 3.16.
            ushort acc = CalAccelerateArray(ThrottleResponseSpeedFactor ?? 100);
            offset += formatter.FormatUInt16(buffer, offset, acc);
            offset = position + 0x00e8;
            // GearboxConfig advances offset through the ref argument, so the value returned below
            // covers the gearbox block too.
            Gearbox.ToBytes(formatter, buffer, ref offset);
            return offset;
        }

        /// <summary>
        /// Maps a throttle response factor to the acceleration word, where 100 is the neutral point
        /// giving 10000. Above 100 the result grows as a power of ten: 150 gives 10^0.5 × 10000,
        /// which is 31622, and from about 182 on it stays at ushort.MaxValue. Below 100 it follows
        /// a reciprocal log curve: 60 gives 1 / -log10(0.4) / 10, about 0.2513, which becomes
        /// 2513; it falls to 0 at 20, and a factor of 20 or less gives 0. The final cast truncates
        /// the fraction.
        /// </summary>
        public static ushort CalAccelerateArray(ushort factor)
        {
            // At exactly 100 the else branch would also give 10^0 × 10000 = 10000, so the two
            // curves meet here. From below, 99 gives 0.79 → 1 / 0.1024 / 10 ≈ 0.9768, which
            // becomes 9768.
            if (factor == 100)
            {
                return 10000;
            }
            double val;
            if (factor < 100)
            {
                // factor is promoted to int, so factor - 20 can go negative before Math.Max lifts
                // it to 0. Log10 of 0 is negative infinity; negating it and taking the reciprocal
                // gives 0, which is how every factor up to 20 ends at 0.
                val = Math.Max(factor - 20, 0);
                val /= 100;
                val = Math.Log10(val);
                val = -val;
                val = 1 / val;
                val /= 10;
            }
            else
            {
                // Dividing by 100f keeps the fraction; 125 gives 0.25, and 10^0.25 × 10000 is
                // about 17782.
                val = (factor - 100) / 100f;
                val = Math.Pow(10, val);
            }
            val *= 10000;
            return (ushort)Math.Min(val, ushort.MaxValue);
        }

        /// <summary>
        /// Reads the block that ToBytes lays out, from the same offsets, and replaces every field,
        /// including Gearbox. The buffer must hold the whole block from offset through the gearbox
        /// data. Unlike ToBytes, nothing is returned, so the block's end is not reported to the
        /// caller.
        /// </summary>
        public void FromBytes(byte[] buffer, int offset)
        {
            int position = offset;
            offset = position + 0x0000;
            ForwardSpeedMinimum = formatter.GetUInt16(buffer, offset);
            offset += 2;
            ForwardSpeedMaximum = formatter.GetUInt16(buffer, offset);
            offset += 2;
            BackwardSpeedMinimum = formatter.GetUInt16(buffer, offset);
            offset += 2;
            BackwardSpeedMaximum = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset = position + 0x000c;
            // Any byte is accepted and cast, so a value that names no BrakeMode member is kept as
            // is; the same holds for CustomAudioTriggerMode below.
            BrakeMode = (BrakeMode)buffer[offset];
            offset += 1;
            offset += 1;
            BrakeDelay = formatter.GetUInt16(buffer, offset);
            offset += 2;
            BrakeOutForwardThreshold = formatter.GetUInt16(buffer, offset);
            offset += 2;
            BrakeOutBackwardThreshold = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset = position + 0x0014;
            BrakeInCondition1Percent = buffer[offset];
            offset += 1;
            BrakeInCondition2Percent = buffer[offset];
            offset += 1;
            offset = position + 0x0018;
            EngineAutoOffDelay = formatter.GetInt32(buffer, offset);
            offset += 0x0004;
            offset = position + 0x001c;
            TurboEnabled = buffer[offset] != 0;
            offset += 0x0001;
            offset = position + 0x0020;
            CustomAudioTriggerMode = (TriggerMode)buffer[offset];
            offset += 1;
            // This reverses the ×3000 scaling in ToBytes, so 3990 reads as 1.33. Unlike the range
            // words below, 65535 gets no replacement here and reads as 21.845.
            CustomAudioTriggerThreshold = (float)(formatter.GetUInt16(buffer, offset) / 3000.0);
            offset += 0x02;
            CustomAudioTriggerReversed = buffer[offset] != 0;
            offset += 1;
            offset = position + 0x0024;
            CustomAudioLoopEnabled = buffer[offset] != 0;
            offset += 1;
            CustomAudioPlayFinish = buffer[offset] != 0;
            offset += 1;
            CustomAudioPlayCount = buffer[offset];
            offset += 1;
            offset = position + 0x0028;
            ThrottleResponseAcceleration = formatter.GetUInt16(buffer, offset);
            offset += 2;
            ThrottleResponseDeceleration = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset = position + 0x002c;
            float minimum, maximum;
            var temp = formatter.GetUInt16(buffer, offset);
            // A word of 65535 in any of the four range slots is replaced by a fixed default. When
            // all four are 65535, the ranges become 1.0 to about 1.333 and about 1.667 to 2.0.
            if (temp == 65535)
            {
                temp = 3000;
            }
            minimum = (float)(temp / 3000.0);
            offset += 2;
            temp = formatter.GetUInt16(buffer, offset);
            if (temp == 65535)
            {
                temp = 4000;
            }
            maximum = (float)(temp / 3000.0);
            offset += 2;
            CustomAudioTriggerRange1 = new RangeF(minimum, maximum);
            temp = formatter.GetUInt16(buffer, offset);
            if (temp == 65535)
            {
                temp = 5000;
            }
            minimum = (float)(temp / 3000.0);
            offset += 2;
            temp = formatter.GetUInt16(buffer, offset);
            if (temp == 65535)
            {
                temp = 6000;
            }
            maximum = (float)(temp / 3000.0);
            offset += 2;
            CustomAudioTriggerRange2 = new RangeF(minimum, maximum);
            offset = position + 0x0084;
            // Values are taken in order until one is 0 or less or 20 have been read, so the result
            // holds 0 to 20 entries and never includes the zero padding ToBytes writes. A stored
            // value of 0 or less ends the list even if later slots hold positive values.
            var engineTorqueList = new List<short>();
            for (var i = 0; i < 20; i++)
            {
                var tempValue = formatter.GetInt16(buffer, offset);
                if (tempValue <= 0)
                {
                    break;
                }
                engineTorqueList.Add(tempValue);
                offset += 2;
            }
            EngineTorqueList = engineTorqueList.ToArray();
            offset = position + 0x00ac;
            OverloadEnabled = buffer[offset] != 0;
            offset++;
            OverloadSupported = buffer[offset] != 0;
            offset++;
            OverloadDelay = formatter.GetUInt16(buffer, offset);
            offset += 2;
            offset = position + 0x00b0;
            var engineSpeedList = new ushort[16];
            for (var i = 0; i < engineSpeedList.Length; i++)
            {
                engineSpeedList[i] = formatter.GetUInt16(buffer, offset);
                offset += 2;
            }
            EngineSpeedList = engineSpeedList;
            offset = position + 0x00d8;
            // The value byte counts only when the flag is exactly 1; any other flag byte gives
            // null and the value byte is ignored.
            BrakeVolume = buffer[offset++] == 1 ? (byte?)buffer[offset++] : null;
            offset = position + 0x00dc;
            TurboVolume = buffer[offset++] == 1 ? (byte?)buffer[offset++] : null;
            offset = position + 0x00e0;
            CustomVolume = buffer[offset++] == 1 ? (byte?)buffer[offset++] : null;
            offset = position + 0x00e4;
            ThrottleResponseSpeedFactor = buffer[offset++] == 1 ? (byte?)buffer[offset++] : null;
            // 255 is turned into 100, the neutral factor, matching what CopyTo(IAudioConfig) does
            // for the same value.
            if (ThrottleResponseSpeedFactor == 255) ThrottleResponseSpeedFactor = 100;
            // The word ToBytes writes at 0xE6, whether or not the factor flag was set.
            offset = position + 0x00e6;
            // A word of 10000, which ToBytes writes for a factor of 100 or for no factor, reads as
            // 1.0.
            ThrottleResponseSpeed = (formatter.GetUInt16(buffer, offset) / 10000f);
            offset += 2;
            offset = position + 0x00e8;
            // A new GearboxConfig from the buffer replaces the one made by the constructor.
            Gearbox = GearboxConfig.FromBytes(formatter, buffer, ref offset);
        }

        /// <summary>
        /// Copies every field into the target only when the target is an AudioConfig; any other
        /// IAudioConfig is left unchanged and no error is raised.
        /// </summary>
        public void CopyTo(IAudioConfig config)
        {
            if (!(config is AudioConfig audio))
            {
                return;
            }
            audio.ForwardSpeedMinimum = ForwardSpeedMinimum;
            audio.ForwardSpeedMaximum = ForwardSpeedMaximum;
            audio.BackwardSpeedMinimum = BackwardSpeedMinimum;
            audio.BackwardSpeedMaximum = BackwardSpeedMaximum;
            audio.BrakeMode = BrakeMode;
            audio.BrakeDelay = BrakeDelay;
            audio.BrakeOutForwardThreshold = BrakeOutForwardThreshold;
            audio.BrakeOutBackwardThreshold = BrakeOutBackwardThreshold;
            audio.BrakeInCondition1Percent = BrakeInCondition1Percent;
            audio.BrakeInCondition2Percent = BrakeInCondition2Percent;
            audio.EngineAutoOffDelay = EngineAutoOffDelay;
            audio.TurboEnabled = TurboEnabled;
            audio.CustomAudioTriggerMode = CustomAudioTriggerMode;
            audio.CustomAudioTriggerThreshold = CustomAudioTriggerThreshold;
            audio.CustomAudioTriggerReversed = CustomAudioTriggerReversed;
            audio.CustomAudioLoopEnabled = CustomAudioLoopEnabled;
            audio.CustomAudioPlayFinish = CustomAudioPlayFinish;
            audio.CustomAudioPlayCount = CustomAudioPlayCount;
            audio.ThrottleResponseAcceleration = ThrottleResponseAcceleration;
            audio.ThrottleResponseDeceleration = ThrottleResponseDeceleration;
            // The RangeF values are assigned as they are, while the two arrays below get fresh
            // copies.
            audio.CustomAudioTriggerRange1 = CustomAudioTriggerRange1;
            audio.CustomAudioTriggerRange2 = CustomAudioTriggerRange2;
            // Each array is first set to null, so a null source leaves a null target rather than
            // the target's old list. A non-null source gets a new array of the same length, so
            // later changes to one object's list do not show in the other.
            audio.EngineTorqueList = null;
            if (EngineTorqueList != null)
            {
                audio.EngineTorqueList = new short[EngineTorqueList.Length];
                Array.Copy(EngineTorqueList, audio.EngineTorqueList, EngineTorqueList.Length);
            }
            audio.OverloadEnabled = OverloadEnabled;
            audio.OverloadSupported = OverloadSupported;
            audio.OverloadDelay = OverloadDelay;
            audio.EngineSpeedList = null;
            if (EngineSpeedList != null)
            {
                audio.EngineSpeedList = new ushort[EngineSpeedList.Length];
                Array.Copy(EngineSpeedList, audio.EngineSpeedList, EngineSpeedList.Length);
            }
            audio.BrakeVolume = BrakeVolume;
            audio.TurboVolume = TurboVolume;
            audio.CustomVolume = CustomVolume;
            audio.ThrottleResponseSpeedFactor = ThrottleResponseSpeedFactor;
            // 255 becomes 100 here, as in FromBytes.
            if (audio.ThrottleResponseSpeedFactor == 255)
            {
                audio.ThrottleResponseSpeedFactor = 100;
            }
            audio.ThrottleResponseSpeed = ThrottleResponseSpeed;
            // Gearbox is assigned directly, with no copy made here, unlike the arrays.
            audio.Gearbox = Gearbox;
        }

        /// <summary>
        /// Applies each file entry to this object by its key. Entries whose key has no case are
        /// ignored, and fields with no entry keep their values. Each value is unboxed, so it must
        /// be boxed as exactly the type it is cast to, such as a byte for BrakeMode. A boxed int
        /// given for a ushort field throws InvalidCastException.
        /// </summary>
        public void CopyFrom(SoundConfigFile configFile)
        {
            var audio = this;
            // Gearbox is read into a local, changed in the loop and stored back afterwards, so the
            // changes hold whether GearboxConfig is a class or a struct.
            var gearbox = audio.Gearbox;
            foreach (var item in configFile.Items.Values)
            {
                switch (item.Key)
                {
                    case SoundConfigKeys.ForwardSpeedMinimum:
                        audio.ForwardSpeedMinimum = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.ForwardSpeedMaximum:
                        audio.ForwardSpeedMaximum = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.BackwardSpeedMinimum:
                        audio.BackwardSpeedMinimum = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.BackwardSpeedMaximum:
                        audio.BackwardSpeedMaximum = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.BrakeMode:
                        audio.BrakeMode = (BrakeMode)(byte)item.Value;
                        break;
                    case SoundConfigKeys.BrakeDelay:
                        audio.BrakeDelay = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.BrakeOutForwardThreshold:
                        audio.BrakeOutForwardThreshold = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.BrakeOutBackwardThreshold:
                        audio.BrakeOutBackwardThreshold = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.BrakeInCondition1Percent:
                        audio.BrakeInCondition1Percent = (byte)item.Value;
                        break;
                    case SoundConfigKeys.BrakeInCondition2Percent:
                        audio.BrakeInCondition2Percent = (byte)item.Value;
                        break;
                    case SoundConfigKeys.EngineAutoOffDelay:
                        audio.EngineAutoOffDelay = (int)item.Value;
                        break;
                    case SoundConfigKeys.TurboEnable:
                        audio.TurboEnabled = (bool)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudioTriggerMode:
                        audio.CustomAudioTriggerMode = (TriggerMode)(byte)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudioTriggerThreshold:
                        audio.CustomAudioTriggerThreshold = (float)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudioTriggerReversed:
                        audio.CustomAudioTriggerReversed = (bool)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudioLoopEnabled:
                        audio.CustomAudioLoopEnabled = (bool)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudioPlayFinish:
                        audio.CustomAudioPlayFinish = (bool)item.Value;
                        break;
                    case SoundConfigKeys.CustomAudioPlayCount:
                        audio.CustomAudioPlayCount = (byte)item.Value;
                        break;
                    case SoundConfigKeys.ThrottleResponseAcceleration:
                        audio.ThrottleResponseAcceleration = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.ThrottleResponseDeceleration:
                        audio.ThrottleResponseDeceleration = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.EngineTorqueList:
                        // Arrays are taken by reference, not copied, so this object and the file
                        // item hold the same array.
                        audio.EngineTorqueList = (short[])item.Value;
                        break;
                    case SoundConfigKeys.OverloadEnabled:
                        audio.OverloadEnabled = (bool)item.Value;
                        break;
                    case SoundConfigKeys.OverloadSupported:
                        audio.OverloadSupported = (bool)item.Value;
                        break;
                    case SoundConfigKeys.OverloadDelay:
                        audio.OverloadDelay = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.EngineSpeedList:
                        audio.EngineSpeedList = (ushort[])item.Value;
                        break;
                    case SoundConfigKeys.BrakeVolume:
                        // A null value clears the volume, which ToBytes then writes with a flag of
                        // 0.
                        audio.BrakeVolume = (byte?)item.Value;
                        break;
                    case SoundConfigKeys.TurboVolume:
                        audio.TurboVolume = (byte?)item.Value;
                        break;
                    case SoundConfigKeys.CustomVolume:
                        audio.CustomVolume = (byte?)item.Value;
                        break;
                    case SoundConfigKeys.ThrottleResponseSpeedFactor:
                        // Unlike CopyTo(IAudioConfig) and FromBytes, this path keeps 255 as it is.
                        audio.ThrottleResponseSpeedFactor = (byte?)item.Value;
                        break;
                    case SoundConfigKeys.ThrottleResponseSpeed:
                        audio.ThrottleResponseSpeed = (float)item.Value;
                        break;
                    case SoundConfigKeys.GearboxEnabled:
                        gearbox.Enabled = (bool)item.Value;
                        break;
                    case SoundConfigKeys.GearboxShiftNumber:
                        gearbox.ShiftNumber = (byte)item.Value;
                        break;
                    case SoundConfigKeys.GearboxShiftUpSpeedPercent:
                        gearbox.ShiftUpSpeedPercent = (byte)item.Value;
                        break;
                    case SoundConfigKeys.GearboxShiftFinishSpeedPercent:
                        gearbox.ShiftFinishSpeedPercent = (byte)item.Value;
                        break;
                    case SoundConfigKeys.GearboxShiftUpDelay:
                        gearbox.ShiftUpDelay = (ushort)item.Value;
                        break;
                    case SoundConfigKeys.GearboxShiftDownDelay:
                        gearbox.ShiftDownDelay = (ushort)item.Value;
                        break;
                    default:
                        break;
                }
            }
            audio.Gearbox = gearbox;
        }
        /// <summary>
        /// Writes one entry through configFile.AddOrUpdate for each SoundConfigKeys member that has
        /// a case below. Every field of this class is boxed in the type CopyFrom unboxes it as.
        /// Members with no case reach the continue in default, so AddOrUpdate is never called for
        /// them.
        /// </summary>
        public void CopyTo(SoundConfigFile configFile)
        {
            var audio = this;
            var gearbox = audio.Gearbox;
            var configKeys = Enum.GetValues(typeof(SoundConfigKeys));
            foreach (SoundConfigKeys key in configKeys)
            {
                object value = null;
                switch (key)
                {
                    case SoundConfigKeys.ForwardSpeedMinimum:
                        value = audio.ForwardSpeedMinimum;
                        break;
                    case SoundConfigKeys.ForwardSpeedMaximum:
                        value = audio.ForwardSpeedMaximum;
                        break;
                    case SoundConfigKeys.BackwardSpeedMinimum:
                        value = audio.BackwardSpeedMinimum;
                        break;
                    case SoundConfigKeys.BackwardSpeedMaximum:
                        value = audio.BackwardSpeedMaximum;
                        break;
                    case SoundConfigKeys.BrakeMode:
                        // The enums are boxed as byte, the type CopyFrom expects for them.
                        value = (byte)audio.BrakeMode;
                        break;
                    case SoundConfigKeys.BrakeDelay:
                        value = audio.BrakeDelay;
                        break;
                    case SoundConfigKeys.BrakeOutForwardThreshold:
                        value = audio.BrakeOutForwardThreshold;
                        break;
                    case SoundConfigKeys.BrakeOutBackwardThreshold:
                        value = audio.BrakeOutBackwardThreshold;
                        break;
                    case SoundConfigKeys.BrakeInCondition1Percent:
                        value = audio.BrakeInCondition1Percent;
                        break;
                    case SoundConfigKeys.BrakeInCondition2Percent:
                        value = audio.BrakeInCondition2Percent;
                        break;
                    case SoundConfigKeys.EngineAutoOffDelay:
                        value = audio.EngineAutoOffDelay;
                        break;
                    case SoundConfigKeys.TurboEnable:
                        value = audio.TurboEnabled;
                        break;
                    case SoundConfigKeys.CustomAudioTriggerMode:
                        value = (byte)audio.CustomAudioTriggerMode;
                        break;
                    case SoundConfigKeys.CustomAudioTriggerThreshold:
                        value = audio.CustomAudioTriggerThreshold;
                        break;
                    case SoundConfigKeys.CustomAudioTriggerReversed:
                        value = audio.CustomAudioTriggerReversed;
                        break;
                    case SoundConfigKeys.CustomAudioLoopEnabled:
                        value = audio.CustomAudioLoopEnabled;
                        break;
                    case SoundConfigKeys.CustomAudioPlayFinish:
                        value = audio.CustomAudioPlayFinish;
                        break;
                    case SoundConfigKeys.CustomAudioPlayCount:
                        value = audio.CustomAudioPlayCount;
                        break;
                    case SoundConfigKeys.ThrottleResponseAcceleration:
                        value = audio.ThrottleResponseAcceleration;
                        break;
                    case SoundConfigKeys.ThrottleResponseDeceleration:
                        value = audio.ThrottleResponseDeceleration;
                        break;
                    case SoundConfigKeys.EngineTorqueList:
                        // Arrays are passed by reference. A null array or a null volume is passed
                        // on as a null value.
                        value = audio.EngineTorqueList;
                        break;
                    case SoundConfigKeys.OverloadEnabled:
                        value = audio.OverloadEnabled;
                        break;
                    case SoundConfigKeys.OverloadSupported:
                        value = audio.OverloadSupported;
                        break;
                    case SoundConfigKeys.OverloadDelay:
                        value = audio.OverloadDelay;
                        break;
                    case SoundConfigKeys.EngineSpeedList:
                        value = audio.EngineSpeedList;
                        break;
                    case SoundConfigKeys.BrakeVolume:
                        value = audio.BrakeVolume;
                        break;
                    case SoundConfigKeys.TurboVolume:
                        value = audio.TurboVolume;
                        break;
                    case SoundConfigKeys.CustomVolume:
                        value = audio.CustomVolume;
                        break;
                    case SoundConfigKeys.ThrottleResponseSpeedFactor:
                        value = audio.ThrottleResponseSpeedFactor;
                        break;
                    case SoundConfigKeys.ThrottleResponseSpeed:
                        value = audio.ThrottleResponseSpeed;
                        break;
                    case SoundConfigKeys.GearboxEnabled:
                        value = gearbox.Enabled;
                        break;
                    case SoundConfigKeys.GearboxShiftNumber:
                        value = gearbox.ShiftNumber;
                        break;
                    case SoundConfigKeys.GearboxShiftUpSpeedPercent:
                        value = gearbox.ShiftUpSpeedPercent;
                        break;
                    case SoundConfigKeys.GearboxShiftFinishSpeedPercent:
                        value = gearbox.ShiftFinishSpeedPercent;
                        break;
                    case SoundConfigKeys.GearboxShiftUpDelay:
                        value = gearbox.ShiftUpDelay;
                        break;
                    case SoundConfigKeys.GearboxShiftDownDelay:
                        value = gearbox.ShiftDownDelay;
                        break;
                    default:
                        continue;
                }
                configFile.AddOrUpdate(key, value);
            }
            audio.Gearbox = gearbox;
        }
    }
}
