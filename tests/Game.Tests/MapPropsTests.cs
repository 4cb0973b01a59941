using System.Collections.Generic;
using UnityEngine;
using Xunit;

// J44 map props, J45 music and debug cameras, J46 offline level, J47 event hub.
public class MapPropsTests : GameTest
{
	[Fact]
	public void AutoDestroyRemovesItsObjectFiveSecondsAfterStart()
	{
		var go = new GameObject("Smoke");
		go.AddComponent<AutoDestroy>();
		EngineHost.Run(60 * 4);
		Assert.True(go);
		EngineHost.Run(60 * 2);
		Assert.False(go);
	}

	[Fact]
	public void BlobShadowFollowsItsCarFromAbove()
	{
		var car = new GameObject("Car");
		var shadow = new GameObject("Shadow");
		shadow.transform.SetParent(car.transform, false);
		shadow.AddComponent<BlobShadowController>();
		car.transform.position = new Vector3(10, 0, 5);
		EngineHost.Step();
		Assert.Equal(new Vector3(10, 8.246965f, 5), shadow.transform.position);
	}

	[Fact]
	public void DispatcherSystemHandsEventsToTheirListeners()
	{
		var got = new List<string>();
		DispatcherSystem.AddEventListener("Coin", () => got.Add("plain"));
		DispatcherSystem.Dispatch("Coin");
		Assert.Equal(new[] { "plain" }, got);
	}
}
