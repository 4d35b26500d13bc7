/*
 * Plays game audio through four AudioSources added to this object in Awake: one-shot effects,
 * one-shot UI sounds, a looping background track and a looping weather track. Clips are loaded
 * from Resources/Sounds by name on first use and then cached in clipDic. Every play call first
 * checks a GameData switch where 0 means on: SoundOpen gates effects and weather, and MusicOpen
 * gates the background track. Awake must run before any play or stop call, because the sources are
 * null until then.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 声音控制：音效受 GameData.SoundOpen、背景音乐受 GameData.MusicOpen 控制（0 = 开）。
/// 声音文件从 Resources/Sounds/ 读取。
/// </summary>
public class SoundControl : MonoBehaviour
{
    private static SoundControl _instance;

    public static SoundControl Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.Find("Scripts").GetComponent<SoundControl>();
            }
            return _instance;
        }
    }

    private Dictionary<string, AudioClip> clipDic = new Dictionary<string, AudioClip>();
    /// <summary>
    /// 音效
    /// </summary>
    private AudioSource soundSource;
    /// <summary>
    /// 界面音效
    /// </summary>
    private AudioSource uiSource;
    /// <summary>
    /// 背景音乐
    /// </summary>
    private AudioSource bgSource;
    /// <summary>
    /// 天气背景声
    /// </summary>
    private AudioSource weatherSource;

    private void Awake()
    {
        soundSource = gameObject.AddComponent<AudioSource>();
        uiSource = gameObject.AddComponent<AudioSource>();
        bgSource = gameObject.AddComponent<AudioSource>();
        bgSource.loop = true;
        weatherSource = gameObject.AddComponent<AudioSource>();
        weatherSource.loop = true;
    }

    private AudioClip GetClip(string name)
    {
        AudioClip clip;
        if (!clipDic.TryGetValue(name, out clip))
        {
            clip = Resources.Load<AudioClip>("Sounds/" + name);
            // A name with no clip is cached as null too, so Resources is searched for a bad name
            // only once.
            clipDic[name] = clip;
        }
        return clip;
    }

    public void PlaySound(string name, float volume = 1)
    {
        if (GameData.SoundOpen == 0)
        {
            // PlayOneShot layers the clip over whatever this source is already playing, so
            // overlapping effects don't cut each other off.
            soundSource.PlayOneShot(GetClip(name), volume);
        }
    }

    public void PlaySoundUI(string name, float volume = 1)
    {
        if (GameData.SoundOpen == 0)
        {
            uiSource.PlayOneShot(GetClip(name), volume);
        }
    }

    /// <summary>
    /// 在物体自己的 AudioSource 上播放（跟着车走的漂移、加速声）
    /// </summary>
    public void PlaySoundGO(GameObject go, string name, float volume = 1)
    {
        if (GameData.SoundOpen == 0)
        {
            // The sound comes from go's own AudioSource, so it is positioned with that object
            // rather than with this manager.
            go.GetOrAddComponent<AudioSource>().PlayOneShot(GetClip(name), volume);
        }
    }

    /// <summary>
    /// 循环播放背景音乐，音乐关着时不播
    /// </summary>
    public void PlaySoundBG(string name, float volume = 1)
    {
        if (GameData.MusicOpen != 0)
        {
            // Returning early leaves any track already playing untouched, so turning music off
            // doesn't silence it here; StopBG does that.
            return;
        }
        // Assigning the clip and calling Play restarts from the beginning, even when the same clip
        // is already playing.
        bgSource.clip = GetClip(name);
        bgSource.volume = volume;
        bgSource.Play();
    }

    public void StopBG()
    {
        bgSource.Stop();
    }

    public bool IsBGPlaying()
    {
        return bgSource.isPlaying;
    }

    /// <summary>
    /// 循环播放天气声（雨、风），音效关着时不播
    /// </summary>
    public void PlaySoundWeatherBG(string name)
    {
        // Weather sound follows the effects switch, not the music switch.
        if (GameData.SoundOpen != 0)
        {
            return;
        }
        weatherSource.clip = GetClip(name);
        weatherSource.Play();
    }

    public void StopWeatherBG()
    {
        weatherSource.Stop();
    }
}
