/*
 * Owns one device connection and the protocol layer used to talk to it. The constructor picks a
 * USB-disk or serial device from the endpoint and registers the reply types BaseProtocal can
 * parse. Callers run work through Execute or DoAction, which open the device on first use, build a
 * CommContext around this instance, and log then rethrow any failure. Requests made through that
 * context come back to Request or RequestLargeWrite, which lock the send buffer, encode the
 * message and choose a single packet or a multi-block transfer. Blocks are used only while the
 * static AllowMultiReadWrite switch and the per-instance IsSupportedMultiRW flag are both true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Logging;
using Brivono.RCPlus.IO;
using Brivono.RCPlus.Protocals.Messaging;
using Brivono.Utils;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 通讯类
    /// </summary>
    public class Protocal : IProtocal, IDisposable
    {
        #region [Delegates]

        /// <summary>
        /// 无返回值调用委托
        /// </summary>
        /// <param name="context"></param>
        /// <param name="arguments"></param>
        public delegate void ExecuteCallback(CommContext context, params object[] arguments);

        /// <summary>
        /// 有返回值调用委托
        /// </summary>
        public delegate T ExecuteCallback<T>(CommContext context, params object[] arguments);

        #endregion

        #region [Constructors]

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="endPoint"></param>
        public Protocal(DeviceEndPoint endPoint)
        {
            // A null endpoint is rejected at once, since the device choice below reads its type.
            if (endPoint == null) throw new ArgumentNullException("endPoint", "endPoint can not be empty.");
            this.endPoint = endPoint;

            // Any endpoint type other than UsbDisk is treated as a serial port.
            var isDiskDevice = endPoint.Type == DeviceEndPointType.UsbDisk;

            // Only reply ids listed here can be parsed; BaseProtocal.FromBuffer raises
            // NotSupportedException for any other first byte, and SetMessageType can extend the
            // table later.
            var dicTypes = new Dictionary<MessageIds, Type>
                               {
                                   {MessageIds.ErrorMessage, typeof(ErrorMessage)},
                                   {MessageIds.ReadSystemInfoResp, typeof(ReadSystemInfoResponseMessage)},
                                   {MessageIds.GetWorkingProgramResp, typeof(GetWorkingProgramResponseMessage)},
                                   {MessageIds.SetBaudRateResp, typeof(SetBaudRateResponseMessage)},
                                   {MessageIds.MultiReadResp, typeof(MultiReadResponseMessage)},
                                   {MessageIds.MultiWriteResp, typeof(MultiWriteResponseMessage)},
                               };

            this.baseProtocal = new BaseProtocal(dicTypes);

            // If the endpoint is not the matching subclass, the null-conditional passes a null id
            // or port name to the device.
            if (isDiskDevice) this.serialPort = new DiskDriveDevice((this.endPoint as UsbDiskEndPoint)?.Id);
            else this.serialPort = new SerialPortDevice(this.baseProtocal, (this.endPoint as SerialPortEndPoint)?.PortName);

            // Multi-block transfer stays off until a caller sets this property;
            // CheckSupportedMultiRW only reports the answer and does not set it.
            this.IsSupportedMultiRW = false;
        }
        #endregion

        #region [Fields]

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so switching it off forces single-packet requests on every Protocal instance at
        /// once, whatever their IsSupportedMultiRW says.
        /// </summary>
        public static volatile bool AllowMultiReadWrite = true;

        public static volatile bool AllowAutomaticBaudrate = true;

        /// <summary>
        /// Retry count passed to every device request made through this class, except the support
        /// probe, which uses 0.
        /// </summary>
        public static int COMM_RETRY_COUNT = 10;
        /// <summary>
        /// Block size for multi-block transfers: each MultiWrite block carries at most this many
        /// bytes, and MultiRead asks for this many per reply.
        /// </summary>
        public static ushort MAX_BLOCK_LENGTH = 128;
        private static readonly BitFormatter formatter = new BitFormatter(false); 

        private volatile bool bandwidthVisible; //是否显示带宽，调试使用

        private readonly DeviceEndPoint endPoint;

        private readonly IBaseDevice serialPort; //设备 IO操作
        private readonly BaseProtocal baseProtocal; //设备协议操作

        /// <summary>
        /// Serves both as the encode buffer for outgoing messages and as the lock object, so only
        /// one request runs at a time on this instance. BaseProtocal encodes each block into its
        /// own separate buffer, so a payload held here is not overwritten while it is sent in
        /// blocks.
        /// </summary>
        private readonly byte[] sendBuffer = new byte[2048];

        private volatile bool isDisposed;
        #endregion

        #region [Properties]

        /// <summary>
        /// Base Protocal
        /// </summary>
        public BaseProtocal BaseProtocal { get { return this.baseProtocal; } }

        /// <summary>
        /// Device Endpoint
        /// </summary>
        public DeviceEndPoint EndPoint { get { return this.endPoint; } }

        /// <summary>
        /// Base Device
        /// </summary>
        public IBaseDevice BaseDevice { get { return this.serialPort; } }

        /// <summary>
        /// 是否已被释放
        /// </summary>
        public bool IsDisposed { get { return this.isDisposed; } }

        /// <summary>
        /// 是否已支持多段读写
        /// </summary>
        public bool IsSupportedMultiRW { get; set; }

        /// <summary>
        /// 获取或设置是否显示带宽
        /// </summary>
        public bool BandwidthVisible
        {
            get
            {
                return this.bandwidthVisible;
            }
            set
            {
                this.bandwidthVisible = value;
            }
        }
        #endregion

        #region [Public Methods]
        public void Dispose()
        {
            // A second call does nothing.
            if (this.isDisposed) return;
            try
            {
                // Close and Dispose failures are swallowed, so the instance is marked disposed
                // even when releasing the device fails.
                if (this.serialPort.IsOpen) this.serialPort.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    ((IDisposable)this.serialPort).Dispose();
                }
                catch (Exception)
                {
                }

                this.isDisposed = true;
            }
        }


        #region [RequestToDevice]

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="serialPort"></param>
        /// <param name="type"></param>
        /// <param name="request">请求消息</param>
        /// <param name="timeOut">超时,毫秒</param>
        /// <returns></returns>
        public AbstractResponseMessage Request(IBaseDevice serialPort, RequestType type, AbstractRequestMessage request, int timeOut)
        {
            AbstractResponseMessage result = null;
            lock (this.sendBuffer)
            {
                // WriteTo puts the message id at index 0 and the body after it, then returns the
                // total length; a request with no body gives length 1.
                int length = request.WriteTo(this.sendBuffer);
                result = this.RequestInternal(serialPort, type, this.sendBuffer, length, timeOut);
            }
            return result;
        }

        /// <summary>
        /// 大数据量连续传输请求
        /// </summary>
        /// <param name="serialPort"></param>
        /// <param name="type"></param>
        /// <param name="requestData"></param>
        /// <param name="requestDataLength"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public AbstractResponseMessage Request(IBaseDevice serialPort, RequestType type, byte[] requestData, int requestDataLength, int timeOut)
        {
            AbstractResponseMessage result = null;
            // The caller's buffer is sent directly, but the lock is still taken so this request
            // cannot interleave with another on the same device.
            lock (this.sendBuffer)
            {
                result = this.RequestInternal(serialPort, type, requestData, requestDataLength, timeOut);
            }
            return result;
        }
        /// <summary>
        /// Request LargeWrite
        /// </summary>
        /// <param name="serialPort"></param>
        /// <param name="request"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public AbstractResponseMessage RequestLargeWrite(IBaseDevice serialPort, AbstractRequestMessage request, int timeOut)
        {
            AbstractResponseMessage result = null;

            lock (this.sendBuffer)
            {
                int length = request.WriteTo(this.sendBuffer);

                // Unlike RequestInternal, this ignores the request type: with multi-block support
                // on, the message is always written in blocks.
                if (AllowMultiReadWrite && this.IsSupportedMultiRW) result = this.baseProtocal.MultiWrite(serialPort, MAX_BLOCK_LENGTH, sendBuffer, length, timeOut, COMM_RETRY_COUNT);
                else result = this.baseProtocal.Request(serialPort, sendBuffer, length, timeOut, COMM_RETRY_COUNT);
            }
            return result;
        }


        #region [Private Methods]

        private AbstractResponseMessage RequestInternal(IBaseDevice serialPort, RequestType type, byte[] requestData, int requestDataLength, int timeOut)
        {
            AbstractResponseMessage result = null;
            
            // Both the global switch and the per-instance flag must be true; otherwise every type,
            // LargeRead and LargeWrite included, goes out as one plain request. For example, a
            // LargeRead on an instance whose IsSupportedMultiRW is false is sent as a single
            // packet.
            if (AllowMultiReadWrite && this.IsSupportedMultiRW)
            {
                switch (type)
                {
                    case RequestType.LargeRead:

                        result = this.baseProtocal.MultiRead(serialPort, MAX_BLOCK_LENGTH, requestData, requestDataLength, timeOut, COMM_RETRY_COUNT);
                        break;

                    case RequestType.LargeWrite:

                        result = this.baseProtocal.MultiWrite(serialPort, MAX_BLOCK_LENGTH, requestData, requestDataLength, timeOut, COMM_RETRY_COUNT);
                        break;

                    case RequestType.Normal:
                    default:

                        result = this.baseProtocal.Request(serialPort, requestData, requestDataLength, timeOut, COMM_RETRY_COUNT);
                        break;
                }
            }
            else
            {
                result = this.baseProtocal.Request(serialPort, requestData, requestDataLength, timeOut, COMM_RETRY_COUNT);
            }
            return result;
        }
        #endregion
        #endregion

        #region [Execute]

        /// <summary>
        /// 执行方法回调
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="callback"></param>
        /// <param name="arguments"></param>
        public T Execute<T>(Protocal.ExecuteCallback<T> callback, params object[] arguments)
        {
            log.Debug("Execute ThreadId=" + System.Threading.Thread.CurrentThread.ManagedThreadId + " Method=" + callback.Method.Name);

            try
            {
                // The device is opened on first use and left open afterwards; only Dispose closes
                // it.
                if(!this.serialPort.IsOpen) this.serialPort.Open();

                //创建上下文对象
                var context = new CommContext(null, this, this.serialPort);
                // The context has no background worker, so progress reports from the callback are
                // dropped.
                return callback.Invoke(context, arguments);
            }
            catch (Exception ex)
            {
                log.Error("Device Error.", ex);
                // Each failure is logged here before it is passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// 执行方法回调
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="arguments"></param>
        public void Execute(Protocal.ExecuteCallback callback, params object[] arguments)
        {
            log.Debug("Execute ThreadId=" + System.Threading.Thread.CurrentThread.ManagedThreadId + " Method=" + callback.Method.Name);

            try
            {
                if(!this.serialPort.IsOpen) this.serialPort.Open();

                //创建上下文对象
                var context = new CommContext(null, this, this.serialPort);
                callback.Invoke(context, arguments);
            }
            catch (Exception ex)
            {
                log.Error("Device Error.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// 执行方法回调，有返回值
        /// </summary>
        /// <typeparam name="TAction"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public TResult DoAction<TAction, TResult>(params object[] arguments) where TAction : DeviceAction<TResult>
        {
            // Passes no worker, so the action cannot report progress and never sees a
            // cancellation.
            return this.DoAction<TAction, TResult>(null, arguments);
        }

        /// <summary>
        /// 执行方法回调，有返回值
        /// </summary>
        /// <typeparam name="TAction"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="bw"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public TResult DoAction<TAction, TResult>(IBackgroundWorker bw, params object[] arguments) where TAction : DeviceAction<TResult>
        {
            log.Debug("Execute ThreadId=" + System.Threading.Thread.CurrentThread.ManagedThreadId + " Action=" + typeof(TAction).Name);

            try
            {
                if (!this.serialPort.IsOpen) this.serialPort.Open();

                //创建上下文对象
                var context = new CommContext(bw, this, this.serialPort);

                // Creates a fresh action object for each call with Activator.CreateInstance, so
                // TAction needs a public parameterless constructor and keeps no state between
                // calls.
                return System.Activator.CreateInstance<TAction>().Execute(context, arguments);
            }
            catch (Exception ex)
            {
                log.Error("Device Error.", ex);
                throw ex;
            }
        }
        /// <summary>
        /// 执行方法回调
        /// </summary>
        /// <typeparam name="TAction"></typeparam>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public void DoAction<TAction>(params object[] arguments) where TAction : DeviceAction
        {
            // Same as the overload with a worker, but with none.
            this.DoAction<TAction>(null, arguments);
        }

        /// <summary>
        /// 执行方法回调
        /// </summary>
        /// <typeparam name="TAction"></typeparam>
        /// <param name="bw"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public void DoAction<TAction>(IBackgroundWorker bw, params object[] arguments) where TAction : DeviceAction
        {
            log.Debug("Execute ThreadId=" + System.Threading.Thread.CurrentThread.ManagedThreadId + " Action=" + typeof(TAction).Name);

            try
            {
                if (!this.serialPort.IsOpen) this.serialPort.Open();

                //创建上下文对象
                var context = new CommContext(bw, this, this.serialPort);

                System.Activator.CreateInstance<TAction>().Execute(context, arguments);
            }
            catch (Exception ex)
            {
                log.Error("Device Error.", ex);
                throw ex;
            }
        }
        #endregion

        #region [IRCP Protocal]

        /// <summary>
        /// 检查设备是否支持多段读写
        /// </summary>
        public bool CheckSupportedMultiRW()
        {
            // Runs through Execute, so the device is opened first; exceptions other than an
            // unsupported-request reply reach the caller.
            return this.Execute<bool>(this.CheckSupportedMultiRWInternal);
        }
        #endregion

        #endregion

        #region [System Info]

        /// <summary>
        /// 读取系统信息
        /// </summary>
        /// <returns></returns>
        public DeviceSystemInfo GetSystemInfo()
        {
            // Goes through DoAction without a worker; the read uses multi-block transfer when it
            // is enabled.
            return ReadSystemInfoAction.Execute(this);
        }

        /// <summary>
        /// 检查设备是否处于Bootloader模式
        /// </summary>
        /// <returns></returns>
        public bool IsBootLoader()
        {
            // Goes through DoAction without a worker and sends one plain request.
            return IsBootLoaderAction.Execute(this);
        }
        #endregion

        #region [Private Methods]

        
        /// <summary>
        /// Sends the request directly through MultiRead with a 5 s timeout and no retries. This way
        /// one unsupported probe does not repeat ten times. It takes the request lock like any
        /// other request on this instance.
        /// </summary>
        private bool CheckSupportedMultiRWInternal(CommContext context, params object[] arguments)
        {
            try
            {
                // The probe is the bare one-byte working-program request id, with no body.
                byte[] requestRawData = { (byte)MessageIds.GetWorkingProgramReq };
                AbstractResponseMessage response;
                lock (this.sendBuffer) response = this.baseProtocal.MultiRead(this.serialPort, MAX_BLOCK_LENGTH, requestRawData, requestRawData.Length, 5000, 0);
                // A reply that decodes to any other type is raised as a plain Exception.
                if (!(response is GetWorkingProgramResponseMessage)) throw new Exception("Response Error: RESP=" + response.Id);
                return true;
            }
            catch (DeviceException ex)
            {
                // BaseProtocal raises an error reply from the device as a DeviceException.
                // InvalidRequest means the block request itself was refused, so the answer is
                // false; any other error code is passed on.
                if (ex.ErrorCode == ErrorCodeEnum.InvalidRequest) return false;
                else throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Collects garbage after the probe, whether it succeeded or failed.
                GC.Collect();
            }
        }
        #endregion
    }
}
