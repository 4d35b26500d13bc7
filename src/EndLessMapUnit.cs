/*
 * Builds one segment of an endless road from table data and merges it into a single mesh. Init
 * fills a name-to-prefab lookup, clamps the index and picks a road id. CreateRoad then loads that
 * road's row, gives the unit its own material copy, gathers the row's block groups and lays out
 * one object per grid with _create. CombineMesh then folds the child meshes into this object's
 * mesh and collider. DestroyRoads removes everything the unit created.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndLessMapUnit : MonoBehaviour
{
    /// <summary>
    /// Clamped to at most 148 in Init. It selects the block of 20 candidate road ids.
    /// </summary>
    public int MapIndex;
    public Vector3 mapStartPos;
    /// <summary>
    /// Local cursor position after the last group, set by _create. The end-point marker is placed
    /// here.
    /// </summary>
    public Vector3 mapEndPos;

    /// <summary>
    /// Holds at most one coin object per unit. _create places it without parenting it to the unit,
    /// so DestroyRoads destroys it separately.
    /// </summary>
    public GameObject needDescoins;

    /// <summary>
    /// Prefab lookup by object name, filled in Init. Add throws if two prefabs share a name.
    /// </summary>
    public Dictionary<string, GameObject> objsDic;

    [HideInInspector] public roadData m_roadData;
    List<gridgroupData> m_gridGroup;

    //存储roadObj和parent主要用来删除道路
    public List<GameObject> roadObjs = new List<GameObject>();
    public List<GameObject> roadParents = new List<GameObject>();

    public List<Vector3> safePoints = new List<Vector3>();

    Material material;

    bool hasDes;

    public void Init(int mapIndex, Vector3 startPos)
    {
        objsDic = new Dictionary<string, GameObject>();
        foreach (var obj in EndLessMapCreater.Instance.objs)
        {
            objsDic.Add(obj.name, obj);
        }
        // Ids come in blocks of 20, so index 148 yields road ids 2961 to 2980. Any larger index
        // reuses that block.
        if (mapIndex > 148)
        {
            mapIndex = 148;
        }
        MapIndex = mapIndex;
        mapStartPos = startPos;
        //根据随机逻辑算出当前关应该生成的RoadID
        CreateRoad(GetRoadByIndex());
        if (mapIndex == 0)
        {
            // Only the first unit sets the creator's start point. It is the first road object's
            // position shifted 12 on x, 0.5 up, and toward -z by half its z scale times 12.
            EndLessMapCreater.Instance.startPos = roadObjs[0].transform.position + new Vector3(12, 0.5f, -(roadObjs[0].transform.localScale.z * 12) * 0.5f);
        }
    }

    public int RoadID = 1;

    /// <summary>
    /// 从当前关的候选道路中随机选出一条末端方向为1的道路。
    /// </summary>
    /// <returns></returns>
    public int GetRoadByIndex()
    {
        //根据条件筛选
        List<int> roadIds = new List<int>();
        // Index 3 scans ids 61 to 80. Each id is checked by loading its Block1..Block30 groups.
        for (int i = (MapIndex * 20); i < ((MapIndex + 1) * 20); i++)
        {
            roadData road = Table<roadData>.Find(i + 1);
            List<gridgroupData> gridGroups = new List<gridgroupData>();
            for (int j = 1; j <= 30; j++)
            {
                // Reads the BlockN property by reflection. A value that is not an int counts as 0,
                // meaning no group.
                int groupId = (road.GetType().GetProperty("Block" + j).GetValue(road, null)) as int? ?? 0;
                if (groupId != 0)
                {
                    gridgroupData group = Table<gridgroupData>.Find(groupId);
                    if (group != null)
                    {
                        gridGroups.Add(group);
                    }
                }
            }
            if (gridGroups.Count == 0)
            {
                continue;
            }
            // Only the last group is expanded into grids, because only its final grid's direction
            // is tested.
            gridGroups[gridGroups.Count - 1].InitGrids();
            if (gridGroups[gridGroups.Count - 1].m_grids.Count ==0)
            {
                continue;
            }
            if (gridGroups[gridGroups.Count - 1].m_grids[gridGroups[gridGroups.Count - 1].m_grids.Count - 1].dir == 1)
            {
                roadIds.Add(i + 1);
            }
        }
        if (roadIds.Count > 0)
        {
            return roadIds[Random.Range(0, roadIds.Count)];
        }
        else
        {
            return 53;
        }
    }

    void Start()
    {

    }
    void Update()
    {

    }
    private static int _RoadID = -1;

    public void CreateRoad(int roadID)
    {
        m_gridGroup = new List<gridgroupData>();
        m_roadData = Table<roadData>.Find(roadID);
        if (m_roadData == null)
        {
            Debug.Log("没有这条路:" + roadID);
            return;
        }
        if (MapIndex == 0)
        {
            GameController.Instance.colorHelper.LoadEnvironment(m_roadData.sceneColor);
        }
        // Instantiated so the colors loaded into it affect this unit only, and so DestroyRoads can
        // destroy it without touching the shared material.
        material = Instantiate(GameController.Instance.colorHelper.m_roadMat);
        GetComponent<MeshRenderer>().material = material;
        GameController.Instance.colorHelper.LoadEnvironmentMaterial(material, m_roadData.sceneColor);

        // Order matters: _create needs m_gridGroup filled, and CombineMesh needs the child objects
        // that _create adds.
        Initgridgroup();
        _create();
        CombineMesh();
    }

    private void Initgridgroup()
    {
        //模块表
        for (int i = 1; i <= 30; i++)
        {
            // Uses the same reflective BlockN read as GetRoadByIndex, but every found group is
            // expanded with InitGrids, because _create needs each group's grids.
            int groupId = (m_roadData.GetType().GetProperty("Block" + i).GetValue(m_roadData, null)) as int? ?? 0;
            if (groupId != 0)
            {
                gridgroupData group = Table<gridgroupData>.Find(groupId);
                if (group != null)
                {
                    group.InitGrids();
                    m_gridGroup.Add(group);
                }
            }
        }
        Debug.Log("m_gridGroup.Count:" + m_gridGroup.Count);
    }
    public void DestroyRoads()
    {
        if (hasDes)
        {
            return;
        }
        hasDes = true;
        // Destroying each parent also removes the road objects under it, so roadObjs only needs
        // clearing.
        for (int i = 0; i < roadParents.Count; i++)
        {
            Destroy(roadParents[i]);
        }
        roadParents.Clear();
        roadObjs.Clear();
        safePoints.Clear();
        if (needDescoins != null)
        {
            Destroy(needDescoins);
        }
        Destroy(material);
        Destroy(GetComponent<MeshFilter>().sharedMesh);
        Destroy(this.gameObject);
    }


    /// <summary>
    /// 创建道路
    /// </summary>
    public void _create()
    {
        // x and z are the running cursor in the unit's local space. Direction 0 advances +x and
        // direction 1 advances -z.
        float x = mapStartPos.x;
        float z = mapStartPos.z;
        float lastWidth = 0;
        // lastDir carries over between groups, so a corner piece is also added when a group starts
        // in a different direction from the one the previous group ended in.
        int lastDir = -1;
        safePoints.Clear();

        foreach (var group in m_gridGroup)
        {
            // Each group gets its own parent at the cursor. sub_x and sub_z track offsets inside
            // that parent.
            GameObject par = new GameObject(group.UID.ToString());
            par.transform.SetParent(transform, false);
            par.transform.localPosition = new Vector3(x, 0, z);

            roadParents.Add(par);

            int sub_x = 0;
            int sub_z = 0;

            // Stays true only if every grid of the group has resId 1 or 8.
            bool canCreateCoins = true;
            int firstDir = -1;

            foreach (var grid in group.m_grids)
            {
                // For these resource ids, a change of direction inserts a width-by-width "lu01"
                // square and shifts by the width. Because lastDir starts at -1, the first such piece
                // always gets one.
                if (grid.resId == 11 || grid.resId == 4 || grid.resId == 12 || grid.resId == 5 || grid.resId == 9
                    || grid.resId == 2 || grid.resId == 14 || grid.resId == 7 || grid.resId == 6 || grid.resId == 13)
                {
                    if (lastDir != grid.dir)
                    {
                        Debug.Log("NeedAdd:" + grid.id);
                        GameObject add = Instantiate(objsDic["lu01"]);
                        add.transform.SetParent(par.transform, false);
                        add.transform.localPosition = new Vector3(sub_x, 0, sub_z);

                        if (grid.dir == 0)
                        {
                            sub_x += grid.width;
                            // Width 6 gives a scale of 6 / 12 = 0.5 on x and z and advances the
                            // offset by 6 before the grid itself is placed.
                            add.transform.localScale = new Vector3(grid.width / 12f, 1, grid.width / 12f);
                        }
                        else
                        {
                            sub_z -= grid.width;
                            add.transform.localScale = new Vector3(grid.width / 12f, 1, grid.width / 12f);
                        }
                        add.SetActive(true);
                        roadObjs.Add(add);
                    }
                }

                GameObject go;
                // A resource name with no prefab gets an empty GameObject, which still takes up
                // its length in the layout.
                if (objsDic.ContainsKey(grid.m_gridresData.name))
                {
                    go = Instantiate(objsDic[grid.m_gridresData.name]);
                }
                else
                {
                    go = new GameObject();
                }

                go.name = grid.UID.ToString();
                go.transform.SetParent(par.transform, false);
                go.transform.localPosition = new Vector3(sub_x, 0, sub_z);

                canCreateCoins &= (grid.resId == 1) || (grid.resId == 8);
                if (firstDir == -1)
                {
                    firstDir = grid.dir;
                }
                // Scale is the grid's size over the resource's size: length 24 over resource
                // length 12 gives an x scale of 2. For direction 1 the axes swap, and length goes
                // on z.
                if (grid.dir == 0)
                {
                    sub_x += grid.length;
                    go.transform.localScale = new Vector3((float)grid.length / grid.m_gridresData.length, 1, (float)grid.width / grid.m_gridresData.width);
                }
                else
                {
                    sub_z -= grid.length;
                    go.transform.localScale = new Vector3((float)grid.width / grid.m_gridresData.width, 1, (float)grid.length / grid.m_gridresData.length);
                }

                // lastWidth keeps the last piece's width. The coin offset and the end point size use
                // it.
                lastWidth = grid.width;
                lastDir = grid.dir;
                go.SetActive(true);
                roadObjs.Add(go);
                if (grid.resId == 1 || grid.resId == 8)
                {
                    // Range(0, 10) < 3 gives a 30% chance. A coin also needs a direction-0 grid,
                    // an offset above 30 inside the group, a target world x above 20, and no coin
                    // placed yet.
                    if (sub_x > 30 && grid.dir == 0 && UnityEngine.Random.Range(0, 10) < 3
                        && needDescoins == null && ((go.transform.position + new Vector3(lastWidth / 2f, 0f, -lastWidth / 2f)).x > 20))
                    {
                        needDescoins = Instantiate(EndLessMapCreater.Instance.coins[Random.Range(0, EndLessMapCreater.Instance.coins.Count)]);
                        needDescoins.transform.position = go.transform.position + new Vector3(lastWidth / 2f, 0f, -lastWidth / 2f);
                    }
                }
            }
            // A group-wide chance for a coin at the group's origin, used when all its grids
            // qualify and the group starts in direction 0. A coin already placed for a grid blocks
            // it.
            if (canCreateCoins && firstDir == 0 && sub_x > 30 && ((par.transform.position + new Vector3(lastWidth / 2f, 0f, -lastWidth / 2f)).x > 20)
                && UnityEngine.Random.Range(0, 10) < 3 && needDescoins == null)
            {
                needDescoins = Instantiate(EndLessMapCreater.Instance.coins[Random.Range(0, EndLessMapCreater.Instance.coins.Count)]);
                needDescoins.transform.position = par.transform.position + new Vector3(lastWidth / 2f, 0f, -lastWidth / 2f);
            }
            // The group's offsets move the cursor, so the next group starts where this one ended.
            x += sub_x;
            z += sub_z;
        }
        mapEndPos = new Vector3(x, 0, z);


        GameObject parent = new GameObject("StepEndPoint");
        parent.transform.SetParent(transform, false);
        parent.transform.localPosition = new Vector3(x, 0, z);
        roadParents.Add(parent);

        GameObject stepEndPoint = Instantiate(objsDic["StepEndPoint"]);
        stepEndPoint.transform.SetParent(parent.transform, false);
        stepEndPoint.transform.localPosition = new Vector3(0, 0, 0);

        // The end marker is sized from the last grid's width. Width 12 gives a scale of 30 / 12 =
        // 2.5 and an offset of 9, toward +z after direction 0 and toward -x otherwise. With no
        // grids, lastWidth is 0 and lastDir -1 takes the else branch.
        float endOffset = lastWidth * 0.75f;
        lastWidth = lastWidth * 2.5f;
        if (lastDir == 0)
        {
            stepEndPoint.transform.localScale = new Vector3(lastWidth / 12f, 1, lastWidth / 12);
            stepEndPoint.transform.localPosition = new Vector3(0, 0, endOffset);
        }
        else
        {
            stepEndPoint.transform.localPosition = new Vector3(-endOffset, 0, 0);
            stepEndPoint.transform.localScale = new Vector3(lastWidth / 12f, 1, lastWidth / 12);
        }
        stepEndPoint.SetActive(true);
        roadObjs.Add(stepEndPoint);
    }

    void CombineMesh()
    {

        MeshFilter selfFilter = GetComponent<MeshFilter>();


        // A previous mesh on this object is destroyed before rebuilding.
        if (selfFilter.mesh != null)
        {
            Destroy(selfFilter.mesh);
            selfFilter.mesh = null;
        }

        // The result also includes this object's own filter. Objects with an EndPoint component,
        // meshes named Combined, and filters without a renderer are left out.
        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
        CombineInstance[] combines = new CombineInstance[filters.Length];

        Material[] materials = new Material[filters.Length];

        for (int i = 0; i < filters.Length; i++)
        {
            if (filters[i].GetComponent<EndPoint>())
            {
                continue;
            }

            if (filters[i].mesh.name.Contains("Combined"))
            {
                continue;
            }

            MeshFilter filter = filters[i];
            MeshRenderer renderer = filters[i].GetComponent<MeshRenderer>();
            if (renderer == null)
            {
                continue;
            }
            combines[i].mesh = filter.sharedMesh;

            // Maps each child mesh from its world space into this object's local space, so the
            // merged mesh lines up under this transform.
            combines[i].transform = transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
            // The child renderer is turned off because the combined mesh now draws it. The child
            // object itself stays so DestroyRoads can remove it.
            renderer.enabled = false;
            materials[i] = renderer.sharedMaterial;
        }
        MeshFilter newfilter = GetComponent<MeshFilter>();

        if (newfilter.mesh != null)
        {
            DestroyImmediate(newfilter.mesh);
        }

        Mesh mesh = new Mesh();
        mesh.name = "Combined";
        newfilter.mesh = mesh;
        // mergeSubMeshes true produces a single submesh, drawn with this object's one material.
        mesh.CombineMeshes(combines, true);
        GetComponent<MeshRenderer>().enabled = true;

        MeshCollider meshCollider = GetComponent<MeshCollider>();
        if (meshCollider != null)
        {
            meshCollider.sharedMesh = mesh;
        }
    }


    public void ChangeEnvironment()
    {
        GameController.Instance.colorHelper.ChangeEnvironment(m_roadData.sceneColor);
    }
}
