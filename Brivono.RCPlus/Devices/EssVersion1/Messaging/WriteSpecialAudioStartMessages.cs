/*
 * Special-audio variant of the upload-start exchange. The request sends the same
 * count-plus-four-slots body as WriteAudioStartRequestMessage, and the response reads nothing;
 * both use the special-audio message ids.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using System;
using System.Collections.Generic;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// This class implements WriteSpecialAudioStart messages.
    /// </summary>
    public class WriteSpecialAudioStartRequestMessage : WriteAudioStartRequestMessage
    {
        public WriteSpecialAudioStartRequestMessage(params KeyValuePair<Guid, uint>[] audioInfos)
            : base(MessageIds.WriteSpecialAudioStart, MessageIds.WriteSpecialAudioStartResponse, audioInfos)
        {
        }
    }

    /// <summary>
    /// This class implements WriteSpecialAudioStartResponseMessage.
    /// </summary>
    public class WriteSpecialAudioStartResponseMessage : WriteAudioStartResponseMessage
    {
        public WriteSpecialAudioStartResponseMessage()
            : base(MessageIds.WriteSpecialAudioStartResponse)
        {
        }
    }
}
