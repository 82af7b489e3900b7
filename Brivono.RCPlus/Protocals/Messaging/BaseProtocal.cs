/*
 * Sends encoded request packets over a device and turns the reply bytes back into typed response
 * messages. The first reply byte selects the message class from an id-to-type table filled at
 * construction and adjustable through SetMessageType. Error replies become DeviceLicenseException
 * or DeviceException. MultiWrite and MultiRead move payloads in blocks: each transfer takes a new
 * one-byte session id and encodes every block into this instance's own send buffer. Each block is
 * sent through Request, so block replies get the same error handling as plain ones. Protocal calls
 * these methods only while it holds its own send-buffer lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Common.Logging;
using Brivono.RCPlus.IO;

namespace Brivono.RCPlus.Protocals.Messaging
{

    /// <summary>
    /// 协议控制器
    ///
    /// 把协议的发送、接收、打包、解包过程聚合在一起，简化调用
    ///
    /// 因为不同设备可能支持不同的Message，因此控制器不是ProtocolBase的具体设备相关子类，通过设置不同的Message类型实现设备协议的相同化
    /// </summary>
    public class BaseProtocal
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 记录Message类型
        /// </summary>
        private readonly Dictionary<Brivono.RCPlus.MessageIds, Type> dicTypes = new Dictionary<Brivono.RCPlus.MessageIds, Type>();
        private readonly byte[] sendBuffer = new byte[2048];
        /// <summary>
        /// Byte counter for session ids; it wraps from 255 back to 0.
        /// </summary>
        private volatile byte latestSessionId;

        /// <summary>
        /// 构造一个协议控制器
        /// </summary>
        /// <param name="dicTypes"></param>
        public BaseProtocal(IDictionary<Brivono.RCPlus.MessageIds, Type> dicTypes)
        {
            // Entries are copied, so later SetMessageType calls do not change the caller's
            // dictionary.
            foreach (var entry in dicTypes)
            {
                this.dicTypes.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// 发送请求并等待返回响应消息
        /// </summary>
        /// <param name="com"></param>
        /// <param name="requestBuffer">请求数据报</param>
        /// <param name="requestLength">数据报长度</param>
        /// <param name="TimeOut"></param>
        /// <param name="retryCount">尝试次数</param>
        /// <returns>响应的消息</returns>
        public AbstractResponseMessage Request(IBaseDevice com, byte[] requestBuffer, int requestLength, int TimeOut, int retryCount = 0)
        {
            // The timeout is set on the device itself and stays there for later calls.
            com.RequestTimeout = TimeOut;

            byte[] data;
            int length;
            com.Request(requestBuffer, requestLength, out data, out length, retryCount);

            // Parsing comes before the error check; a reply whose first byte is not in the table
            // throws NotSupportedException here.
            AbstractResponseMessage response = this.FromBuffer(data, length);
            if (response is ErrorMessage)
            {
                var errorCode = (ErrorCodeEnum)(response as ErrorMessage).ErrorCode;

                // These four codes raise DeviceLicenseException; any other error code raises
                // DeviceException.
                if (errorCode == ErrorCodeEnum.APIIsNotLicensed ||
                    errorCode == ErrorCodeEnum.APIVersionIncompatible ||
                    errorCode == ErrorCodeEnum.InvalidChecksum ||
                    errorCode == ErrorCodeEnum.InvalidPassword)
                {
                    throw new DeviceLicenseException(errorCode);
                }

                throw new DeviceException(errorCode);
            }

            data = null;

            return response;
        }

        /// <summary>
        /// Raises the device error that a multi-block reply wraps, as Request does for a plain one.
        /// </summary>
        private static void ThrowIfError(AbstractResponseMessage response)
        {
            // A null response, which MultiWrite passes for an empty block reply, is not an
            // ErrorMessage, so the method returns quietly.
            if (!(response is ErrorMessage)) return;

            var errorCode = (ErrorCodeEnum)(response as ErrorMessage).ErrorCode;
            if (errorCode == ErrorCodeEnum.APIIsNotLicensed ||
                errorCode == ErrorCodeEnum.APIVersionIncompatible ||
                errorCode == ErrorCodeEnum.InvalidChecksum ||
                errorCode == ErrorCodeEnum.InvalidPassword)
            {
                throw new DeviceLicenseException(errorCode);
            }

            throw new DeviceException(errorCode);
        }

        /// <summary>
        /// 设置消息类型
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        public void SetMessageType(Brivono.RCPlus.MessageIds id, Type type)
        {
            // Replaces the type for an existing id or adds a new one; later replies with that id
            // are parsed with the new type.
            if (this.dicTypes.ContainsKey(id))
            {
                this.dicTypes[id] = type;
            }
            else
            {
                this.dicTypes.Add(id, type);
            }
        }
        internal AbstractResponseMessage FromBuffer(byte[] buffer, int length)
        {
            // An empty reply cannot hold an id, so it is refused before indexing.
            if (length < 1) throw new ArgumentException("length 长度不足。", "length");

            var id = (Brivono.RCPlus.MessageIds)buffer[0];
            if (!this.dicTypes.ContainsKey(id))
            {
                throw new NotSupportedException("Not Supported MessageID [ID=0x" + ((byte)id).ToString("X2") + "].");
            }

            // The registered type is created with its parameterless constructor and fills itself
            // from the body. The body starts after the id byte and is length - 1 bytes long.
            AbstractResponseMessage responseMessage = Activator.CreateInstance(this.dicTypes[id]) as AbstractResponseMessage;
            responseMessage.ReadBody(buffer, 1, length - 1);

            return responseMessage;
        }

        /// <summary>
        /// 向支持多段写入的设备传输大数据包
        /// </summary>
        /// <param name="serialPort">串口</param>
        /// <param name="blockSize">每段长度</param>
        /// <param name="requestData">数据</param>
        /// <param name="requestDataLength"></param>
        /// <param name="timeOut"></param>
        /// <param name="retryCount">重试次数</param>
        /// <returns></returns>
        public AbstractResponseMessage MultiWrite(IBaseDevice serialPort, ushort blockSize, byte[] requestData, int requestDataLength, int timeOut, int retryCount = 0)
        {
            // One session id covers every block of this transfer; the counter then moves on for
            // the next transfer.
            byte sessionId = this.latestSessionId;
            this.latestSessionId = (byte)(sessionId + 1);

            AbstractResponseMessage response = null;
            try
            {
                int offset = 0;//记录当前已发送的字节数
                while (true)
                {
                    int blockLength = 0;
                    // Once the whole payload is sent, blockLength stays 0 and an empty block is
                    // sent to mark the end.
                    if (requestDataLength - offset > 0)
                    {
                        // Example: 300 bytes with blockSize 128 go out as blocks of 128, 128 and
                        // 44 at positions 0, 128 and 256. An empty block at 300 follows unless a
                        // wrapped reply arrived first.
                        blockLength = Math.Min(blockSize, requestDataLength - offset);
                    }

                    // The position is the byte offset cast to ushort, so only its low 16 bits are
                    // sent.
                    var request = new MultiWriteRequestMessage(sessionId, (ushort)offset, requestData, offset, blockLength);
                    int length = request.WriteTo(this.sendBuffer);
                    var blockResponse = this.Request(serialPort, this.sendBuffer, length, timeOut, retryCount);
                    if (!(blockResponse is MultiWriteResponseMessage)) throw new Exception("Response Error: RESP=" + blockResponse.Id);

                    #region [Compatible MultiWriteResponseMessage]
                    {
                        // A block reply is empty until the last block; that one wraps the complete
                        // inner response packet, which is parsed with this instance's type table.
                        var commResp = (blockResponse as MultiWriteResponseMessage).Response;
                        response = (commResp == null || commResp.Length == 0) ? null : this.FromBuffer(commResp, commResp.Length);
                        ThrowIfError(response);
                    }
                    #endregion

                    // Stops after an empty block or as soon as an inner response arrives; if the
                    // device never wraps one, the method returns null.
                    if (blockLength < 1 || response != null) break;
                    offset += blockLength;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // Every failure, device error replies included, is logged before it is rethrown.
                throw ex;
            }
            finally
            {
                GC.Collect();
            }
            return response;
        }
        /// <summary>
        /// 从支持多段读取的设备读取大数据包
        /// </summary>
        /// <param name="serialPort"></param>
        /// <param name="blockSize"></param>
        /// <param name="requestData"></param>
        /// <param name="requestDataLength"></param>
        /// <param name="timeOut"></param>
        /// <param name="retryCount"></param>
        /// <returns></returns>
        public AbstractResponseMessage MultiRead(IBaseDevice serialPort, ushort blockSize, byte[] requestData, int requestDataLength, int timeOut, int retryCount = 0)
        {
            byte sessionId = this.latestSessionId;
            this.latestSessionId = (byte)(sessionId + 1);

            AbstractResponseMessage response = null;
            AbstractRequestMessage request = null;

            try
            {
                byte[] responsePacket = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    bool isFirst = true;
                    while (true)
                    {
                        int length;
                        if (isFirst)
                        {
                            // Only the first block request carries the encoded request; later ones
                            // give just the session, the position reached and the block size.
                            request = new MultiReadRequestMessage(sessionId, (ushort)ms.Length, blockSize, requestData, 0, requestDataLength);
                            isFirst = false;
                        }
                        else
                        {
                            // The position is the number of bytes received so far, e.g. 128 after
                            // one full block.
                            request = new MultiReadRequestMessage(sessionId, (ushort)ms.Length, blockSize);
                        }

                        length = request.WriteTo(this.sendBuffer);
                        var blockResponse = this.Request(serialPort, this.sendBuffer, length, timeOut, retryCount);
                        if (!(blockResponse is MultiReadResponseMessage)) throw new Exception("Response Error: RESP=" + blockResponse.Id);

                        var data = (blockResponse as MultiReadResponseMessage).Data;

                        if (data != null) ms.Write(data, 0, data.Length);
                        // A short or empty block ends the read. Example: replies of 128, 128 and
                        // 40 bytes stop after the third, giving 296 bytes. Had the total been
                        // exactly 256, a third request would be sent and its empty reply would end
                        // the loop.
                        if (data == null || data.Length < blockSize) break;
                    }

                    // The joined blocks form one complete reply packet, id byte first, parsed with
                    // the same type table.
                    responsePacket = ms.ToArray();
                }

                // If no block held data, the packet is empty and FromBuffer rejects it with
                // ArgumentException.
                response = this.FromBuffer(responsePacket, responsePacket.Length);
                ThrowIfError(response);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                throw ex;
            }
            finally
            {
                request = null;
                GC.Collect();
            }

            return response;
        }
    }
}
