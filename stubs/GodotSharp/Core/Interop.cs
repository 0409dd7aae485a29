// Stand-in for Godot's C# API (GodotSharp): the interop and bridge types the source generators' output uses. Own code, written from the game's callers.
using System;
using System.Collections.Generic;

namespace Godot.NativeInterop
{
	// Plain structs here: a name and a boxed value.
	public struct godot_string_name
	{
		internal readonly string Name;
		internal godot_string_name(string name) { Name = name ?? ""; }
		public override string ToString() => Name;
	}

	public struct godot_variant
	{
		internal readonly object Obj;
		internal godot_variant(object obj) { Obj = obj is Variant v ? v.Obj : obj; }
	}

	public ref struct NativeVariantPtrArgs
	{
		private readonly godot_variant[] _args;
		internal NativeVariantPtrArgs(godot_variant[] args) { _args = args; }
		public int Count => _args?.Length ?? 0;
		public ref godot_variant this[int index] => ref _args[index];
	}

	public static class VariantUtils
	{
		public static T ConvertTo<T>(in godot_variant variant) => (T)VariantConv.To(variant.Obj, typeof(T));
		public static godot_variant CreateFrom<T>(scoped in T from) => new godot_variant(from);
		public static Godot.Collections.Array<T> ConvertToArray<T>(in godot_variant p_var) => ConvertTo<Godot.Collections.Array<T>>(p_var);
		public static Godot.Collections.Dictionary<TKey, TValue> ConvertToDictionary<TKey, TValue>(in godot_variant p_var) => ConvertTo<Godot.Collections.Dictionary<TKey, TValue>>(p_var);
		public static T[] ConvertToSystemArrayOfGodotObject<T>(in godot_variant p_var) where T : GodotObject => ConvertTo<T[]>(p_var);
		public static godot_variant CreateFromArray<T>(Godot.Collections.Array<T> from) => new godot_variant(from);
		public static godot_variant CreateFromDictionary<TKey, TValue>(Godot.Collections.Dictionary<TKey, TValue> from) => new godot_variant(from);
		public static godot_variant CreateFromSystemArrayOfGodotObject(GodotObject[] from) => new godot_variant(from);
	}
}

namespace Godot.Bridge
{
	public sealed class GodotSerializationInfo : IDisposable
	{
		private readonly Dictionary<string, Variant> _props = new();
		private readonly Dictionary<string, Delegate> _signals = new();
		public void AddProperty(StringName name, Variant value) => _props[name] = value;
		public bool TryGetProperty(StringName name, out Variant value) => _props.TryGetValue(name, out value);
		public void AddSignalEventDelegate(StringName name, Delegate eventDelegate) => _signals[name] = eventDelegate;
		public bool TryGetSignalEventDelegate<T>(StringName name, out T value) where T : Delegate
		{
			value = _signals.TryGetValue(name, out var d) ? d as T : null;
			return value != null;
		}
		/// <summary>
		/// Dispose does nothing in this stub, whereas GodotSharp's frees the native storage behind
		/// the saved properties and signals.
		/// </summary>
		public void Dispose() { }
	}

	// The generated code describes its members with these; nothing reads them here.
	public readonly struct PropertyInfo
	{
		public PropertyInfo(Variant.Type type, StringName name, PropertyHint hint, string hintString, PropertyUsageFlags usage, bool exported) { }
		public PropertyInfo(Variant.Type type, StringName name, PropertyHint hint, string hintString, PropertyUsageFlags usage, StringName className, bool exported) { }
	}

	public readonly struct MethodInfo
	{
		public MethodInfo(StringName name, PropertyInfo returnVal, MethodFlags flags, List<PropertyInfo> arguments, List<Variant> defaultArguments) { }
	}
}
