/*
 * Registers named options whose values are stored per pair, and resolves each value from the pair
 * itself, then from its ancestor pairs through Owner.ParentPair, then from a default. Each
 * Option<T> keeps a dictionary from pair to value and shares an immutable OptionMetadata<T>
 * holding the name, the defaults and the string converters. The storage copies values between
 * pairs and between storages, groups them by pair, and deletes a pair's values when that pair is
 * unmapped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Devart.Compare
{
	internal abstract class OptionsStorage
	{
		/// <summary>
		/// Option names are unique; registering the same name twice throws.
		/// </summary>
		private Dictionary<string, IOption> options;

		protected OptionsStorage()
			: base()
		{
			this.options = new Dictionary<string, IOption>();
		}

		protected Option<T> RegisterOption<T>(string optionName, T defaultValue)
		{
			return RegisterOption(optionName, defaultValue, null);
		}

		protected Option<T> RegisterOption<T>(string optionName, Func<IPair, T> getDefaultCallback)
		{
			return RegisterOption<T>(optionName, default(T), getDefaultCallback);
		}

		/// <summary>
		/// With custom functions, both serialize and deserialize must be supplied, or the Option
		/// constructor throws InvalidOperationException.
		/// </summary>
		protected Option<T> RegisterOption<T>(string optionName, T defaultValue, Func<IPair, T> getDefaultCallback,
			Func<T, string> serializeFunc, Func<string, T> deserializeFunc, Func<T, T> cloneFunc)
		{
			if (optionName == null)
				throw new ArgumentNullException("optionName");
			if (options.ContainsKey(optionName))
				throw new ArgumentException(string.Format("An option '{0}' already registered.", optionName));

			OptionMetadata<T> metadata = new OptionMetadata<T>(optionName, defaultValue, getDefaultCallback,
				serializeFunc, deserializeFunc, cloneFunc);

			Option<T> option = new Option<T>(metadata);
			options.Add(optionName, option);

			return option;
		}


		protected Option<T> RegisterOption<T>(string optionName, T defaultValue, Func<IPair, T> getDefaultCallback)
		{
			if (optionName == null)
				throw new ArgumentNullException("optionName");
			if (options.ContainsKey(optionName))
				throw new ArgumentException(string.Format("An option '{0}' already registered.", optionName));

			OptionMetadata<T> metadata = new OptionMetadata<T>(optionName, defaultValue, getDefaultCallback);

			Option<T> option = new Option<T>(metadata);
			options.Add(optionName, option);

			return option;
		}

		/// <summary>
		/// Copies only values stored on the source pair itself; values the source inherits from
		/// ancestors or defaults are not copied to the target.
		/// </summary>
		internal void DuplicateOptions(IPair source, IPair target)
		{
			foreach (IOption option in options.Values)
			{
				if (option.IsDefined(source))
					option.SetValue(target, option.GetValue(source));
			}
		}

		/// <summary>
		/// Every option name in the other storage must also be registered here, or the indexer
		/// throws. Values are copied only for pairs found in pairsMap, under the mapped pair.
		/// </summary>
		internal void CopyFrom(OptionsStorage other, Dictionary<IPair, IPair> pairsMap)
		{
			foreach (KeyValuePair<string, IOption> kvp in other.options)
			{
				IOption thisOption = options[kvp.Key];
				thisOption.CopyFrom(kvp.Value, pairsMap);
			}
		}

		internal IOption GetOption(string optionName)
		{
			if (optionName == null)
				throw new ArgumentNullException("optionName");

			IOption option;
			if (!options.TryGetValue(optionName, out option))
				throw new ArgumentException(string.Format("Unknown option '{0}'.", optionName));

			return option;
		}

		/// <summary>
		/// The type must match exactly; a base type or an interface of the option's type is
		/// rejected.
		/// </summary>
		internal Option<T> GetOption<T>(string optionName)
		{
			IOption option = GetOption(optionName);
			Type type = typeof(T);
			if (option.OptionType != type)
				throw new ArgumentException(string.Format("The option type is incompatible with type '{0}'.", type));

			return (Option<T>)option;
		}

		internal void Clear(IPair pair)
		{
			foreach (var option in options.Values)
				option.Clear(pair);
		}

		/// <summary>
		/// Returns a new dictionary, so adding to it does not register options; the option objects
		/// inside are the same ones.
		/// </summary>
		internal Dictionary<string, IOption> GetAllOptions()
		{
			return new Dictionary<string, IOption>(options);
		}

		/// <summary>
		/// Returns null rather than an empty dictionary when no option holds a value for any pair.
		/// </summary>
		internal Dictionary<IPair, List<IOption>> GroupByPairs()
		{
			Dictionary<IPair, List<IOption>> pairOptions = null;

			foreach (var option in options.Values)
			{
				foreach (var pair in option.Pairs)
				{
					if (pairOptions == null)
						pairOptions = new Dictionary<IPair, List<IOption>>();

					List<IOption> list;
					if (!pairOptions.TryGetValue(pair, out list))
						pairOptions[pair] = list = new List<IOption>();
					list.Add(option);
				}
			}

			return pairOptions;
		}
	}

	internal interface IOption
	{
		string Name { get; }
		Type OptionType { get; }

		ICollection<IPair> Pairs { get; }

		bool IsDefined(IPair pair);
		void Clear(IPair pair);

		object GetValue(IPair pair);
		void SetValue(IPair pair, object value);
		string GetStringValue(IPair pair);
		void SetStringValue(IPair pair, string value);

		void CopyFrom(IOption other, Dictionary<IPair, IPair> pairsMap);
	}

	internal sealed class OptionMetadata<T>
	{
		internal readonly string Name;
		internal readonly T DefaultValue;
		internal readonly Type Type;
		internal readonly Func<IPair, T> GetDefaultCallback;
		internal readonly Func<T, string> SerializeFunc;
		internal readonly Func<string, T> DeserializeFunc;
		internal readonly Func<T, T> CloneFunc;

		private readonly TypeConverter converter;
		private readonly bool isBoolean;

		/// <summary>
		/// Uses the type's TypeConverter and replaces the null serializers passed to the chained
		/// constructor with the defaults below.
		/// </summary>
		internal OptionMetadata(string name, T defaultValue, Func<IPair, T> getDefaultCallback)
			: this(name, defaultValue, getDefaultCallback, null, null, null)
		{
			this.converter = TypeDescriptor.GetConverter(typeof(T));
			if (converter == null)
				throw new InvalidOperationException(string.Format("Type '{0}' has no converter.", typeof(T)));

			this.SerializeFunc = DefaultSerializeFunc;
			this.DeserializeFunc = DefaultDeserializeFunc;
		}

		internal OptionMetadata(string name, T defaultValue, Func<IPair, T> getDefaultCallback, Func<T, string> serializeFunc, Func<string, T> deserializeFunc, Func<T, T> cloneFunc)
		{
			this.Name = name;
			this.Type = typeof(T);
			this.DefaultValue = defaultValue;
			this.GetDefaultCallback = getDefaultCallback;
			this.SerializeFunc = serializeFunc;
			this.DeserializeFunc = deserializeFunc;
			this.CloneFunc = cloneFunc;
			this.isBoolean = Type == typeof(bool);
		}

		/// <summary>
		/// Booleans are written as "yes" or "no"; other types go through the TypeConverter.
		/// </summary>
		private string DefaultSerializeFunc(T value)
		{
			if (isBoolean)
				return ((bool)(object)value) ? "yes" : "no";
			else
				return converter.ConvertToString(value);
		}

		/// <summary>
		/// For booleans, "yes", "true" and "1" read as true and "no", "false" and "0" as false,
		/// ignoring case for the words; any other text throws.
		/// </summary>
		private T DefaultDeserializeFunc(string value)
		{
			if (isBoolean)
			{
				if (value == null)
					throw new ArgumentNullException("value");
				else if (string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase)
					|| string.Equals(value, "true", StringComparison.OrdinalIgnoreCase)
					|| value.Length == 1 && value[0] == '1')
					return (T)(object)true;
				else if (string.Equals(value, "no", StringComparison.OrdinalIgnoreCase)
					|| string.Equals(value, "false", StringComparison.OrdinalIgnoreCase)
					|| value.Length == 1 && value[0] == '0')
					return (T)(object)false;
				else
					throw new ArgumentException(string.Format("Value of '{0}' could not be converted to boolean.", value), "value");
			}
			else
				return (T)converter.ConvertFromString(value);
		}
	}

	internal sealed class Option<T> : IOption
	{
		/// <summary>
		/// Holds only values set explicitly for a pair; inherited and default values are never
		/// stored.
		/// </summary>
		private Dictionary<IPair, T> values;
		private OptionMetadata<T> metadata;

		internal Option(OptionMetadata<T> metadata)
			: base()
		{
			if (metadata == null)
				throw new ArgumentNullException("metadata");
			if (metadata.DeserializeFunc == null || metadata.SerializeFunc == null)
				throw new InvalidOperationException(string.Format("Type '{0}' has no converter.", typeof(T)));

			this.metadata = metadata;
			this.values = new Dictionary<IPair, T>();
		}

		#region IOption Members

		string IOption.Name
		{
			get { return metadata.Name; }
		}

		Type IOption.OptionType
		{
			get { return typeof(T); }
		}

		ICollection<IPair> IOption.Pairs
		{
			get { return values.Keys; }
		}

		object IOption.GetValue(IPair pair)
		{
			return Get(pair);
		}

		void IOption.SetValue(IPair pair, object value)
		{
			Set(pair, (T)value);
		}

		string IOption.GetStringValue(IPair pair)
		{
			return metadata.SerializeFunc(Get(pair));
		}

		void IOption.SetStringValue(IPair pair, string value)
		{
			values[pair] = metadata.DeserializeFunc(value);
		}

		/// <summary>
		/// Throws InvalidCastException if the other option has a different T; CloneFunc, when
		/// present, gives each target pair its own copy.
		/// </summary>
		void IOption.CopyFrom(IOption other, Dictionary<IPair, IPair> pairsMap)
		{
			Option<T> typedOther = (Option<T>)other;
			foreach (var kvp in typedOther.values)
			{
				IPair pair;
				if (pairsMap.TryGetValue(kvp.Key, out pair))
				{
					if (metadata.CloneFunc == null)
						values[pair] = kvp.Value;
					else
						values[pair] = metadata.CloneFunc(kvp.Value);
				}
			}
		}
		#endregion

		internal bool GetLocal(IPair pair, out T value)
		{
			if (pair == null)
				throw new ArgumentNullException("pair");

			return values.TryGetValue(pair, out value);
		}

		/// <summary>
		/// The nearest pair up the parent chain that has a stored value wins; otherwise the default
		/// callback is called with the original pair, not an ancestor.
		/// </summary>
		public T Get(IPair pair)
		{
			if (pair == null)
				throw new ArgumentNullException("pair");

			// The walk stops at a pair with no owner, before its ParentPair is read.
			for (IPair current = pair; current != null; current = current.Owner.ParentPair)
			{
				T value;
				if (values.TryGetValue(current, out value))
					return value;

				if (current.Owner == null)
					break;
			}

			if (metadata.GetDefaultCallback != null)
				return metadata.GetDefaultCallback(pair);

			return metadata.DefaultValue;
		}

		/// <summary>
		/// Unlike Get, this skips ancestor pairs and falls straight back to the default.
		/// </summary>
		public T GetLocalOrDefault(IPair pair)
		{
			if (pair == null)
				throw new ArgumentNullException("pair");

			T value;
			if (values.TryGetValue(pair, out value))
				return value;

			if (metadata.GetDefaultCallback != null)
				return metadata.GetDefaultCallback(pair);

			return metadata.DefaultValue;
		}

		/// <summary>
		/// Ignores any stored value; pair is passed to the callback unchecked and may be null.
		/// </summary>
		public T GetDefault(IPair pair)
		{
			if (metadata.GetDefaultCallback != null)
				return metadata.GetDefaultCallback(pair);

			return metadata.DefaultValue;
		}

		public void Set(IPair pair, T value)
		{
			if (pair == null)
				throw new ArgumentNullException("pair");

			values[pair] = value;
		}

		public void Clear(IPair pair)
		{
			if (pair == null)
				throw new ArgumentNullException("pair");

			values.Remove(pair);
		}

		public bool IsDefined(IPair pair)
		{
			if (pair == null)
				throw new ArgumentNullException("pair");

			return values.ContainsKey(pair);
		}
	}
}
