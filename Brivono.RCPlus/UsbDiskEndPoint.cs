using Brivono.RCPlus.IO;

namespace Brivono.RCPlus
{
    /// <summary>
    /// UsbDisk EndPoint
    /// </summary>
    public class UsbDiskEndPoint : DeviceEndPoint
    {
        /// <summary>
        /// DiskDrive
        /// </summary>
        public DiskDrive DiskDrive { get; set; }

        /// <summary>
        /// UsbDisk EndPoint
        /// </summary>
        /// <param name="id"></param>
        /// <param name="diskDrive"></param>
        public UsbDiskEndPoint(string id, DiskDrive diskDrive)
            : base(DeviceEndPointType.UsbDisk, id)
        {
            this.DiskDrive = diskDrive;
        }
    }
}
