/*
 * Adapts the shared SoundDevice operations to protocol generation 2 by running action classes
 * against protocal, either through protocal.DoAction or through static Execute methods. The static
 * UpdateProtocal registers on BaseProtocal the message class for the request and response ids this
 * generation uses. Firmware, boot, throttle, storage, hardware and device-info responses use
 * classes qualified with EssVersion1.Messaging. Writing the system config and reloading a
 * vehicle's audio config raise OnSystemConfigChanged afterwards, and deleting audio or formatting
 * flash is followed by ReloadAllVehicles. Two extra public methods return the audio and system
 * config as raw bytes.
 */
using System.Reflection;
using System.Threading;
using Brivono.RCPlus.Devices.EssVersion2;
using Common.Logging;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.RCPlus.Devices.EssVersion2.Messaging;

// ReSharper disable once CheckNamespace
namespace Brivono.RCPlus.Devices
{
    public class SoundDeviceV2 : SoundDevice
    {
        /// <summary>
        /// Differs from the other generations only in passing ProtocalVersion.Version2 to the base;
        /// internal, so only code in this assembly creates it.
        /// </summary>
        internal SoundDeviceV2(Protocal protocal, DeviceSystemInfo systemInfo, DeviceInfo deviceInfo, DeviceModel model)
            : base(ProtocalVersion.Version2, protocal, systemInfo, deviceInfo, model)
        {
        }

        /// <summary>
        /// Unlike generation 1, request ids are registered too, for the flash, license, audio,
        /// config, delete, format and produce-command messages; the first sixteen entries register
        /// response ids only.
        /// </summary>
        public static void UpdateProtocal(Protocal protocal)
        {
            BaseProtocal baseProtocal = protocal.BaseProtocal;
            // Qualified with EssVersion1.Messaging, so these responses use the generation-1
            // classes even though this file imports the generation-2 namespaces.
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
            // From here each id is registered as a request then its response; the names are
            // unqualified, so they bind through the namespaces imported above.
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
            // Passes 0 to ReadSystemConfigAction through DoAction; only a null result leads to
            // writing a default.
            var conf = protocal.DoAction<ReadSystemConfigAction, DeviceConfig>(0);
            if (conf == null)
            {
                // Logged before the write, so the missing config is recorded even if
                // WriteSystemConfigAction then throws.
                log.Error("读取到的设备配置为空，准备写入默认配置。");
                // 新设备，没有配置，写入默认配置。
                conf = new DeviceConfig();
                // The default is written with the caller's configVersion and the same object is
                // returned; no second read is made, and unlike SaveConfig no OnSystemConfigChanged
                // is raised here.
                WriteSystemConfigAction.Execute(protocal, configVersion, conf);
            }
            return conf;
        }

        protected override IAudioConfig ReadAudioConfig(byte vehicleId)
        {
            // Reads the vehicle's audio config typed as EssVersion2.AudioConfig; ReloadAudioConfig
            // uses this result.
            return protocal.DoAction<ReadAudioConfigAction, EssVersion2.AudioConfig>(vehicleId);
        }

        public byte[] ReadAudioConfigRaw(byte vehicleId)
        {
            // Returns the audio config as bytes from ReadAudioConfigRawAction without building an
            // AudioConfig; of the three device classes here, only this one offers the raw reads.
            return protocal.DoAction<ReadAudioConfigRawAction, byte[]>(vehicleId);
        }

        public byte[] ReadDeviceConfigRaw()
        {
            // The system-config counterpart of ReadAudioConfigRaw; no argument is passed here,
            // while ReadDeviceConfig passes 0 to its parsed read.
            return protocal.DoAction<ReadSystemConfigRawAction, byte[]>();
        }

        public override IDeviceFlashInfo GetFlashSpaceInfo()
        {
            // Flash space comes from ReadFlashSpaceAction via DoAction, typed as DeviceFlashInfo.
            return protocal.DoAction<ReadFlashSpaceAction, DeviceFlashInfo>();
        }

        public override SoundComponentItem[] GetAudioInfos(byte vehicleId)
        {
            // The model from information and the vehicle id go to ReadAudioInfoAction, so the list
            // is read per vehicle for this device's model.
            return ReadAudioInfoAction.Execute(protocal, information.Model, vehicleId);
        }

        public override void SaveAudioConfig(Vehicle vehicle)
        {
            // Any vehicle id is accepted and passed with the vehicle's Config; no change event is
            // raised after an audio config write.
            WriteAudioConfigAction.Execute(protocal, vehicle.Id, vehicle.Config);
        }

        public override void ReloadAudioConfig(Vehicle vehicle)
        {
            // Copies into the vehicle's existing Config object rather than assigning a new one, so
            // the Vehicle keeps the same reference.
            var config = ReadAudioConfig(vehicle.Id);
            config.CopyTo(vehicle.Config);

            // Fires only after CopyTo has returned; it is the system-config event even though it
            // was audio config that was reloaded.
            OnSystemConfigChanged(System.EventArgs.Empty);
        }

        public override void SaveConfig()
        {
            // Writes the base class's config with the version from information, not one chosen by
            // the caller.
            WriteSystemConfigAction.Execute(protocal, information.ConfigVersion, config);

            // Raised only once the write action has returned; if it throws, handlers are not
            // notified.
            OnSystemConfigChanged(System.EventArgs.Empty);
        }

        public void AudioDelete(byte vehicleId, AudioType audioType)
        {
            // The delete is sent first and ReloadAllVehicles runs only if it returns normally, so
            // a failed delete triggers no reload.
            AudioDeleteAction.Execute(protocal, vehicleId, audioType);
            ReloadAllVehicles();
        }

        public void FlashFormat()
        {
            // Same order as AudioDelete: format first, then ReloadAllVehicles, which is skipped if
            // the format throws.
            FlashFormatAction.Execute(protocal);
            ReloadAllVehicles();
        }

        public override void ProduceCommand(uint delay)
        {
            // delay is passed through unchanged; this class adds no check on its value.
            ProduceCommandAction.Execute(protocal, delay);
        }

        public override void WriteAudio(IBackgroundWorker bw, byte vehicleId, byte customId, byte[] license, SoundData audioFile, SoundConfigFile config)
        {
            // Sets this thread's UI culture from GlobalSettings first, so resource lookups made on
            // this thread during the write use that culture.
            Thread.CurrentThread.CurrentUICulture = GlobalSettings.Default.CurrentUICulture;

            try
            {
                // Unlike generation 1, the write also receives the vehicle and custom ids, the
                // sound config file and the device model from information.
                WriteAudioAction.Execute(protocal, bw, license, vehicleId, customId, audioFile, config, information.Model);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// One logger per class, named through reflection after the declaring type and shared by
        /// all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
