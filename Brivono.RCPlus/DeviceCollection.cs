/*
 * Tracks connected devices in two concurrent maps that share the same DeviceItem objects: one
 * keyed by endpoint id string and one keyed by device ISN GUID. Add inserts into both maps, and
 * TryRemove goes through the ISN map first and then uses the item's endpoint to remove it from the
 * other map, so the two lookups stay paired. The indexers return only the device and yield null
 * for unknown keys. Both count properties report the size of the ISN map.
 */
using Brivono.RCPlus.Devices;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Brivono.RCPlus
{
    public class DeviceCollection
    {
        private readonly ConcurrentDictionary<String, DeviceItem> dicDevices;
        private readonly ConcurrentDictionary<Guid, DeviceItem> dicISN;

        public DeviceCollection()
        {
            this.dicISN = new ConcurrentDictionary<Guid, DeviceItem>();
            this.dicDevices = new ConcurrentDictionary<string, DeviceItem>();
        }

        public bool Contains(Guid deviceId)
        {
            return dicISN.ContainsKey(deviceId);
        }

        public bool Contains(String portName)
        {
            return dicDevices.ContainsKey(portName);
        }

        /// <summary>
        /// Reads a single snapshot of the endpoint map's values so the array size and the copy loop
        /// use the same collection.
        /// </summary>
        public DeviceEntry[] GetDeviceInforamtions()
        {
            ICollection<DeviceItem> values = dicDevices.Values;
            DeviceEntry[] entries = new DeviceEntry[values.Count];
            int i = 0;
            foreach (var item in values)
            {
                entries[i++] = item.Information;
            }
            return entries;
        }

        /// <summary>
        /// value is filled only by the second removal; returns false if the ISN is unknown, its
        /// item is null, or the endpoint entry is already gone.
        /// </summary>
        public bool TryRemove(Guid deviceISN, out DeviceItem value)
        {
            value = null;
            DeviceItem item;
            var ok = dicISN.TryRemove(deviceISN, out item);
            if (!ok) return false;
            if (item == null)
            {
                return false;
            }
            return dicDevices.TryRemove(item.EndPoint, out value);
        }

        /// <summary>
        /// TryAdd leaves an existing key untouched, so a repeated endpoint or ISN keeps the earlier
        /// item in that map while the other map may still take the new one.
        /// </summary>
        public void Add(DeviceItem item)
        {
            dicDevices.TryAdd(item.EndPoint, item);
            dicISN.TryAdd(item.DeviceISN, item);
        }

        public List<DeviceEntry> GetInformations()
        {
            var ret = new List<DeviceEntry>();
            foreach (var di in dicDevices.Values)
            {
                ret.Add(di.Information);
            }
            return ret;
        }

        public DeviceBase this[String portName]
        {
            get
            {
                if (!dicDevices.ContainsKey(portName)) return null;
                return dicDevices[portName].Device;
            }
        }

        public DeviceBase this[Guid deviceId]
        {
            get
            {
                if (!dicISN.ContainsKey(deviceId)) return null;
                return dicISN[deviceId].Device;
            }
        }

        /// <summary>
        /// Taken from the endpoint map, whereas Count uses the ISN map.
        /// </summary>
        public ICollection<DeviceItem> Values
        {
            get
            {
                return dicDevices.Values;
            }
        }

        public int Count
        {
            get { return dicISN.Count; }
        }

        public int ConnectedDeviceCount
        {
            get { return dicISN.Count; }
        }
    }

    public class DeviceItem : IDisposable
    {
        public String EndPoint { get; private set; }
        public Guid DeviceISN { get; private set; }
        public DeviceEndPoint Port { get; private set; }
        public DeviceEntry Information { get; private set; }
        public DeviceBase Device { get; private set; }

        public DeviceItem(DeviceEndPoint endPoint, DeviceEntry information, DeviceBase device)
        {
            this.EndPoint = endPoint.Id;
            this.Port = endPoint;
            // With no information the ISN becomes Guid.Empty, so all such items share one key in
            // the ISN map and only the first is stored there.
            this.DeviceISN = information == null ? Guid.Empty : information.ISN;
            this.Information = information;
            this.Device = device;
        }

        /// <summary>
        /// Disposes only the wrapped device; the endpoint and information objects are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            if (Device != null)
            {
                Device.Dispose();
            }
        }
    }
}
