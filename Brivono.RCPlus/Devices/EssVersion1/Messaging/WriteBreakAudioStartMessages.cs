/*
 * Break-audio variant of the upload-start exchange. The request sends the same
 * count-plus-four-slots body as WriteAudioStartRequestMessage, and the response reads nothing;
 * both use the break-specific message ids.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using System;
using System.Collections.Generic;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// This class implements WriteBreakAudioStart messages.
    /// </summary>
    public class WriteBreakAudioStartRequestMessage : WriteAudioStartRequestMessage
    {
        public WriteBreakAudioStartRequestMessage(params KeyValuePair<Guid, uint>[] audioInfos)
            : base(MessageIds.WriteBreakAudioStart, MessageIds.WriteBreakAudioStartResponse, audioInfos)
        {
        }
    }

    /// <summary>
    /// This class implements WriteBreakAudioStartResponseMessage.
    /// </summary>
    public class WriteBreakAudioStartResponseMessage : WriteAudioStartResponseMessage
    {
        public WriteBreakAudioStartResponseMessage()
            : base(MessageIds.WriteBreakAudioStartResponse)
        {
        }
    }
}
