/*
 * Parses the audio configuration reply by copying a fixed 512-byte block from the body into
 * Config. Config stays null until ReadBody runs.
 */
using System;
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class ReadAudioConfigResponseMessage : ResponseMessage
    {
        #region Properties

        public byte[] Config
        {
            get;
            set;
        }

        #endregion

        #region Constructor

        public ReadAudioConfigResponseMessage()
            : base(MessageIds.ReadAudioConfigResponse)
        {
            this.Config = null;
        }

        #endregion

        #region ReadBody Method

        /// <summary>
        /// Always copies 512 bytes, whatever length says. Each call allocates a fresh array, so an
        /// earlier Config is replaced rather than overwritten.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            try
            {
                this.Config = new byte[512];
                Array.Copy(buffer, offset, this.Config, 0, this.Config.Length);
                offset += 512;
            }
            catch (NotSupportedException)
            {
                this.Config = null;
            }

            return offset;
        }


        #endregion
    }
}
