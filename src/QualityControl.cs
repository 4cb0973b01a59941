/*
 * Applies the saved graphics settings from ObscuredPrefs: anti-aliasing, a quality level of 0, 1
 * or 2, that level's lights and ambient colour, shader and texture swaps for that level's
 * materials, and the motion blur toggle. Start calls UpdateQuality first so that qualityLevel is
 * set. It then enables the level's extra objects and sets per-layer cull distances on the main
 * camera. Calling UpdateQuality later changes only lights, materials, ambient colour,
 * anti-aliasing and blur; objects and cull distances stay as Start left them.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class QualityControl : MonoBehaviour
{
    /// <summary>
    /// At level 0 all of these lights are turned off, at level 1 only the first is on, and at level
    /// 2 or above all are on.
    /// </summary>
    public GameObject[] light;
    public int colorLow;
    public int colorGood;
    public int colorHigh;

    /// <summary>
    /// Each entry swaps one material: its shader is looked up by name, and each texture is assigned
    /// only when it is set.
    /// </summary>
    [Serializable]
    public class Mats
    {
        public Material material;
        public string shader;
        public Texture textureDiffuse;
        public Texture textureMetallic;
    }

    public Mats[] low;
    public Mats[] good;
    public Mats[] high;
    public GameObject[] lowGO;
    public GameObject[] goodGO;
    public GameObject[] highGO;
    public MotionBlur blur;

    int qualityLevel;

    /// <summary>
    /// Multipliers on each level's base cull distance for layer 30.
    /// </summary>
    public float distLow = 1;
    public float distGood = 1;
    public float distHigh = 1;

    private void Start()
    {
        UpdateQuality();
        // Unity expects 32 entries, one per layer. A zero leaves that layer culled at the camera's
        // far plane, so only layers 30 and 31 get shorter limits. A stored level above 2 matches
        // no branch here, which leaves every entry at zero.
        float[] distances = new float[32];
        if (qualityLevel == 0)
        {
            // For example, distLow 1.5 culls layer 30 beyond 450 units at low quality.
            distances[30] = 300*distLow;
            distances[31] = 70;
            foreach (GameObject obj in lowGO)
            {
                obj.SetActive(true);
            }
        }
        if (qualityLevel == 1)
        {
            distances[30] = 500 * distGood;
            distances[31] = 80;
            foreach (GameObject obj in goodGO)
            {
                obj.SetActive(true);
            }
        }
        if (qualityLevel == 2)
        {
            distances[30] = 800 * distHigh;
            distances[31] = 100;
            foreach (GameObject obj in highGO)
            {
                obj.SetActive(true);
            }
        }
        Camera.main.layerCullDistances = distances;
    }

    public void UpdateQuality()
    {
        int tempAA = ObscuredPrefs.GetInt("aa", 1);
        // The stored value is an exponent: 0 turns anti-aliasing off, 1 gives 2x, 2 gives 4x and 3
        // gives 8x.
        QualitySettings.antiAliasing = tempAA == 0 ? 0 : (int)Mathf.Pow(2f, tempAA);
        qualityLevel = ObscuredPrefs.GetInt("quality", 1);
        if (qualityLevel == 0)
        {
            foreach (GameObject obj in light)
            {
                obj.SetActive(false);
            }
            // Each ambient channel is colorLow/256, so 128 gives a 0.5 grey.
            RenderSettings.ambientLight = new Color(colorLow / 256f, colorLow / 256f, colorLow / 256f, 1);
            foreach (Mats mt in low)
            {
                mt.material.shader = Shader.Find(mt.shader);
                if (mt.textureDiffuse != null)
                {
                    mt.material.mainTexture = mt.textureDiffuse;
                }
                if (mt.textureMetallic != null)
                {
                    // Enabling the keyword turns on the shader's metallic-map variant, which reads
                    // the texture set on the next line.
                    mt.material.EnableKeyword("_METALLICGLOSSMAP");
                    mt.material.SetTexture("_MetallicGlossMap", mt.textureMetallic);
                }
            }
        }
        else if (qualityLevel == 1)
        {
            for (int i = 0; i < light.Length; i++)
            {
                if (i == 0)
                {
                    light[i].SetActive(true);
                }
                else
                {
                    light[i].SetActive(false);
                }
            }
            RenderSettings.ambientLight = new Color(colorGood / 256f, colorGood / 256f, colorGood / 256f, 1);
            foreach (Mats mt in good)
            {
                mt.material.shader = Shader.Find(mt.shader);
                if (mt.textureDiffuse != null)
                {
                    mt.material.mainTexture = mt.textureDiffuse;
                }
                if (mt.textureMetallic != null)
                {
                    mt.material.EnableKeyword("_METALLICGLOSSMAP");
                    // Same per-material swap as at level 0, this time over the good list.
                    mt.material.SetTexture("_MetallicGlossMap", mt.textureMetallic);
                }
            }
        }
        else
        {
            foreach (GameObject obj in light)
            {
                obj.SetActive(true);
            }
            RenderSettings.ambientLight = new Color(colorHigh / 256f, colorHigh / 256f, colorHigh / 256f, 1);
            foreach (Mats mt in high)
            {
                mt.material.shader = Shader.Find(mt.shader);
                if (mt.textureDiffuse != null)
                {
                    mt.material.mainTexture = mt.textureDiffuse;
                }
                if (mt.textureMetallic != null)
                {
                    mt.material.EnableKeyword("_METALLICGLOSSMAP");
                    // Same per-material swap again, over the high list.
                    mt.material.SetTexture("_MetallicGlossMap", mt.textureMetallic);
                }
            }
        }

        bool tempBlur = ObscuredPrefs.GetBool("blur");
        // The blur is toggled only when a MotionBlur component is assigned.
        if (blur)
        {
            blur.enabled = tempBlur;
        }
    }
}
