// Stand-in for Godot's C# API (GodotSharp): MainLoop, SceneTree (frames, timers, tweens, deferred calls, scene changes), Timer, Tween. Own code, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Godot.Collections;

namespace Godot
{
	public partial class MainLoop : GodotObject
	{
		public new class MethodName : GodotObject.MethodName { }
		public new class PropertyName : GodotObject.PropertyName { }
		public new class SignalName : GodotObject.SignalName { }
	}

	public partial class SceneTree : MainLoop
	{
		public new class MethodName : MainLoop.MethodName { }
		public new class PropertyName : MainLoop.PropertyName { }
		public new class SignalName : MainLoop.SignalName
		{
			public static readonly StringName PhysicsFrame = "physics_frame";
		}

		public event Action PhysicsFrame { add => Connect(SignalName.PhysicsFrame, new Callable(value)); remove => Disconnect(SignalName.PhysicsFrame, new Callable(value)); }

		// stand-in only: the tree made last (Engine.GetMainLoop() returns it too).
		public static SceneTree Instance { get; private set; }
		// stand-in only: the path given to the last ChangeSceneToFile/ToPacked.
		public string RequestedScenePath { get; private set; }
		// stand-in only: Quit() was called, and with what code.
		public bool QuitRequested { get; private set; }
		public int ExitCode { get; private set; }
		// stand-in only: exceptions the engine caught in callbacks, signals, deferred calls and async continuations.
		public readonly List<Exception> Errors = new();
		// stand-in only: frames stepped so far.
		public long FrameCount { get; private set; }

		public Window Root { get; }
		public Node CurrentScene { get; set; }
		public bool Paused { get; set; }

		private static readonly object _lock = new();
		private static List<Action> _deferred = new();
		private readonly List<SceneTreeTimer> _timers = new();
		private readonly List<Tween> _tweens = new();
		private readonly List<Node> _toFree = new();
		private PackedScene _pendingScene;
		private readonly FrameContext _sync = new();

		// stand-in only: makes the tree and its root window; it becomes SceneTree.Instance. Like a fresh engine start it
		// drops pending deferred calls, releases all Input actions, sets Engine.TimeScale to 1 and empties the resource cache.
		public SceneTree()
		{
			Instance = this;
			lock (_lock) _deferred = new List<Action>();
			Input.Reset();
			Engine.TimeScale = 1;
			ResourceLoader.ClearCache();
			Root = new Window { Name = "root" };
			Root.EnterTree(this);
			Root.ReadyTree();
		}

		// Runs an engine callback: exceptions are printed and kept in Errors (as the engine does), async code resumes on the frame loop.
		internal static void Guard(Action a)
		{
			var tree = Instance;
			if (tree == null) { a(); return; }
			var prev = SynchronizationContext.Current;
			if (prev != tree._sync) SynchronizationContext.SetSynchronizationContext(tree._sync);
			try { a(); }
			catch (Exception e) { tree.Report(e); }
			finally { if (prev != tree._sync) SynchronizationContext.SetSynchronizationContext(prev); }
		}

		private void Report(Exception e)
		{
			lock (Errors) Errors.Add(e);
			GD.PrintErr(e.ToString());
		}

		internal static void Defer(Action a)
		{
			lock (_lock) _deferred.Add(a);
		}

		private void FlushDeferred()
		{
			for (int round = 0; round < 100; round++)
			{
				List<Action> batch;
				lock (_lock) { if (_deferred.Count == 0) return; batch = _deferred; _deferred = new List<Action>(); }
				foreach (var a in batch) Guard(a);
			}
		}

		internal void QueueDelete(Node node) => _toFree.Add(node);

		// stand-in only: one frame. Deferred calls and resumed async code, _Process then _PhysicsProcess of every node
		// in tree order (respecting Paused and ProcessMode), timers and tweens, frees, a pending scene change,
		// and Input's just-pressed/released edges are cleared at its end.
		public void Step(double delta)
		{
			var scaled = delta * Engine.TimeScale;
			_sync.Run(this);
			FlushDeferred();

			RunNodes(scaled, false);
			RunTimers(delta, scaled, false);
			foreach (var t in _tweens.ToArray())
				if (!t.Valid || (!Paused && !t.Advance(scaled))) _tweens.Remove(t);

			EmitSignal(SignalName.PhysicsFrame);
			RunNodes(scaled, true);
			RunTimers(delta, scaled, true);

			_sync.Run(this);
			FlushDeferred();
			foreach (var n in _toFree.ToArray()) n.Free();
			_toFree.Clear();
			if (_pendingScene != null) ApplySceneChange();
			RenderingServer.Singleton.EmitSignal("frame_post_draw");
			Input.EndFrame();
			FrameCount++;
		}

		private void RunNodes(double delta, bool physics)
		{
			var nodes = new List<Node>();
			Root.Collect(nodes);
			foreach (var n in nodes)
			{
				if (n._freed || n._tree != this || !n.CanProcessNow(Paused)) continue;
				Guard(() => n.ProcessInternal(delta, physics));
				if (physics) Guard(() => n._PhysicsProcess(delta));
				else if (n.ProcessEnabled) Guard(() => n._Process(delta));
			}
		}

		private void RunTimers(double delta, double scaled, bool physics)
		{
			foreach (var t in _timers.ToArray())
			{
				if (t.ProcessInPhysics != physics || (Paused && !t.ProcessAlways)) continue;
				t.TimeLeft -= t.IgnoreTimeScale ? delta : scaled;
				if (t.TimeLeft > 0) continue;
				t.TimeLeft = 0;
				_timers.Remove(t);
				t.EmitSignal(SceneTreeTimer.SignalName.Timeout);
			}
		}

