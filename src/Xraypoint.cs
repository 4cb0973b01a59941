/*
 * Marks whether a point is claimed and by which Xraybox.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class Xraypoint : MonoBehaviour
{
    public ObscuredBool isOn;
    public Xraybox xraybox;
}
