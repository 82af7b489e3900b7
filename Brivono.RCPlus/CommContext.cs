/*
 * Wraps a Protocal, the device it talks to and an optional background worker into the object every
 * device action receives. Actions send messages through it, and each call forwards to Protocal,
 * which serializes requests on its send buffer and chooses between a single packet and a
 * multi-block transfer. The generic helpers also check that the reply id matches the id the
 * request expects, then return the reply's Data. Progress and cancellation go to the worker, or do
 * nothing when no worker was given.
 */
using System;
using System.Reflection;
using Common.Logging;
using Brivono.RCPlus.IO;
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 通讯上下文
    /// </summary>
    public class CommContext
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly Protocal protocal;
        protected readonly IBaseDevice serialPort;
        /// <summary>
        /// Null when the context comes from Execute or from a DoAction overload without a worker;
        /// ReportProgress and CancellationPending test for that instead of failing.
        /// </summary>
        protected readonly IBackgroundWorker bw;

        #region [Constructors]

        /// <summary>
        /// 构造通讯上下文对象
        /// </summary>
        /// <param name="bw"></param>
        /// <param name="protocal"></param>
        /// <param name="serialPort"></param>
        public CommContext(IBackgroundWorker bw, Protocal protocal, IBaseDevice serialPort)
        {
            this.bw = bw;
            this.protocal = protocal;
            this.serialPort = serialPort;
        }

        /// <summary>
        /// 构造通讯上下文对象
        /// </summary>
        /// <param name="protocal"></param>
        /// <param name="serialPort"></param>
        public CommContext(Protocal protocal, IBaseDevice serialPort)
            : this(null, protocal, serialPort)
        {
        }

        #endregion

        #region [方法]


        #region [RequestToDevice]
        /// <summary>
        /// 发送请求到设备
        /// </summary>
        /// <param name="type"></param>
        /// <param name="request">请求消息</param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public AbstractResponseMessage Request(RequestType type, AbstractRequestMessage request, int timeOut)
        {
            // Returns the reply as parsed, without comparing its id to request.ResponseId;
            // BaseProtocal has already turned device error replies into exceptions.
            return this.protocal.Request(this.serialPort, type, request, timeOut);
        }
        /// <summary>
        /// 大数据量连续传输请求
        /// </summary>
        /// <param name="requestData"></param>
        /// <param name="requestDataLength"></param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public AbstractResponseMessage RequestLargeWrite(byte[] requestData, int requestDataLength, int timeOut)
        {
            // The bytes are sent as given, not encoded from a message. They go out in blocks only
            // when both Protocal.AllowMultiReadWrite and Protocal.IsSupportedMultiRW are true;
            // otherwise they go as one plain request.
            return this.protocal.Request(this.serialPort, RequestType.LargeWrite, requestData, requestDataLength, timeOut);
        }
        #endregion

        #region [RequestToDevice and IsInvaid]
        /// <summary>
        /// Shared by Request&lt;T&gt; and LargeRead&lt;T&gt;: sends through Protocal, requires the
        /// reply id to equal the id the request expects, and returns only the reply's Data object.
        /// </summary>
        private object Request(AbstractRequestMessage request, RequestType type, int timeOut)
        {
            AbstractResponseMessage response = null;
            try
            {
                response = this.protocal.Request(this.serialPort, type, request, timeOut);
                // Any other reply kind, for example a response to a different request, is logged
                // and raised as a plain Exception.
                if (response.Id != request.ResponseId)
                {
                    string msg = string.Format("Response Error. RequestId=0x{0:X2}, ResponseId=0x{1:X2}.", request.Id, response.Id);

                    log.Error(msg);
                    throw new Exception(msg);
                }

                // Returns the base Data object; the callers cast it with as, so a value of an
                // unexpected type becomes null instead of an error.
                return response.Data;
            }
            finally
            {
                request = null;
                response = null;
                // Runs a full garbage collection after every request, whether it returned or
                // threw.
                GC.Collect();
            }
        }
        /// <summary>
        /// 发送请求到设备
        /// </summary>
        /// <param name="request">请求消息</param>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        public T Request<T>(AbstractRequestMessage request, int timeOut)
            where T : class
        {
            return this.Request(request, RequestType.Normal, timeOut) as T;
        }
        /// <summary>
        /// 大数据量连续传输请求
        /// </summary>
        public T LargeRead<T>(AbstractRequestMessage request, int timeOut)
            where T : class
        {
            // Reads block by block only when Protocal enables multi-block transfer; otherwise this
            // is the same single request as Request<T>.
            return this.Request(request, RequestType.LargeRead, timeOut) as T;
        }
        /// <summary>
        /// 大数据量连续传输请求
        /// </summary>
        public void LargeWrite(AbstractRequestMessage request, int timeOut)
        {
            AbstractResponseMessage response = null;
            try
            {
                // Encodes the message first, then writes it in blocks or as one request; only the
                // reply id is checked and nothing is returned.
                response = this.protocal.RequestLargeWrite(this.serialPort, request, timeOut);
                if (response.Id != request.ResponseId)
                {
                    string msg = string.Format("Response Error. RequestId=0x{0:X2}, ResponseId=0x{1:X2}.", request.Id, response.Id);

                    log.Error(msg);
                    throw new Exception(msg);
                }
            }
            finally
            {
                request = null;
                response = null;
            }
        }
        #endregion
        #region [System/User Action]

        /// <summary>
        /// 报告进度
        /// </summary>
        /// <param name="percentProgress">进度</param>
        /// <param name="message"></param>
        public void ReportProgress(int percentProgress, string message)
        {
            // With no worker there is nowhere to report to, so the call is ignored.
            if (this.bw == null) return;

            this.bw.ReportProgress(percentProgress, message);
        }

        /// <summary>
        /// 后台中断取消命令
        /// </summary>
        public bool CancellationPending
        {
            get
            {
                // Without a worker this always reports false.
                if (this.bw == null) return false;

                return this.bw.CancellationPending;
            }
        }
        #endregion
        #endregion

        #region [Public Properties]

        /// <summary>
        /// 判断是否显示带宽
        /// </summary>
        public bool BandwidthVisible
        {
            get
            {
                // Returns false when no protocol was supplied; Execute and DoAction always pass
                // one.
                if (this.protocal == null) return false;

                return this.protocal.BandwidthVisible;
            }
        }

        /// <summary>
        /// 判断是否串口设备
        /// </summary>
        public bool IsUART { get { return this.serialPort is SerialPortDevice; } }

        /// <summary>
        /// Protocal
        /// </summary>
        public Protocal Protocal { get { return this.protocal; } }
        #endregion
    }
}
