/*
 * Sends requests to a disk drive and reads the replies through raw sectors. Request builds a frame
 * with WriteToSendBuffer and writes it to sector 0. TransportLayerReceivePacket then dumps sector
 * 1024 over and over until the sector holds a frame followed by five 0x0D bytes. DealReadBuffer
 * checks that frame's XOR checksum and copies out its payload. Both directions use one layout: F1
 * 0E, a big-endian length counting every byte from F1 through the checksum, the payload, an id
 * byte, the checksum, then five 0x0D. A lock keeps each write-then-read pair together.
 */
#region Using Directives

using System;
using System.Diagnostics;

using System.Reflection;
using System.Threading;
using Common.Logging;
using Brivono.Utils;

#endregion

namespace Brivono.RCPlus.IO
{
    /// <summary>
    /// USB虚拟磁盘，使用文件扇区通讯.
    /// </summary>
    public class DiskDriveDevice : IBaseDevice, IDisposable
    {

        #region 变量和常量

        // 读
        private const int SECTOR_READ_INDEX = 1024;

        // 写
        private const int SECTOR_WRITE_INDEX = 0;

        /// <summary>
        /// Byte offsets of the frame fields: the two start bytes at 0 and 1, the high and low
        /// length bytes at 2 and 3, and the first payload byte at 4.
        /// </summary>
        private const byte START_BIT1 = 0;

        private const byte START_BIT2 = 1;

        private const byte LENGTH_HIGH = 2;

        private const byte LENGTH_LOW = 3;

        private const byte CONTENT = 4;

        /// <summary>
        /// Id byte written right after the payload of every outgoing frame; it counts toward both
        /// the length field and the checksum.
        /// </summary>
        private const byte PackSendId = 0;

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly BitFormatter formatter = new BitFormatter(false);
        private readonly string portName;
        private readonly DiskDrive drive;
        /// <summary>
        /// Response timeout in milliseconds, compared against a Stopwatch on every polling pass;
        /// volatile so a value set through RequestTimeout on one thread is seen by Request running
        /// on another.
        /// </summary>
        private volatile int readTimeout = 5000;
        /// <summary>
        /// Held for a whole Request so one caller's sector write and reply polling are not
        /// interleaved with another caller's.
        /// </summary>
        private readonly object lockObj = new object();

        #endregion 变量和常量

        #region Constructors

        /// <summary>
        /// 初始化类 <see cref="DiskDriveDevice"/>.
        /// </summary>
        /// <param name="portName">磁盘设备ID</param>
        public DiskDriveDevice(string portName)
        {
            // A null or empty id is rejected before any drive lookup takes place.
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentNullException("portName", "portName can not be empty.");
            }

            this.portName = portName;
            drive = DiskDrive.GetDrive(portName);
        }

        /// <summary>
        /// 初始化类 <see cref="DiskDriveDevice"/>.
        /// </summary>
        public DiskDriveDevice(DiskDrive drive)
        {
            if (drive == null)
            {
                throw new ArgumentNullException("drive", "drive can not be empty.");
            }

            // The id is taken from the given drive so both constructors fill the same two fields.
            this.portName = drive.DeviceId;
            this.drive = drive;
        }

        #endregion Constructors

        #region 方法

        public DiskDrive Drive
        {
            get { return drive; }
        }

        public int RequestTimeout
        {
            get
            {
                return readTimeout;
            }
            set
            {
                readTimeout = value;
            }
        }

        public virtual bool Valid
        {
            get
            {
                return true;
            }
        }

        #region IDisposable 成员

        /// <summary>
        /// Open, Close and Dispose have empty bodies. Every Request reaches the drive through its
        /// sector calls, so there is no open state to track, and IsOpen and Valid both report true.
        /// </summary>
        public void Open()
        {
        }

        /// <summary>
        /// 释放资源.
        /// </summary>
        public void Dispose()
        {
        }

        public void Close()
        {

        }

