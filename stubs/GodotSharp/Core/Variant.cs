// Stand-in for Godot's C# API (GodotSharp): Variant, StringName, NodePath, Callable and the value conversions. Own code, written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Godot.NativeInterop;

namespace Godot
{
	public struct Variant : IDisposable
	{
		public enum Type : long
		{
			Nil, Bool, Int, Float, String, Vector2, Vector2I, Rect2, Rect2I, Vector3, Vector3I, Transform2D, Vector4, Vector4I,
			Plane, Quaternion, Aabb, Basis, Transform3D, Projection, Color, StringName, NodePath, Rid, Object, Callable, Signal,
			Dictionary, Array, PackedByteArray, PackedInt32Array, PackedInt64Array, PackedFloat32Array, PackedFloat64Array,
			PackedStringArray, PackedVector2Array, PackedVector3Array, PackedColorArray, PackedVector4Array, Max
		}

		private readonly object _obj;
		internal Variant(object obj) { _obj = obj is Variant v ? v._obj : obj is godot_variant g ? g.Obj : obj; }

		public object Obj => _obj;
		public void Dispose() { }

		public static Variant From<T>(in T from) => new Variant(from);
		public static Variant CreateFrom(GodotObject[] from) => new Variant(from);
		public static Variant CreateFrom<T>(Collections.Array<T> from) => new Variant(from);
		public static Variant CreateFrom<TKey, TValue>(Collections.Dictionary<TKey, TValue> from) => new Variant(from);

		public T As<T>() => (T)VariantConv.To(_obj, typeof(T));
		public double AsDouble() => As<double>();
		public Collections.Array<T> AsGodotArray<T>() => As<Collections.Array<T>>();
		public Collections.Dictionary<TKey, TValue> AsGodotDictionary<TKey, TValue>() => As<Collections.Dictionary<TKey, TValue>>();
		public T[] AsGodotObjectArray<T>() where T : GodotObject => As<T[]>();

		public static implicit operator Variant(bool from) => new Variant(from);
		public static implicit operator Variant(sbyte from) => new Variant((long)from);
		public static implicit operator Variant(int from) => new Variant((long)from);
		public static implicit operator Variant(long from) => new Variant(from);
		public static implicit operator Variant(float from) => new Variant((double)from);
		public static implicit operator Variant(double from) => new Variant(from);
		public static implicit operator Variant(string from) => new Variant(from);
		public static implicit operator Variant(StringName from) => new Variant(from);
		public static implicit operator Variant(NodePath from) => new Variant(from);
		public static implicit operator Variant(GodotObject from) => new Variant(from);
		public static implicit operator Variant(Vector2 from) => new Variant(from);
		public static implicit operator Variant(Vector3 from) => new Variant(from);
		public static implicit operator Variant(Quaternion from) => new Variant(from);
		public static implicit operator Variant(Color from) => new Variant(from);
		public static explicit operator bool(Variant from) => from.As<bool>();
		public static explicit operator int(Variant from) => from.As<int>();
		public static explicit operator float(Variant from) => from.As<float>();
		public static explicit operator double(Variant from) => from.As<double>();
		public static explicit operator string(Variant from) => from.As<string>();
		public static explicit operator Vector3(Variant from) => from.As<Vector3>();

		public override bool Equals(object obj) => obj is Variant v ? Equals(_obj, v._obj) : Equals(_obj, obj);
		public override int GetHashCode() => _obj?.GetHashCode() ?? 0;
		public override string ToString() => VariantConv.Str(_obj);
	}

	// Converts boxed values the way a Variant does: numbers between each other, enums, names, arrays.
	internal static class VariantConv
	{
		internal static string Str(object o) => o switch
		{
			null => "<null>", bool b => b ? "true" : "false", IFormattable f => f.ToString(null, CultureInfo.InvariantCulture), _ => o.ToString()
		};

