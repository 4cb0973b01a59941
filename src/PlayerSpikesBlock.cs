/*
 * Drives a single ability button that drops spikes when speedMore5 is set and a block otherwise.
 * Init fills both counters from their maximums. Show swaps the icon, the button's tween target and
 * the count label, and enables the button only while the active counter is above zero. UpdateFill
 * turns the active cooldown timer into a fill amount on the background.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class PlayerSpikesBlock : MonoBehaviour {
    public GameObject button;
    public GameObject spriteBlock;
    public GameObject spriteSpikes;
    public UISprite background;
    public UILabel blockCount;

    /// <summary>
    /// These counters and timers use anti-cheat obscured types, which keep values encoded in memory
    /// but convert implicitly to plain numbers.
    /// </summary>
    public ObscuredInt spikesMax = 0;
    public ObscuredInt blocksMax = 0;
    public ObscuredInt spikesCount = 0;
    public ObscuredInt blocksCount = 0;

    public ObscuredFloat spikesCooldown;
    public ObscuredFloat blockCooldown;

    public ObscuredFloat timeWaitSpikes;
    public ObscuredFloat timeWaitBlock;
    public ObscuredBool speedMore5;

    public void Init()
    {
        spikesCount = spikesMax;
        blocksCount = blocksMax;
    }

    public void Show()
    {
        button.SetActive(true);
        if (speedMore5)
        {
            spriteBlock.SetActive(false);
            spriteSpikes.SetActive(true);
            // The tween target follows the visible sprite, so the button's press effects apply to
            // the icon being shown.
            button.GetComponent<UIButton>().tweenTarget = spriteSpikes;
            // In spike mode the count label is hidden; only block mode shows its remaining count.
            blockCount.gameObject.SetActive(false);
            if (spikesCount > 0)
            {
                button.GetComponent<UIButton>().isEnabled = true;
            }
            else
            {
                button.GetComponent<UIButton>().isEnabled = false;
            }
        }
        else
        {
            spriteBlock.SetActive(true);
            spriteSpikes.SetActive(false);
            button.GetComponent<UIButton>().tweenTarget = spriteBlock;
            blockCount.gameObject.SetActive(true);
            blockCount.text = blocksCount.ToString();
            if (blocksCount > 0)
            {
                button.GetComponent<UIButton>().isEnabled = true;
            }
            else
            {
                button.GetComponent<UIButton>().isEnabled = false;
            }
        }
    }

    public void UpdateFill()
    {
        float fill = 0;
        if (speedMore5)
        {
            if (timeWaitSpikes > 0)
            {
                // The fill rises from 0 to 1 as the wait counts down. With a 10 s cooldown and 4 s
                // left, it is 0.6.
                fill = (spikesCooldown - timeWaitSpikes) / spikesCooldown;
            }
        }
        else
        {
            // A block wait can span up to three cooldowns, and each band fills on its own. A wait
            // of 25 with cooldown 10 gives (30-25)/10 = 0.5.
            if (timeWaitBlock > blockCooldown * 2)
            {
                fill = (blockCooldown * 3 - timeWaitBlock) / blockCooldown;
            }
            else if (timeWaitBlock > blockCooldown)
            {
                fill = (blockCooldown * 2 - timeWaitBlock) / blockCooldown;
            }
            else if (timeWaitBlock > 0)
            {
                fill = (blockCooldown - timeWaitBlock) / blockCooldown;
            }
        }

        // A zero wait leaves the fill at 0, and clamping keeps waits over three cooldowns from
        // going negative.
        background.fillAmount = Mathf.Clamp01(fill);
    }
}
