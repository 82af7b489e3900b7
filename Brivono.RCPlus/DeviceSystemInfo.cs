using System;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Product id of a module, sent as u16 in the system info reply (4A). The values are the rows
    /// of the product table in DeviceModel.
    /// </summary>
    public enum FirmwareId : ushort
    {
        EssPro = 0x0001,
        EssOne = 0x0002,
        EssOneX = 0x0003,
        EssPro2 = 0x0004,
    }

    /// <summary>
    /// What the system info reply (4A) tells about a module.
    /// </summary>
    public class DeviceSystemInfo
    {
        public DeviceSystemInfo(FirmwareId productId, Guid deviceISN, uint regionId, Version bootloaderVersion, Version hardwareVersion)
        {
            this.ProductId = productId;
            this.DeviceISN = deviceISN;
            this.RegionId = regionId;
            this.BootloaderVersion = bootloaderVersion;
            this.HardwareVersion = hardwareVersion;
        }

        public FirmwareId ProductId { get; private set; }

        public Guid DeviceISN { get; private set; }

        /// <summary>
        /// Region (channel) code; the 4A reply carries none, so it is 0 there.
        /// </summary>
        public uint RegionId { get; private set; }

        public Version BootloaderVersion { get; private set; }

        public Version HardwareVersion { get; private set; }

        /// <summary>
        /// Builds the info from the 4A reply fields. The reply has one version (of the system
        /// program that answers, bootloader or application); it is taken as both the bootloader
        /// and the hardware version. The name is not kept.
        /// </summary>
        public static DeviceSystemInfo FromDeviceGuid(FirmwareId productId, Guid deviceISN, Version version, string name)
        {
            return new DeviceSystemInfo(productId, deviceISN, 0, version, version);
        }
    }
}
