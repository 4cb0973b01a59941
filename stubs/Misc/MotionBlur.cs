// Stand-in for Unity Standard Assets image effects: MotionBlur is a component that only keeps `enabled`.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class MotionBlur : MonoBehaviour
	{
	}
}
