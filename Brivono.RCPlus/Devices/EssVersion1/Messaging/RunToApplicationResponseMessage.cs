using System.Linq;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    // response message to run to application
    public class RunToApplicationResponseMessage : ResponseMessage
    {
        /// <summary>
        /// ReadBody never sets this, so it stays false after parsing.
        /// </summary>
        public bool IsBootLoader
        {
            get;
            set;
        }

        public RunToApplicationResponseMessage()
            : base(MessageIds.RunToApplicationReply)
        {
        }

        // unpack message response body from buffer
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // no message body
            return offset;
        }
    }
}
