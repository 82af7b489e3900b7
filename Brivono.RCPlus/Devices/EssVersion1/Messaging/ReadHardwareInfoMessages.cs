/*
 * Reads hardware status. The request body is empty, and the reply body is one flag byte followed
 * by a 16-bit value that ReadBody scales into a float. The result is stored in Information rather
 * than in Data.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// This class implements ReadHardwareInfo request message.
    /// </summary>
    public class ReadHardwareInfoRequestMessage : RequestMessage
    {
        public ReadHardwareInfoRequestMessage()
            : base(MessageIds.ReadHardwareInfo, MessageIds.ReadHardwareInfoResponse)
        {
        }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            return offset;
        }
    }

    /// <summary>
    /// This class implements ReadHardwareInfo response message.
    /// </summary>
    public class ReadHardwareInfoResponseMessage : ResponseMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false /* little-endian */);

        #region Constructor

        public ReadHardwareInfoResponseMessage()
            : base(MessageIds.ReadHardwareInfoResponse)
        {
        }

        #endregion

        #region Properties

        public HardwareInfo Information
        {
            get;
            set;
        }

        #endregion

        #region ReadBody Method

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            HardwareInfo info = new HardwareInfo();

            // Any non-zero byte counts as true.
            info.CrystalState = (buffer[offset] != 0);
            offset += 1;

            var powerValue = formatter.GetUInt16(buffer, offset);
            offset += 2;
            // Dividing by 100.0 keeps two decimal places, so a raw 1250 becomes 12.5. The whole
            // body is 3 bytes.
            info.PowerAmplifier = (float)(powerValue / 100.0);

            this.Information = info;
            return offset;
        }


        #endregion
    }
}
