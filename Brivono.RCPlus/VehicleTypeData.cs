/*
 * Converts VehicleTypes to and from text. Parsing splits the text into names, looks each one up in
 * a name table that is built once, and ORs the matching flags together. Formatting walks every
 * enum value and collects the name of each nonzero flag whose bits are all set.
 */
using System;
using System.Collections.Generic;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Text form of VehicleTypes: flag names joined by ", " (as VehicleTypes.ToString() writes
    /// them), "" for none. Parsing also takes '|' as separator and the resource builder's
    /// "Vehicle" (= Car); any unknown name gives Unknown.
    /// </summary>
    public static class VehicleTypeData
    {
        private static readonly Dictionary<string, VehicleTypes> names = CreateNames();

        private static Dictionary<string, VehicleTypes> CreateNames()
        {
            // The lookup ignores case, so "car" and "CAR" find the same flag.
            var result = new Dictionary<string, VehicleTypes>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in Enum.GetNames(typeof(VehicleTypes)))
            {
                result[name] = (VehicleTypes)Enum.Parse(typeof(VehicleTypes), name);
            }
            result["Vehicle"] = VehicleTypes.Car;
            return result;
        }

        public static VehicleTypes Parse(string text)
        {
            // Null, empty or whitespace-only text gives None, not Unknown.
            if (string.IsNullOrWhiteSpace(text))
            {
                return VehicleTypes.None;
            }
            return Parse(text.Split(',', '|'));
        }

        public static VehicleTypes Parse(string[] items)
        {
            VehicleTypes result = VehicleTypes.None;
            if (items == null)
            {
                return result;
            }
            foreach (string item in items)
            {
                VehicleTypes value;
                // An empty piece, as from "Car,", trims to "" and is not in the table, so the
                // whole text becomes Unknown.
                if (item == null || !names.TryGetValue(item.Trim(), out value))
                {
                    // This returns at the first bad name, and any flags already gathered are
                    // dropped.
                    return VehicleTypes.Unknown;
                }
                result |= value;
            }
            return result;
        }

        public static string Format(VehicleTypes value)
        {
            return string.Join(", ", FormatToArray(value));
        }

        public static string[] FormatToArray(VehicleTypes value)
        {
            var result = new List<string>();
            foreach (VehicleTypes flag in Enum.GetValues(typeof(VehicleTypes)))
            {
                // GetName, not ToString: Mono writes the zero-valued names into a flag's text.
                string name = Enum.GetName(typeof(VehicleTypes), flag);
                // The full-mask test also takes combined members whose bits are all set. Contains
                // keeps a name that GetName repeats for aliased values from being added twice.
                if (flag != VehicleTypes.None && (value & flag) == flag && !result.Contains(name))
                {
                    result.Add(name);
                }
            }
            // For None the array is empty, so Format gives "".
            return result.ToArray();
        }
    }
}
