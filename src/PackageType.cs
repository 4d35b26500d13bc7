/// <summary>
/// 包体类型（场景里在 GameController 上设置）
/// </summary>
public enum PackageType
{
    /// <summary>
    /// 原版
    /// </summary>
    Original,
    /// <summary>
    /// XS 版：新车不送钻石
    /// </summary>
    XS,
    /// <summary>
    /// 无广告版
    /// </summary>
    NoAd,
}
