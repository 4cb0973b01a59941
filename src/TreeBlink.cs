/*
 * Cycles four groups of lens flares. Each frame it enables one group and disables the other three,
 * choosing the group from the whole part of a private time counter modulo 4. The counter
 * alternates between a slower phase and a faster phase, so the chase speeds up and slows down in a
 * repeating loop.
 */
using UnityEngine;

public class TreeBlink : MonoBehaviour
{
    public LensFlare[] flares1;
    public LensFlare[] flares2;
    public LensFlare[] flares3;
    public LensFlare[] flares4;
    /// <summary>
    /// Accumulated scaled time; its integer part picks both the lit group and the current speed
    /// phase.
    /// </summary>
    private float time;

    private void Update()
    {
        // The blocks are checked in order on the same value, so only one matches. For example,
        // time 6.7 truncates to 6, and 6 % 4 = 2 lights flares3.
        if ((int)time % 4 == 0)
        {
            for (int i = 0; i < flares1.Length; i++)
            {
                flares1[i].enabled = true;
            }
            for (int j = 0; j < flares2.Length; j++)
            {
                flares2[j].enabled = false;
            }
            for (int k = 0; k < flares3.Length; k++)
            {
                flares3[k].enabled = false;
            }
            for (int l = 0; l < flares4.Length; l++)
            {
                flares4[l].enabled = false;
            }
        }
        if ((int)time % 4 == 1)
        {
            for (int i = 0; i < flares1.Length; i++)
            {
                flares1[i].enabled = false;
            }
            for (int j = 0; j < flares2.Length; j++)
            {
                flares2[j].enabled = true;
            }
            for (int k = 0; k < flares3.Length; k++)
            {
                flares3[k].enabled = false;
            }
            for (int l = 0; l < flares4.Length; l++)
            {
                flares4[l].enabled = false;
            }
        }
        if ((int)time % 4 == 2)
        {
            for (int i = 0; i < flares1.Length; i++)
            {
                flares1[i].enabled = false;
            }
            for (int j = 0; j < flares2.Length; j++)
            {
                flares2[j].enabled = false;
            }
            for (int k = 0; k < flares3.Length; k++)
            {
                flares3[k].enabled = true;
            }
            for (int l = 0; l < flares4.Length; l++)
            {
                flares4[l].enabled = false;
            }
        }
        if ((int)time % 4 == 3)
        {
            for (int i = 0; i < flares1.Length; i++)
            {
                flares1[i].enabled = false;
            }
            for (int j = 0; j < flares2.Length; j++)
            {
                flares2[j].enabled = false;
            }
            for (int k = 0; k < flares3.Length; k++)
            {
                flares3[k].enabled = false;
            }
            for (int l = 0; l < flares4.Length; l++)
            {
                flares4[l].enabled = true;
            }
        }
        // The phase is checked before the increment. Units 0–9 of every 20 advance at twice
        // Time.deltaTime, so each group holds 0.5 s. Units 10–19 advance at four times, 0.25 s
        // each, so one 20-unit loop lasts 7.5 s.
        if ((int)time % 20 < 10)
        {
            this.time += Time.deltaTime * 2f;
        }
        else
        {
            this.time += Time.deltaTime * 4f;
        }
    }
}
