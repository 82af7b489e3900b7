/*
 * Wraps a serial port as a request/response device: each request is packed into a frame and
 * written, and incoming frames are read until one carries the matching reply id or the error id.
 * The protocol-based constructor first probes the listed baud rates to find the device's current
 * rate. If that rate differs from PortSettings, it asks the device to switch and then checks the
 * new rate. Once the port is opened, a 200 ms timer sends a working-program query as a heartbeat
 * whenever no request has run for two seconds. It clears Valid when that query fails or the boot
 * mode changes. Request holds one lock while it uses the shared write and read buffers.
 */
using System;
using System.IO.Ports;
using System.Management;
using Brivono.RCPlus.Protocals;
using Brivono.RCPlus.Protocals.Messaging;
using System.Reflection;
using Common.Logging;
using Brivono.Utils;
using System.Threading;

namespace Brivono.RCPlus.IO
{
    /// <summary>
    /// The state of frame parser.
    /// </summary>
    public enum FrameParserState
    {
        Prefix1 = 0,
        Prefix2 = 1,
        LengthHigh = 2,
        LengthLow = 3,
        Content = 4,
        Counter = 5,
        Checksum = 6,
    }

    /// <summary>
    /// Serial port device wrapper class.
    /// This class is use for managing the device that interface is serial port.
    /// </summary>
    public class SerialPortDevice : IBaseDevice, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly BitFormatter formatter = new BitFormatter(false);

        private const int
            SECTOR_READ_INDEX = 1024,
            SECTOR_WRITE_INDEX = 0;

        private const byte
            START_BIT1 = 0,
            START_BIT2 = 1,
            LENGTH_HIGH = 2,
            LENGTH_LOW = 3,
            CONTENT = 4;

        private const byte PackSendId = 0;

        private readonly object lockedObj = new object();

        /// <summary>
        /// Tick count at the end of the last request; Request resends the 0xAA preamble after 10 s
        /// of quiet, and the heartbeat waits until 2 s have passed.
        /// </summary>
        private volatile int lastTimestamp;
        /// <summary>
        /// Set while Request holds the lock, so a heartbeat tick returns at once instead of queuing
        /// behind it.
        /// </summary>
        private volatile bool isRequesting;
        private readonly string portName;
        private readonly SerialPort drive;
        private readonly System.Timers.Timer timerRefresh;

        /// <summary>
        /// Holds one outgoing frame, which wraps the payload in six bytes of framing, so a payload
        /// may be at most 584 bytes.
        /// </summary>
        private readonly byte[] writeBuffer = new byte[600 - 10];
        /// <summary>
        /// Milliseconds ReadResponse waits overall for a reply, separate from the port's 1000 ms
        /// per-read timeout.
        /// </summary>
        private volatile int readTimeout = 5000;
        /// <summary>
        /// One-byte GetWorkingProgram request, used both to probe baud rates and as the heartbeat.
        /// </summary>
        private readonly byte[] dataIsBootloader = new byte[] { (byte)MessageIds.GetWorkingProgram };  //读取当前工作程序是normal还是boot
        private readonly BaseProtocal baseProtocal;
        private readonly FrameParser parser = new FrameParser();
        private readonly byte[] readBuffer = new byte[2048];
        /// <summary>
        /// Null until the first good heartbeat; afterwards it holds the boot mode last reported, so
        /// a change can be detected.
        /// </summary>
        private bool? isBootloader = null;
        /// <summary>
        /// Probe order for TrySetBaudRate; the first rate that answers is taken as the device's
        /// current one.
        /// </summary>
        private static SerialBaudRateEnum[] listValidBaudRates;

        /// <summary>
        /// initialize the serial port setting
        /// </summary>
        public static SerialPortSettings PortSettings { get; set; }

        static SerialPortDevice()
        {
            listValidBaudRates = new SerialBaudRateEnum[]
            {
                SerialBaudRateEnum.BaudRate_921600,
                SerialBaudRateEnum.BaudRate_9600,
                SerialBaudRateEnum.BaudRate_115200,
                SerialBaudRateEnum.BaudRate_460800,
                SerialBaudRateEnum.BaudRate_230400,
            };
            // Default target is 921600 baud, 8 data bits, no parity and two stop bits; the
            // instance constructor copies only data bits, parity and stop bits, and the baud rate
            // is reached through TrySetBaudRate.
            PortSettings = new SerialPortSettings(921600, 8, Parity.None, StopBits.Two);
        }

