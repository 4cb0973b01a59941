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
}
