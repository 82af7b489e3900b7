/*
 * Reads the stored identity of one audio item. The request body is the audio type byte followed by
 * the index byte. The reply body is a 16-byte Guid followed by a 40-byte UTF-8 name, the same
 * zero-padded field that WriteAudioInfoRequestMessage writes, so trailing NUL characters are
 * trimmed on read.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;
using System;
using System.Text;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// This class implements ReadAudioInfo message.
    /// </summary>
    public class ReadAudioInfoRequestMessage : RequestMessage
    {
        public ReadAudioInfoRequestMessage(AudioType audioType, byte audioIndex)
            : base(MessageIds.ReadAudioInfo, MessageIds.ReadAudioInfoResponse)
        {
            this.AudioType = audioType;
            this.AudioIndex = audioIndex;
        }

        #region Properties

        public AudioType AudioType
        {
            get;
            set;
        }

        public byte AudioIndex
        {
            get;
            set;
        }

        #endregion

        #region WriteBody Method

        /// <summary>
        /// Two body bytes in a fixed order: the type first, then the index.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            buffer[offset] = (byte)this.AudioType;
            offset += 1;
            buffer[offset] = this.AudioIndex;
            offset += 1;
            return offset;
        }

        #endregion
    }

    /// <summary>
    /// This class implements ReadAudioGuidInfoResponseMessage.
    /// </summary>
    public class ReadAudioInfoResponseMessage : ResponseMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false /* little-endian */);

        #region Constructor

        public ReadAudioInfoResponseMessage()
            : base(MessageIds.ReadAudioInfoResponse)
        {
        }

        #endregion

        #region Properties

        public Guid AudioGuid
        {
            get;
            set;
        }

        public string AudioName
        {
            get;
            set;
        }

        #endregion

        #region ReadBody Method

        /// <summary>
        /// Consumes 56 bytes: 16 for the Guid, then 40 for the name.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // Audio guid
            byte[] guidBytes = new byte[16];
            Array.Copy(buffer, offset, guidBytes, 0, 16);
            // new Guid(byte[]) reads bytes in the same layout that Guid.ToByteArray produces, and
            // any 16 bytes form a valid Guid.
            this.AudioGuid = new Guid(guidBytes);

            offset += 16;

            // audio name
            this.AudioName = System.Text.Encoding.UTF8.GetString(buffer, offset, 40).TrimEnd((char)0);

            // The whole 40-byte field is skipped even when the name ended earlier; for example,
            // "Idle" followed by 36 zero bytes decodes to "Idle" after trimming.
            offset += 40;

            return offset;
        }


        #endregion
    }
}
