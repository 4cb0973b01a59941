// Stand-in for Unity engine: terrains hold their TerrainData, whose splat alphamaps are kept in an array.
namespace UnityEngine
{
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
    }

    /// <summary>
    /// The alphamaps are one float[height, width, layers] array, indexed [y, x, layer] as Unity does.
    /// GetAlphamaps copies a region out, SetAlphamaps copies one in (clipped to the map).
    /// </summary>
    public class TerrainData : Object
    {
        float[,,] alphamaps = new float[0, 0, 0];

        public TerrainData(int alphamapWidth, int alphamapHeight, int alphamapLayers) // stand-in only
        {
            alphamaps = new float[alphamapHeight, alphamapWidth, alphamapLayers];
        }

        public int alphamapWidth { get { return alphamaps.GetLength(1); } }
        public int alphamapHeight { get { return alphamaps.GetLength(0); } }
        public int alphamapLayers { get { return alphamaps.GetLength(2); } }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = alphamapLayers;
            float[,,] map = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int c = 0; c < layers; c++)
                        if (y + j < alphamapHeight && x + i < alphamapWidth)
                            map[j, i, c] = alphamaps[y + j, x + i, c];
            return map;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            int layers = System.Math.Min(map.GetLength(2), alphamapLayers);
            for (int j = 0; j < map.GetLength(0); j++)
                for (int i = 0; i < map.GetLength(1); i++)
                    for (int c = 0; c < layers; c++)
                        if (y + j < alphamapHeight && x + i < alphamapWidth)
                            alphamaps[y + j, x + i, c] = map[j, i, c];
        }
    }
}
