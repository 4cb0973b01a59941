/*
 * Shows a countdown label while a saved ad cooldown of just under an hour runs. When it expires,
 * it clears the label, hides itself and shows the advert. An active VK object only blanks the
 * label.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

public class AdTimer : MonoBehaviour
{
    public GameObject VK;
    public GameObject advert;
    private long binDate;

    private void Update()
    {
        if (!this.VK.activeSelf)
        {
            this.binDate = ObscuredPrefs.GetLong("adBinary", 0L);
            // A missing key gives 0, which is year one, so the advert shows at once; a save at
            // 10:00 ends at 10:59:59.4.
            DateTime cooldownEnd = DateTime.FromBinary(this.binDate).AddMinutes(59.99);
            if (cooldownEnd > DateTime.Now)
            {
                TimeSpan remaining = cooldownEnd.Subtract(DateTime.Now);
                this.advert.SetActive(false);
                base.GetComponent<UILabel>().text = Localization.Get("AdTimer") + remaining.Minutes + ":" + remaining.Seconds;
            }
            else
            {
                base.GetComponent<UILabel>().text = string.Empty;
                base.gameObject.SetActive(false);
                this.advert.SetActive(true);
            }
        }
        else
        {
            base.GetComponent<UILabel>().text = string.Empty;
        }
    }
}
