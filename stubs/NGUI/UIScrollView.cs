// Stand-in for NGUI: a scroll view; keeps its drag callbacks (called only by whoever drives a drag); ResetPosition does nothing.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public delegate void OnDragNotification();

    public OnDragNotification onDragStarted;
    public OnDragNotification onDragFinished;

    public void ResetPosition()
    {
    }
}
