/*
 * Plays menu sounds through two AudioSources added in Awake: one plays one-shot clips loaded from
 * Resources by name, and the other loops the "dig" clip. The on/off switches live in PlayerPrefs,
 * where 0 or a missing key means on. Switching effects off also stops the dig loop.
 */
using UnityEngine;

/// <summary>
/// 菜单玩法的音效（单例，在 "Scripts" 上）。开关存在 PlayerPrefs："Sound" 音效、"MusicSound" 音乐，0 为开。
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static SoundManager _instance;

    public static SoundManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.Find("Scripts").GetComponent<SoundManager>();
            }
            return _instance;
        }
    }

    private AudioSource sfx;
    private AudioSource dig;

    public bool IsOn
    {
        get { return PlayerPrefs.GetInt("Sound", 0) == 0; }
        set
        {
            // true is stored as 0 and false as 1, matching the getter's "== 0" test.
            PlayerPrefs.SetInt("Sound", value ? 0 : 1);
            if (!value)
            {
                DigSound(false);
            }
        }
    }

    public bool MusicisOn
    {
        get { return PlayerPrefs.GetInt("MusicSound", 0) == 0; }
        set { PlayerPrefs.SetInt("MusicSound", value ? 0 : 1); }
    }

    private void Awake()
    {
        sfx = gameObject.AddComponent<AudioSource>();
        dig = gameObject.AddComponent<AudioSource>();
        dig.clip = Resources.Load<AudioClip>("dig");
        dig.loop = true;
    }

    public void ClickSound()
    {
        Play("click");
    }

    public void Diamond()
    {
        Play("diamond");
    }

    /// <summary>
    /// 切刀移动时的挖掘声，循环播放
    /// </summary>
    public void DigSound(bool play)
    {
        // Passing false, or calling while effects are off, stops the loop, which is how IsOn's
        // setter silences it.
        if (play && IsOn)
        {
            dig.Play();
        }
        else
        {
            dig.Stop();
        }
    }

    private void Play(string clipName)
    {
        if (IsOn)
        {
            // The clip is loaded from Resources on every call; this class keeps no cache of its
            // own.
            sfx.PlayOneShot(Resources.Load<AudioClip>(clipName));
        }
    }
}
