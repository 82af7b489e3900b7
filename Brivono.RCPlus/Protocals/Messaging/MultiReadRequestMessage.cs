using Brivono.Utils;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 举例: 读取参数 ID=10/20/30/40/50
    /// 传输结构: (Len=dataLength1+dataLength2+dataLength3+dataLength4+5)(RespID)(dataLength1:SID)(dataLength2:Param Values)(dataLength3:checksum)
    /// </summary>
    public class MultiReadRequestMessage : AbstractRequestMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false);

        #region [Fields]
        #endregion
        /// <summary>
        /// MultiReadRequestMessage
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="postion"></param>
        /// <param name="length"></param>
        public MultiReadRequestMessage(byte sessionId, ushort postion, ushort length) : this(sessionId, postion, length, null, 0, 0) { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="postion"></param>
        /// <param name="length"></param>
        /// <param name="requestBuffer"></param>
        /// <param name="requestOffset"></param>
        /// <param name="requestLength"></param>
        public MultiReadRequestMessage(byte sessionId, ushort postion, ushort length, byte[] requestBuffer, int requestOffset, int requestLength)
            : base((byte)MessageIds.LargeReadRequest, (byte)MessageIds.LargeReadResp)
        {
            #region [fields]
            this.SessionId = sessionId;
            this.Position = postion;
            this.Length = length;
            #endregion

            this.RequestBuffer = requestBuffer;
            this.RequestOffset = requestOffset;
            this.RequestLength = requestLength;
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
        /// 长度 Length
        /// </summary>
        public ushort Length { get; set; }
        /// <summary>
        /// FirstRequestBuffer
        /// </summary>
        public byte[] RequestBuffer { get; set; }
        /// <summary>
        /// RequestOffset
        /// </summary>
        public int RequestOffset { get; set; }
        /// <summary>
        /// RequestLength
        /// </summary>
        public int RequestLength { get; set; }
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
            offset += formatter.FormatUInt16(buffer, offset, this.Length);
            if (this.RequestBuffer != null)
            {
                // The wrapped request is copied in as it is, so it must fit in the send buffer
                // after the 6-byte header.
                System.Array.Copy(this.RequestBuffer, this.RequestOffset, buffer, offset, this.RequestLength);
                offset += this.RequestLength;
            }
            return offset;
        }
    }
}
