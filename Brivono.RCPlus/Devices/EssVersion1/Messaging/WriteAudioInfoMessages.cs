/*
 * Renames a stored audio item. The request body is the type byte, the index byte and a 40-byte
 * UTF-8 name, the same field ReadAudioInfoResponseMessage reads back, and the reply has no body.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;
using System;
using System.Linq;
using System.Text;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// This class implements WriteAudioInfo message.
    /// </summary>
    public class WriteAudioInfoRequestMessage : RequestMessage
    {
        private const int NAME_MAXLENGTH = 40;

        public WriteAudioInfoRequestMessage(AudioType audioType, byte audioIndex, string audioName)
            : base(MessageIds.WriteAudioInfo, MessageIds.WriteAudioInfoResponse)
        {
            this.AudioType = audioType;
            this.AudioIndex = audioIndex;
            this.AudioName = audioName;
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

        public string AudioName
        {
            get;
            set;
        }

        #endregion

        #region WriteBody Method

        /// <summary>
        /// The body is always 42 bytes. A 5-byte name such as "Start" fills bytes 0 to 4 of the
        /// name field and the loop zeros bytes 5 to 39; a name of 40 bytes or more is cut to its
        /// first 40 bytes and gets no padding.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            buffer[offset] = (byte)this.AudioType;
            offset += 1;
            buffer[offset] = this.AudioIndex;
            offset += 1;
            // AudioName must not be null, because Encoding.GetBytes throws on a null string.
            var audioName = System.Text.Encoding.UTF8.GetBytes(this.AudioName);
            Array.Copy(audioName, 0, buffer, offset, Math.Min(audioName.Length, NAME_MAXLENGTH));
            for (int i = audioName.Length; i < NAME_MAXLENGTH; ++i)
            {
                buffer[offset + i] = 0;
            }

            offset += NAME_MAXLENGTH;

            return offset;
        }

        #endregion
    }

    /// <summary>
    /// This class implements WriteAudioInfoResponseMessage.
    /// </summary>
    public class WriteAudioInfoResponseMessage : ResponseMessage
    {
        public WriteAudioInfoResponseMessage()
            : base(MessageIds.WriteAudioInfoResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