        /// <summary>
        /// Device open state.
        /// </summary>
        public bool IsOpen
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// Builds an outgoing frame at the start of writeBuffer and returns its total size, DataCnt
        /// + 11. writeBuffer must hold at least that many bytes and DataArray at least DataCnt
        /// bytes, or an index goes out of range. Example: DataCnt 3 gives the length bytes 00 09,
        /// payload at 4 to 6, the id at 7, the checksum at 8 and 0x0D at 9 through 13; the method
        /// returns 14.
        /// </summary>
        private static int WriteToSendBuffer(byte[] writeBuffer, byte[] DataArray, int DataCnt)
        {
            //Reset send buffer.
            Array.Clear(writeBuffer, 0, writeBuffer.Length);
            // Start bytes F1 0E; the reply side looks for the same pair at the start of its
            // sector.
            writeBuffer[0] = 0xF1;
            writeBuffer[1] = 0x0E;

            // The length is DataCnt + 6: four header bytes, the payload, the id and the checksum,
            // i.e. every byte before the 0x0D run, stored high byte first.
            writeBuffer[2] = (byte)(((DataCnt + 6) >> 8) & 0xFF);
            writeBuffer[3] = (byte)((DataCnt + 6) & 0xFF);//长度=应用数据包长度+校验长度

            for (int t = 0; t < DataCnt; t++)
            {
                writeBuffer[4 + t] = DataArray[t];
            }

            writeBuffer[DataCnt + 4] = PackSendId;//Id  暂时设置为0

            //Caculate checksum.
            byte Checksum = 0;
            // XOR of every byte from F1 through the id. Storing it makes the XOR of the whole
            // frame, checksum included, equal 0, which is the test DealReadBuffer applies.
            for (int t = 0; t < DataCnt + 5; t++)
            {
                Checksum = (byte)(Checksum ^ writeBuffer[t]);
            }
            writeBuffer[DataCnt + 5] = Checksum;
            // Five 0x0D bytes end the frame; the receiving side locates a complete frame in its
            // sector by such a run.
            writeBuffer[DataCnt + 6] = 0x0D;
            writeBuffer[DataCnt + 7] = 0x0D;
            writeBuffer[DataCnt + 8] = 0x0D;
            writeBuffer[DataCnt + 9] = 0x0D;
            writeBuffer[DataCnt + 10] = 0x0D;

            return DataCnt + 11;
        }

        /// <summary>
        /// Polls the response sector until it holds a complete frame, then decodes it into
        /// ContentBuff and returns DealReadBuffer's result. The timeout is checked only at the top
        /// of each pass, so a single slow DumpSector can run past it. A sector read that throws, or
        /// returns less than a full sector, ends the call with an exception rather than another
        /// pass.
        /// </summary>
        private int TransportLayerReceivePacket(byte[] ContentBuff, int timeout)
        {
            byte[] DataReceiveBuffer = null;

            int readCount = 0;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            while (true)
            {
                if (sw.ElapsedMilliseconds > timeout)
                {
                    throw new TimeoutException("Response timeout.");
                }

                readCount = 0;
                try
                {
                    // The whole sector is read on every pass, and a reply is recognised only when
                    // its F1 sits at byte 0 of that sector.
                    DataReceiveBuffer = drive.DumpSector(SECTOR_READ_INDEX);
                }
                catch (System.Exception)
                {
                    log.Error("读取扇区时出错。");
                    DataReceiveBuffer = null;
                }
                if (DataReceiveBuffer == null || DataReceiveBuffer.Length < drive.BytesPerSector)
                {
                    throw new Exception("Failed to read device data.");
                }

                //启动位检查
                if (DataReceiveBuffer[0] != 0xF1)
                {
                    // A sector that does not start with F1 0E is read again at once, without the 3
                    // ms pause used when the terminator is missing.
                    continue;
                }

                if (DataReceiveBuffer[1] != 0x0E)
                {
                    continue;
                }

                //协议长度检查
                int PackLength = (DataReceiveBuffer[LENGTH_HIGH] << 8) | DataReceiveBuffer[LENGTH_LOW];
                // A zero length is skipped. A length at or past the sector size leaves the scan
                // below with nothing to check, so polling goes on until the timeout.
                if (PackLength < 1)
                {
                    continue;
                }

                //长度是否满足协议包
                bool bFind = false;
                // The run follows the frame (0x0D bytes inside the payload are data). The scan
                // stops 4 bytes before the end, so i + 4 always stays inside the sector.
                for (int i = PackLength; i < DataReceiveBuffer.Length - 4; i++)
                {
                    if (DataReceiveBuffer[i] == 0x0D && DataReceiveBuffer[i + 1] == 0x0D && DataReceiveBuffer[i + 2] == 0x0D && DataReceiveBuffer[i + 3] == 0x0D && DataReceiveBuffer[i + 4] == 0x0D)//5个0x0D
                    {
                        bFind = true;
                        // readCount is the index of the last 0x0D in the run. Because the scan
                        // starts at PackLength, readCount is at least PackLength + 4.
                        // DealReadBuffer finishes on the byte at index PackLength, so that byte is
                        // always inside its range. Example: length 9 with the run at 9 gives
                        // readCount 13.
                        readCount = i + 4;
                        break;
                    }
                }

                if (bFind == true)
                {
                    // 获得够一个包的数据
                    break;
                }
                else
                {
                    // 没有够的数据，继续等待数据
                    Thread.Sleep(3);
                    continue;
                }
            }
            // 处理数据
            return DealReadBuffer(DataReceiveBuffer, readCount, ContentBuff);
        }

