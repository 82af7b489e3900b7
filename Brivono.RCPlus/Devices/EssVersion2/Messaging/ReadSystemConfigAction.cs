/*
 * Reads the device's settings block and decodes it into a new DeviceConfig. Any decoding error
 * from FromBytes, such as an uninitialised flash or an unsupported version, is logged and turned
 * into a null result, so callers must handle null. Errors from the read itself are not caught.
 */
using System;
using System.Reflection;
using Common.Logging;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadSystemConfigAction : DeviceAction<DeviceConfig>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override DeviceConfig Execute(CommContext context, params object[] arguments)
        {
            byte[] buffer = context.LargeRead<byte[]>(new ReadSystemConfigRequestMessage(), 5000);
            DeviceConfig deviceConfig = new DeviceConfig();
            try
            {
                deviceConfig.FromBytes(buffer, 0);
                return deviceConfig;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return null;
            }
        }
    }
}
