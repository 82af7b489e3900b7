/*
 * Adapts the shared SoundDevice operations to protocol generation 1. The static UpdateProtocal
 * tells the protocol's BaseProtocal which response message class to build for each response id.
 * The instance methods read and write the device config and vehicle audio config, list audio
 * components, read flash space and write audio. They share the base class's protocal, information,
 * config and version1Actions. A missing device config is repaired on read by writing a default,
 * and the audio config reload updates the vehicle's Config object in place.
 */
using System.Reflection;
using System.Threading;
using Brivono.RCPlus.Devices.EssVersion1;
using Common.Logging;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.RCPlus.Devices.EssVersion1.Messaging;

// ReSharper disable once CheckNamespace
namespace Brivono.RCPlus.Devices
{
    /// <summary>
    /// Sound device for protocol generation 1. Most calls go through version1Actions rather than
    /// action classes, and only vehicle 0 can be saved.
    /// </summary>
    public class SoundDeviceV1 : SoundDevice
    {
        /// <summary>
        /// Passes ProtocalVersion.Version1 to the base, so the generation is fixed by this type;
        /// the constructor is internal, so instances are only created inside this assembly.
        /// </summary>
        internal SoundDeviceV1(Protocal protocal, DeviceSystemInfo systemInfo, DeviceInfo deviceInfo, DeviceModel model)
            : base(ProtocalVersion.Version1, protocal, systemInfo, deviceInfo, model)
        {
        }

