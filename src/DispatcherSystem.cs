/*
 * Exposes one event bus to the whole game through static methods that forward to a single
 * EventDispatcher component. Each static call first runs CreateGameObject, which builds a host
 * object on first use. Awake then records that component as the shared instance and sets isCreate,
 * so later calls reuse it.
 */
using UnityEngine;
using UnionAssets.FLE;

public class DispatcherSystem : EventDispatcher 
{
	private static bool isCreate = false;
	private static DispatcherSystem instance;

	void Awake() 
	{
		instance = this;

		isCreate = true;

		// Keeps the host, and every registered listener, alive across scene loads.
		DontDestroyOnLoad(gameObject);
	}

	//--------------------------------------
	// PUBLIC METHODS
	//--------------------------------------

	public static void Dispatch(string eventName) 
	{
		CreateGameObject();
		instance.dispatch(eventName);
	}

	public static void Dispatch(string eventName, string text) 
	{
		CreateGameObject();
		instance.dispatch(eventName, text);
	}


	public static void AddEventListener(string eventName, DataEventHandlerFunction handler)
	{
		CreateGameObject();
		instance.addEventListener(eventName, handler);
	}

	public static void AddEventListener(string eventName, EventHandlerFunction handler)
	{
		CreateGameObject();
		instance.addEventListener(eventName, handler);
	}

	public static void ClearEvents() 
	{
		CreateGameObject();
		instance.clearEvents();
	}



	//--------------------------------------
	//  PRIVATE METHODS
	//--------------------------------------

	private static void CreateGameObject() 
	{
		// The flag is set in Awake, not here. AddComponent runs Awake at once, so instance is
		// assigned before the caller's next line uses it.
		if (isCreate) return;

		GameObject sysObject = new GameObject("DispatcherSystem");
		sysObject.AddComponent<DispatcherSystem>();
	}
}
