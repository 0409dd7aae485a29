// Stand-in for Godot's C# API (GodotSharp): the interop and bridge types the source generators' output uses. Own code, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Godot.NativeInterop
{
	public enum godot_bool : byte { False = 0, True = 1 }

	public static class GodotBoolExtensions
	{
		public static godot_bool ToGodotBool(this bool @bool) => @bool ? godot_bool.True : godot_bool.False;
		public static bool ToBool(this godot_bool @bool) => @bool != godot_bool.False;
	}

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

	public class GodotDllImportResolver
	{
		public GodotDllImportResolver(nint internalHandle) { }
		public nint OnResolveDllImport(string libraryName, Assembly assembly, DllImportSearchPath? searchPath) => 0;
	}

	public static class NativeFuncs
	{
		public static void Initialize(nint unmanagedCallbacks, int unmanagedCallbacksSize) { }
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
		public void Dispose() { }
	}

	public readonly struct PropertyInfo
	{
		public Variant.Type Type { get; }
		public StringName Name { get; }
		public PropertyHint Hint { get; }
		public string HintString { get; }
		public PropertyUsageFlags Usage { get; }
		public StringName ClassName { get; }
		public bool Exported { get; }
		public PropertyInfo(Variant.Type type, StringName name, PropertyHint hint, string hintString, PropertyUsageFlags usage, bool exported)
			: this(type, name, hint, hintString, usage, null, exported) { }
		public PropertyInfo(Variant.Type type, StringName name, PropertyHint hint, string hintString, PropertyUsageFlags usage, StringName className, bool exported)
		{
			Type = type; Name = name; Hint = hint; HintString = hintString; Usage = usage; ClassName = className; Exported = exported;
		}
	}

	public readonly struct MethodInfo
	{
		public StringName Name { get; }
		public PropertyInfo ReturnVal { get; }
		public MethodFlags Flags { get; }
		public List<PropertyInfo> Arguments { get; }
		public List<Variant> DefaultArguments { get; }
		public MethodInfo(StringName name, PropertyInfo returnVal, MethodFlags flags, List<PropertyInfo> arguments, List<Variant> defaultArguments)
		{
			Name = name; ReturnVal = returnVal; Flags = flags; Arguments = arguments; DefaultArguments = defaultArguments;
		}
	}

	public static class ScriptManagerBridge
	{
		public static void LookupScriptsInAssembly(Assembly assembly) { }
	}

	public struct ManagedCallbacks
	{
		public static void Create(nint outManagedCallbacks) { }
	}
}
