/*
 * Holds one scanned endpoint during a refresh, together with the connected device found for it and
 * whether it is new. RefreshDeviceListInternal sets Device and IsNew, and the scanners replace
 * EndPoint when two entries share a key.
 */
using System;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 设备端口。
    /// </summary>
    public class DevicePort
    {
        /// <summary>
        /// 端点。
        /// </summary>
        public DeviceEndPoint EndPoint { get; set; }
        /// <summary>
        /// 设备对象。
        /// </summary>
        public DeviceBase Device { get; set; }
        /// <summary>
        /// 新设备。
        /// </summary>
        public bool IsNew { get; set; }
        /// <summary>
        /// 端口端点。
        /// </summary>
        /// <param name="endPoint">端点。</param>
        public DevicePort(DeviceEndPoint endPoint)
        {
            // A null endpoint is rejected; every port starts as new until a refresh finds its
            // endpoint already connected.
            if (endPoint == null)
            {
                throw new ArgumentNullException();
            }
            this.EndPoint = endPoint;
            this.IsNew = true;
        }
    }
}
