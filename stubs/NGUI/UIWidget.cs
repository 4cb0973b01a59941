// Stand-in for NGUI: base of the drawn widgets; keeps colour, size and depth (nothing is drawn).
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
    public int depth;
}
