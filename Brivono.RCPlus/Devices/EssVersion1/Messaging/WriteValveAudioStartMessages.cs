/*
 * Valve-audio variant of the upload-start exchange. The request sends the same
 * count-plus-four-slots body as WriteAudioStartRequestMessage, and the response reads nothing;
 * both use the valve-audio message ids.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;
using System;
using System.Collections.Generic;


namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// This class implements WriteValveAudioStart messages.
    /// </summary>
    public class WriteValveAudioStartRequestMessage : WriteAudioStartRequestMessage
    {
        public WriteValveAudioStartRequestMessage(params KeyValuePair<Guid, uint>[] audioInfos)
            : base(MessageIds.WriteValveAudioStart, MessageIds.WriteValveAudioStartResponse, audioInfos)
        {
        }
    }

    /// <summary>
    /// This class implements WriteValveAudioStartResponseMessage.
    /// </summary>
    public class WriteValveAudioStartResponseMessage : WriteAudioStartResponseMessage
    {
        public WriteValveAudioStartResponseMessage()
            : base(MessageIds.WriteValveAudioStartResponse)
        {
        }
    }
}
