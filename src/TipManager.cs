/*
 * Shows a one-line tip on a shared Text. Awake sets the static ins and hides the text. ShowText
 * cancels any running fade, shows the new text at full opacity, then fades it out over 0.5 s after
 * 1.5 s and hides it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 飘字提示：显示一句话 1.5 秒后淡出（不受 timeScale 影响）
/// </summary>
public class TipManager : MonoBehaviour
{
    public static TipManager ins;

    /// <summary>
    /// 提示文字
    /// </summary>
    public Text tipTxt;

    private void Awake()
    {
        ins = this;
        tipTxt.gameObject.SetActive(false);
    }

    public void ShowText(string text)
    {
        Debug.Log("提示：" + text);
        CanvasGroup cg = tipTxt.gameObject.GetOrAddComponent<CanvasGroup>();
        // Killing the previous fade first stops its OnComplete from hiding a newer tip.
        cg.DOKill();
        tipTxt.text = text;
        tipTxt.gameObject.SetActive(true);
        cg.alpha = 1;
        cg.DOFade(0, 0.5f).SetDelay(1.5f).SetUpdate(true).OnComplete(() =>
        {
            tipTxt.gameObject.SetActive(false);
        });
    }
}
