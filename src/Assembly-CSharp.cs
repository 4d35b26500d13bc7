/*
 * Gives a racing game its small scene behaviours, and most of them reach shared singletons such as
 * UIManager, GameData, GameController, EndLessMapCreater and MrAdManager rather than holding
 * references. GuideTrigger steers a tutorial arrow, CurrencyEffect flies coin or diamond icons to
 * a counter and refreshes its text, and EndPoint reports a car crossing a segment end to the
 * endless map. GameCameraFllow resets the camera between races, runs the finish sequence and
 * flashes a speed effect. GameCar drives a rigidbody from the keyboard, and InsertAbtControl
 * decides from online config and saved daily counts whether to show an interstitial ad.
 */
using System;
using System.Collections;
using DG.Tweening;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class GuideTrigger : MonoBehaviour
{
	/// <summary>
	/// Hides its own object first, then picks the target: the GamePanel from UIManager when
	/// isGamePanelGuide is set, else the assigned guidePanel; ChangeRight picks the direction.
	/// </summary>
	public void CheckGuide()
	{
		base.gameObject.SetActive(false);
		if (this.isGamePanelGuide)
		{
			if (this.ChangeRight)
			{
				((GamePanel)UIManager.Instance.GetPanel(PanelType.GamePanel)).ChangeGuideToRight();
				return;
			}
			((GamePanel)UIManager.Instance.GetPanel(PanelType.GamePanel)).ChangeGuideToLeft();
			return;
		}
		else
		{
			if (this.ChangeRight)
			{
				this.guidePanel.ChangeGuideToRight();
				return;
			}
			this.guidePanel.ChangeGuideToLeft();
			return;
		}
	}

	public GuidePanel guidePanel;

	public bool ChangeRight;

	public bool isGamePanelGuide;
}

public class Hinder : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}

