/*
 * Carries one audio entry's GUID, name and file size as decoded from a ReadAudioInfo reply.
 */
using System;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class AudioInfoItem
    {
        public Guid AudioGuid { get; set; }

        public string AudioName { get; set; }

        public uint FileSize { get; set; }
    }
}
