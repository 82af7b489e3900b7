using System;
using System.Reflection;

namespace Brivono.Utils
{
    public static class EnumHelper
    {
        /// <summary>
        /// Parses a name (case ignored); throws on an unknown name.
        /// </summary>
        public static object Parse(Type enumType, string value)
        {
            return Enum.Parse(enumType, value, true);
        }

        /// <summary>
        /// The first declared name of the value, so that of several names for one value the
        /// same one is always written.
        /// </summary>
        public static string GetName(Type enumType, object value)
        {
            object target = Enum.ToObject(enumType, value);
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetValue(null).Equals(target))
                {
                    return field.Name;
                }
            }
            return target.ToString();
        }
    }
}
