/*
 * Row types for several data tables, each deriving from BaseData and exposing its key field
 * through UID, plus one Table2 wrapper per table and two ScriptableObject assets holding string
 * arrays. gridgroupData.InitGrids is the one method with real logic: it turns its block ids into
 * gridData rows found through Table<gridData>. The PostLoad methods are empty and the DebugInfo
 * methods log one row. BaseData's reflection helpers match public fields by name, so field names
 * here matter to them.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Grid group row: 25 block slots, each a gridData id, with 0 skipped by InitGrids.
/// </summary>
[Serializable]
public class gridgroupData : BaseData
{
    //自动生成表的构建，可以进行修改，但是重新转表会覆盖
    public int id;

    public string level;

    public string time;

    public string showInEditor;

    public string desc;

    public int block1;

    public int block2;

    public int block3;

    public int block4;

    public int block5;

    public int block6;

    public int block7;

    public int block8;

    public int block9;

    public int block10;

    public int block11;

    public int block12;

    public int block13;

    public int block14;

    public int block15;

    public int block16;

    public int block17;

    public int block18;

    public int block19;

    public int block20;

    public int block21;

    public int block22;

    public int block23;

    public int block24;

    public int block25;

    /// <summary>
    /// Filled only by InitGrids; null until then.
    /// </summary>
    public List<gridData> m_grids;

    public int UID { get { return id; } }

    /// <summary>
    /// The Block1..Block25 properties exist for InitGrids, which looks them up by the exact name
    /// "Block" plus a number; renaming one makes GetProperty return null and the GetValue call
    /// throw.
    /// </summary>
    public int Block1 { get { return block1; } }

    public int Block2 { get { return block2; } }

    public int Block3 { get { return block3; } }

    public int Block4 { get { return block4; } }

    public int Block5 { get { return block5; } }

    public int Block6 { get { return block6; } }

    public int Block7 { get { return block7; } }

    public int Block8 { get { return block8; } }

    public int Block9 { get { return block9; } }

    public int Block10 { get { return block10; } }

    public int Block11 { get { return block11; } }

    public int Block12 { get { return block12; } }

    public int Block13 { get { return block13; } }

    public int Block14 { get { return block14; } }

    public int Block15 { get { return block15; } }

    public int Block16 { get { return block16; } }

    public int Block17 { get { return block17; } }

    public int Block18 { get { return block18; } }

    public int Block19 { get { return block19; } }

    public int Block20 { get { return block20; } }

    public int Block21 { get { return block21; } }

    public int Block22 { get { return block22; } }

    public int Block23 { get { return block23; } }

    public int Block24 { get { return block24; } }

    public int Block25 { get { return block25; } }

    public void InitGrids()
    {
        m_grids = new List<gridData>();
        // Walks slots 1 to 25 in order, so m_grids keeps slot order with zero and unfound ids left
        // out; an id used in two slots is added twice.
        for (int i = 1; i <= 25; i++)
        {
            var gridId = (int)GetType().GetProperty("Block" + i).GetValue(this, null);
            if (gridId != 0)
            {
                var grid = Table<gridData>.Find(gridId);
                if (grid != null)
                {
                    // InitgridresData runs on each grid before it is stored, and again for a grid
                    // that appears in several slots.
                    grid.InitgridresData();
                    m_grids.Add(grid);
                }
            }
        }
    }
    public void PostLoad()
    {
        //可以对自动生成的数据修改，但是重新转表会覆盖
    }
}
/// <summary>
/// Grid resource row with a name and integer length and width.
/// </summary>
[Serializable]
public class gridresData : BaseData
{
    //自动生成表的构建，可以进行修改，但是重新转表会覆盖
    public int id;

    public string name;

    public int length;

    public int width;

    public int UID { get { return id; } }
    public void PostLoad()
    {
        //可以对自动生成的数据修改，但是重新转表会覆盖
    }
}
/// <summary>
/// Bonus item row. BuyCarManager counts type 1 as output speed and looks up type 2 for the
/// discount, reads value as a percent, and fills active with the saved flag, where "1" marks an
/// owned item.
/// </summary>
[Serializable]
public class itemData : BaseData
{
    //自动生成表的构建，可以进行修改，但是重新转表会覆盖
    public int id;

    public string name;

    public int level;

    public string desc;

    public int type;

    public int value;

    public float price;

    public string icon;

    public string active;

    public int UID { get { return id; } }
    public void PostLoad()
    {
        //可以对自动生成的数据修改，但是重新转表会覆盖
    }
}
/// <summary>
/// Mission row keyed by ID; task_id is a separate column, and columns such as accept_level and
/// comm_award stay raw strings.
/// </summary>
[Serializable]
public class missionsData : BaseData
{
    //自动生成表的构建，可以进行修改，但是重新转表会覆盖
    public int ID;

    public int task_id;

    public int task_type;

    public int task_subtype;

    public int task_logic;

    public string task_name;

    public string task_desc;

    public string accept_level;

    public string complete_condition;

    public string comm_award;

    public string mission_icon;

    public string task_name_eng;

    public string task_desc_eng;

    public int UID { get { return ID; } }
    public void PostLoad()
    {
        //可以对自动生成的数据修改，但是重新转表会覆盖
    }
    /// <summary>
    /// Logs all 13 columns in declaration order, joined by dashes.
    /// </summary>
    public void DebugInfo()
    {
        UnityEngine.Debug.Log(string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}-{8}-{9}-{10}-{11}-{12}", ID.ToString(), task_id, task_type.ToString(), task_subtype, task_logic, task_name, task_desc, accept_level, complete_condition, comm_award, mission_icon, task_name_eng, task_desc_eng));
    }
}
/// <summary>
/// Offline reward row keyed by min_time instead of an id, so rows with the same min_time share a
/// key.
/// </summary>
[Serializable]
public class offlinerewardData : BaseData
{
    //自动生成表的构建，可以进行修改，但是重新转表会覆盖
    public int min_time;

    public int max_time;

    public float revenue_multiple;

    public int UID { get { return min_time; } }
    public void PostLoad()
    {
        //可以对自动生成的数据修改，但是重新转表会覆盖
    }
}
/// <summary>
/// Road row with 30 block slots exposed as Block1..Block30, five more than gridgroupData.
/// </summary>
[Serializable]
public class roadData : BaseData
{
    //自动生成表的构建，可以进行修改，但是重新转表会覆盖
    public int ID;

    public int reward;

    public int diamonds;

    public int sceneColor;

    public int weather;

    public float speedmax;

    public int block1;

    public int block2;

    public int block3;

    public int block4;

    public int block5;

    public int block6;

    public int block7;

    public int block8;

    public int block9;

    public int block10;

    public int block11;

    public int block12;

    public int block13;

    public int block14;

    public int block15;

    public int block16;

    public int block17;

    public int block18;

    public int block19;

    public int block20;

    public int block21;

    public int block22;

    public int block23;

    public int block24;

    public int block25;

    public int block26;

    public int block27;

    public int block28;

    public int block29;

    public int block30;

    public int UID { get { return ID; } }

    public int Block1 { get { return block1; } }

    public int Block2 { get { return block2; } }

    public int Block3 { get { return block3; } }

    public int Block4 { get { return block4; } }

    public int Block5 { get { return block5; } }

    public int Block6 { get { return block6; } }

    public int Block7 { get { return block7; } }

    public int Block8 { get { return block8; } }

    public int Block9 { get { return block9; } }

    public int Block10 { get { return block10; } }

    public int Block11 { get { return block11; } }

    public int Block12 { get { return block12; } }

    public int Block13 { get { return block13; } }

    public int Block14 { get { return block14; } }

    public int Block15 { get { return block15; } }

    public int Block16 { get { return block16; } }

    public int Block17 { get { return block17; } }

    public int Block18 { get { return block18; } }

    public int Block19 { get { return block19; } }

    public int Block20 { get { return block20; } }

    public int Block21 { get { return block21; } }

    public int Block22 { get { return block22; } }

    public int Block23 { get { return block23; } }

    public int Block24 { get { return block24; } }

    public int Block25 { get { return block25; } }

    public int Block26 { get { return block26; } }

    public int Block27 { get { return block27; } }

    public int Block28 { get { return block28; } }

    public int Block29 { get { return block29; } }

    public int Block30 { get { return block30; } }
    public void PostLoad()
    {
        //可以对自动生成的数据修改，但是重新转表会覆盖
    }
}
/// <summary>
/// Scene color row with a texture name and R, G, B stored as ints.
/// </summary>
[Serializable]
public class scenecolorData : BaseData
{
    //自动生成表的构建，可以进行修改，但是重新转表会覆盖
    public int id;

    public string texture;

    public int R;

    public int G;

    public int B;

    public int UID { get { return id; } }
    public void PostLoad()
    {
        //可以对自动生成的数据修改，但是重新转表会覆盖
    }
    /// <summary>
    /// Logs the five columns joined by dashes.
    /// </summary>
    public void DebugInfo()
    {
        UnityEngine.Debug.Log(string.Format("{0}-{1}-{2}-{3}-{4}", id, texture, R, G, B));
    }
}

/// <summary>
/// Typed table containers; each binds Table2 to one row type and adds nothing.
/// </summary>
[Serializable]
public class ADCarsDataObj : Table2<ADCarsData>
{
}

/// <summary>
/// Asset holding car data as an array of strings.
/// </summary>
public class CheDataAsset : UnityEngine.ScriptableObject
{
    public string[] carData;
}

[Serializable]
public class FreeCarsDataObj : Table2<FreeCarsData>
{
}

[Serializable]
public class FreeCarsLevelUpDataObj : Table2<FreeCarsLevelUpData>
{
}

[Serializable]
public class gridDataObj : Table2<gridData>
{
}

[Serializable]
public class gridgroupDataObj : Table2<gridgroupData>
{
}

[Serializable]
public class gridresDataObj : Table2<gridresData>
{
}

[Serializable]
public class itemDataObj : Table2<itemData>
{
}

/// <summary>
/// Asset holding level data as an array of strings.
/// </summary>
public class LevelDataAsset : UnityEngine.ScriptableObject
{
    public string[] levelData;
}

[Serializable]
public class missionsDataObj : Table2<missionsData>
{
}

[Serializable]
public class offlinerewardDataObj : Table2<offlinerewardData>
{
}

[Serializable]
public class roadDataObj : Table2<roadData>
{
}

[Serializable]
public class scenecolorDataObj : Table2<scenecolorData>
{
}
