/*
 * Abstract base for sound-system controllers across three protocol generations. Create registers
 * reply message types on the protocol, reads optional device info, builds a DeviceModel and picks
 * the V1, V2 or V3 subclass from the model's protocol version. The constructor reads firmware info
 * through version1Actions; only when that succeeds does it call the subclass's config, flash and
 * audio readers to fill config, information and vehicles. Audio writing goes through either the
 * static WriteAudio dispatch or one reused BackgroundWorker. That worker calls the virtual
 * WriteAudio, reloads every vehicle and turns worker callbacks into this device's progress and
 * completion events.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using Common.Logging;

using Brivono.RCPlus.Communication;
using Brivono.RCPlus.Devices.EssVersion1.Messaging;
using Brivono.RCPlus.Devices.EssVersion2.Messaging;
using Brivono.RCPlus.IO;
using Brivono.RCPlus.Protocals.Messaging;
using System.Diagnostics;

namespace Brivono.RCPlus.Devices
{
    /// <summary>
    /// 表示带声音系统控制器的设备。
    /// 
    /// ESRCPlus设备的基础类。
    /// </summary>
    public abstract class SoundDevice : DeviceBase, ISoundDevice
    {
        #region Fields

        /// <summary>
        /// Declared with new so this class logs under its own type name rather than through the
        /// logger it hides from DeviceBase.
        /// </summary>
        new private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // 设备信息，只在构建时设置。
        protected readonly DeviceEntry information;

        // 与该设备进行通讯。
        internal readonly Protocal protocal;
        /// <summary>
        /// Used for firmware, throttle, write-protect, hardware-info and device-info calls whatever
        /// the device's protocal version is, so those members share one message set for all
        /// generations.
        /// </summary>
        internal readonly Brivono.RCPlus.Devices.EssVersion1.Messaging.Version1Actions version1Actions;

        // 设备配置。
        protected readonly IDeviceConfig config;

        // 车辆数组。
        protected readonly Vehicle[] vehicles;
        // Flash 空间信息。
        protected readonly IDeviceFlashInfo flashInfo;
        // 协议版本。
        protected readonly ProtocalVersion protocalVersion;

        #endregion // Fields

        #region Abstract Methodes

        protected abstract IDeviceConfig ReadDeviceConfig(DeviceConfigVersion configVersion);
        public abstract SoundComponentItem[] GetAudioInfos(byte vehicleId);
        public abstract void SaveConfig();
        public abstract IDeviceFlashInfo GetFlashSpaceInfo();

        #endregion

        #region Create
        
        /// <summary>
        /// 创建声音系统控制器。
        /// </summary>
        public static DeviceBase Create(Protocal protocal, DeviceSystemInfo systemInfo)
        {
            // The reply types must be registered before ReadDeviceInfo and the constructor's reads
            // send anything, because the replies those reads wait for are only decoded once their
            // ids are set.
            BaseProtocal baseProtocal = protocal.BaseProtocal;
            baseProtocal.SetMessageType(MessageIds.ReadFirmwareInfoResp, typeof(ReadFirmwareInfoResponseMessage));
            baseProtocal.SetMessageType(MessageIds.GetWorkingProgramResp, typeof(GetWorkingProgramResponseMessage));

            // RunToApplication and RunToBootLoader are registered under the command ids themselves
            // rather than under separate reply ids.
            baseProtocal.SetMessageType(MessageIds.RunToApplication, typeof(RunToApplicationResponseMessage));

            baseProtocal.SetMessageType(MessageIds.RunToBootLoader, typeof(RunToBootLoaderResponseMessage));

            baseProtocal.SetMessageType(MessageIds.ReadHardwareInfoResp, typeof(ReadHardwareInfoResponseMessage));

            baseProtocal.SetMessageType(MessageIds.ReadDeviceInfoResp, typeof(ReadDeviceInfoResponseMessage));

            baseProtocal.SetMessageType(MessageIds.SetBaudRateResp, typeof(SetBaudRateResponseMessage));

            baseProtocal.SetMessageType(MessageIds.MultiWriteResp, typeof(MultiWriteResponseMessage));
            baseProtocal.SetMessageType(MessageIds.MultiReadResp, typeof(MultiReadResponseMessage));

            DeviceInfo deviceInfo = null;
            try
            {
                // A failed read does not stop creation: deviceInfo falls back to null, and the
                // model is then built from ProductId and RegionId alone.
                deviceInfo = ReadDeviceInfo(protocal);
            }
            catch (Exception)
            {
                deviceInfo = null;
            }

            DeviceModel model = DeviceModel.Create(systemInfo.ProductId, 
                systemInfo.RegionId, deviceInfo == null ? null : deviceInfo.ModelFriendlyName, 
                deviceInfo == null ? null : deviceInfo.ModelId, deviceInfo == null ? null : deviceInfo.ModelName,
                deviceInfo == null ? null : deviceInfo.VehicleType, deviceInfo == null ? null : deviceInfo.DefaultLanguage);

            DeviceBase result = null;
            // For a ProtocalVersion other than Version1 to Version3, no case matches and null is
            // returned, so callers must check the result.
            switch (model.ProtocalVersion)
            {
                case ProtocalVersion.Version1:
                    // The order matters: the generation's protocal changes are applied first, then
                    // multi read/write support is probed and stored, and only then does the
                    // constructor start reading through the protocal.
                    SoundDeviceV1.UpdateProtocal(protocal);
                    protocal.IsSupportedMultiRW = protocal.CheckSupportedMultiRW();
                    result = new SoundDeviceV1(protocal, systemInfo, deviceInfo, model);
                    break;
                case ProtocalVersion.Version2:
                    SoundDeviceV2.UpdateProtocal(protocal);
                    protocal.IsSupportedMultiRW = protocal.CheckSupportedMultiRW();
                    result = new SoundDeviceV2(protocal, systemInfo, deviceInfo, model);
                    break;
                case ProtocalVersion.Version3:
                    SoundDeviceV3.UpdateProtocal(protocal);
                    protocal.IsSupportedMultiRW = protocal.CheckSupportedMultiRW();
                    result = new SoundDeviceV3(protocal, systemInfo, deviceInfo, model);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Applies the same per-generation protocal setup as Create without probing multi
        /// read/write or building a device; any other version leaves the protocal unchanged.
        /// </summary>
        public static void UpdateProtocal(ProtocalVersion protocalVersion, Protocal protocal)
        {
            switch (protocalVersion)
            {
                case ProtocalVersion.Version1:
                    SoundDeviceV1.UpdateProtocal(protocal);
                    break;
                case ProtocalVersion.Version2:
                    SoundDeviceV2.UpdateProtocal(protocal);
                    break;
                case ProtocalVersion.Version3:
                    SoundDeviceV3.UpdateProtocal(protocal);
                    break;
            }
        }

        public static void WriteAudio(DeviceModel modelInfo, Protocal protocal, IBackgroundWorker context,
            byte[] licenseData, byte vehicleId, byte customId, SoundData resourceData, SoundConfigFile configFile)
        {
            // Version2 and Version3 share the EssVersion2 action, which receives the vehicle,
            // custom id, config file and model. Every other version, Version1 included, takes the
            // EssVersion1 path, which uses only the license and resource data.
            if (modelInfo.ProtocalVersion == ProtocalVersion.Version2)
            {
                Brivono.RCPlus.Devices.EssVersion2.Messaging.WriteAudioAction.Execute(protocal, context, licenseData, vehicleId, customId, resourceData, configFile, modelInfo);
            }
            else if (modelInfo.ProtocalVersion == ProtocalVersion.Version3)
            {
                Brivono.RCPlus.Devices.EssVersion2.Messaging.WriteAudioAction.Execute(protocal, context, licenseData, vehicleId, customId, resourceData, configFile, modelInfo);
            }
            else
            {
                Brivono.RCPlus.Devices.EssVersion1.Messaging.WriteAudioAction.Execute(protocal, context, licenseData, resourceData);
            }
        }

        /// <summary>
        /// Only Version2 and Version3 are formatted. Other versions do nothing. A failed format
        /// throws to the caller.
        /// </summary>
        public static void FormatFlash(ProtocalVersion protocalVersion, Protocal protocal)
        {
            if (protocalVersion == ProtocalVersion.Version2)
            {
                FlashFormatAction.Execute(protocal);
            }
            else if(protocalVersion == ProtocalVersion.Version3)
            { 
                FlashFormatAction.Execute(protocal);
            }
        }

        /// <summary>
        /// Returns null for any Series not listed below. Series3 and Motorcycle branch on
        /// VehicleType alone: a Motorcycle-series model whose VehicleType is Car gets the same four
        /// types as Series1.
        /// </summary>
        public static AudioType[] GetSupportedTypes(DeviceModel model)
        {
            AudioType[] supportedTypes = null;
            switch (model.Series)
            {
                case DeviceType.Series1:
                case DeviceType.Series2:
                    supportedTypes = new AudioType[]
                    {
                        AudioType.WsaeF,
                        AudioType.WsaeR,
                        AudioType.IngitionOnOff,
                        AudioType.Ring
                    };
                    break;
                case DeviceType.Series3:
                    if (model.VehicleType == VehicleTypes.Car)
                    {
                        supportedTypes = new AudioType[]
                        {
                            AudioType.WsaeF,
                            AudioType.WsaeR,
                            AudioType.IngitionOnOff,
                            AudioType.Ring
                        };
                    }
                    else
                    {
                        supportedTypes = new AudioType[]
                        {
                            AudioType.WsaeF,
                            AudioType.Ring,
                            AudioType.Horn
                        };
                    }
                    break;
                case DeviceType.Motorcycle:
                    if (model.VehicleType == VehicleTypes.Car)
                    {
                        supportedTypes = new AudioType[]
                        {
                            AudioType.WsaeF,
                            AudioType.WsaeR,
                            AudioType.IngitionOnOff,
                            AudioType.Ring
                        };
                    }
                    else
                    {
                        supportedTypes = new AudioType[]
                        {
                            AudioType.WsaeF,
                            AudioType.Ring,
                            AudioType.Horn
                        };
                    }
                    break;
            }
            return supportedTypes;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// 声音系统控制器的构造方法。
        /// </summary>
        /// <param name="protocalVersion">协议版本。</param>
        /// <param name="protocal">协议对象。</param>
        /// <param name="systemInfo">设备系统信息。</param>
        /// <param name="deviceInfo">设备信息。</param>
        internal SoundDevice(ProtocalVersion protocalVersion,
            Protocal protocal, DeviceSystemInfo systemInfo, 
            DeviceInfo deviceInfo, DeviceModel model)
            : base(protocal.EndPoint)
        {
            // Construction does blocking protocal I/O: system info, firmware info, config, flash
            // info and per-vehicle audio data are all read before the object exists.
            log.Debug("SoundEngineDevice: 开始连接设备...");

            this.protocalVersion = protocalVersion;
            this.protocal = protocal;
            // Must be created before RefreshFirmwareInfo, which reads through version1Actions.
            this.version1Actions = new Version1Actions(protocal);

            string friendlyName = "";

            // A null result covers both a device sitting in its bootloader and any failed firmware
            // read; an exception from GetSystemInfo is not caught and aborts construction.
            FirmwareInfo firmwareInfo = RefreshFirmwareInfo();
            // In this branch config and flashInfo stay null, so Config returns null and members
            // that dereference config cannot be used on such a device.
            if (firmwareInfo == null)
            {
                // 固件不可用。

                information = new DeviceEntry(model, protocal.EndPoint, systemInfo.DeviceISN, systemInfo.RegionId,
                    systemInfo.HardwareVersion, systemInfo.BootloaderVersion, false, new Version(0, 0, 0, 0),
                    default(DeviceConfigVersion), 0, deviceInfo == null ? "" : deviceInfo.SerialNumber, 
                    deviceInfo == null ? "" : deviceInfo.Manufacturer, deviceInfo == null ? null : deviceInfo.Timestamp)
                {
                    FriendlyName = friendlyName
                };

                // An empty array rather than null, so Vehicles and ReloadAllVehicles still work
                // when the firmware is unavailable.
                vehicles = new Vehicle[0];
            }
            else
            {
                // 固件可用。


                // 读取配置信息：配置结构因固件而异
                config = ReadDeviceConfig(firmwareInfo.ConfigVersion);

                // ReadDeviceConfig is abstract and runs from this base constructor, so a
                // subclass's override executes before that subclass's own constructor body has
                // run.
                friendlyName = config.FriendlyName;

                // 固有属性
                information = new DeviceEntry(model, protocal.EndPoint, systemInfo.DeviceISN, systemInfo.RegionId,
                    systemInfo.HardwareVersion, systemInfo.BootloaderVersion, true, firmwareInfo.FirmwareVersion,
                    firmwareInfo.ConfigVersion, firmwareInfo.MaxPower, deviceInfo == null ? "" : deviceInfo.SerialNumber, 
                    deviceInfo == null ? "" : deviceInfo.Manufacturer, deviceInfo == null ? null : deviceInfo.Timestamp)
                {
                    FriendlyName = friendlyName
                };

                // GetFlashSpaceInfo is called after config and information are set, so an override
                // may rely on both but not on vehicles.
                flashInfo = GetFlashSpaceInfo();

                // A negative VehicleCount yields no vehicles and leaves information.VehicleCount
                // untouched.
                if(flashInfo.VehicleCount < 0)
                {
                    vehicles = new Vehicle[0];
                }
                else
                {
                    vehicles = new Vehicle[flashInfo.VehicleCount];
                    information.VehicleCount = flashInfo.VehicleCount;
                    for (byte vehicleId = 0; vehicleId < flashInfo.VehicleCount; vehicleId++)
                    {
                        // 读取音频参数
                        IAudioConfig config = ReadAudioConfig(vehicleId);

                        Vehicle vehicle = new Vehicle(this, vehicleId, config);
                        vehicle.SoundComponents = GetAudioInfos(vehicleId);

                        // Each vehicle is stored at the index equal to its Id; for example, a
                        // VehicleCount of 2 gives vehicles[0] with Id 0 and vehicles[1] with Id 1.
                        vehicles[vehicleId] = vehicle;
                    }
                }
            }
        }

        #endregion

        #region Virtual Methodes

        /// <summary>
        /// These three defaults throw NotSupportedException; a generation that supports per-vehicle
        /// audio config must override them.
        /// </summary>
        protected virtual IAudioConfig ReadAudioConfig(byte vehicleId)
        {
            throw new NotSupportedException();
        }

        public virtual void SaveAudioConfig(Vehicle vehicle)
        {
            throw new NotSupportedException();
        }

        public virtual void ReloadAudioConfig(Vehicle vehicle)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Properties

        public ProtocalVersion ProtocalVersion
        {
            get
            {
                return protocalVersion;
            }
        }

        /// <summary>
        /// Exposes the concrete Protocal field through the base class's IProtocal-typed property.
        /// </summary>
        public override IProtocal Protocal
        {
            get
            {
                return protocal;
            }
        }

        private FirmwareInfo RefreshFirmwareInfo()
        {
            FirmwareInfo firmwareInfo = null;

            // 1.获取固件版本。
            log.Debug("SoundEngineDevice: Get FirmwareInfo...");

            // Runs outside the try block, so a failure here propagates out of the constructor
            // instead of being treated as invalid firmware.
            protocal.GetSystemInfo();

            try
            {
                // In bootloader mode the throw lands in the catch below, so the caller sees the
                // same null result as for any other firmware read failure.
                if (protocal.IsBootLoader())
                {
                    //正处于BootLoader中，无法获取固件版本，强行更新固件。
                    throw new Exception("固件损坏。");
                }
                else
                {
                    // 1.1 获取设备固件参数。
                    firmwareInfo = version1Actions.GetFirmwareInfo();
                    log.DebugFormat("SoundEngineDevice: 固件版本 {0}...", firmwareInfo.FirmwareVersion);
                }
            }
            catch (Exception ex)
            {
                log.Error("获取固件版本时错误。", ex);

                // 固件数据无效。
                firmwareInfo = null;

                log.Debug("SoundEngineDevice: 固件无效。");
            }

            return firmwareInfo;
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Exceptions from the protocal's Dispose are swallowed so that base.Dispose still runs.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                protocal.Dispose();
            }
            catch (Exception)
            {
            }
            base.Dispose();
        }

        /// <summary>
        /// 进入Bootloader状态
        /// </summary>
        private void RunToBootLoader()
        {
            version1Actions.RunToBootLoader();
            // Blocks the calling thread for 10 × 1000 = 10 000 ms after the command is sent.
            System.Threading.Thread.Sleep(10 * 1000);
        }

        /// <summary>
        /// 退出Bootloader状态，进入应用程序状态(普通固件)。
        /// </summary>
        private void RunToApplication()
        {
            version1Actions.RunToApplication();
            // Same fixed 10 000 ms block as in RunToBootLoader.
            System.Threading.Thread.Sleep(10 * 1000);
        }

        /// <summary>
        /// 保存配置。
        /// </summary>
        public void SaveSettings()
        {
            // 1 保存系统配置 (through the generation's own writer; V2/V3 replies are not V1 messages)
            SaveConfig();
        }

        /// <summary>
        /// The result depends only on the model's Series and VehicleType, so it may be null for a
        /// Series that GetSupportedTypes does not list.
        /// </summary>
        public AudioType[] GetSupportedTracks()
        {
            return GetSupportedTypes(information.Model);
        }


        /// <summary>
        /// The base implementation does nothing, so WriteAudioAsync on a subclass that doesn't
        /// override this only reloads the vehicles and reports completion.
        /// </summary>
        public virtual void WriteAudio(IBackgroundWorker bw, byte vehicleId, byte customId, byte[] license, SoundData audioFile, SoundConfigFile config)
        {

        }

        /// <summary>
        /// Each vehicle's config is reloaded before its sound components are re-read.
        /// VehicleChanged is raised once after the loop, even when there are no vehicles; when
        /// called from bw_DoWork this all runs on the worker thread.
        /// </summary>
        public void ReloadAllVehicles()
        {
            foreach (Vehicle vehicle in vehicles)
            {
                vehicle.ReloadConfig();
                vehicle.SoundComponents = GetAudioInfos(vehicle.Id);
            }

            OnVehicleChanged(EventArgs.Empty);
        }


        #endregion

        #region ISoundDevice 成员

        public IDeviceConfig Config
        {
            get { return config; }
        }

        /// <summary>
        /// These members send version1Actions messages directly to the device, so each is a
        /// blocking round trip.
        /// </summary>
        public ushort GetThrottlePosition(byte channelId)
        {
            return version1Actions.GetThrottlePosition(channelId);
        }
        public void SetStorageWriteProtected(bool writeProtected)
        {
            version1Actions.SetStorageWriteProtected(writeProtected);
        }

        public bool GetStorageWriteProtected()
        {
            return version1Actions.GetStorageWriteProtected();
        }

        public HardwareInfo GetHardwareInfo()
        {
            return version1Actions.GetHardwareInfo();
        }

        public void WriteDeviceInfo(DeviceInfo information)
        {
            version1Actions.WriteDeviceInfo(information);
        }

        public static DeviceInfo ReadDeviceInfo(Protocal protocal)
        {
            // Disk-drive devices keep their info as a device.xml file at the root of their first
            // logical disk. For example, a first logical disk of E: gives E:\device.xml.
            if (protocal.BaseDevice is DiskDriveDevice)
            {
                DiskDrive drive = (protocal.BaseDevice as DiskDriveDevice).Drive;

                // A drive with no logical disk, or a file that cannot be parsed, yields null;
                // errors from the protocal path are not caught here.
                if (drive.LogicalDisk == null || drive.LogicalDisk.Length < 1)
                {
                    return null;
                }

                DeviceInfo deviceInfo = null;
                try
                {
                    deviceInfo = DeviceInfo.FromXml(System.IO.Path.Combine(drive.LogicalDisk[0] + @"\", "device.xml"));
                }
                catch (Exception)
                {
                    deviceInfo = null;
                }
                return deviceInfo;
            }
            else
            {
                return protocal.DoAction<ReadDeviceInfoAction, DeviceInfo>();
            }
        }

        public override DeviceEntry Information
        {
            get
            {
                return information;
            }
        }


        public Vehicle[] Vehicles
        {
            get { return vehicles; }
        }

        public event EventHandler FriendlyNameChanged;

        /// <summary>
        /// The new name is written to config and persisted before information changes. If
        /// SaveConfig throws, config already holds the new name, but information and
        /// FriendlyNameChanged are skipped.
        /// </summary>
        public void ChangeName(string name)
        {
            config.FriendlyName = name;

            SaveConfig();

            information.FriendlyName = name;

            if (FriendlyNameChanged != null)
            {
                FriendlyNameChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler SystemConfigChanged;

        protected virtual void OnSystemConfigChanged(EventArgs e)
        {
            if (SystemConfigChanged != null)
            {
                SystemConfigChanged(this, e);
            }
        }

        public event EventHandler VehicleChanged;

        protected virtual void OnVehicleChanged(EventArgs e)
        {
            if (VehicleChanged != null)
            {
                VehicleChanged(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Created lazily on the first WriteAudioAsync and reused afterwards, so at most one audio
        /// write runs per device at a time.
        /// </summary>
        private BackgroundWorker bw;

        public virtual void ProduceCommand(uint delay)
        {

        }

        /// <summary>
        /// 加载音频并异步写入
        /// </summary>
        public void WriteAudioAsync(byte vehicleId, byte customId, byte[] license, SoundData audioFile, SoundConfigFile config)
        {
            // Handlers are attached only when the worker is first created, so repeated calls never
            // subscribe them twice.
            if (bw == null)
            {
                bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;

                bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            }

            // BackgroundWorker throws InvalidOperationException if started while busy, so callers
            // should check WriteAudioRunning first. The array order must match the indexes
            // unpacked in bw_DoWork.
            this.bw.RunWorkerAsync(new object[] { vehicleId, customId, license, audioFile, config });
        }


        /// <summary>
        /// Cancellation is cooperative: CancelAsync only sets CancellationPending, which bw_DoWork
        /// inspects after WriteAudio returns.
        /// </summary>
        public void CancelWriteAudioAsync()
        {
            if (bw != null && bw.IsBusy)
            {
                bw.CancelAsync();
            }
        }


        public bool WriteAudioRunning
        {
            get
            {
                return bw == null ? false : bw.IsBusy;
            }
        }


        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // The worker thread gets the application's UI culture, so localized text produced
            // during the write matches the UI.
            System.Threading.Thread.CurrentThread.CurrentUICulture = GlobalSettings.Default.CurrentUICulture;

            BackgroundWorker worker = sender as BackgroundWorker;

            object[] parameters = e.Argument as object[];

            // Unboxing casts: each slot must hold exactly a byte, or the cast throws
            // InvalidCastException.
            byte vehicleId = (byte)parameters[0];
            byte customId = (byte)parameters[1];
            byte[] licenseData = parameters[2] as byte[];
            SoundData resource = parameters[3] as SoundData;
            SoundConfigFile config = parameters[4] as SoundConfigFile;

            SimpleBackgroundWorker context = new SimpleBackgroundWorker(worker);

            try
            {
                this.WriteAudio(context, vehicleId, customId, licenseData, resource, config);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block runs even when WriteAudio threw. Unless cancellation was
                // requested, the vehicles are reloaded and 100 % is reported twice, each time with
                // a different status string.
                if (!worker.CancellationPending)
                {
                    if (worker != null) worker.ReportProgress(100, "Reload audio config...");
                    ReloadAllVehicles();

                    if (worker != null) worker.ReportProgress(100, "Finished.");
                }
            }


            // Only reached when WriteAudio returns normally; an exception instead reaches
            // bw_RunWorkerCompleted through e.Error.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context captured by RunWorkerAsync;
        /// the event carries the device's information and a local timestamp.
        /// </summary>
        void bw_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (WriteAudioProgressChanged != null)
            {
                WriteAudioProgressChanged(this, new Communication.ProgressChangedEventArgs(information, e.ProgressPercentage, e.UserState as string, DateTime.Now));
            }
        }

        public event EventHandler<Communication.ProgressChangedEventArgs> WriteAudioProgressChanged;

        public event EventHandler<CompletedEventArgs> WriteAudioCompleted;

        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (WriteAudioCompleted != null)
            {
                object result = null;

                // Reading e.Result throws when the work failed or was cancelled, so result stays
                // null in those cases, and the outcome is passed on through e.Error and
                // e.Cancelled.
                try
                {
                    result = e.Result;
                }
                catch (Exception)
                {
                }


                CompletedEventArgs args = new CompletedEventArgs(information, result, e.Error, e.Cancelled, DateTime.Now);
                WriteAudioCompleted(this, args);
            }
        }

        /// <summary>
        /// The explicit interface members forward to the inherited EndPoint, Id and FriendlyName.
        /// </summary>
        DeviceEndPoint ISoundDevice.EndPoint
        {
            get { return EndPoint; }
        }

        Guid ISoundDevice.Id
        {
            get { return Id; }
        }

        string ISoundDevice.FriendlyName
        {
            get { return FriendlyName; }
        }
    }
}
