// Stand-in for UnionAssets FLE: EventDispatcher keeps listeners per event name and calls them on dispatch.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnionAssets.FLE
{
	public delegate void EventHandlerFunction();
	public delegate void DataEventHandlerFunction(CEvent e);

	public class CEvent
	{
		public string name;
		public object data;
		public EventDispatcher dispatcher;

		public CEvent(string name, object data, EventDispatcher dispatcher)
		{
			this.name = name;
			this.data = data;
			this.dispatcher = dispatcher;
		}
	}

	public class EventDispatcher : MonoBehaviour
	{
		private Dictionary<string, List<Delegate>> listeners = new Dictionary<string, List<Delegate>>();

		public void addEventListener(string eventName, EventHandlerFunction handler) { Add(eventName, handler); }
		public void addEventListener(string eventName, DataEventHandlerFunction handler) { Add(eventName, handler); }

		public void dispatch(string eventName) { dispatch(eventName, null); }

		/// <summary>Listeners run in the order they were added.</summary>
		public void dispatch(string eventName, object data)
		{
			List<Delegate> list;
			if (!listeners.TryGetValue(eventName, out list))
				return;
			CEvent e = new CEvent(eventName, data, this);
			foreach (Delegate d in list.ToArray())
			{
				if (d is EventHandlerFunction f)
					f();
				else
					((DataEventHandlerFunction)d)(e);
			}
		}

		public void clearEvents() { listeners.Clear(); }

		private void Add(string eventName, Delegate handler)
		{
			List<Delegate> list;
			if (!listeners.TryGetValue(eventName, out list))
				listeners[eventName] = list = new List<Delegate>();
			list.Add(handler);
		}
	}
}
