/*
 * Encodes the working-program query that IsBootLoaderAction sends; the reply carries the boot-mode
 * status.
 */
using Common.Logging;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 获取功能块枚举
    /// </summary>
    public class GetWorkingProgramRequestMessage : AbstractRequestMessage
    {
        /// <summary>
        /// 获取正常工作中的设备功能块
        /// </summary>
        public GetWorkingProgramRequestMessage()
            : base((byte)MessageIds.GetWorkingProgramReq, (byte)MessageIds.GetWorkingProgramResp)
        {
        }

        /// <summary>
        /// 请求包无数据体
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            // There is no body, so WriteTo returns 1 and the packet is the id byte alone.
            return offset;
        }
    }
}
