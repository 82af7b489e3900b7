/*
 * Asks the device to delete stored audio for a vehicle, either one audio type on request or the
 * engine audio found by reading the device's audio list. Execute reads its arguments by position,
 * builds a request whose body holds the audio type and vehicle id, and writes it with a 5000 ms
 * timeout. DeleteEngineAudio first reads the audio entries, takes the Id of the first engine entry
 * and then sends a delete for every entry sharing that Id. Its failures are swallowed. The
 * matching response has no body.
 */
using System;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class AudioDeleteAction : DeviceAction<Object>
    {
        /// <summary>
        /// Arguments must be passed as vehicle id then audio type, because the instance Execute
        /// unpacks them by index in that order.
        /// </summary>
        public static void Execute(Protocal protocal, byte vehicleId, AudioType audioType)
        {
            protocal.DoAction<AudioDeleteAction, object>(vehicleId, audioType);
        }

        public override object Execute(CommContext context, params object[] arguments)
        {
           byte vehicleId = (byte)arguments[0];
           AudioType audioType = (AudioType)arguments[1];
           var request = new AudioDeleteRequestMessage(vehicleId, audioType);
           context.LargeWrite(request, 5000);
           return null;
        }

        public static void DeleteEngineAudio(CommContext context, DeviceModel model, byte vehicleId)
        {
            var items = ReadAudioInfoAction.ExecuteInternal(context, model, vehicleId);
            // Stays null when no entry has the engine type, and then the method returns without
            // sending any request.
            Guid? engineId = null;
            foreach (var item in items)
            {
                if (item.AudioType == AudioType.Engine)
                {
                    engineId = item.Id;
                    break;
                }
            }

            if (engineId == null)
            {
                return ;
            }

            foreach (var item in items)
            {
                // Only entries whose Id equals the engine entry's Id get a delete, and each
                // request names that entry's audio type, not its Id.
                if (item.Id != engineId.Value)
                {
                    continue;
                }

                // A failed delete is ignored, so the loop continues and the caller goes on as if
                // deletion succeeded.
                try
                {
                    var request = new AudioDeleteRequestMessage(vehicleId, item.AudioType);
                    context.LargeWrite(request, 5000);
                }
                catch (Exception)
                {
                    //#ignore delete request.
                }
            }
        }
    }

    public class AudioDeleteRequestMessage : RequestMessage
    {
        public AudioDeleteRequestMessage(byte vehicleId, AudioType audioType)
            : base(MessageIds.AudioDeleteRequest, MessageIds.AudioDeleteResponse)
        {
            AudioType = audioType;
            VehicleId = vehicleId;
        }

        public AudioType AudioType { get; set; }

        public byte VehicleId { get; set; }

        protected override int WriteBody(byte[] buffer, int offset)
        {
            // The body is two bytes, audio type first and vehicle id second, which is the reverse
            // of the constructor's parameter order. Example: offset 4 gives a returned offset of
            // 6.
            buffer[offset] = (byte)AudioType;
            offset += 1;
            buffer[offset] = VehicleId;
            offset += 1;
            return offset;
        }
    }

    public class AudioDeleteResponseMessage : ResponseMessage
    {
        public AudioDeleteResponseMessage()
            : base(MessageIds.AudioDeleteResponse)
        {
        }

        /// <summary>
        /// The reply carries no body, so nothing is read and the offset is returned unchanged.
        /// </summary>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
           return offset;
        }
    }
}
