// Stand-in for NGUI: common base of UISprite and UITexture; keeps the fill amount (0..1).
using UnityEngine;

public class UIBasicSprite : UIWidget
{
    float mFillAmount = 1f;

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }
}
