/*
 * Carries the flash area sizes that a generation-1 module reports. The IDeviceFlashInfo summary
 * members derive from them: the vehicle count is fixed at one, total space is FlashSize, and free
 * space is FlashFreeAreaSize. The other area sizes never enter those totals.
 */
namespace Brivono.RCPlus.Devices.EssVersion1
{
    /// <summary>
    /// Flash layout of a generation-1 module (3C reply). These modules hold one vehicle.
    /// </summary>
    public class DeviceFlashInfo : IDeviceFlashInfo
    {
        public uint EngineSoundSize { get; set; }

        public uint SpecialSoundSize { get; set; }

        public uint OtherUseSize { get; set; }

        public uint EngineSoundAreaSize { get; set; }

        public uint SpecialSoundAreaSize { get; set; }

        public uint OtherUseAreaSize { get; set; }

        public uint FlashSize { get; set; }

        public uint FlashFreeAreaSize { get; set; }

        public uint ValvaSize { get; set; }

        public uint ValvaUseAreaSize { get; set; }

        public uint SpecialAudioSize { get; set; }

        public uint SpecialAudioUseAreaSize { get; set; }

        public byte VehicleCount
        {
            get { return 1; }
        }

        public uint TotalSpace
        {
            get { return this.FlashSize; }
        }

        public uint FreeSpace
        {
            get { return this.FlashFreeAreaSize; }
        }
    }
}