public class CurrencyEffect : MonoBehaviour
{
	/// <summary>
	/// Routes the request to the matching CurrencyEffect on MainPanel, so each counter animates on
	/// its own instance; currency types other than coin and diamond do nothing.
	/// </summary>
	public static void PlayEffect(CurrencyEffect.CurrencyType _currencyType, int _coinCount, Vector3 startPos, float delayTime = 0f)
	{
		if (_currencyType == CurrencyEffect.CurrencyType.coin)
		{
			((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).coinCurrencyEffect._PlayEffect(_currencyType, _coinCount, startPos, delayTime);
			return;
		}
		if (_currencyType != CurrencyEffect.CurrencyType.diamond)
		{
			return;
		}
		((MainPanel)UIManager.Instance.GetPanel(PanelType.MainPanel)).diamondCurrencyEffect._PlayEffect(_currencyType, _coinCount, startPos, delayTime);
	}

	/// <summary>
	/// Shows the total from GameData for the currency stored by the last _PlayEffect call,
	/// abbreviated by NumToString.
	/// </summary>
	private void SyncCoin()
	{
		if (this.currencyType == CurrencyEffect.CurrencyType.coin)
		{
			this.coinText.text = this.NumToString(GameData.Instance.coinNum);
			return;
		}
		if (this.currencyType != CurrencyEffect.CurrencyType.diamond)
		{
			return;
		}
		this.coinText.text = this.NumToString(GameData.Instance.diamondsNum);
	}

	public void _PlayEffect(CurrencyEffect.CurrencyType _currencyType, int _coinCount, Vector3 startPos, float delayTime)
	{
		// Stored so that SyncCoin, run when the last icon lands, reads the right total.
		this.currencyType = _currencyType;
		int iconCount;
		if (_currencyType == CurrencyEffect.CurrencyType.coin)
		{
			// Coins get one icon per three, truncated, and diamonds get one each, capped at 10
			// below: 20 coins give 6 icons, 50 diamonds give 10. With zero icons the loop spawns
			// nothing and the text is not refreshed here.
			iconCount = (int)(_coinCount / 3f);
		}
		else
		{
			iconCount = _coinCount;
		}
		if (iconCount > 10)
		{
			iconCount = 10;
		}
		int arrivedCount = 0;
		for (int i = 0; i < iconCount; i++)
		{
			// Each clone starts at startPos under EffectRoot and flies to targetPos in 0.3 s.
			// Starts are staggered by 0.1 s per index plus delayTime, so icon 3 with delayTime 0.5
			// leaves at 0.8 s.
			GameObject icon = global::UnityEngine.Object.Instantiate<GameObject>(this.coinPrefab);
			icon.SetActive(true);
			icon.transform.SetParent(this.EffectRoot, false);
			icon.transform.position = startPos;
			icon.GetComponent<RectTransform>().DOMove(this.targetPos.position, 0.3f, false).OnComplete(delegate
			{
				// On arrival the icon shrinks to half scale over a random 0.4 to 0.8 s and is then
				// destroyed.
				float scaleDuration = UnityEngine.Random.Range(0.4f, 0.8f);
				icon.transform.DOScale(0.5f, scaleDuration).OnComplete(delegate
				{
					global::UnityEngine.Object.Destroy(icon);
				});
				arrivedCount++;
				// The shown total is refreshed only when the last icon lands. arrivedCount is shared
				// by all the closures, so this fires once, when the final arrival completes.
				if (arrivedCount == iconCount)
				{
					this.SyncCoin();
				}
			}).SetDelay(0.1f * i + delayTime);
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// Below 1000 the number is shown whole; otherwise it is divided by the largest power of a
	/// thousand under it and gets a two-decimal suffix, so 1234567 becomes "1.23m". From 10^15 up
	/// it shows a fixed "999.00t".
	/// </summary>
	private string NumToString(decimal num)
	{
		string result = "";
		if (num < 1000m)
		{
			result = num.ToString("f0");
		}
		else if (num < 1000000m)
		{
			result = (num / 1000m).ToString("f2") + "k";
		}
		else if (num < 1000000000m)
		{
			result = (num / 1000000m).ToString("f2") + "m";
		}
		else if (num < 1000000000000m)
		{
			result = (num / 1000000000m).ToString("f2") + "b";
		}
		else if (num < 1000000000000000m)
		{
			result = (num / 1000000000000m).ToString("f2") + "t";
		}
		else
		{
			result = 999.ToString("f2") + "t";
		}
		return result;
	}

	/// <summary>
	/// Same thresholds and suffixes as the decimal overload, for double totals.
	/// </summary>
	private string NumToString(double num)
	{
		string result = "";
		if (num < 1000.0)
		{
			result = num.ToString("f0");
		}
		else if (num < 1000000.0)
		{
			result = (num / 1000.0).ToString("f2") + "k";
		}
		else if (num < 1000000000.0)
		{
			result = (num / 1000000.0).ToString("f2") + "m";
		}
		else if (num < 1000000000000.0)
		{
			result = (num / 1000000000.0).ToString("f2") + "b";
		}
		else if (num < 1000000000000000.0)
		{
			result = (num / 1000000000000.0).ToString("f2") + "t";
		}
		else
		{
			result = 999.ToString("f2") + "t";
		}
		return result;
	}

	public Text coinText;

	public GameObject coinPrefab;

	public CurrencyEffect.CurrencyType currencyType;

	public Transform targetPos;

	public Transform EffectRoot;

	public enum CurrencyType
	{
		coin,
		diamond
	}
}

public class EndPoint : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnTriggerEnter(Collider other)
	{
		Debug.Log("赛车触发器：" + other.attachedRigidbody.name);
		// isGet lets each end point fire once, and only for a rigidbody whose name contains
		// "CarParent".
		if (other.attachedRigidbody.name.Contains("CarParent") && !this.isGet)
		{
			this.isGet = true;
			// Passes the segment this end point closes; it is removed at the next end point.
			EndLessMapCreater.Instance.PassRemoveTrigger(base.GetComponentInParent<EndLessMapUnit>());
			// Weather is advanced at each end point passed.
			EndLessMapCreater.Instance.UpdateWeather();
		}
	}

	private bool isGet;
}

public class GameCameraFllow : MonoBehaviour
{
	/// <summary>
	/// The sequence is built once and reused: it shows addSpeedEffect at time 0, holds 1.5 s, then
	/// hides it. SetUpdate(true) runs it on unscaled time, auto-kill is off so Restart works, and
	/// it stays paused until AddSpeedCam.
	/// </summary>
	private void Start()
	{
		this.car = this.followTarget.GetComponent<CarController>();
		this.followOffset = this.offset;
		this.camSequence = DOTween.Sequence();
		this.camSequence.InsertCallback(0f, delegate()
		{
			this.addSpeedEffect.SetActive(true);
		});
		this.camSequence.AppendInterval(1.5f);
		this.camSequence.OnComplete(delegate()
		{
			this.addSpeedEffect.SetActive(false);
		});
		this.camSequence.SetUpdate(true);
		this.camSequence.SetAutoKill(false);
		this.camSequence.Pause<Sequence>();
	}

	private void LateUpdate()
	{
	}

	/// <summary>
	/// The previous cinematic camera copy is destroyed before a new one is spawned, so only one
	/// exists per race; the camera then snaps to a fixed start pose.
	/// </summary>
	public void Init()
	{
		this.isFinish = false;
		if (this.lastCinaCam != null)
		{
			Destroy(this.lastCinaCam);
		}
		this.lastCinaCam = Instantiate<GameObject>(this.cinaCam);
		this.lastCinaCam.gameObject.SetActive(true);
		base.transform.position = new Vector3(-20f, 30f, 10f);
		base.transform.eulerAngles = new Vector3(40f, 110f, 10f);
	}

	/// <summary>
	/// Runs two coroutines side by side: the result is reported after 3.5 s while the celebration
	/// effect shows for 6 s.
	/// </summary>
	public void FinishCamAnim(Vector3 endPos)
	{
		this.isFinish = true;
		base.StartCoroutine(this.GameSuccess());
		base.StartCoroutine(this.CongratulationPs());
	}

	private IEnumerator GameSuccess()
	{
		yield return new WaitForSeconds(3.5f);
		GameModel gameModel = GameController.Instance.gameModel;
		// Normal mode reports success and shows the banner; Multiplayer passes the followed car's
		// rank instead.
		if (gameModel == GameModel.normal)
		{
			GameController.Instance.GameSuccess();
			MrAdManager.Instance.ShowBanner();
		}
		if (gameModel == GameModel.Multiplayer)
		{
			GameController.Instance.MultiplayerSuccess(this.car.rank);
		}
		yield break;
	}

	private IEnumerator CongratulationPs()
	{
		SoundControl.Instance.PlaySound("Victory01", 1f);
		this.congratulationPs.SetActive(true);
		yield return new WaitForSeconds(6f);
		this.congratulationPs.SetActive(false);
		yield break;
	}

	public void AddSpeedCam()
	{
		// Restarts only when idle, so boosts inside the 1.5 s window do not extend the effect.
		if (this.camSequence != null && !this.camSequence.IsPlaying())
		{
			this.camSequence.Restart(true, -1f);
		}
	}

	public Vector3 followOffset;

	public Transform followTarget;

	public GameObject congratulationPs;

	public GameObject addSpeedEffect;

	private bool isFinish;

	private CarController car;

	private Sequence camSequence;

	private float speedEffectTimer;

	public GameObject cinaCam;

	private GameObject lastCinaCam;

	private Vector3 offset = new Vector3(-11f, 20f, 15f);

	private Vector3 addSpeedOffset = new Vector3(-14.59f, 26.15f, 20.05f);

	private Vector3 eularangles = new Vector3(44.789f, 144.593f, -8.795f);
}

public class GameCar : MonoBehaviour
{
	private void Start()
	{
		this.tempSpeed = Vector3.right * 0f;
		this.rotateOffset = 0f;
	}

	private void Update()
	{
		// Holding R reloads scene 0.
		if (Input.GetKey(KeyCode.R))
		{
			Application.LoadLevel(0);
		}
		// Holding Space turns toward 90 degrees and moves velocity from +x to -z; releasing does
		// the reverse. Each axis changes by speedRate per second, clamped to 0 and
		// SpeedMax*maxSpeedRate. With speedRate 10 and cap 20, one second of Space from x=20, z=0
		// gives x=10, z=-10.
		if (Input.GetKey(KeyCode.Space))
		{
			this.rotateOffset += this.rotateSpeed * Time.deltaTime;
			this.tempSpeed.x -= this.speedRate * Time.deltaTime;
			if (this.tempSpeed.x <= 0f)
			{
				this.tempSpeed.x = 0f;
			}
			this.tempSpeed.z -= this.speedRate * Time.deltaTime;
			if (this.tempSpeed.z <= -this.SpeedMax * this.maxSpeedRate)
			{
				this.tempSpeed.z = -this.SpeedMax * this.maxSpeedRate;
			}
		}
		else
		{
			this.rotateOffset -= this.rotateSpeed * Time.deltaTime;
			this.tempSpeed.x += this.speedRate * Time.deltaTime;
			if (this.tempSpeed.x >= this.SpeedMax * this.maxSpeedRate)
			{
				this.tempSpeed.x = this.SpeedMax * this.maxSpeedRate;
			}
			this.tempSpeed.z += this.speedRate * Time.deltaTime;
			if (this.tempSpeed.z >= 0f)
			{
				this.tempSpeed.z = 0f;
			}
		}
		if (this.rotateOffset >= 90f)
		{
			this.rotateOffset = 90f;
		}
		else if (this.rotateOffset <= 0f)
		{
			this.rotateOffset = 0f;
		}
		// Keeps the current x and z euler angles and replaces only the yaw.
		this.tempRotation = base.transform.eulerAngles;
		this.tempRotation.y = this.rotateOffset;
		this.m_rigidbody.rotation = Quaternion.Euler(this.tempRotation);
		this.m_rigidbody.velocity = this.tempSpeed;
	}

	public float SpeedMax;

	public Rigidbody m_rigidbody;

	public Vector3 tempSpeed;

	public float rotateOffset;

	public float rotateSpeed;

	public float speedRate;

	public float maxSpeedRate;

	public float lerpRate;

	private Vector3 tempRotation;
}

public class InsertAbtControl : MonoBehaviour
{
	public void Start()
	{
		// Compares only the day of the month with the saved one; when it differs, the daily shown
		// count resets to 0.
		if (DateTime.Now.Day != PlayerPrefs.GetInt("NewDay", 0))
		{
			PlayerPrefs.SetInt("NewDay", DateTime.Now.Day);
			PlayerPrefs.SetInt("InsertAbtcount", 0);
		}
		// Online values are fetched only with network access; otherwise the field defaults stay.
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			try
			{
				TJCfg.WaitForData(delegate
				{
					InsertAbtControl.OnlineString onlineParam = TJCfg.GetOnlineParam<InsertAbtControl.OnlineString>();
					UnityEngine.Debug.Log("temp.InsertAbt:" + onlineParam.InsertAbt);
					UnityEngine.Debug.Log("temp.IncentAbt:" + onlineParam.IncentAbt);
					if (!string.IsNullOrEmpty(onlineParam.InsertAbt))
					{
						this.ParseInsertConfig(onlineParam.InsertAbt);
					}
					if (!string.IsNullOrEmpty(onlineParam.IncentAbt))
					{
						this.ParseIncentConfig(onlineParam.IncentAbt);
					}
				});
			}
			catch (Exception)
			{
				UnityEngine.Debug.LogError("解析数据失败");
			}
		}
	}

	private void ParseIncentConfig(string parseString)
	{
		JsonData jsonData = JsonMapper.ToObject(parseString);
		// A value that does not parse as an int falls back to 100, meaning always play.
		if (!int.TryParse(jsonData["incentPercent"].ToString(), out this.IncentPercent))
		{
			this.IncentPercent = 100;
		}
	}

	public bool CheckPlayIncent()
	{
		// Range(0, 100) yields 0..99, so IncentPercent 30 passes on 30 of 100 values.
		return UnityEngine.Random.Range(0, 100) < this.IncentPercent;
	}

	private void ParseInsertConfig(string parseString)
	{
		// Each key parses on its own, so one bad value takes its default without touching the
		// others.
		JsonData jsonData = JsonMapper.ToObject(parseString);
		if (!int.TryParse(jsonData["cdSeconds"].ToString(), out this.cdSeconds))
		{
			this.cdSeconds = 0;
		}
		if (!int.TryParse(jsonData["percent"].ToString(), out this.percent))
		{
			this.percent = 100;
		}
		if (!int.TryParse(jsonData["maxTimes"].ToString(), out this.maxTimes))
		{
			this.maxTimes = 99;
		}
		if (!int.TryParse(jsonData["startLevel"].ToString(), out this.startLevel))
		{
			this.startLevel = 0;
		}
		if (!int.TryParse(jsonData["interval"].ToString(), out this.interval))
		{
			this.interval = 4;
		}
		UnityEngine.Debug.Log("cdSeconds:" + this.cdSeconds);
		UnityEngine.Debug.Log("percent:" + this.percent);
		UnityEngine.Debug.Log("maxTimes:" + this.maxTimes);
		UnityEngine.Debug.Log("startLevel:" + this.startLevel);
		UnityEngine.Debug.Log("interval:" + this.interval);
	}

	/// <summary>
	/// Saved in PlayerPrefs so the daily count survives restarts; it is reset in Start.
	/// </summary>
	private int count
	{
		get
		{
			return PlayerPrefs.GetInt("InsertAbtcount", 0);
		}
		set
		{
			PlayerPrefs.SetInt("InsertAbtcount", value);
		}
	}

	/// <summary>
	/// Gates run in order: level, random percent, cooldown, daily cap, interval. requestCount
	/// counts only calls that pass the first four and is not saved; with interval 2, every second
	/// such call shows an ad.
	/// </summary>
	public void CheckAndShow(int levelID)
	{
		if (levelID < this.startLevel)
		{
			UnityEngine.Debug.Log(string.Concat(new object[]
			{
				"最少",
				this.startLevel,
				"关开始展示广告"
			}));
			return;
		}
		if (UnityEngine.Random.Range(0, 100) >= this.percent)
		{
			UnityEngine.Debug.Log("概率控制不展示");
			return;
		}
		if (this.inCD)
		{
			UnityEngine.Debug.Log("广告展示间隔CD中");
			return;
		}
		if (this.maxTimes - this.count <= 0)
		{
			UnityEngine.Debug.Log("今日广告已达最大展示次数");
			return;
		}
		this.requestCount++;
		if (this.requestCount % this.interval != 0)
		{
			UnityEngine.Debug.Log("每" + this.interval + "关展示一次广告");
			return;
		}
		TJAds.Param param = new TJAds.Param();
		// Cooldown and daily count are updated only when the impression callback fires, not when
		// the ad is requested.
		param.cbi.Add(TJ.DevKit.EventType.曝光, delegate()
		{
			if (this.cdSeconds != 0)
			{
				this.inCD = true;
				TimerManager.AddDelayTimer("InsertAbtCDTimer", this.cdSeconds, delegate(object[] args)
				{
					this.inCD = false;
				}, Array.Empty<object>());
			}
			this.count++;
		});
		// The banner is closed before the interstitial is shown.
		MrAdManager.Instance.CloseBanner();
		TJAds.ShowNormal(param);
	}

	public static InsertAbtControl Instance
	{
		get
		{
			if (InsertAbtControl._instance == null)
			{
				// Found lazily on the object named "Scripts" and cached.
				InsertAbtControl._instance = GameObject.Find("Scripts").GetComponent<InsertAbtControl>();
			}
			return InsertAbtControl._instance;
		}
	}

	public int IncentPercent = 100;

	private static InsertAbtControl _instance;

	private bool inCD;

	private int requestCount;

	/// <summary>
	/// Defaults stay in force until ParseInsertConfig overwrites them.
	/// </summary>
	[HideInInspector]
	public int cdSeconds = 45;

	[HideInInspector]
	public int percent = 100;

	[HideInInspector]
	public int maxTimes = 99;

	[HideInInspector]
	public int startLevel = 5;

	[HideInInspector]
	public int interval = 2;

	private class OnlineString
	{
		public string InsertAbt;

		public string IncentAbt;
	}
}
