// Stand-in for the Unity engine's player loop (frames, messages by reflection, coroutines, Invoke, Destroy, Time); Engine is the host's handle on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static float FrameTime = 1f / 30f;
		public static bool SceneStarted;
		public static bool QuitRequested;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly List<InvokeCall> invokes = new List<InvokeCall>();
		static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		static int invokeSequence;
		static double fixedTime;

		class InvokeCall
		{
			public MonoBehaviour owner;
			public string name;
			public MethodInfo method;
			public double due;
			public int sequence;
			public bool cancelled;
		}

		// ---- host API ----

		public static IEnumerable<GameObject> SceneObjects
		{
			get
			{
				List<GameObject> list = new List<GameObject>();
				foreach (GameObject go in objects)
				{
					if (!go.destroyed && !IsAsset(go))
					{
						list.Add(go);
					}
				}
				return list;
			}
		}

		public static void MakeAsset(GameObject go)
		{
			go.isAsset = true;
		}

		public static void StartScene()
		{
			SceneStarted = true;
			foreach (GameObject go in SceneObjects)
			{
				if (!go.destroyed && go.activeInHierarchy)
				{
					WakeObject(go);
				}
			}
		}

		public static void Step()
		{
			Time.frameCount++;
			// deltaTime here is always FrameTime times timeScale, the same on every Step, unlike
			// Unity, where it follows the real time elapsed between frames.
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.unscaledDeltaTime = FrameTime;
			Time.timeAsDouble += Time.deltaTime;
			Time.unscaledTimeAsDouble += FrameTime;

			// Start, before the first FixedUpdate/Update (the list may grow while it runs)
			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour mb = behaviours[i];
				if (!mb.started && mb.awoken && Runs(mb))
				{
					mb.started = true;
					Send(mb, "Start");
				}
			}

			float frameDelta = Time.deltaTime;
			while (fixedTime + Time.fixedDeltaTime <= Time.timeAsDouble + 1e-6)
			{
				fixedTime += Time.fixedDeltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				SendToAll("FixedUpdate");
			}
			Time.deltaTime = frameDelta;

			SendToAll("Update");

			foreach (Coroutine c in routines.ToArray())
			{
				if (!c.done && c.IsReady())
				{
					Advance(c);
				}
			}

			List<InvokeCall> due = new List<InvokeCall>();
			foreach (InvokeCall call in invokes)
			{
				if (call.due <= Time.timeAsDouble + 1e-6)
				{
					due.Add(call);
				}
			}
			due.Sort((a, b) => a.due != b.due ? a.due.CompareTo(b.due) : a.sequence.CompareTo(b.sequence));
			foreach (InvokeCall call in due)
			{
				invokes.Remove(call);
				if (call.cancelled || call.owner.destroyed || !call.owner.gameObject.activeInHierarchy)
				{
					continue;
				}
				Call(call.owner, call.method, null);
			}

			SendToAll("LateUpdate");

			foreach (Coroutine c in routines.ToArray())
			{
				if (!c.done && c.waitKind == Coroutine.EndOfFrame)
				{
					Advance(c);
				}
			}
			routines.RemoveAll(c => c.done);

			List<KeyValuePair<Object, double>> dueDestroys = destroys.FindAll(d => d.Value <= Time.timeAsDouble + 1e-6);
			destroys.RemoveAll(d => d.Value <= Time.timeAsDouble + 1e-6);
			foreach (KeyValuePair<Object, double> d in dueDestroys)
			{
				DestroyNow(d.Key);
			}
			objects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(mb => mb.destroyed);

			Input.EndFrame();
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.destroyed && mb.awoken && !IsAsset(mb.gameObject) && mb.gameObject.activeInHierarchy)
				{
					Send(mb, "OnApplicationPause", paused);
				}
			}
		}

		public static void Quit()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.destroyed && mb.awoken && !IsAsset(mb.gameObject))
				{
					Send(mb, "OnApplicationQuit");
				}
			}
			QuitRequested = true;
		}

		// ---- object bookkeeping ----

		internal static bool IsAsset(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				if (t.gameObject.isAsset)
				{
					return true;
				}
			}
			return false;
		}

		static bool Live(GameObject go)
		{
			return SceneStarted && !go.destroyed && !IsAsset(go);
		}

		// a behaviour that gets Start/Update: enabled, on an active scene object
		static bool Runs(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy && !IsAsset(mb.gameObject);
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
			{
				return;
			}
			behaviours.Add(mb);
			if (Live(mb.gameObject) && mb.gameObject.activeInHierarchy)
			{
				Wake(mb);
			}
		}

		// objects made by Instantiate: register their behaviours, then Awake/OnEnable the active ones
		internal static void Introduce(List<GameObject> made)
		{
			foreach (GameObject go in made)
			{
				foreach (Component c in go.ComponentList())
				{
					if (c is MonoBehaviour)
					{
						behaviours.Add((MonoBehaviour)c);
					}
				}
			}
			foreach (GameObject go in made)
			{
				if (Live(go) && go.activeInHierarchy)
				{
					WakeObject(go);
				}
			}
		}

		static void WakeObject(GameObject go)
		{
			foreach (Component c in go.ComponentList().ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed && go.activeInHierarchy)
				{
					Wake(mb);
				}
			}
		}

		static void Wake(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Send(mb, "Awake");
			}
			if (mb.enabled && !mb.enableSent && !mb.destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.enableSent = true;
				Send(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb.enableSent)
			{
				mb.enableSent = false;
				Send(mb, "OnDisable");
			}
		}

		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (!Live(go))
			{
				return;
			}
			if (nowActive)
			{
				Activate(go);
			}
			else
			{
				Deactivate(go);
			}
		}

		static void Activate(GameObject go)
		{
			if (go.destroyed || !go.activeInHierarchy)
			{
				return;
			}
			WakeObject(go);
			foreach (Transform child in go.transform.Children())
			{
				Activate(child.gameObject);
			}
		}

		// go was active in the hierarchy and is not any more; its children that are active themselves were too
		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.ComponentList().ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed)
				{
					StopEverything(mb);
					Disable(mb);
				}
			}
			foreach (Transform child in go.transform.Children())
			{
				if (child.gameObject.activeSelf)
				{
					Deactivate(child.gameObject);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.gameObject == null || !Live(mb.gameObject) || !mb.gameObject.activeInHierarchy)
			{
				return;
			}
			if (mb.enabled)
			{
				Wake(mb);
			}
			else
			{
				Disable(mb);
			}
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (obj == null)
			{
				return;
			}
			destroys.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				if (Live(go) && go.activeInHierarchy)
				{
					Deactivate(go);
				}
				go.transform.DetachFromParent();
				Kill(go);
				return;
			}
			Component comp = obj as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					StopEverything(mb);
					Disable(mb);
					if (mb.awoken)
					{
						Send(mb, "OnDestroy");
					}
				}
				comp.destroyed = true;
				if (comp.gameObject != null)
				{
					comp.gameObject.Detach(comp);
				}
				return;
			}
			obj.destroyed = true;
		}

		static void Kill(GameObject go)
		{
			foreach (Component c in go.ComponentList().ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed)
				{
					StopEverything(mb);
					if (mb.awoken)
					{
						Send(mb, "OnDestroy");
					}
				}
				c.destroyed = true;
			}
			go.destroyed = true;
			foreach (Transform child in go.transform.Children())
			{
				Kill(child.gameObject);
			}
		}

		// ---- messages by name ----

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// the most derived method of that name and parameter count (private ones and base classes included)
		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			Dictionary<string, MethodInfo> perType;
			if (!methodCache.TryGetValue(type, out perType))
			{
				perType = new Dictionary<string, MethodInfo>();
				methodCache[type] = perType;
			}
			string key = name + "/" + parameterCount;
			MethodInfo found;
			if (perType.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
					{
						found = m;
						break;
					}
				}
			}
			perType[key] = found;
			return found;
		}

		static void SendToAll(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.started && Runs(mb) && FindMethod(mb.GetType(), message, 0) != null)
				{
					Send(mb, message);
				}
			}
		}

		internal static void Send(MonoBehaviour mb, string message, params object[] args)
		{
			MethodInfo m = FindMethod(mb.GetType(), message, args.Length);
			if (m == null)
			{
				return;
			}
			object result = Call(mb, m, args);
			if (result is IEnumerator && !mb.destroyed)
			{
				mb.StartCoroutine((IEnumerator)result);
			}
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine couldn't be started because the routine is null.");
				return null;
			}
			if (owner.destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, methodName);
			routines.Add(c);
			owner.routines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutine(Coroutine c)
		{
			c.done = true;
			c.owner.routines.Remove(c);
		}

		internal static void StopEverything(MonoBehaviour mb)
		{
			foreach (Coroutine c in mb.routines.ToArray())
			{
				StopCoroutine(c);
			}
			CancelInvoke(mb, null);
		}

		static void Advance(Coroutine c)
		{
			while (true)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					StopCoroutine(c);
					return;
				}
				if (c.done)
				{
					return;
				}
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						StopCoroutine(c);
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					c.stack.Push((IEnumerator)y);
					continue;
				}
				c.Wait(y);
				return;
			}
		}

		// ---- Invoke ----

		internal static void Invoke(MonoBehaviour owner, string methodName, float time)
		{
			MethodInfo m = FindMethod(owner.GetType(), methodName, 0);
			if (m == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
				return;
			}
			InvokeCall call = new InvokeCall();
			call.owner = owner;
			call.name = methodName;
			call.method = m;
			call.due = Time.timeAsDouble + Math.Max(0f, time);
			call.sequence = invokeSequence++;
			invokes.Add(call);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			foreach (InvokeCall call in invokes.ToArray())
			{
				if (call.owner == owner && (methodName == null || call.name == methodName))
				{
					call.cancelled = true;
					invokes.Remove(call);
				}
			}
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
				{
					return;
				}
				isEnabled = value;
				Engine.EnabledChanged(this);
			}
		}

		internal void SetEnabledSilently(bool value)
		{
			isEnabled = value;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool enableSent;
		internal bool started;
		internal readonly List<Coroutine> routines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			int count = value == null ? 0 : 1;
			MethodInfo m = Engine.FindMethod(GetType(), methodName, count);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			IEnumerator routine = (IEnumerator)Engine.Call(this, m, count == 0 ? null : new object[] { value });
			if (routine == null)
			{
				return null;
			}
			return Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.root == routine)
				{
					Engine.StopCoroutine(c);
				}
			}
		}

		// stops the coroutines started with StartCoroutine(methodName), as Unity does
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in routines.ToArray())
			{
				if (c.methodName == methodName)
				{
					Engine.StopCoroutine(c);
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in routines.ToArray())
			{
				Engine.StopCoroutine(c);
			}
		}

		public void Invoke(string methodName, float time)
		{
			Engine.Invoke(this, methodName, time);
		}

		public void CancelInvoke()
		{
			Engine.CancelInvoke(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvoke(this, methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal const int NextFrame = 0, Seconds = 1, EndOfFrame = 2, OtherCoroutine = 3, Download = 4;

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int waitKind;
		internal double waitUntil;
		internal Coroutine waitFor;
		internal WWW download;
		internal int stepFrame;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			root = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Wait(object y)
		{
			stepFrame = Time.frameCount;
			waitFor = null;
			download = null;
			if (y is WaitForSeconds)
			{
				waitKind = Seconds;
				waitUntil = Time.timeAsDouble + ((WaitForSeconds)y).seconds;
			}
			else if (y is WaitForEndOfFrame)
			{
				waitKind = EndOfFrame;
			}
			else if (y is Coroutine)
			{
				waitKind = OtherCoroutine;
				waitFor = (Coroutine)y;
			}
			else if (y is WWW)
			{
				waitKind = Download;
				download = (WWW)y;
			}
			else
			{
				waitKind = NextFrame;
			}
		}

		// in the coroutine phase of a frame (WaitForEndOfFrame is resumed later in the frame)
		internal bool IsReady()
		{
			switch (waitKind)
			{
				case Seconds:
					return stepFrame < Time.frameCount && Time.timeAsDouble >= waitUntil - 1e-6;
				case EndOfFrame:
					return false;
				case OtherCoroutine:
					return waitFor.done;
				case Download:
					return stepFrame < Time.frameCount && download.isDone;
				default:
					return stepFrame < Time.frameCount;
			}
		}
	}

	public static class Time
	{
		internal static double timeAsDouble;
		internal static double unscaledTimeAsDouble;

		/// <summary>
		/// time reads the frame clock even inside FixedUpdate, unlike Unity, which returns
		/// Time.fixedTime there. For example, on the first Step with the defaults, the FixedUpdate
		/// for the 0.02 tick sees time 0.0333, not 0.02.
		/// </summary>
		public static float time { get { return (float)timeAsDouble; } }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}
}
