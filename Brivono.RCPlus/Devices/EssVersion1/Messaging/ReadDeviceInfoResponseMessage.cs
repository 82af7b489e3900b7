/*
 * Decodes the device-information block into a DeviceInfo stored in Data. A 0xff first byte marks a
 * blank block, which yields an empty DeviceInfo. Otherwise a fixed 156-byte part (region id, ISN
 * Guid, manufacturer, friendly model name, serial number, timestamp) is followed by a 70-byte part
 * (model id, model name, vehicle type, default language), which is read unless its first byte is
 * 0xff. The layout mirrors WriteDeviceInfoRequestMessage, which pads unused space with 0xff.
 */
using Common.Logging;
using Brivono.RCPlus;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.Protocals.Messaging;
using System;
using System.Reflection;
using System.Text;
namespace Brivono.RCPlus.Devices.EssVersion1.Messaging
{
    public class ReadDeviceInfoResponseMessage : ResponseMessage
    {
        /// <summary>
        /// Field widths in bytes for the UTF-8, zero-padded text fields; they must match the
        /// writer's constants of the same names.
        /// </summary>
        const int SN_MAX_LENGTH = 32;
        const int MANUFACTURER_MAX_LENGTH = 64;
        const int MODEL_MAX_LENGTH = 32;
        const int LANGUAGE_MAX_LENGTH = 32;
        
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ReadDeviceInfoResponseMessage()
            : base(MessageIds.ReadDeviceInfoResponse)
        {
        }

        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            // 构造默认DeviceInfo
            if (buffer[offset] == 0xff)
            {
                // For a blank block the fixed part is skipped as 4 + 16 + 64 + 32 + 32 + 8 = 156
                // bytes, and the optional part is not consumed.
                Data = new DeviceInfo(Guid.Empty, "", "", 0, "", null);
                offset += 4/*RegionId*/ + 16/*ISN*/ + 64 /*Manufacturer*/ + 32/*ModelName*/ + 32/*SN*/ + 8/*Timestamp*/;
                return offset;
            }

            uint regionId = formatter.GetUInt32(buffer, offset);
            offset += 4;

            byte[] isnBytes = new byte[16];
            System.Array.Copy(buffer, offset, isnBytes, 0, isnBytes.Length);
            offset += 16;
            var isn = new Guid(isnBytes);
            
            var manufacturer = Encoding.UTF8.GetString(buffer, offset, MANUFACTURER_MAX_LENGTH).TrimEnd((char)0);
            offset += MANUFACTURER_MAX_LENGTH;
            
            var modelFriendlyName = Encoding.UTF8.GetString(buffer, offset, MODEL_MAX_LENGTH).TrimEnd((char)0);
            offset += MODEL_MAX_LENGTH;
            
            var sn = Encoding.UTF8.GetString(buffer, offset, SN_MAX_LENGTH).TrimEnd((char)0);
            offset += SN_MAX_LENGTH;
            
            long ticks = formatter.GetInt64(buffer, offset);
            offset += 8;
            // A stored zero means no timestamp. Any other value goes through DateTime.FromBinary,
            // the inverse of the ToBinary call the writer uses.
            DateTime? timestamp = ticks != 0 ? (DateTime?)DateTime.FromBinary(ticks) : null;

            uint? modelId = null;
            string modelName = null;
            VehicleTypes? vehicleType = null;
            string defaultLanguage = null;
            
            // A 0xff at the start of the optional part means the writer left it out. The four
            // values then stay null and the offset does not advance.
            if (buffer[offset] == 0xff)
            {
                // The following fields keep their default values.
            }
            else
            {
                modelId = formatter.GetUInt32(buffer, offset);
                offset += 4;
                
                modelName = Encoding.UTF8.GetString(buffer, offset, MODEL_MAX_LENGTH).TrimEnd((char)0);
                offset += MODEL_MAX_LENGTH;
                
                vehicleType = (VehicleTypes)formatter.GetUInt16(buffer, offset);
                offset += 2;
                
                defaultLanguage = Encoding.UTF8.GetString(buffer, offset, LANGUAGE_MAX_LENGTH).TrimEnd((char)0);
                offset += LANGUAGE_MAX_LENGTH;
            }
            
            // Create a new DeviceInfo object.
            var device = new DeviceInfo(isn, manufacturer, modelFriendlyName, regionId, sn, timestamp);
            // The optional values are set after construction because the constructor call here
            // takes only the fixed fields.
            device.ModelId = modelId;
            device.ModelName = modelName;
            device.VehicleType = vehicleType;
            try
            {
                // GetCultureInfo turns the stored name into the culture's canonical Name, so
                // "en-us" is stored as "en-US". An unknown name, or a null one when the optional
                // part was absent, throws; the exception is logged and DefaultLanguage is set to
                // null.
                var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(defaultLanguage);
                device.DefaultLanguage = cultureInfo.Name;
            }
            catch (Exception ex)
            {
                log.Error("Failed to parse Device.DefaultLanguage.", ex);
                device.DefaultLanguage = null;
            }
            this.Data = device;
            return offset;
        }
    }
}
