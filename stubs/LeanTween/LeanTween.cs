// Stand-in for LeanTween: tweens kept in a list and advanced each frame by a hidden runner component.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum LeanTweenType
{
	/// <summary>
	/// Only these curves exist here, while LeanTween offers many more ease types, such as quad,
	/// quart, bounce and elastic.
	/// </summary>
	linear, easeInCubic, easeOutCubic, easeInOutCubic, easeOutSine, easeOutExpo
}

public class LTDescr
{
	internal GameObject target;
	internal bool hasTarget;
	internal float time, passed;
	internal bool paused;
	internal LeanTweenType ease;
	// Applies the eased ratio (0..1) to the target and returns the value handed to onUpdate.
	internal Func<float, float> apply;
	internal Action<float> onUpdate;
	internal Action onComplete;
	internal Action<object> onCompleteParam;
	internal object onCompleteArg;

	public LTDescr setEase(LeanTweenType type)
	{
		ease = type;
		return this;
	}

	public LTDescr setEaseInCubic() => setEase(LeanTweenType.easeInCubic);
	public LTDescr setEaseOutCubic() => setEase(LeanTweenType.easeOutCubic);
	public LTDescr setEaseInOutCubic() => setEase(LeanTweenType.easeInOutCubic);
	public LTDescr setEaseOutExpo() => setEase(LeanTweenType.easeOutExpo);

	public LTDescr setOnUpdate(Action<float> onUpdate)
	{
		this.onUpdate = onUpdate;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	public LTDescr setOnComplete(Action<object> onComplete, object param)
	{
		onCompleteParam = onComplete;
		onCompleteArg = param;
		return this;
	}

	// A tween is dropped when its object, or the component its callbacks belong to, is destroyed.
	internal bool IsDead()
	{
		if (hasTarget && target == null) return true;
		return Gone(onUpdate) || Gone(onComplete) || Gone(onCompleteParam);
	}

	static bool Gone(Delegate d) => d != null && d.Target is UnityEngine.Object o && o == null;

	internal static float Ease(LeanTweenType type, float t)
	{
		float u = 1f - t;
		switch (type)
		{
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: return 1f - u * u * u;
			case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * u * u * u;
			case LeanTweenType.easeOutSine: return (float)Math.Sin(t * Math.PI / 2);
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
			default: return t;
		}
	}
}

public static class LeanTween
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTweenRunner runner;

	class LeanTweenRunner : MonoBehaviour
	{
		void Update() => Advance(Time.deltaTime);
	}

	/// <summary>
	/// The tween list has no cap here, unlike LeanTween, which is set up with a fixed maximum of
	/// simultaneous tweens.
	/// </summary>
	static LTDescr Add(GameObject target, float time, Func<float, float> apply)
	{
		if (runner == null)
		{
			// First use, or the runner went with a reset of the world: start afresh.
			tweens.Clear();
			var go = new GameObject("~LeanTween");
			UnityEngine.Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<LeanTweenRunner>();
		}
		var d = new LTDescr { target = target, hasTarget = target != null, time = time, apply = apply };
		tweens.Add(d);
		return d;
	}

	static void Advance(float dt)
	{
		foreach (var d in tweens.ToArray())
		{
			if (!tweens.Contains(d) || d.paused) continue;
			if (d.IsDead()) { tweens.Remove(d); continue; }
			try
			{
				d.passed += dt;
				float ratio = d.time > 0f ? Math.Min(d.passed / d.time, 1f) : 1f;
				float val = d.apply(LTDescr.Ease(d.ease, ratio));
				d.onUpdate?.Invoke(val);
				if (ratio < 1f) continue;
				tweens.Remove(d);
				d.onComplete?.Invoke();
				d.onCompleteParam?.Invoke(d.onCompleteArg);
			}
			catch (Exception e)
			{
				tweens.Remove(d);
				Debug.LogException(e);
			}
		}
	}

	static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
	static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

	public static LTDescr scale(GameObject go, Vector3 to, float time)
	{
		Transform t = go.transform;
		Vector3 from = t.localScale;
		return Add(go, time, e => { t.localScale = Lerp(from, to, e); return e; });
	}

	public static LTDescr move(GameObject go, Vector3 to, float time)
	{
		Transform t = go.transform;
		Vector3 from = t.position;
		return Add(go, time, e => { t.position = Lerp(from, to, e); return e; });
	}

	public static LTDescr moveLocal(GameObject go, Vector3 to, float time)
	{
		Transform t = go.transform;
		Vector3 from = t.localPosition;
		return Add(go, time, e => { t.localPosition = Lerp(from, to, e); return e; });
	}

	public static LTDescr moveY(GameObject go, float to, float time)
	{
		Transform t = go.transform;
		float from = t.position.y;
		return Add(go, time, e => { Vector3 p = t.position; p.y = Lerp(from, to, e); t.position = p; return e; });
	}

	public static LTDescr moveLocalY(GameObject go, float to, float time)
	{
		Transform t = go.transform;
		float from = t.localPosition.y;
		return Add(go, time, e => { Vector3 p = t.localPosition; p.y = Lerp(from, to, e); t.localPosition = p; return e; });
	}

	// Turns the object by degrees about its local axis over time.
	public static LTDescr rotateAroundLocal(GameObject go, Vector3 axis, float degrees, float time)
	{
		Transform t = go.transform;
		Quaternion from = t.localRotation;
		return Add(go, time, e => { t.localRotation = from * Quaternion.AngleAxis(degrees * e, axis); return e; });
	}

	public static LTDescr value(GameObject go, float from, float to, float time)
	{
		return Add(go, time, e => Lerp(from, to, e));
	}

	public static LTDescr value(float from, float to, float time)
	{
		return Add(null, time, e => Lerp(from, to, e));
	}

	// Fades the alpha of the Graphic (text) on the RectTransform's object.
	public static LTDescr alphaText(RectTransform rt, float to, float time)
	{
		Graphic g = rt.GetComponent<Graphic>();
		float from = g.color.a;
		return Add(rt.gameObject, time, e =>
		{
			Color c = g.color;
			c.a = Lerp(from, to, e);
			g.color = c;
			return e;
		});
	}

	public static void cancel(GameObject go)
	{
		tweens.RemoveAll(d => d.hasTarget && (object)d.target == go);
	}

	public static void cancelAll() => tweens.Clear();

	public static void pauseAll()
	{
		foreach (var d in tweens) d.paused = true;
	}

	public static void resumeAll()
	{
		foreach (var d in tweens) d.paused = false;
	}
}