        public SerialPortDevice(BaseProtocal baseProtocal, string portName)
        {
            if (string.IsNullOrEmpty(portName))
                throw new ArgumentNullException("portName", "portName can not be empty.");

            this.baseProtocal = baseProtocal;

            this.portName = portName;
            // Starts at 921600; TrySetBaudRate overwrites BaudRate while probing.
            this.drive = new SerialPort(portName, 921600);
            this.drive.DataBits = PortSettings.DataBits;
            this.drive.Parity = PortSettings.Parity;
            this.drive.StopBits = PortSettings.StopBits;
            this.drive.ReadTimeout = 1000;   //read timeout 1000ms
            this.drive.WriteTimeout = 1000;  //write timeout 1000ms

            this.timerRefresh = new System.Timers.Timer();
            this.timerRefresh.Interval = 200;
            this.timerRefresh.AutoReset = true;
            this.timerRefresh.Elapsed += timerRefresh_Elapsed;
            this.timerRefresh.Stop();

            this.Valid = true;

            // Probing calls baseProtocal, so with a null protocol every check fails and this
            // throws. On success the port is left closed at the working rate, and Open must be
            // called before requests.
            if (!TrySetBaudRate())
            {
                log.Error("Failed to TrySetBaudRate.");
                throw new Exception("Failed to connect to device.");
            }
        }

        public bool Valid
        {
            get;
            private set;
        }

        private void timerRefresh_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Skips the tick while a request holds the port, and until two seconds have passed
            // since the last one, so the heartbeat only fills quiet periods.
            if (isRequesting)
                return;

            if (Environment.TickCount - lastTimestamp < 2000)
                return;

            byte[] dataResp = null;
            int responseLength = 0;
            try
            {
                Request(dataIsBootloader, dataIsBootloader.Length, out dataResp, out responseLength);
            }
            catch (Exception ex)
            {
                log.Error("Heartbeat error. PortName=" + this.portName, ex);
                Valid = false;
            }

            // A thrown request leaves dataResp null, so it also ends here; a good reply needs the
            // id 0xCB plus a mode byte.
            if (dataResp == null || dataResp.Length < 2 || dataResp[0] != (byte)MessageIds.GetWorkingProgram_Resp)
            {
                log.Error("Heartbeat response error. PortName=" + this.portName);
                Valid = false;
                return;
            }

            // Mode byte 0x01 means bootloader; any other value counts as the normal program.
            var _isBootloader = (dataResp[1] == 0x01);

            // The first good heartbeat only records the mode; later ones compare, and a flip means
            // the device restarted into the other program.
            if (isBootloader.HasValue)
            {
                if (isBootloader != _isBootloader)
                {
                    log.Error("Heartbeat error, Device has been reset. PortName=" + this.portName);
                    Valid = false;
                }
            }

