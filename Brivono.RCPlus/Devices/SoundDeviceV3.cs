/*
 * Adapts SoundDevice to protocol generation 3 with the same steps as SoundDeviceV2, but passes
 * ProtocalVersion.Version3 to the base. UpdateProtocal registers the same message table, resolving
 * names through the same imported namespaces. The instance methods run the same action classes
 * against protocal, raise OnSystemConfigChanged after a system config write or an audio config
 * reload, and call ReloadAllVehicles after an audio delete or a flash format. It has no raw config
 * reads.
 */
using System.Reflection;
using System.Threading;
using Common.Logging;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.RCPlus.Devices.EssVersion2;
using Brivono.RCPlus.Devices.EssVersion2.Messaging;

// ReSharper disable once CheckNamespace
namespace Brivono.RCPlus.Devices
{
    public class SoundDeviceV3 : SoundDevice
    {
        /// <summary>
        /// Passes ProtocalVersion.Version3 to the base, which is this class's only difference at
        /// construction; internal, so created only inside this assembly.
        /// </summary>
        internal SoundDeviceV3(Protocal protocal, DeviceSystemInfo systemInfo, DeviceInfo deviceInfo, DeviceModel model)
            : base(ProtocalVersion.Version3, protocal, systemInfo, deviceInfo, model)
        {
        }

