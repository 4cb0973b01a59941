/*
 * Counts timeLeft down in fixed timesteps and stops at zero, writing it into the timer label each
 * step. NiceTime formats seconds as h:mm:ss, so 3725 becomes "1:02:05".
 */
using UnityEngine;

public class Offer : MonoBehaviour
{
    public GameObject smallIcons, bigIcons, pistonsSmallIcon, pistonsMediumIcon,
        coinsSmallIcon, adsOffIcon, turboIcon, pistonsBigIcon, coinsBigIcon, adsText;
    public UILabel pistonsSmallText, pistonsMediumText, coinsSmallText, pistonsBigText, consBigText,
        oldPrice, newPrice, timer;
    public UIButton buy;
    public float timeLeft;

    void FixedUpdate ()
    {
        timer.text = NiceTime(timeLeft);
        timeLeft -= Time.fixedDeltaTime;
        if(timeLeft<0)
        {
            timeLeft = 0;
        }
	}

    public static string NiceTime(float t)
    {
        int hours = Mathf.FloorToInt(t / 3600);
        int minutes = Mathf.FloorToInt((t - hours * 3600) / 60);
        int seconds = Mathf.FloorToInt(t - hours * 3600 - minutes * 60);
        string niceTime = string.Format("{0:0}:{1:00}:{2:00}", hours, minutes, seconds);
        return niceTime;
    }
}
