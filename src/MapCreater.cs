/*
 * Builds a race track from table data and runs the start, continue and multiplayer setup on top of
 * it. CreateRoad looks up a roadData row, Initgridgroup reads its Block1..Block30 group IDs into
 * m_gridGroup, _create lays every group's grids end to end along +X and −Z with connector pieces
 * at each direction change, and CombineMesh merges the child meshes. While building, _create fills
 * roadObjs, roadCornerList and safePoints, which StartGame, MultiPlayStartGame, the continue
 * methods, CreateMusicObj and Createbuilds read afterwards, so a road must be built before any of
 * them run. Update keeps a crown over whichever multiplayer car is nearest the finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

//简单的路的生成器
public class MapCreater : MonoBehaviour
{
    /// <summary>
    /// Root of the player car; it carries the CarController that StartGame, MultiPlayStartGame and
    /// the continue methods fetch and position.
    /// </summary>
    public GameObject carRoot;
    public GameCameraFllow carCam;
    /// <summary>
    /// Prefabs looked up by GameObject name through objsDic; Dictionary.Add in Start throws if two
    /// entries share a name.
    /// </summary>
    public List<GameObject> objs;
    public Dictionary<string, GameObject> objsDic;

    /// <summary>
    /// Every instantiated road piece in creation order (grid pieces, connectors, then the end
    /// piece); index 0 gives the start position and the last two entries give the finish direction.
    /// </summary>
    public List<GameObject> roadObjs = new List<GameObject>();
    /// <summary>
    /// One container per grid group plus the "End" container; DestroyRoads destroys these, which
    /// removes every road piece under them.
    /// </summary>
    public List<GameObject> roadParents = new List<GameObject>();
    /// <summary>
    /// Respawn candidates collected by _create on straight X-direction pieces; the continue methods
    /// pick one of them.
    /// </summary>
    public List<Vector3> safePoints = new List<Vector3>();

    /// <summary>
    /// Corner records from _create: entry 0 comes from the very first grid of the road, each later
    /// entry from a connector at a direction change.
    /// </summary>
    public List<RoadCorner> roadCornerList = new List<RoadCorner>();

    roadData m_roadData;

    /// <summary>
    /// Static so it survives the scene reload done by TestLoad; -1 means it has not yet been seeded
    /// from RoadID.
    /// </summary>
    private static int _RoadID = -1;
    public int RoadID = 1;

    CarController car;
    public Vector3 startPos;
    public Vector3 finishPos;

    /// <summary>
    /// Set by StartGame and MultiPlayStartGame from the level ID; ContinueGame reads it to restore
    /// the lights-off state after a respawn.
    /// </summary>
    int normalModelWeatherType;  //0的话就不需要关灯，1代表需要关灯

    #region 多人模式
    /// <summary>
    /// 皇冠
    /// </summary>
    public GameObject crownObj;
    public GameObject speedCubePerfab;
    public GameObject speedCubePerfabLeft;
    public GameObject speedCubePerfabMid;
    /// <summary>
    /// Container for the speed cubes; _create destroys the previous one and makes a new one each
    /// time a road is built.
    /// </summary>
    private Transform speedCubeParent;
    /// <summary>
    /// When true and multiCars is not empty, Update shows the crown over the leading car;
    /// StartGame, OnExit and OnDisable set it false.
    /// </summary>
    public bool isCrown = false;
    private Vector3 multiTempDis;
    /// <summary>
    /// Index into multiCars of the car currently nearest the finish, written by Update.
    /// </summary>
    private int crownParentIndex;

    /// <summary>
    /// Maps a multiplayer difficulty (keys 1 to 5, filled in Start) to ten AI level letters from
    /// which CreateAICar draws one letter per AI car.
    /// </summary>
    Dictionary<int, List<char>> multiLevelDifficultyDic = new Dictionary<int, List<char>>();

    /// <summary>
    /// Transforms of the multiplayer cars: AI cars first in spawn order, the player car last;
    /// Update and the start-grid shuffle index into it.
    /// </summary>
    private List<Transform> multiCars = new List<Transform>();
    /// <summary>
    /// 关卡引导
    /// </summary>
    public GameObject[] levelGuides;
    /// <summary>
    /// 是否开启外侧安全墙
    /// </summary>
    public bool openOutsideSafeWall;
    /// <summary>
    /// 是否开启内侧安全墙
    /// </summary>
    public bool openInsideSafeWall;

    public GameObject aiCarPrefab;
    List<CarControllerAI> aiCarList = new List<CarControllerAI>();
    /// <summary>
    /// Letters drawn for the current race; entry i becomes AI car i's AILevel from level 6 onward.
    /// </summary>
    private List<char> selectedAILevels;
    /// <summary>
    /// Start-grid slots for multiplayer: slot 0 is the player's position and one slot is added per
    /// AI car from level 8 onward.
    /// </summary>
    private List<Vector3> carpoints;

    #endregion

    private List<GameObject> cubes = new List<GameObject>();

    /// <summary>
    /// When set, Start builds the road numbered _RoadID at once and TestLoad reloads scene 0 ten
    /// seconds later with the next ID, stepping through roads one by one.
    /// </summary>
    public bool AutioNext = false;

    /// <summary>
    /// Grid groups of the current road, in the order of their Block slots; rebuilt by each
    /// CreateRoad.
    /// </summary>
    private List<gridgroupData> m_gridGroup;

    public MusicEff musicEff;
    public BuildCreater buildCreater;

    /// <summary>
    /// The "End" container placed where the last group finishes; its position is the final target
    /// point for CreateMusicObj and Createbuilds.
    /// </summary>
    private GameObject _gridGroupObj;

    /// <summary>
    /// Builds the name lookup for prefabs, optionally starts the auto-cycling road build, and fills
    /// the difficulty table.
    /// </summary>
    void Start()
    {
        objsDic = new Dictionary<string, GameObject>();
        foreach (var item in objs)
        {
            objsDic.Add(item.name, item);                
        }
        if(AutioNext)
        {
            StartCoroutine(TestLoad());
            // Only the first Start after launch seeds the static ID; later reloads keep the value
            // TestLoad incremented.
            if(_RoadID ==-1)
            {
                _RoadID = RoadID;
            }
            CreateRoad(_RoadID);
        }

        // Clearing first lets the five Add calls run without a duplicate-key exception; each list
        // holds exactly ten letters.
        multiLevelDifficultyDic.Clear();
        multiLevelDifficultyDic.Add(1, new List<char>() 
        {
            'C','C','C','C','C','D','D','D','D','D'
        });
        multiLevelDifficultyDic.Add(2, new List<char>()
        {
            'B','B','C','C','C','C','D','D','D','D'
        });
        multiLevelDifficultyDic.Add(3, new List<char>() 
        {
            'A','A','B','B','B','C','C','C','C','C'
        });
        multiLevelDifficultyDic.Add(4, new List<char>()
        {
            'S','A','A','B','B','B','B','B','B','B'
        });
        multiLevelDifficultyDic.Add(5, new List<char>()
        {
            'S','S','S','A','A','A','A','A','A','B'
        });
    }

    /// <summary>
    /// Waits ten seconds, moves the static road ID to the next value and reloads scene index 0,
    /// whose Start then builds that next road.
    /// </summary>
    IEnumerator TestLoad()
    {
        yield return new WaitForSeconds(10);
        _RoadID++;
        Application.LoadLevel(0);
    }
    /// <summary>
    /// Direction of the last placed grid: 0 when the cursor advanced along +X, any other value when
    /// it advanced along −Z, and -1 before the first grid, so the first grid never gets a
    /// connector.
    /// </summary>
    private int lastDir = -1;

    /// <summary>
    /// Finds the car nearest finishPos by Manhattan distance in the XZ plane and floats the crown
    /// above it.
    /// </summary>
    void Update()
    {
        if(isCrown != false && multiCars.Count > 0)
        {
            float minDis = float.MaxValue;
            for(int i = 0; i < multiCars.Count; i++)
            {
                multiTempDis = multiCars[i].position - finishPos;
                // Because the test is <=, a tie goes to the later car in multiCars. Example:
                // finish (0,0,-20), cars at (10,0,-5) and (3,0,-20) give 10+15=25 and 3+0=3, so
                // index 1 wins.
                if((Mathf.Abs(multiTempDis.x) + Mathf.Abs(multiTempDis.z)) <= minDis)
                {
                    minDis = (Mathf.Abs(multiTempDis.x) + Mathf.Abs(multiTempDis.z));
                    crownParentIndex = i;
                }
            }

            // Checking the active state first avoids calling SetActive every frame once the crown
            // is already shown.
            if(crownObj.activeInHierarchy != true)
            {
                crownObj.SetActive(true);
            }
            crownObj.transform.position = multiCars[crownParentIndex].position + Vector3.up * 2.0F;
        }
        else
        {
            if(crownObj.activeInHierarchy != false)
            {
                crownObj.SetActive(false);
            }
        }
    }



    /// <summary>
    /// Clears the previous guides, loads the road row and builds it in the order groups, pieces,
    /// combined mesh; the order matters because CombineMesh gathers the meshes that _create has
    /// just made. It does not remove an old road itself, so callers run DestroyRoads first. A
    /// missing row logs and returns with the guides hidden.
    /// </summary>
    public void CreateRoad(int roadID, bool isSpeed = false)
    {
        for(int i = 0; i < levelGuides.Length; i++)
        {
            levelGuides[i].gameObject.SetActive(false);
        }
        m_gridGroup = new List<gridgroupData>();

        m_roadData = Table<roadData>.Find(roadID);
        if (m_roadData == null)
        {
            Debug.Log("没有这条路:" + roadID);
            return;
        }

        Initgridgroup();
        _create(isSpeed);
        CombineMesh();

        // Guides are shown only on level 2.
        if(GameData.Instance.currentLevelID == 2)
        {
            for(int i = 0; i < levelGuides.Length; i++)
            {
                levelGuides[i].gameObject.SetActive(true);
            }
        }

        // The car root is enabled 0.1 seconds later by DelayShow rather than immediately.
        StartCoroutine(DelayShow());
    }

    IEnumerator DelayShow()
    {
        yield return new WaitForSeconds(0.1F);
        carRoot.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reads the properties Block1 through Block30 of the road row by reflection, in that order;
    /// each must exist and be an int, or the reflection call or the cast throws. A value of 0 marks
    /// an empty slot, and IDs with no gridgroupData row are skipped, so m_gridGroup may have fewer
    /// than 30 entries.
    /// </summary>
    void Initgridgroup()
    {
        for (int i = 1; i <= 30; i++)
        {
            int groupId = (int)m_roadData.GetType().GetProperty("Block" + i).GetValue(m_roadData, null);
            if (groupId != 0)
            {
                gridgroupData group = Table<gridgroupData>.Find(groupId);
                if (group != null)
                {
                    // Each group builds its grid list before it is stored, so _create can read
                    // m_grids directly.
                    group.InitGrids();
                    m_gridGroup.Add(group);
                }
            }
        }

        Debug.Log("m_gridGroup.Count:" + m_gridGroup.Count);
    }


    /// <summary>
    /// Rebuilds the road for the current level, sets the environment and places the player car at
    /// the start. Needs at least one grid group (roadObjs must have two entries for the finish
    /// step) and at least one corner for the width log; returns the first piece's position, not
    /// startPos.
    /// </summary>
    public Vector3 StartGame()
    {
        isCrown = false;

        DestroyRoads();
        CreateRoad(GameData.Instance.currentLevelID); //生成长短赛道
        GameController.Instance.colorHelper.LoadEnvironment(m_roadData.sceneColor);   //设置天空盒、背景、地面颜色

        //是否开启关天灯效果
        normalModelWeatherType = EndLessMapCreater.Instance.carChallenge.NormalModelWeather(GameData.Instance.currentLevelID);

        carRoot.SetActive(true);

        Debug.Log(roadObjs[0].transform.localScale.z * 12);
        // Offsets from the first piece by 12 in X, 0.1 up, and half of localScale.z times 12 back
        // along Z; for example a z scale of 2 gives a Z offset of −12.
        startPos = roadObjs[0].transform.position + new Vector3(12, 0.1f, -(roadObjs[0].transform.localScale.z * 12 * 0.5f));
        carRoot.transform.position = startPos;
        carCam.Init();

        car = carRoot.GetComponent<CarController>();
        car.bgIndex = UnityEngine.Random.Range(1, 6);
        car.GameReady(GameModel.normal);
        // The player gets two continues per run in both modes.
        car.continueTimes = 2;

        //决定角度
        Vector3 lastPieceEnd = (roadObjs[roadObjs.Count - 1].transform.position + new Vector3(0, 0, -(roadObjs[roadObjs.Count - 1].transform.localScale.z) * 12 * 0.5f));
        Vector3 prevPieceEnd = (roadObjs[roadObjs.Count - 2].transform.position + new Vector3(0, 0, -(roadObjs[roadObjs.Count - 2].transform.localScale.z) * 12 * 0.5f));

        Vector3 lastStep = lastPieceEnd - prevPieceEnd;
        finishPos = lastPieceEnd;
        // A mainly X-direction last step gives a 90° finish angle, otherwise 180°. Example: last
        // end (100,0,-50), previous end (80,0,-52) give a step of (20,0,2), and |20| > |2| selects
        // 90.
        if (Mathf.Abs(lastStep.x) > Mathf.Abs(lastStep.z))  //横着的
        {
            car.finishAngle = 90;
        }
        else
        {
            car.finishAngle = 180;
        }
        Debug.Log("终点角度：" + car.finishAngle);

        (UIManager.Instance.GetPanel(PanelType.GamePanel) as GamePanel).InitProgress(startPos, finishPos, carRoot.transform, GameModel.normal);

        Debug.Log("多人模式路面宽度：" + roadCornerList[0].roadWidth);
        return roadObjs[0].transform.position;
    }

    #region 多人模式游戏设置

    /// <summary>
    /// 多人模式开始游戏
    /// </summary>
    public void MultiPlayStartGame()
    {
        DestroyRoads();
        CreateRoad(GameData.Instance.currentLevelID, true);    //生成长短赛道
        GameController.Instance.MultiRank = 1;

        GameController.Instance.colorHelper.LoadEnvironment(m_roadData.sceneColor);   //设置天空盒、背景、地面颜色
        carRoot.SetActive(true);
        Debug.Log(roadObjs[0].transform.localScale.z * 12);

        startPos = roadObjs[0].transform.position + new Vector3(12, 0.1f, -(roadObjs[0].transform.localScale.z * 12 * 0.5f));
        carRoot.transform.position = startPos;
        carRoot.layer = 0;
        carCam.Init();

        car = carRoot.GetComponent<CarController>();
        car.bgIndex = UnityEngine.Random.Range(1, 6);
        car.GameReady(GameModel.Multiplayer);

        //是否开启关天灯效果
        normalModelWeatherType = EndLessMapCreater.Instance.carChallenge.NormalModelWeather(GameData.Instance.currentMultLevelID);

        car.continueTimes = 2;
        UtilTools.SetLayer(car.gameObject, 0);
        //决定角度
        Vector3 lastPieceEnd = (roadObjs[roadObjs.Count - 1].transform.position + new Vector3(0, 0, -(roadObjs[roadObjs.Count - 1].transform.localScale.z) * 12 * 0.5f));
        Vector3 prevPieceEnd = (roadObjs[roadObjs.Count - 2].transform.position + new Vector3(0, 0, -(roadObjs[roadObjs.Count - 2].transform.localScale.z) * 12 * 0.5f));
        Vector3 lastStep = lastPieceEnd - prevPieceEnd;
        finishPos = lastPieceEnd;

        if (Mathf.Abs(lastStep.x) > Mathf.Abs(lastStep.z))  //横着的
        {
            car.finishAngle = 90;
        }
        else
        {
            car.finishAngle = 180;
        }
        (UIManager.Instance.GetPanel(PanelType.GamePanel) as GamePanel).InitProgress(startPos, finishPos, carRoot.transform, GameModel.Multiplayer);
        // Recorded after placement so that a continue which resolves to the first safe point sends
        // the player back here.
        car.originPos = car.transform.position;
        //创建AI来进行比赛
        CreateAICar(roadCornerList[0].roadWidth);
    }

    /// <summary>
    /// 创建出车辆
    /// </summary>
    /// <param name="roadwidth"></param>
    private void CreateAICar(float roadwidth)
    {
        carpoints = new List<Vector3>();
        GameController.Instance.isDiaplayResult = false;
        GameController.Instance.rankNameList.Clear();
        GameController.Instance.aiNames.Clear();
        multiCars.Clear();
        aiCarList.Clear();

        //多人难度升级
        if (GameData.Instance.multLevelFinishTimes >= 2)
        {
            GameData.Instance.multLevelDifficulty++;
        }
        if (GameData.Instance.multLevelFinishTimes <= -2)
        {
            GameData.Instance.multLevelDifficulty--;
        }
        MrAdManager.Event("multi_play", "" + GameData.Instance.multLevelDifficulty, "");
        // Slot 0 of the start grid is the player's current position.
        carpoints.Add(car.transform.position);

        // AI count is half the first grid's width minus one, clamped to 2..10, and before level 8
        // also capped by the level number. Example: width 18 gives 9−1=8; on level 5 this becomes
        // min(8,5)=5, so numberLeft is 2 and numberRight is 3.
        int number = (int)(roadCornerList[0].roadWidth / 2.0f) - 1;
        number = Mathf.Clamp(number, 2, 10);
        if (GameData.Instance.currentLevelID < 8)     //井字走法的第四个关卡没有多人模式，直接进去是井字走法
        {
            number = Mathf.Min(number, GameData.Instance.currentLevelID);
        }

        int numberLeft = number / 2;
        int numberRight = number - numberLeft;

        // The drawn list is indexed by i for every AI car, so it must supply at least number
        // letters.
        selectedAILevels = MyExtension.GetRandomList<char>(multiLevelDifficultyDic[GameData.Instance.multLevelDifficulty], number);
        // AI names are read by index i below, one per AI car.
        GameController.Instance.aiNames = NameCreater.GetName(number, number / 2);

        for (int i = 0; i < number; i++)
        {
            CarControllerAI aiCar = GameObject.Instantiate(aiCarPrefab).GetComponent<CarControllerAI>();

            // Car IDs come from maxCarLevel−5 up to maxCarLevel+5, kept within 1..49, because the
            // integer Random.Range excludes its upper bound. Example: maxCarLevel 10 gives
            // Range(5,16), so IDs 5 to 15; maxCarLevel 48 gives Range(43,50).
            int min = GameData.Instance.maxCarLevel - 5;
            int max = GameData.Instance.maxCarLevel + 6;
            min = Mathf.Clamp(min, 1, 50);
            max = Mathf.Clamp(max, 1, 50);

            CarItem carItem = SlotManager.Instance.GetCarItemById(UnityEngine.Random.Range(min, max));
            // Loads the car model prefab by its path and parents a copy under the AI controller,
            // zeroing its local position so it sits on the controller's origin.
            var gameCar = GameObject.Instantiate(LoadCarItem(carItem));
            aiCar.carItem = carItem;
            aiCar.mapCreater = this;
            aiCar.aiName = GameController.Instance.aiNames[i];
            gameCar.transform.SetParent(aiCar.transform, false);
            // Sets the AI car's layer to 0, the same layer MultiPlayStartGame gives the player
            // car.
            UtilTools.SetLayer(aiCar.gameObject, 0);
            gameCar.transform.localPosition = Vector3.zero;
            aiCarList.Add(aiCar);

            multiCars.Add(aiCar.transform);

            aiCar.ChangePeople();
            //取出Box和FBXRoot
            aiCar.carBox = gameCar.GetComponentInChildren<BoxCollider>().transform.GetComponentInChildren<MeshRenderer>().transform;
            aiCar.carFBXRoot = gameCar.transform;
            //因为gameCar会被重新赋值，所以要重新创建漂移板子
            GameObject driftTrailRoot = new GameObject("DriftTrailRoot");
            driftTrailRoot.transform.SetParent(aiCar.carFBXRoot, false);
            aiCar.DriftTrailRoot = driftTrailRoot;

            // aiCar and gameCar are declared inside the loop, so each delayed callback captures
            // its own car; the timer name includes i so the callbacks stay distinct. The start
            // rotation is read 0.1 seconds later, not at spawn.
            TimerManager.AddDelayTimer("SetStartRotate" + i, 0.1F, (args) =>
              {
                  aiCar.startRotate = gameCar.transform.localEulerAngles;
              });
            //井字转弯的关卡（8关之前）不用岔开安排AI位置
            if (GameData.Instance.currentLevelID < 8)
            {
                // Before level 8 the AI cars line up 7 units apart along +X and alternate 3 units
                // to either side in Z. Example: startPos (12,0.1,-10) puts AI 0 at (19,0.1,-13)
                // and AI 1 at (26,0.1,-7).
                aiCar.transform.position =  new Vector3(
                startPos.x + 7 * (i + 1),
                startPos.y,
                startPos.z - Mathf.Pow(-1, i) * 3
                );
            }
            else
            {
                // From level 8 onward the car is not moved here; a slot is recorded instead and
                // assigned after the loop. The Z offset is ((numberRight/2−1)*2+1) with integer
                // division, for example numberRight 3 gives 1.
                carpoints.Add(new Vector3(
          startPos.x + 7 * (i + 1),
          startPos.y,
          startPos.z - ((numberRight / 2 - 1) * 2 + 1)));
            }

            // For level 8 and above this is recorded before the shuffle below moves the car.
            aiCar.originPos = aiCar.transform.position;

            // Levels 1 to 5 always use level 'D' AI, whatever letters were drawn.
            if (GameData.Instance.currentLevelID <= 5)
            {
                aiCar.AILevel = 'D';     //简单
            }
            else
            {
                aiCar.AILevel = selectedAILevels[i];
            }


            aiCar.finishAngle = this.car.finishAngle;
            aiCar.GameReady();




            (UIManager.Instance.GetPanel(PanelType.GamePanel) as GamePanel).AddNPC(aiCar.gameObject.transform, aiCar.carItem);
        }

        // The player is added last, giving number+1 transforms, the same count as carpoints on
        // these levels.
        multiCars.Add(this.car.transform);

        //土字走法的以后的关卡随机错乱爱各个车辆的位置
        if(GameData.Instance.currentLevelID >=8)
        {
            List<Vector3> tempCarPoints = new List<Vector3>();
            List<int> tempCarIndex = new List<int>();
            //随机化位置
            for (int i = 0; i < carpoints.Count; i++)
            {
                Vector3 tempPos = carpoints[i];
                if (i % 3 == 0)
                {
                    tempPos.z = -roadwidth / 5.0f - roadwidth / 2.0F;
                }
                else if (i % 3 == 1)
                {
                    tempPos.z = -roadwidth / 2.0F;
                }
                else if (i % 3 == 2)
                {
                    tempPos.z = roadwidth / 5.0f - roadwidth / 2.0F;
                }
                carpoints[i] = tempPos;
                //记录下索引
                tempCarIndex.Add(i);
            }

            //多人模式的位置岔开

            for (int i = 0; i < carpoints.Count; i++)
            {
                //随机一条路
                int randomIndex = UnityEngine.Random.Range(0, tempCarIndex.Count);
                // Picking a random remaining index and removing it draws every slot exactly once,
                // so no two cars share a slot.
                int tempCarSelect = tempCarIndex[randomIndex];
                tempCarPoints.Add(carpoints[tempCarSelect]);
                tempCarIndex.RemoveAt(randomIndex);
            }

            for (int i = 0; i < multiCars.Count; i++)
            {
                multiCars[i].position = tempCarPoints[i];
            }
        }
        //让npc和玩家相互不碰撞
        Physics.IgnoreLayerCollision(13, 13, true);
    }

    /// <summary>
    /// 多人模式选择车辆
    /// </summary>
    /// <param name="carItem"></param>
    /// <returns></returns>
    public GameObject LoadCarItem(CarItem carItem)
    {
        return Resources.Load<GameObject>("Cars/" + carItem.car_path + "/" + carItem.car_path);
    }

    //多人真实开始比赛
    public void MultiSureStart()
    {
        // AI cars start before the player car, all in the same call.
        if (aiCarList.Count > 0)
        {
            for (int i = 0; i < aiCarList.Count; i++)
            {
                aiCarList[i].CarStart();
            }
        }
        car.CarStart();
    }
    #endregion


    /// <summary>
    /// 正常模式日常开始比赛
    /// </summary>
    public void SureCarStart()
    {
        // car is null until StartGame or a continue method has fetched it.
        if (car != null)
        {
            car.CarStart();
        }
    }





    /// <summary>
    /// kx续玩
    /// </summary>
    public void ContinueGame()
    {
        car = carRoot.GetComponent<CarController>();
        float minSqrDis = float.MaxValue;
        int carStop = 0;
        float sqrDis;
        for (int i = 0; i < safePoints.Count; i++)
        {
            sqrDis = Vector3.SqrMagnitude(safePoints[i] - car.lastLeavePos);
            // Distance is tested before the filter, so a rejected point never changes the running
            // minimum.
            if (sqrDis < minSqrDis)
            {
                // Points with a larger X or a Z at or below the leave position are skipped,
                // because the track only advances along +X and −Z. Example: leave at (50,0,-30); A
                // (40,0,-20) at distance² 200 is kept, B (60,0,-20) and C (45,0,-35) are skipped,
                // so A wins.
                if (safePoints[i].x > car.lastLeavePos.x || safePoints[i].z <= car.lastLeavePos.z) { continue; }
                minSqrDis = sqrDis;
                carStop = i;
            }
        }

        //根据赛道方向判断使用哪个续玩点
        if (carStop == 0)     //如果使用初始续玩点，就返回原点
        {
            car.continuePos = car.originPos;
        }
        else
        {
            car.continuePos = safePoints[carStop];
        }

        carRoot.SetActive(true);
        carRoot.transform.position = safePoints[carStop];

        carCam.Init();
        car.ContinueGame();

        if(normalModelWeatherType == 1)
        {
            car.carChallenge.SetLightNoTweener(true);  //如果需要关灯效果，就关灯
        }
        (UIManager.Instance.GetPanel(PanelType.GamePanel) as GamePanel).StartTimer();  //续玩之后恢复计时
    }

    #region 多人模式的续玩

    /// <summary>
    /// Multiplayer respawn using the same safe-point choice, except that index 0 moves the car to
    /// its origin instead of to safePoints[0]. The car is not started here; MultiCarFlash starts it
    /// once the flashing ends.
    /// </summary>
    public void MultiContinueGame()
    {
        car = carRoot.GetComponent<CarController>();
        float minSqrDis = float.MaxValue;
        int carStop = 0;
        float sqrDis;
        for (int i = 0; i < safePoints.Count; i++)
        {
            sqrDis = Vector3.SqrMagnitude(safePoints[i] - car.lastLeavePos);
            if (sqrDis < minSqrDis)
            {
                if (safePoints[i].x > car.lastLeavePos.x || safePoints[i].z <= car.lastLeavePos.z) { continue; }
                minSqrDis = sqrDis;
                carStop = i;
            }
        }

        //根据赛道方向判断使用哪个续玩点
        if (carStop == 0)     //如果使用初始续玩点，就返回原点
        {
            car.continuePos = car.originPos;
            carRoot.transform.position = car.originPos;
        }
        else
        {
            car.continuePos = safePoints[carStop];
            carRoot.transform.position = safePoints[carStop];
        }

        carRoot.SetActive(true);

        carCam.Init();
        car.ContinueGame();
        car.CarBoxGetBack(false);
        // Started by name so that OnExit can stop it with StopCoroutine("MultiCarFlash").
        StartCoroutine("MultiCarFlash");
    }

    /// <summary>
    /// 多人车辆闪现
    /// </summary>
    /// <returns></returns>
    IEnumerator MultiCarFlash()
    {
        for(int index = 0; index < 3; index++)
        {
            car.gameObject.SetActive(false);

            yield return new WaitForSeconds(0.3f);
            car.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.3f);
        }
        SureCarStart();
    }

    /// <summary>
    /// AI车辆闪现
    /// </summary>
    /// <param name="aicar"></param>
    /// <returns></returns>
    IEnumerator MultiAICarFlash(CarControllerAI aicar)
    {
        if(aicar == null)
        {
            yield break;
        }

        for(int i = 0; i < 3; i++)
        {
            if(aicar == null)
            {
                yield break;
            }
            if(aicar.gameObject != null)
            {
                aicar.gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(0.2f);
            if(aicar == null)
            {
                yield break;
            }
            if(aicar.gameObject != null)
            {
                aicar.gameObject.SetActive(true);
            }

            yield return new WaitForSeconds(0.2f);
        }
        if(aicar == null)
        {
            yield break;
        }

        aicar.CarStart();
    }

    //AI汽车继续游戏
    public void MultiAIContinue(CarControllerAI aiCar)
    {
        float minSqrDis = float.MaxValue;
        int carStop = 0;
        float sqrDis;
        for (int i = 0; i < safePoints.Count; i++)
        {
            sqrDis = Vector3.SqrMagnitude(safePoints[i] - aiCar.lastLeavePos);
            if (sqrDis < minSqrDis)
            {
                if (safePoints[i].x > aiCar.lastLeavePos.x || safePoints[i].z <= aiCar.lastLeavePos.z) { continue; }
                minSqrDis = sqrDis;
                carStop = i;
            }
        }

        //根据赛道方向判断使用哪个续玩点
        if (carStop == 0)     //如果使用初始续玩点，就返回原点
        {
            aiCar.continuePos = aiCar.originPos;
            aiCar.transform.position = aiCar.originPos;
        }
        else
        {
            aiCar.continuePos = safePoints[carStop];
            aiCar.transform.position = safePoints[carStop];
        }

        aiCar.gameObject.SetActive(true);
        aiCar.ContinueGame();
        aiCar.CarBoxGetBack(false);
        StartCoroutine(MultiAICarFlash(aiCar));
    }
    #endregion
    /// <summary>
    /// DestroyImmediate removes the old pieces at once instead of at the end of the frame, so the
    /// CreateRoad that follows in the same call does not find them through GetComponentsInChildren
    /// in CombineMesh. It also clears the piece list, the music points and the game panel.
    /// </summary>
    public void DestroyRoads()
    {
        for (int i = 0; i < roadParents.Count; i++)
        {
            DestroyImmediate(roadParents[i]);
        }
        roadParents.Clear();
        roadObjs.Clear();
        musicEff.ClearAll();
        (UIManager.Instance.GetPanel(PanelType.GamePanel) as GamePanel).ClearAll();
    }

    //创建赛道
    public void _create(bool isSpeed)
    {
        float traceX = 0f;
        float traceZ = 0f;
        float lastWidth = 0f;

        // Reset so the first grid of every new road is treated as a start and gets no connector;
        // lastDir is not reset between groups, so turns are also detected across group borders.
        lastDir = -1;

        safePoints.Clear();
        roadCornerList.Clear();
        if (speedCubeParent != null)
        {
            DestroyImmediate(speedCubeParent.gameObject);
        }
        speedCubeParent = new GameObject("SpeedCubes").transform;

        // resIndex (1-based count of grids placed so far) and resCount (total grids) split the
        // road into halves for the safe-wall rules below.
        int resIndex = 0;   //用于记录创建了多少个道路模型
        int resCount = 0;  //记录所有小模型的数量
        // Flipped at every connector on levels 31 to 40, so wall sides alternate from one turn to
        // the next.
        bool lastGroup = true;
        foreach (var grids in m_gridGroup)
        {
            foreach (gridData item in grids.m_grids)
            {
                resCount++;
            }
        }

        //遍历所有square_road模型
        for (int i = 0; i < m_gridGroup.Count; i++)
        {
            // Group containers are children of this object at the running trace offset, so
            // positions built here are in this object's local space.
            GameObject gridGroupObj = new GameObject(m_gridGroup[i].UID.ToString());
            gridGroupObj.transform.SetParent(this.transform, false);
            gridGroupObj.transform.localPosition = new Vector3(traceX, 0f, traceZ);
            roadParents.Add(gridGroupObj);

            float posX = 0f;
            float posZ = 0f;
            //是否为square——road
            bool isOnlyRoad = true;
            //记录道路方向
            int dir = -1;
            //每一个模型中有若干个小模型
            for (int g = 0; g < m_gridGroup[i].m_grids.Count; g++)
            {
                resIndex++;
                // Width scales the table width by 1.2, but below level 30 by 1.5 − level×0.01
                // instead. Example: table width 10 gives 14 on level 10 and 12 on level 30 or
                // later.
                float width = m_gridGroup[i].m_grids[g].width * 1.2f;
                if (GameData.Instance.currentLevelID < 30)
                {
                    width = (m_gridGroup[i].m_grids[g].width * (1.5f - GameData.Instance.currentLevelID * 0.01f));
                }
                GameObject gridObj;
                GameObject cornerObjIn = null;
                GameObject cornerObjOut = null;

                // Runs only on a direction change after the first grid, so connectors appear
                // exactly between grids of different directions.
                if (lastDir != m_gridGroup[i].m_grids[g].dir && lastDir != -1)
                {
                    GameObject gridObjSlope = null;

                    if (m_gridGroup[i].m_grids[g].dir == 0)     //不在x轴，故右转
                    {
                        gridObjSlope = GameObject.Instantiate(objsDic["Connect_r"]);
                    }
                    else       //在x轴，故左转
                    {
                        gridObjSlope = GameObject.Instantiate(objsDic["Connect"]);
                    }

                    // Safe walls on the connector's IN and OUT children depend on the level band
                    // and the stored fail and success counts. Levels up to 10 always get both
                    // walls; the resIndex < resCount/2 test uses integer division, so with 9 grids
                    // only indices 1 to 3 count as the first half.
                    if (GameData.Instance.currentLevelID <= 10)
                    {
                        gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(true);
                        gridObjSlope.FindChild("IN").transform.gameObject.SetActive(true);
                    }
                    else if (GameData.Instance.currentLevelID <= 20)
                    {
                        // Levels 11 to 20: the OUT wall is always on; the IN wall is on in the
                        // first half, and in the second half only after at least one failure.
                        if (resIndex < resCount / 2)
                        {
                            gridObjSlope.FindChild("IN").transform.gameObject.SetActive(true);
                        }
                        else
                        {
                            if (PlayerPrefs.GetInt("FailCount", 0) > 0)  //失败过则有墙，否则无墙
                            {
                                gridObjSlope.FindChild("IN").transform.gameObject.SetActive(true);       //in有墙
                            }
                            else
                            {
                                gridObjSlope.FindChild("IN").transform.gameObject.SetActive(false);      //in无墙
                            }
                        }
                        gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(true);
                    }
                    else if (GameData.Instance.currentLevelID <= 30)
                    {
                        // Levels 21 to 30: in the first half IN is always on and OUT needs one
                        // failure; in the second half OUT is always on and IN needs two failures.
                        int totalCrash = PlayerPrefs.GetInt("FailCount", 0);

                        if (resIndex < resCount / 2)
                        {
                            if (totalCrash > 0)
                            {
                                gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(true);      //out有墙
                            }
                            else
                            {
                                gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(false);      //out无墙
                            }
                            gridObjSlope.FindChild("IN").transform.gameObject.SetActive(true);          //in侧一直有墙
                        }
                        else
                        {
                            if (totalCrash > 1)
                            {
                                gridObjSlope.FindChild("IN").transform.gameObject.SetActive(true);     //in有墙
                            }
                            else
                            {
                                gridObjSlope.FindChild("IN").transform.gameObject.SetActive(false);      //in无墙
                            }
                            gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(true);       //out侧一直有墙
                        }
                    }
                    else if (GameData.Instance.currentLevelID <= 40)
                    {
                        int totalCrash = PlayerPrefs.GetInt("FailCount", 0);  //失败次数
                        int success = PlayerPrefs.GetInt("SuccessCount", 0);  //成功次数

                        // Levels 31 to 40: with two or more successes exactly one wall is on and
                        // the side alternates per turn. Otherwise one failure turns OUT off, two
                        // turn IN off, and with no failures both are turned off at the end,
                        // overriding the earlier settings.
                        if (success >= 2)     //成功达2次就根据lastGroup切换安全墙位置
                        {
                            gridObjSlope.FindChild("IN").transform.gameObject.SetActive(!lastGroup);
                            gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(lastGroup);
                        }
                        else
                        {
                            if (totalCrash > 0)
                            {
                                gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(false);
                            }
                            else
                            {
                                gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(lastGroup);
                            }
                            if (totalCrash > 1)
                            {
                                gridObjSlope.FindChild("IN").transform.gameObject.SetActive(false);
                            }
                            else
                            {
                                gridObjSlope.FindChild("IN").transform.gameObject.SetActive(!lastGroup);
                            }
                            if(totalCrash == 0)  //没有失败过则不挂安全墙
                            {
                                gridObjSlope.FindChild("IN").transform.gameObject.SetActive(false);
                                gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(false);
                            }
                        }

                        lastGroup = !lastGroup;
                    }
                    else   //不挂任何安全墙
                    {
                        gridObjSlope.FindChild("IN").transform.gameObject.SetActive(false);
                        gridObjSlope.FindChild("OUT").transform.gameObject.SetActive(false);
                    }

                    gridObjSlope.transform.SetParent(gridGroupObj.transform, false);
                    gridObjSlope.transform.localPosition = new Vector3(posX, 0f, posZ);

                    // The connector is placed at the cursor, then the cursor jumps past it.
                    // Example turning into +X with lastWidth 12 and width 12: scale (1,1,1), posX
                    // grows by 12+4=16 and posZ drops by 2. Turning into −Z, posZ first drops by
                    // lastWidth, with the X and Z scales swapped.
                    if (m_gridGroup[i].m_grids[g].dir == 0)
                    {
                        posX += lastWidth;
                        gridObjSlope.transform.localScale = new Vector3(lastWidth / 12, 1, width / 12);
                        posX += 4 * gridObjSlope.transform.localScale.x;
                        posZ -= 2 * gridObjSlope.transform.localScale.z;
                    }
                    else
                    {
                        posZ -= lastWidth;
                        gridObjSlope.transform.localScale = new Vector3(width / 12, 1, lastWidth / 12);
                        posX += 4 * gridObjSlope.transform.localScale.x;
                        posZ -= 2 * gridObjSlope.transform.localScale.z;
                    }

                    gridObjSlope.SetActive(true);
                    roadObjs.Add(gridObjSlope);

                    // Always true inside this block; temporary GameObjects serve only to compute
                    // world-space inside and outside corner points, including the connector's
                    // 4×scale.x or 2×scale.z shift.
                    if (lastDir != m_gridGroup[i].m_grids[g].dir)
                    {
                        if (m_gridGroup[i].m_grids[g].dir == 1)
                        {
                            cornerObjIn = new GameObject(m_gridGroup[i].UID.ToString() + "-" + m_gridGroup[i].m_grids[g].UID.ToString());
                            cornerObjIn.transform.position = gridObjSlope.transform.position + new Vector3(0, 0, -lastWidth);
                            cornerObjIn.transform.position += Vector3.right * 4 * gridObjSlope.transform.localScale.x;
                        }
                        else
                        {
                            cornerObjIn = new GameObject(m_gridGroup[i].UID.ToString() + "-" + m_gridGroup[i].m_grids[g].UID.ToString());
                            cornerObjIn.transform.position = gridObjSlope.transform.position + new Vector3(lastWidth, 0, 0);
                            cornerObjIn.transform.position += Vector3.back * 2 * gridObjSlope.transform.localScale.z;
                        }
                    }

                    if (lastDir != m_gridGroup[i].m_grids[g].dir)
                    {
                        if (m_gridGroup[i].m_grids[g].dir == 1)
                        {
                            cornerObjOut = new GameObject(m_gridGroup[i].UID.ToString() + "-" + m_gridGroup[i].m_grids[g].UID.ToString());
                            cornerObjOut.transform.position = gridObjSlope.transform.position + new Vector3(width, 0, 0);
                            cornerObjOut.transform.position += Vector3.right * 4 * gridObjSlope.transform.localScale.x;
                        }
                        else
                        {
                            cornerObjOut = new GameObject(m_gridGroup[i].UID.ToString() + "-" + m_gridGroup[i].m_grids[g].UID.ToString());
                            cornerObjOut.transform.position = gridObjSlope.transform.position + new Vector3(0, 0, -width);
                            cornerObjOut.transform.position += Vector3.back * 2 * gridObjSlope.transform.localScale.z;

                        }
                    }

                    if (cornerObjIn != null && cornerObjOut != null)
                    {
                        Debug.Log(cornerObjIn.name + cornerObjOut.name);
                        //在弯道处生成尿路生成音频
                        int turnCornerType = (cornerObjOut.transform.position.z < cornerObjIn.transform.position.z) ? 1 : 0;
                        roadCornerList.Add(new RoadCorner
                        {
                            isSlope = true,
                            insidePoint = cornerObjIn.transform.position,
                            outsidePoint = cornerObjOut.transform.position,
                            roadWidth = width,
                            turnCornerType = turnCornerType,
                            isAddSpeedPot = true
                        });
                        
                        if (
                            m_gridGroup[i].m_grids[g].resId != 11 &&
                            m_gridGroup[i].m_grids[g].resId != 4 &&
                            m_gridGroup[i].m_grids[g].resId != 12 &&
                            m_gridGroup[i].m_grids[g].resId != 5 &&
                            m_gridGroup[i].m_grids[g].resId != 9 &&
                            m_gridGroup[i].m_grids[g].resId != 2 &&
                            m_gridGroup[i].m_grids[g].resId != 14 &&
                            m_gridGroup[i].m_grids[g].resId != 7 &&
                            m_gridGroup[i].m_grids[g].resId != 6 &&
                            m_gridGroup[i].m_grids[g].resId != 13
                            )
                        {
                        }
                        // The marker objects are destroyed and the references cleared, so the
                        // straight-piece corner code below sees null for this grid.
                        if (cornerObjIn != null)
                        {
                            Destroy(cornerObjIn);
                            cornerObjIn = null;
                        }
                        if (cornerObjOut != null)
                        {
                            Destroy(cornerObjOut);
                            cornerObjOut = null;
                        }
                    }

                    // Updated here so the corner test further down does not fire a second time for
                    // a grid that already got a connector.
                    lastDir = m_gridGroup[i].m_grids[g].dir;
                }

                if (objsDic.ContainsKey(m_gridGroup[i].m_grids[g].m_gridresData.name))
                {
                    gridObj = GameObject.Instantiate(objsDic[m_gridGroup[i].m_grids[g].m_gridresData.name]);
                }
                else
                {//无效的模型，用一个空物体占位
                    gridObj = new GameObject();
                }

                // Piece names are the grid UIDs; the group container carries the group UID.
                gridObj.name = m_gridGroup[i].m_grids[g].UID.ToString();

                gridObj.transform.SetParent(gridGroupObj.transform, false);
                gridObj.transform.localPosition = new Vector3(posX, 0f, posZ);

                // A single grid with any other resId makes the whole group not qualify.
                isOnlyRoad = isOnlyRoad && (m_gridGroup[i].m_grids[g].resId == 1 || m_gridGroup[i].m_grids[g].resId == 8);

                if (dir == -1)	//第一个模型，记录一下方向
                {
                    dir = m_gridGroup[i].m_grids[g].dir;
                }

                // Scale maps the prefab's authored size to the grid's size: along X, x = length /
                // authored length and z = width / authored width. Example: length 36 on a 12-long
                // prefab gives x scale 3.
                if (m_gridGroup[i].m_grids[g].dir == 0)
                {
                    posX += m_gridGroup[i].m_grids[g].length;
                    gridObj.transform.localScale = new Vector3((float)m_gridGroup[i].m_grids[g].length / m_gridGroup[i].m_grids[g].m_gridresData.length, 1, width / m_gridGroup[i].m_grids[g].m_gridresData.width);
                }
                else
                {
                    posZ -= m_gridGroup[i].m_grids[g].length;
                    gridObj.transform.localScale = new Vector3(width / m_gridGroup[i].m_grids[g].m_gridresData.width, 1, (float)m_gridGroup[i].m_grids[g].length / m_gridGroup[i].m_grids[g].m_gridresData.length);
                }

                // Because a connector already set lastDir, this fires only for the very first grid
                // of the road (lastDir −1). With lastWidth still 0 the inside point is the piece's
                // own position, producing roadCornerList[0].
                if (lastDir != m_gridGroup[i].m_grids[g].dir)
                {
                    if (m_gridGroup[i].m_grids[g].dir == 1)
                    {
                        cornerObjIn = new GameObject(m_gridGroup[i].UID.ToString() + "-" + m_gridGroup[i].m_grids[g].UID.ToString());
                        cornerObjIn.transform.position = gridObj.transform.position + new Vector3(0, 0, -lastWidth);
                    }
                    else
                    {
                        cornerObjIn = new GameObject(m_gridGroup[i].UID.ToString() + "-" + m_gridGroup[i].m_grids[g].UID.ToString());
                        cornerObjIn.transform.position = gridObj.transform.position + new Vector3(lastWidth, 0, 0);
                    }
                }

                if (lastDir != m_gridGroup[i].m_grids[g].dir)
                {
                    if (m_gridGroup[i].m_grids[g].dir == 1)
                    {
                        cornerObjOut = new GameObject(m_gridGroup[i].UID.ToString() + "-" + m_gridGroup[i].m_grids[g].UID.ToString());
                        cornerObjOut.transform.position = gridObj.transform.position + new Vector3(width, 0, 0);
                    }
                    else
                    {
                        cornerObjOut = new GameObject(m_gridGroup[i].UID.ToString() + "-" + m_gridGroup[i].m_grids[g].UID.ToString());
                        cornerObjOut.transform.position = gridObj.transform.position + new Vector3(0, 0, -width);
                    }
                }

                if (cornerObjIn != null && cornerObjOut != null)
                {
                    //在弯道处生成尿路生成音频

                    int turnCornerType = (cornerObjOut.transform.position.z < cornerObjIn.transform.position.z) ? 1 : 0;
                    roadCornerList.Add(new RoadCorner
                    {
                        isSlope = false,
                        insidePoint = cornerObjIn.transform.position,
                        outsidePoint = cornerObjOut.transform.position,
                        roadWidth = width,
                        turnCornerType = turnCornerType,
                        isAddSpeedPot = true
                    });


                }



                if (cornerObjIn != null)
                {
                    Destroy(cornerObjIn);
                    cornerObjIn = null;
                }
                if (cornerObjOut != null)
                {
                    Destroy(cornerObjOut);
                    cornerObjOut = null;
                }

                // lastWidth carries this grid's width to the next connector's scale and to the
                // safe point and speed cube offsets.
                lastWidth = width;
                lastDir = m_gridGroup[i].m_grids[g].dir;
                gridObj.SetActive(true);
                roadObjs.Add(gridObj);

                // find the next no corner model
                if (m_gridGroup[i].m_grids[g].resId == 1 || m_gridGroup[i].m_grids[g].resId == 8)
                {
                    // posX is the group-local cursor after this grid, so straight X pieces get a
                    // safe point only once the group has run past 30 units; the point sits half a
                    // width in X and −Z from the piece's position.
                    if (posX > 30 && m_gridGroup[i].m_grids[g].dir == 0)
                    {
                        safePoints.Add(gridObj.transform.position + new Vector3(lastWidth / 2, 0, -lastWidth / 2));
                    }
                }
            }

            //生成加速方块
            if (isOnlyRoad)
            {
                // A whole group of straight pieces running in X past 30 units also adds a safe
                // point at its container's position.
                if (dir == 0 && posX > 30)
                {
                    safePoints.Add(gridGroupObj.transform.position + new Vector3(lastWidth / 2, 0, -lastWidth / 2));
                }
                  //posZ != 0表示是赛道的方块，否则就是起点的方块
                if (gridGroupObj.transform.position.z != 0)
                {
                    // Cubes need a run longer than 40 units in the group's first direction.
                    // Example: lastWidth 12 and container at (100,0,-40) put an X-direction cube
                    // at (122,0,-48); Z-direction cubes use the Left prefab turned 90° about Y.
                    if ((dir == 0 && posX > 40) || (dir != 0 && posZ < -40))   //以走在X方向为准
                    {

                        GameObject obj = null;
                        if (dir == 0)     //走在X方向
                        {
                            obj = GameObject.Instantiate(speedCubePerfab);
                           Vector3 tempSpeedPos = gridGroupObj.transform.position + new Vector3(lastWidth / 2 + 16.0F, 0, -lastWidth / 2 - 2);
							obj.transform.position = tempSpeedPos;
                        }
                        else          //走在z方向
                        {
                            obj = GameObject.Instantiate(speedCubePerfabLeft);
                            Vector3 tempSpeedPos = gridGroupObj.transform.position + new Vector3(lastWidth / 2 + 2.0F, 0, -lastWidth / 2 - 10);
                            obj.transform.position = tempSpeedPos;
                        }

                        obj.transform.eulerAngles = dir != 0 ? new Vector3(0, 90, 0) : Vector3.zero;
                        obj.transform.parent = speedCubeParent;
                    }
                }

            }
            // The next group's container starts at this group's final cursor, so groups chain
            // without gaps.
            traceX += posX;
            traceZ += posZ;
        }

        // Created after all groups so its position is the road's end point; CreateMusicObj and
        // Createbuilds read it, which is why they run after this.
        _gridGroupObj = new GameObject("End");
        _gridGroupObj.transform.SetParent(this.transform, false);
        _gridGroupObj.transform.localPosition = new Vector3(traceX, 0f, traceZ);
        roadParents.Add(_gridGroupObj);

        //创建终点模块
        GameObject endobj = GameObject.Instantiate(objsDic["EndPoint"]);
        endobj.transform.SetParent(_gridGroupObj.transform, false);
        endobj.transform.localPosition = new Vector3(0f, 0f, 0f);

        // The offset is taken from the last grid's width before it is scaled up. Example:
        // lastWidth 12 gives an offset of 9 and a width of 30, so the end piece's scale is 2.5 on
        // both axes.
        float endOffset = lastWidth * 0.75f;
        lastWidth *= 2.5f;
        // The end piece shifts +Z by the offset when the road ends along X, or −X when it ends
        // along Z.
        if (lastDir == 0)   //x
        {
            endobj.transform.localScale = new Vector3(lastWidth / 12, 1, lastWidth / 12);
            endobj.transform.localPosition = new Vector3(0, 0, endOffset);

        }
        else
        {
            endobj.transform.localPosition = new Vector3(-endOffset, 0, 0);
            endobj.transform.localScale = new Vector3(lastWidth / 12, 1, lastWidth / 12);
        }


        endobj.SetActive(true);
        roadObjs.Add(endobj);

        CreateMusicObj();
        Createbuilds();
    }

    /// <summary>
    /// Feeds musicEff one pair of side lines per straight stretch: first from corner 0 to corner 1,
    /// then between each later pair of corners, and finally from the last corner to the End
    /// container. Fewer than two corners adds nothing.
    /// </summary>
    void CreateMusicObj()
    {
        if (roadCornerList == null || roadCornerList.Count < 2)
            return;
        ////初始
        musicEff.AddPointLeftDir0(roadCornerList[0].insidePoint + Vector3.forward * 5,roadCornerList[1].outsidePoint+5*Vector3.right+Vector3.forward*5);
        musicEff.AddPointRightDir0(roadCornerList[0].outsidePoint - Vector3.forward * 5, roadCornerList[1].insidePoint - 5*Vector3.right);

        // Corners alternate in direction, so odd i uses the Dir1 calls and even i the Dir0 calls;
        // this matches the road only when it begins along X. Example with four corners: 0→1 Dir0,
        // 1→2 Dir1, 2→3 Dir0, then 3→End chosen by lastDir.
        for (int i = 1; i < roadCornerList.Count-1; i++)
        {
            if (i % 2 == 1)
            {
                musicEff.AddPointLeftDir1(roadCornerList[i].outsidePoint + 5 * Vector3.right + Vector3.forward * 5, roadCornerList[i + 1].insidePoint + 5 * Vector3.right + Vector3.forward * 5);
                musicEff.AddPointRightDir1(roadCornerList[i].insidePoint - 6 * Vector3.right - Vector3.forward * 6, roadCornerList[i + 1].outsidePoint - 5 * Vector3.right - Vector3.forward * 5);
            }
            else
            {
                musicEff.AddPointLeftDir0(roadCornerList[i].insidePoint + Vector3.forward * 5 + 5 * Vector3.right, roadCornerList[i + 1].outsidePoint + 5 * Vector3.right + Vector3.forward * 5);
                musicEff.AddPointRightDir0(roadCornerList[i].outsidePoint - Vector3.forward * 5 - 6 * Vector3.right, roadCornerList[i + 1].insidePoint - 5 * Vector3.right);
            }
        }

        //最终
        if (lastDir == 0)
        {
            musicEff.AddPointLeftDir0(roadCornerList[roadCornerList.Count - 1].insidePoint + Vector3.forward * 5 + 5 * Vector3.right, _gridGroupObj.transform.position);
            musicEff.AddPointRightDir0(roadCornerList[roadCornerList.Count - 1].outsidePoint - Vector3.forward * 5 - 6 * Vector3.right, _gridGroupObj.transform.position);

        }
        else
        {
            musicEff.AddPointLeftDir1(roadCornerList[roadCornerList.Count - 1].outsidePoint + 5 * Vector3.right + Vector3.forward * 5, _gridGroupObj.transform.position - Vector3.forward);
            musicEff.AddPointRightDir1(roadCornerList[roadCornerList.Count - 1].insidePoint - 6 * Vector3.right - Vector3.forward * 6,_gridGroupObj.transform.position);

        }
    }

    /// <summary>
    /// Passes buildCreater the same point pairs and offsets that CreateMusicObj gives musicEff, so
    /// buildings follow the same side lines along every stretch.
    /// </summary>
    void Createbuilds()
    {
        if (roadCornerList == null || roadCornerList.Count < 2)
            return;
        ////初始
        buildCreater.AddPointLeftDir0(roadCornerList[0].insidePoint + Vector3.forward * 5, roadCornerList[1].outsidePoint + 5 * Vector3.right + Vector3.forward * 5);
        buildCreater.AddPointRightDir0(roadCornerList[0].outsidePoint - Vector3.forward * 5, roadCornerList[1].insidePoint - 5 * Vector3.right);

        for (int i = 1; i < roadCornerList.Count - 1; i++)
        {
            if (i % 2 == 1)
            {
                buildCreater.AddPointLeftDir1(roadCornerList[i].outsidePoint + 5 * Vector3.right + Vector3.forward * 5, roadCornerList[i + 1].insidePoint + 5 * Vector3.right + Vector3.forward * 5);
                buildCreater.AddPointRightDir1(roadCornerList[i].insidePoint - 6 * Vector3.right - Vector3.forward * 6, roadCornerList[i + 1].outsidePoint - 5 * Vector3.right - Vector3.forward * 5);
            }
            else
            {
                buildCreater.AddPointLeftDir0(roadCornerList[i].insidePoint + Vector3.forward * 5 + 5 * Vector3.right, roadCornerList[i + 1].outsidePoint + 5 * Vector3.right + Vector3.forward * 5);
                buildCreater.AddPointRightDir0(roadCornerList[i].outsidePoint - Vector3.forward * 5 - 6 * Vector3.right, roadCornerList[i + 1].insidePoint - 5 * Vector3.right);
            }
        }

        //最终
        if (lastDir == 0)
        {
            buildCreater.AddPointLeftDir0(roadCornerList[roadCornerList.Count - 1].insidePoint + Vector3.forward * 5 + 5 * Vector3.right, _gridGroupObj.transform.position);
            buildCreater.AddPointRightDir0(roadCornerList[roadCornerList.Count - 1].outsidePoint - Vector3.forward * 5 - 6 * Vector3.right, _gridGroupObj.transform.position);

        }
        else
        {
            buildCreater.AddPointLeftDir1(roadCornerList[roadCornerList.Count - 1].outsidePoint + 5 * Vector3.right + Vector3.forward * 5, _gridGroupObj.transform.position - Vector3.forward);
            buildCreater.AddPointRightDir1(roadCornerList[roadCornerList.Count - 1].insidePoint - 6 * Vector3.right - Vector3.forward * 6, _gridGroupObj.transform.position);

        }
    }


    /// <summary>
    /// Merges the meshes of child road pieces into one mesh on this object and hides their own
    /// renderers. Pieces with an EndPoint component, a BoxCollider or no MeshRenderer, and meshes
    /// already named "Combined", keep their own rendering.
    /// </summary>
    private void CombineMesh()
    {
        MeshFilter mf = GetComponent<MeshFilter>();
        if (mf.mesh != null)
        {
            Destroy(mf.mesh);
            mf.mesh = null;
        }

        // GetComponentsInChildren includes this object's own MeshFilter, which the "Combined" name
        // check is there to exclude.
        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
        CombineInstance[] combine = new CombineInstance[meshFilters.Length];
        Material[] submeshs = new Material[meshFilters.Length];
        // Multiplying it by each child's localToWorld gives that child's transform in this
        // object's space, which is the space the combined mesh is drawn in.
        Matrix4x4 worldToLocal = transform.worldToLocalMatrix;

        for (int i = 0; i < meshFilters.Length; i++)
        {
            if (meshFilters[i].GetComponent<EndPoint>()) continue;
            if (meshFilters[i].mesh.name.Contains("Combined")) continue;
            MeshFilter meshFilter = meshFilters[i];
            MeshRenderer renderer = meshFilters[i].GetComponent<MeshRenderer>();
            if (renderer == null
                || meshFilters[i].GetComponent<BoxCollider>() != null) continue;
            // sharedMesh is used so the source assets are read, not per-instance copies.
            combine[i].mesh = meshFilter.sharedMesh;
            combine[i].transform = worldToLocal * meshFilter.transform.localToWorldMatrix;
            // The source renderer is turned off so the piece is not drawn twice, once on its own
            // and once inside the combined mesh.
            renderer.enabled = false;
            submeshs[i] = renderer.sharedMaterial;
        }
        MeshFilter selfMF = GetComponent<MeshFilter>();
        if (selfMF.mesh != null)
        {
            DestroyImmediate(selfMF.mesh);
        }
        Mesh mesh = new Mesh();
        // The "Combined" name lets a later call recognise and skip this mesh.
        mesh.name = "Combined";
        selfMF.mesh = mesh;
        // With mergeSubMeshes true the result has a single submesh, drawn with this object's own
        // MeshRenderer material.
        mesh.CombineMeshes(combine, true);

        GetComponent<MeshRenderer>().enabled = true;

        //采用MeshCollider
        var myCollider = GetComponent<MeshCollider>();
        if (myCollider != null)
        {
            // The MeshCollider, when there is one, uses the merged road as its collision shape.
            myCollider.sharedMesh = mesh;
        }
    }

    /// <summary>
    /// 多人模式退出新游戏
    /// </summary>
    public void OnExit()
    {
        isCrown = false;
        // Stopping by name works only because MultiContinueGame started this coroutine by name.
        StopCoroutine("MultiCarFlash");
        crownObj.transform.SetParent(this.transform.parent);
        crownObj.SetActive(false);
        multiCars.Clear();

        if (aiCarList.Count > 0)
        {
            for(int i = 0; i < aiCarList.Count; i++)
            {
                aiCarList[i].StopCarTurn(); 
                aiCarList[i].ClearDriftTrail();
                Destroy(aiCarList[i].gameObject);
            }
            aiCarList.Clear();
        }
        musicEff.ClearAll();
        buildCreater.ClearAll();
    }

    /// <summary>
    /// 销毁道路
    /// </summary>
    void OnDisable()
    {
        isCrown = false;
        DestroyRoads();
    }
}