		internal static object To(object o, System.Type t)
		{
			if (o is Variant v) o = v.Obj;
			if (t == typeof(Variant)) return new Variant(o);
			if (o == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsInstanceOfType(o)) return o;
			var u = Nullable.GetUnderlyingType(t);
			if (u != null) return To(o, u);
			try
			{
				if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(o is IConvertible ? o : 0, CultureInfo.InvariantCulture));
				if (t == typeof(string)) return Str(o);
				if (t == typeof(StringName)) return new StringName(o.ToString());
				if (t == typeof(NodePath)) return new NodePath(o.ToString());
				if (t.IsPrimitive && o is IConvertible)
				{
					if (t != typeof(float) && t != typeof(double) && t != typeof(bool) && (o is float || o is double))
						o = Math.Truncate(Convert.ToDouble(o, CultureInfo.InvariantCulture));
					if (o is Enum) o = Convert.ToInt64(o, CultureInfo.InvariantCulture);
					return Convert.ChangeType(o, t, CultureInfo.InvariantCulture);
				}
				if (o is IEnumerable e && !(o is string))
				{
					if (t.IsArray)
					{
						var el = t.GetElementType();
						var list = new List<object>();
						foreach (var x in e) list.Add(To(x, el));
						var arr = System.Array.CreateInstance(el, list.Count);
						for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
						return arr;
					}
					if (t == typeof(Collections.Array) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Collections.Array<>)))
					{
						var res = (IList)Activator.CreateInstance(t);
						var el = t.IsGenericType ? t.GetGenericArguments()[0] : typeof(Variant);
						foreach (var x in e) res.Add(To(x, el));
						return res;
					}
					if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Collections.Dictionary<,>) && o is IDictionary d)
					{
						var res = (IDictionary)Activator.CreateInstance(t);
						var ga = t.GetGenericArguments();
						foreach (DictionaryEntry kv in d) res[To(kv.Key, ga[0])] = To(kv.Value, ga[1]);
						return res;
					}
				}
			}
			catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException) { }
			return t.IsValueType ? Activator.CreateInstance(t) : null;
		}

		// snake_case engine name -> PascalCase C# member name ("change_scene_to_file" -> "ChangeSceneToFile").
		internal static string Pascal(string name)
		{
			if (string.IsNullOrEmpty(name) || name.IndexOf('_') < 0 && char.IsUpper(name[0])) return name;
			var sb = new System.Text.StringBuilder();
			foreach (var part in name.Split('_'))
				if (part.Length > 0) sb.Append(char.ToUpperInvariant(part[0])).Append(part, 1, part.Length - 1);
			return sb.ToString();
		}
	}

	public sealed class StringName : IDisposable, IEquatable<StringName>
	{
		private readonly string _s;
		public StringName() { _s = ""; }
		public StringName(string name) { _s = name ?? ""; }
		public bool IsEmpty => _s.Length == 0;
		public static implicit operator StringName(string from) => from == null ? null : new StringName(from);
		public static implicit operator string(StringName from) => from?._s;
		public static bool operator ==(StringName left, StringName right) => left?._s == right?._s;
		public static bool operator !=(StringName left, StringName right) => left?._s != right?._s;
		public static bool operator ==(in godot_string_name left, StringName right) => left.Name == right?._s;
		public static bool operator !=(in godot_string_name left, StringName right) => left.Name != right?._s;
		public bool Equals(StringName other) => other is not null && other._s == _s;
		public override bool Equals(object obj) => obj is StringName s ? Equals(s) : obj is string str && str == _s;
		public override int GetHashCode() => _s.GetHashCode();
		public override string ToString() => _s;
		public void Dispose() { }
	}

	public sealed class NodePath : IDisposable, IEquatable<NodePath>
	{
		private readonly string _s;
		public NodePath() { _s = ""; }
		public NodePath(string path) { _s = path ?? ""; }
		public bool IsEmpty => _s.Length == 0;
		public static implicit operator NodePath(string from) => from == null ? null : new NodePath(from);
		public static implicit operator string(NodePath from) => from?._s;
		public bool Equals(NodePath other) => other is not null && other._s == _s;
		public override bool Equals(object obj) => obj is NodePath p && Equals(p);
		public override int GetHashCode() => _s.GetHashCode();
		public override string ToString() => _s;
		public void Dispose() { }
	}

	public readonly struct Callable
	{
		private readonly Delegate _delegate;
		private readonly GodotObject _target;
		private readonly StringName _method;

		public Callable(GodotObject target, StringName method) { _delegate = null; _target = target; _method = method; }
		internal Callable(Delegate d) { _delegate = d; _target = d?.Target as GodotObject; _method = null; }

		/// <summary>
		/// Only a parameterless Action can be wrapped here; Godot's Callable.From also takes
		/// delegates with arguments and return values.
		/// </summary>
		public static Callable From(Action action) => new Callable(action);

		public void CallDeferred(params Variant[] args)
		{
			var self = this;
			// The call runs only when SceneTree.Step flushes deferred work, so without a stepped
			// frame it never runs.
			SceneTree.Defer(() => self.Invoke(args ?? System.Array.Empty<Variant>()));
		}

		// A bound target that was freed makes the call a no-op, as the engine drops such connections.
		internal bool IsValid => _delegate != null ? !(_target != null && !GodotObject.IsInstanceValid(_target)) : GodotObject.IsInstanceValid(_target);

		internal object Invoke(Variant[] args)
		{
			if (_delegate == null) return _target?.Call(_method, args).Obj;
			if (_delegate is Action<Variant[]> raw) { raw(args); return null; }
			var ps = _delegate.GetType().GetMethod("Invoke").GetParameters();
			var conv = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				conv[i] = i < args.Length ? VariantConv.To(args[i].Obj, ps[i].ParameterType) : VariantConv.To(null, ps[i].ParameterType);
			try { return _delegate.DynamicInvoke(conv); }
			catch (TargetInvocationException e) when (e.InnerException != null) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		}

		public override bool Equals(object obj) => obj is Callable c &&
			(_delegate != null ? Equals(_delegate, c._delegate) : c._delegate == null && ReferenceEquals(_target, c._target) && _method == c._method);
		public override int GetHashCode() => _delegate?.GetHashCode() ?? HashCode.Combine(_target, _method?.ToString());
	}
}

