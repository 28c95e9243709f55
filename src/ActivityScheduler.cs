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

	private Timer Activities_Timer;

	/// <summary>
	/// Working copy of the activity list used while stepping
	/// </summary>
	private PActivityList sortedActivities;

	/// <summary>
	/// List of scheduled activities.
	/// </summary>
	private PActivityList unscheduledActivities;

	/// <summary>
	/// Whether any scheduled activity reported itself as active
	/// </summary>
	private bool activeListEntries;

	/// <summary>
	/// Create a new scheduler for the specified canvas.
	/// </summary>
	public ActivityScheduler(CanvasControl canvas) {
		this.canvas = canvas;
		this.unscheduledActivities = new PActivityList();
		this.sortedActivities = new PActivityList();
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
    if (!this.unscheduledActivities.Contains(activity)) {
      this.activitiesChanged = true;
      if (toFront) {
        this.unscheduledActivities.Insert(0, activity);
      } else {
        this.unscheduledActivities.Add(activity);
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
		if (unscheduledActivities.Contains(activity)) {
			unscheduledActivities.Remove(activity);
			activitiesChanged = true;
			// The timer runs only while the list is non-empty, so removing the last activity stops
			// it.
			if (unscheduledActivities.Count == 0) {
				StopTimer();
			}
		}
	}
		
	/// <summary>
	/// Remove all registered activities.
	/// </summary>
	public void ClearActivities() {
		unscheduledActivities.Clear();
		activitiesChanged = true;
    StopTimer();
  }

  /// <summary>
  /// Provide access to the list of scheduled activities
  /// </summary>
  public PActivityList GetActivities() { return unscheduledActivities; }

  /// <summary>
  /// Return true if any scheduled activity is active. The state is computed
  /// again only after the activity list has changed.
  /// </summary>
  public bool HasActivities() {
    // The cached answer is reused until an add, remove or clear sets activitiesChanged again. A
    // change of state inside an activity alone does not refresh it.
    if (activitiesChanged) {
      activeListEntries = false; // Start off assuming no activities

      foreach (Activity a in unscheduledActivities) {
        activeListEntries |= a.IsStepping();
      }

      activitiesChanged = false;
    }
    return activeListEntries;
  }
  #endregion
  #region Stepping

  protected void StopTimer() {
    Timer a = GetActivityTimer();
    a.Stop();
  }

  protected void StartTimer() {
    Timer a = GetActivityTimer();
    a.Start();
  }

  protected Timer GetActivityTimer() {
    if (Activities_Timer == null) {
      // Create the activity timer
      Activities_Timer = new Timer();
      // set the firing rate of the timer
      Activities_Timer.Interval = 10;
      // when the timer expires, call our OnTimerTick
      Activities_Timer.Tick += new EventHandler(OnTimerTick);
    }
    return Activities_Timer;
  }

  protected void OnTimerTick(Object sender, EventArgs e) {
    GetCanvas().ProcessInputs();
  }

  /// <summary>
  /// Step all scheduled activities to the given time, last one first.
  /// </summary>
  public void UpdateActivities(long currentTime) {
    int count = unscheduledActivities.Count;
    if (count > 0) {
      // Stepping a copy lets an activity remove itself or others from the scheduled list during
      // the loop without disturbing the iteration.
      sortedActivities.Clear();
      sortedActivities.AddRange(unscheduledActivities);
      // Going from last to first means activities inserted at the front are stepped last.
      int index = (count - 1);
      while (index >= 0) {
        Activity a = sortedActivities[index];
        a.Step(currentTime);
        index--;
      }
    }
  }
  #endregion
}
