namespace Brivono.RCPlus
{
    /// <summary>
    /// Kind of link a device is reached through.
    /// </summary>
    public enum DeviceEndPointType
    {
        UsbDisk,
        SerialPort,
    }

    /// <summary>
    /// Where a device is attached; Id names the port (disk device id or serial port name).
    /// </summary>
    public abstract class DeviceEndPoint
    {
        protected DeviceEndPoint(DeviceEndPointType type, string id)
        {
            this.Type = type;
            this.Id = id;
        }

        public DeviceEndPointType Type { get; private set; }

        public string Id { get; private set; }

        public override string ToString()
        {
            return this.Id;
        }
    }

    /// <summary>
    /// A serial port; Id is the port name.
    /// </summary>
    public class SerialPortEndPoint : DeviceEndPoint
    {
        /// <param name="portName">Port name, e.g. COM3.</param>
        /// <param name="device">USB identity of the port, or null when not known.</param>
        public SerialPortEndPoint(string portName, DeviceID device)
            : base(DeviceEndPointType.SerialPort, portName)
        {
            this.Device = device;
        }

        public string PortName
        {
            get { return this.Id; }
        }

        public DeviceID Device { get; private set; }
    }
}
