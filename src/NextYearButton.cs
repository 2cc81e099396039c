/*
 * Lets the player drag the next-year button around inside its parent, and a click that is not part
 * of a drag advances the year through the MainManager above it. OnBeginDrag records where the
 * pointer and the button started, and OnDrag moves the button by the pointer's offset from that
 * start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NextYearButton : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
{
    float scaleFactor;
    RectTransform rectTransform;
    Vector2 pointerStartPos;
    Vector2 btnStartPos;

    // Start is called before the first frame update
    void Start()
    {
        // Pointer positions arrive in screen pixels; dividing by the canvas scale factor puts them
        // in canvas units before they are compared with anchoredPosition.
        scaleFactor = FindObjectOfType<Canvas>().scaleFactor;
        rectTransform = (RectTransform)transform;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        Vector2 containerSize = ((RectTransform)transform.parent).rect.size;
        Vector2 buttonSize = rectTransform.rect.size;

        Vector2 currentPointerPos = eventData.position / scaleFactor;
        // Each axis is clamped between half the button's size and the container's size minus that
        // half, e.g. a 1080-wide container with a 200-wide button keeps x between 100 and 980.
        rectTransform.anchoredPosition = new Vector2(
            Mathf.Clamp(btnStartPos.x + (currentPointerPos.x - pointerStartPos.x), buttonSize.x / 2, containerSize.x - buttonSize.x / 2),
            Mathf.Clamp(btnStartPos.y + (currentPointerPos.y - pointerStartPos.y), buttonSize.y / 2, containerSize.y - buttonSize.y / 2));
    }

    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        pointerStartPos = eventData.position / scaleFactor;
        btnStartPos = ((RectTransform)transform).anchoredPosition;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Skips the click while the pointer is dragging, so moving the button does not advance the
        // year.
        if(!eventData.dragging)
        {
            GetComponentInParent<MainManager>().NextYear();
            Audio.PlayButtonClickSound();
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {

    }
}
