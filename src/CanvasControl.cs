using System;
using System.Windows.Forms;
using UMD.HCIL.Piccolo;

/// <summary>
/// The root of a canvas's scene: it owns the input handler and the activity scheduler, and
/// repaints the canvas.
/// </summary>
public sealed class CanvasControl : PNode
{
	private readonly Control canvas;
	private readonly CanvasInputHandler inputHandler = new CanvasInputHandler();
	private readonly ActivityScheduler scheduler;

	public CanvasControl(Control canvas)
	{
		this.canvas = canvas;
		scheduler = new ActivityScheduler(this);
	}

	public CanvasInputHandler GetInputHandler()
	{
		return inputHandler;
	}

	public ActivityScheduler GetActivityScheduler()
	{
		return scheduler;
	}

	/// <summary>
	/// Finishes the pending input, steps the activities and repaints what changed.
	/// </summary>
	public void ProcessInputs()
	{
		inputHandler.ProcessPendingEvent();
		scheduler.UpdateActivities(Environment.TickCount);
		if (canvas.IsHandleCreated) canvas.Update();
	}

	internal void InvalidateCanvas()
	{
		if (!canvas.IsHandleCreated) return;
		if (canvas.InvokeRequired)
		{
			canvas.BeginInvoke(new MethodInvoker(canvas.Invalidate));
		}
		else
		{
			canvas.Invalidate();
		}
	}
}
