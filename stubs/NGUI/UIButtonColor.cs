// Stand-in for NGUI: base of UIButton; keeps the tinted target and its normal colour.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color defaultColor = Color.white;
}
