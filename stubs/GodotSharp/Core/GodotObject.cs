// Stand-in for Godot's C# API (GodotSharp): GodotObject (signals, by-name calls and properties), RefCounted, Resource, awaiters, attributes and enums. Own code, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

using Godot.NativeInterop;

namespace Godot
{
	public partial class GodotObject : IDisposable
	{
		public class MethodName
		{
			public static readonly StringName Call = "call";
			public static readonly StringName EmitSignal = "emit_signal";
		}
		public class PropertyName { }
		public class SignalName { }

		[Flags]
		public enum ConnectFlags : long { Deferred = 1, OneShot = 4 }

		private static long _lastId;
		private ulong _id = (ulong)Interlocked.Increment(ref _lastId);
		private Dictionary<string, List<(Callable c, uint flags)>> _connections;
		private Dictionary<string, Variant> _meta;
		internal bool _freed;

		public GodotObject() { }

		public ulong GetInstanceId() => _id;
		public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance._freed;
		/// <summary>
		/// Free only sets the freed flag, so the object stays usable through any reference held to
		/// it, whereas Godot destroys the native object at once.
		/// </summary>
		public void Free() => OnFree();
		internal virtual void OnFree() { _freed = true; }
		/// <summary>
		/// Dispose does nothing in this stub, unlike GodotSharp, where it releases the managed
		/// wrapper's handle to the native object.
		/// </summary>
		public void Dispose() { }
		public virtual void _Notification(int what) { }
		public override string ToString() => $"<{GetType().Name}#{_id}>";

		// A copy with its own identity and connection list (Resource.Duplicate, Node.Duplicate).
		internal GodotObject CloneObject()
		{
			var c = (GodotObject)MemberwiseClone();
			c._id = (ulong)Interlocked.Increment(ref _lastId);
			c._connections = null;
			c._meta = _meta == null ? null : new Dictionary<string, Variant>(_meta);
			return c;
		}

		// ---- meta ----
		public void SetMeta(StringName name, Variant value) => (_meta ??= new())[name] = value;
		public Variant GetMeta(StringName name, Variant @default = default) => _meta != null && _meta.TryGetValue(name, out var v) ? v : @default;
		public bool HasMeta(StringName name) => _meta != null && _meta.ContainsKey(name);

		// ---- signals ----
		public Error Connect(StringName signal, Callable callable, uint flags = 0)
		{
			// Any signal name is accepted and gets its own list here, whereas Godot refuses to
			// connect to a signal the object does not have.
			_connections ??= new();
			if (!_connections.TryGetValue(signal, out var list)) _connections[signal] = list = new();
			if (list.Any(x => x.c.Equals(callable))) return Error.InvalidParameter;
			list.Add((callable, flags));
			return Error.Ok;
		}

		public void Disconnect(StringName signal, Callable callable)
		{
			// Removing a connection that does not exist is silent here, while Godot reports an
			// error for it.
			if (_connections != null && _connections.TryGetValue(signal, out var list))
				list.RemoveAll(x => x.c.Equals(callable));
		}

		public bool IsConnected(StringName signal, Callable callable) =>
			_connections != null && _connections.TryGetValue(signal, out var list) && list.Any(x => x.c.Equals(callable));

		public Error EmitSignal(StringName signal, params Variant[] args)
		{
			if (_freed) return Error.Failed;
			args ??= System.Array.Empty<Variant>();
			var gargs = args.Select(a => new godot_variant(a.Obj)).ToArray();
			var name = new godot_string_name(signal);
			SceneTree.Guard(() => RaiseGodotClassSignalCallbacks(name, new NativeVariantPtrArgs(gargs)));
			if (_connections == null || !_connections.TryGetValue(signal, out var list)) return Error.Ok;
			foreach (var (c, flags) in list.ToArray())
			{
				if ((flags & (uint)ConnectFlags.OneShot) != 0) list.RemoveAll(x => x.c.Equals(c));
				if (!c.IsValid) { list.RemoveAll(x => x.c.Equals(c)); continue; }
				if ((flags & (uint)ConnectFlags.Deferred) != 0) c.CallDeferred(args);
				else SceneTree.Guard(() => c.Invoke(args));
			}
			return Error.Ok;
		}

		public SignalAwaiter ToSignal(GodotObject source, StringName signal) => new SignalAwaiter(source, signal, this);

