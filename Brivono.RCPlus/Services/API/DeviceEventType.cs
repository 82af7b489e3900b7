namespace Brivono.RCPlus.Services.API
{
    /// <summary>
    /// 设备事件类型
    /// </summary>
    public enum DeviceEventType
    {
        VersionCheck,
    }
}