namespace Godot.Collections
{
	public interface IGenericGodotArray { }
	public interface IGenericGodotDictionary { }

	public sealed class Array : IList<Variant>, IReadOnlyList<Variant>, IList, IDisposable
	{
		private readonly List<Variant> _l = new();
		public Array() { }
		public Array(IEnumerable<Variant> items) { _l.AddRange(items); }
		public Variant this[int index] { get => _l[index]; set => _l[index] = value; }
		public int Count => _l.Count;
		public bool IsReadOnly => false;
		public void Add(Variant item) => _l.Add(item);
		public void Clear() => _l.Clear();
		public bool Contains(Variant item) => _l.Contains(item);
		public void CopyTo(Variant[] array, int arrayIndex) => _l.CopyTo(array, arrayIndex);
		public IEnumerator<Variant> GetEnumerator() => _l.GetEnumerator();
		public int IndexOf(Variant item) => _l.IndexOf(item);
		public void Insert(int index, Variant item) => _l.Insert(index, item);
		public bool Remove(Variant item) => _l.Remove(item);
		public void RemoveAt(int index) => _l.RemoveAt(index);
		public void Dispose() { }
		IEnumerator IEnumerable.GetEnumerator() => _l.GetEnumerator();
		object IList.this[int index] { get => _l[index]; set => _l[index] = new Variant(value); }
		bool IList.IsFixedSize => false;
		int IList.Add(object value) { _l.Add(new Variant(value)); return _l.Count - 1; }
		bool IList.Contains(object value) => _l.Contains(new Variant(value));
		int IList.IndexOf(object value) => _l.IndexOf(new Variant(value));
		void IList.Insert(int index, object value) => _l.Insert(index, new Variant(value));
		void IList.Remove(object value) => _l.Remove(new Variant(value));
		bool ICollection.IsSynchronized => false;
		object ICollection.SyncRoot => this;
		void ICollection.CopyTo(System.Array array, int index) => ((ICollection)_l).CopyTo(array, index);
	}