		// ---- by-name calls: script methods through the generated dispatcher, then the stand-in's own engine methods ----
		public Variant Call(StringName method, params Variant[] args)
		{
			args ??= System.Array.Empty<Variant>();
			var gargs = args.Select(a => new godot_variant(a.Obj)).ToArray();
			if (InvokeGodotClassMethod(new godot_string_name(method), new NativeVariantPtrArgs(gargs), out var ret))
				return new Variant(ret.Obj);
			var m = FindEngineMethod(method, args.Length);
			if (m == null)
			{
				GD.PrintErr($"Invalid call. Nonexistent function '{method}' in {GetType().Name}.");
				return default;
			}
			var ps = m.GetParameters();
			var conv = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
				conv[i] = i < args.Length ? VariantConv.To(args[i].Obj, ps[i].ParameterType) : ps[i].HasDefaultValue ? ps[i].DefaultValue : VariantConv.To(null, ps[i].ParameterType);
			try { return new Variant(m.Invoke(this, conv)); }
			catch (TargetInvocationException e) when (e.InnerException != null) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		}

		public Variant CallDeferred(StringName method, params Variant[] args)
		{
			SceneTree.Defer(() => { if (!_freed) Call(method, args); });
			return default;
		}

		public bool HasMethod(StringName method) =>
			HasGodotClassMethod(new godot_string_name(method)) || FindEngineMethod(method, -1) != null;

		private MethodInfo FindEngineMethod(string name, int argc)
		{
			var pascal = VariantConv.Pascal(name);
			foreach (var m in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if ((m.Name != pascal && m.Name != name) || m.DeclaringType.Assembly != typeof(GodotObject).Assembly || m.IsGenericMethodDefinition) continue;
				var ps = m.GetParameters();
				if (argc < 0 || (argc <= ps.Length && ps.Count(p => !p.IsOptional) <= argc)) return m;
			}
			return null;
		}

		// ---- by-name properties: script properties through the generated dispatcher, then engine properties ----
		public Variant Get(StringName property)
		{
			var parts = property.ToString().Split(':');
			object cur = GetOne(parts[0]);
			for (int i = 1; i < parts.Length && cur != null; i++)
				cur = Member(cur.GetType(), parts[i]) is { } mem ? GetMember(mem, cur) : null;
			return new Variant(cur);
		}

		public void Set(StringName property, Variant value)
		{
			var parts = property.ToString().Split(':');
			if (parts.Length == 1) { SetOne(parts[0], value.Obj); return; }
			// "position:y": change the sub-value on a copy, then write the whole value back.
			var chain = new object[parts.Length];
			chain[0] = GetOne(parts[0]);
			for (int i = 1; i < parts.Length - 1; i++) chain[i] = GetMember(Member(chain[i - 1].GetType(), parts[i]), chain[i - 1]);
			object val = value.Obj;
			for (int i = parts.Length - 1; i >= 1; i--)
			{
				var holder = chain[i - 1];
				var mem = Member(holder.GetType(), parts[i]);
				if (mem == null) return;
				SetMember(mem, holder, VariantConv.To(val, MemberType(mem)));
				val = holder;
			}
			SetOne(parts[0], val);
		}

		private object GetOne(string name)
		{
			if (GetGodotClassPropertyValue(new godot_string_name(name), out var v)) return v.Obj;
			var p = EngineProperty(name);
			return p?.CanRead == true ? p.GetValue(this) : null;
		}

		private void SetOne(string name, object value)
		{
			if (SetGodotClassPropertyValue(new godot_string_name(name), new godot_variant(value))) return;
			var p = EngineProperty(name);
			if (p?.CanWrite == true) p.SetValue(this, VariantConv.To(value, p.PropertyType));
		}

		private PropertyInfo EngineProperty(string name)
		{
			var pascal = VariantConv.Pascal(name);
			return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(p => (p.Name == pascal || p.Name == name) && p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly == typeof(GodotObject).Assembly);
		}

		private static MemberInfo Member(Type t, string name)
		{
			var pascal = VariantConv.Pascal(name);
			return (MemberInfo)t.GetField(pascal) ?? t.GetProperty(pascal) ?? (MemberInfo)t.GetField(name) ?? t.GetProperty(name);
		}
		private static object GetMember(MemberInfo m, object o) => m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o);
		private static void SetMember(MemberInfo m, object o, object v) { if (m is FieldInfo f) f.SetValue(o, v); else ((PropertyInfo)m).SetValue(o, v); }
		private static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

