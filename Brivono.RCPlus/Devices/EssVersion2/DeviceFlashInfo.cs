/*
 * Holds the flash figures decoded from a flash-space reply; TotalSpace and FreeSpace report the
 * file-system sizes, not FlashSize or FlashFreeAreaSize.
 */
namespace Brivono.RCPlus.Devices.EssVersion2
{
    public class DeviceFlashInfo : IDeviceFlashInfo
    {
        public byte VehicleCount { get; set; }

        public uint FileSystemSize;

        public uint FileSystemFreeSize;

        public uint FlashSize;

        public uint FlashFreeAreaSize;

        public uint TotalSpace => FileSystemSize;

        public uint FreeSpace => FileSystemFreeSize;
    }
}
