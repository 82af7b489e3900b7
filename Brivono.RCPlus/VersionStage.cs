namespace Brivono.RCPlus
{
    /// <summary>
    /// 产品阶段（按名称读写：history.xml 的 m:stage，JSON 的 "stage"）
    /// </summary>
    public enum VersionStage
    {
        Release = 0,
        Alpha,
        Beta,
    }
}
