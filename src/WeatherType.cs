/// <summary>
/// 天气
/// </summary>
public enum WeatherType
{
    normal = 0,
    /// <summary>
    /// 夜晚
    /// </summary>
    night,
    /// <summary>
    /// 雨
    /// </summary>
    rain,
    /// <summary>
    /// 雪
    /// </summary>
    snow,
    /// <summary>
    /// 风
    /// </summary>
    wind,
}
