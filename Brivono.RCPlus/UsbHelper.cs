/*
 * Finds the COM port names of USB serial devices with a given vendor and product id, using WMI. It
 * first checks that the Windows WMI service ("winmgmt") is running and tries to start it if not;
 * failures are only logged and the search still runs. It then queries MSSerial_PortName in the
 * root\WMI namespace and keeps ports whose instance name contains the id pair and that
 * SerialPort.GetPortNames currently lists. The result is a read-only list, empty when nothing
 * matches. A ManagementException during the query is logged and the ports found before it are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO.Ports;
using System.Management;
using System.ServiceProcess;
using Common.Logging;

namespace Brivono.RCPlus
{
    /// <summary>
    /// USB 助手。
    /// </summary>
    public class UsbHelper
    {
        /// <summary>
        /// 日志记录器。
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IList<string> GetPortName(UInt16 vid,UInt16 pid)
        {
            string targetServiceName = "winmgmt";
            ServiceController wmiService = new ServiceController(targetServiceName);
            try
            {
                // Start is issued without waiting for the service to reach Running, so the query
                // below may still meet a starting service.
                if (wmiService.Status != ServiceControllerStatus.Running)
                {
                    log.Warn("WMI服务未在运行中，尝试启动: " + wmiService.Status);
                    wmiService.Start();
                    log.Warn("WMI服务状态: " + wmiService.Status);
                }
            }
            catch (Exception ex)
            {
                log.Error("启动WMI服务失败。", ex);
            }
            finally
            {
                // The controller is disposed whether or not the status check or start succeeded.
                wmiService.Dispose();
            }
            // The list of present ports is taken once. WMI entries for ports that no longer exist
            // are then dropped by the Contains check below.
            string[] serialPorts = SerialPort.GetPortNames();
            List<string> usbHubPorts = new List<string>();
            // The ids are formatted as four uppercase hex digits, as instance names write them, so
            // vid 0x1A86 and pid 0x7523 become "VID_1A86&PID_7523".
            string filter = string.Format("VID_{0:X4}&PID_{1:X4}", vid, pid);
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSSerial_PortName"))
            {
                try
                {
                    foreach (ManagementObject queryObj in searcher.Get())
                    {
                        // Contains is case-sensitive, so it relies on instance names using the
                        // same uppercase hex as the filter.
                        if (queryObj["InstanceName"].ToString().Contains(filter))
                        {
                            string portName = queryObj["PortName"].ToString();
                            // A port seen in more than one WMI record is added only once.
                            if (!usbHubPorts.Contains(portName) && serialPorts.Contains(portName))
                            {
                                usbHubPorts.Add(portName);
                            }
                        }
                    }
                }
                catch (ManagementException ex)
                {
                    log.Error("检索时错误。", ex);
                }
            }
            return usbHubPorts.AsReadOnly();
        }

    }
}
