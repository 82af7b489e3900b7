/*
 * Special-audio versions of the upload-finished pair. Each class only passes the special-audio
 * request or response id to its base and keeps the base's empty body.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteSpecialAudioFinishedRequestMessage : WriteAudioFinishedRequestMessage
    {
        public WriteSpecialAudioFinishedRequestMessage()
            : base(MessageIds.WriteSpecialAudioFinished, MessageIds.WriteSpecialAudioFinishedResponse)
        {
        }
    }
    public class WriteSpecialAudioFinishedResponseMessage : WriteAudioFinishedResponseMessage
    {
        public WriteSpecialAudioFinishedResponseMessage()
            : base(MessageIds.WriteSpecialAudioFinishedResponse)
        {
        }
    }
}
