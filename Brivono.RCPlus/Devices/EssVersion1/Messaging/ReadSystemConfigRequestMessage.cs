namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    // request message to system config query
    public class ReadSystemConfigRequestMessage : RequestMessage
    {
        /// <summary>
        /// Pairs the request ID with the reply ID the response must carry.
        /// </summary>
        public ReadSystemConfigRequestMessage()
            : base(MessageIds.ReadSystemConfigRequest, MessageIds.ReadSystemConfigReply)
        {
        }

        /// <summary>
        /// Returning the offset unchanged sends a request with no body.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            // no message body
            return offset;
        }
    }
}
