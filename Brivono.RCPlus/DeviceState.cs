/*
 * Two states, Normal at 0 and Bootloader at 1, as C# numbers unassigned members from zero.
 */
namespace Brivono.RCPlus
{
    /// <summary>
    /// 设备运行状态（应用程序或引导程序）
    /// </summary>
    public enum DeviceState
    {
        Normal,
        Bootloader,
    }
}
