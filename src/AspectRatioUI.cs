/*
 * Sets the UIRoot manual height on start: 720 for aspect ratios of 1.6 or wider, and taller for
 * narrower screens.
 */
using UnityEngine;

public class AspectRatioUI : MonoBehaviour
{
    private int baseHeight = 720;

    private void Start()
    {
        this.SetAspectRatio();
    }

    public void SetAspectRatio()
    {
        float width = Screen.width;
        float height = Screen.height;
        float aspect = width / height;
        if (aspect < 1.6f)
        {
            // A 4:3 screen gives 720 / 1.333 * 1.6 = 864.
            base.GetComponent<UIRoot>().manualHeight = (int)(this.baseHeight / aspect * 1.6f);
        }
        else
        {
            base.GetComponent<UIRoot>().manualHeight = this.baseHeight;
        }
    }
}
