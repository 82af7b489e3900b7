using Brivono.Utils;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 请求命令包定义
    /// </summary>
    public abstract class AbstractRequestMessage
    {
        /// <summary>
        /// Formatter constructed with false, shared by all request subclasses.
        /// </summary>
        protected static readonly BitFormatter formatter = new BitFormatter(false);
        /// <summary>
        /// 请求命令包标识
        /// </summary>
        protected readonly byte id;
        /// <summary>
        /// 返回命令包标识
        /// </summary>
        protected readonly byte responseId;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">请求包标识</param>
        /// <param name="responseId">返回包标识</param>
        protected AbstractRequestMessage(byte id, byte responseId)
        {
            this.id = id;
            this.responseId = responseId;
        }

        /// <summary>
        /// 请求命令包标识
        /// </summary>
        public byte Id { get { return this.id; } }

        /// <summary>
        /// 返回命令包标识
        /// </summary>
        public byte ResponseId { get { return this.responseId; } }

        /// <summary>
        /// 写消息体
        /// </summary>
        /// <param name="buffer">消息体</param>
        /// <param name="offset">起始位置</param>
        /// <returns>下一个可用位置</returns>
        protected abstract int WriteBody(byte[] buffer, int offset);

        /// <summary>
        /// 写入缓冲区，包括包标示
        /// </summary>
        /// <param name="buffer">写入的缓冲区</param>
        /// <returns>写入后文件指针的位置</returns>
        public int WriteTo(byte[] buffer)
        {
            // The buffer must hold the id plus the whole body. Nothing here checks the size.
            buffer[0] = this.Id;
            return this.WriteBody(buffer, 1);
        }
    }
}