        /// <summary>
        /// A byte-level state machine. It finds F1 0E, reads the length (high byte must be below
        /// 3), then collects bytes until the length is reached. Once the XOR of everything is 0,
        /// it copies PackLength - 2 bytes starting after the header into ContentBuff. It returns
        /// PackLength - 6, the payload length, or 0 if readCount runs out first.
        /// </summary>
        private static int DealReadBuffer(byte[] ReadBuff, int readCount, byte[] ContentBuff)
        {
            // 监视协议头，协议长度，判断Content结束，利用I-CODE的数据有效性判断机制
            int i = 0, ReceiveCount = 0;
            byte ucReceiveData;
            // Scratch copy of the frame. Its 2000 bytes exceed the largest length the state 2
            // check allows (0x2FF, 767). Bytes past the collected frame remain 0.
            byte[] _TransLayerBuffAry = new byte[2000];
            int ucReceiveState = 0;
            byte ucChecksum = 0;
            Int16 PackLength = 0;
            int Count0x0D = 0;
            bool flag_0x0D = false;
            i = 0;
            while (i != readCount)
            {
                ucReceiveData = ReadBuff[i];
                switch (ucReceiveState)
                {
                    case 0:
                        if (ucReceiveData == 0xF1)
                        {
                            _TransLayerBuffAry[0] = ucReceiveData;
                            ucChecksum = ucReceiveData;
                            ReceiveCount = 1;
                            ucReceiveState++;
                        }
                        break;
                    case 1:
                        if (ucReceiveData == 0x0E)
                        {
                            _TransLayerBuffAry[ReceiveCount] = ucReceiveData;
                            ucChecksum ^= ucReceiveData;
                            ReceiveCount++;
                            ucReceiveState++;
                        }
                        else
                        {
                            ReceiveCount = 0;
                            ucReceiveState = 0;
                        }
                        break;
                    case 2:
                        // A high length byte of 3 or more is rejected. This caps PackLength at
                        // 0x2FF, so the Int16 arithmetic cannot overflow.
                        if (ucReceiveData < 0x03)
                        {
                            _TransLayerBuffAry[ReceiveCount] = ucReceiveData;
                            PackLength = (Int16)(ucReceiveData * 0x100);
                            ucChecksum ^= ucReceiveData;
                            ReceiveCount++;
                            ucReceiveState++;
                        }
                        else
                        {
                            ReceiveCount = 0;
                            ucReceiveState = 0;
                        }
                        break;
                    case 3:
                        {
                            _TransLayerBuffAry[ReceiveCount] = ucReceiveData;
                            PackLength = (Int16)(PackLength + ucReceiveData);
                            ucChecksum ^= ucReceiveData;
                            ReceiveCount++;
                            ucReceiveState++;
                            break;
                        }
                    case 4:
                        // The frame ends when ReceiveCount reaches PackLength; 0x0D bytes inside
                        // the payload are data.
                        if (ReceiveCount != PackLength)
                        {
                            if (ReceiveCount >= _TransLayerBuffAry.Length)
                            {
                                throw new FormatException("Incomplete frame data.");
                            }
                            _TransLayerBuffAry[ReceiveCount] = ucReceiveData;
                            if (flag_0x0D == true)
                            {
                                if (ucReceiveData == 0x0D)
                                {
                                    Count0x0D++;
                                }
                                else
                                {
                                    flag_0x0D = false;
                                    Count0x0D = 0;
                                }
                            }
                            else
                            {
                                if (ucReceiveData == 0x0D)
                                {
                                    flag_0x0D = true;
                                    Count0x0D = 1;
                                }
                            }

                            ReceiveCount++;
                            ucChecksum ^= ucReceiveData;
                        }
                        else
                        {
                            // Reached on the byte right after the checksum, which is index
                            // PackLength when the frame starts at 0. For a frame built as
                            // WriteToSendBuffer does, the XOR over all its bytes is 0.
                            if (ucChecksum != 0)
                            {
                                throw new FormatException("Incomplete frame data.");
                            }
                            else
                            {
                                //协议检查
                                if (PackLength - 2 > ContentBuff.Length || PackLength + 2 > _TransLayerBuffAry.Length)
                                {
                                    throw new FormatException("Incomplete frame data.");
                                }

                                // Example: PackLength 9 copies 7 bytes from index 4. These are the
                                // three payload bytes, the id, the checksum and two zeros. The
                                // method returns 3, so the returned count covers only the payload.
                                for (int p = 0; p < PackLength - 2; p++)
                                {
                                    ContentBuff[p] = _TransLayerBuffAry[p + 4];
                                }
                                return (PackLength - 6);
                            }
                        }
                        break;
                }
                i++;
            }

            // Reached when readCount is used up before a header is found or before the frame is
            // complete; Request treats this 0 as an error.
            return 0;
        }