        /// <summary>
        /// Pairs each generation-1 response id with the message class to use for it by calling
        /// SetMessageType on the protocol's BaseProtocal; unlike the later generations' tables, no
        /// request ids are registered here.
        /// </summary>
        public static void UpdateProtocal(Protocal protocal)
        {
            BaseProtocal baseProtocal = protocal.BaseProtocal;
            baseProtocal.SetMessageType(MessageIds.ReadFirmwareInfoResponse, typeof(ReadFirmwareInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadFlashSpaceResponse, typeof(ReadFlashSpaceResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadSystemConfigResponse, typeof(ReadSystemConfigResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteSystemConfigResponse, typeof(WriteSystemConfigResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadAudioConfigResponse, typeof(ReadAudioConfigResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioConfigResponse, typeof(WriteAudioConfigResponseMessage));
            // Qualified with Protocals.Messaging so this name binds to that namespace's class, as
            // with the baud-rate and multi read/write entries at the end.
            baseProtocal.SetMessageType(MessageIds.GetWorkingProgramResponse, typeof(Protocals.Messaging.GetWorkingProgramResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteFirmwareStartResponse, typeof(WriteFirmwareStartResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteFirmwareDataResponse, typeof(WriteFirmwareDataResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteFirmwareFinishedResponse, typeof(WriteFirmwareFinishedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.RunToApplicationResponse, typeof(RunToApplicationResponseMessage));
            baseProtocal.SetMessageType(MessageIds.RunToBootLoaderResponse, typeof(RunToBootLoaderResponseMessage));
            baseProtocal.SetMessageType(MessageIds.GetThrottlePositionResponse, typeof(GetThrottlePositionResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioStartResponse, typeof(WriteAudioStartResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioDataResponse, typeof(WriteAudioDataResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioFinishedResponse, typeof(WriteAudioFinishedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteSpecialAudioStartResponse, typeof(WriteSpecialAudioStartResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteSpecialAudioDataResponse, typeof(WriteSpecialAudioDataResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteSpecialAudioFinishedResponse, typeof(WriteSpecialAudioFinishedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteBreakAudioStartResponse, typeof(WriteBreakAudioStartResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteBreakAudioDataResponse, typeof(WriteBreakAudioDataResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteBreakAudioFinishedResponse, typeof(WriteBreakAudioFinishedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteValveAudioStartResponse, typeof(WriteValveAudioStartResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteValveAudioDataResponse, typeof(WriteValveAudioDataResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteValveAudioFinishedResponse, typeof(WriteValveAudioFinishedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadAudioInfoResponse, typeof(ReadAudioInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteAudioInfoResponse, typeof(WriteAudioInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.SetStorageWriteProtectedResponse, typeof(SetStorageWriteProtectedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.GetStorageWriteProtectedResponse, typeof(GetStorageWriteProtectedResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadHardwareInfoResponse, typeof(ReadHardwareInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteLicenseResponse, typeof(WriteLicenseResponseMessage));
            baseProtocal.SetMessageType(MessageIds.WriteDeviceInfoResponse, typeof(WriteDeviceInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.ReadDeviceInfoResponse, typeof(ReadDeviceInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.SetBaudRateResponse, typeof(Protocals.Messaging.SetBaudRateResponseMessage));
            baseProtocal.SetMessageType(MessageIds.MultiWriteResponse, typeof(Protocals.Messaging.MultiWriteResponseMessage));
            baseProtocal.SetMessageType(MessageIds.MultiReadResponse, typeof(Protocals.Messaging.MultiReadResponseMessage));
        }

        /// <summary>
        /// configVersion is only used when writing a default. If the device has no config, a new
        /// DeviceConfig is written through version1Actions and returned.
        /// </summary>
        protected override IDeviceConfig ReadDeviceConfig(DeviceConfigVersion configVersion)
        {
            // Only a null result leads to the default below; any config the device returns is
            // handed back as is.
            var conf = version1Actions.ReadConfig<DeviceConfig>();
            if (conf == null)
            {
                // Logged before the write, so the missing config is recorded even if WriteConfig
                // then throws.
                log.Error("读取到的设备配置为空，准备写入默认配置。");
                conf = new DeviceConfig();
                // The fresh DeviceConfig is written with the caller's configVersion and that same
                // object is returned, so the caller gets the values just sent without a second
                // read.
                version1Actions.WriteConfig(configVersion, conf);
            }
            return conf;
        }

        /// <summary>
        /// Reads the vehicle's audio config as EssVersion1.AudioConfig and returns it as
        /// IAudioConfig; ReloadAudioConfig uses this to refresh a vehicle.
        /// </summary>
        protected override IAudioConfig ReadAudioConfig(byte vehicleId)
        {
            return version1Actions.ReadAudioConfig<EssVersion1.AudioConfig>(vehicleId);
        }

        public override IDeviceFlashInfo GetFlashSpaceInfo()
        {
            // The only call in this class that goes through protocal.DoAction, with
            // ReadFlashSpaceAction and DeviceFlashInfo as its type arguments.
            return protocal.DoAction<ReadFlashSpaceAction, DeviceFlashInfo>();
        }

        /// <summary>
        /// Looks up one audio component by type alone; it takes no vehicle id and is not an
        /// override, so callers reach it only through a SoundDeviceV1 reference.
        /// </summary>
        public SoundComponentItem GetAudioInfo(AudioType audioType)
        {
            return version1Actions.ReadAudioGuid(audioType);
        }

        public override SoundComponentItem[] GetAudioInfos(byte vehicleId)
        {
            // The device model from information goes along with the vehicle id, so the list is
            // read for that model and vehicle.
            return version1Actions.ReadAudioList(information.Model, vehicleId);
        }

        public override void SaveAudioConfig(Vehicle vehicle)
        {
            // Any id other than zero is rejected before anything is sent; for example a vehicle
            // with Id 2 throws ArgumentOutOfRangeException and nothing is written.
            if (vehicle.Id != 0)
                throw new System.ArgumentOutOfRangeException("vehicle.Id", "vehicleId must be zero.");
            // The literal 0 passed here equals vehicle.Id once the check above has passed.
            version1Actions.WriteAudioConfig(vehicle.Config, 0);
        }

        public override void ReloadAudioConfig(Vehicle vehicle)
        {
            // Reads through this class's ReadAudioConfig, then copies into the vehicle's existing
            // Config object instead of assigning a new one, so the Vehicle keeps the same
            // reference.
            var config = ReadAudioConfig(vehicle.Id);
            config.CopyTo(vehicle.Config);
        }

        /// <summary>
        /// Writes through version1Actions and raises no change event, unlike the newer generations.
        /// </summary>
        public override void SaveConfig()
        {
            // Sends the config held by the base class with the version recorded in information, so
            // the version written comes from the device's own info rather than from a caller.
            version1Actions.WriteConfig(information.ConfigVersion, config);
        }

        public override void WriteAudio(IBackgroundWorker bw, byte vehicleId, byte customId, byte[] license, SoundData audioFile, SoundConfigFile config)
        {
            // Sets this thread's UI culture from GlobalSettings before the write, so resource
            // lookups made on this thread during the write use that culture rather than the
            // thread's default.
            Thread.CurrentThread.CurrentUICulture = GlobalSettings.Default.CurrentUICulture;

            try
            {
                WriteAudioAction.Execute(protocal, bw, license, audioFile);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// One logger per class, named after the declaring type found through reflection and shared
        /// by all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
