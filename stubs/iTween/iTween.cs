// Replacement for the iTween asset, written from its callers: an iTween component on the target advances each Update by Time.deltaTime (move, scale, value, punch, shake; delay, easing, loops, onupdate/oncomplete by name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// Runs each tween as an iTween component added to the target; the static calls clean the argument
/// table and store it on that new component. Each Update counts down the delay, settles conflicts
/// with running tweens of the same kind and reads the start and end values once. It then eases the
/// elapsed fraction of time into position, scale, rotation or a value handed to callbacks, and at
/// the end it loops or disposes itself.
/// </summary>
public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad, easeOutQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic,
		easeInQuart, easeOutQuart, easeInOutQuart, easeInQuint, easeOutQuint, easeInOutQuint,
		easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo,
		easeInCirc, easeOutCirc, easeInOutCirc, linear, spring,
		easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack,
		easeInElastic, easeOutElastic, easeInOutElastic, punch
	}

	public enum LoopType
	{
		none, loop, pingPong
	}

	// "move", "scale", "value", "punch", "shake" and the method ("to", "by", "position", "scale", "rotation")
	public string type;
	public string method;
	public float time;
	public float delay;
	public EaseType easeType;
	public LoopType loopType;
	public bool isRunning;
	public bool isLocal;

	private Hashtable args;
	private bool disposed;
	private bool started;
	private bool reverse;
	private float delayLeft;
	private float runningTime;
	private float percentage;
	private float launchTime;
	private Vector3 startV, endV, lastOffset;
	private Vector3[] path;
	private Color startC, endC;
	private float startF, endF;
	private object value;

	#region Public API

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashTable = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2)
			hashTable.Add(args[i], args[i + 1]);
		return hashTable;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "move", "to");
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "scale", "to");
	}

	public static void ScaleBy(GameObject target, Hashtable args)
	{
		Launch(target, args, "scale", "by");
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "value", "to");
	}

	public static void PunchScale(GameObject target, Vector3 amount, float time)
	{
		PunchScale(target, Hash("amount", amount, "time", time));
	}

	public static void PunchScale(GameObject target, Hashtable args)
	{
		Launch(target, args, "punch", "scale");
	}

	public static void PunchPosition(GameObject target, Hashtable args)
	{
		Launch(target, args, "punch", "position");
	}

	public static void ShakePosition(GameObject target, Hashtable args)
	{
		Launch(target, args, "shake", "position");
	}

	public static void ShakeRotation(GameObject target, Vector3 amount, float time)
	{
		Launch(target, Hash("amount", amount, "time", time), "shake", "rotation");
	}

	// Stops every tween on that object (not its children).
	public static void Stop(GameObject target)
	{
		foreach (iTween item in target.GetComponents<iTween>())
			item.Dispose();
	}

	#endregion

	#region Launch

	private static void Launch(GameObject target, Hashtable args, string type, string method)
	{
		args = CleanArgs(args);
		iTween tween = target.AddComponent<iTween>();
		tween.type = type;
		tween.method = method;
		tween.args = args;
		tween.launchTime = Time.time;
		tween.time = args.Contains("time") ? (float)args["time"] : 1f;
		tween.delay = args.Contains("delay") ? (float)args["delay"] : 0f;
		tween.delayLeft = tween.delay;
		tween.isLocal = args.Contains("islocal") && (bool)args["islocal"];
		tween.easeType = EaseType.easeOutExpo;
		if (args.Contains("easetype"))
		{
			object ease = args["easetype"];
			tween.easeType = ease is EaseType ? (EaseType)ease : (EaseType)Enum.Parse(typeof(EaseType), ease.ToString(), true);
		}
		tween.loopType = LoopType.none;
		if (args.Contains("looptype"))
		{
			object loop = args["looptype"];
			tween.loopType = loop is LoopType ? (LoopType)loop : (LoopType)Enum.Parse(typeof(LoopType), loop.ToString(), true);
		}
	}

	// Keys lower-cased, ints and doubles turned into floats, as iTween does.
	private static Hashtable CleanArgs(Hashtable args)
	{
		Hashtable clean = new Hashtable(args.Count);
		foreach (DictionaryEntry item in args)
		{
			object v = item.Value;
			if (v is int || v is double || v is long)
				v = Convert.ToSingle(v);
			clean[item.Key.ToString().ToLower()] = v;
		}
		return clean;
	}

	#endregion

	#region Running

	private void Update()
	{
		if (disposed || Time.time == launchTime)
			return;
		if (!started)
		{
			delayLeft -= Time.deltaTime;
			if (delayLeft > 0.0001f)
				return;
			started = true;
			if (!isRunning)
			{
				if (ConflictCheck())
					return;
				GenerateTargets();
				isRunning = true;
			}
			runningTime = Mathf.Max(0f, -delayLeft);
		}
		else
		{
			runningTime += Time.deltaTime;
		}

		if (runningTime >= time - 0.0001f)
		{
			TweenComplete();
			return;
		}
		percentage = reverse ? 1f - runningTime / time : runningTime / time;
		Apply();
		CallBack("onupdate", type == "value" ? value : null);
	}

	private void TweenComplete()
	{
		percentage = reverse ? 0f : 1f;
		Apply();
		CallBack("onupdate", type == "value" ? value : null);
		if (loopType == LoopType.none)
		{
			Dispose();
		}
		else
		{
			if (loopType == LoopType.loop)
			{
				percentage = 0f;
				Apply();
			}
			else
			{
				reverse = !reverse;
			}
			// The next round starts after the delay again, from the values generated at the first start.
			started = false;
			delayLeft = delay;
			runningTime = 0f;
		}
		CallBack("oncomplete", null);
	}

	private void Dispose()
	{
		if (disposed)
			return;
		disposed = true;
		Destroy(this);
	}

	// A running tween of the same kind on this object is replaced; an identical one keeps running and this one goes.
	private bool ConflictCheck()
	{
		foreach (iTween item in GetComponents<iTween>())
		{
			if (item == this || item.disposed)
				continue;
			if (item.type == "value")
				return false;
			if (item.isRunning && item.type == type)
			{
				if (item.method != method)
					return false;
				if (item.args.Count != args.Count)
				{
					item.Dispose();
					return false;
				}
				foreach (DictionaryEntry entry in args)
				{
					if (!item.args.Contains(entry.Key) || !Equals(item.args[entry.Key], entry.Value))
					{
						item.Dispose();
						return false;
					}
				}
				Dispose();
				return true;
			}
		}
		return false;
	}

	private Vector3 CurrentPosition
	{
		get { return isLocal ? transform.localPosition : transform.position; }
		set
		{
			if (isLocal)
				transform.localPosition = value;
			else
				transform.position = value;
		}
	}

	private void GenerateTargets()
	{
		switch (type)
		{
			case "move":
				startV = endV = CurrentPosition;
				if (args.Contains("path"))
				{
					Vector3[] supplied = (Vector3[])args["path"];
					if (supplied.Length > 0)
					{
						bool plotStart = startV != supplied[0];
						int offset = plotStart ? 2 : 1;
						path = new Vector3[supplied.Length + offset + 1];
						if (plotStart)
							path[1] = startV;
						Array.Copy(supplied, 0, path, offset, supplied.Length);
						path[0] = path[1] + (path[1] - path[2]);
						path[path.Length - 1] = path[path.Length - 2] + (path[path.Length - 2] - path[path.Length - 3]);
						if (path[1] == path[path.Length - 2])
						{
							path[0] = path[path.Length - 3];
							path[path.Length - 1] = path[2];
						}
						endV = supplied[supplied.Length - 1];
					}
				}
				else
				{
					if (args.Contains("position"))
						endV = (Vector3)args["position"];
					endV = Axes(endV, false);
				}
				break;
			case "scale":
				startV = endV = transform.localScale;
				if (method == "to")
				{
					if (args.Contains("scale"))
						endV = (Vector3)args["scale"];
					endV = Axes(endV, false);
				}
				else
				{
					if (args.Contains("amount"))
						endV = Vector3.Scale(endV, (Vector3)args["amount"]);
					endV = Axes(endV, true);
				}
				break;
			case "value":
				object from = args["from"];
				object to = args["to"];
				if (from is Color)
				{
					startC = (Color)from;
					endC = (Color)to;
				}
				else if (from is Vector3 || from is Vector2)
				{
					startV = from is Vector3 ? (Vector3)from : (Vector3)(Vector2)from;
					endV = to is Vector3 ? (Vector3)to : (Vector3)(Vector2)to;
				}
				else
				{
					startF = (float)from;
					endF = (float)to;
				}
				break;
			case "punch":
			case "shake":
				startV = method == "scale" ? transform.localScale : method == "rotation" ? transform.eulerAngles : CurrentPosition;
				endV = args.Contains("amount") ? (Vector3)args["amount"] : Axes(Vector3.zero, false);
				lastOffset = Vector3.zero;
				break;
		}
	}

	// "x"/"y"/"z" replace (or, for "by", multiply) single axes.
	private Vector3 Axes(Vector3 v, bool multiply)
	{
		if (args.Contains("x"))
			v.x = multiply ? v.x * (float)args["x"] : (float)args["x"];
		if (args.Contains("y"))
			v.y = multiply ? v.y * (float)args["y"] : (float)args["y"];
		if (args.Contains("z"))
			v.z = multiply ? v.z * (float)args["z"] : (float)args["z"];
		return v;
	}

	private void Apply()
	{
		float p = percentage;
		switch (type)
		{
			case "move":
				if (path != null)
					CurrentPosition = p >= 1f ? endV : Interp(Mathf.Clamp(Ease(0f, 1f, p), 0f, 1f));
				else if (!args.Contains("path"))
					CurrentPosition = Ease(startV, endV, p);
				break;
			case "scale":
				transform.localScale = Ease(startV, endV, p);
				break;
			case "value":
				if (args["from"] is Color)
					value = p >= 1f ? endC : p <= 0f ? startC : new Color(Ease(startC.r, endC.r, p), Ease(startC.g, endC.g, p), Ease(startC.b, endC.b, p), Ease(startC.a, endC.a, p));
				else if (args["from"] is Vector3 || args["from"] is Vector2)
					value = Ease(startV, endV, p);
				else
					value = p >= 1f ? endF : p <= 0f ? startF : Ease(startF, endF, p);
				break;
			case "punch":
				Vector3 punchOffset = new Vector3(Punch(endV.x, p), Punch(endV.y, p), Punch(endV.z, p));
				if (method == "scale")
					transform.localScale = startV + punchOffset;
				else
				{
					// Moved by the change only, so other movement of the object is kept.
					CurrentPosition = CurrentPosition + (punchOffset - lastOffset);
					lastOffset = punchOffset;
				}
				break;
			case "shake":
				float diminish = 1f - p;
				Vector3 shake = p >= 1f ? Vector3.zero : new Vector3(UnityEngine.Random.Range(-endV.x * diminish, endV.x * diminish), UnityEngine.Random.Range(-endV.y * diminish, endV.y * diminish), UnityEngine.Random.Range(-endV.z * diminish, endV.z * diminish));
				if (method == "rotation")
					transform.eulerAngles = startV + shake;
				else
					CurrentPosition = startV + shake;
				break;
		}
	}

	private Vector3 Interp(float t)
	{
		int numSections = path.Length - 3;
		int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
		float u = t * numSections - currPt;
		Vector3 a = path[currPt], b = path[currPt + 1], c = path[currPt + 2], d = path[currPt + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	// Calls the named method on every MonoBehaviour of the "<callback>target" object (default: this object), private ones too.
	private void CallBack(string callbackType, object param)
	{
		if (disposed && callbackType == "onupdate")
			return;
		if (!args.Contains(callbackType))
			return;
		// Only the method name is read here: an "onupdateparams" or "oncompleteparams" argument is
		// ignored, unlike iTween, which passes it on. Here onupdate of a value tween gets the
		// current value, and every other call gets null or the parameter type's default.
		string methodName = args[callbackType] as string;
		GameObject target = args.Contains(callbackType + "target") ? args[callbackType + "target"] as GameObject : gameObject;
		if (methodName == null || target == null)
			return;
		foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
		{
			MethodInfo m = FindMethod(behaviour.GetType(), methodName);
			if (m == null)
				continue;
			ParameterInfo[] ps = m.GetParameters();
			object[] callArgs = null;
			if (ps.Length == 1)
				callArgs = new object[] { param ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try
			{
				m.Invoke(behaviour, callArgs);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}
	}

	private static Dictionary<KeyValuePair<System.Type, string>, MethodInfo> methods = new Dictionary<KeyValuePair<System.Type, string>, MethodInfo>();

	private static MethodInfo FindMethod(System.Type t, string name)
	{
		KeyValuePair<System.Type, string> key = new KeyValuePair<System.Type, string>(t, name);
		MethodInfo found;
		if (methods.TryGetValue(key, out found))
			return found;
		for (System.Type c = t; c != null && found == null; c = c.BaseType)
		{
			foreach (MethodInfo m in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name == name && m.GetParameters().Length <= 1)
				{
					found = m;
					break;
				}
			}
		}
		methods[key] = found;
		return found;
	}

	#endregion

	#region Easing (Robert Penner's equations, as iTween uses them)

	private Vector3 Ease(Vector3 s, Vector3 e, float p)
	{
		if (p >= 1f)
			return e;
		if (p <= 0f)
			return s;
		return new Vector3(Ease(s.x, e.x, p), Ease(s.y, e.y, p), Ease(s.z, e.z, p));
	}

	private float Ease(float start, float end, float v)
	{
		if (v >= 1f && easeType != EaseType.punch)
			return end;
		if (v <= 0f)
			return start;
		float c = end - start;
		float s = 1.70158f;
		switch (easeType)
		{
			case EaseType.easeInQuint: return c * v * v * v * v * v + start;
			case EaseType.easeOutQuint: v--; return c * (v * v * v * v * v + 1) + start;
			case EaseType.easeInOutQuint: v *= 2; if (v < 1) return c / 2 * v * v * v * v * v + start; v -= 2; return c / 2 * (v * v * v * v * v + 2) + start;
			case EaseType.easeOutSine: return c * Mathf.Sin(v * (Mathf.PI / 2)) + start;
			case EaseType.easeInOutSine: return -c / 2 * (Mathf.Cos(Mathf.PI * v) - 1) + start;
			case EaseType.easeOutExpo: return c * (-Mathf.Pow(2, -10 * v) + 1) + start;
			case EaseType.easeOutBounce: return Bounce(v) * c + start;
			case EaseType.easeInBack: return c * v * v * ((s + 1) * v - s) + start;
			case EaseType.easeOutBack: v--; return c * (v * v * ((s + 1) * v + s) + 1) + start;
			case EaseType.easeInOutBack:
				s *= 1.525f;
				v *= 2;
				if (v < 1) return c / 2 * (v * v * ((s + 1) * v - s)) + start;
				v -= 2;
				return c / 2 * (v * v * ((s + 1) * v + s) + 2) + start;
			// Only the ease types listed above are computed. Quad, cubic, quart, circ, elastic and
			// spring, plus easeInSine, easeInExpo, easeInOutExpo, easeInBounce, easeInOutBounce
			// and punch, all fall to this linear step, unlike iTween, which eases each of them.
			default: return Mathf.Lerp(start, end, v);
		}
	}

	private static float Bounce(float v)
	{
		if (v < 1 / 2.75f) return 7.5625f * v * v;
		if (v < 2 / 2.75f) { v -= 1.5f / 2.75f; return 7.5625f * v * v + 0.75f; }
		if (v < 2.5f / 2.75f) { v -= 2.25f / 2.75f; return 7.5625f * v * v + 0.9375f; }
		v -= 2.625f / 2.75f;
		return 7.5625f * v * v + 0.984375f;
	}

	// A decaying swing that starts and ends at 0; negative amounts swing the other way.
	private static float Punch(float amplitude, float v)
	{
		if (v <= 0f || v >= 1f || amplitude == 0f)
			return 0f;
		float sign = amplitude < 0 ? -1f : 1f;
		return sign * Mathf.Abs(amplitude) * Mathf.Pow(2, -10 * v) * Mathf.Sin(v * (2 * Mathf.PI) / 0.3f);
	}

	#endregion
}
