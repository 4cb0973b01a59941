// Stand-in for the screenshot plug-in: MakeScreenShot hands a blank screen-sized Texture2D to CarSpawner.
using UnityEngine;

public class proScreenShot : MonoBehaviour
{
	public static proScreenShot instance;

	void Awake()
	{
		instance = this;
	}

	public void MakeScreenShot()
	{
		CarSpawner.instance.NewScreenshot(new Texture2D(Screen.width, Screen.height));
	}

	internal static void ResetStandIn() { instance = null; }
}