		public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
		{
			var t = new SceneTreeTimer { TimeLeft = timeSec, ProcessAlways = processAlways, ProcessInPhysics = processInPhysics, IgnoreTimeScale = ignoreTimeScale };
			_timers.Add(t);
			return t;
		}

		public Tween CreateTween()
		{
			var t = new Tween();
			_tweens.Add(t);
			return t;
		}

		// ---- groups ----
		private List<Node> InGroup(StringName group)
		{
			var all = new List<Node>();
			Root.Collect(all);
			return all.Where(n => n.IsInGroup(group)).ToList();
		}
		public Array<Node> GetNodesInGroup(StringName group) => new Array<Node>(InGroup(group));
		public Node GetFirstNodeInGroup(StringName group) => InGroup(group).FirstOrDefault();
		public int GetNodeCountInGroup(StringName group) => InGroup(group).Count;
		public void CallGroup(StringName group, StringName method, params Variant[] args)
		{
			foreach (var n in InGroup(group))
				if (!n._freed && n.HasMethod(method)) n.Call(method, args);
		}

		// ---- scenes ----
		public Error ChangeSceneToFile(string path)
		{
			RequestedScenePath = path;
			var scene = ResourceLoader.Load<PackedScene>(path);
			if (scene == null) return Error.CantOpen;
			_pendingScene = scene;
			return Error.Ok;
		}

		public Error ChangeSceneToPacked(PackedScene packedScene)
		{
			if (packedScene == null) return Error.InvalidParameter;
			RequestedScenePath = packedScene.ResourcePath;
			_pendingScene = packedScene;
			return Error.Ok;
		}

		private void ApplySceneChange()
		{
			var scene = _pendingScene;
			_pendingScene = null;
			if (CurrentScene != null && !CurrentScene._freed) CurrentScene.Free();
			var node = scene.Instantiate();
			CurrentScene = node;
			Root.AddChild(node);
		}

		public void Quit(int exitCode = 0)
		{
			QuitRequested = true;
			ExitCode = exitCode;
		}

		// Continuations of async script code posted here run on the frame loop (as on the engine's main thread).
		private sealed class FrameContext : SynchronizationContext
		{
			private readonly List<(SendOrPostCallback d, object s)> _queue = new();
			public override void Post(SendOrPostCallback d, object state) { lock (_queue) _queue.Add((d, state)); }
			public override void Send(SendOrPostCallback d, object state) => d(state);
			public override SynchronizationContext CreateCopy() => this;
			internal void Run(SceneTree tree)
			{
				for (int round = 0; round < 100; round++)
				{
					(SendOrPostCallback d, object s)[] batch;
					lock (_queue) { if (_queue.Count == 0) return; batch = _queue.ToArray(); _queue.Clear(); }
					foreach (var w in batch) Guard(() => w.d(w.s));
				}
			}
		}
	}

	public partial class SceneTreeTimer : RefCounted
	{
		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { public static readonly StringName Timeout = "timeout"; }

		public double TimeLeft { get; set; }
		internal bool ProcessAlways, ProcessInPhysics, IgnoreTimeScale;

		public event Action Timeout { add => Connect(SignalName.Timeout, new Callable(value)); remove => Disconnect(SignalName.Timeout, new Callable(value)); }
	}

	public partial class Timer : Node
	{
		public new class MethodName : Node.MethodName { }
		public new class PropertyName : Node.PropertyName { }
		public new class SignalName : Node.SignalName { public static readonly StringName Timeout = "timeout"; }
	}

	public partial class Tweener : RefCounted
	{
		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { public static readonly StringName Finished = "finished"; }

		public event Action Finished { add => Connect(SignalName.Finished, new Callable(value)); remove => Disconnect(SignalName.Finished, new Callable(value)); }

		internal double Duration;
		internal virtual void Complete() { }
	}

	public partial class PropertyTweener : Tweener
	{
		private readonly GodotObject _target;
		private readonly NodePath _property;
		private readonly Variant _final;

		internal PropertyTweener(GodotObject target, NodePath property, Variant finalVal, double duration)
		{
			_target = target; _property = property; _final = finalVal; Duration = duration;
		}
		public PropertyTweener SetTrans(Tween.TransitionType trans) => this;

		// Plain behaviour: the final value is set when the time is up.
		internal override void Complete()
		{
			if (IsInstanceValid(_target)) _target.Set(_property.ToString(), _final);
		}
	}

	public partial class Tween : RefCounted
	{
		public new class MethodName : RefCounted.MethodName { }
		public new class PropertyName : RefCounted.PropertyName { }
		public new class SignalName : RefCounted.SignalName { public static readonly StringName Finished = "finished"; }

		public enum TransitionType : long { Linear = 0, Sine = 1 }

		public event Action Finished { add => Connect(SignalName.Finished, new Callable(value)); remove => Disconnect(SignalName.Finished, new Callable(value)); }

		// The tweeners run one after another.
		private readonly List<Tweener> _steps = new();
		private bool _done;
		private double _elapsed;

		internal bool Valid => !_done;

		public PropertyTweener TweenProperty(GodotObject @object, NodePath property, Variant finalVal, double duration)
		{
			var t = new PropertyTweener(@object, property, finalVal, duration);
			_steps.Add(t);
			return t;
		}

		// Advances by delta; returns false once finished (Finished has then been emitted).
		internal bool Advance(double delta)
		{
			_elapsed += delta;
			while (_steps.Count > 0)
			{
				var t = _steps[0];
				if (_elapsed < t.Duration) return true;
				_elapsed -= t.Duration;
				_steps.RemoveAt(0);
				SceneTree.Guard(t.Complete);
				t.EmitSignal(Tweener.SignalName.Finished);
			}
			_done = true;
			EmitSignal(SignalName.Finished);
			return false;
		}
	}
}
