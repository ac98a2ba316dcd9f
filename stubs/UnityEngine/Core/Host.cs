// Stand-in for the Unity engine: the host's frame loop, script messages, coroutines, Invoke and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Host
	{
		const float FrameTime = 1f / 60f;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(MonoBehaviour mb, string method, double due, float rate)> invokes = new List<(MonoBehaviour, string, double, float)>();
		static readonly List<(Object obj, double due)> doomed = new List<(Object, double)>();
		static readonly List<Action> posted = new List<Action>();

		static float fixedDue;

		public static bool QuitRequested { get; internal set; }

		// Scripts run under the main thread's SynchronizationContext, which posts work to the next frame.
		static readonly SynchronizationContext mainThread = new UnitySynchronizationContext();

		public static void Frame()
		{
			var outer = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(mainThread);
			try { RunFrame(); }
			finally { SynchronizationContext.SetSynchronizationContext(outer); }
		}

		static void RunFrame()
		{
			Time.Advance(FrameTime);
			foreach (var mb in Live()) Begin(mb);
			for (fixedDue += Time.deltaTime; Time.fixedDeltaTime > 0f && fixedDue >= Time.fixedDeltaTime; fixedDue -= Time.fixedDeltaTime)
				foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Messages.Send(mb, "FixedUpdate");
			foreach (var mb in Live()) { Begin(mb); if (mb.isActiveAndEnabled) Messages.Send(mb, "Update"); }
			RunInvokes();
			RunPosted();
			ResumeCoroutines(false);
			foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) Messages.Send(mb, "LateUpdate");
			ResumeCoroutines(true);
			List<(Object obj, double due)> due;
			lock (doomed) { due = doomed.Where(d => d.due <= Time.timeAsDouble).ToList(); doomed.RemoveAll(due.Contains); }
			foreach (var d in due) if (d.obj) DestroyNow(d.obj);
			SceneManager.RunPending();
		}

		public static bool RunUntil(Func<bool> done, float seconds)
		{
			double end = Time.timeAsDouble + seconds;
			while (!done() && Time.timeAsDouble < end) Frame();
			return done();
		}

		public static void Pause(bool paused) => Broadcast("OnApplicationPause", paused);
		public static void Focus(bool focused) => Broadcast("OnApplicationFocus", focused);
		internal static void Broadcast(string message, object arg = null) { foreach (var mb in Live()) Messages.Send(mb, message, arg); }

		public static void Reset()
		{
			foreach (var g in Roots().ToList()) DestroyNow(g);
			lock (objects) objects.Clear();
			lock (coroutines) coroutines.Clear();
			lock (invokes) invokes.Clear();
			lock (doomed) doomed.Clear();
			lock (posted) posted.Clear();
			PlayerPrefs.DeleteAll();
			Time.Reset();
			SceneManager.Reset();
			QuitRequested = false;
			fixedDue = 0f;
		}

		static void Begin(MonoBehaviour mb)
		{
			if (mb.started || !mb.isActiveAndEnabled) return;
			mb.started = true;
			Messages.Send(mb, "Start");
		}

		// Snapshots are taken under locks: tests on other threads may build objects meanwhile.
		static List<MonoBehaviour> Live() =>
			AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Snapshot().OfType<MonoBehaviour>()).Where(mb => mb.enableSent).ToList();

		internal static void Register(GameObject g) { lock (objects) objects.Add(g); }
		internal static List<GameObject> AllObjects() { lock (objects) return objects.Where(g => !g.destroyed).ToList(); }
		internal static IEnumerable<GameObject> Roots() => AllObjects().Where(g => g.tr.parentT == null);
		internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
		{
			var gos = AllObjects().Where(g => includeInactive || g.activeInHierarchy);
			return typeof(GameObject).IsAssignableFrom(type) ? gos : gos.SelectMany(g => g.GetComponents(type)).Cast<Object>();
		}

		internal static void Wake(MonoBehaviour mb)
		{
			if (SceneManager.Building) return;
			if (!mb.awoken) { mb.awoken = true; Messages.Send(mb, "Awake"); }
			if (mb.enabledFlag && !mb.enableSent && !mb.destroyed && mb.go.activeInHierarchy) { mb.enableSent = true; Messages.Send(mb, "OnEnable"); }
		}

		internal static void Sleep(MonoBehaviour mb)
		{
			if (!mb.enableSent) return;
			mb.enableSent = false;
			Messages.Send(mb, "OnDisable");
		}

		internal static void Activate(GameObject g) { if (g.activeInHierarchy) ActiveChanged(g, true); }

		internal static void ActiveChanged(GameObject g, bool active)
		{
			foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
			{
				if (mb.destroyed || g.activeInHierarchy != active) continue;
				if (active) Wake(mb);
				else { Sleep(mb); StopCoroutines(mb, c => true); }
			}
			foreach (var child in g.tr.children.ToArray())
				if (child.go.activeFlag) ActiveChanged(child.go, active);
		}

		internal static void ScheduleDestroy(Object obj, float t) { lock (doomed) doomed.Add((obj, Time.timeAsDouble + t)); }

		internal static void DestroyNow(Object obj)
		{
			switch (obj)
			{
				case GameObject g:
					if (g.activeInHierarchy) { g.dying = true; ActiveChanged(g, false); }
					g.dying = true;
					g.tr.parentT?.children.Remove(g.tr);
					g.tr.parentT = null;
					DestroyTree(g);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component c:
					if (c is MonoBehaviour mb) { Sleep(mb); Retire(mb); }
					lock (c.go.components) c.go.components.Remove(c);
					c.OnDestroyed();
					break;
				default:
					if (obj is ScriptableObject) { Messages.Send(obj, "OnDisable"); Messages.Send(obj, "OnDestroy"); }
					obj.OnDestroyed();
					break;
			}
		}

		static void DestroyTree(GameObject g)
		{
			foreach (var c in g.components.ToArray())
			{
				if (c is MonoBehaviour mb) Retire(mb);
				c.OnDestroyed();
			}
			foreach (var child in g.tr.children.ToArray()) DestroyTree(child.go);
			g.OnDestroyed();
			lock (objects) objects.Remove(g);
		}

		static void Retire(MonoBehaviour mb)
		{
			StopCoroutines(mb, c => true);
			CancelInvokes(mb, null);
			if (mb.awoken && !mb.destroyed) Messages.Send(mb, "OnDestroy");
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (owner.go == null || !owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = owner, method = method, Root = routine };
			c.stack.Push(routine);
			lock (coroutines) coroutines.Add(c);
			// A coroutine started on another thread is listed before its first step: one thread steps it at a time.
			lock (c) Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (var c in Coroutines().Where(c => c.owner == (object)owner && match(c))) Finish(c);
		}

		static List<Coroutine> Coroutines() { lock (coroutines) return coroutines.ToList(); }
		static void Finish(Coroutine c) { c.done = true; lock (coroutines) coroutines.Remove(c); }

		static void Step(Coroutine c)
		{
			c.frame = Time.frameCount;
			c.waitFor = null; c.endOfFrame = false; c.resumeAt = 0; c.realtime = false;
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Finish(c); return; }
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) Finish(c);
					continue;
				}
				switch (top.Current)
				{
					case WaitForSeconds w: c.resumeAt = Time.timeAsDouble + w.seconds; return;
					case WaitForSecondsRealtime r: c.resumeAt = Time.realtimeAsDouble + r.waitTime; c.realtime = true; return;
					case WaitForEndOfFrame _: c.endOfFrame = true; return;
					case Coroutine other: if (other.done) continue; c.waitFor = other; return;
					case AsyncOperation op: if (op.isDone) continue; c.waitFor = op; return;
					case IEnumerator nested: c.stack.Push(nested); continue;
					default: return;
				}
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (var c in Coroutines())
			{
				if (c.done || c.endOfFrame != endOfFrame || (c.frame == Time.frameCount && !endOfFrame)) continue;
				if (!c.owner || !c.owner.go.activeInHierarchy) { Finish(c); continue; }
				if (c.waitFor is Coroutine w && !w.done) continue;
				if (c.waitFor is AsyncOperation op && !op.isDone) continue;
				if ((c.realtime ? Time.realtimeAsDouble : Time.timeAsDouble) < c.resumeAt) continue;
				lock (c) Step(c);
			}
		}

		// Work handed to the main thread from other threads runs in the next frame, in the order it came.
		internal static void Post(Action action) { lock (posted) posted.Add(action); }
		static void RunPosted()
		{
			List<Action> run;
			lock (posted) { run = posted.ToList(); posted.Clear(); }
			foreach (var action in run) action();
		}

		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate) { lock (invokes) invokes.Add((mb, method, Time.timeAsDouble + time, rate)); }
		internal static void CancelInvokes(MonoBehaviour mb, string method) { lock (invokes) invokes.RemoveAll(i => i.mb == (object)mb && (method == null || i.method == method)); }
		internal static bool IsInvoking(MonoBehaviour mb, string method) { lock (invokes) return invokes.Any(i => i.mb == (object)mb && (method == null || i.method == method)); }

		static void RunInvokes()
		{
			List<(MonoBehaviour mb, string method, double due, float rate)> due;
			lock (invokes) due = invokes.Where(i => i.due <= Time.timeAsDouble).ToList();
			foreach (var inv in due)
			{
				lock (invokes)
				{
					int at = invokes.IndexOf(inv);
					if (at < 0) continue;
					if (inv.rate > 0 && inv.mb) invokes[at] = (inv.mb, inv.method, inv.due + inv.rate, inv.rate);
					else invokes.RemoveAt(at);
				}
				if (inv.mb) Messages.Send(inv.mb, inv.method);
			}
		}
	}

	sealed class UnitySynchronizationContext : SynchronizationContext
	{
		public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
	}

	static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		static MethodInfo Find(Type type, string name)
		{
			if (cache.TryGetValue((type, name), out var m)) return m;
			for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
					.OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return cache[(type, name)] = m;
		}

		internal static object Call(object target, string name, object arg)
		{
			var m = Find(target.GetType(), name);
			if (m == null) return null;
			var ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
			catch (ArgumentException e) { Debug.LogException(e); return null; }
		}

		internal static bool Send(object target, string name, object arg = null)
		{
			if (Find(target.GetType(), name) == null) return false;
			if (Call(target, name, arg) is IEnumerator routine && target is MonoBehaviour mb && mb.go != null && mb.go.activeInHierarchy)
				Host.StartCoroutine(mb, routine, name);
			return true;
		}
	}
}
