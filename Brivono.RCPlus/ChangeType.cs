namespace Brivono.RCPlus
{
    /// <summary>
    /// 更改类型（按名称读写：m:log @type，JSON 的 "type"）
    /// </summary>
    public enum ChangeType
    {
        NoData = 0,
        BugFixed,
        NewFeature,
        Optimization,
    }
}
