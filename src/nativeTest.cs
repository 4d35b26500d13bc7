/*
 * Shows native ad content on the oppo channel and hides itself on any other channel. Each show
 * asks Manager for the next ad, calls its OnShow, fills the title and description, and assigns the
 * icon, image and logo sprites in FileCache callbacks. With no ad, it hides and invokes
 * nofillCallback. A click passes to the ad's OnClick, loads the next ad and sends an AD_new event.
 */
using UnityEngine;
using UnityEngine.UI;
using TJ.SDK.oppo.mobad;
using System;

public class nativeTest : MonoBehaviour
{
    public RectTransform closeBtn;
    public Image icon;
    public Image image;
    public Image logo;
    public Text title;
    public Text desc;
    public string eventTypeName;
    public NativeData data = null;

    public Action nofillCallback;

    void OnEnable()
    {
        if (TJ.APP.Api.channel != "oppo")
        {
            gameObject.SetActive(false);
            return;
        }



        ShowNext();
    }

    void ShowNext()
    {
        data = Manager.GetNative();
        if (data != null)
        {
            data.OnShow();
            title.text = data.title;
            desc.text = data.desc;

            FileCache.Get(data.iconUrl, (Sprite sp) =>
            {
                icon.sprite = sp;
                icon.rectTransform.sizeDelta = new Vector2(150, 150);
            });
            FileCache.Get(data.imgUrl, (Sprite sp) =>
            {
                image.sprite = sp;
            });
            FileCache.Get(data.logoUrl, (Sprite sp) =>
            {
                logo.sprite = sp;
            });
        }
        else
        {
            gameObject.SetActive(false);
            nofillCallback?.Invoke();
        }
    }


    public void OnClick()
    {
        if (data != null)
        {
            data.OnClick();
        }

        // The clicked ad is handled before ShowNext replaces data with the next one.
        ShowNext();

        MrAdManager.Event("AD_new", eventTypeName, "");
    }

    public void CloseBtnClick()
    {
        gameObject.SetActive(false);
    }
}
