/*
 * Asks the device which program it is running and reports whether it is in boot mode.
 */
using System;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 检查设备是否处于Bootloader模式
    /// </summary>
    public class IsBootLoaderAction : DeviceAction<bool>
    {
        /// <summary>
        /// 判断设备是否进入Boot模式
        /// </summary>
        /// <param name="protocal"></param>
        /// <returns></returns>
        public static bool Execute(Protocal protocal)
        {
            // Runs through DoAction, which opens the device and supplies a context without a
            // worker.
            return protocal.DoAction<IsBootLoaderAction, bool>();
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="context"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public override bool Execute(CommContext context, params object[] arguments)
        {
            var request = new GetWorkingProgramRequestMessage();

            // The Normal type keeps this a single packet even when multi-block transfer is
            // enabled; the timeout is 5000 ms.
            var response = context.Request(RequestType.Normal, request, 5000);
            if (!(response is GetWorkingProgramResponseMessage)) throw new Exception("Response Error: RESP=" + response.Id);

            // True only when the reply's status byte is 0x00.
            return (response as GetWorkingProgramResponseMessage).IsBootLoader;
        }
    }
}
