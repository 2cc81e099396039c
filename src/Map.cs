/*
 * Lets the player drag the map container by one pointer at a time and springs it back to the
 * center given by the StealManager on release. Pointer positions are divided by the canvas scale
 * factor to match anchored-position units.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class Map : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// A value of -1 means no drag is active, and it guards against a second finger.
    /// </summary>
    private int pointerId = -1;
    private Vector2 dragStartInputPos;
    private StealManager stealManager;

    private RectTransform container;
    float scaleFactor;
    Tween backingAnim;

    void Start()
    {
        stealManager = GetComponentInParent<StealManager>();
        container = stealManager.MapContainer;
        scaleFactor = FindObjectOfType<Canvas>().scaleFactor;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (pointerId != -1)
            return;
        // Killing the return tween lets a new drag grab the map mid-animation.
        backingAnim?.Kill();

        // The current offset from center is subtracted, so the map does not jump when grabbed
        // off-center.
        dragStartInputPos = eventData.position / scaleFactor - (container.anchoredPosition - stealManager.GetMapCenterPos());
        pointerId = eventData.pointerId;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (this.pointerId == eventData.pointerId)
        {
            var p = eventData.position / scaleFactor;
            var offset = p - this.dragStartInputPos;
            var anchoredPosition = stealManager.GetMapCenterPos() + offset;


            container.anchoredPosition = anchoredPosition;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (this.pointerId == eventData.pointerId)
        {

            Vector2 backingDirection = stealManager.GetMapCenterPos() - container.anchoredPosition;

            // Duration is proportional to distance. For example, 400 units takes 0.2 seconds.
            backingAnim=container.DOAnchorPos(stealManager.GetMapCenterPos(), backingDirection.magnitude * 0.0005f).SetEase(Ease.OutCubic);

            this.pointerId = -1;
        }
    }
}
