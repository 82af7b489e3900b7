/*
 * Behaves exactly like SerialPortDevice; its constructor only passes the protocol and port name to
 * the base.
 */
using Brivono.RCPlus.Protocals.Messaging;

namespace Brivono.RCPlus.IO
{
    /// <summary>
    /// 表示用户通过提供路径手动搜索的设备
    /// </summary>
    public class WiFiSerialPortDevice : SerialPortDevice
    {
        public WiFiSerialPortDevice(BaseProtocal baseProtocal, string portName) 
            : base(baseProtocal, portName)
        { }
    }
}
