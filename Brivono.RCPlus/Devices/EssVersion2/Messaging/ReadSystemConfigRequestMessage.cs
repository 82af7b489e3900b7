using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    /// <summary>
    /// System config request with an empty body.
    /// </summary>
    public class ReadSystemConfigRequestMessage : RequestMessage
    {
        public ReadSystemConfigRequestMessage()
            : base(MessageIds._70read_system_config, MessageIds._198read_system_config_response)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }
}
