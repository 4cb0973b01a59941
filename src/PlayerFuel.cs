/*
 * Displays a fuel gauge: a needle turned in proportion to fuel, a background fill, and a tank icon
 * that turns red when fuel falls below 5.
 */
using UnityEngine;
public class PlayerFuel : MonoBehaviour
{
    public GameObject sprite;
    public UISprite background;
    public UISprite tank;
    public Transform pivotArrow;

    public void Show(float fuel, float maxfuel)
    {
        sprite.SetActive(true);
        Quaternion quat = pivotArrow.localRotation;
        // The needle angle maps fuel from 0 to max onto -70 to 70 degrees. For example, fuel 25 of
        // 100 gives (25-50)*140/100 = -35.
        quat.eulerAngles = new Vector3(0f, 180f,Mathf.Clamp((fuel-maxfuel/2)*140/maxfuel,-70,70));
        // The fill runs from 0.1 when empty to 0.9 when full; fuel 50 of 100 gives 0.5.
        background.fillAmount = Mathf.Clamp((fuel / maxfuel) * 0.8f + 0.1f, 0.1f,0.9f);
        pivotArrow.localRotation = quat;
        if (fuel < 5)
        {
            tank.color = Color.red;
        }
        else
        {
            tank.color = Color.white;
        }
    }
}
