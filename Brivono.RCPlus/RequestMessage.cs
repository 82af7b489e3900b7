/*
 * Lets requests use typed MessageIds for the byte request and response ids kept by
 * AbstractRequestMessage, casting between enum and byte each way.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus
{
    public abstract class RequestMessage : AbstractRequestMessage
    {
        public MessageIds Id
        {
            get { return (MessageIds)id; }
        }

        public MessageIds ResponseId
        {
            get { return (MessageIds)responseId; }
        }

        protected RequestMessage(MessageIds id, MessageIds responseId)
            : base((byte)id, (byte)responseId)
        {
        }
    }
}
