namespace Brivono.RCPlus
{
    /// <summary>
    /// Request types
    /// </summary>
    public enum RequestType : byte
    {
        /// <summary>
        /// Byte-backed like the message ids, so each value fits one byte.
        /// </summary>
        Normal = 0,
        LargeRead = 1,
        LargeWrite = 2,
    }
}
