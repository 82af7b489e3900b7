/*
 * Encodes the start of an audio upload. The request body names up to four audio items, each by a
 * 32-bit length and its Guid bytes, and the matching response reads no data. The protected
 * constructors let the break, special and valve variants reuse the same layout under their own
 * message ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteAudioStartRequestMessage : RequestMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false /* little-endian */);

        #region Constructor
        /// <summary>
        /// Lets subclasses send this same body under their own request and response ids.
        /// </summary>
        protected WriteAudioStartRequestMessage(MessageIds messageId, MessageIds responseId, params KeyValuePair<Guid, uint>[] audioInfos)
            : base(messageId, responseId)
        {
            this.AudioInfos = audioInfos;
        }

        public WriteAudioStartRequestMessage(params KeyValuePair<Guid, uint>[] audioInfos)
            : this(MessageIds.WriteAudioStart, MessageIds.WriteAudioStartResponse, audioInfos)
        {
        }
        #endregion

        #region Properties
        public KeyValuePair<Guid, uint>[] AudioInfos
        {
            get;
            set;
        }
        #endregion

        #region WriteBody Method
        /// <summary>
        /// The body is always 81 bytes: one count byte, then four 20-byte slots, each holding a
        /// length followed by Guid bytes. With three items the count is 3, slots 0 to 2 are filled
        /// and slot 3 is skipped. Items past the fourth are dropped, and a null or empty AudioInfos
        /// gives a count of 0.
        /// </summary>
        protected override int WriteBody(byte[] buffer, int offset)
        {
            int fileCount = 0;
            if (AudioInfos == null || AudioInfos.Length < 1)
            {
                fileCount = 0;
            }
            else
            {
                fileCount = Math.Min(AudioInfos.Length, 4);
            }
            buffer[offset] = (byte)fileCount;
            offset++;
            for (int i = 0; i < 4; ++i)
            {
                if (fileCount > i)
                {
                    var item = AudioInfos[i];
                    var guidBytes = item.Key.ToByteArray();
                    var length = item.Value;
                    offset += formatter.FormatUInt32(buffer, offset, length);
                    Array.Copy(guidBytes, 0, buffer, offset, 16);
                    offset += 16;
                }
                else
                {
                    // An unused slot advances the offset by 4 + 16 = 20 without writing, so those
                    // bytes keep whatever the buffer already held.
                    offset += 4;
                    offset += 16;
                }
            }

            return offset;
        }
        #endregion
    }
    public class WriteAudioStartResponseMessage : ResponseMessage
    {
        protected WriteAudioStartResponseMessage(MessageIds messageId)
            : base(messageId)
        {
        }

        public WriteAudioStartResponseMessage()
            : this(MessageIds.WriteAudioStartResponse)
        {
        }

        /// <summary>
        /// The reply has no body to read, so the offset is returned unchanged.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            return offset;
        }

        private static readonly BitFormatter formatter = new BitFormatter(false /* little-endian */);
    }
}
