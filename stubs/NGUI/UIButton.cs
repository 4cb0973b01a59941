// Stand-in for NGUI: a button; holds its event lists (a click is EventDelegate.Execute(onClick)) and its state
// (not enabled while the component is disabled).
using System.Collections.Generic;

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onDoubleClick = new List<EventDelegate>();
    public List<EventDelegate> onPressDown = new List<EventDelegate>();
    public List<EventDelegate> onPressUp = new List<EventDelegate>();

    public string normalSprite;

    bool mIsEnabled = true;

    public bool isEnabled
    {
        get { return enabled && mIsEnabled; }
        set { mIsEnabled = value; }
    }
}
