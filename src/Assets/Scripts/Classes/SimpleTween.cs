using UnityEngine;
using System.Collections.Generic;
using System;

public delegate void SimpleTweenFinish();
public delegate void SimpleTweenUpdate(float cVal);
public class SimpleTween
{

#region vars
	/// <summary>
	/// thisTween delegate
	/// (timeElapsed, beginning, change, duration)
	/// </summary>
	protected TweenFunction thisTween;
	
	/// <summary>
	/// t is elapsed time, b the start value, c the change (end minus start) and d the duration, in
	/// TweenFunction argument order.
	/// </summary>
	float t;
	float c;
	float b;
	float d;
	public float tweenValue;
	bool toInt;
	private bool instant;
	protected int InstanceID;
	protected static int NextID;
	private bool active;
	EnterFrameManager efm;

	/// <summary>
	/// -1 means no cap. Otherwise each step is clamped, e.g. with MaxTime 0.1 a 0.5 s frame
	/// advances only 0.1.
	/// </summary>
	public float MaxTime = -1;
	public SimpleTweenFinish OnFinish;
	public SimpleTweenUpdate OnUpdate;
	/// <summary>
	/// Only the field initializer sets this. Only the first Update this instance ever gets is
	/// skipped, and a later Init does not skip again.
	/// </summary>
	bool ignoreFirstUpdate = true;
	public bool Loop;
	protected int paused;
	float timeScale = 1;

	public delegate float TweenFunction(float t, float b, float c, float d);
#endregion

	public enum TweenType
	{
		EaseLinear = 0,
		QuadEaseIn = 1,
		QuadEaseOut = 2,
		QuadEaseInOut = 3,
		StrongEaseIn = 4,
		StrongEaseOut = 5,
		StrongEaseInOut = 6,
		SineWaveIn = 7
	}

	static Dictionary<TweenType, TweenFunction> typesToFunctions;
	/// <summary>
	/// GetTweenFunction falls back to EaseLinear for any TweenType missing from this map.
	/// </summary>
	static SimpleTween() 
	{
		NextID = 0;
		typesToFunctions = new Dictionary<TweenType, TweenFunction>()
		{
			{TweenType.EaseLinear, EaseLinear},
			{TweenType.QuadEaseIn, QuadEaseIn},
			{TweenType.QuadEaseInOut, QuadEaseInOut},
			{TweenType.QuadEaseOut, QuadEaseOut},
			{TweenType.StrongEaseIn, StrongEaseIn},
			{TweenType.StrongEaseInOut, StrongEaseInOut},
			{TweenType.StrongEaseOut, StrongEaseOut},
			{TweenType.SineWaveIn, SineWaveIn}
		};		
	}

