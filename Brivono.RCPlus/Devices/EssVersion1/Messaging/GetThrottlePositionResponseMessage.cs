/*
 * Parses the reply to the throttle-position request by reading the first two body bytes as an
 * unsigned 16-bit value into PWM.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class GetThrottlePositionResponseMessage : ResponseMessage
    {
        #region Properties

        public ushort PWM
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public GetThrottlePositionResponseMessage()
            : base(MessageIds.GetThrottlePositionResponse)
        {
            
        }

        #endregion

        #region ReadBody Method

        /// <summary>
        /// Reads exactly two bytes from offset without checking length, so the caller must supply
        /// at least two body bytes.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            this.PWM = formatter.GetUInt16(buffer, offset);
            offset += 2;

            return offset;
        }


        #endregion
    }
}
