/*
 * Builds one vehicle's sound-component list by sending a ReadAudioInfo request for each audio type
 * the device model supports, in that order. Each reply's GUID and name become a
 * SoundComponentItem. A reply with an empty GUID or an empty name is replaced by a placeholder
 * with Guid.Empty and a null name, so the type still appears. A failed read is logged and
 * rethrown, except for the LICENSE type, which is skipped and leaves no entry.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.Devices.EssVersion2.Messaging
{
    public class ReadAudioInfoAction : DeviceAction<SoundComponentItem[]>
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static SoundComponentItem[] Execute(Protocal protocal, DeviceModel model, byte vehicleId)
        {
            return protocal.DoAction<ReadAudioInfoAction, SoundComponentItem[]>(model, vehicleId);
        }

        public override SoundComponentItem[] Execute(CommContext context, params object[] arguments)
        {
            // Arguments must be the model and then the vehicle id, the order the static Execute
            // passes them.
            DeviceModel model = (DeviceModel)arguments[0];
            byte vehicleId = (byte)arguments[1];
            return ExecuteInternal(context, model, vehicleId);
        }

        internal static SoundComponentItem[] ExecuteInternal(CommContext context, DeviceModel model, byte vehicleId)
        {
            List<SoundComponentItem> list = new List<SoundComponentItem>();
            AudioType[] supportedTypes = SoundDevice.GetSupportedTypes(model);
            foreach (AudioType type in supportedTypes)
            {
                SoundComponentItem soundComponentItem = null;
                try
                {
                    AudioInfoItem audioInfoItem = context.LargeRead<AudioInfoItem>(new ReadAudioInfoRequestMessage(vehicleId, type), 5000);
                    soundComponentItem = new SoundComponentItem(audioInfoItem.AudioGuid, type, audioInfoItem.AudioName);
                }
                catch (Exception ex)
                {
                    log.Error("Read audio list error.", ex);
                    if (type != AudioType.LICENSE)
                    {
                        // Rethrowing aborts the whole list, so one failing type other than LICENSE
                        // yields no items for any type.
                        throw ex;
                    }
                    continue;
                }
                if (soundComponentItem == null || soundComponentItem.Id == Guid.Empty || string.IsNullOrEmpty(soundComponentItem.Name))
                {
                    soundComponentItem = new SoundComponentItem(Guid.Empty, type, null);
                }
                list.Add(soundComponentItem);
            }
            return list.ToArray();
        }
    }
}
