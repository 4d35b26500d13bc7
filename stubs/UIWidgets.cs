// Stand-in for the Unity engine's UI: Graphic, Text, Image, Button, Toggle, InputField, ScrollRect, CanvasGroup, Canvas, GraphicRaycaster, RectTransformUtility.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }

    /// <summary>
    /// UI world space is screen space here (the host lays the canvas out like an overlay canvas),
    /// so the camera arguments are not needed.
    /// </summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
            => rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1;

        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // A parent CanvasGroup with interactable off does not stop the click here, unlike
            // Unity, where it makes the button non-interactable.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public bool isOn;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Flipping isOn raises no onValueChanged and follows no toggle group, both of which
            // Unity's Toggle has.
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    /// <summary>Drags its content with the pointer (no inertia or elasticity).</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        Vector2 start, startPosition;

        public void OnBeginDrag(PointerEventData eventData)
        {
            start = eventData.position;
            startPosition = content.anchoredPosition;
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 d = eventData.position - start;
            content.anchoredPosition = startPosition + new Vector2(horizontal ? d.x : 0, vertical ? d.y : 0);
        }

        public void OnEndDrag(PointerEventData eventData) { }
    }

    /// <summary>Finds the graphics under this canvas that contain the pointer's screen position.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            // Later graphics are drawn on top, so they come first.
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                if (!g.enabled || !g.raycastTarget || !RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position)) continue;
                bool blocked = false;
                foreach (CanvasGroup cg in g.GetComponentsInParent<CanvasGroup>()) blocked |= !cg.blocksRaycasts;
                if (!blocked) resultAppendList.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }
    }
}
