/*
 * Copies the splat layers of terrain ter into terrain myTer at start, putting source layer c at
 * target layer 2c and clearing the odd layers between; with three source layers, targets 0, 2 and
 * 4 receive them and 1 and 3 are zeroed.
 */
using UnityEngine;

public class Grap : MonoBehaviour
{
    public Terrain ter;
    public Terrain myTer;

    int alphaMapWidth;
    int alphaMapHeight;
    int numOfAlphaLayers;
    float[,,] alphaMap;
    float[,,] alphaMap1;

    // Use this for initialization
    void Start()
    {
        alphaMapWidth = ter.terrainData.alphamapWidth;
        alphaMapHeight = ter.terrainData.alphamapHeight;
        numOfAlphaLayers = ter.terrainData.alphamapLayers;
        // myTer must have at least as many alphamap samples as ter and at least 2n-1 layers for n
        // source layers.
        alphaMap = myTer.terrainData.GetAlphamaps(0, 0, alphaMapWidth, alphaMapHeight);
        alphaMap1 = ter.terrainData.GetAlphamaps(0, 0, alphaMapWidth, alphaMapHeight);
        for (int x = 0; x < alphaMapWidth; x++)
        {
            for (int y = 0; y < alphaMapHeight; y++)
            {
                for (int c = 0; c < numOfAlphaLayers; c++)
                {
                    alphaMap[x, y, c * 2] = alphaMap1[x, y, c];
                    if (c < numOfAlphaLayers - 1)
                    {
                        alphaMap[x, y, c * 2 + 1] = 0f;
                    }
                }
            }
        }
        myTer.terrainData.SetAlphamaps(0, 0, alphaMap);
    }
}
