using System;

/// <summary>
/// 赛道格子：resId 指向 gridresData 的模型，dir 为 0 时沿 +x，为 1 时沿 -z。
/// </summary>
[Serializable]
public class gridData : BaseData
{
    public int id;

    public int resId;

    public int dir;

    public int width;

    public int length;

    public gridresData m_gridresData;

    public int UID { get { return id; } }

    public void InitgridresData()
    {
        m_gridresData = Table<gridresData>.Find(resId);
    }
}
