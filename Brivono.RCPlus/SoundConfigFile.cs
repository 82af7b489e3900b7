/*
 * Holds a set of audio settings keyed by SoundConfigKeys and fills it either from the compact byte
 * format or from name-to-text pairs. Both readers decode each value into the boxed type its key
 * expects and pass it to AddOrUpdate, which replaces any earlier value, so the last occurrence of
 * a key wins. Because each generation-3 name has the same value as a generation-2 name, the two
 * names always share one entry. Input is read in order and nothing is rolled back, so settings
 * added before a parse error stay in Items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brivono.RCPlus.Devices;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Audio settings of a sound resource or a factory image. The generation-3 names are aliases
    /// of the generation-2 names (same setting, same value).
    /// </summary>
    public enum SoundConfigKeys : byte
    {
        /// <summary>
        /// The implicit values 0 to 35 are the key bytes of the byte format, so inserting or
        /// reordering members changes how stored settings decode.
        /// </summary>
        ForwardSpeedMinimum,
        ForwardSpeedMaximum,
        BackwardSpeedMinimum,
        BackwardSpeedMaximum,
        BrakeMode,
        BrakeDelay,
        BrakeOutForwardThreshold,
        BrakeOutBackwardThreshold,
        BrakeInCondition1Percent,
        BrakeInCondition2Percent,
        EngineAutoOffDelay,
        TurboEnable,
        CustomAudioTriggerMode,
        CustomAudioTriggerThreshold,
        CustomAudioTriggerReversed,
        CustomAudioLoopEnabled,
        CustomAudioPlayFinish,
        CustomAudioPlayCount,
        ThrottleResponseAcceleration,
        ThrottleResponseDeceleration,
        EngineTorqueList,
        OverloadEnabled,
        OverloadSupported,
        OverloadDelay,
        EngineSpeedList,
        BrakeVolume,
        TurboVolume,
        CustomVolume,
        ThrottleResponseSpeedFactor,
        ThrottleResponseSpeed,
        GearboxEnabled,
        GearboxShiftNumber,
        GearboxShiftUpSpeedPercent,
        GearboxShiftFinishSpeedPercent,
        GearboxShiftUpDelay,
        GearboxShiftDownDelay,

        /// <summary>
        /// Because values are duplicated, Enum.Parse accepts either name, but ToString of such a
        /// value may print either one.
        /// </summary>
        Misc_Forward_Minimum = ForwardSpeedMinimum,
        Misc_Forward_Maximum = ForwardSpeedMaximum,
        Misc_Backward_Minimum = BackwardSpeedMinimum,
        Misc_Backward_Maximum = BackwardSpeedMaximum,
        Brake_Mode = BrakeMode,
        Brake_Delay = BrakeDelay,
        Brake_OutForwardThreshold = BrakeOutForwardThreshold,
        Brake_OutBackwardThreshold = BrakeOutBackwardThreshold,
        Brake_InCondition1Percent = BrakeInCondition1Percent,
        Brake_InCondition2Percent = BrakeInCondition2Percent,
        Misc_EngineAutoOffDelay = EngineAutoOffDelay,
        Turbo_Enabled = TurboEnable,
        CustomAudio_TriggerMode = CustomAudioTriggerMode,
        CustomAudio_TriggerThreshold = CustomAudioTriggerThreshold,
        CustomAudio_TriggerReversed = CustomAudioTriggerReversed,
        CustomAudio_LoopEnabled = CustomAudioLoopEnabled,
        CustomAudio_PlayFinish = CustomAudioPlayFinish,
        CustomAudio_PlayCount = CustomAudioPlayCount,
        ThrottleResponse_AccFactor = ThrottleResponseAcceleration,
        ThrottleResponse_DecFactor = ThrottleResponseDeceleration,
        Misc_EngineTorqueList = EngineTorqueList,
        Overload_Enabled = OverloadEnabled,
        Overload_Supported = OverloadSupported,
        Overload_Delay = OverloadDelay,
        Forward_EngineSpeedList = EngineSpeedList,
        Brake_VolumePercentage = BrakeVolume,
        Turbo_VolumePercentage = TurboVolume,
        CustomAudio_Volume = CustomVolume,
        ThrottleResponse_SpeedFactor = ThrottleResponseSpeedFactor,
        Misc_ResponseSpeed = ThrottleResponseSpeed,
        Gearbox_Enabled = GearboxEnabled,
        Gearbox_ShiftNumber = GearboxShiftNumber,
        Gearbox_ShiftUpSpeedPercent = GearboxShiftUpSpeedPercent,
        Gearbox_ShiftFinishSpeedPercent = GearboxShiftFinishSpeedPercent,
        Gearbox_ShiftUpDelay = GearboxShiftUpDelay,
        Gearbox_ShiftDownDelay = GearboxShiftDownDelay,
    }

    /// <summary>
    /// A set of audio settings (the "settings" attachment of a sound resource, or a vehicle's
    /// "Configuration" in a factory image), merged into a vehicle's audio config by CopyFrom.
    /// Each value is boxed as the config classes unbox it: ushort (speeds, delays, thresholds,
    /// throttle response), byte (percents, play count, BrakeMode, TriggerMode, shift number),
    /// int (EngineAutoOffDelay), bool (flags), float (trigger threshold, response speed),
    /// byte or null (volumes, speed factor), short[] (EngineTorqueList), ushort[]
    /// (EngineSpeedList).
    /// <para>Byte format (little-endian): u16 entry count, then per entry u8 key
    /// (SoundConfigKeys value), u8 type, value. Types: 0 null (no value bytes), 1 bool (u8 0/1),
    /// 2 byte (u8), 3 ushort (u16), 4 int (i32), 5 float (IEEE f32), 6 short[] (u8 n, n × i16),
    /// 7 ushort[] (u8 n, n × u16).</para>
    /// </summary>
    public class SoundConfigFile
    {
        /// <summary>
        /// Type tags of the byte format; each fixes how many value bytes follow.
        /// </summary>
        private const byte TypeNull = 0, TypeBool = 1, TypeByte = 2, TypeUInt16 = 3, TypeInt32 = 4,
            TypeSingle = 5, TypeInt16Array = 6, TypeUInt16Array = 7;

        /// <summary>
        /// Keyed by numeric value, so an alias and its generation-2 name map to one entry.
        /// </summary>
        private readonly Dictionary<SoundConfigKeys, SoundConfigItem> items = new Dictionary<SoundConfigKeys, SoundConfigItem>();

        /// <summary>
        /// Exposes the live dictionary, so callers can add or remove entries directly without going
        /// through AddOrUpdate.
        /// </summary>
        public IDictionary<SoundConfigKeys, SoundConfigItem> Items
        {
            get { return this.items; }
        }

        public void AddOrUpdate(SoundConfigKeys key, object value)
        {
            this.items[key] = new SoundConfigItem(key, value);
        }

        /// <summary>
        /// Adds the entries of the byte format above (count bytes from offset).
        /// </summary>
        public void FromBytes(byte[] buffer, int offset, int count)
        {
            // end bounds the region being read; the loop stops after the stated number of entries,
            // so trailing bytes before end are ignored.
            int end = offset + count;
            // Example: 01 00 03 03 E8 03 is one entry with key 3 (BackwardSpeedMaximum), type 3
            // and value 1000. BitConverter reads in the machine's byte order, which matches the
            // little-endian format on little-endian hosts.
            int entries = BitConverter.ToUInt16(buffer, offset);
            offset += 2;
            for (int i = 0; i < entries; i++)
            {
                // The key byte is cast without checking that it is defined, so an unknown byte is
                // stored under an undefined enum value.
                var key = (SoundConfigKeys)buffer[offset++];
                byte type = buffer[offset++];
                object value;
                switch (type)
                {
                    case TypeNull:
                        value = null;
                        break;
                    case TypeBool:
                        value = buffer[offset] != 0;
                        offset += 1;
                        break;
                    case TypeByte:
                        value = buffer[offset];
                        offset += 1;
                        break;
                    case TypeUInt16:
                        value = BitConverter.ToUInt16(buffer, offset);
                        offset += 2;
                        break;
                    case TypeInt32:
                        value = BitConverter.ToInt32(buffer, offset);
                        offset += 4;
                        break;
                    case TypeSingle:
                        value = BitConverter.ToSingle(buffer, offset);
                        offset += 4;
                        break;
                    case TypeInt16Array:
                        {
                            // The length is a single byte, so a list holds at most 255 items; for
                            // example 02 10 00 F0 FF gives [16, -16].
                            var list = new short[buffer[offset++]];
                            for (int j = 0; j < list.Length; j++, offset += 2) list[j] = BitConverter.ToInt16(buffer, offset);
                            value = list;
                        }
                        break;
                    case TypeUInt16Array:
                        {
                            var list = new ushort[buffer[offset++]];
                            for (int j = 0; j < list.Length; j++, offset += 2) list[j] = BitConverter.ToUInt16(buffer, offset);
                            value = list;
                        }
                        break;
                    default:
                        throw new FormatException("Unknown value type " + type + " of sound setting " + key + ".");
                }
                // The bound is checked only after the value is read, so a value running past
                // offset + count is rejected here, while one running past the array's end throws
                // from the read itself.
                if (offset > end)
                {
                    throw new FormatException("Sound settings are truncated.");
                }
                this.AddOrUpdate(key, value);
            }
        }

        /// <summary>
        /// Adds settings given as texts: key = SoundConfigKeys name (either generation's), value
        /// = invariant-culture number, "true"/"false", comma-separated list for the two lists,
        /// "" or "null" for no value (volumes, speed factor).
        /// </summary>
        public void FromDictionary(Dictionary<string, string> values)
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                // Enum.Parse is case-sensitive, throws ArgumentException for an unknown name, and
                // also accepts a numeric string such as "3".
                var key = (SoundConfigKeys)Enum.Parse(typeof(SoundConfigKeys), pair.Key.Trim());
                // A null value is treated as empty, which only the four nullable keys accept;
                // every other key then throws FormatException.
                this.AddOrUpdate(key, ParseValue(key, (pair.Value ?? "").Trim()));
            }
        }

        private static object ParseValue(SoundConfigKeys key, string text)
        {
            CultureInfo culture = CultureInfo.InvariantCulture;
            // The switch is on the numeric value, so a key named by its alias lands in the same
            // case.
            switch (key)
            {
                case SoundConfigKeys.BrakeVolume:
                case SoundConfigKeys.TurboVolume:
                case SoundConfigKeys.CustomVolume:
                case SoundConfigKeys.ThrottleResponseSpeedFactor:
                    // The comparison ignores case, so "NULL" also gives null; any other text must
                    // be a number from 0 to 255.
                    if (text.Length == 0 || string.Equals(text, "null", StringComparison.OrdinalIgnoreCase)) return null;
                    return byte.Parse(text, culture);
                case SoundConfigKeys.BrakeMode:
                case SoundConfigKeys.BrakeInCondition1Percent:
                case SoundConfigKeys.BrakeInCondition2Percent:
                case SoundConfigKeys.CustomAudioTriggerMode:
                case SoundConfigKeys.CustomAudioPlayCount:
                case SoundConfigKeys.GearboxShiftNumber:
                case SoundConfigKeys.GearboxShiftUpSpeedPercent:
                case SoundConfigKeys.GearboxShiftFinishSpeedPercent:
                    // Text above 255 throws OverflowException rather than wrapping.
                    return byte.Parse(text, culture);
                case SoundConfigKeys.EngineAutoOffDelay:
                    return int.Parse(text, culture);
                case SoundConfigKeys.TurboEnable:
                case SoundConfigKeys.CustomAudioTriggerReversed:
                case SoundConfigKeys.CustomAudioLoopEnabled:
                case SoundConfigKeys.CustomAudioPlayFinish:
                case SoundConfigKeys.OverloadEnabled:
                case SoundConfigKeys.OverloadSupported:
                case SoundConfigKeys.GearboxEnabled:
                    // bool.Parse ignores case and culture, and rejects "1" or "0".
                    return bool.Parse(text);
                case SoundConfigKeys.CustomAudioTriggerThreshold:
                case SoundConfigKeys.ThrottleResponseSpeed:
                    // The invariant culture uses a dot as decimal separator: "0.5" gives a half,
                    // while "0,5" reads the comma as a group separator and gives 5.
                    return float.Parse(text, culture);
                case SoundConfigKeys.EngineTorqueList:
                    // "100, -50" splits into "100" and " -50"; the default integer style allows
                    // surrounding spaces, giving [100, -50].
                    return Array.ConvertAll(SplitList(text), s => short.Parse(s, culture));
                case SoundConfigKeys.EngineSpeedList:
                    // An empty text gives an empty array rather than null.
                    return Array.ConvertAll(SplitList(text), s => ushort.Parse(s, culture));
                default:
                    // Speeds, delays, thresholds and throttle response factors are ushort; any key
                    // without its own case also ends here, so a new key of another type needs a
                    // case above.
                    return ushort.Parse(text, culture);
            }
        }

        private static string[] SplitList(string text)
        {
            // RemoveEmptyEntries drops blanks, so "1,,2" yields two items.
            return text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

namespace Brivono.RCPlus.Devices
{
    /// <summary>
    /// One audio setting.
    /// </summary>
    public class SoundConfigItem
    {
        /// <summary>
        /// Pairs one key with its boxed value; a null Value means the setting has no value.
        /// </summary>
        public SoundConfigItem(SoundConfigKeys key, object value)
        {
            this.Key = key;
            this.Value = value;
        }

        public SoundConfigKeys Key { get; private set; }

        public object Value { get; private set; }
    }
}
