/*
 * Asks for the device's system config block; ReadSystemConfigAction sends this request through
 * LargeRead with a 5000 timeout.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    /// <summary>
    /// System config request with an empty body.
    /// </summary>
    public class ReadSystemConfigRequestMessage : RequestMessage
    {
        public ReadSystemConfigRequestMessage()
            : base(MessageIds.ReadSystemConfig, MessageIds.ReadSystemConfig_Resp)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // Nothing is written, so the frame carries only the request id.
            return offset;
        }
    }
}
