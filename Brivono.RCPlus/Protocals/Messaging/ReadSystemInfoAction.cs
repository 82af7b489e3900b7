/*
 * Reads the device's system information and returns it as a DeviceSystemInfo.
 */
using System;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 读取设备信息请求
    /// </summary>
    public class ReadSystemInfoAction : DeviceAction<DeviceSystemInfo>
    {
        /// <summary>
        /// 读取新设备系统信息，整定方式不同，不能用 commContext。
        /// </summary>
        /// <param name="protocal"></param>
        /// <returns></returns>
        public static DeviceSystemInfo Execute(Protocal protocal)
        {
            // Goes through DoAction, so the device is opened first and no worker is attached.
            return protocal.DoAction<ReadSystemInfoAction, DeviceSystemInfo>();
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="context"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public override DeviceSystemInfo Execute(CommContext context, params object[] arguments)
        {
            var request = new ReadSystemInfoRequestMessage();

            // LargeRead lets the reply arrive in blocks when multi-block transfer is enabled;
            // otherwise it is one plain request. The timeout is 5000 ms.
            var response = context.Request(RequestType.LargeRead, request, 5000);
            // Error replies have already thrown in BaseProtocal; any other reply type is raised
            // here.
            if (!(response is ReadSystemInfoResponseMessage)) throw new Exception("Response Error: RESP=" + response.Id);

            return (response as ReadSystemInfoResponseMessage).Information;
        }
    }
}
