/*
 * Wraps one physical disk that WMI reports as a Win32_DiskDrive and gives raw sector and track
 * access to it. GetDrive and GetDriveList query WMI and build instances through
 * FromManagementObject, which takes a snapshot of model, size, sector size, partition count and
 * drive letters at that moment. DumpSector, WriteSector and DumpTrack each open the device path
 * held in DeviceId with CreateFile, position the handle with Seek, transfer one block and close
 * the handle in a finally block, so no handle is kept between calls. Format works on the volume
 * behind the first collected drive letter. The Get* methods run a new WMI query on every call
 * instead of reading the snapshot.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Threading;
using System.Diagnostics;
using Brivono.Utils;
using System.Reflection;
using Common.Logging;

#endregion

namespace Brivono.RCPlus.IO
{
    public class DiskDrive
    {
        #region 变量和常量

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// GetDriveList compares Model against this string exactly when onlyESS is true, so a model
        /// string that differs in any way filters the drive out.
        /// </summary>
        public const string DEVICE_MODEL = "Brivono Disk USB Device";

        /// <summary>
        /// The WMI DeviceID, also used unchanged as the file name for CreateFile, so every read and
        /// write opens this device path; it is set only by the constructor.
        /// </summary>
        private readonly string deviceId;
        #endregion

        #region 方法
        private const short FILE_ATTRIBUTE_NORMAL = 0x80;
        private const short INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// DumpSector and DumpTrack open with GENERIC_READ only and WriteSector with GENERIC_WRITE
        /// only; each of them passes OPEN_EXISTING and a share mode of 0.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint CREATE_NEW = 1;
        private const uint CREATE_ALWAYS = 2;
        private const uint OPEN_EXISTING = 3;


        /// <summary>
        /// The member values match the raw origin flags that Seek passes to SetFilePointer.
        /// </summary>
        public enum EMoveMethod : uint
        {
            Begin = 0,
            Current = 1,
            End = 2
        }


        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern uint SetFilePointer([In] SafeFileHandle hFile,
            [In] int lDistanceToMove, out int lpDistanceToMoveHigh,
            [In] EMoveMethod dwMoveMethod);

        /// <summary>
        /// Returns a SafeFileHandle; every caller checks IsInvalid before use and closes the handle
        /// in a finally block.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern SafeFileHandle CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// A nonzero return means success; DumpSector and DumpTrack treat 0 as failure and throw
        /// from the last Win32 error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int ReadFile(
            SafeFileHandle handle,
            byte[] bytes,
            int numBytesToRead,
            out int numBytesRead,
            IntPtr overlapped_MustBeZero);

        /// <summary>
        /// WriteSector treats any return other than 1 as failure.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int WriteFile(
            SafeFileHandle handle,
            byte[] buffer,
            int numBytesToWrite,
            out int numBytesWritten,
            IntPtr overlapped_MustBeZero);



        public delegate void WriteFileCompletionDelegate(
            uint dwErrorCode,
            uint dwNumberOfBytesTransfered,
            ref NativeOverlapped lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFileEx(
            IntPtr hFile,
            byte[] lpBuffer,
            uint nNumberOfBytesToWrite,
            [In] ref NativeOverlapped lpOverlapped,
            WriteFileCompletionDelegate lpCompletionRoutine);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(
            IntPtr hObject);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern int SetFilePointer(
            SafeFileHandle handle,
            int lDistanceToMove,
            ref int lpDistanceToMoveHigh,
            uint dwMoveMethod);

        /// <summary>
        /// Seek uses this to tell a real failure apart from a position whose low 32 bits are all
        /// ones.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint GetLastError();


        /// <summary>
        /// 设备ID.
        /// </summary>
        public string DeviceId
        {
            get
            {
                return deviceId;
            }
        }

        /// <summary>
        /// The WMI Index, or 0 when WMI reports none; ToString shows it first.
        /// </summary>
        public int Index { get; private set; }

        public string Model { get; private set; }

        /// <summary>
        /// 设备序列号.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// 固件版本.
        /// </summary>
        public string FirmwareRevision { get; private set; }

        /// <summary>
        /// 设备文件大小.
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// The block size for DumpSector and WriteSector and the multiplier for their offsets;
        /// Format also passes it in the cluster-size position.
        /// </summary>
        public int BytesPerSector { get; private set; }

        /// <summary>
        /// 设备分区数.
        /// </summary>
        public uint Partitions { get; private set; }

        /// <summary>
        /// 逻辑盘符.
        /// </summary>
        public string[] LogicalDisk { get; private set; }

        /// <summary>
        /// LogicalDisk is not set here. FromManagementObject fills it through an object
        /// initializer, and an instance built directly leaves it null, which makes Format throw.
        /// </summary>
        public DiskDrive(string deviceId, int index, string model, string serialNumber, string firmwareRevision, long size, int bytesPerSector, uint partitions)
        {
            this.deviceId = deviceId;
            this.Index = index;
            this.Model = model;
            this.SerialNumber = serialNumber;
            this.FirmwareRevision = firmwareRevision;
            this.Size = size;
            this.BytesPerSector = bytesPerSector;
            this.Partitions = partitions;
        }

        /// <summary>
        /// Shows Index, then Model, then Size formatted by CommonMethods.GetReadableByteCount in
        /// parentheses.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}({2})", Index, Model, CommonMethods.GetReadableByteCount(Size, false));
        }

        /// <summary>
        /// This splits the 64-bit offset into low and high 32-bit halves for SetFilePointer and
        /// rebuilds the position from the returned halves. A return of -1 is only an error when the
        /// last Win32 error is nonzero, since -1 can also be a valid low half.
        /// </summary>
        public long Seek(SafeFileHandle handle, long offset, SeekOrigin origin)
        {
            // Any origin that no case matches keeps the value 0, which is the Begin flag.
            uint ORIGIN_FLAG = 0;
            int HIGHDIT;
            int LOWDIT;
            int retVal;


            switch (origin)
            {
                case SeekOrigin.Begin:
                    ORIGIN_FLAG = 0;
                    break;
                case SeekOrigin.Current:
                    ORIGIN_FLAG = 1;
                    break;
                case SeekOrigin.End:
                    ORIGIN_FLAG = 2;
                    break;
            }

            // For example, offset 0x100000200 gives a low half of 0x200 and a high half of 1. An
            // offset of 0x80000000 gives a negative int for the low half and 0 for the high half,
            // and the pair still stands for the same 64-bit value.
            LOWDIT = (int)(offset & 0xffffffff);
            HIGHDIT = (int)(offset >> 32);


            // HIGHDIT is passed by ref, so after the call it holds the high half of the new
            // position.
            retVal = SetFilePointer(handle, LOWDIT, ref HIGHDIT, ORIGIN_FLAG);
            if (retVal == -1)
            {
                if (GetLastError() != 0)
                {
                    throw new System.Exception("INVALID_SET_FILE_POINTER");
                }
            }

            // The uint cast zero-extends the low half. A retVal of -1 with HIGHDIT 0 gives
            // 0xFFFFFFFF, not -1.
            return ((long)HIGHDIT) << 32 | ((uint)retVal);
        }

        /// <summary>
        /// Opens the raw device for each call with no sharing, reads one sector and closes it. A
        /// failed seek or read throws.
        /// </summary>
        public byte[] DumpSector(double sector)
        {
            var sectorSize = BytesPerSector;
            // With a share mode of 0, an open of the same device that overlaps a handle still held
            // elsewhere can be refused, and that refusal surfaces here as an invalid handle.
            SafeFileHandle handleValue = CreateFile(deviceId, GENERIC_READ, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

            if (handleValue.IsInvalid)
            {
                // Turns the last Win32 error into a .NET exception, so the method does not
                // continue with an invalid handle.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            // The offset is computed as a double and truncated to long when passed to Seek. For
            // example, sector 1024 with 512-byte sectors gives 524288.
            var pointer = sector * sectorSize;

            int bytesToRead = int.Parse(sectorSize.ToString());
            var buffer = new byte[bytesToRead];
            int bytesRead = 0;

            try
            {
                Seek(handleValue, (long)pointer, SeekOrigin.Begin);

                // bytesRead is not checked against bytesToRead. The full buffer is returned, and
                // any bytes past a short read keep their zero initial value.
                var readResult = ReadFile(handleValue, buffer, bytesToRead, out bytesRead, IntPtr.Zero);
                if (readResult == 0)
                {
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }
            }
            finally
            {
                // Runs even when Seek or ReadFile throws, so the handle is released on every path
                // after a successful open.
                handleValue.Close();
            }
            handleValue = null;

            return buffer;
        }


        /// <summary>
        /// Opens the device for writing for each call and writes exactly BytesPerSector bytes. The
        /// buffer must be at least that long. A failed write throws with the sector number and size
        /// in the message; the device is closed either way.
        /// </summary>
        public int WriteSector(double sector, byte[] buffer)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            var sectorSize = BytesPerSector;
            SafeFileHandle handleValue = CreateFile(deviceId, GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (handleValue.IsInvalid)
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            var pointer = sector * sectorSize;

            int bytesToWrite = sectorSize;
            int bytesWritten = 0;

            try
            {
                // Seek throws on failure, so WriteFile is never reached with a wrong position.
                Seek(handleValue, (long)pointer, SeekOrigin.Begin);

                sw.Stop();
                var writeResult = WriteFile(handleValue, buffer, bytesToWrite, out bytesWritten, IntPtr.Zero);
                if (writeResult != 1)
                {
                    // Converts the last Win32 error into an exception and wraps it so the message
                    // carries the sector and sector size; the original stays as InnerException.
                    try
                    {
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("WriteSector Failed: {0} Sector={1} BytesPerSector={2}", ex.Message, sector, sectorSize), ex);
                    }
                }
            }
            finally
            {
                handleValue.Close();
            }
            handleValue = null;

            // The count that WriteFile reported, not the length of buffer.
            return bytesWritten;
        }

        /// <summary>
        /// The offset is track × bytesPerTrack × TrackBufferSize, and the whole buffer of
        /// bytesPerTrack × TrackBufferSize bytes is read from there. A failed seek or read throws.
        /// </summary>
        public byte[] DumpTrack(double track, int bytesPerTrack, int TrackBufferSize)
        {
            SafeFileHandle handleValue = CreateFile(deviceId, GENERIC_READ, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);

            if (handleValue.IsInvalid)
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            // For example, track 2 with bytesPerTrack 512 and TrackBufferSize 4 gives an offset of
            // 4096 and a read of 2048 bytes.
            var pointer = track * bytesPerTrack * TrackBufferSize;

            int bytesToRead = int.Parse(bytesPerTrack.ToString());
            var buffer = new byte[bytesToRead * TrackBufferSize];
            int bytesRead = 0;

            try
            {
                Seek(handleValue, (long)pointer, SeekOrigin.Begin);
                var readResult = ReadFile(handleValue, buffer, buffer.Length, out bytesRead, IntPtr.Zero);
                if (readResult == 0)
                {
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }
            }
            finally
            {
                handleValue.Close();
            }
            handleValue = null;

            return buffer;
        }

        /// <summary>
        /// 根据磁盘ID取得设备信息.
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public static DiskDrive GetDrive(string deviceId)
        {
            var list = new List<DiskDrive>();

            try
            {
                // Scans every Win32_DiskDrive and returns the first whose DeviceID equals
                // deviceId, using an ordinal, case-sensitive string comparison.
                ManagementObjectSearcher oquery = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in oquery.Get())
                {
                    if ((string)queryObj["DeviceID"] != deviceId) continue;

                    return FromManagementObject(queryObj);
                }
            }
            catch (ManagementException)
            {
                // A WMI failure and a missing drive both give null, so a caller cannot tell the
                // two apart. The DiskDriveDevice constructor stores that null as its drive.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Collects drive letters through the partition → logical disk associations. Serial number
        /// and firmware revision are only read on OS major version 6 or later. A missing Index
        /// becomes 0, a missing Size becomes ulong.MaxValue, which casts to -1, and a missing
        /// BytesPerSector becomes 512.
        /// </summary>
        private static DiskDrive FromManagementObject(ManagementObject queryObj)
        {
            var logicalDisk = new List<string>();

            #region 构建逻辑盘符列表.

            // Drive letters are appended in the order WMI returns partitions and their logical
            // disks; Format uses only the first.
            foreach (ManagementObject diskPartitionObject in queryObj.GetRelated("Win32_DiskPartition"))
            {
                var diskPartitionObjectName = diskPartitionObject["Name"];


                foreach (ManagementBaseObject logicalDiskObject in diskPartitionObject.GetRelated("Win32_LogicalDisk"))
                {
                    var name = logicalDiskObject["Name"] as string;
                    // A partition with no named logical disk adds nothing, so a drive with no
                    // mounted volume gets an empty array.
                    if (!string.IsNullOrEmpty(name))
                    {
                        logicalDisk.Add(name);
                    }
                }

            }

            #endregion 构建逻辑盘符列表.

            string serialNumber = null;
            string firmwareRevision = null;
            // A failure while reading these two properties is logged and leaves both null, so it
            // does not stop the drive from being built.
            try
            {
                if (System.Environment.OSVersion.Version.Major < 6)
                {
                    log.WarnFormat("OS版本({0})低于WinVista，跳过获取序列号和固件版本。", System.Environment.OSVersion.Version);
                }
                else
                {
                    serialNumber = (string)queryObj["SerialNumber"];
                    firmwareRevision = (string)queryObj["FirmwareRevision"];
                }
            }
            catch (Exception ex)
            {
                log.Error("获取磁盘的序列号和固件版本时出错。", ex);
            }

            // Partitions has no null fallback, so a null value fails the unboxing and the
            // exception leaves this method. GetDriveList logs it and skips that drive, while
            // GetDrive does not catch it because it is not a ManagementException.
            return new DiskDrive((string)queryObj["DeviceID"],
                (int)(queryObj["Index"] == null ? 0 : (uint)queryObj["Index"]),
                (string)queryObj["Model"],
                serialNumber,
                firmwareRevision,
                (long)(queryObj["Size"] == null ? ulong.MaxValue : (ulong)queryObj["Size"]),
                queryObj["BytesPerSector"] == null ? 512 : (int)(uint)queryObj["BytesPerSector"],
                (uint)queryObj["Partitions"])
            {
                LogicalDisk = logicalDisk.ToArray()
            };
        }

        //http://msdn.microsoft.com/en-us/library/aa394515(v=vs.85).aspx

        /// <summary>
        /// 格式化.
        /// </summary>
        /// <param name="fileSystem"></param>
        /// <param name="quickFormat"></param>
        /// <param name="label"></param>
        public void Format(string fileSystem, bool quickFormat, string label)
        {
            // Passed to Win32_Volume.Format in the cluster-size position, so the volume is
            // formatted with clusters of one sector.
            var bytesPerSector = BytesPerSector;
            var enableCompression = false;

            if (this.LogicalDisk == null || this.LogicalDisk.Length < 1)
            {
                throw new Exception("盘符无效。");
            }

            // Only the first drive letter is used, and it must be exactly two characters, such as
            // a letter followed by a colon.
            string diskId = this.LogicalDisk[0];
            if (diskId == null || diskId.Length != 2)
            {
                throw new Exception("盘符无效。");
            }

            String sd = null;
            // Backslashes and quotes are escaped so the drive letter cannot break the WQL string
            // literal.
            sd = "select * from Win32_Volume WHERE DriveLetter = '" + diskId.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
            var query = new ManagementObjectSearcher(sd);
            foreach (ManagementObject volume in query.Get())
            {
                if (volume["Capacity"] == null)
                {
                    throw new Exception("该盘的容量为空。");
                }

                var capacity = volume["Capacity"] == null ? 0 : (UInt64)volume["Capacity"];
                // 1024 * 1024 is 1,048,576 bytes. Any larger volume is refused before Format is
                // invoked, and the message shows its size in readable form.
                if (capacity > 1024 * 1024)
                {
                    throw new Exception("该盘的容量为 " + CommonMethods.GetReadableByteCount((long)capacity, false) + "，可能不是ESS设备。");
                }

                // The argument order is FileSystem, QuickFormat, ClusterSize, Label,
                // EnableCompression. Format is invoked once for each volume that the query
                // matches.
                volume.InvokeMethod("Format", new object[] { fileSystem, quickFormat, bytesPerSector, label, enableCompression });
            }
        }





        /// <summary>
        /// 取得采用USB通讯的ESS设备列表.
        /// </summary>
        public static DiskDrive[] GetDriveList(bool onlyESS = true)
        {
            var list = new List<DiskDrive>();

            try
            {
                ManagementObjectSearcher oquery = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");

                foreach (ManagementObject queryObj in oquery.Get())
                {
                    // Each drive is wrapped in its own try, so a drive that fails to convert is
                    // logged and skipped while the scan goes on.
                    try
                    {
                        if (onlyESS)
                        {
                            // With onlyESS, a drive is kept only when its model matches exactly,
                            // its size is known and its size is at most 1,048,576 bytes.
                            if ((string)queryObj["Model"] != DEVICE_MODEL) continue;

                            if (queryObj["Size"] == null) continue;

                            if ((long)((ulong)queryObj["Size"]) > 1024L * 1024) continue;
                        }

                        var diskDrive = FromManagementObject(queryObj);
                        list.Add(diskDrive);
                    }
                    catch (Exception ex)
                    {
                        log.Error("GetDriveList Error.", ex);
                    }

                }
            }
            catch (ManagementException ex)
            {
                log.Error("GetDriveList Error.", ex);
                // A failed WMI query returns null rather than an empty array, so callers must
                // handle both results.
                return null;
            }

            return list.ToArray();
        }


        /// <summary>
        /// Returns -1 on a WMI failure and 0 when the device is not found. The other Get* methods
        /// return -1 in both cases.
        /// </summary>
        public int GetBytesPerSector()
        {
            int i = 0;
            try
            {
                ManagementObjectSearcher oquery = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in oquery.Get())
                {
                    if ((string)queryObj["DeviceID"] == deviceId)
                    {
                        // The property is parsed through ToString. A null value throws a
                        // NullReferenceException, which the catch for ManagementException does not
                        // handle.
                        return int.Parse(queryObj["BytesPerSector"].ToString());
                    }
                    i++;
                }
            }
            catch (ManagementException e)
            {
                Debug.WriteLine("An error occurred while querying for WMI data: " + e.Message);
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Same query pattern as GetBytesPerSector. TotalSectors is parsed as int, so a count above
        /// int.MaxValue makes int.Parse throw an OverflowException out of this method.
        /// </summary>
        public int GetTotalSectors()
        {
            int i = 0;
            try
            {
                ManagementObjectSearcher oquery = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in oquery.Get())
                {
                    if ((string)queryObj["DeviceID"] == deviceId)
                    {
                        return int.Parse(queryObj["TotalSectors"].ToString());
                    }
                    i++;
                }
            }
            catch (ManagementException e)
            {
                Debug.WriteLine("An error occurred while querying for WMI data: " + e.Message);
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Returns SectorsPerTrack for the matching DeviceID, or -1 on a WMI failure or when no
        /// drive matches.
        /// </summary>
        public int GetSectorsPerTrack()
        {
            int i = 0;
            try
            {
                ManagementObjectSearcher oquery = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in oquery.Get())
                {
                    if ((string)queryObj["DeviceID"] == deviceId)
                    {
                        return int.Parse(queryObj["SectorsPerTrack"].ToString());
                    }
                    i++;
                }
            }
            catch (ManagementException e)
            {
                Debug.WriteLine("An error occurred while querying for WMI data: " + e.Message);
                return -1;
            }
            return -1;
        }

        /// <summary>
        /// Returns TotalTracks for the matching DeviceID; int.Parse throws if the value is missing
        /// or larger than int.MaxValue.
        /// </summary>
        public int GetTotalTracks()
        {
            int i = 0;
            try
            {
                ManagementObjectSearcher oquery = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject queryObj in oquery.Get())
                {
                    if ((string)queryObj["DeviceID"] == deviceId)
                    {
                        return int.Parse(queryObj["TotalTracks"].ToString());
                    }
                    i++;
                }
            }
            catch (ManagementException e)
            {
                Debug.WriteLine("An error occurred while querying for WMI data: " + e.Message);
                return -1;
            }
            return -1;
        }

        #endregion
    }
}
