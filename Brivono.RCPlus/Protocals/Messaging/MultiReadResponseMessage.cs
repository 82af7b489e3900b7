/*
 * Holds the data part of one block reply during a multi-block read.
 */
using System;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 连续读取设备返回包
    /// </summary>
    public class MultiReadResponseMessage : AbstractResponseMessage
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MultiReadResponseMessage()
            : base((byte)MessageIds.LargeReadResp)
        {
            // This byte[] Data is a separate property that hides the base class's object Data.
            // MultiRead casts to this type before reading it, so it sees the bytes.
            this.Data = null;
        }

        /// <summary>
        /// 响应数据
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 从缓冲区中读取数据
        /// </summary>
        /// <param name="buffer">读取数据缓冲区</param>
        /// <param name="offset">读取位置偏移量</param>
        /// <param name="length">读取数据长度</param>
        /// <returns>下一个位置</returns>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            this.Data = null;
            // An empty body leaves Data null, which MultiRead takes as the end of the transfer.
            if (length > 0)
            {
                this.Data = new byte[length];
                Array.Copy(buffer, offset, this.Data, 0, this.Data.Length);
                offset += this.Data.Length;
            }

            return offset;
        }
    }
}
