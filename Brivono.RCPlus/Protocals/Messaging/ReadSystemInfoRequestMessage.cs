/*
 * Encodes the system-information query, which has no body.
 */
namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 读取系统信息请求
    /// </summary>
    public class ReadSystemInfoRequestMessage : AbstractRequestMessage
    {
        /// <summary>
        /// 读取系统信息请求
        /// </summary>
        public ReadSystemInfoRequestMessage()
            : base((byte)MessageIds.ReadSystemInfoReq, (byte)MessageIds.ReadSystemInfoResp)
        {
        }

        /// <summary>
        /// 请求包无数据体
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            // Returns offset unchanged, so WriteTo reports a length of 1, just the id byte.
            return offset;
        }
    }
}
