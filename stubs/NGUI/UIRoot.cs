// Stand-in for NGUI: the UI root; keeps its manual height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}
