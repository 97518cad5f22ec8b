/*
 * Counts down a time span using an EnterFrameManager found in the scene at construction. Start
 * registers an Update delegate with it, and each Update subtracts the elapsed time multiplied by
 * TimeScale. At zero, a looping timer adds its duration back; otherwise the timer clamps to zero,
 * deactivates and unregisters, and then OnFinish runs. OnSecondsChanged fires whenever the
 * rounded-up whole seconds change. Pauses are counted, so the timer unregisters on the first Pause
 * and re-registers only after the matching number of Resume calls.
 */
using UnityEngine;

public delegate void EnterFrameUpdate(float timeElapsed);
public delegate void SimpleTimerTick();
public class SimpleTimer
{
#region vars

	bool hasTime;
	float t;
	int tSeconds;
	public bool Active;

	public SimpleTimerTick OnFinish;
	public System.Action<int> OnSecondsChanged;

	float duration;

	protected bool loop;

	public bool IgnoreFirstUpdate = true;

	EnterFrameManager efm;

	int pauseCount = 0;

	float timeScale = 1f;

#endregion
#region get set
	public SimpleTimer()
	{
		// find the EnterFrameManager that should be part of the game that will
		// call Update on this SimpleTimer every Update / FixedUpdate
		efm = Object.FindObjectOfType<EnterFrameManager>();
	}
	
	public SimpleTimer(float time, SimpleTimerTick callback, bool loop = false)
	{
		efm = Object.FindObjectOfType<EnterFrameManager>();
		Start(time, callback, loop);
	}

	public float TimeLeft
	{
		get
		{
			return t;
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

#region control methods
	public void Start(float time, SimpleTimerTick callback, bool loop = false)
	{
		hasTime = true;
		OnFinish = callback;
		this.loop = loop;
		duration = time;
		this.t = time;
		SetTSeconds();
		efm.Add(this, delegate(float t) { Update(t); });
		Active = true;
		IgnoreFirstUpdate = true;
	}

	void SetTSeconds()
	{
		int old = tSeconds;
		// Rounds up and clamps at zero, so 2.3 seconds left reports 3 and -0.4 reports 0.
		tSeconds = System.Math.Max(0, (int)System.Math.Ceiling(t));
		if(old != tSeconds && OnSecondsChanged != null)
		{
			OnSecondsChanged(tSeconds);
		}
	}
	
	public void Stop()
	{
		if(Active == false)
		{
			return;
		}
		efm.Remove(this);
		Active = false;
		OnFinish = null;
	}


	/// <summary>
	/// Returns whether the timer is paused
	/// </summary>
	public bool Paused
	{
		get
		{
			return pauseCount > 0;
		}
	}

	/// <summary>
	/// Pauses the timer
	/// </summary>
	public void Pause()
	{
		if(Active == false)
		{
			return;
		}
		pauseCount++;
		if(pauseCount == 1)
		{
			efm.Remove(this);
		}
	}
	/// <summary>
	/// Resumes the timer
	/// </summary>
	public void Resume()
	{
		// hasTime is set only in Start, so Resume does nothing on a timer that was never started.
		if(pauseCount == 0 || hasTime == false)
		{
			return;
		}
		pauseCount--;
		if(pauseCount == 0)
		{
			efm.Add(this, delegate(float t) { Update(t); });
		}


	}

	public void SetTime(float t)
	{
		this.t = t;
		SetTSeconds();
	}

	public void AddTime(float a)
	{
		t += a;
		SetTSeconds();
	}
#endregion
#region updates

	/// <summary>
	/// This method is called by the EnterFrameManager every update
	/// </summary>
	public void Update(float timeElapsed)
	{
		// Start sets this flag again, so the first tick after each Start is skipped and that frame
		// isn't counted.
		if(IgnoreFirstUpdate)
		{
			IgnoreFirstUpdate = false;
			return;
		}
		if(Active == false)
		{
			return;
		}
		if(this.Paused)
		{
			return;
		}
		t-= timeElapsed * timeScale;
		SetTSeconds();
		if(t <= 0)
		{
			if(loop)
			{
				// Keeps the overshoot: with a duration of 1 and t at -0.2, the next lap starts at
				// 0.8.
				t += duration;
				SetTSeconds();
			}
			else
			{
				t = 0;
				SetTSeconds();
				Active = false;
				efm.Remove(this);
			}
			// The state is updated before OnFinish runs, so for a one-shot timer the callback sees
			// Active as false.
			if(OnFinish != null)
			{
				OnFinish();
			}
		}
	}
#endregion
}
