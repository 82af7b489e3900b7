/*
 * Sends the same system-config request as ReadSystemConfigAction but returns the raw bytes, so no
 * version check is applied and read errors propagate.
 */
using System.Reflection;
using Common.Logging;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadSystemConfigRawAction : DeviceAction<byte[]>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override byte[] Execute(CommContext context, params object[] arguments)
        {
            return context.LargeRead<byte[]>(new ReadSystemConfigRequestMessage(), 5000);
        }
    }
}
