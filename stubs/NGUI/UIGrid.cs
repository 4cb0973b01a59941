// Stand-in for NGUI: a layout grid; Reposition has nothing to lay out here.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public void Reposition()
    {
    }
}
