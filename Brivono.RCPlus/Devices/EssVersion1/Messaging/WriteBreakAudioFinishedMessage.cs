/*
 * Reuses the audio-finished messages for break audio. Both classes only pass the break-specific
 * request and response ids to their bases and keep the bases' empty bodies.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteBreakAudioFinishedRequestMessage : WriteAudioFinishedRequestMessage
    {
        public WriteBreakAudioFinishedRequestMessage()
            : base(MessageIds.WriteBreakAudioFinished, MessageIds.WriteBreakAudioFinishedResponse)
        {
        }
    }
    public class WriteBreakAudioFinishedResponseMessage : WriteAudioFinishedResponseMessage
    {
        public WriteBreakAudioFinishedResponseMessage()
            : base(MessageIds.WriteBreakAudioFinishedResponse)
        {
        }
    }
}
