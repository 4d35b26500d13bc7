/*
 * Singleton on the "Scripts" object, found on first access. It starts the three race modes, routes
 * race results to the result panels, and runs the coin economy. A static string-keyed dispatcher
 * multicasts events, and this class listens to event_updatecoin to refresh every active BasePanel.
 * Start sets the player's car, shows the main menu and launches two coroutines: a one-second
 * income tick that adds, broadcasts and saves, and a one-shot offline reward computed from the
 * saved time. SetPlayerCar rebuilds the model under the car root only when the CarItem changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 游戏控制器：从主界面开始三种比赛，比赛结束时打开结算面板，每秒按棋盘产出加金币，
/// 启动时发离线收益；选车和玩家赛车的模型。挂在 "Scripts" 上。
/// </summary>
public class GameController : MonoBehaviour
{
    private static GameController _instance;

    public static GameController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.Find("Scripts").GetComponent<GameController>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// 全局事件：event_outputspeed（棋盘产出变了，参数为每秒产出）、event_updatecoin（金币变了，参数为金币数）、
    /// event_triggertrycar（闯关或多人失败）
    /// </summary>
    public static class EventDispatcher
    {
        private static Dictionary<string, Action<object>> listeners = new Dictionary<string, Action<object>>();

        public static void AddEventListener(string name, Action<object> listener)
        {
            Action<object> old;
            listeners.TryGetValue(name, out old);
            // Delegate combination also works when no entry exists yet (null + listener). Adding
            // the same listener twice makes it fire twice.
            listeners[name] = old + listener;
        }

        public static void RemoveEventListener(string name, Action<object> listener)
        {
            Action<object> old;
            if (listeners.TryGetValue(name, out old))
            {
                // Removing the last listener leaves a null entry, which DispatchEvent treats as
                // having no listeners.
                listeners[name] = old - listener;
            }
        }

        public static void DispatchEvent(string name, object arg = null)
        {
            Action<object> listener;
            if (!listeners.TryGetValue(name, out listener) || listener == null)
            {
                return;
            }
            // GetInvocationList returns a new array, so removing entries inside the loop does not
            // affect this pass.
            foreach (Action<object> item in listener.GetInvocationList())
            {
                // 监听者已被销毁（换场景）时顺便移除
                if (item.Target is UnityEngine.Object obj && obj == null)
                {
                    RemoveEventListener(name, item);
                    continue;
                }
                item(arg);
            }
        }
    }

    #region 字段

    /// <summary>
    /// 当前游戏模式
    /// </summary>
    public GameModel gameModel;
    public MapCreater mapCreater;
    public ColorHelper colorHelper;
    /// <summary>
    /// 第一关的新手引导
    /// </summary>
    public GuidePanel guidePanel;
    /// <summary>
    /// 包体类型（场景里设置）
    /// </summary>
    public PackageType packageType;
    /// <summary>
    /// 新手引导开关，1 = 开（合成提示、结算后存档）
    /// </summary>
    public int isGuide = 1;
    /// <summary>
    /// 还要投放的免费车数量（SlotPanel.StartCheckADCar 用）
    /// </summary>
    public int freeCarCount;
    /// <summary>
    /// 当前使用的车，从 1 开始，存在 "CurrentCarId"
    /// </summary>
    public int currentCarId = 1;
    /// <summary>
    /// 玩家名字
    /// </summary>
    public string playName;
    /// <summary>
    /// 产出 +200% / +500% 加成（BuyCarManager.SyncSpeed 读）
    /// </summary>
    public bool up2RateSpeed;
    public bool up5RateSpeed;
    /// <summary>
    /// 本局用时
    /// </summary>
    public float GameTimer;
    /// <summary>
    /// 多人模式下一个到终点的名次
    /// </summary>
    public int MultiRank = 1;
    /// <summary>
    /// 多人模式按到达顺序的名字
    /// </summary>
    public List<string> rankNameList = new List<string>();
    public List<string> aiNames = new List<string>();
    /// <summary>
    /// 多人结算是否已显示
    /// </summary>
    public bool isDiaplayResult;
    /// <summary>
    /// 闯关剩余试车次数（试车时用高 10 级的车）
    /// </summary>
    public int normalTryTimes;
    /// <summary>
    /// 没有试车时的闯关连续失败次数
    /// </summary>
    public int normalFailTimes;

    /// <summary>
    /// 上次存档时间（启动时读，离线收益用）
    /// </summary>
    private string lastOnlineTime;

    #endregion

    private void Awake()
    {
        // The car id defaults to 1, and an empty time string means there is no saved session.
        currentCarId = PlayerPrefs.GetInt("CurrentCarId", 1);
        lastOnlineTime = PlayerPrefs.GetString("LastOnlineTime", "");
        // Subscribed in Awake and removed in OnDestroy, so the dispatcher does not keep calling a
        // destroyed controller.
        EventDispatcher.AddEventListener("event_updatecoin", OnUpdateCoin);
    }

    private void OnDestroy()
    {
        EventDispatcher.RemoveEventListener("event_updatecoin", OnUpdateCoin);
    }

    private void Start()
    {
        SetPlayerCar(SlotManager.Instance.GetCarItemById(currentCarId));
        ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).ShowMainPanel();
        StartCoroutine(CoinIncome());
        StartCoroutine(CheckOfflineReward());
    }

    private void OnApplicationQuit()
    {
        GameData.Instance.SaveData();
    }

    /// <summary>
    /// 金币变化时刷新所有打开着的面板
    /// </summary>
    private void OnUpdateCoin(object arg)
    {
        double coin = Convert.ToDouble(arg);
        // GetComponentsInChildren skips inactive objects, so only panels that are currently shown
        // get UpdateCoin.
        foreach (var panel in GameObject.Find("Canvas").GetComponentsInChildren<BasePanel>())
        {
            panel.UpdateCoin(coin);
        }
    }

    #region 金币产出

    /// <summary>
    /// 每秒实际收入：棋盘产出 × 产出倍率，永久双倍礼包再 ×2
    /// </summary>
    public decimal IncomePerSecond(decimal outputSpeed)
    {
        // Example: output 100/s with coinSpeed 3 gives 300; the permanent double bonus makes it
        // 600.
        decimal income = outputSpeed * GameData.Instance.coinSpeed;
        if (HuaWeiVipController.ins.DoubleAdditionForever)
        {
            income *= 2;
        }
        return income;
    }

    /// <summary>
    /// 每秒（游戏时间）加一次收入并存档
    /// </summary>
    IEnumerator CoinIncome()
    {
        while (true)
        {
            yield return new WaitForSeconds(1);
            // The board output is recomputed on every tick, so merges, moves and trashing affect
            // the next second's income.
            GameData.Instance.coinNum += (double)IncomePerSecond(SlotPanel.Instance.UpdateOutputSpeed());
            EventDispatcher.DispatchEvent("event_updatecoin", GameData.Instance.coinNum);
            GameData.Instance.SaveData();
        }
    }

    /// <summary>
    /// 离线收益：离开的秒数落在 offlinerewardData 哪一行（min_time..max_time），
    /// 收益 = 每秒收入 × 秒数 × revenue_multiple；超过最后一行按最后一行的 max_time 算
    /// </summary>
    IEnumerator CheckOfflineReward()
    {
        // BuyCarManager 的 Start 等一帧才算出产出倍率
        yield return null;
        yield return null;
        if (string.IsNullOrEmpty(lastOnlineTime))
        {
            yield break;
        }
        // The saved string is parsed as DateTime ticks; a non-numeric value makes long.Parse
        // throw.
        double awaySeconds = (DateTime.Now - new DateTime(long.Parse(lastOnlineTime))).TotalSeconds;
        List<offlinerewardData> rows = Table<offlinerewardData>.values;
        offlinerewardData row = null;
        // If ranges overlap, the last matching row wins; when no row matches, row stays null.
        foreach (var item in rows)
        {
            if (awaySeconds >= item.min_time && awaySeconds < item.max_time)
            {
                row = item;
            }
        }
        // The table must have at least one row.
        offlinerewardData lastRow = rows[rows.Count - 1];
        if (awaySeconds >= lastRow.max_time)
        {
            row = lastRow;
            // Example: last max_time 28800 and an absence of 40000 s pay for 28800 s at that row's
            // multiple.
            awaySeconds = lastRow.max_time;
        }
        if (row == null)
        {
            // A time before the first min_time or in a gap between rows gives no reward.
            yield break;
        }
        // Math.Floor drops fractions; a zero or negative result opens no panel.
        double reward = Math.Floor((double)IncomePerSecond(SlotPanel.Instance.UpdateOutputSpeed()) * awaySeconds * row.revenue_multiple);
        if (reward <= 0)
        {
            yield break;
        }
        var panel = (OfflineRewardPanel)UIManager.Instance.GetPanel(PanelType.OfflineRewardPanel);
        panel.SetReward(reward);
        panel.OnEnter();
    }

    #endregion

    #region 开始比赛

    /// <summary>
    /// 开始闯关：第一关走新手引导（引导面板自己开始比赛），有试车次数时用试用车
    /// </summary>
    public void StartNormalGame()
    {
        gameModel = GameModel.normal;
        GameTimer = 0;
        // Example: max level 45 gives 45 + 10 clamped to 50. normalTryTimes is not decremented
        // here.
        int carId = normalTryTimes > 0 ? Mathf.Clamp(GameData.Instance.maxCarLevel + 10, 1, 50) : currentCarId;
        SetPlayerCar(SlotManager.Instance.GetCarItemById(carId));
        if (GameData.Instance.currentLevelID == 1)
        {
            guidePanel.FirstGuideAnim();
            // On level 1 the map is not started and the game panel is not opened here.
            return;
        }
        mapCreater.StartGame();
        EnterGamePanel();
    }

    /// <summary>
    /// 开始多人比赛
    /// </summary>
    public void StartMultiplayerGame()
    {
        gameModel = GameModel.Multiplayer;
        GameTimer = 0;
        SetPlayerCar(SlotManager.Instance.GetCarItemById(currentCarId));
        mapCreater.MultiPlayStartGame();
        EnterGamePanel();
    }

    /// <summary>
    /// 开始无尽挑战（先清掉上一局闯关的赛道）
    /// </summary>
    public void StartChallengeGame()
    {
        gameModel = GameModel.Infinite;
        GameTimer = 0;
        SetPlayerCar(SlotManager.Instance.GetCarItemById(currentCarId));
        // The normal-mode roads are removed before the endless track is built.
        mapCreater.DestroyRoads();
        EndLessMapCreater.Instance.StartEndless();
        EnterGamePanel();
    }

    /// <summary>
    /// 隐藏主界面，打开比赛界面（它的倒计时结束后发车）
    /// </summary>
    private void EnterGamePanel()
    {
        ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).HideMainPanel();
        UIManager.Instance.GetPanel(PanelType.GamePanel).OnEnter();
    }

    #endregion

    #region 比赛结束

    /// <summary>
    /// 闯关成功
    /// </summary>
    public void GameSuccess()
    {
        // 第一关的引导到此结束
        if (GameData.Instance.currentLevelID == 1)
        {
            guidePanel.gameObject.SetActive(false);
        }
        ((ResultPanel)UIManager.Instance.GetPanel(PanelType.ResultPanel)).ChallengeSuccess();
    }

    /// <summary>
    /// 闯关失败
    /// </summary>
    public void GameOver()
    {
        ((ResultPanel)UIManager.Instance.GetPanel(PanelType.ResultPanel)).ChallengeFail();
    }

    /// <summary>
    /// 多人比赛到达终点，rank 从 1 开始
    /// </summary>
    public void MultiplayerSuccess(int rank)
    {
        ((MultiResultPanel)UIManager.Instance.GetPanel(PanelType.MultiResultPanel)).ChallengeSuccess(rank);
    }

    /// <summary>
    /// 多人比赛失败。续玩倒计时结束也走这里，闯关模式下转为闯关失败
    /// </summary>
    public void MultiplayerGameOver()
    {
        if (gameModel == GameModel.normal)
        {
            GameOver();
            return;
        }
        ((MultiResultPanel)UIManager.Instance.GetPanel(PanelType.MultiResultPanel)).ChallengeFail();
    }

    /// <summary>
    /// 无尽挑战结束：收集到的金币、钻石入账，清掉赛道，回到主界面
    /// </summary>
    public void ChallengeGameOver()
    {
        EndLessMapCreater endLess = EndLessMapCreater.Instance;
        GameData.Instance.coinNum += (double)endLess.getCoin;
        GameData.Instance.diamondsNum += endLess.getDiamond;
        TipManager.ins.ShowText("挑战结束：金币+" + endLess.getCoin.FormatNum(2) + "，钻石+" + endLess.getDiamond);
        MrAdManager.Event("challenge_end", endLess.getCoin.ToString(), endLess.getDiamond.ToString());
        // Resetting the counters after crediting them means the next challenge starts from zero.
        endLess.getCoin = 0;
        endLess.getDiamond = 0;
        endLess.DestroyRoads();

        UIManager.Instance.GetPanel(PanelType.GamePanel).OnExit();
        MainPanel mainPanel = (MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel);
        mainPanel.OnEnter();
        mainPanel.ShowMainPanel();
        endLess.carChallenge.SetLightNoTweener(false);
        endLess.carChallenge.UpdateWeather(0, true);
        SoundControl.Instance.StopWeatherBG();

        // The dispatch comes after crediting, so open panels show the new total before the save.
        EventDispatcher.DispatchEvent("event_updatecoin", GameData.Instance.coinNum);
        GameData.Instance.SaveData();
    }

    /// <summary>
    /// 显示续玩面板
    /// </summary>
    public void DisplayContinuePanel()
    {
        ((GamePanel)UIManager.Instance.GetPanel(PanelType.GamePanel)).DisplayContinuePanel();
    }

    /// <summary>
    /// 到终点的镜头动画
    /// </summary>
    public void FinishCamAnim(Vector3 endPos)
    {
        mapCreater.carCam.FinishCamAnim(endPos);
    }

    #endregion

    /// <summary>
    /// 广告按钮只在开广告时显示
    /// </summary>
    public void AdObjActive(GameObject obj)
    {
        obj.SetActive(TJCfg.adOpen);
    }

    /// <summary>
    /// 选车：以后比赛都用这辆车
    /// </summary>
    public void UpdateCarPreview(CarItem carItem)
    {
        currentCarId = carItem.ID;
        // Saved so that Awake restores this car on the next launch.
        PlayerPrefs.SetInt("CurrentCarId", currentCarId);
        SetPlayerCar(carItem);
    }

    /// <summary>
    /// 换玩家赛车：carItem 和车模（赛车的第 0 个子物体），车模不同时才重新加载
    /// </summary>
    private void SetPlayerCar(CarItem carItem)
    {
        CarController car = mapCreater.carRoot.GetComponent<CarController>();
        // CarItem has no equality override, so this compares references; the same row with a model
        // already present skips reloading.
        if (car.carItem == carItem && car.carFBXRoot != null)
        {
            return;
        }
        car.carItem = carItem;
        if (car.carFBXRoot != null)
        {
            // 先移出再销毁，本帧里 GetChild(0) 就是新车模
            car.carFBXRoot.SetParent(null);
            Destroy(car.carFBXRoot.gameObject);
        }
        GameObject model = Instantiate(mapCreater.LoadCarItem(carItem));
        model.transform.SetParent(car.transform, false);
        model.transform.localPosition = Vector3.zero;
        // Being the first sibling makes the model child 0 of the car.
        model.transform.SetAsFirstSibling();
        car.carFBXRoot = model.transform;
        // The prefab's local rotation becomes the rest rotation that the car's poses are measured
        // from.
        car.startRotate = model.transform.localEulerAngles;
        // carBox is the mesh under the object holding the model's first BoxCollider; inactive
        // objects are searched too.
        car.carBox = model.GetComponentInChildren<BoxCollider>(true).transform.GetComponentInChildren<MeshRenderer>(true).transform;
        // DriftTrailRoot is parented to the model, so it is destroyed along with the model on the
        // next car swap.
        car.DriftTrailRoot = new GameObject("DriftTrailRoot");
        car.DriftTrailRoot.transform.SetParent(model.transform, false);
    }
}
