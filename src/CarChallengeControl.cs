/*
 * Controls a race scene's car lights, weather effects and boost smoke. InitLight must run first:
 * it clones lightPrefab at the car's Front1 and Front2 children, moves the clones under the car's
 * parent, saves the camera background colour and collects the car's particle systems. The light
 * methods then switch between dark (directional light and camera black, clones on) and bright
 * (white light, saved camera colour, clones off), with or without DOTween fades.
 * NormalModelWeather picks a weather from the level id, and ChangeWeather applies its sound,
 * lighting and weather object. PlayAddSpeedEffect loops the smoke and a coroutine stops it 1.5
 * seconds later.
 */
using DG.Tweening;
using UnityEngine;

public class CarChallengeControl : MonoBehaviour
{
    public UnityEngine.Light dirLight; // 角色头顶灯
    public Camera          cam;

    public Transform frontLight1Parent;
    public Transform frontLight2Parent;

    //控制灯光
    public Transform light1; // 角色身上的灯光
    public Transform light2;    
    public GameObject    lightPrefab;   //用来复制灯光的预制体

    /// <summary>
    /// UpdateWeather uses the array index as the weather id, and ChangeWeather passes 0 for rain, 1
    /// for snow and 2 for wind, so the order here must match.
    /// </summary>
    public GameObject[] weatherObjs;    // 挂载天气预制体 0-雨 1-雪 2-风
    /// <summary>
    /// Only the parameterless SetLightState flips this, so the other light methods can leave it out
    /// of step with the real light state.
    /// </summary>
    bool               lightState = false; // 光源开关 自动模式
    /// <summary>
    /// The background colour the camera returns to when the lights go off; set by InitLight and
    /// UpdateCamColor.
    /// </summary>
    private Color      camColor;
    /// <summary>
    /// Weather cycle counter, kept in 1..4 and carried across calls to NormalModelWeather.
    /// </summary>
    private int        weatherTimes = 0;

    // 加速特效
    public ParticleSystem[] carPreSmokes;


    // Use this for initialization
    void Start ()
    {
    }

