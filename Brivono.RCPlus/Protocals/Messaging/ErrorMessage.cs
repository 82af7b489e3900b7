namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 错误消息
    /// </summary>
    public class ErrorMessage : AbstractResponseMessage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ErrorMessage()
            : base((byte)MessageIds.ErrorMessage)
        {
        }

        /// <summary>
        /// 错误码
        /// </summary>
        public ushort ErrorCode { get; set; }

        /// <summary>
        /// 从缓冲区中读取数据
        /// </summary>
        /// <param name="buffer">读取数据缓冲区</param>
        /// <param name="offset">读取位置偏移量</param>
        /// <param name="length">读取数据长度</param>
        /// <returns>下一个位置</returns>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // The first 2 body bytes are the code. The body must have at least 2 bytes, because
            // length is not checked.
            this.ErrorCode = formatter.GetUInt16(buffer, offset);
            offset += 2;

            return offset;
        }
    }
}
