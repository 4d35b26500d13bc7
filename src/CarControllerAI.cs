/*
 * The call order is ChangePeople (reads wheels, trails and handling from the mounted model), then
 * GameReady (reads corners and top speed, then resets), then CarStart. Each FixedUpdate then
 * accelerates the car and either watches for the next corner or rotates through a drift. It also
 * follows the road surface by raycast and falls once the car has been off the road too long. Fall
 * hides the car and hands it to mapCreater, which later calls ContinueGame and CarStart. Finish
 * takes the next rank from GameController. Drift trails are copied while drifting, left on the
 * track afterwards, and destroyed at the next GameReady.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 多人模式的 AI 赛车，挂在 AI 车预制体上（同物体上要有 Rigidbody）。它跑玩家同一条赛道：
/// 直行向 +x 或 -z，按 mapCreater.roadCornerList 在每个弯前漂移转弯，移动方式与 CarController 相同
/// （平移 transform、贴着 "Road" 层路面、漂移时每步转 步长/转弯半径）。等级 AILevel（S/A/B/C/D）决定
/// 转弯时机的准头和失手的几率；掉出赛道后由 mapCreater.MultiAIContinue 放回安全点，到终点按到达顺序取名次。
/// </summary>
public class CarControllerAI : MonoBehaviour
{
    public CarItem carItem;
    public MapCreater mapCreater;
    public string aiName;

    public Transform carBox;
    public Transform carFBXRoot;
    public GameObject DriftTrailRoot;
    public Vector3 startRotate;

    public Vector3 originPos;
    public Vector3 continuePos;
    /// <summary>
    /// Position where the car first left the road on its current fall; it is written only on the
    /// step when isOnRoad turns false.
    /// </summary>
    public Vector3 lastLeavePos;

    /// <summary>S 最准、从不失手；A、B、C、D 依次变差</summary>
    public char AILevel = 'D';
    /// <summary>
    /// Yaw of the finish stretch: 180 means the car exits toward -z, any other value toward +x.
    /// </summary>
    public float finishAngle;
    /// <summary>
    /// Duration in seconds of the yaw tween played at each corner.
    /// </summary>
    public float turnTime = 0.3f;

    private Rigidbody rigid;
    private CarWheel[] carWheels;
    private TrailRenderer[] trails;
    private List<GameObject> currentTrails = new List<GameObject>();
    private List<GameObject> needToDestroyTrails = new List<GameObject>();
    private Tweener turnTweener;

    private List<RoadCorner> roadCornerList;
    /// <summary>
    /// Index of the next corner to turn at; it equals roadCornerList.Count once no corners are
    /// left.
    /// </summary>
    private int roadCornerIndex;
    /// <summary>
    /// Offset for the current corner, measured along the travel direction; a positive value starts
    /// the drift later.
    /// </summary>
    private float turnError;

    private CarState carState;
    private Vector3 curMoveDir;
    private float curMoveSpeed;
    private float roadMaxSpeed;
    /// <summary>
    /// Drift radius per unit of speed; the drift duration depends only on this value.
    /// </summary>
    private float carContrl;
    private float boostTime;
    /// <summary>
    /// Seconds the car may go without road below it before Fall; it resets to 1.5 whenever the ray
    /// hits road.
    /// </summary>
    private float dieWaitTime;
    private bool isStart;
    private bool isOnRoad;

    void Awake()
    {
        rigid = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// 换上车手和车：物体以车手名命名，轮子、拖尾取自刚装上的车模，操控与玩家同式（车 ID 越大漂移半径越小）。
    /// </summary>
    public void ChangePeople()
    {
        gameObject.name = aiName;
        carWheels = GetComponentsInChildren<CarWheel>();
        trails = GetComponentsInChildren<TrailRenderer>();
        // Example: ID 1 gives 0.594, ID 50 gives 0.3, so higher cars turn tighter and faster.
        carContrl = 0.6f - carItem.ID * 0.006f;
    }

    public void GameReady()
    {
        ClearDriftTrail();
        // ResetRun calls SetWheels, so ChangePeople must run first, because it fills carWheels.
        roadCornerList = mapCreater.roadCornerList;
        roadMaxSpeed = carItem.Speed;
        ResetRun();
    }

    /// <summary>
    /// 被 MapCreater 放回安全点后调用，闪烁结束时再由 CarStart 出发。
    /// </summary>
    public void ContinueGame()
    {
        ResetRun();
    }

    private void ResetRun()
    {
        StopCarTurn();
        isStart = false;
        isOnRoad = true;
        carState = CarState.Invalid;
        curMoveSpeed = 0;
        boostTime = 0;
        dieWaitTime = 1.5f;
        // Yaw 90 faces +x, which matches curMoveDir; every run starts on a +x straight.
        transform.eulerAngles = new Vector3(0, 90, 0);
        curMoveDir = Vector3.right;
        SetWheels(false);

        // 下一个要转的弯是第一个还没走过的弯（表头的起点弯总算走过）
        roadCornerIndex = 0;
        // After a respawn partway along the track, this skips the corners already behind the car,
        // so turning resumes at the next one.
        while (roadCornerIndex < roadCornerList.Count && Passed(roadCornerList[roadCornerIndex]))
        {
            roadCornerIndex++;
        }
        PlanTurn();
    }

    private bool Passed(RoadCorner corner)
    {
        // Type 0 corners are taken while travelling +x and type 1 corners while travelling -z, so
        // passing is judged on that axis.
        if (corner.turnCornerType == 0)
            return transform.position.x > corner.insidePoint.x;
        return transform.position.z < corner.insidePoint.z;
    }

    /// <summary>
    /// 按等级定下一个弯的偏差（正数为转晚）：S 不偏，D 最多偏路宽的 32%，仍在路上；
    /// 另有 5% × 等级 的几率失手，晚转 70% 路宽，冲出弯道。
    /// </summary>
    private void PlanTurn()
    {
        if (roadCornerIndex >= roadCornerList.Count) return;
        float width = roadCornerList[roadCornerIndex].roadWidth;
        // S gives 0 and D gives 4. Example for D with road width 10: the offset is uniform in
        // -3.2..3.2, with a 20% chance of a 7-unit late turn.
        int grade = "SABCD".IndexOf(AILevel);
        turnError = Random.Range(-1f, 1f) * 0.08f * grade * width;
        if (Random.value < 0.05f * grade)
        {
            turnError = 0.7f * width;
        }
    }

    public void CarStart()
    {
        isStart = true;
        carState = CarState.Move;
        SetWheels(true);
        for (int i = 0; i < carWheels.Length; i++)
        {
            carWheels[i].UpdateSpeed(roadMaxSpeed);
        }
        for (int i = 0; i < trails.Length; i++)
        {
            trails[i].time = 0.3f;
        }
    }

    void FixedUpdate()
    {
        // 车只靠平移移动，刚体速度每步清零（同玩家），等待出发时也不让它往下掉
        rigid.velocity = Vector3.zero;
        // Velocity is zeroed before the isStart check, so a waiting car does not drop under
        // gravity.
        if (!isStart) return;
        float timedelta = Time.deltaTime;

        // 与玩家相同：约 0.67 秒加到最高速；吃到加速带的 2 秒里最高速 ×1.5
        float maxSpeed = boostTime > 0 ? roadMaxSpeed * 1.5f : roadMaxSpeed;
        boostTime -= timedelta;
        // Example: top speed 30 gives 45 per second of acceleration, reaching 30 in about 0.67 s.
        // When the boost expires, Min clamps the speed straight back to the normal top speed.
        curMoveSpeed = Mathf.Min(curMoveSpeed + roadMaxSpeed / 0.66666666f * timedelta, maxSpeed);

        // Fall and Finish clear isStart, so only Move and the two drift states reach this point.
        if (carState == CarState.Move)
            CheckCorner();
        else
            CarDriftState(timedelta);

        Vector3 moveDir = curMoveDir;
        RaycastHit bottomOut;
        // The ray starts one unit above the car and reaches 500 units down, hitting only the
        // "Road" layer.
        if (Physics.Raycast(new Ray(transform.position + Vector3.up, Vector3.down), out bottomOut, 500, LayerMask.GetMask("Road")))
        {
            // 贴着路面走
            transform.position = new Vector3(transform.position.x, bottomOut.point.y, transform.position.z);
            isOnRoad = true;
            dieWaitTime = 1.5f;
        }
        else
        {
            if (isOnRoad)
            {
                lastLeavePos = transform.position;
            }
            isOnRoad = false;
            // Off the road, the car sinks at 0.2 × speed while it keeps moving; it falls after 1.5
            // s or below y = -3.5.
            moveDir.y = -0.2f;
            dieWaitTime -= timedelta;
        }
        transform.Translate(moveDir * curMoveSpeed * timedelta, Space.World);

        if (dieWaitTime <= 0 || transform.position.y < -3.5f)
        {
            Fall();
        }
    }

    /// <summary>
    /// 漂移半径 = 车速 × carContrl（同玩家的 turnRadius），漂完正好落在出弯那段路的中线上时开漂，再加上等级偏差。
    /// </summary>
    private void CheckCorner()
    {
        if (roadCornerIndex >= roadCornerList.Count) return;
        RoadCorner corner = roadCornerList[roadCornerIndex];
        // A quarter circle of this radius advances the car by one radius along its old direction,
        // so the drift starts one radius before the exit road's centreline.
        float turnRadius = curMoveSpeed * carContrl;
        bool turnNow;
        if (corner.turnCornerType == 0)
            turnNow = transform.position.x >= (corner.insidePoint.x + corner.outsidePoint.x) / 2 - turnRadius + turnError;
        else
            turnNow = transform.position.z <= (corner.insidePoint.z + corner.outsidePoint.z) / 2 + turnRadius - turnError;
        // Example, type 0: inside x 100 and outside x 110 give centre 105. Speed 30 and carContrl
        // 0.3 give radius 9, so the drift starts at x ≥ 96 + turnError.
        if (!turnNow) return;

        // Type 0 drifts left to yaw 180 (-z); type 1 drifts right back to yaw 90 (+x).
        bool toBack = corner.turnCornerType == 0;
        carState = toBack ? CarState.DriftLeft : CarState.DriftRight;
        StartCarTurn(toBack ? 180 : 90);
        CarBoxOffset(toBack);
        // The next corner's offset is rolled now, so it is fixed before the car reaches that
        // corner.
        roadCornerIndex++;
        PlanTurn();
    }

    private void CarDriftState(float timedelta)
    {
        bool left = carState == CarState.DriftLeft;
        // 步长 / 半径 = timedelta / carContrl，与车速无关
        float radian = (left ? 1 : -1) * timedelta / carContrl;
        float sin = Mathf.Sin(radian);
        float cos = Mathf.Cos(radian);
        // Rotates the heading in the xz plane; a positive angle turns +x toward -z.
        curMoveDir = new Vector3(curMoveDir.z * sin + curMoveDir.x * cos, 0, curMoveDir.z * cos - curMoveDir.x * sin);

        // The drift ends when the heading crosses the target axis. Snapping the heading to the
        // exact axis keeps the straights axis-aligned and drops the overshoot of the last step.
        if (left ? curMoveDir.x <= 0 : curMoveDir.z >= 0)
        {
            curMoveDir = left ? Vector3.back : Vector3.right;
            carState = CarState.Move;
            StopCarTurn();
            // StopCarTurn kills the yaw tween first, so this snap is not overwritten on a later
            // tween update.
            transform.eulerAngles = new Vector3(0, left ? 180 : 90, 0);
            CarBoxGetBack(false);
        }
    }

    private void StartCarTurn(float targetAngle)
    {
        StopCarTurn();
        float angle = transform.eulerAngles.y;
        // The tween drives a local copy of the yaw. OutBack overshoots the target slightly, then
        // settles on it.
        turnTweener = DOTween.To(() => angle, v => angle = v, targetAngle, turnTime)
            .SetEase(Ease.OutBack, 1.7f)
            .OnUpdate(() => transform.eulerAngles = new Vector3(transform.eulerAngles.x, angle, 0));
    }

    public void StopCarTurn()
    {
        if (turnTweener != null)
        {
            turnTweener.Kill();
            turnTweener = null;
        }
    }

    /// <summary>
    /// 掉出赛道：与玩家的 GameOver 一样先隐藏，再由 MapCreater 放回安全点、闪烁后重新出发。
    /// </summary>
    private void Fall()
    {
        // Clearing isStart stops FixedUpdate movement and makes collisions and further falls
        // ignored until CarStart runs.
        isStart = false;
        carState = CarState.Die;
        StopCarTurn();
        StopDriftTrail();
        SetWheels(false);
        gameObject.SetActive(false);
        mapCreater.MultiAIContinue(this);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Collisions are ignored while the car is not running, so Fall or Finish can fire only
        // once per run.
        if (!isStart) return;
        if (collision.gameObject.GetComponent<PlaneEnd>() != null)
        {
            Fall();
        }
        else if (collision.gameObject.GetComponent<EndPoint>() != null && transform.position.y >= 0)
        {
            // The y ≥ 0 check keeps a car that has already dropped below the track from finishing.
            Finish();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // 与玩家相同：名字含 "SS" 的是加速带
        if (other.name.Contains("SS"))
        {
            // Entering another boost strip resets the timer to 2 s; boosts do not add up.
            boostTime = 2f;
        }
    }

    /// <summary>
    /// 到终点：与玩家相同，先取 MultiRank 再加一，名字记入 rankNameList；结算面板已打开时补上这一名。
    /// </summary>
    private void Finish()
    {
        isStart = false;
        carState = CarState.Finish;
        StopCarTurn();

        GameController gameController = GameController.Instance;
        // The rank is read before the increment, so the first arrival gets 1.
        int rank = gameController.MultiRank;
        gameController.MultiRank++;
        gameController.rankNameList.Add(aiName);
        if (gameController.isDiaplayResult)
        {
            (UIManager.Instance.GetPanel(PanelType.MultiResultPanel) as MultiResultPanel).DisplayAIRank(rank, aiName);
        }

        // The car slides 7 units further along the exit direction while it spins to face backward.
        Vector3 finishDir = finishAngle == 180 ? Vector3.back * 7f : Vector3.right * 7f;
        transform.DORotate(new Vector3(0, finishAngle + 180, 0), 0.5f, RotateMode.Fast).SetEase(Ease.OutBack);
        CarBoxGetBack(false);
        // The wheels stop only when the slide completes.
        transform.DOMove(transform.position + finishDir, 1f).OnComplete(() => SetWheels(false));
    }

    private void SetWheels(bool turn)
    {
        for (int i = 0; i < carWheels.Length; i++)
        {
            if (turn)
                carWheels[i].StartTurn();
            else
                carWheels[i].StopTurn();
        }
    }

    /// <summary>
    /// 漂移时车身侧倾并拉出拖尾（同玩家的 CarBoxOffset），toRight 为向 -z 转。
    /// </summary>
    private void CarBoxOffset(bool toRight)
    {
        PlayDriftTrail();
        carBox.DOKill();
        carFBXRoot.DOKill();
        float side = toRight ? 1 : -1;
        carBox.DOLocalRotate(new Vector3(-10, 10 * side, -10 * side), 1, RotateMode.Fast);
        // The lean axis depends on the model's rest rotation: a zero rest rotation leans on y, any
        // other on z. The lean is added to that rest rotation.
        Vector3 lean = startRotate.Equals(Vector3.zero) ? new Vector3(0, 50 * side, 0) : new Vector3(0, 0, 50 * side);
        carFBXRoot.DOLocalRotate(lean + startRotate, 0.3f, RotateMode.Fast);
    }

    /// <summary>
    /// 车身回正，immediately 为真时立刻回正。
    /// </summary>
    public void CarBoxGetBack(bool immediately)
    {
        StopDriftTrail();
        carBox.DOKill();
        carFBXRoot.DOKill();
        // With immediately true, every tween has zero duration, so the pose snaps at once.
        float time = immediately ? 0 : 0.5f;
        carBox.DOLocalMove(Vector3.zero, time);
        carBox.DOLocalRotate(Vector3.zero, time, RotateMode.Fast);
        // The model takes twice as long as the body box to return to its rest rotation.
        carFBXRoot.DOLocalRotate(startRotate, time * 2, RotateMode.Fast);
    }

    /// <summary>
    /// 漂移拖尾：复制车上的拖尾挂到 DriftTrailRoot 下跟车走，漂移结束时留在原地（StopDriftTrail）。
    /// </summary>
    private void PlayDriftTrail()
    {
        StopDriftTrail();
        for (int i = 0; i < trails.Length; i++)
        {
            TrailRenderer trail = Instantiate(trails[i].gameObject).GetComponent<TrailRenderer>();
            trail.transform.SetParent(DriftTrailRoot.transform, false);
            trail.transform.position = trails[i].transform.position;
            // A very long trail time keeps the whole drift path visible until the trail is
            // destroyed.
            trail.time = 9999;
            trail.enabled = true;
            currentTrails.Add(trail.gameObject);
        }
    }

    private void StopDriftTrail()
    {
        for (int i = 0; i < currentTrails.Count; i++)
        {
            if (currentTrails[i] != null)
            {
                // Unparenting leaves the trail where it was drawn. The trail is queued for
                // ClearDriftTrail, and entries already destroyed are skipped.
                currentTrails[i].transform.SetParent(null);
                needToDestroyTrails.Add(currentTrails[i]);
            }
        }
        currentTrails.Clear();
    }

    /// <summary>
    /// 销毁留在赛道上的漂移拖尾。
    /// </summary>
    public void ClearDriftTrail()
    {
        StopDriftTrail();
        for (int i = 0; i < needToDestroyTrails.Count; i++)
        {
            // GameReady calls this at each race start, so trails from the previous run are
            // removed.
            Destroy(needToDestroyTrails[i]);
        }
        needToDestroyTrails.Clear();
    }
}
