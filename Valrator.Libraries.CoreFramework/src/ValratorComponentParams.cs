/*
 * Holds a component's settings as named values in a NameObjectCollection and reads them back
 * typed, returning a caller default when the collection is null or empty, the key is absent, or
 * the stored value can't be read as the requested type. Integers and booleans are read either from
 * a stored value of that type or by parsing its ValueOrEmpty text. Copies, merges and Clone all
 * move entries with the collection's Add. The extension method sets or removes one key and returns
 * the same instance, so calls can be chained.
 */
namespace Valrator.Libraries.CoreFramework
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	using Helpers;

	[DataContract]
	public class ValratorComponentParams : ICloneable
	{
		private NameObjectCollection parameters;

		[DataMember]
		public NameObjectCollection Parameters
		{
			get { return this.parameters; }
			set { this.parameters = value; }
		}

		public object this[string key]
		{
			get { return this.Get(key); }
			set { this.parameters[key] = value; }
		}

		public ValratorComponentParams()
		{
			this.parameters						= new NameObjectCollection();
		}

		/// <summary>
		/// The value goes in under the key "Name" only when IsNullOrEmpty reports false for it.
		/// </summary>
		public ValratorComponentParams(string name)
			: this()
		{
			if(name.IsNullOrEmpty() == false)
				this.parameters["Name"]			= name;
		}

		public ValratorComponentParams(ValratorComponentParams other)
			: this()
		{
			if(other != null)
				this.parameters.Add(other.Parameters);
		}

		public void Add(ValratorComponentParams other)
		{
			if(other != null)
				this.parameters.Add(other.Parameters);
		}

		public bool Contains(string key)
		{
			return this.parameters.ContainsKey(key);
		}

		public bool Remove(string key)
		{
			return this.parameters.Remove(key);
		}

		public object Get(string key)
		{
			return Get(key, null);
		}

		public object Get(string key, object defaultIfNotExists)
		{
			if(this.parameters == null || this.parameters.Count == 0)
				return defaultIfNotExists;
			if(this.parameters.ContainsKey(key))
				return this.parameters[key];
			return defaultIfNotExists;
		}

		public T Get<T>(string key)
		{
			return Get(key, default(T));
		}

		/// <summary>
		/// Nullable targets are read as their underlying type, so int? and bool? take the same
		/// paths as int and bool. For a stored string "42", Get&lt;int?&gt; passes int.TryParse and
		/// then goes through GetInt32, which returns 42. Any other stored value is returned only
		/// when it is a T or a subclass of T; otherwise the default is returned instead of a failed
		/// cast.
		/// </summary>
		public T Get<T>(string key, T defaultIfNotExists)
		{
			if(this.parameters == null || this.parameters.Count == 0 || this.parameters.ContainsKey(key) == false)
				return defaultIfNotExists;

			Type type						= Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if(type == typeof(int))
				return this.parameters[key] is int || int.TryParse(this.parameters[key].ValueOrEmpty(), out _) ? (T) (object) GetInt32(key) : defaultIfNotExists;
			if(type == typeof(bool))
				return this.parameters[key] is bool || bool.TryParse(this.parameters[key].ValueOrEmpty(), out _) ? (T) (object) GetBool(key) : defaultIfNotExists;
			if(this.parameters.ContainsKey(key) && this.parameters[key] != null) {
				object t					= this.parameters[key];
				Type ot						= t.GetType();
				Type pt						= Nullable.GetUnderlyingType(ot);
				if(t is T || pt == type || ot.IsSubclassOf(typeof(T)))
					return (T) t;
			}
			return defaultIfNotExists;
		}

		public string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public string GetString(string key, string defaultIfNotExists)
		{
			if(this.parameters == null || this.parameters.Count == 0)
				return defaultIfNotExists;
			if(this.parameters.ContainsKey(key))
				return this.parameters[key].ValueOrEmpty();
			return defaultIfNotExists;
		}

		/// <summary>
		/// int.MinValue is the default, so a missing key and one whose text won't parse (such as
		/// "abc") both return int.MinValue.
		/// </summary>
		public int GetInt32(string key)
		{
			return GetInt32(key, int.MinValue);
		}

		public int GetInt32(string key, int defaultIfNotExists)
		{
			if(this.parameters == null || this.parameters.Count == 0)
				return defaultIfNotExists;
			if(this.parameters.ContainsKey(key)) {
				object p					= this.parameters[key];
				if(p is int)
					return (int) p;
				if(int.TryParse(p.ValueOrEmpty(), out int value))
					return value;

			}
			return defaultIfNotExists;
		}

		/// <summary>
		/// long.MinValue is the default, so a missing key and one whose text won't parse both
		/// return it.
		/// </summary>
		public long GetInt64(string key)
		{
			return GetInt64(key, long.MinValue);
		}

		public long GetInt64(string key, long defaultIfNotExists)
		{
			if(this.parameters == null || this.parameters.Count == 0)
				return defaultIfNotExists;
			if(this.parameters.ContainsKey(key)) {
				object p					= this.parameters[key];
				if(p is long)
					return (long) p;
				if(long.TryParse(p.ValueOrEmpty(), out long value))
					return value;

			}
			return defaultIfNotExists;
		}

		/// <summary>
		/// A missing key, or text that bool.TryParse rejects, returns false, the same as a stored
		/// false.
		/// </summary>
		public bool GetBool(string key)
		{
			return GetBool(key, false);
		}

		public bool GetBool(string key, bool defaultIfNotExists)
		{
			if(this.parameters == null || this.parameters.Count == 0)
				return defaultIfNotExists;
			if(this.parameters.ContainsKey(key)) {
				object p					= this.parameters[key];
				if(p is bool)
					return (bool) p;
				if(bool.TryParse(p.ValueOrEmpty(), out bool value))
					return value;

			}
			return defaultIfNotExists;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Activator.CreateInstance needs the runtime type to have a public parameterless
		/// constructor, or it throws. That constructor supplies the new collection, and this
		/// instance's entries are then added to it.
		/// </summary>
		public virtual ValratorComponentParams Clone()
		{
			ValratorComponentParams other	= (ValratorComponentParams) Activator.CreateInstance(GetType());
			other.Parameters.Add(this.parameters);
			return other;
		}

		/// <summary>
		/// When the collection is null, an empty enumerator is returned, so foreach runs zero
		/// times.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			if(this.parameters == null)
				return Enumerable.Empty<object>().GetEnumerator();
			return this.parameters.GetEnumerator();
		}
	}

	public static class VWComponentParamsExtensions
	{
		/// <summary>
		/// A null value removes the key instead of storing null. The generic type lets a derived
		/// params object come back as its own type for chaining.
		/// </summary>
		public static T WithParameter<T>(this T param, string key, object value)
			where T : ValratorComponentParams
		{
			if(ReferenceEquals(param, null) == true)
				throw new ArgumentNullException("param");
			if(key.IsNullOrEmpty() == true)
				throw new ArgumentNullException("key");
			if(value == null)
				param.Remove(key);
			else
				param[key]					= value;
			return param;
		}
	}
}
