using System;

/// <summary>
/// A timed step run by an ActivityScheduler. Each step is given the elapsed part of the
/// duration (0 to 1); the activity removes itself once that reaches 1. A negative duration
/// steps with 0 until Terminate is called.
/// </summary>
public sealed class Activity
{
	private readonly long duration;
	private readonly Action<float> step;
	private long startTime = -1;
	private ActivityScheduler scheduler;

	public Activity(long duration, Action<float> step)
	{
		this.duration = duration;
		this.step = step;
	}

	public void SetScheduler(ActivityScheduler value)
	{
		scheduler = value;
	}

	/// <summary>
	/// True while the activity is scheduled and has not finished.
	/// </summary>
	public bool IsStepping()
	{
		return scheduler != null;
	}

	public void Step(long time)
	{
		if (startTime < 0) startTime = time;
		float t = duration < 0 ? 0f : duration == 0 ? 1f : Math.Min(1f, (time - startTime) / (float)duration);
		step(t);
		if (duration >= 0 && t >= 1f) Terminate();
	}

	public void Terminate()
	{
		ActivityScheduler owner = scheduler;
		scheduler = null;
		if (owner != null) owner.RemoveActivity(this);
	}
}
