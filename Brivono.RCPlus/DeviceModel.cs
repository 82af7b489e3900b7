using System;

namespace Brivono.RCPlus
{
    /// <summary>
    /// The model of a module: its product row (protocol generation, series, kind of model) and
    /// the model key that picks the program's page for it.
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// Product table: FirmwareId → model key, protocol generation, series, kind of model.
        /// </summary>
        private static readonly DeviceModel[] Products =
        {
            new DeviceModel(FirmwareId.EssPro, "ess.vehicle.pro", ProtocalVersion.Version1, DeviceType.Series1, VehicleTypes.Car),
            new DeviceModel(FirmwareId.EssOne, "ess.vehicle.one", ProtocalVersion.Version1, DeviceType.Series2, VehicleTypes.Car),
            new DeviceModel(FirmwareId.EssOneX, "ess.vehicle.onex", ProtocalVersion.Version2, DeviceType.Series3, VehicleTypes.Car),
            new DeviceModel(FirmwareId.EssPro2, "ess.vehicle.pro2", ProtocalVersion.Version3, DeviceType.Series3, VehicleTypes.Car),
        };

        private DeviceModel(FirmwareId productId, string modelName, ProtocalVersion protocalVersion, DeviceType series, VehicleTypes vehicleType)
        {
            this.ProductId = productId;
            this.ModelName = modelName;
            this.ProtocalVersion = protocalVersion;
            this.Series = series;
            this.VehicleType = vehicleType;
        }

        public FirmwareId ProductId { get; private set; }

        /// <summary>
        /// Model key, e.g. "ess.vehicle.pro".
        /// </summary>
        public string ModelName { get; private set; }

        public ProtocalVersion ProtocalVersion { get; private set; }

        public DeviceType Series { get; private set; }

        public VehicleTypes VehicleType { get; private set; }

        /// <summary>
        /// Finds the product row by product id, else by the model key the module reports (device
        /// info); the model key and kind of model the module reports replace the row's. An unknown product
        /// throws NotSupportedException.
        /// </summary>
        public static DeviceModel Create(FirmwareId productId, uint regionId, string modelFriendlyName, uint? modelId,
            string modelName, VehicleTypes? vehicleType, string defaultLanguage)
        {
            DeviceModel row = Array.Find(Products, p => p.ProductId == productId)
                ?? Array.Find(Products, p => string.Equals(p.ModelName, modelName, StringComparison.OrdinalIgnoreCase));
            if (row == null)
            {
                throw new NotSupportedException(string.Format("Unknown product 0x{0:X4} ({1}).", (ushort)productId, modelName));
            }
            return new DeviceModel(row.ProductId, string.IsNullOrEmpty(modelName) ? row.ModelName : modelName, row.ProtocalVersion, row.Series,
                vehicleType.HasValue && vehicleType.Value != VehicleTypes.None ? vehicleType.Value : row.VehicleType);
        }

        public override string ToString()
        {
            return this.ModelName;
        }
    }
}
