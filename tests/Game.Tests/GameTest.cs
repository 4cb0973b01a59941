using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of every test: a fresh engine and fresh servers.
public abstract class GameTest
{
	protected GameTest()
	{
		EngineHost.Reset();
	}

	// A player's tap on a scene's button: it must be on screen, and a disabled one ignores it, as in NGUI.
	protected static void Tap(GameObject button)
	{
		Assert.True(button.activeInHierarchy, button.name + " is not shown");
		var b = button.GetComponent<UIButton>();
		if (b.isEnabled) EventDelegate.Execute(b.onClick);
	}

	protected static void Tap(GameObject panel, string button) => Tap(panel.transform.Find(button).gameObject);
}
