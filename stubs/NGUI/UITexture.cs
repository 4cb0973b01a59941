// Stand-in for NGUI: a texture widget; keeps the texture it shows.
using UnityEngine;

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
}
