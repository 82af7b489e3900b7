/*
 * Keeps one shared record of which customer and which regions the current device list belongs to.
 * The list overload of UpdateRegionIds takes the customer id from the devices and collects their
 * distinct region ids. It then passes those ids to the array overload. That overload replaces the
 * stored ids and raises RegionChanged only when the set of ids has actually changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivono.RCPlus
{
    public class RCPlusSubject
    {
        private static RCPlusSubject instance;

        public static RCPlusSubject Default
        {
            get
            {
                if (RCPlusSubject.instance == null)
                {
                    RCPlusSubject.instance = new RCPlusSubject();
                }
                return RCPlusSubject.instance;
            }
        }

        private RCPlusSubject()
        {
        }

        #region Public Properties

        public static IMainForm MainForm { get; set; }

        public static IUserSettings UserSettings { get; set; }

        private CustomerId customerId;
        public CustomerId CustomerId
        {
            get { return this.customerId; }
        }

        #endregion

        public void UpdateRegionIds(IList<DeviceEntry> list)
        {
            CustomerId customerId = CustomerId.None;
            // A null or empty list resets the customer id to CustomerId.None.
            if (list == null || list.Count < 1)
            {
                customerId = CustomerId.None;
            }
            else
            {
                // The first device whose id is not None decides the customer id. If every device
                // has None, the result stays None.
                foreach (DeviceEntry device in list)
                {
                    if (device.CustomerId != CustomerId.None)
                    {
                        customerId = device.CustomerId;
                        break;
                    }
                }
            }
            this.customerId = customerId;


            var ids = new List<uint>();
            if (list != null)
            {
                foreach (DeviceEntry device in list)
                {
                    // Drops duplicates but keeps first-seen order, so devices in regions 3, 5, 3
                    // give [3, 5].
                    if (!ids.Contains(device.RegionId))
                    {
                        ids.Add(device.RegionId);
                    }
                }
            }
            this.UpdateRegionIds(ids.ToArray());
        }

        private readonly List<uint> deviceRegionIds = new List<uint>();

        public void UpdateRegionIds(uint[] value)
        {
            // A null value with nothing stored counts as no change, so no event is raised.
            if (value == null && this.deviceRegionIds.Count < 1)
            {
                return;
            }
            // The comparison ignores order: stored [3, 5] against [5, 3] counts as the same and
            // returns early.
            if (value != null && this.deviceRegionIds.Count == value.Length)
            {
                bool same = true;
                foreach (uint id in value)
                {
                    if (!this.deviceRegionIds.Contains(id))
                    {
                        same = false;
                        break;
                    }
                }
                if (same)
                {
                    return;
                }
            }
            this.deviceRegionIds.Clear();
            if (value != null)
            {
                this.deviceRegionIds.AddRange(value);
            }
            // The event fires after the list is refilled, so handlers that read DeviceRegionIds
            // see the new ids.
            if (this.RegionChanged != null)
            {
                this.RegionChanged(this, EventArgs.Empty);
            }
        }

        public uint[] DeviceRegionIds
        {
            get
            {
                // Returns a copy, so callers cannot change the stored ids.
                return this.deviceRegionIds.ToArray();
            }
        }

        public event EventHandler RegionChanged;
    }
}
