namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    // request message to run to boot loader
    public class RunToBootLoaderRequestMessage : RequestMessage
    {
        /// <summary>
        /// Expects a RunToBootLoaderReply in answer to this request.
        /// </summary>
        public RunToBootLoaderRequestMessage()
            : base(MessageIds.RunToBootLoaderRequest, MessageIds.RunToBootLoaderReply)
        {
        }

        /// <summary>
        /// The request has no body, so the offset is returned unchanged.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            // no message body
            return offset;
        }
    }
}
