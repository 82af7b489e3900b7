using Brivono.Utils;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 连续写入设备请求包
    /// </summary>
    /// <summary>
    /// 举例: 读取参数 ID=10/20/30/40/50
    /// 传输结构: (Len=dataLength1+dataLength2+dataLength3+dataLength4+5)(RespID)(dataLength1:SID)(dataLength2:Param Values)(dataLength3:checksum)(Len)(ReqID)(dataLength2:Param Values)(dataLength3:checksum)
    /// </summary>
    public class MultiWriteRequestMessage : AbstractRequestMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false);

        #region [Fields]
        #endregion
        /// <summary>
        /// MultiReadRequestMessage
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="postion"></param>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public MultiWriteRequestMessage(byte sessionId, ushort postion, byte[] data, int offset, int length)
            : base((byte)MessageIds.LargeWriteRequest, (byte)MessageIds.LargeWriteResp)
        {
            #region [fields]
            this.SessionId = sessionId;
            this.Position = postion;
            this.Data = data;
            this.DataOffset = offset;
            this.DataLength = length;
            #endregion

        }

        #region [Properties]
        /// <summary>
        /// SessionId
        /// </summary>
        public byte SessionId { get; set; }
        /// <summary>
        /// 指定位置Position
        /// </summary>
        public ushort Position { get; set; }
        /// <summary>
        /// FirstRequestBuffer
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// RequestOffset
        /// </summary>
        public int DataOffset { get; set; }
        /// <summary>
        /// RequestLength
        /// </summary>
        public int DataLength { get; set; }
        #endregion

        /// <summary>
        /// 写消息体
        /// </summary>
        /// <param name="buffer">消息体</param>
        /// <param name="offset">起始位置</param>
        /// <returns>下一个可用位置</returns>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            buffer[offset++] = this.SessionId;
            offset += formatter.FormatUInt16(buffer, offset, this.Position);

            // With Data null or DataLength 0, only the header is sent. MultiWrite uses this as its
            // closing request.
            if (this.Data != null)
            {
                System.Array.Copy(this.Data, this.DataOffset, buffer, offset, this.DataLength);
                offset += this.DataLength;
            }

            return offset;
        }
    }
}
