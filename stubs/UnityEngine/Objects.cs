// Stands in for the Unity engine (no engine here): objects, components, behaviours, coroutines, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		// destroyed at once (Unity waits for the end of the frame); a GameObject takes its components and children with it
		public static void Destroy(Object obj)
		{
			if (obj == null || obj.destroyed) return;
			obj.destroyed = true;
			if (obj is Component c)
				c.gameObject?.components.Remove(c);
			else if (obj is GameObject go)
			{
				foreach (Component comp in go.components) comp.destroyed = true;
				go.components.Clear();
				foreach (GameObject child in go.children.ToArray()) Destroy(child);
				go.SetParent(null);
			}
		}

		// no scene is ever unloaded here, so every object already lasts; Unity only warns about objects that aren't roots
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go?.parent != null)
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
		}

		// `if (obj)`: false when null or destroyed
		public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly List<GameObject> children = new List<GameObject>();
		public GameObject parent { get; private set; }

		public GameObject(string name) { this.name = name; }

		public void SetParent(GameObject parent)
		{
			this.parent?.children.Remove(this);
			this.parent = parent;
			parent?.children.Add(this);
		}

		public T AddComponent<T>() where T : Component
		{
			T component = Activator.CreateInstance<T>();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		// this object first, then its children, depth first
		public T GetComponentInChildren<T>()
		{
			T found = GetComponent<T>();
			for (int i = 0; found == null && i < children.Count; i++)
				found = children[i].GetComponentInChildren<T>();
			return found;
		}

		// calls the named instance method (public or not, declared on the component's type or a base type) on every component that has it
		public void SendMessage(string methodName, object value = null)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			int argCount = value == null ? 0 : 1;
			foreach (Component c in components.ToArray())
			{
				if (c.destroyed) continue;
				MethodInfo method = null;
				for (Type t = c.GetType(); method == null && t != null; t = t.BaseType)
					method = t.GetMethods(flags).Where(m => m.Name == methodName && m.GetParameters().Length <= 1)
						.OrderBy(m => m.GetParameters().Length == argCount ? 0 : 1).FirstOrDefault();
				if (method == null) continue;
				try { method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value }); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class Camera : Behaviour { }

	public class MonoBehaviour : Behaviour
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		// registered here; the host steps it once a frame
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine { routine = routine, owner = this };
			running.Add(coroutine);
			return coroutine;
		}

		// one MoveNext for every running coroutine; finished ones, and those whose behaviour was destroyed, are dropped
		public static void StepCoroutines()
		{
			foreach (Coroutine c in running.ToArray())
				if (c.owner.destroyed || !c.routine.MoveNext())
					running.Remove(c);
		}
	}

	public sealed class Coroutine
	{
		internal IEnumerator routine;
		internal MonoBehaviour owner;
	}

	public sealed class WaitForEndOfFrame { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HeaderAttribute : Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}
}

namespace UnityEngine.Rendering
{
	// the game imports this namespace and uses nothing from it
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.Profiling
{
	// the game imports this namespace and uses nothing from it
	internal static class NamespacePlaceholder { }
}
