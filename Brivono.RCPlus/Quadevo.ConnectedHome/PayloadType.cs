using System;

namespace Quadevo.ConnectedHome
{
    /// <summary>
    /// Payload reference info
    /// </summary>
    public class PayloadType
    {
        /// <summary>
        /// Payload type FullName like "Quadevo.MessagePayload.1"
        /// </summary>
        public String FullName { get; private set; }

        /// <summary>
        /// Payload class type like MessagePayload
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// Payload version like "1"
        /// </summary>
        public String Version { get; private set; }

        /// <summary>
        /// type must not be null, since GetFullName reads type.FullName.
        /// </summary>
        public PayloadType(Type type, String version)
        {
            Type = type;
            Version = version;
            // Computed once here. The setters are private, so FullName stays in step with Type and
            // Version.
            FullName = GetFullName(Type, Version);
        }

        /// <summary>
        /// Get FullName from type and version
        /// </summary>
        public static String GetFullName(Type type, String version) => GetFullName(type.FullName, version);

        /// <summary>
        /// Get FullName from type (FullName) and version
        /// </summary>
        public static String GetFullName(String typeName, String version)
        {
            String full = null;
            // A null, empty or whitespace version leaves the name unversioned: ("X", "1") gives
            // "X.1", and ("X", " ") gives "X".
            if (String.IsNullOrWhiteSpace(version))
            {
                full = typeName;
            }
            else
            {
                full = typeName + "." + version;
            }
            return full;
        }
    }

}
