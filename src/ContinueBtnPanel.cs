/*
 * Turns a left-button release over this UI object into gamePanel.ContinueBtnClick by raycasting
 * the Canvas each frame; the pointer callbacks below only log. A hit counts when a raycast
 * result's GameObject has the same name as this one, so any other UI object with that name
 * triggers it too.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class ContinueBtnPanel : MonoBehaviour ,   IPointerUpHandler, IEventSystemHandler, IPointerDownHandler, IPointerEnterHandler, IPointerClickHandler
{

    public GamePanel gamePanel;
    //For UGUI Canvas RayCast Sample this is must to use raycaster  
    EventSystem eventSystem;
    public GraphicRaycaster RaycastInCanvas;


    void Awake()
    {
        // Found by name in Awake; Update needs it on the first mouse release.
        RaycastInCanvas = GameObject.Find("Canvas").GetComponent<GraphicRaycaster>();
    }

    // Update is called once per frame  
    void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {

            PointerEventData ped = new PointerEventData(eventSystem);
            //Set required parameters, in this case, mouse position  
            ped.pressPosition = Input.mousePosition;
            ped.position = Input.mousePosition;
            //use variable for store the Raycast data .  
            List<RaycastResult> raycastResultsInCanvas = new List<RaycastResult>(); //raycastResults stored  

            //Raycast it  
            RaycastInCanvas.Raycast(ped, raycastResultsInCanvas);

            if (raycastResultsInCanvas.Count > 0)
            {

                for (int t = 0; t < raycastResultsInCanvas.Count; t++)
                {
                    Debug.Log(raycastResultsInCanvas[t].gameObject.name);
                    // Matches by name, not reference; the first match calls the click and returns,
                    // so one release gives at most one call.
                    if (raycastResultsInCanvas[t].gameObject.name == this.gameObject.name)
                    {
                        gamePanel.ContinueBtnClick();
                        return;
                    }

                }
            }
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("点击2");
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Debug.Log("点击");
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Debug.Log("进入");
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Debug.Log("抬起");
    }
}