	public sealed class Array<T> : IList<T>, IReadOnlyList<T>, IList, IGenericGodotArray
	{
		private readonly List<T> _l = new();
		public Array() { }
		public Array(IEnumerable<T> items) { _l.AddRange(items); }
		public T this[int index] { get => _l[index]; set => _l[index] = value; }
		public int Count => _l.Count;
		public bool IsReadOnly => false;
		public void Add(T item) => _l.Add(item);
		public void Clear() => _l.Clear();
		public bool Contains(T item) => _l.Contains(item);
		public void CopyTo(T[] array, int arrayIndex) => _l.CopyTo(array, arrayIndex);
		public IEnumerator<T> GetEnumerator() => _l.GetEnumerator();
		public int IndexOf(T item) => _l.IndexOf(item);
		public void Insert(int index, T item) => _l.Insert(index, item);
		public bool Remove(T item) => _l.Remove(item);
		public void RemoveAt(int index) => _l.RemoveAt(index);
		IEnumerator IEnumerable.GetEnumerator() => _l.GetEnumerator();
		object IList.this[int index] { get => _l[index]; set => _l[index] = (T)VariantConv.To(value, typeof(T)); }
		bool IList.IsFixedSize => false;
		int IList.Add(object value) { _l.Add((T)VariantConv.To(value, typeof(T))); return _l.Count - 1; }
		bool IList.Contains(object value) => value is T t && _l.Contains(t);
		int IList.IndexOf(object value) => value is T t ? _l.IndexOf(t) : -1;
		void IList.Insert(int index, object value) => _l.Insert(index, (T)VariantConv.To(value, typeof(T)));
		void IList.Remove(object value) { if (value is T t) _l.Remove(t); }
		bool ICollection.IsSynchronized => false;
		object ICollection.SyncRoot => this;
		void ICollection.CopyTo(System.Array array, int index) => ((ICollection)_l).CopyTo(array, index);
	}

	/// <summary>
	/// This untyped Dictionary derives from Dictionary&lt;Variant, Variant&gt;, so a test for the
	/// generic type matches it; in Godot the two are separate classes.
	/// </summary>
	public sealed class Dictionary : Dictionary<Variant, Variant>, IDisposable
	{
		public void Dispose() { }
	}

	public class Dictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, IDictionary, IGenericGodotDictionary
	{
		/// <summary>
		/// Enumeration follows the .NET dictionary, whose order is not guaranteed once entries are
		/// removed; Godot dictionaries keep insertion order.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<TKey, TValue> _d = new();
		public TValue this[TKey key] { get => _d[key]; set => _d[key] = value; }
		public ICollection<TKey> Keys => _d.Keys;
		public ICollection<TValue> Values => _d.Values;
		IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => _d.Keys;
		IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => _d.Values;
		public int Count => _d.Count;
		public bool IsReadOnly => false;
		public void Add(TKey key, TValue value) => _d.Add(key, value);
		public void Add(KeyValuePair<TKey, TValue> item) => _d.Add(item.Key, item.Value);
		public void Clear() => _d.Clear();
		public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_d).Contains(item);
		public bool ContainsKey(TKey key) => _d.ContainsKey(key);
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_d).CopyTo(array, arrayIndex);
		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _d.GetEnumerator();
		public bool Remove(TKey key) => _d.Remove(key);
		public bool Remove(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_d).Remove(item);
		public bool TryGetValue(TKey key, out TValue value) => _d.TryGetValue(key, out value);
		IEnumerator IEnumerable.GetEnumerator() => _d.GetEnumerator();
		object IDictionary.this[object key] { get => _d[(TKey)VariantConv.To(key, typeof(TKey))]; set => _d[(TKey)VariantConv.To(key, typeof(TKey))] = (TValue)VariantConv.To(value, typeof(TValue)); }
		ICollection IDictionary.Keys => _d.Keys;
		ICollection IDictionary.Values => _d.Values;
		bool IDictionary.IsFixedSize => false;
		void IDictionary.Add(object key, object value) => ((IDictionary)this)[key] = value;
		bool IDictionary.Contains(object key) => key is TKey k && _d.ContainsKey(k);
		IDictionaryEnumerator IDictionary.GetEnumerator() => ((IDictionary)_d).GetEnumerator();
		void IDictionary.Remove(object key) { if (key is TKey k) _d.Remove(k); }
		bool ICollection.IsSynchronized => false;
		object ICollection.SyncRoot => this;
		void ICollection.CopyTo(System.Array array, int index) => ((ICollection)_d).CopyTo(array, index);
	}
}
