/*
 * Lets responses use a typed MessageIds for the byte id kept by AbstractResponseMessage.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus
{
    public abstract class ResponseMessage : AbstractResponseMessage
    {
        public MessageIds Id
        {
            get { return (MessageIds)id; }
        }

        protected ResponseMessage(MessageIds id)
            : base((byte)id)
        {
        }
    }
}
