using System;
using System.Windows.Forms;

using UMD.HCIL.Piccolo.Util;

/// <summary>
/// An ActivityScheduler holds a list of activities for a canvas and drives the
/// canvas with a timer while activities are scheduled.
/// </summary>  
public sealed class ActivityScheduler {
	private CanvasControl canvas;

	// Indicates that the activity list has changed and the running state
	// has to be computed again.
	private bool activitiesChanged; 

	private Timer activityTimer;

	/// <summary>
	/// Working copy of the activity list used while stepping
	/// </summary>
	private PActivityList processingActivities;

	/// <summary>
	/// List of scheduled activities.
	/// </summary>
	private PActivityList activities;

	/// <summary>
	/// Whether any scheduled activity reported itself as active
	/// </summary>
	private bool activeListEntries;

	/// <summary>
	/// Create a new scheduler for the specified canvas.
	/// </summary>
	public ActivityScheduler(CanvasControl canvas) {
		this.canvas = canvas;
		this.activities = new PActivityList();
		this.processingActivities = new PActivityList();
	}
  #region Activities

  /// <summary>
  /// Get the canvas this scheduler works for
  /// </summary>
  public CanvasControl GetCanvas() {
		return canvas;
	}

  /// <summary>
  /// Schedule an activity to be executed by this activity scheduler and start the
  /// timer if it is not running yet.
  /// </summary>
  /// <param name="activity">The activity to schedule.</param>
  public void AddActivity(Activity activity) {
    AddActivityAndStart(activity, false);
  }

  /// <summary>
  /// Schedule an activity, optionally in front of all others.
  /// </summary>
  /// <param name="activity">The activity to schedule.</param>
  /// <param name="toFront">True to put the activity at the start of the list.</param>
  public void AddActivityAndStart(Activity activity, bool toFront) {
    // Adding an activity that is already scheduled does nothing, so it is never registered or
    // stepped twice.
    if (!this.activities.Contains(activity)) {
      this.activitiesChanged = true;
      if (toFront) {
        this.activities.Insert(0, activity);
      } else {
        this.activities.Add(activity);
      }

      activity.SetScheduler(this);
      // The first activity added starts the timer, and later additions leave a running timer
      // alone.
      if (!this.GetActivityTimer().Enabled) {
        this.StartTimer();
      }
    }
  }

	/// <summary>
	/// Remove the given activity from the scheduler and stop the timer when none are left.
	/// </summary>
	public void RemoveActivity(Activity activity) {
		if (activities.Contains(activity)) {
			activities.Remove(activity);
			activitiesChanged = true;
			// The timer runs only while the list is non-empty, so removing the last activity stops
			// it.
			if (activities.Count == 0) {
				StopTimer();
			}
		}
	}
		
	/// <summary>
	/// Remove all registered activities.
	/// </summary>
	public void ClearActivities() {
		activities.Clear();
		activitiesChanged = true;
    StopTimer();
  }

  /// <summary>
  /// Provide access to the list of scheduled activities
  /// </summary>
  public PActivityList GetActivities() { return activities; }

  /// <summary>
  /// Return true if any scheduled activity is active. The state is computed
  /// again only after the activity list has changed.
  /// </summary>
  public bool HasActivities() {
    // The cached answer is reused until an add, remove or clear sets activitiesChanged again. A
    // change of state inside an activity alone does not refresh it.
    if (activitiesChanged) {
      activeListEntries = false; // Start off assuming no activities

      foreach (Activity a in activities) {
        activeListEntries |= a.IsStepping();
      }

      activitiesChanged = false;
    }
    return activeListEntries;
  }
  #endregion
  #region Stepping

  protected void StopTimer() {
    GetActivityTimer().Stop();
  }

  protected void StartTimer() {
    GetActivityTimer().Start();
  }

  protected Timer GetActivityTimer() {
    if (activityTimer == null) {
      // Create the activity timer
      activityTimer = new Timer();
      // set the firing rate of the timer
      activityTimer.Interval = 10;
      // when the timer expires, call our OnTimerTick
      activityTimer.Tick += new EventHandler(OnTimerTick);
    }
    return activityTimer;
  }

  protected void OnTimerTick(Object sender, EventArgs e) {
    GetCanvas().ProcessInputs();
  }

  /// <summary>
  /// Step all scheduled activities to the given time, last one first.
  /// </summary>
  public void UpdateActivities(long currentTime) {
    int count = activities.Count;
    if (count > 0) {
      // Stepping a copy lets an activity remove itself or others from the scheduled list during
      // the loop without disturbing the iteration.
      processingActivities.Clear();
      processingActivities.AddRange(activities);
      // Going from last to first means activities inserted at the front are stepped last.
      int index = (count - 1);
      while (index >= 0) {
        Activity a = processingActivities[index];
        a.Step(currentTime);
        index--;
      }
    }
  }
  #endregion
}
