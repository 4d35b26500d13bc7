/*
 * Drives a player car along a track of right-angle corners as a small state machine. Pressing
 * Space or the mouse starts a left drift whose yaw tween heads for the angle of Vector3.back, and
 * releasing starts a right drift heading for Vector3.right. Each FixedUpdate runs the handler for
 * the current CarState, then moves the transform by hand, snaps it to the road by raycast, clamps
 * its tilt and checks for a fall. Collisions count touched colliders in roadNum: losing the last
 * one switches to Fly, and touching down picks a drift from the last target angle. One of the
 * ready methods resets speeds, flags and effects before CarStart sets isStart, which turns on
 * input and physics. Boosts lift roadMaxSpeed by half and DOTween brings it back, while falls and
 * end planes go through GameOver and Resurrection to the game controller.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

public class CarController : MonoBehaviour
{
    /// <summary>
    /// Overwritten by both GameReady and InfiniteGameReady as carItem.ID * 1.6 + 80, so an ID of 10
    /// gives 96. RotateCurDir uses it as degrees per second.
    /// </summary>
    public float rotateSpeed = 150;
    public CarItem carItem;

    /// <summary>
    /// Its isCrown flag is toggled at start, death and finish, and multiplayer continues are handed
    /// to it.
    /// </summary>
    public MapCreater mapCreater;
    /// <summary>
    /// Supplies the camera follow component in Awake, the car light setup and the boost effect.
    /// </summary>
    public CarChallengeControl carChallenge;
    private GameCameraFllow gameCamFollow;
    public Transform heartTrans;

    /// <summary>
    /// Gates UpdateSpeed and DriftOnRoadFace. Only CarStart sets it true; the ready methods, the
    /// Die and Finish entries and Finish clear it.
    /// </summary>
    private bool isCanMove;
    public Vector3 curMoveDir;
    /// <summary>
    /// World position at the moment the last contact was lost and the car went into Fly.
    /// </summary>
    public Vector3 lastLeavePos;
    public Vector3 continuePos;
    [HideInInspector]
    public Vector3 originPos;
    [HideInInspector]
    public Rigidbody rigid;
    /// <summary>
    /// Continue panels still on offer. Resurrection takes one per offer and ends the game when it
    /// reaches 0.
    /// </summary>
    [HideInInspector]
    public int continueTimes = 2;

    /// <summary>
    /// The single yaw tween in flight. StartCarTurn kills the previous one before making a new one,
    /// and SetState kills it when a drift is left.
    /// </summary>
    private Tweener turnTweener;
    public float turnTime;

    /// <summary>
    /// Units per second moved by UpdateSpeed. Only the Move state ramps it up toward roadMaxSpeed;
    /// drift steps leave it as it is.
    /// </summary>
    public float curMoveSpeed = 0;
    /// <summary>
    /// Turns speed into turn radius in CarDriftState. GameReady sets it to 0.6 - ID * 0.006, so ID
    /// 10 gives 0.54, and a higher ID gives a smaller radius and a tighter arc.
    /// </summary>
    public float carContrl = 0;
    /// <summary>
    /// Signed arc angle in radians of the latest arc-model drift step.
    /// </summary>
    public float carRadian;

    /// <summary>
    /// Chooses the drift steering model. True steps angleTarget in RotateCurDir; false integrates
    /// arc turns with RotateByY2.
    /// </summary>
    public bool IsDirftModelRot;
    /// <summary>
    /// Turns on snapping to the road surface in DriftOnRoadFace and the tighter pitch cap in
    /// CarFlyState.
    /// </summary>
    public bool IsDriftOnRoadFace;
    /// <summary>
    /// Arms the road snap. Every collision sets it, and so does JudgeDie while in Move; a snap
    /// raycast that misses clears it.
    /// </summary>
    private bool IsOnRoadFly;

    public CarState carState;
    private CarState lastState;

    /// <summary>
    /// Number of colliders touching the car. OnCollisionEnter adds one, OnCollisionExit removes one
    /// and floors at 0, and OnDisable resets it, so 0 means airborne.
    /// </summary>
    public int roadNum;
    public CarWheel[] carWheels;

    public bool isDie;
    public bool isFinish;
    private bool isStart;

    public ParticleSystem[] smokePs;
    public TrailRenderer[] trails;

    /// <summary>
    /// The map creator's ordered corner list. roadCornerIndex and roadCorner point at the corner
    /// being approached.
    /// </summary>
    private List<RoadCorner> roadCornerList;
    public int roadCornerIndex;
    private RoadCorner roadCorner;
    /// <summary>
    /// Speed cap. A boost sets it to 1.5 × driftEndSpeed for a while, then it returns to
    /// driftEndSpeed.
    /// </summary>
    public float roadMaxSpeed;
    /// <summary>
    /// Base cap that boosts return to. A base of 20 boosts to 30.
    /// </summary>
    public float driftEndSpeed;
    private bool isDriftEndSpeed;
    /// <summary>
    /// 180 sends the finish run 7 units along -z, any other value sends it along +x, and the car's
    /// yaw turns to finishAngle + 180.
    /// </summary>
    public float finishAngle;

    public GameModel gameModel = GameModel.normal;
    [HideInInspector]
    public int rank;
    /// <summary>
    /// Set by InfiniteGameReady with the int overload of Random.Range(1, 6), so it is 1 to 5.
    /// </summary>
    [HideInInspector]
    public int bgIndex;

    /// <summary>
    /// Start speed read from the smoke systems in GameReady, which leaves the last one's value. A
    /// boosted puff uses a tenth of it.
    /// </summary>
    float smokeSpeed;
    public Transform carFBXRoot;
    /// <summary>
    /// Rest local rotation of carFBXRoot. When it is zero the drift lean is a yaw of ±50; otherwise
    /// the ±50 is added on Z.
    /// </summary>
    public Vector3 startRotate;
    public GameObject DriftTrailRoot;
    /// <summary>
    /// Drift trail copies already detached from the car. They stay in the scene until the next
    /// GameReady destroys them.
    /// </summary>
    List<GameObject> needToDestroyTrailRenderers = new List<GameObject>();
    TrailRenderer[] currentTrailRenderer;
    /// <summary>
    /// Allows PlayDriftTrail to spawn copies. It is false while airborne and before CarStart.
    /// </summary>
    private bool canPlayDriftTail = false;

    private bool isready = false;

    /// <summary>
    /// True for 0.5 s after CarStart. A release inside that window fires the boost coroutine.
    /// </summary>
    private bool canSuperStart;

    /// <summary>
    /// Set by the snap raycast. While false, UpdateSpeed gives curMoveDir a y of -0.2, so the car
    /// sinks as it moves.
    /// </summary>
    public bool IsOnRoad;
    private Vector3 tempRoadFaceRot;
    private float timerCarContrl;

    /// <summary>
    /// Visual body that the lean, boost push and landing bounce tweens act on.
    /// </summary>
    public Transform carBox;

    void Awake()
    {
        // Awake must run before anything reads rigid or gameCamFollow. carChallenge has to be
        // assigned in the scene, or the GetComponent call below throws.
        rigid = GetComponent<Rigidbody>();
        gameCamFollow = carChallenge.GetComponent<GameCameraFllow>();

        // Snapping is armed from the start only when surface drift is on.
        IsOnRoadFly = IsDriftOnRoadFace;
    }
    //PlaySmokePS
    public void PlaySmokePS(bool isAddSpeed = false)
    {
        // Sets each smoke system looping and restarts it. A boosted call uses a tenth of the
        // captured speed and a red start colour; a normal call uses full speed and white.
        if (smokePs != null && smokePs.Length > 0)
        {
            for (int i = 0; i < smokePs.Length; i++)
            {
                smokePs[i].loop = true;
                if (isAddSpeed)
                {
                    smokePs[i].startSpeed = smokeSpeed * 0.1f;
                    smokePs[i].startColor=new Color32(255,0,0,255);
                }
                else
                {
                    smokePs[i].startSpeed = smokeSpeed;
                    smokePs[i].startColor = new Color32(255, 255, 255, 255);
                }
                
                smokePs[i].Play();
            }
        }
        // Looping is cleared again after a 0.01 s wait. With a 0.5 s duration from the ready
        // methods, each call gives about one emission cycle rather than continuous smoke.
        StartCoroutine(StopSmokePS());
    }

    IEnumerator StopSmokePS()
    {
        yield return new WaitForSeconds(0.01f);
        if (smokePs != null && smokePs.Length > 0)
        {
            for (int i = 0; i < smokePs.Length; i++)
            {
                smokePs[i].loop = false;
            }
        }
    }

    public void PlayDriftTrail()
    {
        // Detaches the copies still running first, so every drift draws with fresh trail objects.
        StopDriftTrail();
        if (trails != null && canPlayDriftTail)
        {
            // Clones every template trail under DriftTrailRoot at the template's world position. A
            // time of 9999 keeps the mark visible until the clone is destroyed.
            currentTrailRenderer = new TrailRenderer[trails.Length];

            for (int i = 0; i < trails.Length; i++)
            {
                currentTrailRenderer[i] = Instantiate(trails[i].gameObject).GetComponent<TrailRenderer>();
                currentTrailRenderer[i].transform.SetParent(DriftTrailRoot.transform, false);
                currentTrailRenderer[i].transform.position = trails[i].transform.position;
                currentTrailRenderer[i].time = 9999;
                currentTrailRenderer[i].enabled = true;
            }
        }
    }

    public void StopDriftTrail()
    {
        // Detaches each live copy to the scene root and queues it for GameReady to destroy,
        // leaving the finished marks on the road.
        if (currentTrailRenderer != null && currentTrailRenderer.Length > 0)
        {
            for (int i = 0; i < currentTrailRenderer.Length; i++)
            {
                if (currentTrailRenderer[i] != null)
                {
                    currentTrailRenderer[i].transform.SetParent(null);
                    needToDestroyTrailRenderers.Add(currentTrailRenderer[i].gameObject);
                }
            }
        }
    }

    public void PlayTrail()
    {
        // Only allows new copies; the car's own trail components stay as they are.
        canPlayDriftTail = true;
    }

    public void StopTrail()
    {
        // Blocks new copies and disables the car's own trail components.
        canPlayDriftTail = false;
        if (trails != null)
        {
            for (int i = 0; i < trails.Length; i++)
            {
                trails[i].enabled = false;
            }
        }
    }

    void Start()
    {
        // Freezing Y rotation on the rigidbody leaves yaw to the transform writes in this class.
        // The centre of mass sits low and slightly forward.
        curMoveDir = transform.forward;
        rigid.constraints = RigidbodyConstraints.FreezeRotationY;
        rigid.centerOfMass = new Vector3(0, .3f, 0.25f);
        stateTargetAngle = transform.eulerAngles.y;
    }

    public void GameReady(GameModel gamemodel = GameModel.normal)
    {
        // Lets presses before CarStart spin the wheels and puff smoke, as handled in Update.
        isready = true;

        // Destroys the trail copies left from the previous run and empties the queue.
        if (needToDestroyTrailRenderers != null && needToDestroyTrailRenderers.Count > 0)
        {
            foreach (GameObject trailObj in needToDestroyTrailRenderers)
            {
                Destroy(trailObj);
            }
            needToDestroyTrailRenderers.Clear();
        }

        gameModel = gamemodel;
        // The list comes from GameController's map creator, not from the mapCreater field.
        roadCornerList = GameController.Instance.mapCreater.roadCornerList;
        int passedIndex = 0;
        // Picks the last corner whose insidePoint.x is below the car's x. The corner list has to
        // be ordered along the track for this to find the current corner. If no corner qualifies,
        // index 0 is used. An empty list throws just after the loop.
        for (int i = 0; i < roadCornerList.Count; i++)
        {
            if (transform.position.x > roadCornerList[i].insidePoint.x)
            {
                passedIndex = i;
            }
        }
        roadCornerIndex = passedIndex;
        roadCorner = roadCornerList[roadCornerIndex];

        heartTrans.gameObject.SetActive(gamemodel == GameModel.Multiplayer);

        // Entering Invalid zeroes curMoveSpeed through TurnInvalidState and kills any drift tween.
        SetState(CarState.Invalid);

        // Example for ID 20: rotateSpeed = 112 and carContrl = 0.48.
        rotateSpeed = carItem.ID * 1.6f + 80;
        carContrl = 0.6f - carItem.ID * 0.006f;
        roadData roaddata;
        if (gamemodel == GameModel.normal)
        {
            // Normal mode reads the campaign level row; any other mode reads the multiplayer level
            // row.
            roaddata = Table<roadData>.Find(GameData.Instance.currentLevelID);
        }
        else
        {
            roaddata = Table<roadData>.Find(GameData.Instance.currentMultLevelID);
        }
        Debug.Log(GameData.Instance.currentLevelID + "++++" + roaddata?.speedmax);
       

        // With no row found, roadMaxSpeed and driftEndSpeed keep whatever values they had before.
        if (roaddata != null)
        {
            // Normal mode takes the level's speed cap, while multiplayer caps at the car's own
            // Speed.
            roadMaxSpeed = gamemodel == GameModel.normal ? roaddata.speedmax : carItem.Speed;
            driftEndSpeed = roadMaxSpeed;
        }

        curMoveSpeed = 0;
        roadNum = 0;
        isCanMove = false;
        // Yaw 90 faces +x. stateTargetAngle is matched to it just below, so the Move state has
        // nothing to ease.
        transform.eulerAngles = new Vector3(0, 90, 0);
        isDie = false;
        isFinish = false;

        stateTargetAngle = transform.eulerAngles.y;
        curMoveDir = transform.forward;

        // The wheel, smoke and trail arrays are rebuilt from the car's current children on each
        // call.
        carWheels = transform.GetComponentsInChildren<CarWheel>();
        smokePs = transform.GetComponentsInChildren<ParticleSystem>();
        trails = transform.GetComponentsInChildren<TrailRenderer>();

        StopWheels();

        canPlayDriftTail = false;

        // The car's own trails get time 0 and are disabled, so no streak shows before driving.
        for (int i = 0; i < trails.Length; i++)
        {
            trails[i].gameObject.layer = 0;
            trails[i].time = 0;
            trails[i].enabled = false;
        }

        // Each system gets a 0.5 s duration and lifetime, which sets how long one PlaySmokePS
        // burst lasts.
        for (int i = 0; i < smokePs.Length; i++)
        {

            smokePs[i].gameObject.layer = 0;
            var main = smokePs[i].main;
            main.duration = 0.5f;
            smokePs[i].startLifetime = 0.5f;
            smokeSpeed = smokePs[i].startSpeed;

        }
        // Looks under the first child only, so a car with no children throws here. InitLight gets
        // false in this method and true in ContinueGame.
        if (transform.GetChild(0).Find("CarLight") != null)
        {
            carChallenge.InitLight(transform.GetChild(0).Find("CarLight"), false);
        }
    }


    public void ContinueGame()
    {
        // Same corner search as GameReady, run from wherever the car stands when this is called.
        // Wheel, trail and smoke arrays, isready and continueTimes are not reset here.
        int passedIndex = 0;
        for (int i = 0; i < roadCornerList.Count; i++)
        {
            if (transform.position.x > roadCornerList[i].insidePoint.x)
            {
                passedIndex = i;
            }
        }
        roadCornerIndex = passedIndex;
        roadCorner = roadCornerList[roadCornerIndex];

        // Zeroes speed before the field resets that follow.
        SetState(CarState.Invalid);

        curMoveSpeed = 0;
        // A boost cut short by the fall ends here.
        roadMaxSpeed = driftEndSpeed;
        roadNum = 0;
        isCanMove = false;
        transform.eulerAngles = new Vector3(0, 90, 0);
        isDie = false;
        isFinish = false;

        stateTargetAngle = transform.eulerAngles.y;
        curMoveDir = transform.forward;

        // CarStart has to run again: isStart and isready stay as GameOver left them.
        canPlayDriftTail = false;
        
        StopWheels();

        for (int i = 0; i < trails.Length; i++)
        {
            trails[i].gameObject.layer = 0;
            trails[i].time = 0;
            trails[i].enabled = false;
        }

        for (int i = 0; i < smokePs.Length; i++)
        {
            smokePs[i].gameObject.layer = 0;
            var main = smokePs[i].main;
            main.duration = 0.5f;
            smokePs[i].startLifetime = 0.5f;
        }
        if (transform.GetChild(0).Find("CarLight") != null)
        {
            carChallenge.InitLight(transform.GetChild(0).Find("CarLight"), true);
        }
    }
    public void InfiniteGameReady(roadData roaddata)
    {
        // Picks the background index for the endless run.
        bgIndex = UnityEngine.Random.Range(1, 6);
        gameModel = GameModel.Infinite;
        mapCreater.isCrown = false;
        // Invalid zeroes the speed first, and the next line sets it again, so the endless run
        // starts at the car's own Speed instead of ramping up from 0.
        SetState(CarState.Invalid);

        curMoveSpeed = SlotManager.Instance.GetCarItemById(carItem.ID).Speed;
        Debug.Log("控制性--------：" + SlotManager.Instance.GetCarItemById(carItem.ID).driftcontrol);
        rotateSpeed = carItem.ID * 1.6f + 80;
        carContrl = 0.6f - carItem.ID * 0.006f;
        Debug.Log(roaddata?.speedmax);
        if (roaddata != null)
        {
            roadMaxSpeed = roaddata.speedmax;
            driftEndSpeed = roadMaxSpeed;
            // A car Speed of 25 on a cap of 20 starts at 20. With no row, the speed isn't clamped
            // and the old cap stays.
            curMoveSpeed = Mathf.Clamp(curMoveSpeed, 0, roadMaxSpeed);
        }
        roadNum = 0;
        isCanMove = false;
        transform.eulerAngles = new Vector3(0, 90, 0);
        isDie = false;
        isFinish = false;

        stateTargetAngle = transform.eulerAngles.y;
        curMoveDir = transform.forward;

        carWheels = transform.GetComponentsInChildren<CarWheel>();
        smokePs = transform.GetComponentsInChildren<ParticleSystem>();
        trails = transform.GetComponentsInChildren<TrailRenderer>();

        canPlayDriftTail = false;
        StopWheels();

        for (int i = 0; i < trails.Length; i++)
        {
            trails[i].gameObject.layer = 0;
            trails[i].time = 0;
            trails[i].enabled = false;
        }

        for (int i = 0; i < smokePs.Length; i++)
        {
            smokePs[i].gameObject.layer = 0;
            var main = smokePs[i].main;
            main.duration = 0.5f;
            smokePs[i].startLifetime = 0.5f;
        }
        if (transform.GetChild(0).Find("CarLight") != null)
        {
            carChallenge.InitLight(transform.GetChild(0).Find("CarLight"), false);
        }
    }
    public void CarStart()
    {
        canSuperStart = true;
        // The timer name includes the instance ID, so each car's window is tracked on its own.
        TimerManager.AddDelayTimer("CanSuperStart" + gameObject.GetInstanceID(), 0.5f, args => {
            canSuperStart = false;
        });
        isCanMove = true;
        curMoveDir = transform.forward;
        // Sets the state directly instead of through SetState, so neither the enter action nor
        // SureRotateY runs.
        carState = CarState.Move;
        StartWheels();
        // Wheels spin at the cap speed, not the current speed.
        UpdateWheelSpeed(roadMaxSpeed);
        isStart = true;

        if (gameModel == GameModel.Multiplayer)
        {
            mapCreater.isCrown = true;
        }
        else
        {
            mapCreater.isCrown = false;
        }

        heartTrans.gameObject.SetActive(gameModel == GameModel.Multiplayer);

        if (!SoundControl.Instance.IsBGPlaying())
        {
            SoundControl.Instance.PlaySoundBG("Car" + 1, 1f);
        }

        // Sets the lifetime of the car's own trail components, which stay disabled here. Copies
        // made later take this value before PlayDriftTrail sets their own.
        for (int i = 0; i < trails.Length; i++)
        {
            trails[i].time = 0.3f;
        }

        canPlayDriftTail = true;

    }


    /// <summary>
    /// The whole driving input is one button. Press turns toward yaw 180 (stateTargetAngle 180) and
    /// release turns toward yaw 90.
    /// </summary>
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
        {
            // Before CarStart, input only revs: wheels spin and smoke puffs on press and stop on
            // release, and only after a ready call.
            if (!isStart)
            {
                if (isready)
                {
                    StartWheels();
                    PlaySmokePS();
                }

                return;
            }

            if (carState == CarState.Finish || carState == CarState.Die ) return;
            // In the air there is no state change. Only the yaw tween runs, and OnCollisionEnter
            // chooses the drift from stateTargetAngle on landing.
            if (carState == CarState.Fly) 
            {
                StartCarTurn(Vector3.right, Vector3.back);
            }
            else
            {
                SetState(CarState.DriftLeft);
                CarBoxOffset(true);
            }
            // Seeds RotateCurDir. With yaw 90 this gives 90, which the left drift counts down to 0
            // (facing -z); with yaw 180 the right drift counts 0 up to 90 (facing +x).
            angleTarget = 180 - transform.eulerAngles.y;
            stateTargetAngle = 180;
            PlaySmokePS();
            // The drift sound plays only if a drift state actually took, not in Fly.
            if (carState == CarState.DriftLeft || carState == CarState.DriftRight)
            {
                SoundControl.Instance.PlaySoundGO(gameObject, "Drift01", 1f);
            }

            driftPos = transform.position;
        }
        if(Input.GetKeyUp(KeyCode.Space) || Input.GetMouseButtonUp(0))
        {
            if (!isStart)
            {
                if (isready)
                {
                    StopWheels();
                    StartCoroutine(StopSmokePS());
                }

                return;
            }

            if (carState == CarState.Finish || carState == CarState.Die) return;

            // A release within 0.5 s of CarStart restarts the boost. The coroutine is started by
            // name so StopCoroutine with the same name can cancel a running one.
            if (canSuperStart)
            {
                StopCoroutine("EndDriftAddSpeed");
                StartCoroutine("EndDriftAddSpeed");
            }
            if (carState == CarState.Fly)
            {
                StartCarTurn(Vector3.back, Vector3.right);
            }
            else 
            { 
                SetState(CarState.DriftRight);
                CarBoxOffset(false);
            }

            angleTarget = 180 - transform.eulerAngles.y;
            stateTargetAngle = 90;
            PlaySmokePS();

            if (carState == CarState.DriftLeft || carState == CarState.DriftRight)
            {
                SoundControl.Instance.PlaySoundGO(gameObject, "Drift01", 1f);
            }

            driftPos = transform.position;
        }

        // In multiplayer the heart marker floats 2 units above the car.
        if (gameModel == GameModel.Multiplayer && heartTrans.gameObject.activeInHierarchy)
        {
            heartTrans.position = transform.position + Vector3.up * 2;
        }
    }

    void FixedUpdate()
    {
        // Nothing moves until CarStart; GameOver and Finish clear isStart again.
        if (!isStart) return;

        // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
        CarDrift(Time.deltaTime);
    }


    //漂移主方法
    private void CarDrift(float timedelta)
    {
        // Runs the step for the current state, then always moves the car, snaps it to the road,
        // clamps its tilt and checks for a fall, in that order, so the snap and the fall check see
        // the position just reached.
        switch(carState)
        {
            case CarState.Move:
                {
                    CarMoveState(timedelta);
                    break;
                }
            case CarState.DriftLeft:
                {
                    CarDriftState(timedelta);
                    break;
                }
            case CarState.DriftRight:
                {
                    CarDriftState(timedelta);
                    break;
                }
            case CarState.Fly:
                {
                    CarFlyState(timedelta);
                    break;
                }
            case CarState.Die:
                {
                    break;
                }
            case CarState.Invalid:
                {
                    break;
                }
            case CarState.Finish:
                {
                    break;
                }
        }
        // These run in every state. Their own flags stop UpdateSpeed, the snap and the death check
        // once the car is dead or finished.
        UpdateSpeed();
        DriftOnRoadFace();
        SureRotation();
        CheckDie();
    }


    private void DriftOnRoadFace()
    {
        if (!isCanMove) return;
        // Casts down from 1 unit above the car for up to 500 units on the Road layer. A hit sets
        // the car's height to the surface; a miss turns snapping off until a collision or JudgeDie
        // arms it again.
        if (IsDriftOnRoadFace && IsOnRoadFly)
        {
            Vector3 curPos = new Vector3(transform.position.x, transform.position.y + 1, transform.position.z);
            RaycastHit bottomOut;
            Ray roadLayRay = new Ray(curPos, Vector3.down);
            int layerMask = LayerMask.GetMask("Road");

            if (Physics.Raycast(roadLayRay, out bottomOut, 500, layerMask))
            {
                transform.position = new Vector3(transform.position.x, bottomOut.point.y, transform.position.z);
                IsOnRoad = true;
                return;
            }
            else
            {
                IsOnRoadFly = false;
                IsOnRoad = false;
            }
        }
    }


    private void CarDriftState(float timedelta)
    {
        // Guards against dividing by zero. At speed 0 the turn radius below would be 0.
        if (curMoveSpeed == 0)
        {
            carState = CarState.Move;
            return;
        }
        // Arc step. Distance speed × dt over radius speed × carContrl gives an angle of dt /
        // carContrl, whatever the speed: dt 0.02 and carContrl 0.54 turn 0.037 rad, about 2.1°,
        // per step, or about 106° a second.
        float curLength = curMoveSpeed * timedelta;

        float turnRadius = curMoveSpeed * carContrl;

        // Positive radians turn +x toward -z in RotateByY2, so DriftLeft swings toward facing
        // back.
        float radian = (carState == CarState.DriftLeft ? 1 : -1) * curLength / turnRadius;

        carRadian = radian;

        if (!IsDirftModelRot)
        {
            curMoveDir = RotateByY2(curMoveDir, radian);

            // Called for its side effect of switching to Move once the direction crosses the
            // target axis; the return value is ignored.
            EndDrift();
        }
        else
        {
            RotateCurDir();
        }
    }

    //角度变化
    public float angleTarget;
    /// <summary>
    /// stateTargetAngle is the yaw that Move eases toward and that picks the drift on landing: 180
    /// after a press, 90 after a release. angleTarget above holds the drift angle that RotateCurDir
    /// steps.
    /// </summary>
    public float stateTargetAngle;
    /// <summary>
    /// Rotates dir about the Y axis by rad and keeps y. Example: (1,0,0) by π/2 gives z = 0·0 − 1·1
    /// = −1 and x = 0·1 + 1·0 = 0, so (0,0,−1).
    /// </summary>
    private static Vector3 RotateByY2(Vector3 dir, float rad)
    {
        float newZ, newX;
        float sin = (float)Math.Sin(rad);
        float cos = (float)Math.Cos(rad);

        newZ = dir.z * cos - dir.x * sin;
        newX = dir.z * sin + dir.x * cos;
        dir.z = newZ;
        dir.x = newX;
        return dir;
    }

    private float angleDelta = 0;
    private Vector3 driftPos;


    float stateAngleDelta;
    Vector3 stateAngle;
    private void CarMoveState(float timedelta)
    {
        
        // Movement follows whatever yaw the tweens and the ease below leave.
        curMoveDir = transform.forward;
        // Eases yaw 20° a second toward stateTargetAngle and snaps once it would overshoot. Yaw
        // 170 to target 180 with dt 0.02 gives 170.4.
        if (carState == CarState.Move && transform.eulerAngles.y != stateTargetAngle)
        {
            stateAngle = transform.eulerAngles;
            if (stateAngle.y > stateTargetAngle)
            {
                stateAngle.y -= 20 * timedelta;
                if (stateAngle.y < stateTargetAngle)
                {
                    stateAngle.y = stateTargetAngle;
                }
            }
            else
            {
                stateAngle.y += 20 * timedelta;
                if (stateAngle.y > stateTargetAngle)
                {
                    stateAngle.y = stateTargetAngle;
                }
            }
            transform.eulerAngles = stateAngle;
        }

        AddMoveSpeed(timedelta);
        
    }

    private void AddMoveSpeed(float timedelta)
    {
        if (curMoveSpeed < roadMaxSpeed)
        {
            // Adds cap / 0.6667 = 1.5 × cap per second, so reaching the cap from 0 takes about
            // 0.67 s. A cap of 20 adds 30 a second, or 0.6 at dt 0.02.
            curMoveSpeed += (roadMaxSpeed / 0.66666666f) * timedelta;
        }

        // Also pulls speed down when the cap falls after a boost, but only while Move is running
        // this step.
        if (curMoveSpeed > roadMaxSpeed)
        {
            curMoveSpeed = roadMaxSpeed;
        }
    }
    Vector3 flyAngle;
    private void CarFlyState(float timedelta)
    {
        // Uses the angles from ClampAngle180. While pitch x is negative it is pushed toward level
        // at -x / 60 × 100° per second, clamped to 30–450. For x = -30 that is 50°/s; for x = -6
        // the 10°/s is raised to 30.
        flyAngle = transform.eulerAngles.ClampAngle180();
        if (carState==CarState.Fly && flyAngle.x < 0)
        {
            flyAngle.x += Mathf.Clamp(-flyAngle.x / 60 * 100, 30, 450) * timedelta;
            flyAngle.x = Mathf.Clamp(flyAngle.x, -60, 25);
            transform.eulerAngles = flyAngle;
        }
        // The zeroed roll is written back only by the surface-drift branch below, which also caps
        // pitch at 5°.
        flyAngle.z = 0;
        if (carState == CarState.Fly && IsDriftOnRoadFace)
        {
            flyAngle.x = Mathf.Clamp(flyAngle.x, -60, 5);
            transform.eulerAngles = flyAngle;
        }

    }

    /// <summary>
    /// Angle model: left counts angleTarget down to 0 and right counts up to 90 at rotateSpeed
    /// degrees a second, then switches straight to Move. Direction is (sin a, y, −cos a), so a = 45
    /// gives about (0.707, y, −0.707). The y component is left as it is.
    /// </summary>
    void RotateCurDir()
    {
        if(carState == CarState.DriftLeft)
        {
            angleTarget -= rotateSpeed * Time.deltaTime;
            if (angleTarget <= 0)
            {
                angleTarget = 0;
                carState = CarState.Move;
            }
            curMoveDir.z = -(float)Math.Cos(Math.PI * angleTarget / 180);
            curMoveDir.x = (float)Math.Sin(Math.PI * angleTarget / 180);
        }

        if (carState == CarState.DriftRight)
        {
            angleTarget += rotateSpeed * Time.deltaTime;
            if(angleTarget >= 90)
            {
                angleTarget = 90;
                carState = CarState.Move;
            }
            curMoveDir.z = -(float)Math.Cos(Math.PI * angleTarget / 180);
            curMoveDir.x = (float)Math.Sin(Math.PI * angleTarget / 180);
        }
    }

    /// <summary>
    /// 判断漂移状态是否可以结束
    /// </summary>
    /// <returns></returns>
    private bool EndDrift()
    {
        // A left drift ends once x reaches 0 or less, which means facing -z. A right drift ends
        // once z reaches 0 or more, which means facing +x. The switch writes carState directly, so
        // SetState and the yaw tween are skipped, and the body eases back.
        float tempAngle = 0;
        if(carState == CarState.DriftLeft)
        {
            if (curMoveDir.x > tempAngle)
            {
                // Still short of the axis: reports whether it is within 0.05 of it.
                return curMoveDir.x - tempAngle < 0.05f;
            }
            else
            {
                carState = CarState.Move;
                CarBoxGetBack(false);
            }
        }
        if (carState == CarState.DriftRight)
        {
            if (curMoveDir.z < tempAngle)
            {
                return (tempAngle - curMoveDir.z) < 0.05f;
            }
            else
            {
                carState = CarState.Move;
                CarBoxGetBack(false);
            }
        }
        return true;
    }

    //是否加速
    private void IsAddSpeed(int drifttype)
    {
        // Type 0 corners are passed along x and others along z. Passing one moves to the next
        // corner and, if the car is within 3 units of that corner's inside point, restarts the
        // boost. Past the last corner, roadCorner stays on the last one.
        if(drifttype == 0)
        {
            if (transform.position.x > roadCorner.insidePoint.x)
            {
                roadCornerIndex++;
                if(roadCornerIndex <= roadCornerList.Count - 1)
                {
                    roadCorner = roadCornerList[roadCornerIndex];
                    if (IsEndAddSpeed())//加速
                    {
                        Debug.Log("----------------成功漂移：------------------");
                        StopCoroutine("EndDriftAddSpeed");
                        StartCoroutine("EndDriftAddSpeed");
                    }
                }
            }
        }
        else
        {
            if (transform.position.z < roadCorner.insidePoint.z)
            {
                roadCornerIndex++;
                if (roadCornerIndex <= roadCornerList.Count - 1)
                {
                    roadCorner = roadCornerList[roadCornerIndex];
                    if (IsEndAddSpeed())//加速
                    {
                        Debug.Log("----------------成功漂移：------------------");
                        StopCoroutine("EndDriftAddSpeed");
                        StartCoroutine("EndDriftAddSpeed");
             
                    }
                }
            }
        }
    }

    private bool IsEndAddSpeed()
    {
        // Distance to the inside point along the corner's axis. At x 102 with the inside point at
        // 100 the range is 2, which is 3 or less, so it returns true.
        if (roadCorner.turnCornerType == 0)
        {
            float range = Mathf.Abs(transform.position.x - roadCorner.insidePoint.x);
            Debug.Log("+++++++++++边缘距离：+++++++++++" + range);
            if (range <= 3f)
                return true;
            return false;
        }
        else
        {
            float range = Mathf.Abs(transform.position.z - roadCorner.insidePoint.z);
            Debug.Log("+++++++++++边缘距离：+++++++++++" + range);
            if (range <= 3f)
                return true;

            return false;
        }

    }

    private bool isAddSpeed;
    IEnumerator EndDriftAddSpeed()
    {

        // Boost timeline: effects play, any speed-down tween still running is killed, the cap goes
        // to 1.5 × base (20 to 30) and the body pushes back. After 0.5 s the body returns over 1
        // s; after another 1.5 s the cap tweens linearly down to base over 0.5 s.
        SoundControl.Instance.PlaySoundGO(this.gameObject, "SpeedUp2", 1f);
       
        gameCamFollow.AddSpeedCam();

        carChallenge.PlayAddSpeedEffect();

        if (reduceSpeed != null)
        {
            Debug.Log("stop add speed");
            // Kill(false) leaves roadMaxSpeed wherever the old tween had it, so it can't pull the
            // cap down during the new boost.
            reduceSpeed.Kill(false);
            reduceSpeed = null;
        }

        // Raises only the cap. The speed itself climbs to it only while the Move state runs
        // AddMoveSpeed.
        roadMaxSpeed = driftEndSpeed + driftEndSpeed * 0.5f;

        

        CarBoxAddSpeed();

        yield return new WaitForSeconds(0.5f);
        carBox.DOLocalMove(new Vector3(0, 0, 0), 1f, false);

        yield return new WaitForSeconds(1.5f);
        isAddSpeed = false;


        reduceSpeed = DOTween.To(() => roadMaxSpeed, x => roadMaxSpeed = x, driftEndSpeed, 0.5f).SetEase(Ease.Linear);
    }

    Tweener reduceSpeed;
    Sequence addSpeedSequence;

    /// <summary>
    /// Alternative boost built on a reusable sequence: the cap jumps to 1.5 × base, then after a 2
    /// s interval tweens back to base over 0.5 s. A later call restarts the same sequence.
    /// </summary>
    private void EndDriftAdddSpeed()
    {
        SoundControl.Instance.PlaySoundGO(gameObject, "SpeedUp2", 1f);

        gameCamFollow.AddSpeedCam();

        carChallenge.PlayAddSpeedEffect();

        roadMaxSpeed = driftEndSpeed + driftEndSpeed *0.5f;

        if (addSpeedSequence != null)
        {
            addSpeedSequence.Restart(true,-1);
        }
        if (addSpeedSequence == null)
        {
            addSpeedSequence = DOTween.Sequence();
            addSpeedSequence.AppendInterval(2);
            addSpeedSequence.Append(DOTween.To(() => roadMaxSpeed, x => roadMaxSpeed = x, driftEndSpeed, 0.5f).SetEase(Ease.Linear));
        }
    }




    private void SetState(CarState newState)
    {
        // Repeating the current state does nothing, and Finish is refused here; Finish() sets that
        // state directly. Leaving a drift kills its yaw tween.
        if (carState == newState || newState == CarState.Finish) return;
        if (carState == CarState.DriftLeft || carState == CarState.DriftRight)
            StopCarTurn();

        if (newState == CarState.Move)
            Debug.Log("----------------------------------------");

        lastState = carState;
        carState = newState;
        
        ApplyState();
    }



    /// <summary>
    /// Runs the enter action for the state: Move snaps yaw, the drifts start their yaw tween, Fly
    /// zeroes the y of the direction, Die and Finish stop movement, and Invalid zeroes speed.
    /// </summary>
    private void ApplyState()
    {
        switch(carState)
        {
            case CarState.Invalid:
                {
                    TurnInvalidState();
                    break;
                }
            case CarState.Move:
                {
                    TurnMoveState();
                    break;
                }
            case CarState.DriftLeft:
                {
                    TurnDriftLeftState();
                    break;
                }
            case CarState.DriftRight:
                {
                    TurnDriftRightState();
                    break;
                }
            case CarState.Fly:
                {
                    TurnFlyState();
                    break;
                }
            case CarState.Die:
                {
                    TurnDieState();
                    break;
                }
            case CarState.Finish:
                {
                    TurnFinishState();
                    break;
                }
        }
    }

    private void TurnMoveState()
    {
        SureRotateY();
    }
    private void TurnDriftLeftState()
    {
        StartCarTurn(Vector3.right,Vector3.back);
    }
    private void TurnDriftRightState()
    {
        StartCarTurn(Vector3.back, Vector3.right);
    }
    private void TurnFlyState()
    {
        curMoveDir.y = 0;
    }
    private void TurnDieState()
    {
        isCanMove = false;
    }
    private void TurnFinishState()
    {
        isCanMove = false;

    }
    private void TurnInvalidState()
    {
        curMoveSpeed = 0;
    }

    /// <summary>
    /// 确保起始方向
    /// </summary>
    private void SureRotateY()
    {
        Debug.Log("++++");

        // Snaps yaw to 90 when forward lies more along -z than along +x, otherwise to 180. Forward
        // (0.2, 0, −0.98) gives 0.2 < 0.98, so 90.
        float dotRight = Vector3.Dot(transform.forward, Vector3.right);
        float dotBack = Vector3.Dot(transform.forward, Vector3.back);
        Vector3 euler = transform.eulerAngles;
        if (dotRight < dotBack)
        {
            euler.y = 90;
        }
        else
        {
            euler.y = 180;
        }
        Debug.Log(dotRight + "-" + dotBack);
        transform.eulerAngles = euler;
    }

    /// <summary>
    /// 更新速度
    /// </summary>
    private void UpdateSpeed()
    { 
        if(isCanMove)
        {
            // Moves the transform by hand. Fly and Finish are left out: Fly uses the rigidbody
            // velocity set on leaving the ground, and Finish uses DOMove.
            float translation = curMoveSpeed * Time.deltaTime;
            if (carState != CarState.Fly && carState != CarState.Finish)
            {
                // Dividing by cos(pitch) keeps the horizontal progress the same on slopes. Pitch
                // 30° gives ×1.155, and 330° gives the same factor.
                translation = translation / Mathf.Cos(Mathf.PI * transform.eulerAngles.x / 180);

                // Zeroing velocity each step leaves the translate below as the only motion source.
                rigid.velocity = Vector3.zero;
                if (!IsOnRoad) curMoveDir.y = -0.2f;

                // hitOffset adds a knock-back that fades as its tween runs to zero.
                transform.Translate((curMoveDir  + hitOffset) * translation, Space.World);
            }
        }
    }

    float ClampAngle(float angle, float min, float max)
    {
        // Wraps once and clamps. Angle 350 with max 10 becomes −10, then clamps to −10; angle 5
        // stays 5.
        if (angle < -360F)
            angle += 360F;
        if (angle > 360F)
            angle -= 360F;

        if (angle > max)
            angle -= 360f;
        return Mathf.Clamp(angle, min, max);
    }

    /// <summary>
    /// 确保转向是对的
    /// </summary>
    private void SureRotation()
    {
        // Clamps pitch to −85..40 and roll to −45..45 by rotating back only the excess in local
        // space. Pitch 50 gives Rotate(−10, 0, 0).
        Vector3 angle = transform.eulerAngles.ClampAngle180();
        float offsetX = 0;
        float offsetZ = 0;
        if(angle.x > 40)
        {
            offsetX = 40 - angle.x;
        }
        else if(angle.x < -85)
        {
            offsetX = -85 - angle.x;
        }

        if(angle.z > 45)
        {
            offsetZ = 45 - angle.z;
        }
        else if(angle.z < -45)
        {
            offsetZ = -45 - angle.z;
        }

        if(offsetX != 0 || offsetZ != 0)
        {
            transform.Rotate(offsetX, 0, offsetZ);
        }
    }

    private void UpdatePosition(float deltaTime)
    {
        if (!isCanMove)
        {
            return;
        }
    }

    private void StartWheels()
    {
        // carWheels must be filled by a ready method or the inspector first, or this throws.
        for (int i = 0; i < carWheels.Length; i++)
        {
            carWheels[i].StartTurn();
        }
    }
    private void StopWheels()
    {
        for (int i = 0; i < carWheels.Length; i++)
        {
            carWheels[i].StopTurn();
        }
    }
    private void UpdateWheelSpeed(float speed)
    {
        for (int i = 0; i < carWheels.Length; i++)
        {
            carWheels[i].UpdateSpeed(speed);
        }
    }

    //汽车弯道回正
    private void StartCarTurn(Vector3 fromDir, Vector3 targetDir)
    {
        // Yaw is tweened as a local float from the current yaw. If it already equals the target
        // yaw, nothing starts.
        StopCarTurn();
        float angle = transform.eulerAngles.y;
        if (angle ==targetDir.ForwardToAngle().y)
            return;

        // OutBack with overshoot 1.7 swings yaw a little past the target before settling. Each
        // update writes yaw and zeroes roll unless the car has finished.
        turnTweener = DOTween.To(() => angle, v => angle = v, targetDir.ForwardToAngle().y, turnTime)
            .SetEase(Ease.OutBack,1.7f)
            .OnUpdate(() => 
            {
                if (carState != CarState.Finish)
                {
                    Vector3 euler = transform.eulerAngles;
                    euler.y = angle;
                    euler.z = 0;
                    transform.eulerAngles = euler;
                }

            });
            
    }

    private void StopCarTurn()
    {
        if(turnTweener != null)
        {
            turnTweener.Kill();
        }
    }

    private void OnCollisionExit(Collision collision)
    {
       
        // Any collider counts, not only road. When the count hits 0 the car is airborne.
        roadNum--;
        if (roadNum <= 0)
        {
            roadNum = 0;
            StopCarTurn();
            if (carState != CarState.Die && !isFinish)
            {
                // Dead or finished cars don't switch to Fly. Otherwise the drift trail copies are
                // left on the road.
                SetState(CarState.Fly);
                StopDriftTrail();
                lastLeavePos = transform.position;
            }
            curMoveDir.y = 0;
            // Hands the jump to physics at speed + 2.05 along forward, so 20 becomes 22.05, since
            // UpdateSpeed skips Fly.
            rigid.velocity = transform.forward * (curMoveSpeed + 2.05f);
            StopTrail();
        }
    }
    private void OnCollisionEnter(Collision collision)
    {
        // Removes any timer registered under the name CheckDie.
        TimerManager.Destroy("CheckDie");

        IsOnRoadFly = true;
        
        // First contact after being airborne. A stateTargetAngle of 180 (button held) lands into
        // the left drift, anything else into the right drift, and the landing bounce plays.
        if (roadNum <= 0)
        {
            curMoveDir = transform.forward;
            if (stateTargetAngle == 180)
            {
                SetState(CarState.DriftLeft);
            }
            else
            {
                SetState(CarState.DriftRight);
            }

            PlayTrail();

            CarBoxReachGround();
        }

        roadNum++;
        // Stops physics from carrying the jump velocity on after landing.
        rigid.velocity = Vector3.zero;
        // Gives JudgeDie a 2 s grace after contact instead of its usual 1.5 s.
        dieWaitTime = 2;
        // Reaching the end point counts only at height 0 or above.
        if (collision.gameObject.GetComponent<EndPoint>() != null && transform.position.y >= 0)
        {
            Finish();
        }
        // An obstacle hit above speed 4 knocks the car back with strength 4 and drops its speed to
        // 2.
        if (collision.gameObject.GetComponent<Hinder>() != null && curMoveSpeed > 4)
        {
            GetHit(collision.contacts[0].point,4,true);
        }

        // Touching an AI car only nudges it with strength 0.2 and keeps the speed.
        if (collision.gameObject.GetComponent<CarControllerAI>())
        {
            GetHit(collision.contacts[0].point, 0.2f);
        }

        // An end plane, or a contact below y −3.5, counts as a fall.
        if(collision.gameObject.GetComponent<PlaneEnd>() != null && !isDie && !isFinish)
        {
            GameOver();
            Resurrection();
        }
        if(!isDie && !isFinish && transform.position.y < -3.5f)
        {
            GameOver();
            Resurrection();
        }
    }

    //撞击因素
    public Vector3 hitOffset;
    /// <summary>
    /// Offset is the unit vector away from the hit point times hitSpeed, tweened to zero over 1 s
    /// with OutQuad. UpdateSpeed scales it by each step's distance, so it fades out gradually.
    /// </summary>
    public void GetHit(Vector3 hitPoint,float hitSpeed = 0.2f,bool reduceSpeed = false)
    {
        Vector3 hitdir = (transform.position - hitPoint).normalized * hitSpeed;
        if (this != null)
        {
            hitOffset = hitdir;

            DOTween.To(() => hitOffset, x => hitOffset = x, Vector3.zero, 1f).SetEase(Ease.OutQuad);

            if (reduceSpeed)
            {
                curMoveSpeed = 2;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // In endless mode a coin adds 50 × coinSpeed to the run's coin total and a diamond adds
        // one. The coin event fires on every trigger in this mode.
        if (gameModel == GameModel.Infinite)
        {
            if (other.gameObject.GetComponent<CoinInScene>() != null)
            {
                SoundControl.Instance.PlaySound("CoinGet", 1f);
                other.gameObject.GetComponent<CoinInScene>().Eat();
                EndLessMapCreater.Instance.getCoin += new decimal(50) * GameData.Instance.coinSpeed;
            }
            if (other.gameObject.GetComponent<DiamondInScene>() != null)
            {
                SoundControl.Instance.PlaySound("DiamondGet", 1f);
                other.gameObject.GetComponent<DiamondInScene>().Eat();
                EndLessMapCreater.Instance.getDiamond++;
            }
            GameController.EventDispatcher.DispatchEvent(
                "event_updatecoin",
                GameData.Instance.coinNum);
        }

        // Any trigger whose name contains SS restarts the boost.
        if(other.name.Contains("SS"))
        {
            StopCoroutine("EndDriftAddSpeed");
            StartCoroutine("EndDriftAddSpeed");
        }

        // Guide triggers only matter on levels 1 and 2.
        if (GameData.Instance.currentLevelID <= 2 && other.GetComponent<GuideTrigger>() != null)
        {
            other.GetComponent<GuideTrigger>().CheckGuide();
        }
    }

    /// <summary>
    /// Countdown in seconds with no road below. It resets to 1.5 whenever the raycast finds road,
    /// and to 2 on contact.
    /// </summary>
    public float dieWaitTime = 1.5f;
    /// <summary>
    /// 判定是否死亡
    /// </summary>
    /// <returns></returns>
    public bool JudgeDie()
    {
        // Road anywhere up to 500 units below means alive, and in Move it also re-arms snapping.
        // Otherwise the timer runs down, so with a 0.02 step the fall is called after 75 steps
        // without road.
        Vector3 curPos = new Vector3(transform.position.x, transform.position.y+1, transform.position.z);
        Ray rayDown = new Ray(curPos, Vector3.down);
        int layerMask = LayerMask.GetMask("Road");

        if (Physics.Raycast(rayDown, 500, layerMask))
        {
            dieWaitTime = 1.5f;
            if(carState == CarState.Move)
            {
                IsOnRoadFly = true;
            }
            return false;
        }
        dieWaitTime -= Time.deltaTime;
        if(dieWaitTime <= 0)
        {
            return true;
        }
        return false;
    }

    public void CheckDie()
    {
        // The isDie and isFinish flags keep this from firing more than once per run.
        if (!isDie && !isFinish && JudgeDie())
        {
            GameOver();
            Resurrection();
        }
    }

    private void Resurrection()
    {
        // Normal mode: level 1 goes to the guide's fail screen. Without NoAd and with ads open or
        // the channel tag, a continue is offered while continueTimes lasts, else the game ends;
        // other cases end the game. Endless mode ends the challenge. Multiplayer continues free on
        // levels 1–5, then follows the same continue rules.
        if (gameModel == GameModel.normal)
        {
            if (GameData.Instance.currentLevelID == 1)
            {
                Debug.Log("新手引导");
                GameController.Instance.guidePanel.GameFail();
                return;
            }
            if (GameController.Instance.packageType != PackageType.NoAd)
            {
                if (TJCfg.adOpen)
                {
                    if (continueTimes > 0)
                    {
                        continueTimes--;
                        GameController.Instance.DisplayContinuePanel();
                    }
                    else
                    {
                        GameController.Instance.GameOver();
                    }
                    return;
                }
                if (TJAds.tags.Contains(TJAds.Tag.channel))
                {
                    if (continueTimes > 0)
                    {
                        continueTimes--;
                        GameController.Instance.DisplayContinuePanel();
                    }
                    else
                    {
                        GameController.Instance.GameOver();
                    }
                    return;
                }

                GameController.Instance.GameOver();
            }
            else
            {
                GameController.Instance.GameOver();
            }
        }

        else if (gameModel == GameModel.Infinite)
        {
            GameController.Instance.ChallengeGameOver();
        }
        else
        {
            if (GameData.Instance.currentLevelID <= 5)
            {
                MultiContinueGame();
                return;
            }

            if (GameController.Instance.packageType != PackageType.NoAd)
            {
                if (TJCfg.adOpen)
                {
                    if (continueTimes > 0)
                    {
                        continueTimes--;
                        GameController.Instance.DisplayContinuePanel();
                    }
                    else
                    {
                        GameController.Instance.MultiplayerGameOver();
                    }
                    return;
                }
                if (TJAds.tags.Contains(TJAds.Tag.channel))
                {
                    if (continueTimes > 0)
                    {
                        continueTimes--;
                        GameController.Instance.DisplayContinuePanel();
                    }
                    else
                    {
                        GameController.Instance.MultiplayerGameOver();
                    }
                    return;
                }

                GameController.Instance.MultiplayerGameOver();
            }
            else
            {
                GameController.Instance.MultiplayerGameOver();
            }
        }
    }
    public void GameOver()
    {
        // Entering Die stops movement, clearing isStart and isready idles input and FixedUpdate,
        // and the car is then hidden. GameOver runs before Resurrection, so any panel opens with
        // the car already gone.
        SetState(CarState.Die);
        mapCreater.isCrown = false;
        isStart = false;
        isready = false;
        isDie = true;
        Debug.Log("失败，死亡");

        for (int i = 0; i < trails.Length; i++)
        {
            trails[i].time = 0;
            trails[i].enabled = false;
        }
        gameObject.SetActive(false);
        heartTrans.gameObject.SetActive(false);
    }

    void MultiContinueGame()
    {
        mapCreater.MultiContinueGame();
    }

    public void Finish()
    {
        // Sets Finish directly because SetState refuses it. The flag guard lets only the first
        // end-point contact count.
        if (!isFinish)
        {
            isStart = false;
            isready = false;
            isFinish = true;
            isCanMove = false;
            mapCreater.isCrown = true;
            carState = CarState.Finish;
            GameController.Instance.guidePanel.GameSuccess();

            FinishAnim();
        }
    }

    private void FinishAnim()
    {
        // Slides 7 units along the finish axis over 1 s while yaw turns to finishAngle + 180. When
        // the slide ends, the wheels, music and trails stop.
        Vector3 finishDir;
        if (finishAngle == 180)
            finishDir = Vector3.back * 7f;
        else
            finishDir = Vector3.right * 7f;

        if (gameModel == GameModel.Multiplayer)
        {
            mapCreater.isCrown = false;
            // The rank is taken from the shared counter before incrementing it, so finishers get
            // the counter values in arrival order.
            rank = GameController.Instance.MultiRank;
            GameController.Instance.MultiRank++;
            GameController.Instance.rankNameList.Add(GameController.Instance.playName);
            (UIManager.Instance.GetPanel(PanelType.GamePanel) as GamePanel).ClearAll();
        }

        Debug.Log("车角度：" + transform.eulerAngles.y + "终点角度：" + finishAngle);

        transform.DORotate(new Vector3(transform.eulerAngles.x, finishAngle + 180, transform.eulerAngles.z), 0.5f, RotateMode.Fast).SetEase(Ease.OutBack);

        GameController.Instance.FinishCamAnim(transform.position + finishDir);

        CarBoxGetBack(false);

        transform.DOMove(transform.position + finishDir, 1f).OnComplete(() =>
        {
            rigid.velocity = Vector3.zero;
            StopWheels();
            SoundControl.Instance.StopBG();

            for(int i = 0;i<trails.Length;i++)
            {
                trails[i].time = 0;
            }
        });
    }

    void OnDisable()
    {
        // Clears the contact count so the first collision after being enabled again counts as a
        // landing.
        roadNum = 0;
    }


    public void CarBoxOffset(bool isRight)
    {
        // isRight is true when the button is pressed for the left drift. It tilts the body to
        // (−10, 10, −10) over 1 s and leans the model +50 over 0.3 s, and false mirrors both.
        // Running tweens on both transforms are killed first.
        PlayDriftTrail();
        carBox.DOKill();
        carFBXRoot.DOKill();
        if (isRight)
        {

            carBox.DOLocalRotate( new Vector3(-10, 10, -10), 1, RotateMode.Fast);
            if (startRotate.Equals(Vector3.zero))
                carFBXRoot.DOLocalRotate(new Vector3(0, 50, 0)+ startRotate, 0.3f, RotateMode.Fast);
            else
                carFBXRoot.DOLocalRotate(new Vector3(0, 0, 50) + startRotate, 0.3f, RotateMode.Fast);
        }
        else
        {
            if (startRotate.Equals(Vector3.zero))
                carFBXRoot.DOLocalRotate(new Vector3(0, -50, 0)+ startRotate, 0.3f, RotateMode.Fast);
            else

                carFBXRoot.DOLocalRotate(new Vector3(0, 0, -50) + startRotate, 0.3f, RotateMode.Fast);
            carBox.DOLocalRotate( new Vector3(-10, -10 , 10), 1, RotateMode.Fast);
        }
    }

    public void CarBoxAddSpeed()
    {
        // After the return-to-rest call, the body tweens are killed again; the model's return
        // still runs, and the body pushes 0.12 back and levels over 0.2 s.
        CarBoxGetBack(true);
        carBox.DOKill();

        carBox.DOLocalMove(new Vector3(0, 0, -0.12f), 0.2f);
        carBox.DOLocalRotate(new Vector3(0, 0, 0), 0.2f, RotateMode.Fast);
    }

    public bool isShaking;
    public void CarBoxReachGround()
    {
        // Bounce in four 0.1 s legs: −0.12, +0.12, −0.06, then 0. isShaking clears when the last
        // leg starts.
        carBox.DOKill();
        isShaking = true;
        carBox.DOLocalMove(new Vector3(0, 0, -0.12f), 0.1f).OnComplete(()=> {
            carBox.DOLocalMove(new Vector3(0, 0, 0.12f), 0.1f).OnComplete(() => {
                carBox.DOLocalMove(new Vector3(0, 0, -0.06f), 0.1f).OnComplete(() => {
                    carBox.DOLocalMove(new Vector3(0, 0, 0f), 0.1f);
                    isShaking = false;
                });
            });
        });
    }

    public void CarBoxGetBack(bool immediately)
    {

        // Detaches the drift trail copies, then eases the body to origin and level over 0.5 s and
        // the model back to startRotate over 1 s.
        StopDriftTrail();

        // During a landing bounce the position isn't pulled back. The kill below still ends the
        // bounce, so the flag drops with it and the body is pulled back.
        if (!isShaking)
        {
            carBox.DOKill();
        }
        carBox.DOKill();
        isShaking = false;
        if (!isShaking)
        {
            carBox.DOLocalMove(new Vector3(0, 0, 0), 0.5f);
        }
        carBox.DOLocalRotate(new Vector3(0, 0, 0), 0.5f, RotateMode.Fast);
        carFBXRoot.DOLocalRotate(startRotate, 1f, RotateMode.Fast);
    }
}
