/*
 * Drives the music toggle. Awake copies the MusicSound preference into SoundManager, where 0 or
 * unset means on, and ChangeSettings flips that flag and swaps the on and off icons to match.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundsSetting : MonoBehaviour
{
    [SerializeField]
    private GameObject on;
    [SerializeField]
    private GameObject off;
    private void Awake()
    {
        if (PlayerPrefs.GetInt("MusicSound", 0) == 0)
        {
            SoundManager.Instance.MusicisOn = true;
        }
        else
        {
            SoundManager.Instance.MusicisOn = false;
        }
        on.SetActive(SoundManager.Instance.MusicisOn);
        off.SetActive(!SoundManager.Instance.MusicisOn);
    }
    public void ChangeSettings()
    {
        SoundManager.Instance.MusicisOn = !SoundManager.Instance.MusicisOn;
        on.SetActive(SoundManager.Instance.MusicisOn);
        off.SetActive(!SoundManager.Instance.MusicisOn);
    }
}
