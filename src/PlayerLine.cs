/*
 * Shows one bar above a player, chosen in priority order: a blue cop timer, else a red bandit
 * timer, else a green health bar. When all three values are zero or below, the pivot is hidden.
 */
using UnityEngine;

public class PlayerLine : MonoBehaviour
{
    public GameObject pivot;
    public GameObject wanted;
    public Transform line;
    public float timeCop;
    public float timeBandit;
    public float hp;
    /// <summary>
    /// Fixed bar colours, given as 0-255 channels divided into Unity's 0-1 range.
    /// </summary>
    Color blue = new Color(49 / 255f, 120 / 255f, 216 / 255f);
    Color red = new Color(216 / 255f, 49 / 255f, 49 / 255f);
    Color green = new Color(47 / 255f, 195 / 255f, 85 / 255f);

    public void Show()
    {
        if (timeCop > 0)
        {
            pivot.SetActive(true);
            line.GetComponent<SpriteRenderer>().color = blue;
            // Timers fill the bar over 10 units, so timeCop 4 gives a width of 0.4; values over 10
            // are clamped to a full bar.
            line.localScale = new Vector3(Mathf.Clamp01(timeCop / 10), 0.8f, 0.8f);
        } else if (timeBandit > 0)
        {
            pivot.SetActive(true);
            line.GetComponent<SpriteRenderer>().color = red;
            line.localScale = new Vector3(Mathf.Clamp01(timeBandit / 10), 0.8f, 0.8f);
        } else if(hp>0)
        {
            pivot.SetActive(true);
            line.GetComponent<SpriteRenderer>().color = green;
            // Health is read on a 0-100 scale, so hp 75 gives a width of 0.75.
            line.localScale = new Vector3(Mathf.Clamp01(hp/100), 0.8f, 0.9f);
        } else
        {
            pivot.SetActive(false);
            return;
        }
    }
}
