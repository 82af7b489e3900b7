/*
 * Valve-audio versions of the upload-finished pair. Each class only passes the valve-audio request
 * or response id to its base and keeps the base's empty body.
 */
using Brivono.RCPlus;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class WriteValveAudioFinishedRequestMessage : WriteAudioFinishedRequestMessage
    {
        public WriteValveAudioFinishedRequestMessage()
            : base(MessageIds.WriteValveAudioFinished, MessageIds.WriteValveAudioFinishedResponse)
        {
        }
    }
    public class WriteValveAudioFinishedResponseMessage : WriteAudioFinishedResponseMessage
    {
        public WriteValveAudioFinishedResponseMessage()
            : base(MessageIds.WriteValveAudioFinishedResponse)
        {
        }
    }
}
