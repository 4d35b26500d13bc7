/*
 * Builds an endless road out of prefab units placed end to end, and starts and resets the car for
 * the infinite mode. StartEndless clears old units, lays three, places the car and hands it the
 * first unit's road data. As the car passes a unit, PassRemoveTrigger destroys the unit passed
 * before it and appends a new one, so the road stays ahead of the car. UpdateWeather alternates
 * between a normal-weather environment change and random weather.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EndLessMapCreater : MonoBehaviour
{
    private static EndLessMapCreater _instance;
    public static EndLessMapCreater Instance
    {
        get
        {
            // Found lazily by looking up a scene object named "EndLessMapCreater" the first time
            // it is read.
            if (_instance == null)
            {
                _instance = GameObject.Find("EndLessMapCreater").GetComponent<EndLessMapCreater>();
            }
            return _instance;
        }
    }

    public GameObject prefab;
    public List<EndLessMapUnit> mapRoot;
    public List<GameObject> coins;             //用于控制场景地图中的金币数目的列表名
    public List<GameObject> objs;

    public int MapIndex;

    public Vector3 startPos;
    public GameObject carRoot;
    public GameCameraFllow carCam;

    public CarChallengeControl carChallenge;
    

    private CarController car;

    private int roadTimes;

    public decimal getCoin;
    public decimal getDiamond;

    private EndLessMapUnit needremove;

    public void CreateNext()
    {
        if (mapRoot == null)
        {
            mapRoot = new List<EndLessMapUnit>();
        }
        Vector3 pos = Vector3.zero;
        if (mapRoot.Count != 0)
        {
            // Each new unit starts where the last one ends; the first unit starts at the origin.
            pos =  mapRoot[mapRoot.Count-1].mapEndPos;
        }
        GameObject cur = Instantiate(prefab, transform);
        EndLessMapUnit unit = cur.AddComponent<EndLessMapUnit>();
        // The index passed is the list count before adding, so units are numbered 0, 1, 2 in
        // creation order.
        unit.Init(mapRoot.Count, pos);
        mapRoot.Add(unit);
    }

    public void PassRemoveTrigger(EndLessMapUnit passedUnit)
    {
        // Removal is one pass late: the unit just passed is kept until the next trigger, so there
        // is still road under the car.
        if(needremove != null)
        {
            needremove.DestroyRoads();
            mapRoot.Remove(needremove);
        }
        needremove = passedUnit;
        CreateNext();

        // Needs car, which StartEndless sets; the speed limit comes from the oldest unit still
        // held.
        car.roadMaxSpeed = mapRoot[0].m_roadData.speedmax;
    }

    public void StartEndless()
    {
        getCoin = 0;
        getDiamond = 0;
        if (mapRoot != null)
        {
            for(int i = 0; i < mapRoot.Count; i++)
            {
                mapRoot[i].DestroyRoads();
            }
            mapRoot.Clear();
        }
        CreateNext();
        CreateNext();
        CreateNext();
        StartCoroutine(DelayShow());
        carRoot.SetActive(true);
        carRoot.transform.position = startPos;
        carCam.Init();
        car = carRoot.GetComponent<CarController>();
        // Reads mapRoot[0], so the three CreateNext calls above must run first.
        car.InfiniteGameReady(mapRoot[0].m_roadData);
        (UIManager.Instance.GetPanel(PanelType.GamePanel) as GamePanel).InitProgress(startPos, Vector3.zero, carRoot.transform,GameModel.Infinite);
    }

    IEnumerator DelayShow()
    {
        yield return new WaitForSeconds(0.1f);
        carRoot.gameObject.SetActive(true);
    }

    public void SureCarStart()
    {
        if(car != null)
        {
            car.CarStart();
        }
    }

    

    public void DestroyRoads()
    {
        if (mapRoot != null)
        {
            for (int i = 0; i < mapRoot.Count; i++)
            {
                mapRoot[i].DestroyRoads();
            }
            mapRoot.Clear();
        }
    } //销毁所有有关的游戏道路地图的函数

    public void UpdateWeather()
    {
        roadTimes++;
        if (roadTimes >= 2)
        {
            roadTimes = 0;
            // Random.Range with ints excludes the upper bound, giving WeatherType values 1 to 4.
            carChallenge.ChangeWeather((WeatherType)Random.Range(1,5));
        }
        else
        {
            // Needs at least two units in mapRoot. Starting from zero, the first call lands here,
            // the second takes the random branch, and so on.
            mapRoot[1].ChangeEnvironment();
            carChallenge.ChangeWeather(WeatherType.normal);
            carChallenge.UpdateWeather(0, true);
        }
    }
}
