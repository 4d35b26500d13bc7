/*
 * Makes the sun light flash at random intervals while the object is enabled. OnEnable schedules
 * StartLightning 2 to 5 seconds later. Each flash tweens the light's intensity from startValue to
 * endValue over singletime, twice, and then schedules the next flash. Flashes repeat until
 * EndLightning, which runs on disable and on destroy, removes the timer, kills the tween and
 * restores the saved intensity.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class Lightning : MonoBehaviour
{
    private float defaultValue;

    public float startValue;
    public float endValue;
    public float singletime;
    public AnimationCurve curve;
    private Light sunLight;


    private void OnDestroy()
    {
        EndLightning();
    }

    const string timerName = "LightningTimer";

    Tween flashTween;

    void OnEnable()
    {

        TimerManager.AddDelayTimer(timerName, UnityEngine.Random.Range(2, 6), StartLightning);
    }
    public void StartLightning(System.Object[] args)
    {
        if (sunLight == null)
        {
            // The light is looked up by the object name Directional Light, and only when none is
            // cached yet.
            GameObject lightObj = GameObject.Find("Directional Light");
            sunLight = lightObj.GetComponent<Light>();
            // Intensity is saved once, before the first flash, so EndLightning can restore it.
            defaultValue = sunLight.intensity;
        }
        SetLight();

        SoundControl.Instance.PlaySound("sound_thunder", 1f);
    }

    void EndLightning(params System.Object[] args)
    {
        if (TimerManager.IsHaveTimer(timerName))
        {
            TimerManager.Destroy(timerName);
        }

        flashTween.Kill();


        if (sunLight != null)
        {
            sunLight.intensity = defaultValue;
        }
    }

    void SetLight()
    {
        float intensity = startValue;
        flashTween = DOTween.To(() => { return intensity; }, x => intensity = x, endValue, singletime).SetEase(Ease.InCubic).OnUpdate(() => { sunLight.intensity = intensity; }).SetEase(curve).SetLoops(2).OnComplete(() =>
        {
            TimerManager.AddDelayTimer(timerName, UnityEngine.Random.Range(2, 6), StartLightning);
        });
    }
    private void OnDisable()
    {
        EndLightning();
    }
}
