/*
 * Gives the application one entry point to FirmwareService and ServiceAPI. Synchronous calls pass
 * straight through. GetVersionsAsync fetches the firmware list on a BackgroundWorker and reports
 * the result through GetVersionsCompleted. The worker also sends a version-check DeviceEvent with
 * the user, the machine and the adapter addresses; a failure there is only logged and never
 * changes the result. Each instance creates one worker lazily and reuses it, so only one lookup
 * runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using System.ComponentModel;
using Brivono.RCPlus.Services.API;

namespace Brivono.RCPlus.Services
{
    /// <summary>
    /// 获取固件版本后所触发的事件的附带数据
    /// </summary>
    public class FirmwareVersionsEventArgs : AsyncCompletedEventArgs
    {
        private IDictionary<Version, VersionHistory> data;

        /// <summary>
        /// Null when the lookup failed or was cancelled, so check Error and Cancelled from the base
        /// class before reading it.
        /// </summary>
        public IDictionary<Version, VersionHistory> Data
        {
            get { return this.data; }
            private set
            {
                data = value;
            }
        }

        /// <summary>
        /// No user state is passed to the base, so UserState is always null.
        /// </summary>
        public FirmwareVersionsEventArgs(
            Exception error,
            Boolean cancelled,
            IDictionary<Version, VersionHistory> data)
            : base(error, cancelled, null)
        {
            this.Data = data;
        }
    }

    /// <summary>
    /// 应用程序调用的高级服务类
    /// </summary>
    public class RcxServices
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Uses the shared FirmwareService instance. Each RcxServices gets its own ServiceAPI built
        /// from the global ServiceConfiguration.
        /// </summary>
        FirmwareService firmwareService;
        ServiceAPI api;
        /// <summary>
        /// Stays null until the first GetVersionsAsync call, which creates it and keeps it for
        /// later calls.
        /// </summary>
        private BackgroundWorker bw;

        public RcxServices(Uri baseUrl)
        {
            this.firmwareService = FirmwareService.Default;
            this.api = new ServiceAPI(baseUrl, ServiceConfiguration.Default);
        }

        public void AddDeviceEvent(DeviceEvent value)
        {
            // The event is sent under its own DeviceISN, so the caller must have set that value.
            api.PutDeviceEvent(value.DeviceISN, value);
        }

        public void AddDeviceEvent(DeviceEventType eventType,
                                   DeviceEntry device,
                                   String[] macAddresses,
                                   Int64 userId, String userName,
                                   DateTime timestamp)
        {
            // The machine name and OS version describe the computer running this code, not the
            // device.
            DeviceEvent evt = new DeviceEvent(
                eventType,
                device.ISNString,
                device.SerialNumber,
                device.RegionId,
                System.Environment.MachineName,
                System.Environment.OSVersion.ToString(),
                macAddresses,
                userId, userName, timestamp);

            api.PutDeviceEvent(evt.DeviceISN, evt);

        }

        /// <summary>
        /// 获取服务是否正在读取版本
        /// </summary>
        public Boolean GetVersionsWorking
        {
            get
            {
                // Returns false before any asynchronous request, because the worker does not exist
                // yet.
                if (this.bw == null)
                {
                    return false;
                }
                else
                {
                    return this.bw.IsBusy;
                }
            }
        }

        /// <summary>
        /// 获取版本信息
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public IDictionary<Version, VersionHistory> GetVersions(FirmwareId productId, System.Globalization.CultureInfo cultureInfo = null)
        {
            return this.firmwareService.GetVersions(productId, cultureInfo);
        }

        /// <summary>
        /// 获取最新的固件版本
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public VersionHistory GetLastedVersion(FirmwareId productId, System.Globalization.CultureInfo cultureInfo = null)
        {
            return this.firmwareService.GetLastedVersion(productId, cultureInfo);
        }

        /// <summary>
        /// 获取固件
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public byte[] GetFirmware(FirmwareId productId, VersionHistory version)
        {
            return this.firmwareService.GetFirmware(productId, version);
        }

        /// <summary>
        /// 获取指定产品的固件版本清单
        /// </summary>
        /// <param name="device">指定设备实例设备实例</param>
        /// <param name="cultureInfo">表示地区性的对象，如果不是特定地区中可用的版本，默认使用根版本</param>
        public void GetVersionsAsync(DeviceEntry device, System.Globalization.CultureInfo cultureInfo = null)
        {
            // Handlers are attached only when the worker is created, so they are never subscribed
            // twice.
            if (this.bw == null)
            {
                this.bw = new BackgroundWorker();
                this.bw.WorkerSupportsCancellation = true;
                this.bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                this.bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            }
            // A call made while a lookup is running returns at once, and no completion event is
            // raised for it.
            if (bw.IsBusy)
                return;
            // Device and culture travel in an object array that bw_DoWork reads by position: index
            // 0 is the device and index 1 is the culture, which may be null.
            this.bw.RunWorkerAsync(new Object[] { device, cultureInfo });
        }

        /// <summary>
        /// 获取固件版本的工作线程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            Object[] args = e.Argument as Object[];
            DeviceEntry device = (DeviceEntry)args[0];
            System.Globalization.CultureInfo culture = args[1] as System.Globalization.CultureInfo;
            // Exceptions from the download are not caught here. BackgroundWorker hands them to
            // RunWorkerCompleted as e.Error.
            IDictionary<Version, VersionHistory> info = firmwareService.GetVersions(device.FirmwareId, culture);
            // The result is set before the reporting step, so a failure while reporting still
            // leaves the version list available.
            e.Result = info;

            try
            {
                UserData userData = LocalUserManager.Default.CurrentUser;
                // With no signed-in user, -1 and an empty name are sent.
                Int64 userId = userData == null ? -1 : userData.UserId;
                String userName = userData == null ? "" : userData.UserName;
                List<String> macAddresses = new List<string>();

                foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Adapters in the Unknown, NotPresent or Testing states are skipped. Adapters
                    // that are up and adapters that are down are both included.
                    if (ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Unknown &&
                        ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.NotPresent &&
                        ni.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Testing)
                    {
                        String phyAddr = ni.GetPhysicalAddress().ToString();
                        // Adapters whose physical address prints as empty are left out.
                        if (!String.IsNullOrWhiteSpace(phyAddr))
                            macAddresses.Add(phyAddr);
                    }
                }

                var evt = new DeviceEvent(
                    DeviceEventType.VersionCheck,
                    device.ISNString,
                    device.SerialNumber,
                    device.RegionId,
                    System.Environment.MachineName,
                    System.Environment.OSVersion.ToString(),
                    macAddresses.ToArray(),
                    userId, userName, DateTime.Now);

                api.PutDeviceEvent(evt.DeviceISN, evt);
            }
            catch (Exception ex)
            {
                // Only the reporting step lands here. The error is logged, and the version list
                // stays in e.Result.
                log.Error("GetFirmwareVersion Error (STEP2).", ex);
            }
        }

        /// <summary>
        /// 工作线程结束事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Boolean cancelled = e.Cancelled;
            Exception error = e.Error;
            IDictionary<Version, VersionHistory> versions = null;
            // Reading e.Result after an error throws, so it is read only on success; otherwise
            // versions stays null.
            if (!cancelled && error == null)
            {
                versions = e.Result as IDictionary<Version, VersionHistory>;
            }

            //触发获取完成事件
            if (this.GetVersionsCompleted != null)
                this.GetVersionsCompleted(
                    this,
                    new FirmwareVersionsEventArgs(
                    error,
                    cancelled,
                    versions));
        }

        /// <summary>
        /// Raised from RunWorkerCompleted. When the caller has a synchronization context, that is
        /// normally the thread that called GetVersionsAsync.
        /// </summary>
        public event EventHandler<FirmwareVersionsEventArgs> GetVersionsCompleted;
    }
}
