using UnityEngine;

/// <summary>
/// Cycles four groups of flares so exactly one group is lit at a time, chosen by the whole-number
/// part of time modulo 4.
/// </summary>
public class TreeBlink : MonoBehaviour
{
    public LensFlare[] flares1;
    public LensFlare[] flares2;
    public LensFlare[] flares3;
    public LensFlare[] flares4;
    private float time;

    private void Update()
    {
        // Each branch enables its own group and disables the other three, so a group that is lit
        // stays lit until the next whole step of time.
        if ((int)time % 4 == 0)
        {
            LensFlare[] array = this.flares1;
            for (int i = 0; i < array.Length; i++)
            {
                LensFlare lensFlare = array[i];
                lensFlare.enabled = true;
            }
            array = this.flares2;
            for (int j = 0; j < array.Length; j++)
            {
                LensFlare lensFlare2 = array[j];
                lensFlare2.enabled = false;
            }
            array = this.flares3;
            for (int k = 0; k < array.Length; k++)
            {
                LensFlare lensFlare3 = array[k];
                lensFlare3.enabled = false;
            }
            array = this.flares4;
            for (int l = 0; l < array.Length; l++)
            {
                LensFlare lensFlare4 = array[l];
                lensFlare4.enabled = false;
            }
        }
        if ((int)time % 4 == 1)
        {
            LensFlare[] array = this.flares1;
            for (int i = 0; i < array.Length; i++)
            {
                LensFlare lensFlare = array[i];
                lensFlare.enabled = false;
            }
            array = this.flares2;
            for (int j = 0; j < array.Length; j++)
            {
                LensFlare lensFlare2 = array[j];
                lensFlare2.enabled = true;
            }
            array = this.flares3;
            for (int k = 0; k < array.Length; k++)
            {
                LensFlare lensFlare3 = array[k];
                lensFlare3.enabled = false;
            }
            array = this.flares4;
            for (int l = 0; l < array.Length; l++)
            {
                LensFlare lensFlare4 = array[l];
                lensFlare4.enabled = false;
            }
        }
        if ((int)time % 4 == 2)
        {
            LensFlare[] array = this.flares1;
            for (int i = 0; i < array.Length; i++)
            {
                LensFlare lensFlare = array[i];
                lensFlare.enabled = false;
            }
            array = this.flares2;
            for (int j = 0; j < array.Length; j++)
            {
                LensFlare lensFlare2 = array[j];
                lensFlare2.enabled = false;
            }
            array = this.flares3;
            for (int k = 0; k < array.Length; k++)
            {
                LensFlare lensFlare3 = array[k];
                lensFlare3.enabled = true;
            }
            array = this.flares4;
            for (int l = 0; l < array.Length; l++)
            {
                LensFlare lensFlare4 = array[l];
                lensFlare4.enabled = false;
            }
        }
        if ((int)time % 4 == 3)
        {
            LensFlare[] array = this.flares1;
            for (int i = 0; i < array.Length; i++)
            {
                LensFlare lensFlare = array[i];
                lensFlare.enabled = false;
            }
            array = this.flares2;
            for (int j = 0; j < array.Length; j++)
            {
                LensFlare lensFlare2 = array[j];
                lensFlare2.enabled = false;
            }
            array = this.flares3;
            for (int k = 0; k < array.Length; k++)
            {
                LensFlare lensFlare3 = array[k];
                lensFlare3.enabled = false;
            }
            array = this.flares4;
            for (int l = 0; l < array.Length; l++)
            {
                LensFlare lensFlare4 = array[l];
                lensFlare4.enabled = true;
            }
        }
        // Ten time units at double speed and then ten at quadruple speed, repeating every 20
        // units. At 2 units per second the slow phase lasts 5 s and the fast phase 2.5 s, with
        // each group lit 0.5 s and then 0.25 s.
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
