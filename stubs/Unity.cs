// Stand-in for the Unity engine: the objects, components and UI toggle that the mod and the game stand-in use.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public class Object
	{
		public string name { get; set; }
		public HideFlags hideFlags { get; set; }

		/// <summary>
		/// Does nothing here; in Unity it keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		/// <summary>Destroying a component runs its OnDestroy.</summary>
		public static void Destroy(Object obj) => Message(obj, "OnDestroy");

		internal static void Message(Object obj, string method) =>
			obj.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(obj, null);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
	}

	public class Transform : Component
	{
		public Vector3 position { get; set; }
	}

	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour { }

	public class Sprite : Object { }

	public class GameObject : Object
	{
		public GameObject(string name = null)
		{
			this.name = name;
			transform = new Transform { gameObject = this };
		}

		public Transform transform { get; }

		/// <summary>Adding a component runs its Awake.</summary>
		public Component AddComponent(Type componentType)
		{
			var component = (Component)Activator.CreateInstance(componentType);
			component.gameObject = this;
			Message(component, "Awake");
			return component;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
	}
}

namespace UnityEngine.Events
{
	public class UnityEvent<T0>
	{
		readonly List<Action<T0>> listeners = new();

		public void AddListener(Action<T0> call) => listeners.Add(call);

		public void Invoke(T0 arg0) => listeners.ForEach(call => call(arg0));
	}
}

namespace UnityEngine.UI
{
	public class Toggle : MonoBehaviour
	{
		bool on;

		public UnityEngine.Events.UnityEvent<bool> onValueChanged { get; } = new();

		/// <summary>A change of value fires onValueChanged.</summary>
		public bool isOn
		{
			get => on;
			set
			{
				if (on == value)
					return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}
