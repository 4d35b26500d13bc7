/*
 * Runs the in-race HUD. OnEnter starts a 3-2-1 countdown coroutine. At its end the countdown tells
 * the map creator to start the car and switches on per-frame progress. Update adds frame time to
 * the controller's game clock, refreshes the progress text and moves one screen-edge arrow per
 * tracked car. The countdown reads the mode and positions stored by InitProgress, so those must be
 * in place before it ends. On a crash, DisplayContinuePanel runs a 3-second continue countdown;
 * ContinueBtnClick resumes with a stored revive or a rewarded ad, otherwise the game ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;

public class GamePanel : BasePanel
{
    /// <summary>
    /// Shown after an ad-paid revive and hidden after a free one; fuHuo and fuHuoTimes show the
    /// stored revive count through UpDateFuHuoTimes.
    /// </summary>
    public GameObject videoIcon;
    public GameObject fuHuo;
    public Text fuHuoTimes;
    /// <summary>
    /// 游戏控制器
    /// </summary>
    GameController gameController;
    /// <summary>
    /// 游戏控制器
    /// </summary>
    public GameController GameContrl
    {
        get
        {
            // Caches GameController.Instance on first access; if Instance is still null then, the
            // next access tries again.
            if (gameController == null)
            {
                gameController = GameController.Instance;
            }
            return gameController;
        }
    }
    /// <summary>
    /// 计时器文字
    /// </summary>
    public Text TimerTxt;
    /// <summary>
    /// 继续游戏面板
    /// </summary>
    public GameObject continuePanel;
    /// <summary>
    /// 倒计时图片
    /// </summary>
    public Image continueTimerImg;
    /// <summary>
    /// 倒计时文字
    /// </summary>
    public Text continueTimerTxt;
    /// <summary>
    /// 继续按钮
    /// </summary>
    public Button continueBtn;

    /// <summary>
    /// 检查继续计时器
    /// </summary>
    private bool isContinue;
    /// <summary>
    /// 继续计时器状态
    /// </summary>
    private bool isContinueTimer;
    /// <summary>
    /// 游戏计时器状态
    /// </summary>
    private bool isTimer;
    /// <summary>
    /// 进度文字
    /// </summary>
    public Text grogressTxt;
    /// <summary>
    /// 起始点
    /// </summary>
    public Vector3 startPos;
    /// <summary>
    /// 终点
    /// </summary>
    public Vector3 finishPos;
    /// <summary>
    /// 汽车Trans
    /// </summary>
    public Transform carTrans;
    /// <summary>
    /// 汽车脚本
    /// </summary>
    CarController carScript;
    /// <summary>
    /// 车辆与目标点的差值
    /// </summary>
    Vector3 carDeltaPos;
    /// <summary>
    /// 总里程
    /// </summary>
    float totalProgress;
    /// <summary>
    /// 游戏是否开始
    /// </summary>
    bool isGameStart;
    /// <summary>
    /// 游戏模式
    /// </summary>
    GameModel gameModel;

    /// <summary>
    /// 路线长度
    /// </summary>
    public float roadLength;

    /// <summary>
    /// 多人游戏画布
    /// </summary>
    public Image multiPanelImg;
    /// <summary>
    /// 多人游戏面板
    /// </summary>
    public Transform multiPanelPanel;
    /// <summary>
    /// 多人游戏关闭按钮
    /// </summary>
    public Button multiCloseBtn;

    /// <summary>
    /// OnEnter sets this to an opaque colour and fades it out.
    /// </summary>
    public Image fadeImage;
    /// <summary>
    /// 多人游戏走到终点 距离终点200米左右生成的车的名字
    /// </summary>
    public Transform multipleNameRoot;

    /// <summary>
    /// 箭头预制体
    /// </summary>
    public GameObject arrorPrefab;
    /// <summary>
    /// 游戏相机
    /// </summary>
    public Camera gameCam;
    /// <summary>
    /// Camera used to turn screen points into canvas-local points; Start finds it by object name.
    /// </summary>
    public Camera uicam;
    /// <summary>
    /// 画布
    /// </summary>
    public Canvas canvas;

    /// <summary>
    /// Target position in canvas-local space; the edge clamping in SyncPos treats the canvas centre
    /// as the origin.
    /// </summary>
    private Vector3 tempPos;

    private Vector3 targetPos;

    private Vector3 temprotate;

    /// <summary>
    /// Arrow templates that AddNPC takes in turn.
    /// </summary>
    public RectTransform[] ArrayArrow;
    public RectTransform canvasRect;
    /// <summary>
    /// Distance to the last car that SyncPos handled; it is overwritten for each arrow every frame.
    /// </summary>
    public float dis;
    private Vector3 tempdis;

    /// <summary>
    /// Steering hint text and its left/right images, switched by ChangeGuideToLeft and
    /// ChangeGuideToRight.
    /// </summary>
    public Text gameTipTxt;
    public GameObject leftTipImage;
    public GameObject rightTipImage;

    /// <summary>
    /// 目标车辆与箭头
    /// </summary>
    public Dictionary<Transform, RectTransform> tips = new Dictionary<Transform, RectTransform>();

    private void Awake()
    {
    }
    /// <summary>
    /// Finds the cameras and canvas by object name; SyncPos needs all of them, so arrows cannot be
    /// placed before this has run.
    /// </summary>
    private void Start()
    {
        gameCam = Camera.main;
        uicam = GameObject.Find("UICamera").GetComponent<Camera>();
        canvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        canvasRect = canvas.GetComponent<RectTransform>();
    }
    public override void OnEnter()
    {
        base.OnEnter();
        SoundControl.Instance.StopBG();
        gameObject.SetActive(true);
        // isTimer is set in the same call, so the game clock also counts the countdown time.
        StartTimer();
        gameTipTxt.text = "";
        isTimer = true;
        grogressTxt.text = "";
        leftTipImage.SetActive(false);
        rightTipImage.SetActive(false);
        // Kills any tweens left on the tip text from an earlier race.
        gameTipTxt.transform.DOKill();
        // The give-up button is only offered in multiplayer.
        if (GameContrl.gameModel == GameModel.Multiplayer)
        {
            multiCloseBtn.gameObject.SetActive(true);
        }
        else
        {
            multiCloseBtn.gameObject.SetActive(false);
        }

        MrAdManager.LevelStart("level" + GameData.Instance.currentLevelID);
        MrAdManager.Instance.ShowBanner();

        // The three-argument Color constructor leaves alpha at 1, so the image starts fully
        // covering and fades to clear over 0.4s after a 0.1s delay.
        fadeImage.color = new Color(0.6862745f, 0.7254902f, 0.42352942f);
        fadeImage.DOFade(0, 0.4f).SetDelay(0.1f);
    }

    /// <summary>
    /// The icon shows only when the stored revive count is nonzero, and the text shows that count.
    /// </summary>
    public void UpDateFuHuoTimes()
    {
        var has = PlayerPrefs.GetInt("FuHuoPackage", 0) != 0;
        fuHuo.SetActive(has);
        fuHuoTimes.text = PlayerPrefs.GetInt("FuHuoPackage", 0).ToString();
    }

    public override void OnExit()
    {
        base.OnExit();
        // Deactivating the object also stops its running coroutines and its Update.
        gameObject.SetActive(false);

        continuePanel.SetActive(false);
        multiPanelImg.gameObject.SetActive(false);
        // Destroys all arrows so the next race starts with none.
        ClearAll();
        isTimer = false;
        isGameStart = false;
        grogressTxt.text = "";
        MrAdManager.Instance.CloseBanner();
    }

    /// <summary>
    /// Three independent per-frame jobs, each gated by its own state.
    /// </summary>
    private void Update()
    {
        if (isTimer)
        {
            GameTimer();
        }
        if (isGameStart)
        {
            GameProgress();
        }
        if (tips.Count > 0)
        {
            // SyncPos only moves and toggles arrows; it never changes the dictionary while it is
            // being enumerated.
            foreach (var item in tips)
            {
                SyncPos(item.Value, item.Key.gameObject);
            }
        }
    }

    /// <summary>
    /// 游戏进度
    /// </summary>
    private void GameProgress()
    {
        // Progress is the Manhattan distance on x and z from the start. For example, start (0,0,0)
        // and finish (30,0,-70) give a total of 100, so a car at (12,0,-18) gives 30/100, shown as
        // "30%".
        carDeltaPos = carTrans.position - startPos;
        if (gameModel == GameModel.GuanKa || gameModel == GameModel.Multiplayer)
        {
            // The clamp keeps the text between 0% and 100% if the car overshoots.
            grogressTxt.text = (Mathf.Clamp((Mathf.Abs(carDeltaPos.x) + Mathf.Abs(carDeltaPos.z)) / totalProgress, 0, 1) * 100).ToString("f0") + "%";
        }
        else
        {
            grogressTxt.text = NumToString(Mathf.Abs(carDeltaPos.x) + Mathf.Abs(carDeltaPos.z));
        }
    }

    private string NumToString(float distance)
    {
        // Besides formatting, this stores the latest endless distance in roadLength.
        roadLength = distance;
        return MyExtension.DistanceToString(distance);
    }

    /// <summary>
    /// 计数器
    /// </summary>
    private void GameTimer()
    {
        // Uses scaled frame time, so the clock stops while Time.timeScale is 0.
        GameContrl.GameTimer += Time.deltaTime;
    }

    /// <summary>
    /// 开始进度
    /// </summary>
    /// <param name="startpos"></param>
    /// <param name="finishpos"></param>
    /// <param name="car"></param>
    public void InitProgress(Vector3 startpos, Vector3 finishpos, Transform car, GameModel gamemodel)
    {
        grogressTxt.text = "";
        this.startPos = startpos;
        this.finishPos = finishpos;
        this.carTrans = car;
        // carScript is kept so that MultiPanelOkBtnClick can end the car's run.
        this.carScript = carTrans.GetComponent<CarController>();
        this.gameModel = gamemodel;
    }

    /// <summary>
    /// 开始计数器
    /// </summary>
    public void StartTimer()
    {
        StartCoroutine(Timer());
    }

    /// <summary>
    /// 计数器
    /// </summary>
    /// <returns></returns>
    IEnumerator Timer()
    {
        // Resets the scale in case an earlier pop tween was cut off.
        TimerTxt.transform.localScale = Vector3.one;
        // Shows 3, 2, 1 at 0.55s intervals, so the car starts about 1.65s after OnEnter.
        for (int i = 3; i > 0; i--)
        {
            TimerAnim(i.ToString());
            yield return new WaitForSeconds(0.55f);
        }
        // On level ID 2 only, the left-steering hint appears once the countdown ends.
        if (GameData.Instance.currentLevelID == 2)
        {
            ChangeGuideToLeft();
        }
        TimerTxt.enabled = false;
        if (gameModel == GameModel.GuanKa)
        {
            GameController.Instance.mapCreater.SureCarStart();
            isGameStart = true;
            // totalProgress is set in the same frame as isGameStart, before any Update can divide
            // by it.
            Vector3 startToFinish = finishPos - startPos;
            totalProgress = Mathf.Abs(startToFinish.x) + Mathf.Abs(startToFinish.z);
        }
        else if (gameModel == GameModel.Multiplayer)
        {
            GameController.Instance.mapCreater.MultiSureStart();
            isGameStart = true;
            Vector3 startToFinish = finishPos - startPos;
            totalProgress = Mathf.Abs(startToFinish.x) + Mathf.Abs(startToFinish.z);
        }
        else
        {
            // Endless mode never sets totalProgress; its progress path does not use it.
            EndLessMapCreater.Instance.SureCarStart();
            isGameStart = true;
        }
    }

    /// <summary>
    /// 计数器动画
    /// </summary>
    /// <param name="time"></param>
    private void TimerAnim(string time)
    {
        // Re-enables the text, because Timer disables it when the countdown ends.
        SoundControl.Instance.PlaySound("Start01");
        if (TimerTxt.enabled == false)
        {
            TimerTxt.enabled = true;
        }
        TimerTxt.text = time;
        // The pop lasts 0.2s up to 1.3 and 0.2s back to 1. At 0.4s in total, it finishes before
        // the next 0.55s tick.
        TimerTxt.transform.DOScale(1.3f, 0.2f).OnComplete(() =>
        {
            TimerTxt.transform.DOScale(1f, 0.2f);
        });
    }

    /// <summary>
    /// 显示继续游戏面板
    /// </summary>
    public void DisplayContinuePanel()
    {
        multiCloseBtn.gameObject.SetActive(false);
        multiPanelImg.gameObject.SetActive(false);

        // isContinue is cleared so that a resume from an earlier crash does not count for this
        // one.
        isContinueTimer = true;
        isContinue = false;
        continuePanel.SetActive(true);
        // Started by name so that ContinueBtnClick can stop it with
        // StopCoroutine("ContinueTimer"), which only matches coroutines started by string.
        StartCoroutine("ContinueTimer");
    }

    /// <summary>
    /// 继续游戏计数器
    /// </summary>
    /// <returns></returns>
    IEnumerator ContinueTimer()
    {
        isGameStart = false;
        grogressTxt.text = "";
        continueTimerImg.fillAmount = 1;
        // The fill drains linearly over 3s, matching the three 1-second ticks below.
        continueTimerImg.DOFillAmount(0, 3).SetEase(Ease.Linear);
        for (int i = 3; i > 0; i--)
        {
            ContinueTimerAnim(i.ToString());
            // WaitForSeconds uses scaled time, so this countdown freezes while ContinueBtnClick
            // holds Time.timeScale at 0.
            yield return new WaitForSeconds(1f);
        }
        // Only if no resume happened during the three seconds does the panel close and the
        // game-over call run.
        if (!isContinue)
        {
            isContinueTimer = false;
            OnExit();
            GameController.Instance.MultiplayerGameOver();
        }
    }

    /// <summary>
    /// 继续游戏倒计时动画
    /// </summary>
    /// <param name="time"></param>
    private void ContinueTimerAnim(string time)
    {
        if (continueTimerTxt.enabled == false)
        {
            continueTimerTxt.enabled = true;
        }
        continueTimerTxt.text = time;
    }

    /// <summary>
    /// 继续游戏按钮
    /// </summary>
    public void ContinueBtnClick()
    {
        // Pauses the game, and with it the continue countdown, while the choice is handled.
        Time.timeScale = 0;
        
        // A stored revive is spent before any ad is offered.
        if (PlayerPrefs.GetInt("FuHuoPackage") > 0)
        {
            videoIcon.SetActive(false);

            PlayerPrefs.SetInt("FuHuoPackage", PlayerPrefs.GetInt("FuHuoPackage") - 1);

            TipManager.ins.ShowText("免费复活成功!");

            StopCoroutine("ContinueTimer");
            isContinue = true;
            // Level mode calls ContinueGame; every other mode goes through MultiContinueGame.
            if (GameContrl.gameModel == GameModel.GuanKa)
            {
                GameContrl.mapCreater.ContinueGame();
            }
            else
            {
                GameContrl.mapCreater.MultiContinueGame();
            }
              
            continuePanel.gameObject.SetActive(false);
            
            multiCloseBtn.gameObject.SetActive(true);
            Time.timeScale = 1;

            ((GamePanel)UIManager.Instance.GetPanel(PanelType.GamePanel)).UpDateFuHuoTimes();
        }
        else
        {
            // The first callback handles the resume after the ad. The second callback restores
            // normal time scale.
            MrAdManager.Instance.ShowIncent(() =>
            {
                videoIcon.SetActive(true);

                StopCoroutine("ContinueTimer");
                isContinue = true;
                if (GameContrl.gameModel == GameModel.GuanKa)
                {
                    GameContrl.mapCreater.ContinueGame();
                }
                else
                {
                    GameContrl.mapCreater.MultiContinueGame();
                }
                Debug.Log("继续游戏");
                continuePanel.gameObject.SetActive(false);

                multiCloseBtn.gameObject.SetActive(true);

                #region 复活补偿钻石
                // An ad-paid revive also adds three diamonds.
                GameData.Instance.diamondsNum = GameData.Instance.diamondsNum + 3;
                CurrencyEffect.PlayEffect(CurrencyEffect.CurrencyType.diamond, 100, Vector3.zero);
                #endregion

                // After 0.1s, the purchase panel opens only when VIP features are switched on.
                TimerManager.AddDelayTimer("delayPayTryCarPanel", 0.1f, args =>
                {
                    if (HuaWeiVipController.ins.IsOpenVIP)
                    {
                        UIManager.Instance.GetPanel(PanelType.PayTryCarPanel).OnEnter();
                    }
                });

                MrAdManager.Event("restart", "", "");
            }, () =>
            {
                Time.timeScale = 1;
            });
        }
    }

    /// <summary>
    /// 多人游戏开始面板点击关闭按钮
    /// </summary>
    public void MultiCloseBtnClick()
    {
        // Opens the give-up overlay from transparent black with the panel at zero scale. It then
        // fades to 0.9 alpha and pops the panel to full size. SetUpdate(true) lets the scale tween
        // run even while time is paused.
        multiPanelImg.gameObject.SetActive(true);
        multiPanelImg.color = new Color(0, 0, 0, 0);
        multiPanelPanel.localScale = Vector3.zero;
        multiPanelImg.DOFade(0.9f, 0.2f);
        multiPanelPanel.DOScale(1, 0.2f).SetEase(Ease.OutBack).SetUpdate(true).OnComplete(() =>
        { });
    }

    /// <summary>
    /// 多人游戏开始画布点击关闭界面按钮
    /// </summary>
    public void MultiPanelCloseBtnClick()
    {
        // Plays the opening animation in reverse and hides the overlay only after the scale tween
        // finishes.
        multiPanelImg.DOFade(0, 0.2f);
        multiPanelPanel.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            multiPanelImg.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// 多人游戏返回大厅的点击按钮事件
    /// </summary>
    public void MultiPanelBackBtnCick()
    {
        // Same closing animation as MultiPanelCloseBtnClick.
        multiPanelImg.DOFade(0, 0.2f);
        multiPanelPanel.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            multiPanelImg.gameObject.SetActive(false);
        });
    }


    /// <summary>
    /// 多人游戏开始画布确认按钮
    /// </summary>
    public void MultiPanelOkBtnClick()
    {
        // Everything after the closing animation records a failure and returns to the main menu.
        multiPanelImg.DOFade(0, 0.2f);
        multiPanelPanel.DOScale(0, 0.2f).SetEase(Ease.InBack).SetUpdate(true).OnComplete(() =>
        {
            //多人游戏 确认按钮 失败次数+1
            int failCount = PlayerPrefs.GetInt("FailCount", 0);
            // A give-up raises the stored fail count and resets the success count to 0.
            failCount++;
            PlayerPrefs.SetInt("FailCount", failCount);
            PlayerPrefs.SetInt("SuccessCount", 0);
            MrAdManager.LevelFail("level" + GameData.Instance.currentLevelID);

            carScript.GameOver();
            GameContrl.mapCreater.OnExit();
            multiPanelImg.gameObject.SetActive(false);
            OnExit();
            UIManager.Instance.GetPanel(PanelType.MainPanel).OnEnter();
            ((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).ShowMainPanel();

            //关掉光
            EndLessMapCreater.Instance.carChallenge.SetLightNoTweener(false);
            // Resets the challenge scene's weather and stops its weather sound, so the menu does
            // not inherit them.
            EndLessMapCreater.Instance.carChallenge.UpdateWeather(0, true);
            SoundControl.Instance.StopWeatherBG();
            
        });
    }
    /// <summary>
    /// 多人游戏添加NPC
    /// </summary>
    /// <param name="npcTrans"></param>
    public void AddNPC(Transform npcTrans, CarItem carItem)
    {
        // One arrow per car, taking the templates in turn; SyncPos places it and shows it.
        tips.Add(npcTrans, Instantiate(ArrayArrow[tips.Count % ArrayArrow.Length], transform));
    }


    /// <summary>
    /// 多人游戏走到终点 距离终点200米左右生成的车的箭头
    /// </summary>
    /// <param name="Tip">多人模式跑车的箭头图</param>
    /// <param name="target">目标跑车</param>
    public void SyncPos(RectTransform Tip, GameObject target)
    {
        // An arrow for a hidden car is hidden as well.
        if (!target.activeInHierarchy)
        {
            Tip.gameObject.SetActive(false);
            return;
        }

        tempdis = target.transform.position - carTrans.position;
        dis = tempdis.magnitude;
        // Child index 1 of the arrow holds the distance label; for example, 153.27 is shown as
        // "153.3m".
        Tip.GetChild(1).GetComponent<Text>().text = dis.ToString("f1") + "m";
        // For cars more than 20 units away, a point 20 units from the player car in their
        // direction is projected instead of the car itself.
        if (tempdis.magnitude > 20)
        {
            tempdis = carTrans.position + tempdis.normalized * 20;
        }
        else
        {
            tempdis = target.transform.position;
        }
        tempPos = GetCGameObjPosOnCanvas(gameCam.WorldToScreenPoint(tempdis), Vector3.zero, false);

        // targetPos stays zero when the point falls inside the canvas, and the arrow is then
        // hidden further down.
        targetPos = Vector3.zero;
        if (Mathf.Abs(tempPos.x) > (canvasRect.rect.width / 2))
        {
            // Off both a side edge and the top or bottom, each axis takes the nearer of the two
            // edge intersections along the ray from the centre. With half size 540x960 and tempPos
            // (1080, 2400): y = min(958, 540/1080*2400 = 1200) = 958 and x = min(540,
            // 960/2400*1080 = 432) = 432.
            if (Mathf.Abs(tempPos.y) > (canvasRect.rect.height / 2))
            {
                if (tempPos.y > 0)
                {
                    targetPos.y = Mathf.Min((canvasRect.rect.height - 4) / 2 * (tempPos.y / Mathf.Abs(tempPos.y)), canvasRect.rect.width / 2 / Mathf.Abs(tempPos.x) * tempPos.y);
                }
                else
                {
                    targetPos.y = Mathf.Max((canvasRect.rect.height - 4) / 2 * (tempPos.y / Mathf.Abs(tempPos.y)), canvasRect.rect.width / 2 / Mathf.Abs(tempPos.x) * tempPos.y);
                }

                if (tempPos.x > 0)
                {
                    targetPos.x = Mathf.Min((canvasRect.rect.width / 2) * (tempPos.x / Mathf.Abs(tempPos.x)), canvasRect.rect.height / 2 / Mathf.Abs(tempPos.y) * tempPos.x);
                }
                else
                {
                    targetPos.x = Mathf.Max((canvasRect.rect.width / 2) * (tempPos.x / Mathf.Abs(tempPos.x)), canvasRect.rect.height / 2 / Mathf.Abs(tempPos.y) * tempPos.x);
                }
            }
            else
            {
                // Off the side only, the point is scaled onto the side edge. For example, (1080,
                // 300) with half width 540 becomes (540, 150).
                targetPos.y = (canvasRect.rect.width / 2 / Mathf.Abs(tempPos.x)) * tempPos.y;
                targetPos.x = ((canvasRect.rect.width / 2) * (tempPos.x / Mathf.Abs(tempPos.x)));
            }
        }
        else if (Mathf.Abs(tempPos.y) > (canvasRect.rect.height / 2))
        {
            // Off the top or bottom only, the point is scaled onto that edge, kept 2 units inside
            // it.
            targetPos.x = (canvasRect.rect.height - 4) / 2 / Mathf.Abs(tempPos.y) * tempPos.x;
            targetPos.y = (canvasRect.rect.height - 4) / 2 * (tempPos.y / Mathf.Abs(tempPos.y));
        }


        if (targetPos.Equals(Vector3.zero) || !target.activeSelf)
        {
            Tip.gameObject.SetActive(false);
            return;
        }
        else
        {
            // Pulls the arrow in to 80% of the edge point, so (540, 150) becomes (432, 120).
            Tip.anchoredPosition3D = targetPos * 0.8f;
            Tip.gameObject.SetActive(true);
        }

    }




    /// <summary>
    /// 转换屏幕坐标到画布坐标
    /// </summary>
    /// <param name="objpos">屏幕坐标</param>
    /// <param name="offset"></param>
    /// <param name="fitScreen"></param>
    /// <returns></returns>
    public Vector3 GetCGameObjPosOnCanvas(Vector3 objpos, Vector2 offset, bool fitScreen)//获取画框上的为位置
    {
        Vector2 uguiPos = new Vector2();
        // The result is local to the canvas RectTransform and measured through uicam. The Vector2
        // is widened to a Vector3 with z at 0.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, objpos, uicam, out uguiPos);
        return uguiPos;
    }

    /// <summary>
    /// 清除所有箭头
    /// </summary>
    public void ClearAll()
    {
        // Destroys each arrow's object and then empties the dictionary, so AddNPC starts cycling
        // the templates from the first one again.
        if (tips.Count <= 0)
        {
            return;
        }
        foreach (var item in tips)
        {
            Destroy(item.Value.gameObject);
        }
        tips.Clear();
    }

    /// <summary>
    /// Shows the left-steering hint and hides the right one; ChangeGuideToRight does the opposite.
    /// </summary>
    public void ChangeGuideToLeft()
    {
        gameTipTxt.text = "放开手指向左走";
        leftTipImage.SetActive(true);
        rightTipImage.SetActive(false);
    }

    public void ChangeGuideToRight()
    {
        gameTipTxt.text = "按住屏幕向右走";
        leftTipImage.SetActive(false);
        rightTipImage.SetActive(true);
    }
}
