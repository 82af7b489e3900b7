/*
 * Builds the request that asks the device for a throttle position. Its body is a single byte, the
 * channel id, and it names GetThrottlePositionResponse as the expected reply.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class GetThrottlePositionRequestMessage : RequestMessage
    {
        #region Properties

        public byte ChannelId
        {
            get;
            private set;
        }

        #endregion

        #region Constructor

        public GetThrottlePositionRequestMessage(byte channelId)
            : base(MessageIds.GetThrottlePosition, MessageIds.GetThrottlePositionResponse)
        {
            this.ChannelId = channelId;
        }

        #endregion

        #region WriteBody Method

        /// <summary>
        /// Writes the channel id as the only body byte and returns the offset one past it.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            buffer[offset++] = this.ChannelId;

            return offset;
        }


        #endregion
    }
}
