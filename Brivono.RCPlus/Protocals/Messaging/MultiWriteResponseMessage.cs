using System;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 连续写入设备返回包
    /// </summary>
    public class MultiWriteResponseMessage : AbstractResponseMessage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MultiWriteResponseMessage()
            : base((byte)MessageIds.LargeWriteResp)
        {
        }

        /// <summary>
        /// 响应
        /// </summary>
        public byte[] Response { get; set; }
        
        /// <summary>
        /// 从缓冲区中读取数据
        /// </summary>
        /// <param name="buffer">读取数据缓冲区</param>
        /// <param name="offset">读取位置偏移量</param>
        /// <param name="length">读取数据长度</param>
        /// <returns>下一个位置</returns>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            this.Response = null;
            // An empty body leaves Response null; MultiWrite then sends the next block.
            if (length > 0)
            {
                byte[] message = new byte[length];
                Array.Copy(buffer, offset, message, 0, length);
                offset += length;
                this.Response = message;
            }

            return offset;
        }
    }
}
