/*
 * Holds a module's identity: six values fixed in the constructor and four optional values that
 * callers may set later. FromXml loads an XML file, checks that the root element is named device,
 * and builds the record from that element's attributes. Numbers are parsed with the invariant
 * culture, so the file reads the same on any machine. Each optional attribute is applied only when
 * present, so an absent one leaves its property null.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Identity record of a module (read with 75, written with 74; device.xml on a USB-disk
    /// module).
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(Guid isn, string manufacturer, string modelFriendlyName, uint regionId, string serialNumber, DateTime? timestamp)
        {
            this.ISN = isn;
            this.Manufacturer = manufacturer;
            this.ModelFriendlyName = modelFriendlyName;
            this.RegionId = regionId;
            this.SerialNumber = serialNumber;
            this.Timestamp = timestamp;
        }

        public Guid ISN { get; private set; }

        public string Manufacturer { get; private set; }

        public string ModelFriendlyName { get; private set; }

        public uint RegionId { get; private set; }

        public string SerialNumber { get; private set; }

        public DateTime? Timestamp { get; private set; }

        public uint? ModelId { get; set; }

        public string ModelName { get; set; }

        public VehicleTypes? VehicleType { get; set; }

        public string DefaultLanguage { get; set; }

        /// <summary>
        /// Reads device.xml: one element &lt;device&gt; with the attributes isn (GUID),
        /// manufacturer, model, regionId, serialNumber, timestamp (ISO 8601, optional) and,
        /// optionally, modelId, modelName, vehicleType (VehicleTypes name) and defaultLanguage.
        /// </summary>
        public static DeviceInfo FromXml(string fileName)
        {
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            XmlElement root = document.DocumentElement;
            if (root == null || root.LocalName != "device")
            {
                throw new FormatException("device.xml has no <device> element.");
            }

            // When the timestamp attribute has no text, Timestamp stays null. Otherwise
            // RoundtripKind keeps the kind the text carries, so a value ending in Z becomes a UTC
            // DateTime.
            string timestamp = root.GetAttribute("timestamp");
            // isn and regionId are required. If either is missing, the Guid constructor or
            // uint.Parse throws FormatException, so the caller gets an error rather than a partial
            // record.
            DeviceInfo info = new DeviceInfo(new Guid(root.GetAttribute("isn")), root.GetAttribute("manufacturer"),
                root.GetAttribute("model"), uint.Parse(root.GetAttribute("regionId"), CultureInfo.InvariantCulture),
                root.GetAttribute("serialNumber"),
                timestamp.Length == 0 ? (DateTime?)null : DateTime.Parse(timestamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));

            if (root.HasAttribute("modelId"))
            {
                info.ModelId = uint.Parse(root.GetAttribute("modelId"), CultureInfo.InvariantCulture);
            }
            if (root.HasAttribute("modelName"))
            {
                info.ModelName = root.GetAttribute("modelName");
            }
            if (root.HasAttribute("vehicleType"))
            {
                // Enum.Parse here is case-sensitive and throws ArgumentException for a name that
                // VehicleTypes does not define.
                info.VehicleType = (VehicleTypes)Enum.Parse(typeof(VehicleTypes), root.GetAttribute("vehicleType"));
            }
            if (root.HasAttribute("defaultLanguage"))
            {
                info.DefaultLanguage = root.GetAttribute("defaultLanguage");
            }
            return info;
        }
    }
}
