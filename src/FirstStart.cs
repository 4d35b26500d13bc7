/*
 * Hides this first-launch panel when the FirstStart pref is nonzero. FirstStartGame acts only when
 * the toggle is on; it then hides the panel and sets the pref to 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class FirstStart : MonoBehaviour
{
    public Toggle hasRead;
    private void Start()
    {
        if (PlayerPrefs.GetInt("FirstStart", 0) != 0)
        {
            gameObject.SetActive(false);
        }
    }
    public void FirstStartGame()
    {
        if (hasRead.isOn)
        {
            gameObject.SetActive(false);
            PlayerPrefs.SetInt("FirstStart", 1);
        }
    }

    public void yhxy()
    {
        TJ.APP.Api.UserAgreement();
    }

    public void yszc()
    {
        TJ.APP.Api.PrivacyPolicy();
    }
}
