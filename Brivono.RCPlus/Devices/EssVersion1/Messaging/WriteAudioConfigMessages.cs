/*
 * Sends one audio slot's configuration to the device. The request writes an index byte followed by
 * a fixed-size config block. The matching response has an empty body.
 */
using System;
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteAudioConfigRequestMessage : RequestMessage
    {
        #region Properties

        public byte AudioIndex
        {
            get;
            set;
        }

        public byte[] Config
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The config array is stored without any check here, so a null or short array is only
        /// rejected later, when WriteBody runs.
        /// </summary>
        public WriteAudioConfigRequestMessage(byte audioIndex, byte[] config)
            : base(MessageIds.WriteAudioConfig, MessageIds.WriteAudioConfigResponse)
        {
            this.AudioIndex = audioIndex;
            this.Config = config;
        }

        #endregion

        #region WriteBody Method

        /// <summary>
        /// The body is the index byte followed by exactly 512 config bytes; anything past 512 is
        /// ignored.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            // A null or short config throws before anything is written.
            if (this.Config == null || this.Config.Length < 512)
            {
                throw new ArgumentException();
            }

            // The index goes first and the post-increment moves offset past it, so the copy starts
            // right after. The body is 513 bytes, so a start offset of 10 returns 523.
            buffer[offset++] = this.AudioIndex;
            Array.Copy(this.Config, 0, buffer, offset, 512);

            offset += 512;

            return offset;
        }


        #endregion
    }

    /// <summary>
    /// This class implements WriteAudioConfigResponseMessage.
    /// </summary>
    public class WriteAudioConfigResponseMessage : ResponseMessage
    {
        public WriteAudioConfigResponseMessage()
            : base(MessageIds.WriteAudioConfigResponse)
        {
        }

        /// <summary>
        /// Nothing is read, and the offset comes back unchanged, so the caller carries on from
        /// where the body began.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }
    }
}