    /// <summary>
    /// 挂载灯光
    /// </summary>
    public void InitLight(Transform carlight,bool iscontinue=false)
    {
        //先销毁旧的灯光
        if (light1 != null)
        {
            Destroy(light1.gameObject);
        }
        if (light2 != null)
        {
            Destroy(light2.gameObject);
        }

        // If this runs while the scene is dark, black becomes the colour restored later.
        camColor = cam.backgroundColor;

        //赛车上的灯光位置
        frontLight1Parent = carlight.Find("Front1");
        frontLight2Parent = carlight.Find("Front2");

        //将预制体上挂载到赛车上并拿到灯光层级
        light1 = Instantiate(lightPrefab, frontLight1Parent, false).transform;
        light2 = Instantiate(lightPrefab, frontLight2Parent, false).transform;

        light1.SetParent(carlight.parent);
        light2.SetParent(carlight.parent);

        light1.gameObject.SetActive(false);
        light2.gameObject.SetActive(false);

        // 由于加速特效挂载在车上 测试使用的是hover 再次载入的时候 应该重新获取粒子效果
        if (iscontinue==false)
        {
            carPreSmokes = carlight.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < carPreSmokes.Length; i++)
            {
                // Once moved off the car, a later GetComponentsInChildren on the same car will not
                // find these systems again.
                carPreSmokes[i].transform.parent = carlight.parent;
                carPreSmokes[i].transform.localScale = Vector3.one * 2;
            }
        }
    }

    /// <summary>
    /// 更新颜色
    /// 这个用处，一个是用来天气开启灯光的时候，默认的关灯颜色，另一个是调试主摄像机的颜色调试，方便调试
    /// </summary>
    public void UpdateCamColor()
    {
        camColor = cam.backgroundColor;
    }

    /// <summary>
    /// 更新天气效果
    /// </summary>
    /// <param name="id">0-雨 1-雪 2-风 </param>
    public void UpdateWeather(int id,bool isAllClose=false)
    {
        // With isAllClose the id is ignored.
        if (isAllClose)
        {
            for (int i = 0; i < weatherObjs.Length; i++)
            {
                weatherObjs[i].SetActive(false);
            }

            return;

        }
        // An id outside the array turns every object off, e.g. id 3 with three objects.
        for (int i = 0; i < weatherObjs.Length; i++)
        {
            if (i == id)
            {
                weatherObjs[i].SetActive(true);
            }
            else
            {
                weatherObjs[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// 开启光源
    /// </summary>
    public void SetLightState(bool isOn)
    {

        if (isOn)
        {
            // The car lights only switch on when the one-second camera fade completes, so the
            // scene darkens before they appear.
            dirLight.DOColor(Color.black, 1);

            cam.DOColor(Color.black, 1).OnComplete(() =>
            {
                light1.gameObject.SetActive(isOn);
                light2.gameObject.SetActive(isOn);
            });

        }
        else
        {
            dirLight.DOColor(Color.white, 1);

            cam.DOColor(camColor, 1).OnComplete(() =>
            {
                light1.gameObject.SetActive(isOn);
                light2.gameObject.SetActive(isOn);
            });

        }
    }

    /// <summary>
    /// 开启光源，无过渡效果
    /// </summary>
    /// <param name="isOn"></param>
    public void SetLight(bool isOn)
    {

        // Only the off case has code; a true argument does nothing.
        if (isOn == false)
        {
            dirLight.DOColor(Color.white, 1).OnComplete(() =>
            {
                light1.gameObject.SetActive(isOn);
                light2.gameObject.SetActive(isOn);
                // Saves whatever background the camera has at that moment as the colour later
                // fades return to.
                UpdateCamColor();
            });

        }

    }

    /// <summary>
    /// Null checks let this run before InitLight; the camera background is left unchanged.
    /// </summary>
    public void SetLightNoTweener(bool state)
    {
        if (state)
        {
            dirLight.color = Color.black;
        }
        else
        {
            dirLight.color = Color.white;
        }

        if (light1 != null)
        {
            light1.gameObject.SetActive(state);
        }
        if (light2 != null)
        {
            light2.gameObject.SetActive(state);
        }
    }



    /// <summary>
    /// 开启光源 自动模式
    /// </summary>
    public void SetLightState()
    {
        // Each call flips the state, and light1 and light2 must already exist.
        lightState = !lightState;
        light1.gameObject.SetActive(lightState);
        light2.gameObject.SetActive(lightState);

        if (lightState)
        {
            dirLight.color         = Color.black;
            cam.backgroundColor = Color.black;
        }
        else
        {
            dirLight.color         = Color.white;
            cam.backgroundColor = camColor;
        }
    }

    /// <summary>
    /// 根据轮回次数来控制普通模式下的天气
    /// </summary>
    public int NormalModelWeather(int levelid)
    {
        // Multiples of 5, including 0, advance the cycle: levels 5, 10, 15, 20, 25 give 1, 2, 3,
        // 4, then 5 wraps to 1.
        if (levelid % 5 == 0)
        {
            weatherTimes++;
            Debug.Log("----------------" + levelid + "cieshu "+weatherTimes);
            if (weatherTimes > 4)
            {
                weatherTimes = 1;
            }

            // The counter is cast by number, so its 1..4 range maps straight onto WeatherType
            // values.
            ChangeWeather((WeatherType)weatherTimes);
            return weatherTimes;
        }
        ChangeWeather(WeatherType.normal);
        UpdateWeather(0, true);
        return 0;
    }

    /// <summary>
    /// 天气调节
    /// </summary>
    /// <param name="weathertype"></param>
    public void ChangeWeather(WeatherType weathertype)
    {
        // Stopped first so only the new weather's sound plays; normal and night stay silent.
        SoundControl.Instance.StopWeatherBG();
        switch (weathertype)
        {
            //普通
            case WeatherType.normal:
                SetLight(false);
                UpdateWeather(0, true);
                break;
            case WeatherType.night:
                SetLightState(true);
                UpdateWeather(0, true);
                break;
            //雨式
            case WeatherType.rain:
                SoundControl.Instance.PlaySoundWeatherBG("sound_water");

                SetLight(false);
                UpdateWeather(0);
                break;
            case WeatherType.snow:
                SoundControl.Instance.PlaySoundWeatherBG("sound_wind");

                SetLight(false);
                UpdateWeather(1);
                break;
            case WeatherType.wind:
                SoundControl.Instance.PlaySoundWeatherBG("sound_wind");

                SetLight(false);
                UpdateWeather(2);
                break;
        }
    }

    public void PlayAddSpeedEffect()
    {
        // Cancelling the pending stop means repeated boosts keep the smoke running until 1.5
        // seconds after the last call.
        StopCoroutine("StopAddSpeedEffect");
        for (int i = 0; i < carPreSmokes.Length; i++)
        {
            carPreSmokes[i].Stop();
            carPreSmokes[i].loop = true;
            carPreSmokes[i].Play();

        }

        StartCoroutine("StopAddSpeedEffect");
    }

    private System.Collections.IEnumerator StopAddSpeedEffect()
    {
        yield return new WaitForSeconds(1.5f);
        for (int i = 0; i < carPreSmokes.Length; i++)
        {
            carPreSmokes[i].loop = false;
            // With loop cleared, Stop halts emission while particles already emitted finish their
            // lives.
            carPreSmokes[i].Stop();

        }
    }
   
}