        /// <summary>
        /// Registers request and response message classes on BaseProtocal; the entries are the same
        /// as in SoundDeviceV2's table.
        /// </summary>
        public static void UpdateProtocal(Protocal protocal)
        {
            BaseProtocal baseProtocal = protocal.BaseProtocal;
            // These response ids are bound to EssVersion1.Messaging classes by explicit
            // qualification, despite the generation-2 imports.
            baseProtocal.SetMessageType(MessageIds.ReadFirmwareInfoResponse, typeof(EssVersion1.Messaging.ReadFirmwareInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.GetWorkingProgramResponse, typeof(Protocals.Messaging.GetWorkingProgramResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteFirmwareStartResponse, typeof(EssVersion1.Messaging.WriteFirmwareStartResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteFirmwareDataResponse, typeof(EssVersion1.Messaging.WriteFirmwareDataResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteFirmwareFinishedResponse, typeof(EssVersion1.Messaging.WriteFirmwareFinishedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.RunToApplicationResponse, typeof(EssVersion1.Messaging.RunToApplicationResponseMessage));
            baseProtocal.SetMessageType(MessageIds.RunToBootLoaderResponse, typeof(EssVersion1.Messaging.RunToBootLoaderResponseMessage));
            baseProtocal.SetMessageType(MessageIds.GetThrottlePositionResponse, typeof(EssVersion1.Messaging.GetThrottlePositionResponseMessage));
            baseProtocal.SetMessageType(MessageIds.SetStorageWriteProtectedResponse, typeof(EssVersion1.Messaging.SetStorageWriteProtectedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.GetStorageWriteProtectedResponse, typeof(EssVersion1.Messaging.GetStorageWriteProtectedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadHardwareInfoResponse, typeof(EssVersion1.Messaging.ReadHardwareInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteDeviceInfoResponse, typeof(EssVersion1.Messaging.WriteDeviceInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadDeviceInfoResponse, typeof(EssVersion1.Messaging.ReadDeviceInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.SetBaudRateResponse, typeof(Protocals.Messaging.SetBaudRateResponseMessage));
            baseProtocal.SetMessageType(MessageIds.MultiWriteResponse, typeof(Protocals.Messaging.MultiWriteResponseMessage));
            baseProtocal.SetMessageType(MessageIds.MultiReadResponse, typeof(Protocals.Messaging.MultiReadResponseMessage));
            // Request and response pairs follow, request first; unqualified names bind through
            // this file's imports.
            baseProtocal.SetMessageType(MessageIds.ReadFlashSpaceRequest, typeof(ReadFlashSpaceRequestMessage));
            baseProtocal.SetMessageType(MessageIds.ReadFlashSpaceResponse, typeof(ReadFlashSpaceResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteLicenseRequest, typeof(WriteLicenseRequestMessage));
            baseProtocal.SetMessageType(MessageIds.WriteLicenseResponse, typeof(WriteLicenseResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioStartRequest, typeof(WriteAudioStartRequestMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioStartResponse, typeof(WriteAudioStartResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioDataRequest, typeof(WriteAudioDataRequestMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioDataResponse, typeof(WriteAudioDataResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioFinishedRequest, typeof(WriteAudioFinishedRequestMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioFinishedResponse, typeof(WriteAudioFinishedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadAudioConfigRequest, typeof(ReadAudioConfigRequestMessage));
            baseProtocal.SetMessageType(MessageIds.ReadAudioConfigResponse, typeof(ReadAudioConfigResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadAudioInfoRequest, typeof(ReadAudioInfoRequestMessage));
            baseProtocal.SetMessageType(MessageIds.ReadAudioInfoResponse, typeof(ReadAudioInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadSystemConfigRequest, typeof(ReadSystemConfigRequestMessage));
            baseProtocal.SetMessageType(MessageIds.ReadSystemConfigResponse, typeof(ReadSystemConfigResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioConfigRequest, typeof(WriteAudioConfigRequestMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioConfigResponse, typeof(WriteAudioConfigResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteSystemConfigRequest, typeof(WriteSystemConfigRequestMessage));
            baseProtocal.SetMessageType(MessageIds.WriteSystemConfigResponse, typeof(WriteSystemConfigResponseMessage));
            baseProtocal.SetMessageType(MessageIds.AudioDeleteRequest, typeof(AudioDeleteRequestMessage));
            baseProtocal.SetMessageType(MessageIds.AudioDeleteResponse, typeof(AudioDeleteResponseMessage));
            baseProtocal.SetMessageType(MessageIds.FlashFormatRequest, typeof(FlashFormatRequestMessage));
            baseProtocal.SetMessageType(MessageIds.FlashFormatResponse, typeof(FlashFormatResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ProduceCommandRequest, typeof(ProduceCommandRequestMessage));
            baseProtocal.SetMessageType(MessageIds.ProduceCommandResponse, typeof(ProduceCommandResponseMessage));
        }

        protected override IDeviceConfig ReadDeviceConfig(DeviceConfigVersion configVersion)
        {
            // Passes 0 to ReadSystemConfigAction; a null result is the only case that writes a
            // default.
            var conf= protocal.DoAction<ReadSystemConfigAction, DeviceConfig>(0);
            if (conf == null)
            {
                // Logged ahead of the write, so the empty read is recorded even if the write
                // fails.
                log.Error("读取到的设备配置为空，准备写入默认配置。");
                // 新设备，没有配置，写入默认配置。
                conf = new DeviceConfig();
                // The new default goes out with the caller's configVersion and is itself returned;
                // no change event is raised on this path.
                WriteSystemConfigAction.Execute(protocal, configVersion, conf);
            }
            return conf;
        }

        protected override IAudioConfig ReadAudioConfig(byte vehicleId)
        {
            // Reads the vehicle's audio config typed as EssVersion2.AudioConfig, which this
            // generation shares with generation 2.
            return protocal.DoAction<ReadAudioConfigAction, EssVersion2.AudioConfig>(vehicleId);
        }

        public override IDeviceFlashInfo GetFlashSpaceInfo()
        {
            // Flash space info comes from ReadFlashSpaceAction through DoAction, typed as
            // DeviceFlashInfo.
            return protocal.DoAction<ReadFlashSpaceAction, DeviceFlashInfo>();
        }

        public override SoundComponentItem[] GetAudioInfos(byte vehicleId)
        {
            // Lists audio components for one vehicle, passing the device model from information
            // along with the id.
            return ReadAudioInfoAction.Execute(protocal, information.Model, vehicleId);
        }

        public override void SaveAudioConfig(Vehicle vehicle)
        {
            // Writes the vehicle's Config under its own Id; no id check and no change event here.
            WriteAudioConfigAction.Execute(protocal, vehicle.Id, vehicle.Config);
        }

        public override void ReloadAudioConfig(Vehicle vehicle)
        {
            // Updates the vehicle's existing Config object through CopyTo instead of replacing it.
            var config = ReadAudioConfig(vehicle.Id);
            config.CopyTo(vehicle.Config);

            // Raised after the copy, so handlers run once vehicle.Config has been updated.
            OnSystemConfigChanged(System.EventArgs.Empty);
        }

        public override void SaveConfig()
        {
            // Writes the base class's config with the version taken from information.
            WriteSystemConfigAction.Execute(protocal, information.ConfigVersion, config);

            // Notifies only after the write action returns; a throwing write raises no event.
            OnSystemConfigChanged(System.EventArgs.Empty);
        }

        public void AudioDelete(byte vehicleId, AudioType audioType)
        {
            // Delete first; ReloadAllVehicles is reached only if the delete returns without
            // throwing.
            AudioDeleteAction.Execute(protocal, vehicleId, audioType);
            ReloadAllVehicles();
        }

        public void FlashFormat()
        {
            // Format first; a throwing format skips ReloadAllVehicles.
            FlashFormatAction.Execute(protocal);
            ReloadAllVehicles();
        }

        public override void ProduceCommand(uint delay)
        {
            // delay goes to the action unchanged, with no check on its value here.
            ProduceCommandAction.Execute(protocal, delay);
        }

        public override void WriteAudio(IBackgroundWorker bw, byte vehicleId, byte customId, byte[] license, SoundData audioFile, SoundConfigFile config)
        {
            // Applies the UI culture from GlobalSettings to this thread, so resource lookups
            // during the write use it.
            Thread.CurrentThread.CurrentUICulture = GlobalSettings.Default.CurrentUICulture;

            try
            {
                // The write gets the vehicle and custom ids, the sound config file and the device
                // model, as in generation 2.
                WriteAudioAction.Execute(protocal, bw, license, vehicleId, customId, audioFile, config, information.Model);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Per-class logger, named after the declaring type found through reflection.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
