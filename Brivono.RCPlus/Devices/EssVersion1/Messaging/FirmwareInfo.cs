using System;

namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    /// <summary>
    /// Firmware info reply (4D).
    /// </summary>
    public class FirmwareInfo
    {
        public Version FirmwareVersion { get; set; }

        public DeviceConfigVersion ConfigVersion { get; set; }

        public byte MaxPower { get; set; }

        public string Model { get; set; }
    }

    /// <summary>
    /// Hardware info reply (72).
    /// </summary>
    public class HardwareInfo
    {
        public bool CrystalState { get; set; }

        /// <summary>
        /// Amplifier supply in volts.
        /// </summary>
        public float PowerAmplifier { get; set; }
    }
}
