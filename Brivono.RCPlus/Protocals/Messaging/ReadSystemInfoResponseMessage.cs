/*
 * Decodes the system-information reply into a DeviceSystemInfo. The 34-byte body holds a 16-byte
 * device id, a 2-byte firmware id and a 16-byte area. That area is either a bare device name or
 * four version bytes followed by a 12-byte name.
 */
using System;
using System.Text;
using Brivono.Utils;

namespace Brivono.RCPlus.Protocals.Messaging
{
    /// <summary>
    /// 读取系统信息响应
    /// </summary>
    public class ReadSystemInfoResponseMessage : AbstractResponseMessage
    {
        private static readonly BitFormatter formatter = new BitFormatter(false);

        /// <summary>
        /// 构造函数
        /// </summary>
        public ReadSystemInfoResponseMessage()
            : base((byte)MessageIds.ReadSystemInfoResp)
        { }

        /// <summary>
        /// 功能块
        /// </summary>
        public DeviceSystemInfo Information { get; set; }

        /// <summary>
        /// 从缓冲区中读取数据
        /// </summary>
        /// <param name="buffer">读取数据缓冲区</param>
        /// <param name="offset">读取位置偏移量</param>
        /// <param name="length">读取数据长度</param>
        /// <returns>下一个位置</returns>
        public override int ReadBody(byte[] buffer, int offset, int length)
        {
            byte[] deviceIdData = new byte[16];
            Array.Copy(buffer, offset, deviceIdData, 0, 16);
            offset += 16;

            var firmwareId = formatter.GetUInt16(buffer, offset);
            offset += 2;

            //Version Information
            Version version = null;
            // The 16-byte area is first read as a name, with trailing NUL bytes trimmed, only to
            // detect one specific device.
            string deviceName = Encoding.UTF8.GetString(buffer, offset, 16).TrimEnd('\0');

            //Special for Frog-v1.2
            if (string.Equals(deviceName, "Frog-v1.2-1401", StringComparison.OrdinalIgnoreCase))
            {
                // That device sends no version bytes, so its version is fixed at 1.0.0 and the
                // whole area is skipped.
                version = new Version(1, 0, 0);
                offset += 16;
            }
            else
            {
                // Otherwise the four bytes become major, minor, build and revision, and the name
                // is read from the 12 bytes after them.
                version = new Version(
                    buffer[offset++],
                    buffer[offset++],
                    buffer[offset++],
                    buffer[offset++]);
                deviceName = Encoding.UTF8.GetString(buffer, offset, 12).TrimEnd('\0');

                offset += 12;
            }

            // The 16 device-id bytes become a Guid through its byte-array constructor. Example:
            // for a body read from offset 1, the returned offset is 35.
            this.Information = DeviceSystemInfo.FromDeviceGuid((FirmwareId)firmwareId, new Guid(deviceIdData), version, deviceName);

            return offset;
        }
    }
}