		// ---- what the source generators override ----
		protected internal virtual bool InvokeGodotClassMethod(in godot_string_name method, NativeVariantPtrArgs args, out godot_variant ret) { ret = default; return false; }
		protected internal virtual bool HasGodotClassMethod(in godot_string_name method) => false;
		protected internal virtual bool HasGodotClassSignal(in godot_string_name signal) => false;
		protected internal virtual void RaiseGodotClassSignalCallbacks(in godot_string_name signal, NativeVariantPtrArgs args) { }
		protected internal virtual bool SetGodotClassPropertyValue(in godot_string_name name, in godot_variant value) => false;
		protected internal virtual bool GetGodotClassPropertyValue(in godot_string_name name, out godot_variant value) { value = default; return false; }
		protected internal virtual void SaveGodotObjectData(Bridge.GodotSerializationInfo info) { }
		protected internal virtual void RestoreGodotObjectData(Bridge.GodotSerializationInfo info) { }
	}

	public partial class RefCounted : GodotObject
	{
		public new class MethodName : GodotObject.MethodName { }
		public new class PropertyName : GodotObject.PropertyName { }
		public new class SignalName : GodotObject.SignalName { }
	}

	public partial class Resource : RefCounted
	{
		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { public static readonly StringName Changed = "changed"; }

		public string ResourcePath { get; set; } = "";
		/// <summary>
		/// The subresources argument is ignored, so nested resources stay shared with the original,
		/// whereas Godot duplicates them when it is true.
		/// </summary>
		public Resource Duplicate(bool subresources = false)
		{
			var r = (Resource)CloneObject();
			r.ResourcePath = "";
			return r;
		}
	}

	// ---- awaiting signals ----
	public interface IAwaiter<out TResult> : INotifyCompletion
	{
		bool IsCompleted { get; }
		TResult GetResult();
	}

	public interface IAwaitable<out TResult>
	{
		IAwaiter<TResult> GetAwaiter();
	}

	// Completes when the source emits the signal; the continuation runs right there, during the emit.
	public class SignalAwaiter : IAwaiter<Variant[]>, IAwaitable<Variant[]>
	{
		private bool _completed;
		private Variant[] _result;
		private Action _continuation;

		public SignalAwaiter(GodotObject source, StringName signal, GodotObject target)
		{
			source?.Connect(signal, new Callable((Action<Variant[]>)OnSignal), (uint)GodotObject.ConnectFlags.OneShot);
		}

		private void OnSignal(Variant[] args)
		{
			_completed = true;
			_result = args;
			var c = _continuation;
			_continuation = null;
			c?.Invoke();
		}

		public bool IsCompleted => _completed;
		public Variant[] GetResult() => _result;
		public void OnCompleted(Action continuation)
		{
			if (_completed) continuation();
			else _continuation = continuation;
		}
		public IAwaiter<Variant[]> GetAwaiter() => this;
	}

	// ---- attributes ----
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
	}
	[AttributeUsage(AttributeTargets.Delegate)] public sealed class SignalAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ToolAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class GlobalClassAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ScriptPathAttribute : Attribute
	{
		public string Path { get; }
		public ScriptPathAttribute(string path) { Path = path; }
	}
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class AssemblyHasScriptsAttribute : Attribute
	{
		public Type[] ScriptTypes { get; }
		public AssemblyHasScriptsAttribute() { }
		public AssemblyHasScriptsAttribute(Type[] scriptTypes) { ScriptTypes = scriptTypes; }
	}

	// ---- enums ----
	public enum Error : long
	{
		Ok = 0, Failed = 1, Unconfigured = 3, FileNotFound = 7, FileBadPath = 9, FileCantOpen = 12, CantOpen = 19, CantConnect = 25,
		InvalidData = 30, InvalidParameter = 31, AlreadyExists = 32, DoesNotExist = 33, Busy = 44
	}

	public enum PropertyHint : long { None = 0, Range = 1, Layers3DPhysics = 11 }

	[Flags]
	public enum PropertyUsageFlags : long { }

	[Flags]
	public enum MethodFlags : long { }
}
