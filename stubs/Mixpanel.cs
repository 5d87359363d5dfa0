// Replacement for the Mixpanel SDK: nothing goes over the network; what would be sent is kept in
// memory, in Mixpanel.events and Mixpanel.people, where a caller can read it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace mixpanel
{
	/// <summary>
	/// A string, bool, int or float, or with new Value() an object of named properties.
	/// </summary>
	public class Value
	{
		private readonly object value;
		private readonly Dictionary<string, Value> properties = new Dictionary<string, Value>();

		public Value()
		{
		}

		private Value(object value)
		{
			this.value = value;
		}

		public Value this[string name]
		{
			get { return properties[name]; }
			set { properties[name] = value; }
		}

		public static implicit operator Value(string value) { return new Value(value); }
		public static implicit operator Value(bool value) { return new Value(value); }
		public static implicit operator Value(int value) { return new Value(value); }
		public static implicit operator Value(float value) { return new Value(value); }

		public static explicit operator string(Value value)
		{
			return value.ToString();
		}

		/// <summary>
		/// The value's text, e.g. "12" or "True"; for an object, "name = text" for each property.
		/// </summary>
		public override string ToString()
		{
			if(value != null)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			return string.Join(" | ", properties.Select(property => property.Key + " = " + property.Value));
		}
	}

	public class TrackedEvent
	{
		public string eventName;
		public string token;
		public Value properties;
	}

	/// <summary>
	/// The player's profile.
	/// </summary>
	public class People
	{
		public readonly Dictionary<string, Value> properties = new Dictionary<string, Value>();

		public void Set(string property, Value value)
		{
			properties[property] = value;
		}

		/// <summary>
		/// Leaves a value that is already there.
		/// </summary>
		public void SetOnce(string property, Value value)
		{
			properties.TryAdd(property, value);
		}
	}

	public class Mixpanel : MonoBehaviour
	{
		public string token;

		public static readonly List<TrackedEvent> events = new List<TrackedEvent>();
		public static readonly People people = new People();
		private static Mixpanel awakeInstance;

		void Awake()
		{
			awakeInstance = this;
		}

		/// <summary>
		/// Records the event with the token that the awake component has now; nothing while it is
		/// disabled or none is awake.
		/// </summary>
		public static void Track(string eventName, Value properties)
		{
			if(awakeInstance == null || !awakeInstance.enabled)
				return;
			events.Add(new TrackedEvent { eventName = eventName, token = awakeInstance.token, properties = properties });
		}
	}
}
