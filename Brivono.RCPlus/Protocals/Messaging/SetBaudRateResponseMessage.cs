namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// set to new baud rate
    /// </summary>
    public class SetBaudRateResponseMessage : AbstractResponseMessage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public SetBaudRateResponseMessage()
            : base((byte)MessageIds.SetBaudRateResp)
        {
        }


        /// <summary>
        /// 从缓冲区中读取数据
        /// </summary>
        /// <param name="buffer">读取数据缓冲区</param>
        /// <param name="offset">读取位置偏移量</param>
        /// <param name="length">读取数据长度</param>
        /// <returns>下一个位置</returns>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // The reply has no payload. Any bytes after the id are ignored.
            return offset;
        }
    }
}
