namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    // request message to run to application
    public class RunToApplicationRequestMessage : RequestMessage
    {
        /// <summary>
        /// Expects a RunToApplicationReply in answer to this request.
        /// </summary>
        public RunToApplicationRequestMessage()
            : base(MessageIds.RunToApplicationRequest, MessageIds.RunToApplicationReply)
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
