using Brivono.Utils;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 响应命令包定义
    /// </summary>
    public abstract class AbstractResponseMessage
    {
        /// <summary>
        /// Formatter constructed with false, shared by all response subclasses.
        /// </summary>
        protected static readonly BitFormatter formatter = new BitFormatter(false);
        /// <summary>
        /// 响应命令包标识
        /// </summary>
        protected readonly byte id;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="id">响应包标识</param>
        protected AbstractResponseMessage(byte id)
        {
            this.id = id;
        }

        /// <summary>
        /// 响应命令包标识
        /// </summary>
        public byte Id { get { return this.id; } }
        /// <summary>
        /// data gotter
        /// </summary>
        public object Data
        {
            get;
            protected set;
        }
        /// <summary>
        /// 读消息体
        /// </summary>
        /// <param name="buffer">消息体</param>
        /// <param name="offset">起始位置</param>
        /// <param name="length">消息体长度</param>
        /// <returns>下一个可用位置</returns>
        public abstract int ReadBody(byte[] buffer, int offset, int length);
    }
}
