/*
 * A plain panel whose close button, wired in Awake, calls OnExit. Entering activates the panel and
 * shows a banner ad. Exiting hides the panel and closes the banner.
 */
using UnityEngine;
public class CurrencyPanel : BasePanel
{
    /// <summary>
    /// 关闭按钮
    /// </summary>
    public UnityEngine.UI.Button closeBtn;
    void Awake()
    {
        //按键对应的方法/监听
        closeBtn.onClick.AddListener(CloseBtnClick);
    }

    /// <summary>
    /// 关闭按钮点击
    /// </summary>
    void CloseBtnClick()
    {
        OnExit();
    }

    public override void OnEnter()
    {
        gameObject.SetActive(true);
        MrAdManager.Instance.ShowBanner();
    }

    public override void OnExit()
    {
        gameObject.SetActive(false);
        MrAdManager.Instance.CloseBanner();
    }


}
