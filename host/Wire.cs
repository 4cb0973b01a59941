using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Stands in for the inspector: gives a script's empty object references the scene objects a Unity scene holds
// for them. A GameObject field gets an inactive child (a panel or button the script shows), a widget or engine
// component field an active child holding that component, an array of them `length` children (or the length named
// in `lengths`), a [Serializable] class a new instance filled the same way. Game scripts are wired by hand.
public static class Wire
{
	public static T Fill<T>(T target, Transform parent, int length = 0, params (string field, int length)[] lengths)
	{
		var sizes = new Dictionary<string, int>();
		foreach (var l in lengths) sizes[l.field] = l.length;
		FillObject(target, parent, length, sizes);
		return target;
	}

	static void FillObject(object target, Transform parent, int length, Dictionary<string, int> sizes)
	{
		for (var type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
		{
			foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
				if (f.IsInitOnly) continue;
				var value = f.GetValue(target);
				var ft = f.FieldType;
				if (ft.IsArray)
				{
					var et = ft.GetElementType();
					int n = sizes.TryGetValue(f.Name, out var s) ? s : length;
					var arr = value as Array;
					if (!Wireable(et) && !IsSerializableClass(et) || arr != null && arr.Length > 0 || n == 0) continue;
					arr = Array.CreateInstance(et, n);
					for (int i = 0; i < n; i++) arr.SetValue(Make(et, f.Name + i, parent, length, sizes), i);
					f.SetValue(target, arr);
				}
				else if (Wireable(ft))
				{
					if (value is UnityEngine.Object o && o) continue;
					f.SetValue(target, Make(ft, f.Name, parent, length, sizes));
				}
				else if (IsSerializableClass(ft) && value != null)
				{
					FillObject(value, parent, length, sizes);
				}
			}
		}
	}

	static object Make(Type t, string name, Transform parent, int length, Dictionary<string, int> sizes)
	{
		if (IsSerializableClass(t))
		{
			var o = Activator.CreateInstance(t);
			FillObject(o, parent, length, sizes);
			return o;
		}
		var go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		if (t == typeof(GameObject))
		{
			go.SetActive(false);
			return go;
		}
		if (t == typeof(Transform)) return go.transform;
		return go.AddComponent(t);
	}

	static bool IsSerializableClass(Type t) =>
		t.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null && t != typeof(string);

	// Objects a scene holds for a script: GameObjects, engine components and NGUI widgets, never another game script.
	static bool Wireable(Type t) =>
		t == typeof(GameObject) || t == typeof(Transform) || !t.IsAbstract && typeof(Component).IsAssignableFrom(t)
			&& (t.Namespace == "UnityEngine" || t.Name.StartsWith("UI") && t != typeof(UIObject));

	// A button on the object that runs target.method when clicked; a method with a parameter gets arg's name.
	public static UIButton Button(GameObject go, MonoBehaviour target, string method, GameObject arg = null)
	{
		var button = go.GetComponent<UIButton>();
		if (button == null) button = go.AddComponent<UIButton>();
		var click = new EventDelegate(target, method);
		if (arg != null) click.parameters[0] = new EventDelegate.Parameter(arg, "name");
		button.onClick.Add(click);
		return button;
	}
}
