/*
 * Maps a serial port name to a DeviceID by finding its WMI instance name, trimming that into a
 * registry path and reading the device's LocationInformation value, then passing both to
 * DeviceID.Parse. Any WMI or registry error is logged and turns into a null result, as does a port
 * with no instance name or a parse that yields null. A private helper also runs two USB hub
 * queries whose results stay in local lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using Microsoft.Win32;
using Common.Logging;

namespace Brivono.RCPlus
{
    public class WmiHelper
    {
        /// <summary>
        /// 日志记录器。
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        public static DeviceID GetInstanceName(string portName)
        {
            try
            {
                // Backslashes and single quotes are escaped so the port name cannot break the
                // quoted WQL string; a null port name becomes "".
                string escapedPortName = (portName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", string.Format("SELECT * FROM MSSerial_PortName WHERE PortName='{0}'", escapedPortName));
                List<string> instanceNames = new List<string>();
                // Entries without an InstanceName are skipped, so a port whose only entry lacks
                // one is treated as having no device.
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["InstanceName"] != null)
                    {
                        instanceNames.Add(queryObj["InstanceName"].ToString());
                    }
                }
                if (instanceNames.Count < 1)
                {
                    // No device found
                    return null;
                }
                // When several instances share a port name, only the first one returned is used.
                string instanceName = instanceNames[0];
                string locationInfo = null;

                // WMI adds "_0" to the device instance path; it is removed here so the path
                // matches the registry key under Enum.
                if (instanceName.EndsWith("_0"))
                {
                    // For example an instance name "ABC\DEF_0" becomes "ABC\DEF"; a name without
                    // the suffix is used unchanged.
                    instanceName = instanceName.Substring(0, instanceName.Length - 2);
                }
                // A missing registry key leaves locationInfo null, and that null is passed on to
                // DeviceID.Parse.
                RegistryKey rkDevice = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + instanceName);
                if (rkDevice != null)
                {
                    // An absent value leaves locationInfo null, while a value of some other type
                    // makes the cast throw, which the general catch below turns into a null
                    // result.
                    locationInfo = (string)rkDevice.GetValue("LocationInformation");
                    // The key is closed before parsing, so it is not held open while
                    // DeviceID.Parse and the logging run.
                    rkDevice.Close();
                    rkDevice = null;
                }
                DeviceID deviceId = DeviceID.Parse(instanceName, locationInfo);
                log.DebugFormat("DeviceID.Parse( {0} , {1} ) ==> {2}", instanceName, locationInfo, deviceId);
                if (deviceId == null) return null;
                // The caller's original port name is stored, not the escaped form used in the
                // query.
                deviceId.PortName = portName;
                return deviceId;
            }
            catch (ManagementException ex)
            {
                // WMI failures and all other exceptions get the same treatment: an error log entry
                // and null, so callers cannot tell a failed lookup from a missing device.
                log.Error("An error occurred while querying for WMI data.", ex);
                return null;
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while querying for WMI data.", ex);
                return null;
            }
        }

        /// <summary>
        /// Holds three string properties read from one Win32_USBHub object; they are set only by
        /// the constructor.
        /// </summary>
        private class USBDeviceInfo
        {
            public USBDeviceInfo(string deviceID, string pnpDeviceID, string description)
            {
                this.DeviceID = deviceID;
                this.PnpDeviceID = pnpDeviceID;
                this.Description = description;
            }
            public string DeviceID { get; private set; }
            public string PnpDeviceID { get; private set; }
            public string Description { get; private set; }
        }

        /// <summary>
        /// Both queries only gather values into local lists, and the method always returns null.
        /// </summary>
        private List<string> ListUsbHub()
        {
            try
            {
                List<USBDeviceInfo> devices = new List<USBDeviceInfo>();
                ManagementObjectCollection collection;
                using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                    collection = searcher.Get();
                foreach (var device in collection)
                    devices.Add(new USBDeviceInfo(
                    (string)device.GetPropertyValue("DeviceID"),
                    (string)device.GetPropertyValue("PNPDeviceID"),
                    (string)device.GetPropertyValue("Description")
                    ));
                collection.Dispose();
            }
            catch (Exception) { }
            // Each block swallows its own exceptions, so a failure in the first query still lets
            // the second one run.
            try
            {
                List<string> lstPorts = new List<string>();
                ManagementObjectSearcher hubSearcher = new ManagementObjectSearcher("select * from Win32_USBHub Where DeviceID Like '%VID_0409&PID_0050%'");
                foreach (ManagementObject hub in hubSearcher.Get())
                {
                    string hubId = hub["DeviceID"].ToString();
                    // For each hub whose DeviceID matches the pattern, every related USB
                    // controller is visited in turn.
                    foreach (ManagementObject controller in hub.GetRelated("Win32_USBController"))
                    {
                        String controllerId = controller["DeviceID"].ToString();
                        // The controller's PNPDeviceID is placed inside the quoted key of an
                        // ASSOCIATORS OF query, which returns the objects associated with that
                        // controller.
                        ManagementObjectSearcher deviceSearcher = new ManagementObjectSearcher(@"ASSOCIATORS OF {Win32_USBController.DeviceID='" + controller["PNPDeviceID"].ToString() + "'}");
                        foreach (ManagementObject device in deviceSearcher.Get())
                        {
                            // The indexer below is read only for objects whose string form
                            // contains "DeviceID"; the rest are passed over.
                            if (device.ToString().Contains("DeviceID"))
                            {
                                lstPorts.Add(device["DeviceID"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

    }
}