	#region constructor
	public SimpleTween()
	{
        efm = UnityEngine.Object.FindObjectOfType<EnterFrameManager>();
        // Post-increment, so the first instance gets ID 0 and each later one the next number.
        InstanceID = NextID++;
		active = false;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SimpleTween"/> class.
	/// </summary>
	/// <param name="onUpdate">On update.</param>
	/// <param name="tType">T type.</param>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	/// <param name="time">Time.</param>
	/// <param name="toInt">If set to <c>true</c> to int.</param>
	public SimpleTween(SimpleTweenUpdate onUpdate, TweenType tType, float start, float end, float time, bool toInt = false)
	{
        efm = UnityEngine.Object.FindObjectOfType<EnterFrameManager>();
        InstanceID = NextID++;
	    TweenFunction tweenFunc = GetTweenFunction (tType);
		Init(onUpdate, tweenFunc, start, end, time, toInt);	
	}
	
	public SimpleTween(SimpleTweenUpdate onUpdate, TweenFunction tweenFunc, float start, float end, float time, bool toInt = false)
	{
        efm = UnityEngine.Object.FindObjectOfType<EnterFrameManager>();
        InstanceID = NextID++;
		Init(onUpdate, tweenFunc, start, end, time, toInt);	
	}

	public bool Active
	{
		get
		{
			return active;
		}
	}

	public float TimeScale
	{
		get
		{
			return timeScale;
		}
		set
		{
			timeScale = value;
		}
	}

	#endregion
	/// <summary>
	/// Pause this instance.
	/// </summary>
	public void Pause()
	{
		paused++;
	}
	/// <summary>
	/// Resume this instance.
	/// </summary>
	public void Resume()
	{
		if(paused > 0) paused--;
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="SimpleTween"/> is paused.
	/// </summary>
	/// <value><c>true</c> if is paused; otherwise, <c>false</c>.</value>
	public bool Paused
	{
		get
		{
			return paused > 0;
		}
	}

	public void Stop()
	{
		active = false;
		OnFinish = null;
		OnUpdate = null;
        efm.Remove(this);
	}
	/// <summary>
	/// Init the specified SimpleTween with the specified values.
	/// </summary>
	/// <param name="onUpdate">On update.</param>
	/// <param name="tweenFunc">Tween func.</param>
	/// <param name="start">Start.</param>
	/// <param name="end">End.</param>
	/// <param name="time">Time.</param>
	/// <param name="toInt">If set to <c>true</c> to int.</param>
	public void Init(SimpleTweenUpdate onUpdate, TweenFunction tweenFunc, float start, float end, float time, bool toInt = false)
	{
		// Stop clears OnFinish. On an already active tween, OnFinish must be assigned after Init
		// or it is lost.
		if(Active)
		{
			Stop();
		}
		OnUpdate = onUpdate;
		this.toInt = toInt;
		this.tweenValue = start;
		this.thisTween = tweenFunc;
		this.t = 0;
		this.c = (end - start);
		this.b = start;
		this.d = time;
		// With zero duration the function is called with t = d = 1 to avoid 0/0. For the equations
		// below, that gives the end value, e.g. EaseLinear(1, b, c, 1) = b + c.
		this.instant = d == 0;
        efm.Add(this, delegate (float t) { Update(t); });
		active = true;
	}

	/// <summary>
	/// Update the specified timeElapsed.
	/// </summary>
	/// <param name="timeElapsed">Tick.</param>
	public void Update(float timeElapsed)
	{
		if(ignoreFirstUpdate)
		{
			ignoreFirstUpdate = false;
			return;
		}
		// The cap is applied before the pause and active checks, but it only matters once time is
		// added.
		if(MaxTime != -1)
		{
			timeElapsed = Math.Min(timeElapsed, MaxTime);
		}
		if(paused > 0)
		{
			return;
		}
		if(!Active)
		{
			return;
		}
		t+= timeElapsed * timeScale;
		// Clamping makes the last call land exactly on the end value, and makes the exact t == d
		// test below hold.
		if(t >= d)
		{
			t = d;
		}
		float val = thisTween(instant ? 1 : t, b, c, instant ? 1 : d);

		if(toInt)
		{
			// The cast truncates toward zero: 2.7 gives 2, and -2.7 gives -2.
			val = (int)val;
		}
		this.tweenValue = val;
		if(OnUpdate != null)
		{
			OnUpdate(tweenValue);
		}
		if( t == d )
		{
			if(Loop)
			{
				// Loops restart from zero with no overshoot carried over.
				this.t = 0;
			}
			else
			{
				// Deactivated before OnFinish runs, so the callback can Init this tween again.
				active = false;
                efm.Remove(this);
			}
			if(OnFinish != null)
			{
				OnFinish();
			}

		}
	}

	/// <summary>
	/// Forces the update call.
	/// </summary>
	public void ForceUpdateCall()
	{
		// Re-sends the last value without advancing time.
		if(active && OnUpdate != null)
			OnUpdate(tweenValue);
	}



	public static TweenFunction GetTweenFunction(TweenType tweenType)
	{
		if(typesToFunctions.ContainsKey(tweenType))
		{
			return typesToFunctions[tweenType];
		}
		return EaseLinear;
	}

	#region equations
	/// <summary>
	/// Sine-wave shaped ease-in
	/// </summary>
	/// <returns>Value</returns>
	/// <param name="t">Current time</param>
	/// <param name="b">Start value</param>
	/// <param name="c">Change in value</param>
	/// <param name="d">Duration</param>
	public static float SineWaveIn(float t, float b, float c, float d)
	{
		float pos = (t / d);
		// A downward parabola in pos. It gives about -0.074 at pos 0, peaks at 1.1 at pos 0.774,
		// and ends about 1.0 at pos 1, so the value dips slightly below start and overshoots the
		// end.
		float val = (float)System.Math.Pow( (pos - 0.774f) * 1.4f, 2) * -1 + 1.1f;
		return c * val + b;
	}

	/// <summary>
	/// Linear easing
	/// </summary>
	/// <returns>Value</returns>
	/// <param name="t">Current time</param>
	/// <param name="b">Start value</param>
	/// <param name="c">Change in value</param>
	/// <param name="d">Duration</param>
	public static float EaseLinear (float t, float b, float c, float d)
	{
		return c * t / d + b;
	}

	
	/// <summary>
	/// QuadEase-in.
	/// </summary>
	/// <returns>Value</returns>
	/// <param name="t">Current time</param>
	/// <param name="b">Start value</param>
	/// <param name="c">Change in value</param>
	/// <param name="d">Duration</param>
	public static float QuadEaseIn (float t, float b, float c, float d)
	{
		// t /= d first maps t to the 0..1 range, e.g. t = 1, d = 2 gives b + 0.25c.
		return c * (t /= d) * t + b;
	}
		
	
	/// <summary>
	/// Quad ease-out.
	/// </summary>
	/// <returns>Value</returns>
	/// <param name="t">Current time</param>
	/// <param name="b">Start value</param>
	/// <param name="c">Change in value</param>
	/// <param name="d">Duration</param>
	public static float QuadEaseOut (float t, float b, float c, float d)
	{
		// At the halfway point p = 0.5, this gives -c * 0.5 * -1.5 = 0.75c.
		return -c * (t /= d) * (t - 2) + b;
	}
		
	
	/// <summary>
	/// Quads the ease in out.
	/// </summary>
	/// <returns>Value</returns>
	/// <param name="t">Current time</param>
	/// <param name="b">Start value</param>
	/// <param name="c">Change in value</param>
	/// <param name="d">Duration</param>
	public static float QuadEaseInOut (float t, float b, float c, float d)
	{
		// t is rescaled to 0..2. The first half rises as c/2 * t², and the second half shifts t
		// down by one and mirrors it.
		if ((t /= d * 0.5f) < 1)
			return c * 0.5f * t * t + b;
		return -c * 0.5f * ((--t) * (t - 2) - 1) + b;
	}


	/// <summary>
	/// Strong ease-in.
	/// </summary>
	/// <returns>Value</returns>
	/// <param name="t">Current time</param>
	/// <param name="b">Start value</param>
	/// <param name="c">Change in value</param>
	/// <param name="d">Duration</param>
	public static float StrongEaseIn (float t, float b, float c, float d)
	{
		return c * (t /= d) * t * t * t * t + b;
	}
	
	/// <summary>
	/// Strong ease-out.
	/// </summary>
	/// <returns>Value</returns>
	/// <param name="t">Current time</param>
	/// <param name="b">Start value</param>
	/// <param name="c">Change in value</param>
	/// <param name="d">Duration</param>
	public static float StrongEaseOut (float t, float b, float c, float d)
	{
		// t becomes p - 1 in the -1..0 range, so (p - 1)^5 + 1 runs from 0 to 1.
		return c * ((t = t / d - 1) * t * t * t * t + 1) + b;
	}
	

	/// <summary>
	/// Strong ease-in-out.
	/// </summary>
	/// <returns>The strong ease in out.</returns>
	/// <param name="t">Time</param>
	/// <param name="b">Start value</param>
	/// <param name="c">Change in value</param>
	/// <param name="d">Duration</param>
	public static float StrongEaseInOut (float t, float b, float c, float d)
	{
		if ((t /= d * 0.5f) < 1)
			return c * 0.5f * t * t * t * t * t + b;
		// The second half shifts t into the -1..0 range, so the result climbs from c/2 to c.
		return c * 0.5f * ((t -= 2) * t * t * t * t + 2) + b;
	}
	#endregion
}
