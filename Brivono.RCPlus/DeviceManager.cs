/*
 * Tracks sound devices reached through USB disks or serial ports, using four concurrent lists:
 * endpoints being connected, endpoints that failed, connected devices, and endpoints held back for
 * firmware update. CheckUsbDevice and CheckSerialDevice arm one-shot timers. When a timer fires,
 * the current ports are enumerated and passed to RefreshDeviceListInternal, which compares them
 * with the connected list, removes vanished or unresponsive devices with DeviceRemoved, clears
 * stale failures, and calls ConnectDevice for new endpoints. Each connection runs on a thread-pool
 * worker that opens a Protocal, reads system info, raises DeviceArrival a second time with the
 * real identity, and then raises either DeviceAdded or DeviceAddFailed. AddDeviceForUpdateFirmware
 * detaches a device and hides its endpoint from every scan until RemoveDeviceUpdateFirmware
 * releases it and schedules a rescan.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using Common.Logging;
using Brivono.RCPlus.Communication;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.IO;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 设备管理。
    /// </summary>
    public class DeviceManager : IDisposable
    {
        /// <summary>
        /// Keyed by endpoint Id; an entry lives from ConnectDevice until ConnectDeviceInternal adds
        /// or fails the device, and while it exists no second connection is started for that
        /// endpoint.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceArrivalEventArgs> dicConnecting; // 正在连接的设备列表。
        /// <summary>
        /// Keyed by endpoint Id; a refresh drops entries whose port has disappeared, and while an
        /// entry remains it blocks automatic retries when SkipFailedSerialPort is set.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceAddFailedEventArgs> dicFailed; // 连接失败的设备列表。
        /// <summary>
        /// Looked up in this class both by device Guid and by endpoint Id string, so both keys must
        /// identify the same DeviceItem.
        /// </summary>
        private readonly DeviceCollection dicDevices; // 已经连接的设备列表。
        /// <summary>
        /// Endpoints listed here are removed from every scan result before comparison, so no
        /// refresh connects, keeps or removes a device on them while firmware is being updated.
        /// </summary>
        private readonly ConcurrentDictionary<string, DeviceEndPoint> dicDevicesUpdateFirmware; // 正在升级固件的设备端点列表。
        // 初始化是否已经完成。
        private volatile bool initialized;
        /// <summary>
        /// 设备到达信号。
        /// </summary>
        public event EventHandler<DeviceArrivalEventArgs> DeviceArrival;
        /// <summary>
        /// 设备到达失败信号。
        /// </summary>
        public event EventHandler<DeviceAddFailedEventArgs> DeviceAddFailed;
        /// <summary>
        /// 设备添加信号。
        /// </summary>
        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        /// <summary>
        /// 设备移除信号。
        /// </summary>
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        /// <summary>
        /// 进度信号。
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        /// <summary>
        /// 完成信号。
        /// </summary>
        public event EventHandler<CompletedEventArgs> Completed;

        /// <summary>
        /// 设备到达事件。
        /// </summary>
        /// <param name="e">参数。</param>
        protected virtual void OnDeviceArrival(DeviceArrivalEventArgs e)
        {
            // Handlers run on the caller's thread, which for the second arrival is a thread-pool
            // worker; a handler exception is logged here so it cannot abort the connection that
            // raised it.
            try
            {
                if (this.DeviceArrival != null)
                {
                    this.DeviceArrival(this, e);
                }
            }
            catch (Exception ex)
            {
                log.Error("DeviceArrival Event Handler error.", ex);
            }
        }
        /// <summary>
        /// 设备到达失败事件。
        /// </summary>
        /// <param name="e">参数。</param>
        protected virtual void OnDeviceAddFailed(DeviceAddFailedEventArgs e)
        {
            try
            {
                if (this.DeviceAddFailed != null)
                {
                    // Delegates invoked in order; an exception from one handler stops the
                    // remaining handlers but is only logged.
                    this.DeviceAddFailed(this, e);
                }
            }
            catch (Exception ex)
            {
                log.Error("DeviceAddFailed Event Handler error.", ex);
            }
        }
        /// <summary>
        /// 设备添加事件。
        /// </summary>
        /// <param name="e">参数。</param>
        protected virtual void OnDeviceAdded(DeviceAddedEventArgs e)
        {
            // Index and Type of the arguments are logged at debug level before handlers run, as in
            // the other event raisers below.
            log.DebugFormat("时间队列[{0}] {1}", e.Index, e.Type);

            try
            {
                if (this.DeviceAdded != null)
                {
                    // Raised from the connection worker after the device is already in the
                    // connected list, so handlers can open it by Id.
                    this.DeviceAdded(this, e);
                }
            }
            catch (Exception ex)
            {
                log.Error("DeviceAdded Event Handler error.", ex);
            }
        }
        /// <summary>
        /// 设备移除事件。
        /// </summary>
        /// <param name="e">参数。</param>
        protected virtual void OnDeviceRemoved(DeviceRemovedEventArgs e)
        {
            log.DebugFormat("时间队列[{0}] {1}", e.Index, e.Type);

            try
            {
                if (this.DeviceRemoved != null)
                {
                    // Raised both by refreshes and by AddDeviceForUpdateFirmware, always before
                    // the removed item is disposed.
                    this.DeviceRemoved(this, e);
                }
            }
            catch (Exception ex)
            {
                log.Error("DeviceRemoved Event Handler error.", ex);
            }
        }
        /// <summary>
        /// 进度事件。
        /// </summary>
        /// <param name="e">参数。</param>
        public virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // Public, unlike the device raisers, so code outside this class can report progress
            // through the manager; handler errors are logged the same way.
            log.DebugFormat("时间队列[{0}] {1}", e.Index, e.Type);

            try
            {
                if (this.ProgressChanged != null)
                {
                    this.ProgressChanged(this, e);
                }
            }
            catch (Exception ex)
            {
                log.Error("ProgressChanged Event Handler error.", ex);
            }
        }
        /// <summary>
        /// 完成事件。
        /// </summary>
        /// <param name="e">参数。</param>
        public virtual void OnCompleted(CompletedEventArgs e)
        {
            // Public as well; handler failures are logged and swallowed.
            log.DebugFormat("时间队列[{0}] {1}", e.Index, e.Type);

            try
            {
                if (this.Completed != null)
                {
                    this.Completed(this, e);
                }
            }
            catch (Exception ex)
            {
                log.Error("Completed Event Handler error.", ex);
            }
        }

        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created lazily by Default and never reset, so every caller shares one manager.
        /// </summary>
        private static DeviceManager instance = null;

        /// <summary>
        /// Each pair is compared as X against a serial device's VID and Y against its PID in
        /// RefreshSerialDevice; serial ports matching no pair are skipped with a warning.
        /// </summary>
        private static readonly Point2[] supportedDevices = new Point2[]
        {
            new Point2(0x1A86, 0x7523),
            new Point2(0x0483, 0x5740),
            new Point2(0x10C4, 0xEA60)
        };
        /// <summary>
        /// 构造。
        /// </summary>
        private DeviceManager()
        {
            // The constructor is private, so Default is the only way to get a manager; all lists
            // start empty.
            this.dicConnecting = new ConcurrentDictionary<string, DeviceArrivalEventArgs>();
            this.dicFailed = new ConcurrentDictionary<string, DeviceAddFailedEventArgs>();
            this.dicDevices = new DeviceCollection();
            this.dicDevicesUpdateFirmware = new ConcurrentDictionary<string, DeviceEndPoint>();
            this.initialized = false;
        }
        /// <summary>
        /// 实例。
        /// </summary>
        public static DeviceManager Default
        {
            // Repeated reads return the same object, so timers, lists and event subscriptions are
            // shared process-wide.
            get
            {
                // 只检查是否创建，不检查硬件状态。
                if (instance == null)
                {
                    instance = new DeviceManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// 释放。
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// 已连接的设备数量。
        /// </summary>
        public int ConnectedDeviceCount { get { return this.dicDevices.ConnectedDeviceCount; } }
        /// <summary>
        /// 是否已经添加了指定的设备。
        /// </summary>
        /// <param name="deviceId">标识。</param>
        /// <returns>True表示已经添加。</returns>
        public bool ContainsDevice(Guid deviceId)
        {
            // Answers only for fully connected devices; endpoints still connecting or failed are
            // not counted.
            return this.dicDevices.Contains(deviceId);
        }
        /// <summary>
        /// 获得设备列表。
        /// </summary>
        /// <returns>列表。</returns>
        public IList<DeviceEntry> GetDevices()
        {
            // Builds the list from DeviceCollection's own entries; connecting and failed endpoints
            // are available through the two methods below.
            return this.dicDevices.GetInformations();
        }
        /// <summary>
        /// 获得正在连接的设备列表。
        /// </summary>
        /// <returns>列表。</returns>
        public DeviceArrivalEventArgs[] GetConnectingDevices()
        {
            // Copies the connecting entries into a new array so callers can iterate without
            // holding the live dictionary.
            DeviceArrivalEventArgs[] entries = new DeviceArrivalEventArgs[this.dicConnecting.Count];
            int index = 0;
            foreach (DeviceArrivalEventArgs entry in this.dicConnecting.Values)
            {
                entries[index++] = entry;
            }
            return entries;
        }
        /// <summary>
        /// 获得连接失败的设备列表。
        /// </summary>
        /// <returns>列表。</returns>
        public DeviceAddFailedEventArgs[] GetConnectFailedDevices()
        {
            // Same copy pattern as above, for endpoints whose last connection attempt failed and
            // that are still present.
            DeviceAddFailedEventArgs[] entries = new DeviceAddFailedEventArgs[this.dicFailed.Count];
            int index = 0;
            foreach (DeviceAddFailedEventArgs entry in this.dicFailed.Values)
            {
                entries[index++] = entry;
            }
            return entries;
        }
        /// <summary>
        /// 打开已添加的设备。
        /// </summary>
        /// <param name="deviceId">标识。</param>
        /// <returns>设备。</returns>
        public ISoundDevice OpenDevice(Guid deviceId)
        {
            // Returns null instead of throwing when the Guid is not connected; the as-cast also
            // yields null if the stored device is not an ISoundDevice.
            if (!this.dicDevices.Contains(deviceId))
            {
                return null;
            }

            return this.dicDevices[deviceId] as ISoundDevice;
        }
        /// <summary>
        /// 打开已添加的设备。
        /// </summary>
        /// <param name="entry">条目。</param>
        /// <returns>设备。</returns>
        public ISoundDevice OpenDevice(DeviceEntry entry)
        {
            // A null entry returns null; the lookup key is the entry's ISN.
            if (entry == null || !this.dicDevices.Contains(entry.ISN))
            {
                return null;
            }
            
            return this.dicDevices[entry.ISN] as ISoundDevice;
        }

        /// <summary>
        /// 添加设备用于升级固件。
        /// </summary>
        /// <param name="soundDevice">添加的设备。</param>
        /// <returns>端点。</returns>
        public DevicePort AddDeviceForUpdateFirmware(ISoundDevice soundDevice)
        {
            // The body runs once and ends in return or throw.
            do
            {
                DevicePort result = null;
                try
                {
                    // Confirms the device's endpoint still exists, first among disk drive ids and
                    // then among serial port names. Each enumeration logs its own errors, so a
                    // failure in one still lets the other find a match.
                    IList<DiskDrive> drives = DiskDrive.GetDriveList(true);
                    foreach (DiskDrive d in drives)
                    {
                        if (d.DeviceId == soundDevice.EndPoint.Id)
                        {
                            result = new DevicePort(soundDevice.EndPoint);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Failed to enumerate devices.", ex);
                }
                try
                {
                    // A serial port name equal to the endpoint Id also counts as found; either
                    // match builds a new DevicePort around the device's existing endpoint.
                    string[] ports = SerialPort.GetPortNames();
                    foreach (string p in ports)
                    {
                        if (p == soundDevice.EndPoint.Id)
                        {
                            result = new DevicePort(soundDevice.EndPoint);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Failed to enumerate devices.", ex);
                }
                if (result == null)
                {
                    // Thrown before anything is detached, so a missing endpoint leaves the device
                    // connected.
                    throw new Exception(string.Format("Device not found. EndPoint={0}.", soundDevice.EndPoint.Id));
                }
                // 隔离设备。
                try
                {
                    DeviceItem item;
                    // Detaches the device: it is removed from the connected list, DeviceRemoved is
                    // raised, and the item is disposed, so the manager no longer holds the port
                    // while the caller uses it.
                    if (this.dicDevices.TryRemove(soundDevice.Id, out item))
                    {
                        log.Debug(string.Format("Device Removed. ISN={0}]; EndPoint={1}.", item.DeviceISN, item.EndPoint));
                        try
                        {
                            this.OnDeviceRemoved(new DeviceRemovedEventArgs(item.Information, DateTime.Now));
                        }
                        catch (Exception)
                        {
                        }
                        item.Dispose();
                        item = null;
                    }
                }
                catch (Exception)
                {
                }

                // 添加到设备隔离队列。
                if (this.dicDevicesUpdateFirmware.ContainsKey(result.EndPoint.Id))
                {
                    // Keyed by endpoint Id; calling again for the same endpoint replaces the
                    // stored endpoint rather than adding a second entry.
                    this.dicDevicesUpdateFirmware[result.EndPoint.Id] = result.EndPoint;
                }
                else
                {
                    this.dicDevicesUpdateFirmware.TryAdd(result.EndPoint.Id, result.EndPoint);
                }

                // The returned port carries the same endpoint object that is stored in the
                // firmware list, which RemoveDeviceUpdateFirmware later matches by Id.
                return result;
            } while (false);
        }
        /// <summary>
        /// 移除固件升级设备。
        /// </summary>
        /// <param name="port">移除的设备。</param>
        public void RemoveDeviceUpdateFirmware(DevicePort port)
        {
            // 恢复对外的可见设备列表。
            if (this.dicDevicesUpdateFirmware.ContainsKey(port.EndPoint.Id))
            {
                DeviceEndPoint endPoint;
                // After this removal the next scan sees the endpoint again as a new port, so it is
                // reconnected.
                this.dicDevicesUpdateFirmware.TryRemove(port.EndPoint.Id, out endPoint);
            }

            // 触发刷新，因为设备隔离队列中可能触发了连接，所以触发延迟刷新，以使用隔离队列中的第一个设备的使用权。
            DeviceManager.Default.CheckUsbDevice(1000);
            // Both scans are rescheduled one second out; any other call to these methods within
            // that second restarts the countdown instead of adding a second refresh.
            DeviceManager.Default.CheckSerialDevice(1000);
        }

        private void RefreshUsbDevice()
        {
            // Maps drive DeviceId to a DevicePort with a UsbDiskEndPoint; duplicate ids collapse
            // into one port carrying the last drive's endpoint.
            Dictionary<string, DevicePort> dicCurrent = new Dictionary<string, DevicePort>();
            try
            {
                IList<DiskDrive> drives = DiskDrive.GetDriveList(true);
                foreach (DiskDrive d in drives)
                {
                    if (dicCurrent.ContainsKey(d.DeviceId))
                    {
                        dicCurrent[d.DeviceId].EndPoint = new UsbDiskEndPoint(d.DeviceId, d);
                    }
                    else
                    {
                        dicCurrent.Add(d.DeviceId, new DevicePort(new UsbDiskEndPoint(d.DeviceId, d)));
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the map built so far is still passed on, so USB devices missing from
                // it are treated as removed by the refresh.
                log.Error("Failed to enumerate devices.", ex);
            }
            // Only USB-disk devices are compared against this map; serial devices are left alone.
            this.RefreshDeviceListInternal(dicCurrent, DeviceEndPointType.UsbDisk);
        }

        /// <summary>
        /// 支持的设备。
        /// </summary>
        public static Point2[] SupportedDevices
        {
            get { return supportedDevices; }
        }

        private void RefreshSerialDevice()
        {
            // The flag is shared with the public overload, so a serial refresh requested while
            // another runs returns at once and does nothing.
            if (this.comRefreshing) return;
            this.comRefreshing = true;
            try
            {
                List<SerialPortEndPoint> currentPorts = new List<SerialPortEndPoint>();
                try
                {
                    string[] ports = SerialPort.GetPortNames();
                    foreach (string p in ports)
                    {
                        // Ports for which no device identity is returned are skipped without
                        // logging.
                        DeviceID device = WmiHelper.GetInstanceName(p);
                        if (device != null)
                        {
                            bool found = false;
                            foreach (Point2 sd in supportedDevices)
                            {
                                if (device.VID == sd.X && device.PID == sd.Y)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                log.WarnFormat("SerialPort({0}) [{1}]", p, device.ToString());
                                continue;
                            }
                            currentPorts.Add(new SerialPortEndPoint(p, device));
                        }
                    }
                    // Inside the same try as enumeration: if enumeration throws, no refresh runs
                    // and no serial device is removed this pass, unlike the USB path.
                    this.CheckSerialDeviceInternal(currentPorts.ToArray());
                }
                catch (Exception ex)
                {
                    log.Error("Failed to enumerate devices.", ex);
                }
            }
            finally
            {
                this.comRefreshing = false;
            }
        }
        /// <summary>
        /// 刷新设备列表。
        /// </summary>
        /// <param name="currentPorts">端口列表。</param>
        public void RefreshSerialDevice(params SerialPortEndPoint[] currentPorts)
        {
            // Lets a caller pass the serial endpoints directly instead of enumerating; the call
            // does nothing while another serial refresh holds the flag.
            if (this.comRefreshing) return;
            this.comRefreshing = true;
            try
            {
                this.CheckSerialDeviceInternal(currentPorts);
            }
            finally
            {
                this.comRefreshing = false;
            }
        }
        private void CheckSerialDeviceInternal(params SerialPortEndPoint[] currentPorts)
        {
            // Keyed by PortName; duplicates collapse and the last one wins, for example two
            // endpoints named COM3 give one DevicePort carrying the second endpoint.
            Dictionary<string, DevicePort> dicCurrent = new Dictionary<string, DevicePort>();
            foreach (SerialPortEndPoint endPoint in currentPorts)
            {
                if (dicCurrent.ContainsKey(endPoint.PortName))
                {
                    dicCurrent[endPoint.PortName].EndPoint = endPoint;
                }
                else
                {
                    dicCurrent.Add(endPoint.PortName, new DevicePort(endPoint));
                }
            }
            this.RefreshDeviceListInternal(dicCurrent, DeviceEndPointType.SerialPort);
        }

        /// <summary>
        /// 刷新设备列表（保持影子设备）。
        /// </summary>
        /// <param name="dicCurrent">当前在线端口。</param>
        /// <param name="portType">端口类型。</param>
        private void RefreshDeviceListInternal(Dictionary<string, DevicePort> dicCurrent, DeviceEndPointType portType)
        {
            // 去除固件升级设备。
            foreach (KeyValuePair<string, DeviceEndPoint> kv in this.dicDevicesUpdateFirmware)
            {
                // Firmware-update endpoints are removed before any comparison, so they count
                // neither as new nor as present for devices already connected on them.
                if (dicCurrent.ContainsKey(kv.Key))
                {
                    dicCurrent.Remove(kv.Key);
                }
            }

            // 检查当前列表中那些已经存在，那些是新增的设备。
            foreach (DevicePort port in dicCurrent.Values)
            {
                // 已经添加过的设备。
                if (this.dicDevices.Contains(port.EndPoint.Id))
                {
                    // An already connected port gets its device attached so the responsiveness
                    // check below can reach its protocol.
                    port.Device = this.dicDevices[port.EndPoint.Id];
                    port.IsNew = false;
                }
                else
                {
                    port.IsNew = true;
                }
            }

            // 已经移除的设备（需要从已连接设备列表中删除，使用虚端口判断）。
            List<Guid> removedDevices = new List<Guid>();
            foreach (DeviceItem info in this.dicDevices.Values)
            {
                // Only devices of this refresh's port type are candidates, so a serial scan never
                // removes USB devices and the reverse.
                if (info.Port.Type == portType && !dicCurrent.ContainsKey(info.EndPoint))
                {
                    removedDevices.Add(info.DeviceISN);
                }
            }
            // 已经移除的设备（通过判断对象的 Valid 属性，检查是否还可以通讯）。
            foreach (DevicePort port in dicCurrent.Values)
            {
                if (port.EndPoint.Type == DeviceEndPointType.SerialPort  // 只有串口设备会存在假死的现象。
                    && !port.IsNew)
                {
                    DeviceBase device = port.Device;
                    // A serial device still listed by the system counts as gone when its
                    // protocol's BaseDevice reports Valid as false; missing protocol objects leave
                    // it connected.
                    if (device != null
                        && device.Protocal != null
                        && device.Protocal.BaseDevice != null
                        && !device.Protocal.BaseDevice.Valid)
                    {
                        removedDevices.Add(device.Id);
                    }
                }
            }

            // 已经连接失败的设备列表。
            List<string> removedFailedDevices = new List<string>();
            foreach (KeyValuePair<string, DeviceAddFailedEventArgs> kv in this.dicFailed)
            {
                // A failed entry of this port type whose port has vanished is dropped, so the port
                // is tried again when it reappears.
                if (kv.Value.EndPoint.Type == portType && !dicCurrent.ContainsKey(kv.Key))
                {
                    removedFailedDevices.Add(kv.Key);
                }
            }
            foreach (string key in removedFailedDevices)
            {
                DeviceAddFailedEventArgs dummy;
                dicFailed.TryRemove(key, out dummy);
            }

            // 移除设备，触发设备移除事件。
            try
            {
                foreach (Guid id in removedDevices)
                {
                    DeviceItem item;
                    // TryRemove returning false, for example when the device was already detached
                    // for firmware update, just skips that id.
                    if (dicDevices.TryRemove(id, out item))
                    {
                        log.Debug(string.Format("Device Removed. ISN={0}]; EndPoint={1}.", item.DeviceISN, item.EndPoint));
                        try
                        {
                            this.OnDeviceRemoved(new DeviceRemovedEventArgs(item.Information, DateTime.Now));
                        }
                        catch (Exception)
                        {
                        }
                        // Disposed only after DeviceRemoved handlers have run with the item's
                        // Information.
                        item.Dispose();
                        item = null;
                    }
                }
            }
            catch (Exception)
            {
            }

            // 检查应当添加的新设备，这个设备的连接过程应当与初始化过程可以并行。
            try
            {
                // 添加新设备（触发连接过程）。
                foreach (DevicePort port in dicCurrent.Values)
                {
                    // Endpoints already connecting are skipped so overlapping refreshes never
                    // start two workers for one port.
                    if (port.IsNew && !this.dicConnecting.ContainsKey(port.EndPoint.Id))
                    {
                        // When this setting is off, every refresh retries failed endpoints; a new
                        // failure then raises no second DeviceAddFailed while the failed entry
                        // remains.
                        if (GlobalSettings.Default.SkipFailedSerialPort)
                        {
                            // 忽略了失败的串口号以后，只能在配置界面的端口列表中连接了。
                            if (this.dicFailed.ContainsKey(port.EndPoint.Id))
                            {
                                // 变化太频繁了，会导致串口占用的情况。
                                continue;
                            }
                        }
                        // 连接失败会被添加到 dicFailed 中
                        ConnectDevice(port.EndPoint);
                    }
                }
            }
            finally
            {
                // Marks a refresh as done even if starting a connection threw.
                this.initialized = true;
            }
        }
        /// <summary>
        /// 开始连接端口。
        /// </summary>
        /// <param name="endPoint">端口。</param>
        private void ConnectDevice(DeviceEndPoint endPoint)
        {
            // The first arrival carries product 0 and an empty Guid because the identity is
            // unknown until the worker reads system info.
            DeviceArrivalEventArgs e = new DeviceArrivalEventArgs(endPoint, (FirmwareId)0, Guid.Empty);
            // TryAdd is the guard: only the caller that inserts the entry raises the arrival and
            // queues the worker.
            if (this.dicConnecting.TryAdd(e.EndPoint.Id, e))
            {
                this.OnDeviceArrival(e);
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.ConnectDeviceDoWork), endPoint);
            }
        }
        private void ConnectDeviceDoWork(object state)
        {
            // The state is the endpoint passed when queuing; a non-endpoint state would become
            // null here.
            this.ConnectDeviceInternal(state as DeviceEndPoint);
        }
        /// <summary>
        /// 连接端口线程方法。
        /// </summary>
        /// <param name="endPoint">端口。</param>
        private void ConnectDeviceInternal(DeviceEndPoint endPoint)
        {
            log.Debug(string.Format("SoundEngineDevice: Connecting to '{0}'...", endPoint));
            DeviceBase device = null;
            Protocal protocal = null;
            DeviceSystemInfo info = null;
            try
            {
                DeviceArrivalEventArgs arrival = null;
                if (endPoint.Type == DeviceEndPointType.UsbDisk)
                {
                    protocal = new Protocal(endPoint);
                }
                else if (endPoint.Type == DeviceEndPointType.SerialPort)
                {
                    // Serial endpoints wait one second on the worker thread before the protocol is
                    // opened; USB disks open at once.
                    Thread.Sleep(1000);
                    protocal = new Protocal(endPoint);
                }
                else
                {
                    // Any other endpoint type fails through the catch below and ends up in the
                    // failed list.
                    throw new NotSupportedException();
                }

                log.Debug("SoundEngineDevice: Get SystemInfo...");
                DeviceSystemInfo systemInfo = protocal.GetSystemInfo();
                if (systemInfo == null)
                {
                    throw new DeviceException(ErrorCodeEnum.BadConnect, new Exception("Failed to get device info."));
                }
                // A new DeviceSystemInfo is built from the five values read from the device and
                // used for both the arrival event and device creation.
                info = new DeviceSystemInfo(systemInfo.ProductId, systemInfo.DeviceISN, systemInfo.RegionId, systemInfo.BootloaderVersion, systemInfo.HardwareVersion);
                arrival = new DeviceArrivalEventArgs(endPoint, info.ProductId, info.DeviceISN);
                // Replaces the placeholder entry so GetConnectingDevices shows the product and ISN
                // while the device object is being created.
                dicConnecting[arrival.EndPoint.Id] = arrival;
                this.OnDeviceArrival(arrival);
                device = Brivono.RCPlus.Devices.SoundDevice.Create(protocal, info);
                DeviceItem item = new DeviceItem(endPoint, device.Information, device);
                dicDevices.Add(item);
                // Removed only after the add, so the endpoint is never missing from both lists,
                // which would let a refresh start a second connection.
                dicConnecting.TryRemove(endPoint.Id, out arrival);
                log.Debug(string.Format("Device Added. ID={0}]; EndPoint={1}.", device.Id, device.EndPoint));
                this.OnDeviceAdded(new DeviceAddedEventArgs(device.Information, DateTime.Now));
            }
            catch (Exception ex)
            {
                // 失败直接释放所有对象。
                if (device != null)
                {
                    try
                    {
                        device.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                    device = null;
                }
                log.Error("Failed to add device. EndPoint=" + endPoint.Id + ".", ex);

                // 移除正在连接队列。
                DeviceArrivalEventArgs connecting;
                // connecting holds the last stored arrival, so a failure after system info was
                // read keeps the real product and ISN; it is null only when no entry was stored.
                dicConnecting.TryRemove(endPoint.Id, out connecting);

                // 新增失败列表。
                DeviceAddFailedEventArgs failedEntry = null;
                if (connecting == null)
                {
                    failedEntry = new DeviceAddFailedEventArgs(endPoint, 0, Guid.Empty, ex.Message);
                }
                else
                {
                    failedEntry = new DeviceAddFailedEventArgs(endPoint, connecting.ProductId, connecting.DeviceISN, ex.Message);
                }
                // Only the first failure for an endpoint is recorded and reported; later failures
                // while that entry remains are only logged.
                if (!dicFailed.ContainsKey(failedEntry.EndPoint.Id))
                {
                    dicFailed.TryAdd(failedEntry.EndPoint.Id, failedEntry);
                    // 反馈失败事件。
                    this.OnDeviceAddFailed(failedEntry);
                }

                // 断开通信。
                if (protocal != null)
                {
                    // The protocol is disposed only on failure; on success it stays with the
                    // created device.
                    protocal.Dispose();
                    protocal = null;
                }
            }
        }

        #region 定时任务，用于检查新的设备。
        private System.Timers.Timer timerDelay_Usb;
        private volatile bool usbRefreshing = false;
        /// <summary>
        /// Creates the one-shot timer on first use; the starting 5000 ms interval is always
        /// replaced by delay. Each call stops and restarts the timer, so bursts coalesce, for
        /// example calls at 0 ms and 600 ms with delay 1000 give one refresh at about 1600 ms.
        /// </summary>
        public void CheckUsbDevice(int delay)
        {
            if (this.timerDelay_Usb == null)
            {
                this.timerDelay_Usb = new System.Timers.Timer();
                this.timerDelay_Usb.AutoReset = false;
                this.timerDelay_Usb.Interval = 5000;
                this.timerDelay_Usb.Elapsed += new ElapsedEventHandler((sender, e) =>
                {
                    // Skips this firing if a USB refresh is still running; the timer is one-shot,
                    // so nothing retries until the next CheckUsbDevice call.
                    if (this.usbRefreshing)
                    {
                        return;
                    }

                    this.usbRefreshing = true;
                    try
                    {
                        this.RefreshUsbDevice();
                    }
                    finally
                    {
                        this.usbRefreshing = false;
                    }
                });
            }
            this.timerDelay_Usb.Stop();
            // System.Timers.Timer rejects an interval of zero or less, so delay must be positive.
            this.timerDelay_Usb.Interval = delay;
            this.timerDelay_Usb.Start();
        }
        private System.Timers.Timer timerDelay_SerialPort;
        private volatile bool comRefreshing = false;
        /// <summary>
        /// Same coalescing timer for serial ports; overlap protection lives in RefreshSerialDevice
        /// through comRefreshing.
        /// </summary>
        public void CheckSerialDevice(int delay)
        {
            if (this.timerDelay_SerialPort == null)
            {
                this.timerDelay_SerialPort = new System.Timers.Timer();
                this.timerDelay_SerialPort.AutoReset = false;
                this.timerDelay_SerialPort.Interval = 5000;
                this.timerDelay_SerialPort.Elapsed += new ElapsedEventHandler((sender, e) =>
                {
                    this.RefreshSerialDevice();
                });
            }
            this.timerDelay_SerialPort.Stop();
            this.timerDelay_SerialPort.Interval = delay;
            this.timerDelay_SerialPort.Start();
        }
        #endregion
    }
}
