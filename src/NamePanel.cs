/*
 * Edits the player name. It loads the stored name at start, checks a submitted name for emptiness
 * and sensitive words, saves it and mirrors it into GameController, or fills in a random one.
 */
using UnityEngine;
using UnityEngine.UI;

public class NamePanel : MonoBehaviour
{
    public InputField inputField;
	
    public void Start()
    {    
        inputField.text = NameCreater.GetPlayerName();
        Debug.Log("-----------------------------------"+inputField.text);
        GameController.Instance.playName =inputField.text;   
    }
    public void Submit()
    { 
        // On a rejected name, a tip is shown and the field falls back to the stored name, which is
        // not overwritten.
        if (string.IsNullOrEmpty(inputField.text))
        {
            TipManager.ins.ShowText("名字不能为空");
            inputField.text = NameCreater.GetPlayerName();
            GameController.Instance.playName = inputField.text;
            return;
        }
        if (NameCreater.CheckInSensitiveList(inputField.text))
        {
            TipManager.ins.ShowText("名字包含敏感词汇");
            inputField.text = NameCreater.GetPlayerName();
            GameController.Instance.playName = inputField.text;
            return;
        }
        NameCreater.SetPlayerName(inputField.text);
        GameController.Instance.playName =inputField.text;
        // An interstitial ad shows only after a valid save.
        MrAdManager.Instance.ShowInsert();
    }   
    public void RandomName()
    {
        // Takes the first name of the list GetName returns.
        string newName = NameCreater.GetName(1, 0)[0];
        inputField.text = newName;
        NameCreater.SetPlayerName(newName);
        GameController.Instance.playName = newName;
    }
}
