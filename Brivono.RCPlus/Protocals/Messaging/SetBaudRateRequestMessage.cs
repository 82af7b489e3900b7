namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 设置
    /// </summary>
    public class SetBaudRateRequestMessage : AbstractRequestMessage
    {
        /// <summary>
        /// 新的波特率
        /// </summary>
        public SerialBaudRateEnum BaudRate { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="baudRate"></param>
        public SetBaudRateRequestMessage(SerialBaudRateEnum baudRate)
            : base((byte)MessageIds.SetBaudRateReq, (byte)MessageIds.SetBaudRateResp)
        {
            // The byte sent is the enum's numeric value, so the enum values must match the
            // device's baud-rate codes.
            this.BaudRate = baudRate;
        }
        
        /// <summary>
        /// 写数据到缓冲区
        /// </summary>
        /// <param name="buffer">写入数据缓冲区</param>
        /// <param name="offset">写入位置偏移量</param>
        /// <returns>下一个位置</returns>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            // The body is always 10 bytes: the baud code, then 9 bytes left as they were in the
            // shared send buffer.
            buffer[offset++] = (byte)this.BaudRate;
            offset += 9;//跳过奇偶校验、停止位共9字节，用于对齐缓冲区

            return offset;
        }
    }
}
