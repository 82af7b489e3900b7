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
        /// <summary>
        /// Names the generation-1 actions use: a read goes as a large read, a write as a large
        /// write, the rest as a normal request.
        /// </summary>
        Read = LargeRead,
        Write = LargeWrite,
        Bench = Normal,
    }
}
