/*
 * DeviceBase ties an endpoint to the entry and protocol that subclasses supply, and DeviceEntry
 * carries the identity, versions and limits of a module. DeviceBase stores only the endpoint. Id
 * and FriendlyName read through Information on every access, so they follow whatever entry the
 * subclass returns. Apart from FriendlyName and VehicleCount, a DeviceEntry is set once by its
 * constructor.
 */
using System;
using System.Reflection;
using Common.Logging;

namespace Brivono.RCPlus
{
    /// <summary>
    /// A connected module.
    /// </summary>
    public abstract class DeviceBase : IDisposable
    {
        /// <summary>
        /// Static, so every subclass shares one logger named for DeviceBase, because
        /// GetCurrentMethod here runs in DeviceBase's static initializer.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected DeviceBase(DeviceEndPoint endPoint)
        {
            this.EndPoint = endPoint;
        }

        public DeviceEndPoint EndPoint { get; private set; }

        public abstract DeviceEntry Information { get; }

        public abstract IProtocal Protocal { get; }

        public Guid Id
        {
            // Reads Information on every access, so a subclass must have its entry ready before Id
            // is used; a null Information throws NullReferenceException.
            get { return this.Information.ISN; }
        }

        public string FriendlyName
        {
            get { return this.Information.FriendlyName; }
        }

        /// <summary>
        /// Empty here; it is virtual so subclasses can release what they own.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A connected sound module as the program pages see it.
    /// </summary>
    public interface ISoundDevice
    {
        DeviceEndPoint EndPoint { get; }

        Guid Id { get; }

        string FriendlyName { get; }

        DeviceEntry Information { get; }

        Vehicle[] Vehicles { get; }
    }

    /// <summary>
    /// What is known about a connected module; the device list shows these.
    /// </summary>
    public class DeviceEntry
    {
        public DeviceEntry(DeviceModel model, DeviceEndPoint endPoint, Guid isn, uint regionId, Version hardwareVersion,
            Version bootloaderVersion, bool firmwareIsValid, Version firmwareVersion, DeviceConfigVersion configVersion,
            byte maxPower, string serialNumber, string manufacturer, DateTime? timestamp)
        {
            this.Model = model;
            this.EndPoint = endPoint;
            this.ISN = isn;
            this.RegionId = regionId;
            this.HardwareVersion = hardwareVersion;
            this.BootloaderVersion = bootloaderVersion;
            this.FirmwareIsValid = firmwareIsValid;
            this.FirmwareVersion = firmwareVersion;
            this.ConfigVersion = configVersion;
            this.MaxPower = maxPower;
            this.SerialNumber = serialNumber;
            this.Manufacturer = manufacturer;
            this.Timestamp = timestamp;
        }

        /// <summary>
        /// Settable after construction, unlike most members; ToString uses the model name while it
        /// is null or empty.
        /// </summary>
        public string FriendlyName { get; set; }

        public DeviceModel Model { get; private set; }

        public DeviceEndPoint EndPoint { get; private set; }

        public Guid ISN { get; private set; }

        public string ISNString
        {
            // The "N" format gives 32 hex digits with no hyphens or braces.
            get { return this.ISN.ToString("N"); }
        }

        public uint RegionId { get; private set; }

        public Version HardwareVersion { get; private set; }

        public Version BootloaderVersion { get; private set; }

        public bool FirmwareIsValid { get; private set; }

        public Version FirmwareVersion { get; private set; }

        public DeviceConfigVersion ConfigVersion { get; private set; }

        public byte MaxPower { get; private set; }

        public string SerialNumber { get; private set; }

        public string Manufacturer { get; private set; }

        public DateTime? Timestamp { get; private set; }

        public FirmwareId FirmwareId
        {
            // Comes from the model, so all entries of one model share it.
            get { return this.Model.ProductId; }
        }

        public CustomerId CustomerId { get; private set; }

        /// <summary>
        /// Number of vehicles (sound sets) of the module, from its flash info.
        /// </summary>
        public byte VehicleCount { get; internal set; }

        public VehicleTypes VehicleTypes
        {
            // Taken from the model, like FirmwareId.
            get { return this.Model.VehicleType; }
        }

        public override string ToString()
        {
            string name = string.IsNullOrEmpty(this.FriendlyName) ? this.Model.ModelName : this.FriendlyName;
            // Gives "name (endpoint)", with the endpoint in its own ToString form; the main
            // window's device list draws this text.
            return string.Format("{0} ({1})", name, this.EndPoint);
        }
    }
}
