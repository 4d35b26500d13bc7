using System;
using System.Collections.Generic;

/// <summary>
/// 一张配置表的行容器（XxxDataObj 的基类）
/// </summary>
[Serializable]
public class Table2<T> where T : BaseData
{
    public List<T> datas = new List<T>();
}