            isBootloader = _isBootloader;
        }

        /// <summary>
        /// This constructor sets up no protocol, no heartbeat timer and no baud probing; Open,
        /// Close and Dispose then have no timer to start or stop.
        /// </summary>
        public SerialPortDevice(SerialPort drive)
        {
            if (drive == null)
                throw new ArgumentNullException("drive", "drive can not be empty.");

            this.portName = drive.PortName;
            this.drive = drive;

            this.drive.ReadTimeout = 1000;   //read timeout 1000ms
            this.drive.WriteTimeout = 1000;  //write timeout 1000ms
        }

        /// <summary>
        /// Timeout of the request result message.
        /// </summary>
        public int RequestTimeout
        {
            get { return readTimeout; }
            set { readTimeout = value; }
        }

        /// <summary>
        /// Returns true when baseProtocal.Request with the working-program query and a 100 ms
        /// timeout completes without throwing; any exception gives false. The port is closed on the
        /// way out, so callers reopen it as needed.
        /// </summary>
        private bool CheckDeviceBaudRate(SerialBaudRateEnum baudRate)
        {
            try
            {
                if (drive.IsOpen)
                    drive.Close();

                drive.BaudRate = SerialBaudRateHelper.GetBaudRate(baudRate);

                drive.Open();

                // Six 0xAA bytes and a 100 ms pause precede the query, the same preamble Request
                // sends after a long quiet period.
                drive.Write(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA }, 0, 6);
                System.Threading.Thread.Sleep(100);//等待设备重置

                baseProtocal.Request(this, this.dataIsBootloader, dataIsBootloader.Length, 100, 0);

                return true;    //success
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                try
                {
                    if (drive.IsOpen)
                        drive.Close();
                }
                catch (Exception) { }

                GC.Collect();
            }
        }

        /// <summary>
        /// Sends a SetBaudRate request at the port's current rate with a 2000 ms timeout. Only a
        /// SetBaudRateResponseMessage counts as success; any exception gives false, including one
        /// from reading Id on a null response.
        /// </summary>
        private static bool SetBaudRate(BaseProtocal baseProtocal, SerialPortDevice device, SerialBaudRateEnum baudRate)
        {
            AbstractResponseMessage response = null;

            try
            {
                var command = new SetBaudRateRequestMessage(baudRate);
                // The request is written into an 11-byte buffer, and only the count bytes it
                // reports are sent.
                var buffer = new byte[11];
                var count = command.WriteTo(buffer);
                response = baseProtocal.Request(device, buffer, count, 2000, 0);

                if (!(response is SetBaudRateResponseMessage))
                    throw new Exception("Response Error: RESP=" + response.Id);

                System.Threading.Thread.Sleep(100);//等待设备重置

                return true;

            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                response = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// 保存支持的波特率
        /// </summary>
        public static SerialBaudRateEnum[] ValidBaudRates
        {
            get { return listValidBaudRates; }
            set { listValidBaudRates = value; }
        }

        private bool TrySetBaudRate()
        {
            // Example: a PortSettings.BaudRate of 921600 maps to BaudRate_921600; if 921600 and
            // 9600 fail and 115200 answers, 115200 becomes origin and a switch is requested.
            SerialBaudRateEnum targetBaudRate = SerialBaudRateHelper.GetValue(PortSettings.BaudRate);
            SerialBaudRateEnum originBaudRate = default(SerialBaudRateEnum);

            //遍历所有波特率，找出设备当前波特率
            foreach (SerialBaudRateEnum baudRate in listValidBaudRates)
            {
                if (CheckDeviceBaudRate(baudRate))
                {
                    originBaudRate = baudRate;
                    break;
                }
            }

            // origin keeps default(SerialBaudRateEnum), numerically zero, when no listed rate
            // answered.
            if ((byte)originBaudRate == 0)  //获取不到设备的波特率
                return false;

            if (originBaudRate == targetBaudRate)    //设备当前波特率等于目标波特率
                return true;

            // CheckDeviceBaudRate closed the port but left BaudRate at the found rate, so the
            // switch command goes out at the device's current speed.
            if (!drive.IsOpen)     //串口关闭的，尝试打开
                drive.Open();

            //尝试设置目标波特率
            if (SetBaudRate(this.baseProtocal, this, targetBaudRate))
            {
                //成功设置了波特率
                if (CheckDeviceBaudRate(targetBaudRate))
                    return true;
                else
                {
                    //把设备恢复成原来的波特率
                    CheckDeviceBaudRate(originBaudRate);
                    return false;
                }
            }
            else
            {
                // When the switch request fails, the old rate is rechecked first; if that also
                // fails, the target rate is checked as a last attempt.
                if (CheckDeviceBaudRate(originBaudRate)) //当前波特率是正确的
                    return true;
                else
                    return CheckDeviceBaudRate(targetBaudRate);   //尝试最后一次连接
            }
        }

        #region IDevice members

        /// <summary>
        /// Starts the heartbeat only when the port really opened; an exception from drive.Open
        /// still propagates after the finally.
        /// </summary>
        public void Open()
        {
            if (isDisposing || isDisposed)
                throw new ObjectDisposedException("The device object is disposed.");

            try
            {
                drive.Open();
            }
            finally
            {
                if (drive.IsOpen)
                    timerRefresh?.Start();
            }
        }

        /// <summary>
        /// The heartbeat is stopped even when closing the port throws.
        /// </summary>
        public void Close()
        {
            if (isDisposing || isDisposed)
                throw new ObjectDisposedException("The device object is disposed.");

            try
            {
                drive.Close();
            }
            finally
            {
                timerRefresh?.Stop();
            }
        }

        private volatile bool isDisposed = false;
        private volatile bool isDisposing = false;

        /// <summary>
        /// Later calls return without touching the port, because isDisposed is set at the end; Open
        /// and Close throw ObjectDisposedException once disposal has started.
        /// </summary>
        public void Dispose()
        {
            if (isDisposing) return;

            isDisposing = true;

            if (isDisposed) return;

            try
            {
                if (drive.IsOpen)
                    drive.Close();

                drive.Dispose();
            }
            finally
            {
                // A tick already in flight can still run after the port is closed; its failed
                // request is caught by the heartbeat.
                timerRefresh?.Stop();
                timerRefresh?.Dispose();

                isDisposing = false;
                isDisposed = true;
            }
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        public bool IsOpen
        {
            get { return drive.IsOpen; }
        }

        #endregion

        #region IBaseDevice members

        /// <summary>
        /// Builds the frame as 0xF1, 14, a big-endian length equal to the whole frame size (count +
        /// 6), the payload, the PackSendId byte, then an XOR of all earlier bytes. Example: the
        /// one-byte query 0x4B gives F1 0E 00 07 4B 00 plus the checksum, and 7 is returned.
        /// </summary>
        private static int WriteToSendBuffer(byte[] writeBuffer, byte[] data, int count)
        {
            Array.Clear(writeBuffer, 0, writeBuffer.Length);

            writeBuffer[0] = 0xF1;
            writeBuffer[1] = 14;

            writeBuffer[2] = (byte)((count + 6 >> 8) & 0xFF);
            writeBuffer[3] = (byte)((count + 6) & 0xFF);

            for (var i = 0; i < count; i++)
                writeBuffer[4 + i] = data[i];

            writeBuffer[count + 4] = PackSendId;

            byte sum = 0;

            for (var i = 0; i < count + 5; i++)
                sum ^= writeBuffer[i];

            writeBuffer[count + 5] = sum;

            return count + 6;
        }

        /// <summary>
        /// Returns the last reply to the request parsed from the data read (id = request id | 0x80,
        /// or an error reply).
        /// </summary>
        private int ReadResponse(byte requestMessageId, out byte[] contentBuffer, int timeout)
        {
            // Drops partial frame state left from earlier reads, so only bytes from this call are
            // parsed.
            parser.Reset();
            Frame frame = null;
            var ticks = Environment.TickCount;
            while (true)
            {
                // The deadline is checked once per loop, and each read can block up to the port's
                // 1000 ms, so waiting can overrun timeout by about that much.
                if (Environment.TickCount - ticks > timeout)
                    throw new TimeoutException("Response timeout.");

                var read = 0;

                try
                {
                    read = drive.Read(readBuffer, 0, readBuffer.Length);
                    parser.Input(readBuffer, 0, read);
                }
                catch (TimeoutException)
                {
                    //超时忽略
                    continue;
                }
                catch (Exception ex)
                {
                    // After a non-timeout read error, read stays 0, so the check below turns it
                    // into an exception.
                    log.Error("drive read error.", ex);
                }

                if (read < 1)
                    throw new Exception("drive response is empty.");

                // For GetWorkingProgram (0x4B), frames starting with 0xCB or 0x29 match; when one
                // batch holds several matches, the last one wins.
                while (parser.Frames.Count > 0)
                {
                    var received = parser.Frames.Dequeue();
                    // Echoes of the request, empty frames and late replies to earlier requests are
                    // dropped and waiting continues.
                    if (received.Content.Length > 0 && (received.Content[0] == (byte)(requestMessageId | 0x80) || received.Content[0] == (byte)MessageIds.ERROR_CMD))
                        frame = received;
                }

                if (frame != null)
                    break;
            }

            // The returned content starts with the reply id, so callers read their data from index
            // 1.
            contentBuffer = frame.Content;
            return frame.Content.Length;
        }

        /// <summary>
        /// Sends data, whose first byte must be the message id, and waits for its reply. It makes
        /// retryCount + 1 attempts, treating a negative count as zero, and rethrows the last
        /// failure.
        /// </summary>
        public void Request(byte[] data, int count, out byte[] received, out int receivedCount, int retryCount = 0)
        {
            
            received = null;
            receivedCount = 0;

            lock (lockedObj)
            {
                isRequesting = true;
                try
                {
                    // After more than 10 s without a request, the 0xAA preamble and a 100 ms pause
                    // go out before the frame.
                    if (Environment.TickCount - lastTimestamp > 10 * 1000)
                    {
                        drive.Write(new byte[] { 0xAA, 0xAA, 0xAA, 0xAA, 0xAA, 0xAA }, 0, 6);
                        System.Threading.Thread.Sleep(100);//等待设备重置
                    }

                    var requestMessageId = data[0];
                    var length = WriteToSendBuffer(writeBuffer, data, count);
                    Exception exception = null;

                    if (retryCount < 0)
                        retryCount = 0;

                    for (var i = 0; i < (retryCount + 1); i++)
                    {
                        try
                        {
                            // Bytes left from an earlier request are dropped before the frame goes out.
                            drive.DiscardInBuffer();
                            drive.Write(this.writeBuffer, 0, length);
                            receivedCount = ReadResponse(requestMessageId, out received, RequestTimeout);

                            exception = null;
                            break;
                        }
                        catch (Exception ex)
                        {
                            exception = ex;
                        }
                    }
                    if (exception != null)
                        throw exception;
                }
                finally
                {
                    // Stamped even on failure, so the heartbeat keeps waiting two seconds after
                    // any request.
                    lastTimestamp = Environment.TickCount;
                    isRequesting = false;
                }
            }
        }

        #endregion
    }
}
