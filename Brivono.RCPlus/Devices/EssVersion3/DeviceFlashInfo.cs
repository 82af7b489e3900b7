namespace Brivono.RCPlus.Devices.EssVersion3
{
    /// <summary>
    /// ESS v3.x机型 Flash信息。
    /// </summary>
    public class DeviceFlashInfo : IDeviceFlashInfo
    {
        #region IDeviceFlashInfo Member

        /// <summary>
        /// 获取或设置车辆个数。
        /// <para>在获取ESS Flash布局信息时，仅返回最大值。真实车辆个数要查询所有车辆，以确定哪些是可用的。</para>
        /// </summary>
        public byte VehicleCount { get; set; }

        /// <summary>
        /// 获取文件系统的空间大小。
        /// </summary>
        public uint FileSystemSize;

        /// <summary>
        /// 获取文件系统的剩余空间大小。
        /// </summary>
        public uint FileSystemFreeSize;

        /// <summary>
        /// 获取FLASH总大小。
        /// </summary>
        public uint FlashSize;

        /// <summary>
        /// 获取FLASH保留区大小。
        /// </summary>
        public uint FlashFreeAreaSize;

        /// <summary>
        /// 获取文件系统的总空间大小。
        /// </summary>
        public uint TotalSpace
        {
            // TotalSpace and FreeSpace expose the file-system figures only; FlashSize and
            // FlashFreeAreaSize are not reflected in them.
            get { return this.FileSystemSize; }
        }

        /// <summary>
        /// 获取文件系统的可用空间大小。
        /// </summary>
        public uint FreeSpace
        {
            get { return this.FileSystemFreeSize; }
        }

        #endregion
    }
}