        /// <summary>
        /// 发送请求并读取响应.
        /// </summary>
        /// <param name="data"></param>
        public void Request(byte[] data, int count, out byte[] received, out int receivedCount, int retryCount = 0)
        {

            lock (lockObj)
            {
                // Sized 2048, above the at most 765 bytes (767 - 2) that DealReadBuffer can copy,
                // so its size check passes for any length that got through state 2.
                received = new byte[2048];

                log.Debug("BaseProtocal: 正在写入数据...");
                // A full sector is built and written; the bytes after the frame are the zeros left
                // by Array.Clear.
                var sendBuff = new byte[drive.BytesPerSector];
                var sendCount = WriteToSendBuffer(sendBuff, data, count);
                // The reply is awaited by polling sector 1024 right after this write; the lock
                // held here keeps another Request from overwriting sector 0 meanwhile.
                drive.WriteSector(SECTOR_WRITE_INDEX, sendBuff);

                log.Debug("BaseProtocal: 写入完成，正在读取数据...");
                int result = TransportLayerReceivePacket(received, this.RequestTimeout);
                log.Debug("BaseProtocal: 读取完成，result=" + result);
                // -1 comes back when the reply declares length 5 (5 - 6). A real timeout is thrown
                // inside TransportLayerReceivePacket instead of being returned here.
                if (result == -1)
                {
                    throw new TimeoutException("Response timeout.");
                }

                // 0 covers both a frame that ran out before completing and a valid frame of length
                // 6 with an empty payload, so an empty reply is also raised as an error.
                if (result <= 0)
                {
                    throw new Exception("Communication error: " + result.ToString("X2"));
                }

                receivedCount = result;
            }
        }

        #endregion 方法

    }
}
