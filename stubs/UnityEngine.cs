// Stand-in for the Unity engine, which is not rebuilt here: only what the scripts, the other
// replacements and the example call, so that the scripts compile and run under the .NET SDK.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public class ExecuteInEditMode : Attribute
	{
	}

	public class SerializeField : Attribute
	{
	}

	public class Object
	{
		/// <summary>
		/// Sends OnDestroy to each component of the GameObject; it then takes no more messages.
		/// </summary>
		public static void DestroyImmediate(Object obj)
		{
			GameObject gameObject = (GameObject)obj;
			gameObject.SendMessage("OnDestroy");
			gameObject.destroyed = true;
		}
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new List<Component>();
		internal bool destroyed;

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach(Component component in components)
			{
				if(component is T found)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Calls methodName, private or declared in a base class, on each component that has it.
		/// </summary>
		public void SendMessage(string methodName)
		{
			foreach(Component component in components.ToArray())
			{
				if(destroyed)
					return;
				for(Type type = component.GetType(); type != null; type = type.BaseType)
				{
					MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if(method != null)
					{
						method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
						break;
					}
				}
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}
	}

	/// <summary>
	/// Kept in memory for the run.
	/// </summary>
	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static string GetString(string key, string defaultValue)
		{
			return values.TryGetValue(key, out object value) && value is string text ? text : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static int GetInt(string key, int defaultValue)
		{
			return values.TryGetValue(key, out object value) && value is int number ? number : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			values[key] = value;
		}

		public static void DeleteAll()
		{
			values.Clear();
		}
	}

	public static class Application
	{
		/// <summary>
		/// The engine's part sets it false for the editor's edit mode.
		/// </summary>
		public static bool isPlaying = true;

		public static string version
		{
			get { return Assembly.GetEntryAssembly()?.GetName().Version?.ToString(); }
		}
	}

	public static class SystemInfo
	{
		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}
	}

	public static class Random
	{
		public static float Range(float min, float max)
		{
			return min + (float)System.Random.Shared.NextDouble() * (max - min);
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		private UnityAction<T0> calls;

		public void AddListener(UnityAction<T0> call)
		{
			calls += call;
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			calls -= call;
		}

		public void Invoke(T0 arg0)
		{
			calls?.Invoke(arg0);
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Text : MonoBehaviour
	{
		public string text;
	}

	public class Toggle : MonoBehaviour
	{
		private bool isOnValue;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		/// <summary>
		/// Setting a different value invokes onValueChanged with it.
		/// </summary>
		public bool isOn
		{
			get { return isOnValue; }
			set
			{
				if(isOnValue == value)
					return;
				isOnValue = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}

namespace UnityEngine.Purchasing
{
	public class ProductMetadata
	{
		public string localizedPriceString;
	}

	public class Product
	{
		public ProductMetadata metadata = new ProductMetadata();
	}
}
