/// <summary>
/// 面板类型：每个成员就是面板的类名，UIManager 按类名在 Canvas 下找面板
/// </summary>
public enum PanelType
{
    MainPanel,
    GamePanel,
    ResultPanel,
    MultiResultPanel,
    OfflineRewardPanel,
    NewCarPanel,
    SelectCarPanel,
    CritPanel,
    MoneyPanel,
    PayTryCarPanel,
    FuHuoPanel,
}
