// Stand-in for the Unity player loop (Unity engine): the frame loop, the scene registry and the live-object bookkeeping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// The stand-in's own API (not Unity's): the simulated player loop that the host and the tests drive. Nothing sleeps.
	/// <list type="bullet">
	/// <item><c>FrameTime</c>: the fixed step of one frame (unscaled); game time advances <c>FrameTime * Time.timeScale</c>.</item>
	/// <item><c>Step()</c>: runs one frame: pending async loads complete, Start for behaviours not yet started
	///   (an <c>IEnumerator Start()</c> runs as a coroutine), trigger enter/exit messages (see Physics), Update, due Invokes, coroutines (null, WaitForSeconds, nested
	///   IEnumerator/Coroutine, AsyncOperation), LateUpdate, WaitForEndOfFrame coroutines, OnApplicationQuit once after
	///   Application.Quit, pending Destroys; then Time advances (time, realtimeSinceStartup, frameCount).</item>
	/// <item><c>RunUntil(done, maxFrames)</c>: steps until done() or the limit; returns the frames run. <c>RunFrames(n)</c>.</item>
	/// <item><c>RegisterScene(name, builder)</c>: Application.LoadLevel(name) destroys every root not kept with
	///   DontDestroyOnLoad, then calls the builder; additive loads keep what is there; async loads complete over the next frame.
	///   An unknown name logs an error and loads nothing.</item>
	/// <item><c>QuitRequested</c>: set by Application.Quit; the host's loop ends on it.</item>
	/// <item><c>Reset()</c>: destroys every object; clears coroutines, invokes, DontDestroyOnLoad, the Resources cache, keys held;
	///   Time back to 0 (timeScale 1, frameCount 0); QuitRequested false. Keeps the scenes and persistentDataPath.</item>
	/// </list>
	/// </summary>
	public static class Engine
	{
		public const float FrameTime = 1f / 30f;

		public static bool QuitRequested { get; private set; }

		static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour mb, string method, float time, int frame)> _invokes = new List<(MonoBehaviour, string, float, int)>();
		static readonly List<(Object obj, float time)> _destroys = new List<(Object, float)>();
		static readonly HashSet<GameObject> _keep = new HashSet<GameObject>();
		static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
		static readonly List<AsyncOperation> _pending = new List<AsyncOperation>();
		static readonly Dictionary<(Type, string), MethodInfo[]> _methods = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly Dictionary<(Type, string), MethodInfo> _plain = new Dictionary<(Type, string), MethodInfo>();
		static int _frame;
		static long _yields;
		static bool _quitSent, _inStep;

		/// <summary>&gt; 0 while asset objects (Resources) are built: they get no messages and are not in the scene.</summary>
		internal static int AssetMode;
		/// <summary>&gt; 0 while a copy is built: Awake/OnEnable wait until it is complete.</summary>
		internal static int Suspend;

		public static void RegisterScene(string name, Action builder) { _scenes[name] = builder; }

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Step(); }
		public static int RunUntil(Func<bool> done, int maxFrames = 10000)
		{
			int n = 0;
			while (n < maxFrames && !done()) { Step(); n++; }
			return n;
		}

		public static void Step()
		{
			_inStep = true;
			try { Frame(); }
			finally { _inStep = false; }
		}

		static void Frame()
		{
			_frame++;
			Input.NextFrame();
			foreach (var op in _pending.ToArray()) { _pending.Remove(op); op.Completion?.Invoke(); op.isDone = true; }

			for (int pass = 0, started = 1; started > 0 && pass < 10; pass++)
			{
				started = 0;
				foreach (var mb in _behaviours.ToArray())
					if (!mb._started && mb.isActiveAndEnabled)
					{
						mb._started = true;
						started++;
						if (CallMessageResult(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
					}
			}
			Physics.UpdateTriggers();
			foreach (var mb in _behaviours.ToArray()) if (mb._started && mb.isActiveAndEnabled) CallMessage(mb, "Update", null, false);

			foreach (var inv in _invokes.ToArray())
				if (inv.frame < _frame && inv.time <= Time.time && _invokes.Remove(inv) && !inv.mb._destroyed)
					CallMessage(inv.mb, inv.method, null, false);
			ResumeCoroutines(false);

			foreach (var mb in _behaviours.ToArray()) if (mb._started && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate", null, false);
			ResumeCoroutines(true);

			SendQuit();

			for (bool again = true; again; )
			{
				again = false;
				foreach (var d in _destroys.ToArray())
					if (d.time <= Time.time) { _destroys.Remove(d); DestroyNow(d.obj); again = true; }
			}
			_objects.RemoveAll(o => o._destroyed);
			_behaviours.RemoveAll(b => b._destroyed);
			_coroutines.RemoveAll(c => c.Done);
			Time.Advance();
		}

		public static void Reset()
		{
			for (int pass = 0; pass < 5 && _objects.Count > 0; pass++)
			{
				foreach (var go in _objects.ToArray()) if (!go._destroyed && go.transform._parent == null) DestroyNow(go);
				_objects.RemoveAll(o => o._destroyed);
			}
			_objects.Clear(); _behaviours.Clear(); _coroutines.Clear(); _invokes.Clear(); _destroys.Clear();
			_keep.Clear(); _pending.Clear();
			AssetMode = Suspend = 0;
			_frame = 0;
			Resources.ClearCache();
			PlayerPrefs.Forget();
			Input.Clear();
			Time.Reset();
			QuitRequested = _quitSent = false;
			Application.loadedLevelName = "";
		}

		// ---- scenes ----

		internal static void LoadLevel(string name, bool additive)
		{
			if (name == null || !_scenes.TryGetValue(name, out var builder))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
			{
				foreach (var go in SceneObjects()) if (go.transform._parent == null && !_keep.Contains(go)) DestroyNow(go);
				Application.loadedLevelName = name;
			}
			builder();
		}

		/// <summary>OnApplicationQuit to every behaviour once: at the end of the frame, or at once when asked between frames.</summary>
		internal static void RequestQuit()
		{
			QuitRequested = true;
			if (!_inStep) SendQuit();
		}

		static void SendQuit()
		{
			if (!QuitRequested || _quitSent) return;
			_quitSent = true;
			foreach (var mb in _behaviours.ToArray()) if (!mb._destroyed) CallMessage(mb, "OnApplicationQuit", null, false);
		}

		internal static AsyncOperation Pending(AsyncOperation op) { _pending.Add(op); return op; }

		// ---- objects ----

		internal static void Register(GameObject go) { _objects.Add(go); }
		internal static void Register(MonoBehaviour mb) { _behaviours.Add(mb); }
		internal static GameObject[] SceneObjects() { return _objects.FindAll(o => !o._destroyed).ToArray(); }
		internal static void KeepOnLoad(GameObject root) { if (!root._isAsset) _keep.Add(root); }

		/// <summary>Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's activity and its enabled flag.</summary>
		internal static void Sync(MonoBehaviour mb)
		{
			if (Suspend > 0 || mb._destroyed || mb._go == null || mb._go._isAsset) return;
			bool live = mb._go.activeInHierarchy;
			if (live && !mb._awoken) { mb._awoken = true; CallMessage(mb, "Awake", null, false); }
			live = !mb._destroyed && mb._go.activeInHierarchy;
			bool on = live && mb._enabled;
			if (on && !mb._onEnabled) { mb._onEnabled = true; CallMessage(mb, "OnEnable", null, false); }
			else if (!on && mb._onEnabled) { mb._onEnabled = false; CallMessage(mb, "OnDisable", null, false); }
			if (!live) StopCoroutines(mb, c => true);
		}

		internal static void SyncTree(GameObject go)
		{
			if (Suspend > 0 || go._isAsset || go._destroyed) return;
			foreach (var c in go._components.ToArray()) if (c is MonoBehaviour mb) Sync(mb);
			foreach (var child in go.transform._children.ToArray()) SyncTree(child.gameObject);
		}

		internal static void ScheduleDestroy(Object obj, float delay) { _destroys.Add((obj, Time.time + delay)); }

		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed) return;
			if (obj is GameObject go)
			{
				var all = new List<GameObject>();
				Collect(go, all);
				foreach (var g in all)
					foreach (var c in g._components.ToArray())
						if (c is MonoBehaviour mb && mb._onEnabled) { mb._onEnabled = false; CallMessage(mb, "OnDisable", null, false); }
				foreach (var g in all)
					foreach (var c in g._components.ToArray())
						if (!c._destroyed) DestroyComponent(c);
				foreach (var g in all) { g._destroyed = true; _keep.Remove(g); }
				go.transform._parent?._children.RemoveAll(t => ReferenceEquals(t, go.transform));
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component comp)
			{
				DestroyComponent(comp);
				comp._go?._components.RemoveAll(c => ReferenceEquals(c, comp));
			}
			else obj._destroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (var child in go.transform._children.ToArray()) Collect(child.gameObject, into);
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				if (mb._onEnabled) { mb._onEnabled = false; CallMessage(mb, "OnDisable", null, false); }
				if (mb._awoken) CallMessage(mb, "OnDestroy", null, false);
				StopCoroutines(mb, x => true);
				CancelInvoke(mb, null);
			}
			c._destroyed = true;
		}

		// ---- messages ----

		static MethodInfo[] Methods(Type type, string name)
		{
			if (_methods.TryGetValue((type, name), out var found)) return found;
			var list = new List<MethodInfo>();
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) list.Add(m);
			return _methods[(type, name)] = list.ToArray();
		}

		/// <summary>The parameterless one of Methods (or null), kept: Update and LateUpdate ask for it for every behaviour every frame.</summary>
		static MethodInfo Plain(Type type, string name)
		{
			if (!_plain.TryGetValue((type, name), out var m)) _plain[(type, name)] = m = Array.Find(Methods(type, name), x => x.GetParameters().Length == 0);
			return m;
		}

		/// <summary>Calls the named method (any access) on the target; with hasArg a one-parameter overload gets the value.</summary>
		internal static bool CallMessage(object target, string name, object arg, bool hasArg)
		{
			MethodInfo pick = null;
			if (hasArg)
				foreach (var m in Methods(target.GetType(), name))
				{
					var ps = m.GetParameters();
					if (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { pick = m; break; }
				}
			var args = pick == null ? null : new[] { arg };
			if (pick == null) pick = Plain(target.GetType(), name);
			if (pick == null) return false;
			// A message handler that returns IEnumerator runs as a coroutine, as in Unity.
			if (Invoke(target, pick, args) is IEnumerator routine && target is MonoBehaviour mb)
				mb.StartCoroutine(routine);
			return true;
		}

		static object CallMessageResult(object target, string name)
		{
			var m = Plain(target.GetType(), name);
			return m == null ? null : Invoke(target, m, null);
		}

		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float delay) { _invokes.Add((mb, method, Time.time + delay, _frame)); }
		internal static void CancelInvoke(MonoBehaviour mb, string method)
		{
			_invokes.RemoveAll(i => i.mb == (object)mb && (method == null || i.method == method));
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			var co = new Coroutine { Owner = owner, MethodName = methodName };
			co.Stack.Push(routine);
			Advance(co);
			if (!co.Done) _coroutines.Add(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (var co in _coroutines) if (co.Owner == (object)owner && !co.Done && match(co)) { co.Done = true; co.Stack.Clear(); }
		}

		static void Advance(Coroutine co)
		{
			while (!co.Done)
			{
				if (co.Stack.Count == 0)
				{
					co.Done = true;
					// A coroutine waiting for this one goes on at once.
					foreach (var parent in _coroutines.ToArray()) if (parent.Waiting == co && !parent.Done) { parent.Waiting = null; Advance(parent); }
					return;
				}
				var top = co.Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.Stack.Clear(); co.Done = true; return; }
				// Stopped by its own step (StopAllCoroutines/StopCoroutine on its owner): it ends there.
				if (co.Done) return;
				if (!moved) { if (co.Stack.Count > 0) co.Stack.Pop(); continue; }
				var y = top.Current;
				if (y is IEnumerator nested) { co.Stack.Push(nested); continue; }
				co.Waiting = y;
				co.YieldFrame = _frame;
				co.Order = ++_yields;
				co.WaitUntil = y is WaitForSeconds w ? Time.time + w.Seconds : Time.time;
				return;
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			// As Unity's scheduler: in the order they are due (a wait's end, else the time of the yield), then of their yields.
			foreach (var co in _coroutines.OrderBy(c => c.WaitUntil).ThenBy(c => c.Order).ToArray())
			{
				if (co.Done) continue;
				if (co.Owner._destroyed || !co.Owner._go.activeInHierarchy) { co.Done = true; continue; }
				bool ready;
				switch (co.Waiting)
				{
					case WaitForEndOfFrame _: ready = endOfFrame; break;
					case WaitForSeconds _: ready = !endOfFrame && co.YieldFrame < _frame && Time.time >= co.WaitUntil; break;
					case Coroutine other: ready = !endOfFrame && other.Done; break;
					case AsyncOperation op: ready = !endOfFrame && op.isDone; break;
					default: ready = !endOfFrame && co.YieldFrame < _frame; break;
				}
				if (ready) Advance(co);
			}
		}
	}
}
